using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List view item for one lobby: name, protection icon, amount and description.
/// </summary>
public class LobbyItem : UI_ListViewItem
{
    public Text nameText;
    public Image protectedIcon;
    public Text amountText;
    public Text descriptionText;
}
