using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List view item for one lobby member: icon, ready icon, name and kick button.
/// </summary>
public class LobbyPlayerItem : UI_ListViewItem
{
    public Image iconImage;
    public Image readyIcon;
    public Text nameText;
    public Button kickButton;
}
