using TMPro;
using UnityEngine;

public class TextSign : MonoBehaviour
{
    public TextMeshPro text;

    /// <summary>
    /// text must be assigned in the Inspector before this is called.
    /// </summary>
    public void SetDisplayText(string textData)
    {
        text.text = textData;
    }
}
