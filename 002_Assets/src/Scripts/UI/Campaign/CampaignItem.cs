/*
 * Holds the UI references for one campaign row in the workshop list.
 * CampaignsPanel.CampaignItemData fills in its texts and wires up its vote, play and unsubscribe
 * buttons when it draws the row.
 */
using Steamworks.Ugc;
using UnityEngine;
using UnityEngine.UI;

public class CampaignItem : UI_ListViewItem
{
    public Text nameText;
    public Text descriptionText;
    public Text authorText;
    public Button voteUpButton;
    public Button voteDownButton;
    public Text voteUpText;
    public Text voteDownText;
    public Button playButton;
    public Image playButtonImage;
    public Text playButtonText;
    public Button unsubscribeButton;
    public Image downloadProgressImage;
}
