/*
 * Row widgets for the stats panel's player list, filled by MultiplayerPlayerData.DrawItem.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class MultiplayerStatsPlayerItem : UI_ListViewItem
{
	public Image playerIconImage;
 
	public Text playerNameText;
 
	public Text playerPingText;
}
