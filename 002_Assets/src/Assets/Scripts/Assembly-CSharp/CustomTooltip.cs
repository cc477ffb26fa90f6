/*
 * Shows tooltip content for this UI element through the shared Tooltip instance on pointer enter,
 * passing contentPrefab and whatever SetTooltipData last stored, positioned by this element's
 * RectTransform, and hides it on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomTooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	public void OnPointerEnter(PointerEventData eventData)
	{
		Tooltip.Instance.SetTooltipContent(this.contentPrefab, this.tooltipData);
		Tooltip.Instance.SetTooltipPosition(this.position, base.gameObject.GetComponent<RectTransform>(), default(Vector2), 0f);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		Tooltip.Instance.HideTooltip();
	}

	public void SetTooltipData(object data)
	{
		this.tooltipData = data;
	}

	public RectTransform contentPrefab;

	public TextTooltip.TooltipPosition position;

	private object tooltipData;
}
