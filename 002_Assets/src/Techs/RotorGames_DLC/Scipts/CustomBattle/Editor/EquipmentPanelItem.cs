/*
 * Holds references to one equipment row's icon, name, two buttons and lock tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentPanelItem : UI_ListViewItem
{
	public Image iconImage;
	public Text nameText;
	public Button attachmentButton;
	public Button colorCircleButton;
	public TextTooltip lockedTooltip;
}
