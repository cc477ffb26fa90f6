// Stand-in for the Unity UI package (UnityEngine.UI.InputField): real text with validation and change event; typing is setting text.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber = 2, DecimalNumber = 3 }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] ContentType m_ContentType;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnValidateInput onValidateInput;

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        // No keyboard focus here: focused means selected in the EventSystem.
        public bool isFocused
        {
            get
            {
                EventSystem es = EventSystem.current;
                return es != null && es.currentSelectedGameObject == gameObject;
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        // The caret is not kept.
        public void MoveTextEnd(bool shift) { }

        // As Unity: each character goes through onValidateInput, else through the content type's rule.
        void SetText(string value, bool sendCallback)
        {
            if (m_Text == value) return;
            if (value == null) value = "";
            // Newlines and tabs are always stripped, as Unity does for a single-line field; this
            // stub has no multi-line mode and no character limit.
            value = value.Replace("\0", "").Replace("\n", "").Replace("\t", "");
            if (onValidateInput != null || m_ContentType != ContentType.Standard)
            {
                string s = "";
                foreach (char ch in value)
                {
                    char c = onValidateInput != null ? onValidateInput(s, s.Length, ch) : Validate(s, ch);
                    if (c != '\0') s += c;
                }
                value = s;
            }
            m_Text = value;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        char Validate(string s, char ch)
        {
            if (ch >= '0' && ch <= '9') return ch;
            if (ch == '-' && s.Length == 0) return ch;
            if ((ch == '.' || ch == ',') && m_ContentType == ContentType.DecimalNumber && s.IndexOf('.') < 0 && s.IndexOf(',') < 0) return ch;
            return '\0';
        }
    }
}
