using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the UI references for one workshop unit row: icon, loading indicator and name.
/// </summary>
public class CustomUnitWorkshopPanelItem : UI_StackPanelItem
{
	public Image iconImage;
	public GameObject loadingImage;
	public Text nameText;
}
