/*
 * Holds the scene references of one entry in the file browser list, for other scripts to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_FileBrowserItem : UI_StackPanelItem {
    public Image icon;
    public ScalableImage iconScale;
    public Button deleteButton;
    public Text nameText;
    public Image loadingIcon;
    public TextTooltip tooltip;
    public RectTransform autosavePanel;
    public Button[] autosaveButtons;
}
