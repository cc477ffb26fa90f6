using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows descriptionObject only while the pointer is over this UI element; it is hidden from Awake.
/// </summary>
public class EditorDescriptionPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject descriptionObject;

    // Use this for initialization
    void Awake()
    {
        descriptionObject.SetActive(false);
    }

    //Do this when the cursor enters the rect area of this selectable UI object.
    public void OnPointerEnter(PointerEventData eventData)
    {
        descriptionObject.gameObject.SetActive(true);
    }

    //Do this when the cursor exits the rect area of this selectable UI object.
    public void OnPointerExit(PointerEventData eventData)
    {
        descriptionObject.gameObject.SetActive(false);
    }
}
