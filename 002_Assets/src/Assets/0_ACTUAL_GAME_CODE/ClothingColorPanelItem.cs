/*
 * Holds the scene references for one color row: swatch, RGB sliders and text fields, picker,
 * copy/paste and bookmark buttons, the two content containers and the bookmark stack panel.
 * ClothingColorPanelItemData.DrawItem fills these and wires their events.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClothingColorPanelItem : UI_ListViewItem
{
	public Image colorImage;

	
	public Slider rSlider;

	
	public Slider gSlider;

	
	public Slider bSlider;

	
	public InputField rText;

	
	public InputField gText;

	
	public InputField bText;

	
	public UI_ColorPicker colorPicker;

	
	public Button bookmarkButton;

	
	public Image bookmarkButtonDeactivatedImage;

	
	public Image bookmarkbuttonActivatedImage;

	
	public Button copyPasteButton;

	
	public Image copyPasteButtonImage;

	
	public TextTooltip copyPasteButtonTooltip;

	
	public Sprite copySprite;

	
	public Sprite pasteSprite;

	
	public Button bookmarkListButton;

	
	public RectTransform defaultContent;

	
	public RectTransform bookmarkContent;

	
	public Button closeBookmarkPanelButton;

	
	public UI_StackPanel stackPanel;
}
