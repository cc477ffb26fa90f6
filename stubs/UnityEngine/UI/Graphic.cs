// Stand-in for the Unity UI package (UnityEngine.UI.Graphic, Image, Text): hold what is set, draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public bool preserveAspect;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public Font font;
        public int fontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        // Plain estimates: no font metrics here.
        public float preferredWidth { get { return TextSize.Width(m_Text, fontSize); } }
        public float preferredHeight { get { return TextSize.Height(m_Text, fontSize); } }
    }

    static class TextSize
    {
        /// <summary>
        /// Width allows half the font size for each character of the longest line, and Height
        /// allows one font size per line. For example, "ab\ncde" at size 14 gives a width of 3 × 14
        /// × 0.5 = 21 and a height of 2 × 14 = 28. Unity measures these with the font instead.
        /// </summary>
        public static float Width(string s, float fontSize)
        {
            int longest = 0;
            foreach (string line in (s ?? "").Split('\n')) if (line.Length > longest) longest = line.Length;
            return longest * fontSize * 0.5f;
        }

        public static float Height(string s, float fontSize)
        {
            return string.IsNullOrEmpty(s) ? 0f : s.Split('\n').Length * fontSize;
        }
    }
}
