/*
 * List view item exposing a check image, name text and info tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class PollItem : UI_ListViewItem
{
	public Image isChecked;
	public Text nameText;
	public TextTooltip infoTooltip;
}
