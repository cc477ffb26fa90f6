/*
 * Lets a UI window be moved by dragging a bar. At Awake, DraggableWindow adds a DraggableWindowBar
 * to its dragBar. Unless keepAtLastPosition is set, the window returns to its Awake position each
 * time it is enabled. The bar moves the window by the pointer delta and keeps it inside the root
 * RectTransform's rectangle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableWindow : MonoBehaviour
{
    private void Awake()
    {
        bool noDragBar = this.dragBar == null;
        if (!noDragBar)
        {
            this.dragBar.AddComponent<DraggableWindowBar>().window = base.gameObject.GetComponent<RectTransform>();
            this.originalPosition = base.gameObject.transform.localPosition;
        }
    }

    private void OnEnable()
    {
        bool resetPosition = !this.keepAtLastPosition;
        if (resetPosition)
        {
            base.gameObject.transform.localPosition = this.originalPosition;
        }
    }

    public GameObject dragBar;

    public bool keepAtLastPosition;

    private Vector3 originalPosition;
}

public class DraggableWindowBar : MonoBehaviour, IDragHandler, IEventSystemHandler
{
    private void Awake()
    {
        // The bounds come from the RectTransform on the root of the hierarchy.
        this.canvas = base.gameObject.transform.root.GetComponent<RectTransform>();
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Moves the window first and then clamps its local position back into range.
        this.window.transform.position += new Vector3(eventData.delta.x, eventData.delta.y, 0f);
        Vector3 localPosition = this.window.localPosition;
        // The allowed range keeps the window's edges inside the canvas. For example, a canvas min
        // x of -960 and a window min x of -100 allow localPosition.x down to -860.
        Vector3 min = this.canvas.rect.min - this.window.rect.min;
        Vector3 max = this.canvas.rect.max - this.window.rect.max;
        localPosition.x = Mathp.Clamp(this.window.localPosition.x, min.x, max.x);
        localPosition.y = Mathp.Clamp(this.window.localPosition.y, min.y, max.y);
        this.window.localPosition = localPosition;
    }

    public RectTransform window;

    private RectTransform canvas;
}
