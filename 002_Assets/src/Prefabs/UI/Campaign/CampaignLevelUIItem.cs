/*
 * List-view item type for campaign levels that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignLevelUIItem : UI_ListViewItem
{
}
