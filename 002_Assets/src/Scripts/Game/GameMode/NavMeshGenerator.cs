/*
 * Builds runtime NavMesh data for the object tagged TerrainPlane and registers it with Unity's
 * NavMesh system. Each added instance goes into a static list that Reset later unregisters.
 * GenerateNavMesh and GenerateNavmeshAsync follow one pipeline: resolve the agent type ID, gather
 * build sources, drop sources named Stone for vehicles, append WalkableObject colliders, then bake
 * within a fixed 1200 x 100 x 1200 volume. Sources come either from the environment generator's
 * navigation mesh colliders or from physics colliders collected under the terrain.
 * CalculateBaseOffset separately moves live agents' base offset toward the ground beneath them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Ray = UnityEngine.Ray;

public class NavMeshGenerator : MonoBehaviour
{
	[Header("Agent Settings")]
	public float agentHeight;

	public float agentRadius;

	public float agentClimb;

	public float agentSlope;

	/// <summary>
	/// Preset for regular units: height 3, radius 0.5, climb 0.4, slope 55 degrees, default tile
	/// size and an overridden voxel size.
	/// </summary>
	public static readonly NavMeshBuildSettings defaultUnitSettings = CreateBuildSettings(3F, 0.5F, 0.4F, 55f, false, 0, true, 0.055555567f);

	/// <summary>
	/// Vehicle preset differs from defaultUnitSettings only in height 4.02, radius 4.5 and climb
	/// 0.5.
	/// </summary>
	public static readonly NavMeshBuildSettings vehicleUnitSettings = CreateBuildSettings(4.02F, 4.5F, 0.5F, 55F, false, 0, true, 0.055555567f);

	/// <summary>
	/// Indices into Unity's agent type list, resolved through NavMesh.GetSettingsByIndex when a
	/// mesh is built.
	/// </summary>
	public static readonly int defaultUnitIdIndex = 0;
	public static readonly int vehicleUnitIdIndex = 1;

	[Header("NavMesh Settings")]
	public bool overrideTileSize;

	public int tileSize;

	public bool overrideVoxelSize;

	public float voxelSize;

	private const float defaultVoxelSize = 0.166666672f;
	private const float voxelDivision = 3F;

	[Header("Layer Settings")]
	public LayerMask calculationLayer;

	public string[] notWalkableLayerNames;

	/// <summary>
	/// Static, so every NavMeshGenerator appends to and Reset reads from the same list of baked
	/// meshes added to the NavMesh system.
	/// </summary>
	private static List<NavMeshDataInstance> instances = new List<NavMeshDataInstance>();

	/// <summary>
	/// Unregisters each recorded NavMesh instance from the NavMesh system.
	/// </summary>
	public void Reset()
	{
		if (instances != null)
		{
			for (var i = 0; i < instances.Count; i++)
			{
				NavMesh.RemoveNavMeshData(instances[i]);
			}
		}
	}

	public void GenerateNavMesh(NavMeshBuildSettings settings, int agentTypeIndex, bool isVehicle)
	{
        // Copies the agent type ID configured at agentTypeIndex into the settings; if the lookup
        // throws, the message is printed and the build continues with whatever agentTypeID the
        // settings already carried.
        try
        {
            settings.agentTypeID = NavMesh.GetSettingsByIndex(agentTypeIndex).agentTypeID;
        }
        catch
        {
            print("NavMeshGenerator: The agentTypeIndex " + agentTypeIndex + " is not available or doesn't exist!");
        }
        
		// All geometry is gathered under this tagged object, and its position and rotation place
		// the baked mesh.
		GameObject base2 = GameObject.FindWithTag("TerrainPlane");
		List<NavMeshBuildMarkup> list = new List<NavMeshBuildMarkup>();
		List<NavMeshBuildSource> list2 = new List<NavMeshBuildSource>();
		MeshCollider[] navigationMeshColliders = RandomEnvironmentGenerator.Instance.navigationMeshColliders;
		// With all three environment colliders present, sources come from every MeshCollider below
		// the terrain object, skipping any on the object itself. Slot 1 gets area 3, slot 2 gets
		// area 1 (Unity's built-in Not Walkable) and anything else gets area 0 (Walkable).
		if (navigationMeshColliders != null && navigationMeshColliders.Length == 3 && navigationMeshColliders[0] != null && navigationMeshColliders[1] != null && navigationMeshColliders[2] != null)
		{
			var componentsInChildren = base2.GetComponentsInChildren<MeshCollider>();
			for (int j = 0; j < componentsInChildren.Length; j++)
			{
				if (componentsInChildren[j].gameObject != base2)
				{
					NavMeshBuildSource item = default(NavMeshBuildSource);
					item.shape = NavMeshBuildSourceShape.Mesh;
					item.sourceObject = componentsInChildren[j].sharedMesh;
					item.transform = componentsInChildren[j].transform.localToWorldMatrix;
					if (componentsInChildren[j] == navigationMeshColliders[1])
					{
						item.area = 3;
					}
					else if (componentsInChildren[j] == navigationMeshColliders[2])
					{
						item.area = 1;
					}
					else
					{
						item.area = 0;
					}
					list2.Add(item);
				}
			}
		}
		else
		{
			// Fallback: collect physics colliders under the terrain on calculationLayer with
			// default area 0; the markup list stays empty.
			NavMeshBuilder.CollectSources(base2.transform, calculationLayer, NavMeshCollectGeometry.PhysicsColliders, 0, list, list2);
		}

		if(isVehicle)
		{
			// Iterates backwards so RemoveAt does not shift entries still to be visited; sources
			// without a sourceObject are kept.
			for (int i = list2.Count - 1; i >= 0; i--)
			{
				if(list2[i].sourceObject != null)
				{
					if (list2[i].sourceObject.name.Contains("Stone"))
					{
						list2.RemoveAt(i);
					}
				}
			}
		}

		// Each WalkableObject with a collider adds its own source, area 0 when walkable and 1
		// otherwise. Only exact MeshCollider or BoxCollider types are used; other colliders,
		// subclasses included, are skipped.
		WalkableObject[] array = FindObjectsOfType<WalkableObject>();
		foreach (WalkableObject walkableObject in array)
		{
			NavMeshBuildSource item2 = default(NavMeshBuildSource);
			item2.area = (walkableObject.walkable ? 0 : 1);
			Collider component = walkableObject.GetComponent<Collider>();
			// Unity's bool conversion is false for missing and destroyed colliders alike.
			if ((bool)component == false)
			{
				continue;
			}
			if (component.GetType() == typeof(MeshCollider))
			{
				item2.shape = NavMeshBuildSourceShape.Mesh;
				item2.sourceObject = ((MeshCollider)component).sharedMesh;
			}
			else
			{
				if (!(component.GetType() == typeof(BoxCollider)))
				{
					continue;
				}
				item2.shape = NavMeshBuildSourceShape.Box;
				item2.size = ((BoxCollider)component).size;
			}
			item2.transform = walkableObject.transform.localToWorldMatrix;
			list2.Add(item2);
		}
		// Bounds are centred on the build position with size 1200 x 100 x 1200, so geometry beyond
		// 600 on x or z, or 50 on y, from the terrain object's position is not baked.
		NavMeshDataInstance item3 = NavMesh.AddNavMeshData(NavMeshBuilder.BuildNavMeshData(settings, list2, new Bounds(new Vector3(0F, 0F, 0F), new Vector3(1200f, 100f, 1200f)), base2.transform.position, base2.transform.rotation));
		instances.Add(item3);
	}

	/// <summary>
	/// Same gathering as GenerateNavMesh, except the environment path expects exactly two colliders
	/// and only slot 1 gets a special area (3).
	/// </summary>
	public AsyncOperation GenerateNavmeshAsync(NavMeshBuildSettings settings, int agentTypeIndex, bool isVehicle)
	{

		try
		{
			settings.agentTypeID = NavMesh.GetSettingsByIndex(agentTypeIndex).agentTypeID;
		}
		catch
		{
			print("NavMeshGenerator: The agentTypeIndex " + agentTypeIndex + " is not available or doesn't exist!");
		}
		GameObject base2 = GameObject.FindWithTag("TerrainPlane");
		List<NavMeshBuildMarkup> list = new List<NavMeshBuildMarkup>();
		List<NavMeshBuildSource> list2 = new List<NavMeshBuildSource>();
		MeshCollider[] navigationMeshColliders = RandomEnvironmentGenerator.Instance.navigationMeshColliders;
		if (navigationMeshColliders != null && navigationMeshColliders.Length == 2 && navigationMeshColliders[0] != null && navigationMeshColliders[1] != null)
		{
			var componentsInChildren = base2.GetComponentsInChildren<MeshCollider>();
			for (int j = 0; j < componentsInChildren.Length; j++)
			{
				if (componentsInChildren[j].gameObject != base2)
				{
					NavMeshBuildSource item = default(NavMeshBuildSource);
					item.shape = NavMeshBuildSourceShape.Mesh;
					item.sourceObject = componentsInChildren[j].sharedMesh;
					item.transform = componentsInChildren[j].transform.localToWorldMatrix;
					if (componentsInChildren[j] == navigationMeshColliders[1])
					{
						item.area = 3;
					}
					else
					{
						item.area = 0;
					}
					list2.Add(item);
				}
			}
		}
		else
		{
			NavMeshBuilder.CollectSources(base2.transform, calculationLayer, NavMeshCollectGeometry.PhysicsColliders, 0, list, list2);
		}

		if (isVehicle)
		{
			for (int i = list2.Count - 1; i >= 0; i--)
			{
				if (list2[i].sourceObject != null)
				{
					if (list2[i].sourceObject.name.Contains("Stone"))
					{
						list2.RemoveAt(i);
					}
				}
			}
		}

		// Walkable Objects
		WalkableObject[] array = FindObjectsOfType<WalkableObject>();
		foreach (WalkableObject walkableObject in array)
		{
			NavMeshBuildSource item2 = default(NavMeshBuildSource);
			item2.area = ((!walkableObject.walkable) ? 1 : 0);
			Collider component = walkableObject.GetComponent<Collider>();
			if ((bool)component == false)
			{
				continue;
			}
			if (component.GetType() == typeof(MeshCollider))
			{
				item2.shape = NavMeshBuildSourceShape.Mesh;
				item2.sourceObject = ((MeshCollider)component).sharedMesh;
			}
			else
			{
				if (!(component.GetType() == typeof(BoxCollider)))
				{
					continue;
				}
				item2.shape = NavMeshBuildSourceShape.Box;
				item2.size = ((BoxCollider)component).size;
			}
			item2.transform = walkableObject.transform.localToWorldMatrix;
			list2.Add(item2);
		}
		// The mesh is baked synchronously and registered first. UpdateNavMeshDataAsync then
		// rebuilds the same data from the same sources, and the returned operation lets callers
		// wait on that second pass.
		NavMeshData data = NavMeshBuilder.BuildNavMeshData(settings, list2, new Bounds(new Vector3(0F, 0F, 0F), new Vector3(1200f, 100f, 1200f)), base2.transform.position, base2.transform.rotation);
		instances.Add(NavMesh.AddNavMeshData(data));
		AsyncOperation asyncOperation = NavMeshBuilder.UpdateNavMeshDataAsync(data, settings, list2, new Bounds(new Vector3(0F, 0F, 0F), new Vector3(1200f, 100f, 1200f)));
		asyncOperation.completed += delegate (AsyncOperation a)
		{
		};
		return asyncOperation;
	}

	/// <summary>
	/// For each agent of the given type, casts a ray 1 unit straight down against TerrainPlane,
	/// PlacementLayer and Default, sets baseOffset to hit height minus agent height, and returns
	/// the mean over hits. Example: agents at y 5.0 and 5.5 over ground at 4.8 get -0.2 and -0.7,
	/// so -0.45 is returned. Agents with no hit are neither changed nor counted.
	/// </summary>
	public static float CalculateBaseOffset(int agentTypeIndex)
	{
		NavMeshAgent[] array = FindObjectsOfType<NavMeshAgent>();
		NavMeshBuildSettings settingsByIndex = NavMesh.GetSettingsByIndex(agentTypeIndex);
		int agentTypeID = settingsByIndex.agentTypeID;
		int num = 0;
		float num2 = 0f;
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].agentTypeID == agentTypeID)
			{
				RaycastHit hitInfo;
				Vector3 position = array[i].transform.position;
				if (Physics.Raycast(position, Vector3.down, out hitInfo, 1f, LayerMask.GetMask("TerrainPlane", "PlacementLayer", "Default")))
				{
					num++;
					num2 += hitInfo.point.y - position.y;
					array[i].baseOffset = hitInfo.point.y - position.y;
				}
			}
		}
		// Guards the division, since num is 0 when nothing was hit; a zero sum also returns 0, the
		// same value the average would give.
		if (num2 != 0f && num > 0)
		{
			return num2 / (float)num;
		}
		return 0f;
	}

	/// <summary>
	/// Inspector context menu entry that bakes the default unit mesh for agent index 0 without
	/// vehicle filtering.
	/// </summary>
	[ContextMenu("UpdateNavMesh")]
	public void UpdateNavMesh()
	{
		GenerateNavMesh(defaultUnitSettings, defaultUnitIdIndex, false);
	}

	/// <summary>
	/// Sets only the listed fields; agentTypeID keeps its struct default until GenerateNavMesh
	/// overwrites it.
	/// </summary>
	private static NavMeshBuildSettings CreateBuildSettings(float agentHeight, float agentRadius, float agentClimb, float agentSlope, bool overrideTileSize, int tileSize, bool overrideVoxelSize, float voxelSize)
	{
		return new NavMeshBuildSettings
		{
			agentHeight = agentHeight,
			agentRadius = agentRadius,
			agentClimb = agentClimb,
			agentSlope = agentSlope,
			overrideTileSize = overrideTileSize,
			tileSize = tileSize,
			overrideVoxelSize = overrideVoxelSize,
			voxelSize = voxelSize
		};
	}
}
