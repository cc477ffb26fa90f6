/*
 * Stores a layer's node array plus a 3D grid of cells keyed by whole world coordinates, so nodes
 * near a position can be found without scanning the array. Each lookup rounds or truncates the
 * position, subtracts the grid offsets, and returns null when the cell falls outside the grid
 * dimensions.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandMovementSystemData
{
	public float nodeDistance = 1f;

	public LandMovementSystemNode[] nodes;

	/// <summary>
	/// Indexed by whole world units minus the offsets below, whatever nodeDistance is; one cell can
	/// hold several nodes stacked at different heights.
	/// </summary>
	public LandMovementSystemNodeReference[,,] worldNodeReferences;

	/// <summary>
	/// Grid sizes along x, y and z; valid indices run from 0 to size minus 1.
	/// </summary>
	public int worldNodeReferencesL1;

	public int worldNodeReferencesL2;

	public int worldNodeReferencesL3;

	/// <summary>
	/// World coordinate of grid cell 0 on each axis; e.g. an x offset of -50 maps world x = -50 to
	/// index 0.
	/// </summary>
	public int worldNodeReferenceXOffset;

	public int worldNodeReferenceYOffset;

	public int worldNodeReferenceZOffset;

	public List<(int, LandMovementSystemNode)> areas = new List<(int, LandMovementSystemNode)>();

	public FastList<LandMovementSystemNode> GetNodesFromWorldPos(Vector3 position)
	{
		int num = Mathp.RoundToInt(position.x) - worldNodeReferenceXOffset;
		int num2 = Mathp.RoundToInt(position.y) - worldNodeReferenceYOffset;
		int num3 = Mathp.RoundToInt(position.z) - worldNodeReferenceZOffset;
		// Any index below zero or at the grid size gives null rather than an out-of-range access.
		if (num < 0 || num2 < 0 || num3 < 0 || num >= worldNodeReferencesL1 || num2 >= worldNodeReferencesL2 || num3 >= worldNodeReferencesL3)
		{
			return null;
		}
		return worldNodeReferences[num, num2, num3].nodes;
	}

	public LandMovementSystemNode GetNodeFromWorldPos(Vector3 position)
	{
		int num = Mathp.RoundToInt(position.x) - worldNodeReferenceXOffset;
		int num2 = Mathp.RoundToInt(position.y) - worldNodeReferenceYOffset;
		int num3 = Mathp.RoundToInt(position.z) - worldNodeReferenceZOffset;
		if (num < 0 || num2 < 0 || num3 < 0 || num >= worldNodeReferencesL1 || num2 >= worldNodeReferencesL2 || num3 >= worldNodeReferencesL3)
		{
			return null;
		}
		// An empty or missing cell gives null, so a caller gets null either way when there is no
		// node.
		if (worldNodeReferences[num, num2, num3].nodes == null || worldNodeReferences[num, num2, num3].nodes.Count == 0)
		{
			return null;
		}
		// Chooses the node nearest the query's height; with nodes at y 2 and 9 and a query at y 8,
		// the one at 9 wins, and on a tie the earlier node is kept.
		int index = 0;
		float num4 = Mathp.Abs(worldNodeReferences[num, num2, num3].nodes[0].worldPos.y - position.y);
		for (int i = 1; i < worldNodeReferences[num, num2, num3].nodes.Count; i++)
		{
			float num5 = Mathp.Abs(worldNodeReferences[num, num2, num3].nodes[i].worldPos.y - position.y);
			if (num5 < num4)
			{
				index = i;
				num4 = num5;
			}
		}
		return worldNodeReferences[num, num2, num3].nodes[index];
	}

	public LandMovementSystemNode GetNodeFromWorldPosApprox(Vector3 position)
	{
		int num = Mathp.RoundToInt(position.x) - worldNodeReferenceXOffset;
		int num2 = Mathp.RoundToInt(position.y) - worldNodeReferenceYOffset;
		int num3 = Mathp.RoundToInt(position.z) - worldNodeReferenceZOffset;
		if (num < 0 || num2 < 0 || num3 < 0 || num >= worldNodeReferencesL1 || num2 >= worldNodeReferencesL2 || num3 >= worldNodeReferencesL3)
		{
			return null;
		}
		if (worldNodeReferences[num, num2, num3].nodes == null || worldNodeReferences[num, num2, num3].nodes.Count == 0)
		{
			return null;
		}
		// Gives the cell's first node without checking its height, so on stacked surfaces it can
		// be a different level from the query.
		return worldNodeReferences[num, num2, num3].nodes[0];
	}

	public FastList<LandMovementSystemNode> GetNodesFromWorldPosFast(SerializableVector3 position)
	{
		// Casting truncates toward zero instead of rounding, so x = 10.9 maps to 10 here where the
		// other lookups use 11.
		int num = (int)position.x - worldNodeReferenceXOffset;
		int num2 = (int)position.y - worldNodeReferenceYOffset;
		int num3 = (int)position.z - worldNodeReferenceZOffset;
		if (num < 0 || num2 < 0 || num3 < 0 || num >= worldNodeReferencesL1 || num2 >= worldNodeReferencesL2 || num3 >= worldNodeReferencesL3)
		{
			return null;
		}
		return worldNodeReferences[num, num2, num3].nodes;
	}
}
