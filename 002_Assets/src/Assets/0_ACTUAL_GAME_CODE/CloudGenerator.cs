/*
 * Places randomly chosen cloud prefabs at random positions in a box above the terrain, then
 * combines them under parent with DynamicMeshCombiner. The seed makes placement repeat for the
 * same inputs.
 */
using System;
using UnityEngine;

public class CloudGenerator
{
	private GameObject[] prefabs;
	private TerrainSize size;
	private int placementAmount;
	private Transform parent;
	private Material material;
	private int seed;

	public CloudGenerator(GameObject[] prefabs, TerrainSize size, CloudAmount amount, Transform parent, Material material, int seed)
	{
		this.prefabs = prefabs;
		this.size = size;
		// The enum's value is used as the count, and Large terrain triples it.
		this.placementAmount = (int)amount;
		if (size == TerrainSize.Large)
		{
			this.placementAmount *= 3;
		}
		this.parent = parent;
		this.material = material;
		this.seed = seed;
	}

	public void Generate()
	{
		// Resets Unity's global random state, so any later UnityEngine.Random use continues from
		// this seed.
		UnityEngine.Random.InitState(this.seed);
		// With s as size's integer value, x and z range from -3s to 6s and height from 135 to 155.
		// For s = 100, x and z lie in [-300, 600].
		int num = (int)this.size * 3;
		Vector2 vector = new Vector2((float)(-(float)num), (float)(num * 2));
		Vector2 vector2 = new Vector2(135f, 155f);
		GameObject[] array = new GameObject[this.placementAmount];
		for (int i = 0; i < this.placementAmount; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.prefabs[UnityEngine.Random.Range(0, this.prefabs.Length)]);
			gameObject.transform.position = new Vector3(UnityEngine.Random.Range(vector.x, vector.y), UnityEngine.Random.Range(vector2.x, vector2.y), UnityEngine.Random.Range(vector.x, vector.y));
			gameObject.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.value, 0f);
			array[i] = gameObject;
		}
		DynamicMeshCombiner.CombineObjects(array, parent.gameObject, true, false, false, false, false, false);
	}
}
