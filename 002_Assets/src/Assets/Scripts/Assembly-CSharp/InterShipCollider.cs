/*
 * Pushes its parent ship away from whatever its trigger overlaps. If the ship is player controlled
 * and touches something outside ShipCollisionLayer, it lands the ship instead.
 */
using UnityEngine;

public class InterShipCollider : MonoBehaviour
{
	private Ship ship;

	private int shipLayer;

	private void Awake()
	{
		ship = base.gameObject.GetComponentInParent<Ship>();
		shipLayer = LayerMask.NameToLayer("ShipCollisionLayer");
	}

	private void OnTriggerStay(Collider other)
	{
		if (other.gameObject.layer != shipLayer && ship.IsPlayerControlled)
		{
			ship.ShipLanded();
			ship.ResetPlayerCaptain();
			return;
		}
		Vector3 normalized = (other.transform.position - base.transform.position).normalized;
		Vector3 positionDelta = ship.positionDelta;
		// Only horizontal movement counts: a delta of (0.3, 1, 0.4) pushes the ship back 0.5
		// units.
		positionDelta.y = 0f;
		((Component)ship).transform.position -= normalized * positionDelta.magnitude;
	}
}
