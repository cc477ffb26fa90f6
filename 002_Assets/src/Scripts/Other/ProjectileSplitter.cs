/*
 * Holds an inspector-set array of rigidbodies named parts; OnDestroy has an empty body.
 */
using UnityEngine;

public class ProjectileSplitter : MonoBehaviour
{
	public Rigidbody[] parts;

	private void OnDestroy()
	{
	}
}
