// Stand-in for the Unity engine (UnityEngine.RectTransform): real anchors, pivot, size and rect, kept consistent with localPosition as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { Change(ref m_AnchorMin, value); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Change(ref m_AnchorMax, value); } }
        public Vector2 pivot { get { return m_Pivot; } set { Change(ref m_Pivot, value); } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { Change(ref m_SizeDelta, value); } }

        // The pivot's position relative to the reference point the anchors give in the parent's rect.
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 p = localPosition;
                Vector2 r = AnchorReference();
                return new Vector2(p.x - r.x, p.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference();
                localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector3(a.x, a.y, localPosition.z);
            }
            set
            {
                Vector2 r = AnchorReference();
                localPosition = new Vector3(r.x + value.x, r.y + value.y, value.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 o = offsetMin;
                Vector2 d = new Vector2(value.x - o.x, value.y - o.y);
                Vector2 a = anchoredPosition;
                sizeDelta = new Vector2(m_SizeDelta.x - d.x, m_SizeDelta.y - d.y);
                anchoredPosition = new Vector2(a.x + d.x * (1f - m_Pivot.x), a.y + d.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 o = offsetMax;
                Vector2 d = new Vector2(value.x - o.x, value.y - o.y);
                Vector2 a = anchoredPosition;
                sizeDelta = new Vector2(m_SizeDelta.x + d.x, m_SizeDelta.y + d.y);
                anchoredPosition = new Vector2(a.x + d.x * m_Pivot.x, a.y + d.y * m_Pivot.y);
            }
        }

        // Bottom left, top left, top right, bottom right, through the transform to world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Unity logs an error for a null or short array before returning; this stub returns
            // silently and leaves the array as it was.
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        Rect ParentRect()
        {
            RectTransform p = parent as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            return new Vector2(
                pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        // Unity keeps anchoredPosition (this one's and every descendant's) when anchors, pivot or size change.
        void Change(ref Vector2 field, Vector2 value)
        {
            if (field.x == value.x && field.y == value.y) return;
            var kept = new List<KeyValuePair<RectTransform, Vector2>>();
            kept.Add(new KeyValuePair<RectTransform, Vector2>(this, anchoredPosition));
            Descendants(this, kept);
            // Unity also sends OnRectTransformDimensionsChange to the components of a rect whose
            // size changes, so that layouts rebuild; no such message is sent here.
            field = value;
            foreach (var k in kept) k.Key.anchoredPosition = k.Value;
        }

        static void Descendants(Transform t, List<KeyValuePair<RectTransform, Vector2>> kept)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                Transform c = t.GetChild(i);
                if (c is RectTransform rc) kept.Add(new KeyValuePair<RectTransform, Vector2>(rc, rc.anchoredPosition));
                Descendants(c, kept);
            }
        }
    }
}
