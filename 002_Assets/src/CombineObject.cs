using System.Collections.Generic;
using UnityEngine;

// Marks an object whose mesh is merged with the others of its material once a battle has loaded (CustomBattleRuntime).
public class CombineObject : MonoBehaviour
{
	private static readonly List<CombineObject> instances = new List<CombineObject>();

	private void Awake()
	{
		instances.Add(this);
	}

	public static void CombineAll()
	{
		instances.RemoveAll(n => n == null);
		if (instances.Count == 0)
			return;

		GameObject[] sources = new GameObject[instances.Count];
		for (int i = 0; i < sources.Length; i++)
			sources[i] = instances[i].gameObject;

		DynamicMeshCombiner.CombineObjects(sources, new GameObject("CombinedObjects"), false, false, true, false, false);
		instances.Clear();
	}

	// Forgets the objects of the previous scene
	public static void ClearInstances()
	{
		instances.Clear();
	}
}
