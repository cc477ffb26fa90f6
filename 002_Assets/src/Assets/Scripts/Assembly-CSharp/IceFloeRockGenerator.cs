/*
 * Places rock prefabs on random floes from the list built by the floe generator and merges all
 * rocks into the plane at the end. Each floe is capped by its radius, and downward raycasts probe
 * until a point lands on a floe surface. floes must hold at least one entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class IceFloeRockGenerator : ObjectGenerator
{
	public IceFloeRockGenerator(TerrainSize terrainSize, int amount, TerrainHeightType height, bool detectObstacles, bool combine, bool addCollider, bool editorSetup, bool setParentOnly, Material overrideMaterial, string overrideName, string tag)
		: base(terrainSize, amount, height, detectObstacles, combine, addCollider, editorSetup, setParentOnly, overrideMaterial, overrideName, tag)
	{
	}

	public void GenerateObjects(List<IceFloe> floes, GameObject plane, ref RandomEnvironmentData.EnvironmentObject[] objects)
	{
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < amount; i++)
		{
			RandomEnvironmentData.EnvironmentObject environmentObject = objects[Random.Range(0, objects.Length)];
			Vector3 zero = Vector3.zero;
			int index = Random.Range(0, floes.Count);
			// Capacity is floor(radius / 7.5): radius 20 allows 2 rocks and radius 7 allows none.
			// The count rises before placement, so a failed try still uses up a slot.
			if (floes[index].entities >= Mathf.FloorToInt(floes[index].radius / 7.5f))
			{
				continue;
			}
			floes[index].entities++;
			int num = 100;
			while (num > 0)
			{
				num--;
				// A random point within the radius, flattened to y = 0, is kept only if the ray
				// cast from 1 unit above hits an IceFloe within 3 units.
				zero = floes[index].transform.position + Random.insideUnitSphere * floes[index].radius;
				zero.y = 0f;
				RaycastHit hitInfo;
				if (Physics.Raycast(zero + Vector3.up, Vector3.down, out hitInfo, LayerMask.NameToLayer("TerrainPlane")) && hitInfo.distance < 3f && (bool)hitInfo.transform.GetComponent<IceFloe>())
				{
					zero = hitInfo.point;
					break;
				}
				zero = Vector3.zero;
			}
			if (zero != Vector3.zero)
			{
				GameObject gameObject = Object.Instantiate(environmentObject.prefab);
				// Nudges the rock 0.5 units from the hit point toward the floe centre.
				gameObject.transform.position = zero + (floes[index].transform.position - zero).normalized * 0.5f;
				gameObject.transform.rotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
				gameObject.transform.localScale *= Random.Range(environmentObject.minUniformScale, environmentObject.maxUniformScale);
				list.Add(gameObject);
			}
		}
		GameObject[] ex = new GameObject[0];
		CombineObjects(ref list, plane, generateNavMesh: true, ref ex);
	}
}
