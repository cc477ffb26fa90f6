/*
 * List view item for one invitable player. It holds the icon sprites and colors for both states
 * plus the name and invite button.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyInviteItem : UI_ListViewItem
{
    public Sprite tickSprite;
    public Color tickSpriteColor;
    public Sprite addSprite;
    public Color addSpriteColor;
    public Image iconImage;
    public Text nameText;
    public Button inviteButton;
}
