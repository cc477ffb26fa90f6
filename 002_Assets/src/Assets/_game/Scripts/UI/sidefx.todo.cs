/*
 * Holds a Text, a Toggle and a UnityEvent, and receives pointer clicks through a handler that
 * takes no action.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TodoItem : MonoBehaviour, IPointerClickHandler
{
    public Text text;
    public Toggle toggle;
    [HideInInspector] public UnityEvent onClick = new UnityEvent();
    public void OnPointerClick(PointerEventData eventData)
    {
        
    }
}
