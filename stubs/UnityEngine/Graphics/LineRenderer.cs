// Stand-in for the Unity engine (UnityEngine.LineRenderer, TrailRenderer, LineAlignment, LineTextureMode): plain, hold the points and settings, draw nothing.
using System;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1 }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        float m_StartWidth = 1f, m_EndWidth = 1f;

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public Gradient colorGradient { get; set; } = new Gradient();
        /// <summary>
        /// startColor and endColor are stored apart from colorGradient here; in Unity they read and
        /// write the gradient's first and last keys.
        /// </summary>
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;

        // As in Unity, the end widths are the width curve times the multiplier.
        public float startWidth { get { return m_StartWidth * widthMultiplier; } set { m_StartWidth = widthMultiplier != 0f ? value / widthMultiplier : value; } }
        public float endWidth { get { return m_EndWidth * widthMultiplier; } set { m_EndWidth = widthMultiplier != 0f ? value / widthMultiplier : value; } }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                var a = new Vector3[Math.Max(value, 0)];
                Array.Copy(m_Positions, a, Math.Min(a.Length, m_Positions.Length));
                m_Positions = a;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;

        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
    }

    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }
}
