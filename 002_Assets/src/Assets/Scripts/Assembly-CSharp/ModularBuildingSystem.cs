/*
 * A static registry of every live ModularBuilding, with the operations that run across all of
 * them. Pieces add and remove themselves through RegisterBuilding and UnregisterBuilding. The
 * BuildUpdate variants and AsyncFullBuildUpdate call InternalBuildUpdate to link attachment slots,
 * and ShowPreview, SetPreviewMaterial and HidePreview drive the preview meshes on free slots.
 * CalculateBuildingClusters groups foundations that link to each other and spreads each group's
 * index to the parts resting on them. TestIsWalkableOnCluster then reruns walkability checks per
 * group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public static class ModularBuildingSystem
{
	/// <summary>
	/// The live list itself is returned, so callers see the shared state and can change it.
	/// </summary>
	public static List<ModularBuilding> Buildings
	{
		get
		{
			return ModularBuildingSystem.buildings;
		}
	}

	public static void RegisterBuilding(ModularBuilding building)
	{
		ModularBuildingSystem.buildings.Add(building);
	}

	public static void UnregisterBuilding(ModularBuilding building)
	{
		ModularBuildingSystem.buildings.Remove(building);
	}

	public static void ShowPreview(ModularBuilding building)
	{
		for (int i = 0; i < ModularBuildingSystem.buildings.Count; i++)
		{
			// Skips the previewed piece itself. It also skips hosts that cannot take a floor or
			// stairs when the previewed piece is one.
			if (!(ModularBuildingSystem.buildings[i] == building) && (building.type != ModularBuilding.ModularBuildingType.Floor || ModularBuildingSystem.buildings[i].AllowFloor) && (building.type != ModularBuilding.ModularBuildingType.Stairs || ModularBuildingSystem.buildings[i].AllowStairs))
			{
				for (int j = 0; j < ModularBuildingSystem.buildings[i].AttachmentPoints.Length; j++)
				{
					if (ModularBuildingSystem.buildings[i].AttachmentPoints[j].attachedPart == null && Array.IndexOf<ModularBuilding.ModularBuildingType>(ModularBuildingSystem.buildings[i].AttachmentPoints[j].allowedTypes, building.type) != -1)
					{
						// The mesh is looked up again for each matching slot.
						ModularBuildingSystem.buildings[i].AttachmentPoints[j].ShowPreview(ModularBuildingSystem.GetMeshFromPreview(building));
					}
				}
			}
		}
	}

	/// <summary>
	/// First discards pieces more than 10 units away (squared 100), then reports true if an active
	/// slot lies within about 0.316 units (squared 0.1).
	/// </summary>
	private static bool IsAttachmentPositionAlreadyActive(Vector3 position)
	{
		for (int i = 0; i < ModularBuildingSystem.buildings.Count; i++)
		{
			if ((ModularBuildingSystem.buildings[i].Position - position).sqrMagnitude <= 100f)
			{
				for (int j = 0; j < ModularBuildingSystem.buildings[i].AttachmentPoints.Length; j++)
				{
					if (ModularBuildingSystem.buildings[i].AttachmentPoints[j].IsActive && (ModularBuildingSystem.buildings[i].AttachmentPoints[j].Position - position).sqrMagnitude < 0.1f)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	public static void SetPreviewMaterial(Material m)
	{
		for (int i = 0; i < ModularBuildingSystem.buildings.Count; i++)
		{
			for (int j = 0; j < ModularBuildingSystem.buildings[i].AttachmentPoints.Length; j++)
			{
				ModularBuildingSystem.buildings[i].AttachmentPoints[j].SetMaterial(m);
			}
		}
	}

	public static void HidePreview()
	{
		for (int i = 0; i < ModularBuildingSystem.buildings.Count; i++)
		{
			for (int j = 0; j < ModularBuildingSystem.buildings[i].AttachmentPoints.Length; j++)
			{
				ModularBuildingSystem.buildings[i].AttachmentPoints[j].HidePreview();
			}
		}
	}

	/// <summary>
	/// Relinks every piece within 25 units of position (squared distance 625), or all pieces when
	/// updateAll is set. Each piece is matched against the whole registry, so links can reach
	/// pieces outside the radius.
	/// </summary>
	public static void BuildUpdate(Vector3 position, bool updateAll = false)
	{
		float num = 625f;
		for (int i = 0; i < ModularBuildingSystem.buildings.Count; i++)
		{
			Vector3 vector = position - ModularBuildingSystem.buildings[i].Position;
			if (updateAll || vector.sqrMagnitude < num)
			{
				ModularBuildingSystem.buildings[i].InternalBuildUpdate(ref ModularBuildingSystem.buildings);
			}
		}
		if (GameManager.IsCustomBattleEditor)
		{
			CustomBattleEditor.UpdateTrees();
		}
	}

	/// <summary>
	/// Runs the same full relink spread across frames. After a step pushes elapsed time past 250
	/// ms, it yields the current index and the count taken at the start, e.g. (400, 1000), then
	/// restarts the timer. The caller must keep calling MoveNext until it returns false. The loop
	/// reads the live count, so pieces registered in the meantime are processed too.
	/// </summary>
	public static IEnumerator<Vector2Int> AsyncFullBuildUpdate()
	{
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Start();
		int buildingCount = ModularBuildingSystem.buildings.Count;
		for (int i = 0; i < ModularBuildingSystem.buildings.Count; i++)
		{
			ModularBuildingSystem.buildings[i].InternalBuildUpdate(ref ModularBuildingSystem.buildings);
			if (stopwatch.ElapsedMilliseconds > 250L)
			{
				yield return new Vector2Int(i, buildingCount);
				stopwatch.Restart();
			}
		}
	}

	/// <summary>
	/// Links pieces only against the given list, not the registry. noTreeUpdate skips the editor's
	/// tree refresh.
	/// </summary>
	public static void BuildUpdate(List<ModularBuilding> buildings, bool noTreeUpdate = false)
	{
		for (int i = 0; i < buildings.Count; i++)
		{
			buildings[i].InternalBuildUpdate(ref buildings);
		}
		if (GameManager.IsCustomBattleEditor && !noTreeUpdate)
		{
			CustomBattleEditor.UpdateTrees();
		}
	}

	private static Mesh GetMeshFromPreview(ModularBuilding building)
	{
		// A Tower's first combined object supplies the mesh. Otherwise the first MeshFilter found
		// on the piece or its children is used, and one must exist.
		Tower component = building.GetComponent<Tower>();
		if (component != null)
		{
			return component.combinedObjects[0].GetComponent<MeshFilter>().sharedMesh;
		}
		return building.GetComponentInChildren<MeshFilter>().sharedMesh;
	}

	public static void CalculateBuildingClusters()
	{
		// Clusters are rebuilt from scratch on each call.
		ModularBuildingSystem.buildingClusters.Clear();
		List<ModularBuilding> list = new List<ModularBuilding>();
		foreach (ModularBuilding modularBuilding in ModularBuildingSystem.buildings)
		{
			// Foundations already placed in a cluster are not used as new starting points.
			if (modularBuilding.type == ModularBuilding.ModularBuildingType.Foundation && !list.Contains(modularBuilding))
			{
				List<ModularBuilding> list2 = new List<ModularBuilding>();
				ModularBuildingSystem.FindConnectedFoundations(ref list2, modularBuilding);
				for (int i = 0; i < list2.Count; i++)
				{
					list.Add(list2[i]);
				}
				ModularBuildingSystem.buildingClusters.Add(list2);
			}
		}
		for (int j = 0; j < ModularBuildingSystem.buildingClusters.Count; j++)
		{
			// count is taken before the loop, so parts appended by SetClusterIndexToAllConnected
			// are not treated as starting foundations.
			int count = ModularBuildingSystem.buildingClusters[j].Count;
			for (int k = 0; k < count; k++)
			{
				ModularBuildingSystem.buildingClusters[j][k].clusterIndex = j;
				ModularBuildingSystem.SetClusterIndexToAllConnected(ModularBuildingSystem.buildingClusters[j][k], j);
			}
		}
	}

	/// <summary>
	/// A depth-first walk over foundation-to-foundation links. parts.Contains prevents revisits,
	/// and recursion depth grows with the length of the chain.
	/// </summary>
	private static void FindConnectedFoundations(ref List<ModularBuilding> parts, ModularBuilding parent)
	{
		parts.Add(parent);
		for (int i = 0; i < parent.AttachmentPoints.Length; i++)
		{
			if (parent.AttachmentPoints[i].attachedPart != null && parent.AttachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Foundation && !parts.Contains(parent.AttachmentPoints[i].attachedPart))
			{
				ModularBuildingSystem.FindConnectedFoundations(ref parts, parent.AttachmentPoints[i].attachedPart);
			}
		}
	}

	/// <summary>
	/// Adds every part held by the foundation that is not yet in the cluster, and stamps its index.
	/// If one of those parts is a Floor, the walk moves to the last such floor and repeats,
	/// climbing floor by floor until a step finds no new floor.
	/// </summary>
	private static void SetClusterIndexToAllConnected(ModularBuilding foundation, int clusterIndex)
	{
		ModularBuilding modularBuilding = null;
		do
		{
			modularBuilding = null;
			if (foundation != null)
			{
				for (int i = 0; i < foundation.AttachmentPoints.Length; i++)
				{
					if (foundation.AttachmentPoints[i].attachedPart != null && !ModularBuildingSystem.buildingClusters[clusterIndex].Contains(foundation.AttachmentPoints[i].attachedPart))
					{
						foundation.AttachmentPoints[i].attachedPart.clusterIndex = clusterIndex;
						ModularBuildingSystem.buildingClusters[clusterIndex].Add(foundation.AttachmentPoints[i].attachedPart);
						if (foundation.AttachmentPoints[i].attachedPart.type == ModularBuilding.ModularBuildingType.Floor)
						{
							modularBuilding = foundation.AttachmentPoints[i].attachedPart;
						}
					}
				}
			}
			foundation = modularBuilding;
		}
		while (modularBuilding != null);
	}

	public static void TestIsWalkableOnCluster(int clusterIndex)
	{
		// Indices past the current cluster list are ignored.
		if (clusterIndex >= ModularBuildingSystem.buildingClusters.Count)
		{
			return;
		}
		for (int i = 0; i < ModularBuildingSystem.buildingClusters[clusterIndex].Count; i++)
		{
			// Destroyed pieces compare equal to null under Unity's operator and are skipped.
			if (ModularBuildingSystem.buildingClusters[clusterIndex][i] != null)
			{
				ModularBuildingSystem.buildingClusters[clusterIndex][i].TestIfWalkable();
			}
		}
	}

	private static List<ModularBuilding> buildings = new List<ModularBuilding>();

	private static List<List<ModularBuilding>> buildingClusters = new List<List<ModularBuilding>>();

	private static ModularBuildingSystem.ModularBuildingChunk[,] chunks;

	/// <summary>
	/// Pairs the grid coordinates x and z with a list of buildings for that cell.
	/// </summary>
	private struct ModularBuildingChunk
	{
		public ModularBuildingChunk(int x, int z)
		{
			this.x = x;
			this.z = z;
			this.buildings = new List<ModularBuilding>();
		}

		public int x;

		public int z;

		public List<ModularBuilding> buildings;
	}
}
