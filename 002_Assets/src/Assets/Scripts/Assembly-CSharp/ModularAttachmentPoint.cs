using UnityEngine;

// A point of a modular building where another part can be attached; in the editor it shows a preview of the part to attach.
public class ModularAttachmentPoint : MonoBehaviour
{
	public ModularBuilding.ModularBuildingType[] allowedTypes;

	public float[] allowedRotations = new float[] { 0f };

	[Readonly]
	public ModularBuilding attachedPart;

	public Vector3 Position { get; set; }

	public bool IsActive
	{
		get
		{
			return preview != null && preview.activeSelf;
		}
	}

	private GameObject preview;

	private MeshFilter previewFilter;

	private MeshRenderer previewRenderer;

	private MeshCollider previewCollider;

	private Material material;

	private int renderHiddenFrame = -1;

	public void ShowPreview(Mesh mesh)
	{
		if (preview == null)
		{
			preview = new GameObject("AttachmentPointPreview");
			preview.transform.SetParent(transform, false);
			preview.layer = LayerMask.NameToLayer("TerrainPlane");
			previewFilter = preview.AddComponent<MeshFilter>();
			previewRenderer = preview.AddComponent<MeshRenderer>();
			previewCollider = preview.AddComponent<MeshCollider>();
			previewCollider.convex = true;
			previewCollider.isTrigger = true;
		}
		previewRenderer.sharedMaterial = material != null ? material : CustomBattleEditor.Instance.objectPreviewMaterial;
		previewFilter.sharedMesh = mesh;
		previewCollider.sharedMesh = mesh;
		previewRenderer.enabled = true;
		preview.SetActive(true);
	}

	public void HidePreview()
	{
		if (preview != null)
		{
			preview.SetActive(false);
		}
	}

	// Hides the preview mesh for this frame only (the part being placed stands there), its collider stays.
	public void HidePreviewRender()
	{
		if (previewRenderer != null)
		{
			previewRenderer.enabled = false;
			renderHiddenFrame = Time.frameCount;
		}
	}

	public void SetMaterial(Material m)
	{
		material = m;
		if (previewRenderer != null)
		{
			previewRenderer.sharedMaterial = m;
		}
	}

	private void LateUpdate()
	{
		if (previewRenderer != null && !previewRenderer.enabled && Time.frameCount > renderHiddenFrame)
		{
			previewRenderer.enabled = true;
		}
	}
}
