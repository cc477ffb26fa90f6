using System.Collections.Generic;
using UnityEngine;

// Mesh data filled piece by piece in lists, then turned into a Mesh.
public class MeshData
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<Vector3> normals = new List<Vector3>();
    public List<Vector2> uv = new List<Vector2>();
    // The first sub mesh
    public List<int> triangles = new List<int>();
    // The sub meshes after the first one
    public List<List<int>> subMeshTriangles = new List<List<int>>();

    // Appends a mesh; with bakeTransform its vertices are scaled, rotated and moved to position first
    public void AddData(Vector3 position, Quaternion rotation, Vector3 scale, Mesh mesh, bool bakeTransform)
    {
        int start = vertices.Count;
        Vector3[] verts = mesh.vertices, norms = mesh.normals;
        Vector2[] uvs = mesh.uv;
        for (int i = 0; i < verts.Length; i++)
        {
            Vector3 v = verts[i], n = i < norms.Length ? norms[i] : Vector3.up;
            vertices.Add(bakeTransform ? position + rotation * new Vector3(v.x * scale.x, v.y * scale.y, v.z * scale.z) : v);
            normals.Add(bakeTransform ? rotation * n : n);
            uv.Add(i < uvs.Length ? uvs[i] : Vector2.zero);
        }
        foreach (int t in mesh.triangles)
            triangles.Add(start + t);
    }

    // Normals and uvs are set when there is one per vertex (else normals are recalculated)
    public Mesh ToMesh()
    {
        Mesh mesh = new Mesh();
        mesh.vertices = vertices.ToArray();
        mesh.subMeshCount = 1 + subMeshTriangles.Count;
        mesh.SetTriangles(triangles.ToArray(), 0);
        for (int i = 0; i < subMeshTriangles.Count; i++)
            mesh.SetTriangles(subMeshTriangles[i].ToArray(), i + 1);
        if (normals.Count == vertices.Count)
            mesh.normals = normals.ToArray();
        else
            mesh.RecalculateNormals();
        if (uv.Count == vertices.Count)
            mesh.uv = uv.ToArray();
        return mesh;
    }
}
