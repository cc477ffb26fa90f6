using UnityEngine;
using UnityEngine.UI;

// A colour of the clothing colour panel's bookmarks.
public class ColorItem : UI_StackPanelItem
{
	/// <summary>
	/// Shows the colour that this bookmark item stands for.
	/// </summary>
	public Image colorImage;
	public Sprite fillSprite;
	public Button removeButton;
}
