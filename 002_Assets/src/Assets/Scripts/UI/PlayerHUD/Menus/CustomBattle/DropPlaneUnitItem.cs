/*
 * Holds the UI parts of one unit list row: icon, name, count buttons and the player aboard switch.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropPlaneUnitItem : UI_ListViewItem
{
    public Image iconImage;
    public Text nameText;
    public Button lessButton;
    public Text amountText;
    public Button moreButton;
    public GameObject player;
    public GameObject unit;
    public ToggleButtonSwitch selectedSwitch;
}
