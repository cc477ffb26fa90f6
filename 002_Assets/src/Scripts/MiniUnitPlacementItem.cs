/*
 * List entry that carries an icon image and a tooltip.
 */
using UnityEngine.UI;

public class MiniUnitPlacementItem : UI_ListViewItem {
	public Image iconImage;
	public TextTooltip tooltip;
}
