using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

/// <summary>
/// Class that writes a description about a ToggleButton and renders it in the text field when the button is hovered.
/// </summary>
public class ToggleButtonDescription : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [TextArea(5, 5)] public string description;
    public Text text;
    string oldText;

    /// <summary>
    /// Shows this description and keeps it in the text field after the pointer leaves.
    /// </summary>
    /// <param name="eventData">PointerEventData from this event.</param>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Storing description as oldText makes the next pointer exit keep it showing.
        oldText = description;
        text.text = description;
    }

    /// <summary>
    /// Called when the pointer starts hovering this button. Shows this description in the text field.
    /// </summary>
    /// <param name="eventData">PointerEventData from this event.</param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Captures whatever is shown, possibly another button's clicked description, for exit to
        // restore.
        oldText = text.text;
        text.text = description;
    }

    /// <summary>
    /// Called when the pointer stops hovering this button. Restores the previous text.
    /// </summary>
    /// <param name="eventData">PointerEventData from this event.</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        text.text = oldText;
    }
}
