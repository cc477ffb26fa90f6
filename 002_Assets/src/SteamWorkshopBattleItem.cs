/*
 * Stack panel item holding only UI references: icon, name, vote counts, subscribe button and
 * loading object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamWorkshopBattleItem : UI_StackPanelItem
{
    public Image iconImage;
    public Text nameText;
    public Button subscribeButton;
    public Text upvotesText;
    public Text downvotesText;
    public GameObject loadingImage;
}
