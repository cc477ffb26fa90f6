/*
 * Passes Unity's OnTriggerEnter for this object on to every onTriggerEnter subscriber, and does
 * nothing when there are none.
 */
using UnityEngine;

public class TriggerColliderEvent : MonoBehaviour
{
	public delegate void TriggerEnter(Collider other);

	public event TriggerEnter onTriggerEnter;

	private void OnTriggerEnter(Collider other)
	{
		if (this.onTriggerEnter != null)
		{
			this.onTriggerEnter(other);
		}
	}
}
