/*
 * On Awake, advances the attached particle system 30 seconds so it starts mid-play.
 */
using ModelShark;
using UnityEngine;

public class PresimulateParticleSystem : MonoBehaviour
{
	private void Awake()
	{
		gameObject.GetComponent<ParticleSystem>().Simulate(30);
	}
}
