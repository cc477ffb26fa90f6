/*
 * Publishes, edits, finds and tracks Steam Workshop items whose content is an XML-serialized T.
 * Each item gets a local folder, wsPath plus WorkshopItem_<id>, holding
 * Content/SerializedContent.xml, WorkshopItemData.xml and Icon.png. CreateItem and UpdateItem fill
 * that folder through WriteItemData and then submit it to Steam with the required tags.
 * RequestItems queries published items filtered by tags, GetOwnItems reads the local records back,
 * and the remaining methods pass subscription, voting and deletion to the Steamworks UGC API.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;
using Steamworks;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Steamworks.Ugc;
using Steamworks.Data;

public class TSteamWorkshopV2<T> : IDisposable
{
    // Replace with the game's Steam app id
    private const uint SteamAppId = 0;

    private string wsPath;

    // Tags that should be included
    private string[] requiredTags;

    // Exludes all of the given tags from the query 
    private string[] excludedTags;

    public event SerializeError onSerializeErrorOccured;
    public string WsPath => wsPath;

    public TSteamWorkshopV2(string relativePath, string[] requiredTags, string[] excludedTags)
    {
        this.requiredTags = requiredTags;
        this.excludedTags = excludedTags;

        // relativePath is appended directly and folder names are appended after it, so it should
        // begin and end with a separator. For example, "/Workshop/" gives item folders like
        // <persistentDataPath>/Workshop/WorkshopItem_42.
        wsPath = Application.persistentDataPath + relativePath;

        if (!Directory.Exists(wsPath))
        {
            // A failed creation is only logged; WriteItemData creates any missing folders again
            // before it writes.
            try
            {
                Directory.CreateDirectory(wsPath);
            }
            catch
            {
                Debug.Log("[Steam]Could not create workshop path! (" + wsPath + ")");
            }
        }
    }

    private string GetFolderName(ulong id)
    {
        return "WorkshopItem_" + id;
    }

    /// <summary>
    /// Relative to wsPath, so callers prepend it themselves, as WriteItemData does.
    /// </summary>
    public string GetContentFilePath(ulong itemId)
    {
        return GetFolderName(itemId) + "/Content/SerializedContent.xml";
    }

    private string GetContentPath(ulong itemId)
    {
        return GetFolderName(itemId) + "/Content/";
    }

    private string GetItemDataPath(ulong itemId)
    {
        return GetFolderName(itemId) + "/WorkshopItemData.xml";
    }

    private string GetIconPath(ulong itemId)
    {
        return GetFolderName(itemId) + "/Icon.png";
    }

    /// <summary>
    /// A new item is first written under its current id, usually the default 0, so files land in
    /// WorkshopItem_0. Only after Steam accepts the item is the folder renamed to the id Steam
    /// assigned.
    /// </summary>
    public async Task<PublishResult> CreateItem(TWorkshopItemData wiData, T data)
    {
        // Write files in directory wsPath/ItemName/
        WriteItemData(wiData, data);

        // Save icon file in the directory wsPath/ItemName/
        if (wiData.icon != null)
        {
            wiData.SaveIcon(wsPath + GetFolderName(wiData.id) + "/");
        }

        // WithContent receives the Content folder that WriteItemData just set, and the preview is
        // whatever iconPath the record holds.
        Editor editor = Editor.NewCommunityFile
            .ForAppId(SteamAppId)
            .WithTitle(wiData.title)
            .WithDescription(wiData.description)
            .WithContent(wiData.contentPath)
            .WithPreviewFile(wiData.iconPath);

        switch (wiData.visibility)
        {
            case TWorkshopItemData.WorkshopVisibility.Public:
                editor.WithPublicVisibility();
                break;
            case TWorkshopItemData.WorkshopVisibility.Friends:
                editor.WithFriendsOnlyVisibility();
                break;
            case TWorkshopItemData.WorkshopVisibility.Private:
                editor.WithPrivateVisibility();
                break;
        }

        // Every required tag is attached so that RequestItems, which matches all of them, can find
        // the item again.
        for (int i = 0; i < requiredTags.Length; i++)
        {
            editor.WithTag(requiredTags[i]);
        }

        PublishResult result = await editor.SubmitAsync();
        if (result.Result == Result.OK)
        {
            // The record written before the id was known moves to the item's own id
            Directory.Move(wsPath + GetFolderName(wiData.id), wsPath + GetFolderName(result.FileId));
            // Directory.Move throws if a folder for the new id already exists.
            wiData.id = result.FileId;
            // Saving the icon and record again after the move points iconPath and contentPath at
            // the renamed folder and stores the new id in WorkshopItemData.xml.
            if (wiData.icon != null)
            {
                wiData.SaveIcon(wsPath + GetFolderName(wiData.id) + "/");
            }
            WriteItemData(wiData, data);
        }
        // On failure the files stay under the old id's folder and the id is unchanged, so
        // GetOwnItems still lists the item.
        return result;
    }

    /// <summary>
    /// Requires a published id. With the default id, or when Steam cannot find the item, nothing is
    /// written and a result marked Fail is returned. With updateIcon false, the local icon and the
    /// item's preview are left as they are.
    /// </summary>
    public async Task<PublishResult> UpdateItem(TWorkshopItemData wiData, T data, bool updateIcon = true)
    {
        if (wiData.id != default)
        {
            Item? foundItem = await Item.GetAsync(wiData.id);

            if(foundItem.HasValue)
            {
                // Write files in directory wsPath/ItemName/
                WriteItemData(wiData, data);

                // Save icon file in the directory wsPath/ItemName/
                if (updateIcon && wiData.icon != null)
                {
                    wiData.SaveIcon(wsPath + GetFolderName(wiData.id) + "/");
                }

                var editor = foundItem.Value.Edit();

                editor.WithTitle(wiData.title);
                editor.WithDescription(wiData.description);
                editor.WithContent(wiData.contentPath);
                if (updateIcon)
                    editor.WithPreviewFile(wiData.iconPath);

                switch (wiData.visibility)
                {
                    case TWorkshopItemData.WorkshopVisibility.Public:
                        editor.WithPublicVisibility();
                        break;
                    case TWorkshopItemData.WorkshopVisibility.Friends:
                        editor.WithFriendsOnlyVisibility();
                        break;
                    case TWorkshopItemData.WorkshopVisibility.Private:
                        editor.WithPrivateVisibility();
                        break;
                }

                for (int i = 0; i < requiredTags.Length; i++)
                {
                    editor.WithTag(requiredTags[i]);
                }

                return await editor.SubmitAsync();
            }
            else
            {
                return new PublishResult()
                {
                    Result = Result.Fail
                };
            }
        }
        else
        {
            Debug.Log($"[{nameof(TSteamWorkshopV2<T>)}] UpdateItem! id == default");
            return new PublishResult()
            {
                Result = Result.Fail
            };
        }
    }

    /// <summary>
    /// Being async void, this cannot be awaited and its errors do not reach the caller. The delete
    /// is sent only if Steam returns the item, and the local folder is left in place.
    /// </summary>
    public async void DeleteItem(ulong id)
    {
        if(id != default)
        {
            PublishedFileId pfID = new PublishedFileId()
            {
                Value = id
            };

            Item? foundItem = await Item.GetAsync(pfID);

            if(foundItem != null)
            {
                await SteamUGC.DeleteFileAsync(pfID);
            }
        }
        else
        {
            Debug.Log($"[{nameof(TSteamWorkshopV2<T>)}] DeleteItem! id == default");
        }
    }

    /// <summary>
    /// Creates the item folder and its Content subfolder if they are missing, then writes the
    /// content file and the record. contentPath is set first so the serialized record carries it.
    /// For example, wsPath ".../Workshop/" and id 42 give ".../Workshop/WorkshopItem_42/Content/".
    /// </summary>
    private void WriteItemData(TWorkshopItemData wiData, T data)
    {
        // Set this path for future
        wiData.contentPath = wsPath + GetContentPath(wiData.id);

        string itemPath = wsPath + GetFolderName(wiData.id);

        // Some steam functions need reference to directories
        if (!Directory.Exists(itemPath))
        {
            Directory.CreateDirectory(itemPath);
        }

        if(!Directory.Exists(wiData.contentPath))
        {
            Directory.CreateDirectory(wiData.contentPath);
        }

        try
        {
            XmlSerializer xmls = new XmlSerializer(typeof(T));
            using (StreamWriter sw = new StreamWriter(wsPath + GetContentFilePath(wiData.id)))
            {
                xmls.Serialize(sw, data);
            }
        }
        catch (Exception e)
        {
            // Errors from serializing the content go to onSerializeErrorOccured when it has
            // subscribers; otherwise they are dropped.
            if (onSerializeErrorOccured != null)
            {
                onSerializeErrorOccured(e);
            }
        }

        try
        {
            // icon is marked XmlIgnore, so only iconPath is stored; GetOwnItems reads this file
            // back.
            XmlSerializer xmls = new XmlSerializer(typeof(TWorkshopItemData));
            using (StreamWriter sw = new StreamWriter(wsPath + GetItemDataPath(wiData.id)))
            {
                xmls.Serialize(sw, wiData);
            }
        }
        catch
        {

        }
    }

    /// <summary>
    /// Builds one page of a Steam query over items that carry every required tag and none of the
    /// excluded ones, in the requested order. page is cast to int, and the nullable page from
    /// GetPageAsync is returned as it is.
    /// </summary>
    public async Task<ResultPage?> RequestItems(uint page, SteamWorkshopOrder order, string searchText, SteamWorkshopUserQueryType type = SteamWorkshopUserQueryType.Published, bool ownItems = false, int trendDays = 10000)
    {
        Query query = Query.Items;
        query.WhereSearchText(searchText);
        query.WithLongDescription(true);
        query.WithTrendDays(trendDays);
        // Makes the required tags an AND, so an item missing any one of them is left out.
        query.MatchAllTags();

        switch(order)
        {
            case SteamWorkshopOrder.RankedByVote:
                query.RankedByVotesUp();
                break;
            case SteamWorkshopOrder.RankedByPublicationDate:
                query.RankedByPublicationDate();
                break;
            case SteamWorkshopOrder.AcceptedForGameRankedByAcceptanceDate:
                query.RankedByAcceptanceDate();
                break;
            case SteamWorkshopOrder.RankedByTrend:
                query.RankedByTrend();
                break;
            case SteamWorkshopOrder.RankedByNumTimesReported:
                query.RankedByNumTimesReported();
                break;
            case SteamWorkshopOrder.NotYetRated:
                query.NotYetRated();
                break;
            case SteamWorkshopOrder.RankedByTotalVotesAsc:
                query.RankedByTotalVotesAsc();
                break;
            case SteamWorkshopOrder.RankedByVotesUp:
                query.RankedByVotesUp();
                break;
            case SteamWorkshopOrder.RankedByTextSearch:
                query.RankedByTextSearch();
                break;
            case SteamWorkshopOrder.RankedByTotalUniqueSubscriptions:
                query.RankedByTotalUniqueSubscriptions();
                break;
            case SteamWorkshopOrder.RankedByPlaytimeTrend:
                query.RankedByPlaytimeTrend();
                break;
            case SteamWorkshopOrder.RankedByTotalPlaytime:
                query.RankedByTotalPlaytime();
                break;
            case SteamWorkshopOrder.RankedByAveragePlaytimeTrend:
                query.RankedByAveragePlaytimeTrend();
                break;
            case SteamWorkshopOrder.RankedByLifetimeAveragePlaytime:
                query.RankedByLifetimeAveragePlaytime();
                break;
            case SteamWorkshopOrder.RankedByPlaytimeSessionsTrend:
                query.RankedByPlaytimeSessionsTrend();
                break;
            case SteamWorkshopOrder.RankedByLifetimePlaytimeSessions:
                query.RankedByLifetimePlaytimeSessions();
                break;
            default:
                query.RankedByVote();
                break;
        }

        // With ownItems set, the query is first limited to the signed-in SteamClient.SteamId and
        // then given the user filter that matches type.
        if (ownItems)
        {
            query.WhereUserPublished(SteamClient.SteamId);
            switch (type)
            {
                case SteamWorkshopUserQueryType.Published:
                    query.WhereUserPublished(default);
                    break;
                case SteamWorkshopUserQueryType.VotedOn:
                    query.WhereUserVotedOn(default);
                    break;
                case SteamWorkshopUserQueryType.VotedUp:
                    query.WhereUserVotedUp(default);
                    break;
                case SteamWorkshopUserQueryType.VotedDown:
                    query.WhereUserVotedDown(default);
                    break;
                case SteamWorkshopUserQueryType.WillVoteLater:
                    query.WhereUserWillVoteLater(default);
                    break;
                case SteamWorkshopUserQueryType.Favorited:
                    query.WhereUserFavorited(default);
                    break;
                case SteamWorkshopUserQueryType.Subscribed:
                    query.WhereUserSubscribed(default);
                    break;
                case SteamWorkshopUserQueryType.UsedOrPlayed:
                    query.WhereUserUsedOrPlayed(default);
                    break;
                case SteamWorkshopUserQueryType.Followed:
                    query.WhereUserFollowed(default);
                    break;
            }
        }

        // include given tags
        for (int i = 0; i < requiredTags.Length; i++)
        {
            query.WithTag(requiredTags[i]);
        }
        // exclude given tags
        for (int i = 0; i < excludedTags.Length; i++)
        {
            query.WithoutTag(excludedTags[i]);
        }

        return await query.GetPageAsync((int)page);
    }

    /// <summary>
    /// Reads local records rather than Steam: each subfolder of wsPath that holds a
    /// WorkshopItemData.xml adds one entry. It returns null when wsPath is missing and an empty
    /// array when there are no records, and it logs and skips records that fail to parse.
    /// </summary>
    public TWorkshopItemData[] GetOwnItems()
    {
        if (!Directory.Exists(wsPath))
        {
            return null;
        }

        string[] itemFolders = Directory.GetDirectories(wsPath);

        List<TWorkshopItemData> itemsData = new List<TWorkshopItemData>();

        for (int i = 0; i < itemFolders.Length; i++)
        {
            itemFolders[i] += "/";
            if (File.Exists(itemFolders[i] + "WorkshopItemData.xml"))
            {
                TWorkshopItemData workshopData = null;

                using (StreamReader sr = new StreamReader(itemFolders[i] + "WorkshopItemData.xml"))
                {
                    XmlSerializer xmls = new XmlSerializer(typeof(TWorkshopItemData));
                    try
                    {
                        // The reader prohibits DTDs and has no resolver, so it fetches nothing the
                        // file refers to.
                        workshopData = (TWorkshopItemData)xmls.Deserialize(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }));
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Error while extracting own workshop items!" + e.Message + "\n" + e.StackTrace);
                    }

                    if (workshopData != null)
                    {
                        itemsData.Add(workshopData);
                    }
                }
            }
        }


        return itemsData.ToArray();
    }

    /// <summary>
    /// Returns Steam's success flag for the subscription change, as SubscribeItem does.
    /// </summary>
    public async Task<bool> UnSubscribeItem(Item item)
    {
        return await item.Unsubscribe();
    }

    public async Task<bool> SubscribeItem(Item item)
    {
        return await item.Subscribe();
    }

    /// <summary>
    /// Fire-and-forget: async void gives the caller no completion or error, and VoteDown works the
    /// same way.
    /// </summary>
    public async void VoteUp(Item item)
    {
        await item.Vote(true);
    }

    public async void VoteDown(Item item)
    {
        await item.Vote(false);
    }

    public PublishedFileId[] GetSubscribedItemIds()
    {
        return SteamUGC.GetSubscribedItemIds();
    }

    public void Dispose()
    {

    }

    /// <summary>
    /// Signature for onSerializeErrorOccured, which receives the exception thrown while serializing
    /// T content.
    /// </summary>
    public delegate void SerializeError(Exception e);
}
