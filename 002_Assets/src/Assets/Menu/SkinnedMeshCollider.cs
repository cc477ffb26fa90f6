/*
 * Keeps a MeshCollider on a child object shaped like the skinned mesh's current animated pose,
 * rebaking it every frame.
 */
using UnityEngine;

public class SkinnedMeshCollider : MonoBehaviour
{
    public SkinnedMeshRenderer targetRenderer;
    private Mesh ownMesh;
    private MeshCollider mc;

    void Awake()
    {
        if (targetRenderer == null) targetRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
        ownMesh = new Mesh();
        ownMesh.MarkDynamic();
        // Reuses an existing child named SkinnedMeshCollider or creates one. A reused collider
        // gets its mesh assigned in Update.
        mc = transform.Find("SkinnedMeshCollider")?.GetComponent<MeshCollider>();
        if (mc == null)
        {
            mc = new GameObject("SkinnedMeshCollider").AddComponent<MeshCollider>();
            mc.transform.SetParent(transform);
            mc.transform.localPosition = Vector3.zero;
            mc.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            mc.sharedMesh = ownMesh;
        }
    }

    void Update()
    {
        targetRenderer.BakeMesh(ownMesh);
        // Clearing and then reassigning the mesh makes the collider rebuild from the freshly baked
        // vertices.
        mc.sharedMesh = null;
        mc.sharedMesh = ownMesh;
    }

    private void OnDestroy()
    {
        // The child collider object is removed along with this component.
        if (mc != null) Destroy(mc.gameObject);
    }
}
