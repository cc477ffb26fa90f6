/*
 * List view row that exposes a player icon image and a toggle switch.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropPlanePlayerItem : UI_ListViewItem
{
    public Image playerIcon;

    public ToggleButtonSwitch playerSwitch;
}
