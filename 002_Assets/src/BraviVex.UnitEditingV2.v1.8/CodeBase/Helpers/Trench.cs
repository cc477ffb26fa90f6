/*
 * Keeps a trench's renderer using the custom terrain's material in its second slot, and refreshes
 * it whenever the random environment generator reports new terrain. Awake also adds a child cube
 * with the water-mask material and no collider, set 1.6 back along local z. The cube's z scale
 * comes from the TerrainHole cut area.
 */
using UnityEngine;

public class Trench : MonoBehaviour
{
	private TerrainHole terrainHole;

	private GameObject waterMask;

	private Renderer renderer;

	private void Awake()
	{
		terrainHole = base.gameObject.GetComponent<TerrainHole>();
		renderer = base.gameObject.GetComponent<Renderer>();
		SetMaterial();
		waterMask = GameObject.CreatePrimitive(PrimitiveType.Cube);
		waterMask.GetComponent<MeshRenderer>().sharedMaterial = GameManager.ResourceReferences.waterMaskMaterial;
		waterMask.transform.SetParent(base.gameObject.transform);
		waterMask.transform.localPosition = new Vector3(0f, 0f, -1.6f);
		waterMask.transform.localRotation = Quaternion.identity;
		waterMask.transform.localScale = new Vector3(10f, 10f, terrainHole.areaToCut.size.z);
		Object.Destroy(waterMask.GetComponent<Collider>());
		if (RandomEnvironmentGenerator.Instance != null)
		{
			RandomEnvironmentGenerator.Instance.onTerrainCreated += SetMaterial;
		}
		waterMask.tag = "IgnoreEditorPreview";
	}

	/// <summary>
	/// Unsubscribes so the generator no longer calls SetMaterial on a destroyed trench.
	/// </summary>
	private void OnDestroy()
	{
		if (RandomEnvironmentGenerator.Instance != null)
		{
			RandomEnvironmentGenerator.Instance.onTerrainCreated -= SetMaterial;
		}
	}

	/// <summary>
	/// Needs at least two shared materials; Unity returns a copy of the array, so slot 1 is changed
	/// in the copy and the copy is assigned back.
	/// </summary>
	private void SetMaterial()
	{
		if (CustomTerrain.Instance != null)
		{
			Material[] sharedMaterials = renderer.sharedMaterials;
			sharedMaterials[1] = CustomTerrain.Instance.TerrainMaterial;
			renderer.sharedMaterials = sharedMaterials;
		}
	}
}
