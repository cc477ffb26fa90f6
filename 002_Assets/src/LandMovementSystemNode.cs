using System;
using UnityEngine;

// A point of the land navigation grid: set by the generator, changed at runtime by agents and obstacles, searched by the path finding.
[Serializable]
public class LandMovementSystemNode : IHeapItem<LandMovementSystemNode>
{
	public Vector3 worldPos;
	public int[] neighbours;

	public bool walkable;
	public bool isTerrain;
	public bool isBuilding;
	public bool isClimbableBuilding;
	public bool isObjectEdgeNode;
	public bool isBlockedByObjects;
	public int blockedObjectsAmount;
	public int blockedStaticObstacleAmount;
	public float objectHeight;
	public int staticPenalty;

	// Runtime state
	[NonSerialized]
	public bool blockedByUnit;
	[NonSerialized]
	public int blockedDynamicObstacleAmount;
	[NonSerialized]
	public int dynamicPenalty;
	[NonSerialized]
	public int nodeArea;

	// Search state
	[NonSerialized]
	public int g;
	[NonSerialized]
	public int h;
	[NonSerialized]
	public LandMovementSystemNode parent;

	public int HeapIndex { get; set; }

	// Paths may lead here: not blocked, no moving obstacle on it, and on a building only if that building can be reached
	public bool Walkable => walkable && blockedDynamicObstacleAmount <= 0 && (!isBuilding || isClimbableBuilding);

	// A unit may step in now: no other unit stands on it
	public bool Traversable => Walkable && !blockedByUnit;

	// Path cost between two nodes: ten per metre, so one step costs 10 and a diagonal 14
	public static int Distance(LandMovementSystemNode a, LandMovementSystemNode b)
	{
		return Mathf.RoundToInt(Vector3.Distance(a.worldPos, b.worldPos) * 10f);
	}

	// Smaller f = g + h first, ties on h
	public int CompareTo(LandMovementSystemNode other)
	{
		int result = (g + h).CompareTo(other.g + other.h);
		return result != 0 ? result : h.CompareTo(other.h);
	}

	public LandMovementSystemNode Clone()
	{
		LandMovementSystemNode clone = (LandMovementSystemNode)MemberwiseClone();
		clone.neighbours = (int[])neighbours?.Clone();
		return clone;
	}
}
