/*
 * Holds the inspector-assigned UI references for one placement list entry: icon, scrollable name,
 * description, variant and bookmark buttons with tooltips and on/off images, add/minus sprites and
 * a variants stack panel.
 */
using UnityEngine;
using UnityEngine.UI;

    public class PlacementItem : UI_ListViewItem
    {
        public Image iconImage;
        public ScrollRect nameScrollRect;
        public Text nameText;
        public Text descriptionText;
        public Button variantsButton;
        public Button bookmarkButton;
        public Image bookmarkButtonOffImage;
        public Image bookmarkButtonOnImage;
        public TextTooltip bookmarkButtonTooltip;
        public TextTooltip variantsButtonTooltip;
        public Sprite addSprite;
        public Sprite minusSprite;

        public UI_StackPanel variantsStackPanel;
        public HoverDetector hoverDetector;
        public float nameScrollRectWidth;
    }
