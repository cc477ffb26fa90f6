/*
 * Scatters randomly chosen floe prefabs across the terrain, rejecting spots too close to floes
 * already in the shared list. Each placed floe is appended to that list for later spawners. Placed
 * objects are either parented to the plane or merged into combined meshes that become colliding
 * terrain.
 */
using System.Collections.Generic;
using UnityEngine;

public class IceFloeGenerator : ObjectGenerator
{
	public IceFloeGenerator(TerrainSize terrainSize, int amount, TerrainHeightType height, bool detectObstacles, bool combine, bool addCollider, bool editorSetup, bool setParentOnly, Material overrideMaterial, string overrideName, string tag)
		: base(terrainSize, amount, height, detectObstacles, combine, addCollider, editorSetup, setParentOnly, overrideMaterial, overrideName, tag)
	{
	}

	public void GenerateObjects(ref List<IceFloe> iceFloes, GameObject plane, ref RandomEnvironmentData.EnvironmentObject[] objects)
	{
		List<GameObject> list = new List<GameObject>();
		IceFloe iceFloe = null;
		for (int i = 0; i < amount; i++)
		{
			RandomEnvironmentData.EnvironmentObject environmentObject = objects[Random.Range(0, objects.Length)];
			// Two re-rolls for prefabs wider than radius 20 bias the pick toward smaller floes,
			// though a large prefab can still survive both.
			for (int j = 0; j < 2; j++)
			{
				if (environmentObject.prefab.GetComponent<IceFloe>().radius > 20f)
				{
					environmentObject = objects[Random.Range(0, objects.Length)];
				}
			}
			GameObject gameObject = Object.Instantiate(environmentObject.prefab);
			iceFloe = gameObject.GetComponent<IceFloe>();
			int num = 200;
			Vector3 vector = default(Vector3);
			while (num > 0)
			{
				num--;
				// x and z stay 22 units inside the terrain edge. An integer size value of 100
				// gives the range 22 to 278.
				vector = new Vector3(Random.Range(22f, (float)((int)base.terrainSize * 3) - 22f), -0.5f, Random.Range(22f, (float)((int)base.terrainSize * 3) - 22f));
				bool flag = true;
				for (int k = 0; k < iceFloes.Count; k++)
				{
					// Floes must sit 10 % beyond touching: radii 10 and 5 need at least 16.5 units
					// between centres.
					if (Vector3.Distance(vector, iceFloes[k].transform.position) < (iceFloes[k].radius + iceFloe.radius) * 1.1f)
					{
						flag = false;
						break;
					}
				}
				if (flag)
				{
					break;
				}
				vector = default(Vector3);
			}
			// A zero vector marks 200 failed tries. The instance is then destroyed and the floe is
			// not added to the list.
			if (vector == Vector3.zero)
			{
				Object.Destroy(gameObject);
				continue;
			}
			gameObject.transform.position = vector;
			gameObject.transform.rotation = Quaternion.Euler(0f, Random.value * 360f, 0f);
			gameObject.transform.localScale = Vector3.one * Random.Range(0.9f, 1.1f);
			if (!combine)
			{
				gameObject.transform.SetParent(plane.transform);
			}
			list.Add(gameObject);
			iceFloes.Add(iceFloe);
		}
		if (combine)
		{
			GameObject[] ex = new GameObject[0];
			CombineObjects(ref list, plane, generateNavMesh: true, ref ex);
			for (int l = 0; l < ex.Length; l++)
			{
				ex[l].tag = "TerrainPlane";
				ex[l].layer = LayerMask.NameToLayer("TerrainPlane");
				ex[l].AddComponent<MeshCollider>().sharedMesh = ex[l].GetComponent<MeshFilter>().sharedMesh;
			}
		}
	}
}
