// Stand-in for TextMeshPro (TMPro.TMP_Text, TextMeshPro, TextMeshProUGUI, TMP_FontAsset): hold what is set, draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514, Bottom = 1026 }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] string m_text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;

        public virtual string text { get { return m_text; } set { m_text = value; } }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        // Plain estimate: no font metrics here.
        public float preferredWidth { get { return TextSize.Width(m_text, fontSize); } }
    }

    public class TextMeshPro : TMP_Text
    {
        public bool autoSizeTextContainer;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
