/*
 * Browses Steam Workshop campaigns and opens one for play. The filter, type, sort and page
 * controls each call StartQueryUpdate, which asks the workshop wrapper for a result page and
 * rebuilds the list from CampaignItemData entries. Each entry draws one CampaignItem row and wires
 * up voting, subscribing, unsubscribing and playing. Playing an installed item reads its
 * SerializedContent.xml into a Campaign and passes it to DrawCampaignPanel, which loads or creates
 * the progress save and opens the prepare panel. The static instance is how the nested item data
 * reaches the workshop, the sprites, the canvas group and the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;
using UnityEngine;
using UnityEngine.UI;

public class CampaignsPanel : MonoBehaviour
{
    /// <summary>
    /// The workshop folder and tag are passed to the wrapper in Awake. The progress folder is
    /// appended to the persistent data path here and in CampaignSave.Save.
    /// </summary>
    public const string defaultSavePath = "/Campaign_SteamWorkshop/";
    public const string campaignWorkshopTag = "Campaign";

    public const string defaultProgressSavePath = "/Campaign_Saves/";

    public Button closeButton;
    public Button updateButton;
    public Button createCampaignButton;

    public UI_ListView listView;
    public InputField filterInputField;
    public UI_Selection typeSelection;
    public UI_Selection sortSelection;
    public InputFieldIntLimiter pageInput;

    public Sprite playSprite;
    public Sprite downloadSprite;

    public CreateCampaignPanel ccp;
    public CampaignPreparePanel campaignPreparePanel;

    CanvasGroup cg;

    TSteamWorkshopV2<Campaign> workshop;
    public TSteamWorkshopV2<Campaign> Workshop
    {
        get
        {
            return workshop;
        }
    }

    /// <summary>
    /// Set in Awake; CampaignItemData goes through it to reach this panel's workshop, sprites,
    /// canvas group and list view.
    /// </summary>
    static CampaignsPanel instance;

    List<CampaignItemData> allItems = new List<CampaignItemData>();

    /// <summary>
    /// Counts down to a redraw of the visible rows once per second, so the play button labels
    /// follow subscription and download changes.
    /// </summary>
    float timer = 0;

    void Awake()
    {
        instance = this;

        cg = gameObject.GetComponent<CanvasGroup>();

        // SetActive(false) does not end this method, so the workshop, the listeners and the first
        // query are still set up after the message.
        if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
        {
            MessageSystem.Instance.ShowMessage("You are not logged into steam!", 3);
            gameObject.SetActive(false);
        }

        workshop = new TSteamWorkshopV2<Campaign>(defaultSavePath, new string[] { campaignWorkshopTag }, new string[] { "Customunit", "Prefab" });

        #region Button Events

        closeButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });

        // Both child panels bring this panel back to full alpha when they deactivate, which undoes
        // the hide done when they are opened.
        ccp.onDeactivate += () =>
        {
            cg.alpha = 1;
        };

        campaignPreparePanel.onDeactivate += () =>
        {
            cg.alpha = 1;
        };

        createCampaignButton.onClick.AddListener(() =>
        {
            ccp.gameObject.SetActive(true);
            cg.alpha = 0;
        });

        #endregion

        #region Filter UI Events

        // The text field and the page field query only when editing ends, not on each keystroke.
        filterInputField.onEndEdit.AddListener((string a) => { StartQueryUpdate(); });

        typeSelection.onValueChanged += () => { StartQueryUpdate(); };
        sortSelection.onValueChanged += () => { StartQueryUpdate(); };

        pageInput.InputField.onEndEdit.AddListener((string a) => { StartQueryUpdate(); });

        #endregion

        StartQueryUpdate();

        updateButton.onClick.AddListener(() =>
        {
            StartQueryUpdate();
        });
    }

    void Update()
    {
        // The timer is reset to 1 each time it runs out, so ForceDrawVisibleItems runs about once
        // per second while this panel is active.
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            listView.ForceDrawVisibleItems();
            timer = 1f;
        }
    }

    /// <summary>
    /// Called without awaiting from UI events. If requests overlap, whichever finishes last decides
    /// the list contents.
    /// </summary>
    async void StartQueryUpdate()
    {
        // Sort indices 0 to 8 each map to a workshop order; any other index keeps the
        // acceptance-date order.
        SteamWorkshopOrder order = SteamWorkshopOrder.AcceptedForGameRankedByAcceptanceDate;
        if (sortSelection.Index == 0)
            order = SteamWorkshopOrder.RankedByTrend;
        else if (sortSelection.Index == 1)
            order = SteamWorkshopOrder.RankedByVote;
        else if (sortSelection.Index == 2)
            order = SteamWorkshopOrder.RankedByPublicationDate;
        else if (sortSelection.Index == 3)
            order = SteamWorkshopOrder.RankedByVotesUp;
        else if (sortSelection.Index == 4)
            order = SteamWorkshopOrder.NotYetRated;
        else if (sortSelection.Index == 5)
            order = SteamWorkshopOrder.RankedByTextSearch;
        else if (sortSelection.Index == 6)
            order = SteamWorkshopOrder.CreatedByFriendsRankedByPublicationDate;
        else if (sortSelection.Index == 7)
            order = SteamWorkshopOrder.RankedByTotalVotesAsc;
        else if (sortSelection.Index == 8)
            order = SteamWorkshopOrder.RankedByTotalUniqueSubscriptions;

        // The panel stays non-interactive and shows a long-lived message while the request is
        // pending.
        cg.interactable = false;
        MessageSystem.Instance.ShowMessage("Loading available campaigns...", 100);

        ResultPage? page = null;

        // Type 0 asks for published items and type 1 for subscribed items. Any other type leaves
        // page null, which leads to the error branch below.
        if (typeSelection.Index == 0)
        {
            page = await workshop.RequestItems((uint)pageInput.Value, order, filterInputField.text, SteamWorkshopUserQueryType.Published, false, 10000);
        }
        else if (typeSelection.Index == 1)
        {
            page = await workshop.RequestItems((uint)pageInput.Value, order, filterInputField.text, SteamWorkshopUserQueryType.Subscribed, true, 10000);
        }

        // If the create-campaign panel was opened meanwhile, the result is dropped. Interactable
        // stays false and the loading message is not hidden here.
        if (ccp.gameObject.activeInHierarchy)
            return;

        cg.interactable = true;
        MessageSystem.Instance.Hide();

        allItems.Clear();
        // A null page clears the list before the error message is shown.
        if (page == null)
        {
            listView.SetData(allItems.Cast<UI_ListView.UI_ListViewItemData>().ToList());
            MessageSystem.Instance.ShowMessage("An error occured while getting the data!", 3);
            return;
        }
        foreach (var file in page.Value.Entries)
        {
            allItems.Add(new CampaignItemData(file));
        }

        listView.SetData(allItems.Cast<UI_ListView.UI_ListViewItemData>().ToList());
    }

    /// <summary>
    /// Starts from a default save at level 0 with 300 hp and the campaign's starting inventory. It
    /// then writes that save if no file exists, replaces it with the stored one if the file reads
    /// as a CampaignSave, or writes the default over an unreadable file.
    /// </summary>
    void DrawCampaignPanel(Campaign c)
    {
        // get the campaign save if available and draw the panel
        string defaultProgressSavePath = Application.persistentDataPath + CampaignsPanel.defaultProgressSavePath;

        // If the path doesn't exist. Create it.
        if (!Directory.Exists(defaultProgressSavePath))
        {
            Directory.CreateDirectory(defaultProgressSavePath);
        }

        // The file is named after the campaign's id, which must be set before this call.
        string pathToCampaignSave = defaultProgressSavePath + "CS_" + c.id + ".xml";
        CampaignSave cs = new CampaignSave() { id = c.id, levelIndex = 0, unlockedIndex = 0, inventoryData = c.unlockedInventoryData, hp = 300 };

        bool fileExists = File.Exists(pathToCampaignSave);
        bool resetFile = false;
        if(fileExists == false)
        {
            cs.Save();
        }
        else
        {
            using (XmlReader reader = XmlReader.Create(pathToCampaignSave))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CampaignSave));
                // CanDeserialize checks whether the XML's root element matches the CampaignSave
                // type.
                if (serializer.CanDeserialize(reader) == false)
                {
                    MessageSystem.Instance.ShowMessage("The save file is invalid and was reset!", 3);
                    resetFile = true;
                }
                else
                    cs = (CampaignSave)serializer.Deserialize(reader);
            }
        }

        // The reset is written after the using block, so the reader has closed the file before it
        // is overwritten.
        if (resetFile)
        {
            cs.Save();
        }

        // This panel is hidden by alpha and comes back when the prepare panel raises onDeactivate.
        cg.alpha = 0;
        campaignPreparePanel.gameObject.SetActive(true);
        campaignPreparePanel.Init(c, cs);
    }

    /// <summary>
    /// Copies the id, title, description, owner name and vote counts of one workshop item when it
    /// is created. The item itself is kept for subscription, install and directory checks.
    /// </summary>
    public class CampaignItemData : UI_ListView.UI_ListViewItemData
    {
        public ulong id;
        public string name;
        public string description;
        public string author;
        public uint upVotes;
        public uint downVotes;
        public Steamworks.Ugc.Item queryItem;

        public CampaignItemData(Steamworks.Ugc.Item queryItem)
        {
            this.queryItem = queryItem;

            this.id = queryItem.Id;
            this.name = queryItem.Title;
            this.description = queryItem.Description;
            this.author = queryItem.Owner.Name;
            this.upVotes = queryItem.VotesUp;
            this.downVotes = queryItem.VotesDown;
        }

        /// <summary>
        /// Listeners are cleared before each bind because DrawItem can run many times on the same
        /// row, including the once-a-second redraw, and handlers would otherwise pile up.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            CampaignItem i = (CampaignItem)item;

            i.nameText.text = name;
            i.descriptionText.text = description;
            i.authorText.text = "Author: " + author;
            UpdateVotes(i);

            i.voteUpButton.onClick.RemoveAllListeners();
            i.voteUpButton.onClick.AddListener(() =>
            {
                CampaignsPanel.instance.workshop.VoteUp(queryItem);
                MessageSystem.Instance.ShowMessage("You vote has been submitted. It may take some time until it gets registered.", 3f);
            });

            i.voteDownButton.onClick.RemoveAllListeners();
            i.voteDownButton.onClick.AddListener(() =>
            {
                CampaignsPanel.instance.workshop.VoteDown(queryItem);
                MessageSystem.Instance.ShowMessage("You vote has been submitted. It may take some time until it gets registered.", 3f);
            });


            UpdatePlayButton(i);

            // The unsubscribe button is shown and bound only for subscribed items.
            i.unsubscribeButton.gameObject.SetActive(queryItem.IsSubscribed);

            if (queryItem.IsSubscribed)
            {
                i.unsubscribeButton.onClick.RemoveAllListeners();
                i.unsubscribeButton.onClick.AddListener(async () =>
                {
                    await CampaignsPanel.instance.workshop.UnSubscribeItem(queryItem);
                    MessageSystem.Instance.ShowMessage("Unsubscribed from the item. It may take some time until it gets registered.", 3);
                });
            }
        }

        private void UpdateVotes(CampaignItem campaignItem)
        {
            campaignItem.voteUpText.text = upVotes.ToString();
            campaignItem.voteDownText.text = downVotes.ToString();
        }

        /// <summary>
        /// Labels: subscribed and installed shows Play; subscribed and pending or downloading shows
        /// Downloading...; other subscribed items show Queued...; unsubscribed items show Subscribe
        /// with the download sprite and an empty progress fill. isInstalled is captured here, so a
        /// click acts on the state from the last draw.
        /// </summary>
        public void UpdatePlayButton(CampaignItem campaignItem)
        {
            bool isInstalled = false;
            if (queryItem.IsSubscribed)
            {
                if (queryItem.IsInstalled)
                {
                    campaignItem.playButtonText.text = "Play";
                    isInstalled = true;
                }
                else if (queryItem.IsDownloadPending || queryItem.IsDownloading)
                {
                    campaignItem.playButtonText.text = "Downloading...";
                }
                else
                {
                    campaignItem.playButtonText.text = "Queued...";
                }
                campaignItem.playButtonImage.sprite = null;
                campaignItem.playButtonImage.sprite = CampaignsPanel.instance.playSprite;
            }
            else
            {
                campaignItem.downloadProgressImage.fillAmount = 0;
                campaignItem.playButtonText.text = "Subscribe";
                campaignItem.playButtonImage.sprite = null;
                campaignItem.playButtonImage.sprite = CampaignsPanel.instance.downloadSprite;
            }

            campaignItem.playButton.onClick.RemoveAllListeners();
            campaignItem.playButton.onClick.AddListener(async () =>
            {
                // After a subscribe attempt the panel is made interactive again and the visible
                // rows are redrawn, whether or not it succeeded.
                if (queryItem.IsSubscribed == false)
                {
                    CampaignsPanel.instance.cg.interactable = false;
                    MessageSystem.Instance.ShowMessage("Subscribing to item", 100);
                    bool success = await CampaignsPanel.instance.workshop.SubscribeItem(queryItem);
                    CampaignsPanel.instance.cg.interactable = true;
                    CampaignsPanel.instance.listView.ForceDrawVisibleItems();

                    if (success == false)
                    {
                        MessageSystem.Instance.ShowMessage("An error occured while changing the subscription state!", 3);
                        return;
                    }

                    MessageSystem.Instance.Hide();
                }
                else
                {
                    if (isInstalled)
                    {
                        string steamDir = null;

                        DirectoryInfo info = new DirectoryInfo(queryItem.Directory);
                        if (info == null || !info.Exists)
                        {
                            MessageSystem.Instance.ShowMessage("Couldn't load the selected campaign! The selected item has no content or is not installed!", 3);
                            return;
                        }
                        steamDir = info.FullName;

                        if (string.IsNullOrEmpty(steamDir) == false)
                        {
                            var files = Directory.GetFiles(steamDir);
                            // Only the first file ending in SerializedContent.xml is loaded. If no
                            // file matches, the click shows nothing.
                            for (int i = 0; i < files.Length; i++)
                            {
                                if (files[i].EndsWith("SerializedContent.xml"))
                                {
                                    Campaign c = null;
                                    using (XmlReader reader = XmlReader.Create(files[i]))
                                    {
                                        XmlSerializer serializer = new XmlSerializer(typeof(Campaign));
                                        // A file whose root element is not a Campaign is rejected
                                        // before deserializing.
                                        if (serializer.CanDeserialize(reader) == false)
                                        {
                                            MessageSystem.Instance.ShowMessage("The campaign file is invalid!", 3f);
                                            return;
                                        }
                                        else
                                            c = (Campaign)serializer.Deserialize(reader);
                                    }

                                    if(c != null)
                                    {
                                        // The id is not stored in the XML, so the workshop id is
                                        // assigned before DrawCampaignPanel uses it to name the
                                        // save file.
                                        c.id = id;
                                        CampaignsPanel.instance.DrawCampaignPanel(c);
                                        return;
                                    }

                                    MessageSystem.Instance.ShowMessage("The campaign does not contain any files!", 3);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            MessageSystem.Instance.ShowMessage("Couldn't load the selected campaign!", 3);
                        }
                    }
                    else
                    {
                        // Subscribed but not yet installed: the click only asks the player to
                        // wait.
                        MessageSystem.Instance.ShowMessage("Please wait for the download to finish!", 3f);
                    }
                }
            });
        }
    }
}
