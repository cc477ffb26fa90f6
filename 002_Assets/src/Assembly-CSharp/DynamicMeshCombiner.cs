/*
 * Static helpers that merge many GameObjects' meshes into fewer combined GameObjects.
 * CombineObjects drops multi-material renderers, groups the rest by shared material, cuts each
 * group into batches below 60000 vertices and builds one object per batch with CombineMeshes,
 * optionally with a MeshCollider, while destroying or disabling the sources as flagged.
 * CombineObjectsComplex first turns each multi-material object into one object per submesh through
 * SplitSubmeshes and ExtractMesh, then hands everything to CombineObjects.
 * CombineMeshCollidersComplex batches MeshCollider meshes the same way and produces collider-only
 * objects. The legacy flag selects how each source transform is turned into a combine matrix.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public sealed class DynamicMeshCombiner
{
    public static GameObject [] CombineObjects(GameObject [] sourceObjects, GameObject parent, bool destroySource, bool deactivateSource, bool deactivateRenderer, bool deactivateCollider, bool addCollider, bool legacy = true)
    {
        // Walking backwards means removing entry i never shifts an entry not yet visited.
        for(int i = sourceObjects.Length - 1; i >= 0; i--)
        {
            if(sourceObjects[i] != null)
            {
                if(sourceObjects[i].GetComponent<MeshRenderer>() != null)
                {
                    if(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterials.Length > 1)
                    {
                        var newObjects = sourceObjects.ToList();
                        newObjects.RemoveAt(i);
                        sourceObjects = newObjects.ToArray();
                    }
                }
            }
        }

        // Distinct shared materials, compared by reference, in order of first appearance.
        List<Material> materials = new List<Material>();

        for(int i = 0; i < sourceObjects.Length; i++)
        {
            if(sourceObjects[i].GetComponent<MeshRenderer>() != null)
            {
                if(!materials.Contains(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterial))
                {
                    materials.Add(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterial);
                }
            }
        }

        // One array per material, holding every source using that material.
        List < GameObject [] > MaterialCombine = new List<GameObject[]>();

        for(int i = 0; i < materials.Count; i++)
        {
            var tmpList = new List<GameObject>();
            for(int j = 0; j < sourceObjects.Length; j++)
            {
                if(sourceObjects[j].GetComponent<MeshRenderer>() != null)
                {
                    if(sourceObjects[j].GetComponent<MeshRenderer>().sharedMaterial == materials[i])
                    {
                        tmpList.Add(sourceObjects[j]);
                    }
                }
            }
            MaterialCombine.Add(tmpList.ToArray());
        }

        // Each group is cut into batches by running vertex total: meshes of 30000, 25000 and 10000
        // reach 65000 on the third, so 30000+25000 form one batch and the count restarts at 10000
        // for the next.
        List<(MeshFilter[], Material)> vertexCount = new List<(MeshFilter[], Material)>();

        for(int i = 0; i < MaterialCombine.Count; i++)
        {
            int count = 0;
            var tmpList = new List<MeshFilter>();
            for(int j = 0; j < MaterialCombine[i].Length; j++)
            {
                if(MaterialCombine[i][j].GetComponent<MeshFilter>() != null)
                {
                    count = count + (MaterialCombine[i][j].GetComponent<MeshFilter>().sharedMesh.vertices.Length);
                    // If the first mesh of a group alone reaches 60000, the batch closed here is
                    // empty and still yields a combined object.
                    if(count >= 60000)
                    {
                        count = MaterialCombine[i][j].GetComponent<MeshFilter>().sharedMesh.vertices.Length;
                        vertexCount.Add((tmpList.ToArray(), materials[i]));
                        tmpList = new List<MeshFilter>();
                    }
                    tmpList.Add(MaterialCombine[i][j].GetComponent<MeshFilter>());
                }
            }
            vertexCount.Add((tmpList.ToArray(), materials[i]));
        }

        var gos = new List<GameObject>();

        for(int i = 0; i < vertexCount.Count; i++)
        {
            CombineInstance [] combine = new CombineInstance[vertexCount[i].Item1.Length];
            bool createCollider = false;
            for(int j = 0; j < vertexCount[i].Item1.Length; j++)
            {
                CombineInstance combined = new CombineInstance();
                combined.mesh = vertexCount[i].Item1[j].sharedMesh;
                if(legacy == true)
                {
                    // Legacy maps each mesh into its root object's local space, so the result
                    // lines up when the combined object sits under that root with identity local
                    // transform.
                    combined.transform = vertexCount[i].Item1[j].transform.root.worldToLocalMatrix * vertexCount[i].Item1[j].transform.localToWorldMatrix;
                }
                else
                {
                    // Otherwise the matrix is built from world position, world rotation and the
                    // transform's local scale.
                    combined.transform = Matrix4x4.TRS(vertexCount[i].Item1[j].transform.position, vertexCount[i].Item1[j].transform.rotation, vertexCount[i].Item1[j].transform.localScale);
                }
                combine[j] = combined;
                if (!createCollider)
                {
                    // A MeshCollider converts to true when present, so one collider anywhere in
                    // the batch makes the combined object get one.
                    createCollider = vertexCount [i].Item1 [j].GetComponent<MeshCollider> ();
                }
                
                if(destroySource)
                {
                    // Object.Destroy is deferred to the end of the frame, so this source can still
                    // be read later in the same iteration.
                    UnityEngine.Object.Destroy(vertexCount[i].Item1[j].gameObject);
                }
                
                if(deactivateSource)
                {
                    vertexCount[i].Item1[j].gameObject.SetActive(false);
                }
                
                if(deactivateRenderer && vertexCount[i].Item1[j].GetComponent<MeshRenderer>() != null)
                {
                    vertexCount[i].Item1[j].GetComponent<MeshRenderer>().enabled = false;
                }
                if(deactivateCollider && vertexCount[i].Item1[j].GetComponent<Collider>() != null)
                {
                    vertexCount[i].Item1[j].GetComponent<Collider>().enabled = false;
                }
            }
            GameObject g = new GameObject("CombinedObject_" + i);
            // With no parent the combined object lands at the scene root.
            g.transform.SetParent(parent == null ? null : parent.transform);
            if (legacy)
                g.transform.localScale = new Vector3(1, 1, 1);
            g.transform.localPosition = new Vector3(0, 0, 0);
            g.transform.localRotation = Quaternion.Euler(0, 0, 0);
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            // CombineMeshes merges all instances into one submesh by default, which suits the
            // single material each batch shares.
            g.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine);
            g.AddComponent<MeshRenderer>().sharedMaterial = vertexCount[i].Item2;
            if(addCollider)
            {
                if(createCollider)
                {
                    g.AddComponent<MeshCollider>().sharedMesh = new Mesh();
                    g.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(combine);
                    // The collider ends non-convex after being set convex once.
                    g.GetComponent<MeshCollider>().convex = true;
                    g.GetComponent<MeshCollider>().convex = false;
                }
            }
            gos.Add(g);
        }

        return gos.ToArray();
    }
    /// <summary>
    /// Batches every object that has a MeshCollider with the same 60000-vertex rule and builds one
    /// collider-only object per batch under parent, combining the collider meshes rather than the
    /// rendered ones.
    /// </summary>
    public static GameObject [] CombineMeshCollidersComplex(GameObject [] sourceObjects, GameObject parent, bool legacy = true)
    {
        var gos = new List<GameObject>();
        var colliderCombines = new List<GameObject[]>();
        var tmpCombine = new List<GameObject>();
        int count = 0;
        for(int i = 0; i < sourceObjects.Length; i++)
        {
            // Objects without a MeshCollider are skipped, while each found collider must have a
            // sharedMesh for its vertex count to be read.
            if(sourceObjects[i].GetComponent<MeshCollider>() != null)
            {
                count = count + sourceObjects[i].GetComponent<MeshCollider>().sharedMesh.vertices.Length;
                if(count >= 60000)
                {
                    colliderCombines.Add(tmpCombine.ToArray());
                    count = sourceObjects[i].GetComponent<MeshCollider>().sharedMesh.vertices.Length;
                    tmpCombine = new List<GameObject>();
                }
                tmpCombine.Add(sourceObjects[i]);
            }
        }
        // The last batch is always added, so with no colliders at all one object with an empty
        // collider mesh is still created.
        colliderCombines.Add(tmpCombine.ToArray());
        for(int i = 0; i < colliderCombines.Count; i++)
        {
            CombineInstance [] combine = new CombineInstance[colliderCombines[i].Length];
            for(int j = 0; j < colliderCombines[i].Length; j++)
            {
                CombineInstance combined = new CombineInstance();
                combined.mesh = colliderCombines[i][j].GetComponent<MeshCollider>().sharedMesh;
                if(legacy == true)
                {
                    combined.transform = colliderCombines[i][j].transform.root.worldToLocalMatrix * colliderCombines[i][j].transform.localToWorldMatrix;
                }
                else
                {
                    combined.transform = Matrix4x4.TRS(colliderCombines[i][j].transform.position, colliderCombines[i][j].transform.rotation, colliderCombines[i][j].transform.localScale);
                }
                combine[j] = combined;
            }
            GameObject g = new GameObject("CombinedColliderObject_" + i);
            // Unlike CombineObjects, parent must not be null here.
            g.transform.SetParent(parent.transform);
            if (legacy == true)
                g.transform.localScale = new Vector3(1, 1, 1);
            g.transform.localPosition = new Vector3(0, 0, 0);
            g.transform.localRotation = Quaternion.Euler(0, 0, 0);
            g.AddComponent<MeshCollider>().sharedMesh = new Mesh();
            g.GetComponent<MeshCollider>().sharedMesh.CombineMeshes(combine);
            g.GetComponent<MeshCollider>().convex = true;
            g.GetComponent<MeshCollider>().convex = false;
            gos.Add(g);
        }
        return gos.ToArray();
    }
    /// <summary>
    /// Objects without a MeshRenderer are dropped; multi-material ones are replaced by per-submesh
    /// objects, so none are filtered out later by CombineObjects.
    /// </summary>
    public static GameObject [] CombineObjectsComplex(GameObject [] sourceObjects, GameObject parent, bool destroySource, bool deactivateSource, bool deactivateRenderer, bool deactivateFilter, bool addCollider, bool legacy = true)
    {
        var submeshObjects = new List<GameObject>();
        for(int i = 0; i < sourceObjects.Length; i++)
        {
            if(sourceObjects[i].GetComponent<MeshRenderer>() != null)
            {
                if(sourceObjects[i].GetComponent<MeshRenderer>().sharedMaterials.Length > 1)
                {
                    submeshObjects.AddRange(SplitSubmeshes(sourceObjects[i]));
                }
                else
                {
                    submeshObjects.Add(sourceObjects[i]);
                }
            }
        }
        // deactivateFilter is passed in CombineObjects' deactivateCollider position.
        return CombineObjects(submeshObjects.ToArray(), parent, destroySource, deactivateSource, deactivateRenderer, deactivateFilter, addCollider, legacy);
    }
    /// <summary>
    /// Returns one new single-material object per submesh, placed with the source's parent and
    /// local position, rotation and scale, and destroys the source at the end of the frame; without
    /// a MeshFilter it returns null.
    /// </summary>
    private static GameObject [] SplitSubmeshes(GameObject source)
    {
        if(source.GetComponent<MeshFilter>() != null)
        {
            var list = new List<GameObject>();
            for(int i = 0; i < source.GetComponent<MeshFilter>().sharedMesh.subMeshCount; i++)
            {
                var mesh = new Mesh();
                var sourceMesh = source.GetComponent<MeshFilter>().sharedMesh;
                mesh = ExtractMesh(sourceMesh, sourceMesh.GetTriangles(i), i);
                GameObject subMesh = new GameObject("Submesh_" + i);
                subMesh.AddComponent<MeshFilter>().sharedMesh = mesh;
                // Submesh i takes sharedMaterials[i], so the material count must cover every
                // submesh.
                subMesh.AddComponent<MeshRenderer>().sharedMaterial = source.GetComponent<MeshRenderer>().sharedMaterials[i];
                subMesh.transform.SetParent(source.transform.parent);
                subMesh.transform.localScale = source.transform.localScale;
                subMesh.transform.localPosition = source.transform.localPosition;
                subMesh.transform.localRotation = source.transform.localRotation;
                list.Add(subMesh);
            }
            UnityEngine.Object.Destroy(source.gameObject);
            return list.ToArray();
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Same compaction as DynamicMeshBuilder's ExtractMesh but also carries uv2, uv3 and uv4; each
    /// optional channel is collected only where the source array reaches the index, and set only if
    /// anything was collected.
    /// </summary>
    private static Mesh ExtractMesh(Mesh source, int[] subMeshTriangles, int subMeshIndex)
    {
        Mesh extractedMesh = new Mesh();
        List<int> lookUpIndex = new List<int>();
    	List<Vector3> verts = new List<Vector3>();
    	List<Color> cols = new List<Color>();
    	List<Vector3> norms = new List<Vector3>();
    	List<Vector2> uvs = new List<Vector2>();
        List<Vector2> uv2 = new List<Vector2>();
        List<Vector2> uv3 = new List<Vector2>();
        List<Vector2> uv4 = new List<Vector2>();
    	List<int> tris = new List<int>();
        //Clear extracted mesh
        extractedMesh.Clear();
        int vertexIndex = 0;
        //Cache for looped variables
        int index = 0;
        int newindex = 0;
        //Loop through each triangle in sub mesh
        //  max is length of triangle list NOT vertex list!!
        for (int tri = 0; tri < subMeshTriangles.Length; tri++)
        {
            index = subMeshTriangles[tri];
            //If vertex index is not contained in index lookup yet then add
            if (!lookUpIndex.Contains(index))
            {
                newindex = vertexIndex;
                lookUpIndex.Add(index);
                verts.Add(source.vertices[index]);
                if(source.colors != null && source.colors.Length > index)
                    cols.Add(source.colors[index]);
                norms.Add(source.normals[index]);
                if(source.uv != null && source.uv.Length > index)
                    uvs.Add(source.uv[index]);
                if(source.uv2 != null && source.uv2.Length > index)
                    uv2.Add(source.uv2[index]);
                if(source.uv3 != null && source.uv3.Length > index)
                    uv3.Add(source.uv3[index]);
                if(source.uv4 != null && source.uv4.Length > index)
                    uv4.Add(source.uv4[index]);
                vertexIndex++;
            }
            //Vertex is already added to lookup list
            // therefore get cached index value
            else
                newindex = lookUpIndex.IndexOf(index);
            tris.Add(newindex);
        }
        extractedMesh.vertices = verts.ToArray();
        extractedMesh.triangles = tris.ToArray();
        extractedMesh.normals = norms.ToArray();
        if(uvs.Count > 0)
            extractedMesh.uv = uvs.ToArray();
        if(uv2.Count > 0)
            extractedMesh.uv2 = uv2.ToArray();
        if(uv3.Count > 0)
            extractedMesh.uv3 = uv3.ToArray();
        if(uv4.Count > 0)
            extractedMesh.uv4 = uv4.ToArray();
        if(cols.Count > 0)
            extractedMesh.colors = cols.ToArray();
        return extractedMesh;
    }
}
