/*
 * Abstract base for clickable entries of a UI_StackPanel: Awake caches the RectTransform and
 * Image, and a click reports this item's id to the panel unless the item is deactivated.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class UI_StackPanelItem : MonoBehaviour, IPointerClickHandler
{
    [HideInInspector]
    public UI_StackPanel stackPanel;
    [Readonly]
    public int id;
    
    [HideInInspector]
    public RectTransform rectTransform;
    [HideInInspector]
    public Image image;
    [HideInInspector]
    public bool deactivated;

    public Image colorizeImage;

    void Awake()
    {
        rectTransform = gameObject.GetComponent<RectTransform>();
        image = gameObject.GetComponent<Image>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (deactivated)
            return;
        // stackPanel is not assigned here and must be set before the first click.
        stackPanel.ItemClicked(id);
    }
}
