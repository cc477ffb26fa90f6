// Stand-in for the Unity UI package (UnityEngine.UI.ScrollRect): holds its content and scroll positions; nothing scrolls by itself.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] float m_Horizontal;
        [SerializeField] float m_Vertical;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content;
        public RectTransform viewport;
        public float scrollSensitivity = 1f;

        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float horizontalNormalizedPosition { get { return m_Horizontal; } set { SetNormalized(value, m_Vertical); } }
        public float verticalNormalizedPosition { get { return m_Vertical; } set { SetNormalized(m_Horizontal, value); } }

        void SetNormalized(float h, float v)
        {
            // The value is stored as given and reported at once, while Unity moves the content and
            // reports the change in its late update.
            if (h == m_Horizontal && v == m_Vertical) return;
            m_Horizontal = h;
            m_Vertical = v;
            m_OnValueChanged.Invoke(new Vector2(h, v));
        }
    }
}
