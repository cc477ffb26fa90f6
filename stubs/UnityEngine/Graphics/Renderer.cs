// Stand-in for the Unity engine (UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, MeshFilter):
// plain, hold what is set, render nothing; bounds come from the mesh, materials and meshes are copied on first access as Unity does.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        Dictionary<string, object> m_Block = new Dictionary<string, object>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                var a = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                a[0] = value;
                m_Materials = a;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The first access gives this renderer its own copy of the shared material.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Own(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        Material Own(int i)
        {
            Material m = m_Materials[i];
            if (m == null || ReferenceEquals(m.owner, this)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)", owner = this };
            var a = (Material[])m_Materials.Clone(); // a fresh array, so a cloned renderer keeps its own
            a[i] = copy;
            m_Materials = a;
            return copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.values = new Dictionary<string, object>(m_Block); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties.values); }

        internal virtual Mesh BoundsMesh
        {
            get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; }
        }

        // World-space box around the mesh bounds, or an empty box at the position.
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = m.bounds;
                Matrix4x4 w = transform.localToWorldMatrix;
                var b = new Bounds(w.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 e = lb.extents;
                    b.Encapsulate(w.MultiplyPoint3x4(lb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Dictionary<int, float> m_BlendShapes = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public bool forceMatrixRecalculationPerRender { get; set; }

        internal override Mesh BoundsMesh => sharedMesh;

        public float GetBlendShapeWeight(int index) => m_BlendShapes.TryGetValue(index, out float w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) { m_BlendShapes[index] = value; }

        // No skinning happens here: the baked mesh is the shared mesh as it is.
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh != null) sharedMesh.CopyInto(mesh); else mesh.Clear();
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // The first access gives this filter its own copy of the shared mesh (or a new empty one).
        public Mesh mesh
        {
            get
            {
                Mesh m = sharedMesh;
                if (m != null && ReferenceEquals(m.owner, this)) return m;
                var copy = new Mesh { owner = this };
                if (m != null) { m.CopyInto(copy); copy.name = m.name + " Instance"; }
                sharedMesh = copy;
                return copy;
            }
            set { sharedMesh = value; }
        }
    }
}
