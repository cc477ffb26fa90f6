/*
 * Shows a shared tooltip while the pointer is over this UI element by passing its text and
 * placement settings to the Tooltip singleton, and hides it on exit or Close. The mouseIsOver flag
 * records whether this element is currently hovered, so text updates reach the visible tooltip
 * only then.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TextTooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public TextTooltip.TooltipPosition position;

	[TextArea(5, 7)]
	public string text;

	public Vector2 extraOffset;

	public bool deactivate;

	public float maxWidth;

	private bool mouseIsOver;

	private RectTransform rt;

	public enum TooltipPosition
	{

		Top,

		Right,

		Left,

		Down
	}

	public RectTransform Rt
	{

		get
		{
			return this.rt;
		}
	}

	public bool MouseIsOver
	{

		get
		{
			return this.mouseIsOver;
		}
	}

	private void Awake()
	{
		// OnPointerEnter passes rt for positioning, so Awake must run before any pointer event.
		this.rt = base.gameObject.GetComponent<RectTransform>();
	}

	public void SetTextAndUpdate(string text)
	{
		this.text = text;
		if (this.mouseIsOver)
		{
			Tooltip.Instance.SetText(text);
		}
	}

	public void Close()
	{
		// Calling Close on an element that is not hovered leaves the shared tooltip untouched.
		if (this.mouseIsOver)
		{
			this.mouseIsOver = false;
			Tooltip.Instance.HideTooltip();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// With deactivate set, entering shows nothing, but exiting still hides the shared tooltip.
		if (this.deactivate)
		{
			return;
		}
		this.mouseIsOver = true;
		Tooltip.Instance.SetText(this.text);
		Tooltip.Instance.SetTooltipPosition(this.position, this.rt, this.extraOffset, this.maxWidth);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.mouseIsOver = false;
		Tooltip.Instance.HideTooltip();
	}
}
