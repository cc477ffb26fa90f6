using UnityEngine;
using UnityEngine.EventSystems; // Required when using Event data.

public class UIClickEvent : MonoBehaviour,IPointerClickHandler // required interface when using the OnPointerClick method.
{
    public delegate void Click();
    public event Click onClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        // The event is null when nothing is subscribed, so it must be checked before invoking.
        if (onClick != null)
        {
            onClick();
        }
    }
}
