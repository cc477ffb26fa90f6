/*
 * Builds a centred TextMeshPro label at runtime that turns toward the camera, and lets its owner
 * replace the text through SetText.
 */
using UnityEngine;
using TMPro;

public class EditorFillAmountText : MonoBehaviour
{
    TextMeshPro tmp;
    RectTransform rt;

    void Awake()
    {
        tmp = gameObject.AddComponent<TextMeshPro>();
        rt = gameObject.GetComponent<RectTransform>();

        tmp.alignment = TextAlignmentOptions.Center;

        tmp.fontSize = 15;

        // With auto-size off, the 10 by 3 size set below stays as the text box.
        tmp.autoSizeTextContainer = false;

        if (rt != null)
        {
            rt.sizeDelta = new Vector2(10, 3);
        }

        FaceCamera faceCam = gameObject.AddComponent<FaceCamera>();
        faceCam.inverse = true;
        faceCam.ignoreHeight = true;
        gameObject.tag = "IgnoreEditorPreview";
    }

    public void SetText(string text)
    {
        if (tmp != null)
        {
            tmp.text = text;
        }
    }
}
