using UnityEngine;

namespace AncientWarfare3.ShipMovement
{
	// Something on a ship's movement grid that units on ships can target and walk to.
	public interface IShipAgentTargeting
	{
		/// <summary>
		/// The grid whose local space the node of GetCurrentNode uses.
		/// </summary>
		MovementGrid CurrentGrid { get; }
		Vector3 GetPosition();
		Node GetCurrentNode();
	}
}
