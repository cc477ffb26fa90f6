using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Raises events when the pointer enters a UI element, every frame while it is over it, and when it leaves.
public class HoverDetector : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UnityEvent onHoverStarted = new UnityEvent();
    public UnityEvent onWhileHovered = new UnityEvent();
    public UnityEvent onHoverEnded = new UnityEvent();

    private bool isHovered;

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        onHoverStarted.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        EndHover();
    }

    private void Update()
    {
        if (isHovered)
            onWhileHovered.Invoke();
    }

    private void OnDisable()
    {
        EndHover();
    }

    private void EndHover()
    {
        if (!isHovered)
            return;
        isHovered = false;
        onHoverEnded.Invoke();
    }
}
