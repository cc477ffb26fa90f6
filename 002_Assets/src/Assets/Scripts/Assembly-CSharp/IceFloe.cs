/*
 * Holds a floe's radius, which spawners use for spacing, and a count of rocks placed on it.
 */
using UnityEngine;

public class IceFloe : MonoBehaviour
{
	[Range(0.5f, 50f)]
	public float radius;

	[HideInInspector]
	public int entities;

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(base.transform.position, radius);
	}
}
