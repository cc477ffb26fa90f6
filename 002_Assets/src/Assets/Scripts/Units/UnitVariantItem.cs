/*
 * Stack panel item that holds an icon image and its tooltip.
 */
using UnityEngine.UI;

public class UnitVariantItem : UI_StackPanelItem
{
	public Image iconImage;

	public CustomTooltip tooltip;
}
