/*
 * Holds one surface's movement nodes and keeps a static registry of every live surface, which is
 * skipped in the custom battle editor. Nodes are shifted into world space and have their neighbour
 * indices offset so they can join a shared array, and classification flags are written back onto
 * the shared Unit-layer nodes listed in providedNodeIndices. Walkability for towers is worked out
 * by walking the walkableNeighbours tree of connected parts; whenever it changes, agents are told
 * to re-read their node. Water surfaces can instead be generated as a grid at runtime, and nodes
 * can be snapshotted and restored.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandMovementSurfaceObject : MonoBehaviour
{
	public static List<LandMovementSurfaceObject> Instances => instances;

	public LandMovementSystemNode[] Nodes => nodes;

	[SerializeField]
	private LandMovementSystemNode[] nodes;

	public Vector3 offset;

	public Bounds bounds;

	public float nodeDistance = 1f;

	public LayerMask calculationLayers;

	public bool limitObjects;

	public GameObject[] limitedObjects;

	public Transform[] additionalNodes;

	public Transform specialRoot;

	[Header("Node classification")]
	public bool isTerrain;

	public bool isTower;

	public bool isWalkableTower;

	public bool testIfWalkable;

	[HideInInspector]
	public bool isOriginalWalkable;

	public bool debug;

	public bool debugNodes = true;

	public bool debugNeighbours = true;

	public bool debugBounds = true;

	[Header("Editing")]
	public bool editEdgeNodes;

	[HideInInspector]
	public List<int> providedNodeIndices = new List<int>();

	[HideInInspector]
	public bool isAlreadyGlobal;

	[HideInInspector]
	public bool isTerrainIce;
	private LandMovementSystemNode[] storedNodes;

	public LinkedList walkableNeighbours = new LinkedList();

	[System.NonSerialized]
	private int lastNeighbourOffset = -1;

	public static List<LandMovementSurfaceObject> instances = new List<LandMovementSurfaceObject>();

	private void Awake()
	{
		// In the custom battle editor the surface is neither added here nor removed in OnDestroy,
		// so the registry stays consistent.
		if (!GameManager.IsCustomBattleEditor)
			instances.Add(this);
		
		isOriginalWalkable = isWalkableTower;

		if (additionalNodes == null)
		{
			additionalNodes = new Transform[0];
		}
		if (limitedObjects == null)
		{
			limitedObjects = new GameObject[0];
		}
	}

	private void OnDestroy()
	{
		// Only in custom battle runtime and gladiator arena mode do the nodes this surface
		// provided get force-blocked in the Unit layer, so units stop routing over a destroyed
		// surface.
		if (GameManager.IsCustomBattleRuntime || GameManager.IsGladiatorArena)
		{
			if (providedNodeIndices.Count > 0)
			{
				for (int i = providedNodeIndices.Count - 1; i >= 0; i--)
				{
					LandMovementSystemManager.Instance.ForceBlockNode(LandMovementSystemLayer.Unit, providedNodeIndices[i]);
				}
			}
		}

		if (!GameManager.IsCustomBattleEditor)
			instances.Remove(this);
	}

	public void UpdateNodeClassification()
	{
		// The nodes are fetched from the manager's Unit-layer data and changed in place, so the
		// new flags are seen straight away by anything holding those node objects.
		LandMovementSystemData data = LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit);
		for (int i = 0; i < providedNodeIndices.Count; i++)
		{
			LandMovementSystemNode node = data.nodes[providedNodeIndices[i]];
			node.isTerrain = isTerrain;
			node.isBuilding = isTower;
			node.isClimbableBuilding = isWalkableTower;
		}
	}

	public void ConvertNodesToWorldSpace()
	{
		// Each worldPos is taken as local to this transform and replaced with its world position;
		// a second call would transform the already-world points again.
		Matrix4x4 localToWorldMatrix = base.transform.localToWorldMatrix;
		for (int i = 0; i < nodes.Length; i++)
		{
			nodes[i].worldPos = localToWorldMatrix.MultiplyPoint3x4(nodes[i].worldPos);
		}
	}

	public void IncreaseNeighbourIndices(int offset)
	{
		lastNeighbourOffset = offset;
		// Each call adds to the existing indices, e.g. neighbours {0, 1} with offset 500 become
		// {500, 501}, and calling again with 500 gives {1000, 1001}.
		for (int i = 0; i < nodes.Length; i++)
		{
			if (nodes[i].neighbours != null)
			{
				for (int j = 0; j < nodes[i].neighbours.Length; j++)
				{
					nodes[i].neighbours[j] += offset;
				}
			}
		}
	}

	public void CalculateIsWalkableAtStart()
	{
		if (!testIfWalkable)
			return;
		
		if (walkableNeighbours != null && walkableNeighbours.root != null)
		{
			bool found = false;
			// found starts false and is set by the recursive search, so only a walkable part found
			// in the tree makes this surface walkable.
			HasWalkableSurfaceInConnectedParts(ref found, walkableNeighbours.root);
			isWalkableTower = found;
		}
	}

	/// <summary>
	/// Depth-first search over connected parts that stops once found is true. Parts that are null,
	/// destroyed or have no Surface are skipped, and the item itself is not tested, only its
	/// connected parts.
	/// </summary>
	private void HasWalkableSurfaceInConnectedParts(ref bool found, LinkedListItem item)
	{
		if (found)
		{
			return;
		}
		if (item != null && item.part != null && item.part.Surface != null)
		{
			for (int i = 0; i < item.connectedParts.Count; i++)
			{
				if (!(item.connectedParts[i].part == null) && !item.connectedParts[i].part.destroyed && !(item.connectedParts[i].part.Surface == null))
				{
					if (item.connectedParts[i].part.Surface.isOriginalWalkable)
					{
						found = true;
						return;
					}
					else
					{
						HasWalkableSurfaceInConnectedParts(ref found, item.connectedParts[i]);
					}
				}
			}
		}
	}

	[ContextMenu("TestIfWalkableTower")]
	public void TestIfWalkableTower()
	{
		if (!testIfWalkable)
			return;
		
		if (walkableNeighbours != null && walkableNeighbours.root != null)
		{
			bool num = isWalkableTower;
			bool found = false;
			HasWalkableSurfaceInConnectedParts(ref found, walkableNeighbours.root);
			isWalkableTower = found;
			// Only a real change refreshes the shared node flags and sets currentNodeChanged on
			// every agent, so agents re-evaluate the node they stand on.
			if (isWalkableTower != num)
			{
				UpdateNodeClassification();
				for (int i = 0; i < LandMovementAgent.Instances.Count; i++)
				{
					LandMovementAgent.Instances[i].currentNodeChanged = true;
				}
			}
		}
	}

	public void TestWalkableOnAllConnectedParts()
	{
		if (walkableNeighbours != null && walkableNeighbours.root != null)
		{
			TestWalkableOnPart(walkableNeighbours.root);
		}
	}

	/// <summary>
	/// Recurses through the whole tree and re-tests each connected surface that has a part and a
	/// Surface, so one change can update every surface linked below this one.
	/// </summary>
	private void TestWalkableOnPart(LinkedListItem item)
	{
		if (item == null)
		{
			return;
		}
		for (int i = 0; i < item.connectedParts.Count; i++)
		{
			if (item.connectedParts[i].part != null && item.connectedParts[i].part.Surface != null)
			{
				item.connectedParts[i].part.Surface.TestIfWalkableTower();
				TestWalkableOnPart(item.connectedParts[i]);
			}
		}
	}

	[ContextMenu("Print Tree")]
	private void PrintTree()
	{
		if (walkableNeighbours != null && walkableNeighbours.root != null)
		{
			for (int i = 0; i < walkableNeighbours.root.connectedParts.Count; i++)
			{
				print(walkableNeighbours.root.connectedParts[i].part.gameObject.name);
				for (int j = 0; j < walkableNeighbours.root.connectedParts[i].connectedParts.Count; j++)
				{
					print("   ->   " + walkableNeighbours.root.connectedParts[i].connectedParts[j].part.gameObject.name);
				}
			}
		}
	}

	public void GenerateWaterAtRuntime(TerrainHeightmap heightmap, float height = -0.6f)
	{
		isAlreadyGlobal = true;
		isTerrainIce = true;
		// Grid side length in nodes, e.g. heightmap Size 100 with nodeDistance 1 gives ceil(300 /
		// 1) = 300, which is a 300 x 300 grid.
		int num = Mathf.CeilToInt((float)(heightmap.Size * 3) / nodeDistance);
		LandMovementSystemNode[][] array = new LandMovementSystemNode[num][];
		for (int i = 0; i < num; i++)
		{
			array[i] = new LandMovementSystemNode[num];
			for (int j = 0; j < num; j++)
			{
				float num2 = (float)i * nodeDistance;
				float num3 = (float)j * nodeDistance;
				bool walkable = true;
				// A cell is walkable water only where the terrain sits at or below the water
				// height; higher terrain blocks it.
				if (heightmap.GetExactHeight(num2, num3) > height)
				{
					walkable = false;
				}
				array[i][j] = new LandMovementSystemNode
				{
					worldPos = new Vector3(num2, height, num3),
					walkable = walkable,
					neighbours = new int[0]
				};
			}
		}
		for (int k = 0; k < num; k++)
		{
			for (int l = 0; l < num; l++)
			{
				List<int> list = new List<int>();
				for (int m = -1; m < 2; m++)
				{
					for (int n = -1; n < 2; n++)
					{
						if (m != 0 || n != 0)
						{
							if (k + m >= 0 && l + n >= 0 && k + m < num && l + n < num)
							{
								// The flat index is column l times num plus row k, so node (k, l)
								// = (2, 1) in a grid with num 300 is 302. Corner nodes get 3
								// neighbours, border nodes 5 and interior nodes 8.
								list.Add((l + n) * num + k + m);
							}
						}
					}
				}
				array[k][l].neighbours = list.ToArray();
				bool isObjectEdgeNode = false;
				// Only interior nodes can be edge nodes: one is flagged when any cell in its 3 x 3
				// block, itself included, is not walkable.
				if (k > 0 && l > 0 && k < num - 1 && l < num - 1)
				{
					for (int num4 = -1; num4 < 2; num4++)
					{
						for (int num5 = -1; num5 < 2; num5++)
						{
							if (!array[k + num4][l + num5].walkable)
							{
								isObjectEdgeNode = true;
							}
						}
					}
				}
				array[k][l].isObjectEdgeNode = isObjectEdgeNode;
			}
		}
		nodes = LandMovementSystemGenerator.FlattenArray(array, num);
	}

	public void StoreNodeData()
	{
		if (nodes == null)
		{
			storedNodes = null;
			return;
		}
		storedNodes = new LandMovementSystemNode[nodes.Length];
		for (int i = 0; i < nodes.Length; i++)
		{
			// Each node is cloned, so later edits to nodes leave the snapshot as it is.
			storedNodes[i] = nodes[i].Clone();
		}
	}

	public void RevertNodeData()
	{
		if (storedNodes != null)
		{
			// The snapshot array itself becomes nodes, so after a revert both fields point to the
			// same array until StoreNodeData runs again.
			nodes = storedNodes;
			isAlreadyGlobal = false;
		}
	}
}
