/*
 * Holds Inspector-assigned UI references for one saved custom unit row: its icon, texts and action
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomUnitItem : UI_StackPanelItem
{
	public Image iconImage;
	public ScalableImage iconScale;
	public TextTooltip tooltip;
	public Text nameText;
	public Text descriptionText;
	public Button overwriteButton;
	public Button loadButton;
	public Button deleteButton;
}
