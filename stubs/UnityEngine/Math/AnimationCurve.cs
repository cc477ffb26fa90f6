// Stand-in for the Unity engine (UnityEngine.AnimationCurve, Keyframe): real Hermite curve evaluation, clamped at the ends.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Unity's Keyframe also carries in and out weights and a weighted mode; with none here,
        /// every segment is evaluated as an unweighted Hermite curve.
        /// </summary>
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() { }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Curve.Clone(); }
            set
            {
                m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length => m_Curve.Length;
        public Keyframe this[int index] => m_Curve[index];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Curve.Length && m_Curve[i].time < key.time) i++;
            if (i < m_Curve.Length && m_Curve[i].time == key.time) return -1;
            Keyframe[] k = new Keyframe[m_Curve.Length + 1];
            Array.Copy(m_Curve, 0, k, 0, i);
            k[i] = key;
            Array.Copy(m_Curve, i, k, i + 1, m_Curve.Length - i);
            m_Curve = k;
            return i;
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Curve;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time, t = (time - a.time) / dt;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

        // Sets both tangents of a key to one slope: the slopes to its neighbours blended by weight (0 = their mean).
        public void SmoothTangents(int index, float weight)
        {
            Keyframe[] k = m_Curve;
            if (index < 0 || index >= k.Length || k.Length < 2) return;
            float m;
            if (index == 0) m = (k[1].value - k[0].value) / (k[1].time - k[0].time);
            else if (index == k.Length - 1) m = (k[index].value - k[index - 1].value) / (k[index].time - k[index - 1].time);
            else
            {
                float m1 = (k[index].value - k[index - 1].value) / (k[index].time - k[index - 1].time);
                float m2 = (k[index + 1].value - k[index].value) / (k[index + 1].time - k[index].time);
                m = (1f + weight) * 0.5f * m1 + (1f - weight) * 0.5f * m2;
            }
            k[index].inTangent = m;
            k[index].outTangent = m;
        }
    }
}
