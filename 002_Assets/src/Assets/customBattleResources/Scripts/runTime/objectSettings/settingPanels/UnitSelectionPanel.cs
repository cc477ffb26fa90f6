/*
 * Holds the scene references of one unit entry in a list, with its red and blue count controls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UnitSelectionItem : UI_ListViewItem
{
    public Text nameText;
    public Image iconImage;

    public Button redMinusButton, redPlusButton;
    public Text redText;

    public Button blueMinusButton, bluePlusButton;
    public Text blueText;
}
