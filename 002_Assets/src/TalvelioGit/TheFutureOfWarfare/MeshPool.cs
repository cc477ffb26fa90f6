using System;
using System.Collections.Generic;
using UnityEngine;

// Keeps meshes made from an original mesh with given settings (like armor colors) so equal ones are made once.
public class MeshPool<T> where T : struct, IEquatable<T>
{
    private List<PoolMesh> meshes;

    public MeshPool(int startSize = 128)
    {
        meshes = new List<PoolMesh>(startSize);
    }

    // The registered mesh made from originalMesh with these settings, or null
    public Mesh GetMesh(Mesh originalMesh, T[] settings)
    {
        for (int i = 0; i < meshes.Count; i++)
        {
            if (meshes[i].originalMesh == originalMesh && SettingsEqual(meshes[i].settings, settings))
                return meshes[i].modifiedMesh;
        }
        return null;
    }

    public void RegisterModifiedMesh(Mesh originalMesh, Mesh modifiedMesh, T[] settings)
    {
        meshes.Add(new PoolMesh { originalMesh = originalMesh, modifiedMesh = modifiedMesh, settings = settings == null ? null : (T[])settings.Clone() });
    }

    private static bool SettingsEqual(T[] s1, T[] s2)
    {
        if (s1 == null || s2 == null)
            return s1 == s2;
        if (s1.Length != s2.Length)
            return false;
        for (int i = 0; i < s1.Length; i++)
        {
            if (!s1[i].Equals(s2[i]))
                return false;
        }
        return true;
    }

    // Destroys the pooled meshes and empties the pool
    public void Clear()
    {
        for (int i = 0; i < meshes.Count; i++)
        {
            if (meshes[i].modifiedMesh != null)
                UnityEngine.Object.Destroy(meshes[i].modifiedMesh);
        }
        meshes.Clear();
    }

    private class PoolMesh
    {
        public Mesh originalMesh;
        public Mesh modifiedMesh;
        public T[] settings;
    }
}
