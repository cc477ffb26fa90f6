/*
 * Holds the UI references for one list row: unit icon and name, delete and reorder buttons, and a
 * cooldown input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnitSpawnItem : UI_ListViewItem
{
    public Image unitIconImage;
    public Text unitNameText;

    public Button deleteButton;
    public Button moveUpButton;
    public Button moveDownButton;

    public InputField cooldownInputField;
}
