using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Sits on the debug console's InputField and reports clicks into it.
public class ConsoleInputField : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent onClicked = new UnityEvent();

    public void OnPointerClick(PointerEventData eventData)
    {
        onClicked.Invoke();
    }
}
