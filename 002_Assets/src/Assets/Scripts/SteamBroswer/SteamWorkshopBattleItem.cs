/*
 * Copies the fields of one Steam Workshop query result into a data object and draws it into a row
 * of a stack panel list. DrawItem fills a row widget with the title and the current sprite, and
 * records which widget and list index it last drew into. When the preview sprite arrives later,
 * SetIcon stores it and repaints only if that recorded index is still among the list view's
 * visible ids. DrawIcon switches between the icon image and the loading placeholder, depending on
 * whether a sprite is present yet.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using Steamworks.Ugc;

public class SteamWorkshopBattleItemData : UI_StackPanel.UI_StackPanelItemData
{
	public string	title;
	public string	description;
	public uint		upvotes;
	public uint		downvotes;
	public string	iconUrl;
	public Sprite	icon;
	public ulong	itemId;
	public ulong	ownerId;
	public ulong	subscriberCount;
	public Item		queryItem;

	int index;

	public SteamWorkshopBattleItemData(Item queryItem, int index)
	{
		this.queryItem	= queryItem;
		title			= queryItem.Title; 
		description		= queryItem.Description;
		upvotes			= queryItem.VotesUp;
		downvotes		= queryItem.VotesDown;
		iconUrl			= queryItem.PreviewImageUrl;
		itemId			= queryItem.Id;
		ownerId			= queryItem.Owner.Id;
		subscriberCount	= queryItem.NumUniqueSubscriptions;
		this.index		= index;
	}

	/// <summary>
	/// SetIcon uses this widget and this index to find which row, if any, still shows this entry.
	/// </summary>
	UI_StackPanelItem lastPhysicalItem;
	public int lastIndex;
	public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
	{
		lastPhysicalItem = item;
		lastIndex = index;

		SteamWorkshopBattleItem resultsItem = (SteamWorkshopBattleItem)item;
		// A null or empty title falls back to a placeholder label so that the row is never blank.
		resultsItem.nameText.text = String.IsNullOrEmpty(title) ? "[Missing Name]" : title;
		resultsItem.iconImage.sprite = null;
		resultsItem.iconImage.sprite = icon;
		DrawIcon(resultsItem);
	}

	public void SetIcon(Sprite icon)
    {
		this.icon = icon;
		// Repaints at most one row and stops at the first visible id equal to lastIndex. If no
		// visible id matches, only the stored sprite changes, and the next DrawItem shows it.
		foreach(int index in SteamWorkshopPanel.Instance.listView.GetVisibleIds())
        {
			if(index != lastIndex || lastPhysicalItem == null)
            {
				continue;
            }

			SteamWorkshopBattleItem item = (SteamWorkshopBattleItem) lastPhysicalItem;
			item.iconImage.sprite = null;
			item.iconImage.sprite = icon;

			DrawIcon(item);

			break;
        }
    }

	private void DrawIcon(SteamWorkshopBattleItem item)
    {
		// A null sprite shows the loading placeholder and hides the image, and a set sprite does
		// the reverse. Each SetActive call runs only when activeInHierarchy differs from the
		// wanted state.
		if (icon == null)
		{
			if (item.iconImage.gameObject.activeInHierarchy) item.iconImage.gameObject.SetActive(false);
			if (!item.loadingImage.activeInHierarchy) item.loadingImage.SetActive(true);
		}
		else
		{
			if (!item.iconImage.gameObject.activeInHierarchy) item.iconImage.gameObject.SetActive(true);
			if (item.loadingImage.activeInHierarchy) item.loadingImage.SetActive(false);
		}
	}
}
