/*
 * List view item that holds the name and description Text fields of one campaign entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadCampaignItem : UI_ListViewItem
{
    public Text nameText;
    public Text descriptionText;
}
