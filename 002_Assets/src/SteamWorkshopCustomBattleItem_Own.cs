/*
 * List view item holding only an icon image and a name text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamWorkshopCustomBattleItem_Own : UI_ListViewItem
{
    public Image iconImage;
    public Text nameText;
}
