/*
 * A placed environment prop: it puts itself on the EnvironmentObjects layer and gives
 * EnvironmentCombiner its material, mesh and collider state. The mesh filter and renderer lookups
 * are cached.
 */
using UnityEngine;

public class EnvironmentObject : MonoBehaviour
{
    public TerrainType biome;
    public EnvironmentDatabase.ED_Object.EnvironmentObjectType type;
    /// <summary>
    /// Looked up fresh on each access rather than cached.
    /// </summary>
    public bool HasCollider => GetComponent<Collider>() != null;

    // Cached references
    private MeshFilter cachedMeshFilter;
    private Renderer cachedRenderer;

    void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("EnvironmentObjects");
    }
    
    public Material GetMaterial()
    {
        var renderer = GetRenderer();
        if(renderer == null)
        {
            return null;
        }
        // sharedMaterial returns the asset material without instancing it, so props using the same
        // asset return the same reference.
        return renderer.sharedMaterial;
    }

    public Mesh GetMesh()
    {
        // A missing or destroyed cached component reads as null, so the lookup is retried on the
        // next call.
        if (cachedMeshFilter == null)
        {
            cachedMeshFilter = gameObject.GetComponent<MeshFilter>();
        }
        if (cachedMeshFilter == null)
        {
            return null;
        }
        else
        {
            return cachedMeshFilter.sharedMesh;
        }
    }

    public Renderer GetRenderer()
    {
        if (cachedRenderer == null)
        {
            cachedRenderer = gameObject.GetComponent<Renderer>();
        }
        return cachedRenderer;
    }
}
