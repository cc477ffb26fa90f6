// Stand-in for the Unity engine (UnityEngine.Mesh, MeshTopology, CombineInstance, BoneWeight): real vertex data, sub-meshes, normals, bounds and combining.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Lines = 3 }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0], m_Uv3 = new Vector2[0], m_Uv4 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        BoneWeight[] m_BoneWeights = new BoneWeight[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        List<int[]> m_Indices = new List<int[]> { new int[0] };
        List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
        internal Object owner; // the MeshFilter whose .mesh made this instance

        public Mesh() { }

        public Bounds bounds { get; set; }
        /// <summary>
        /// The format limits nothing here, and any vertex count or index value is kept; Unity's
        /// default 16-bit format cannot address vertices past 65535.
        /// </summary>
        public IndexFormat indexFormat { get; set; }
        public int vertexCount => m_Vertices.Length;

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices
        {
            get { return Copy(m_Vertices); }
            set
            {
                int n = value == null ? 0 : value.Length;
                if (n != m_Vertices.Length)
                {
                    // as in Unity, the other vertex channels follow the new vertex count
                    Fit(ref m_Normals, n); Fit(ref m_Uv, n); Fit(ref m_Uv2, n); Fit(ref m_Uv3, n); Fit(ref m_Uv4, n);
                    Fit(ref m_Colors, n); Fit(ref m_BoneWeights, n);
                }
                m_Vertices = Copy(value);
            }
        }

        static void Fit<T>(ref T[] a, int n) { if (a.Length > 0) Array.Resize(ref a, n); }

        /// <summary>
        /// These setters keep arrays of any length; Unity logs an error and refuses normals,
        /// colours, UVs or bone weights whose length differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
        public Vector2[] uv3 { get { return Copy(m_Uv3); } set { m_Uv3 = Copy(value); } }
        public Vector2[] uv4 { get { return Copy(m_Uv4); } set { m_Uv4 = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        public BoneWeight[] boneWeights { get { return Copy(m_BoneWeights); } set { m_BoneWeights = Copy(value); } }
        public Matrix4x4[] bindposes { get { return Copy(m_Bindposes); } set { m_Bindposes = Copy(value); } }

        public void SetVertices(List<Vector3> v) { vertices = v == null ? null : v.ToArray(); }

        public void SetUVs(int channel, List<Vector2> v)
        {
            Vector2[] a = v == null ? new Vector2[0] : v.ToArray();
            // Any channel outside 0 to 3 is dropped without a message; Unity accepts UV channels 0
            // to 7.
            if (channel == 0) m_Uv = a; else if (channel == 1) m_Uv2 = a; else if (channel == 2) m_Uv3 = a; else if (channel == 3) m_Uv4 = a;
        }

        public int subMeshCount
        {
            get { return m_Indices.Count; }
            set
            {
                if (value < 0) value = 0;
                while (m_Indices.Count > value) { m_Indices.RemoveAt(m_Indices.Count - 1); m_Topology.RemoveAt(m_Topology.Count - 1); }
                while (m_Indices.Count < value) { m_Indices.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
            }
        }

        // All triangle sub-meshes one after the other; setting makes a single sub-mesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_Indices.Count; i++)
                    if (m_Topology[i] == MeshTopology.Triangles) all.AddRange(m_Indices[i]);
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetIndices(value, MeshTopology.Triangles, 0);
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_Indices.Count) throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
            return Copy(m_Indices[submesh]);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetIndices(triangles == null ? null : triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= m_Indices.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            // Indices are not checked against the vertex count; Unity logs an error and keeps the
            // old indices when an index points past the last vertex.
            int[] a = Copy(indices);
            if (baseVertex != 0) for (int i = 0; i < a.Length; i++) a[i] += baseVertex;
            m_Indices[submesh] = a;
            m_Topology[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Colors = new Color[0]; m_BoneWeights = new BoneWeight[0];
            m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Uv3 = new Vector2[0]; m_Uv4 = new Vector2[0];
            for (int i = 0; i < m_Indices.Count; i++) m_Indices[i] = new int[0];
            bounds = new Bounds();
        }

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            bounds = b;
        }

        // Area-weighted face normals summed per vertex over all triangle sub-meshes.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_Indices.Count; s++)
            {
                if (m_Topology[s] != MeshTopology.Triangles) continue;
                int[] t = m_Indices[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int a = t[i], b = t[i + 1], c = t[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        // Every instance's vertices (moved by its matrix) and the triangles of its subMeshIndex, one after the other.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            // hasLightmapData is ignored; in Unity, true moves each instance's second UV set by
            // its lightmap scale and offset.
            var v = new List<Vector3>(); var nr = new List<Vector3>(); var col = new List<Color>();
            var uvs = new List<Vector2>[] { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
            bool hasN = false, hasC = false;
            bool[] hasUv = new bool[4];
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                hasN |= ci.mesh.m_Normals.Length > 0; hasC |= ci.mesh.m_Colors.Length > 0;
                for (int k = 0; k < 4; k++) hasUv[k] |= ci.mesh.Channel(k).Length > 0;
            }
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (var ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = v.Count, count = m.m_Vertices.Length;
                Matrix4x4 inv = ci.transform.inverse; // normals move by the inverse transpose
                for (int i = 0; i < count; i++)
                {
                    v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                    if (hasN)
                    {
                        Vector3 n = i < m.m_Normals.Length ? m.m_Normals[i] : Vector3.zero;
                        if (useMatrices) n = new Vector3(inv.m00 * n.x + inv.m10 * n.y + inv.m20 * n.z, inv.m01 * n.x + inv.m11 * n.y + inv.m21 * n.z, inv.m02 * n.x + inv.m12 * n.y + inv.m22 * n.z).normalized;
                        nr.Add(n);
                    }
                    if (hasC) col.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                    for (int k = 0; k < 4; k++)
                    {
                        Vector2[] ch = m.Channel(k);
                        if (hasUv[k]) uvs[k].Add(i < ch.Length ? ch[i] : Vector2.zero);
                    }
                }
                int[] t = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.m_Indices.Count ? m.m_Indices[ci.subMeshIndex] : new int[0];
                var shifted = new int[t.Length];
                for (int i = 0; i < t.Length; i++) shifted[i] = t[i] + offset;
                if (mergeSubMeshes) merged.AddRange(shifted); else subs.Add(shifted);
            }
            if (mergeSubMeshes) subs.Add(merged.ToArray());
            m_Vertices = v.ToArray(); m_Normals = nr.ToArray(); m_Colors = col.ToArray(); m_BoneWeights = new BoneWeight[0];
            m_Uv = uvs[0].ToArray(); m_Uv2 = uvs[1].ToArray(); m_Uv3 = uvs[2].ToArray(); m_Uv4 = uvs[3].ToArray();
            m_Indices = subs;
            m_Topology = new List<MeshTopology>();
            for (int i = 0; i < subs.Count; i++) m_Topology.Add(MeshTopology.Triangles);
            RecalculateBounds();
        }

        Vector2[] Channel(int k) => k == 0 ? m_Uv : k == 1 ? m_Uv2 : k == 2 ? m_Uv3 : m_Uv4;

        // The copy Unity makes when MeshFilter.mesh (or SkinnedMeshRenderer.BakeMesh) is used.
        internal void CopyInto(Mesh to)
        {
            to.m_Vertices = Copy(m_Vertices); to.m_Normals = Copy(m_Normals); to.m_Colors = Copy(m_Colors);
            to.m_Uv = Copy(m_Uv); to.m_Uv2 = Copy(m_Uv2); to.m_Uv3 = Copy(m_Uv3); to.m_Uv4 = Copy(m_Uv4);
            to.m_BoneWeights = Copy(m_BoneWeights); to.m_Bindposes = Copy(m_Bindposes);
            to.m_Indices = new List<int[]>();
            foreach (int[] t in m_Indices) to.m_Indices.Add(Copy(t));
            to.m_Topology = new List<MeshTopology>(m_Topology);
            to.bounds = bounds; to.indexFormat = indexFormat;
        }
    }
}
