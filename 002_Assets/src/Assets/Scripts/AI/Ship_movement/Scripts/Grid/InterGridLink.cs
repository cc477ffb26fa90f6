/*
 * Pairs an origin grid and node with a target grid and node.
 */
using System;

namespace AncientWarfare3.ShipMovement
{
	[Serializable]
	public class InterGridLink
	{
		public MovementGrid originGrid;
		public MovementGrid targetGrid;
		public Node originNode;
		public Node targetNode;
	}
}
