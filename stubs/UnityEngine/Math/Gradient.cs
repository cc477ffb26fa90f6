// Stand-in for the Unity engine (UnityEngine.Gradient and its keys): real colour gradient evaluation (blend mode).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = (GradientColorKey[])value.Clone(); Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time)); }
        }
        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = (GradientAlphaKey[])value.Clone(); Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        /// <summary>
        /// Always blends linearly between neighbouring keys; Unity's Gradient also has a mode
        /// property that can switch from blending to fixed steps, and this stub has no such
        /// property.
        /// </summary>
        public Color Evaluate(float time)
        {
            GradientColorKey[] c = m_ColorKeys;
            GradientAlphaKey[] a = m_AlphaKeys;
            Color col = Color.white;
            if (c.Length > 0)
            {
                int i = 0;
                while (i < c.Length && c[i].time < time) i++;
                if (i == 0) col = c[0].color;
                else if (i == c.Length) col = c[i - 1].color;
                else col = Color.Lerp(c[i - 1].color, c[i].color, (time - c[i - 1].time) / (c[i].time - c[i - 1].time));
            }
            float al = 1f;
            if (a.Length > 0)
            {
                int i = 0;
                while (i < a.Length && a[i].time < time) i++;
                if (i == 0) al = a[0].alpha;
                else if (i == a.Length) al = a[i - 1].alpha;
                else al = Mathf.Lerp(a[i - 1].alpha, a[i].alpha, (time - a[i - 1].time) / (a[i].time - a[i - 1].time));
            }
            col.a = al;
            return col;
        }
    }
}
