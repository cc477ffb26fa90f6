/*
 * A Unity panel where the logged-in Steam user publishes the unit open in the custom unit creator
 * to the Steam Workshop. It also lets the user browse and search workshop items, view one with
 * subscribe, vote and load actions, and update or delete their own items. All Steam calls go
 * through the generic workshop wrapper in `sw`, and each query result becomes a
 * `SteamWorkshopUnitItemData` row in the stack panel. Preview images are fetched by `iconQueue` in
 * the background, keyed by row index, and `Update` hands one finished download per frame to its
 * row. The shared `working` flag and `SetLoadingPanel` block closing, mode switching and further
 * requests while an async call runs. Download progress is polled every frame: by `Update` for the
 * user's own item and by a coroutine for the detail view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using Steamworks.Ugc;
using Steamworks;

public class CustomUnitCreatorWorkshopPanel : MonoBehaviour
{

    /// <summary>
    /// Singleton set in Awake and cleared in OnDestroy; the nested row data classes reach through
    /// it to the stack panel and the missing-image sprite, so they must only be built while this
    /// panel exists.
    /// </summary>
    private static CustomUnitCreatorWorkshopPanel instance;

    public const string defaultSavePath = "/CustomUnit_SteamWorkshop/";

    [Header("General")]
    public Button updateButton;
    public ToggleButtonSwitch modeSwitch;
    public GameObject loadingPanel;
    public Button closeButton;
    /// <summary>
    /// Indexed by modeSwitch.SelectedIndex; only the selected panel is active, and selecting index
    /// 1 refreshes the browse list.
    /// </summary>
    public GameObject[] panels;
    public Color defaultUIBlue;
    public Color defaultUIRed;

    [Header("UploadPanel")]
    public GameObject uploadPanel;
    public InputField titleInputField;
    public InputField descriptionInputField;
    public Image iconImage;
    public UI_Selection visibilitySelection;
    public Button submitButton;
    public Image submitButtonLoadingImage;
    public Text submitButtonText;

    [Header("BrowsePanel")]
    public GameObject browsePanel;
    public InputField filterInputField;
    public UI_Selection sortSelection;
    public UI_StackPanel stackPanel;
    public InputFieldIntLimiter pageInputField;
    public Sprite missingImageSprite;
    public UI_Selection typeSelection;

    /// <summary>
    /// Total item count reported by the last query, used only to cap the page input.
    /// </summary>
    private int currentTotalItemAmount;

    [Header("DetailViewPanel")]
    public GameObject detailViewPanel;
    public Button d_CloseButton;
    public Text d_NameText;
    public Image d_IconImage;
    public Text d_descriptionText;
    public Button d_voteUpButton;
    public Button d_voteDownButton;
    public Text d_upvotesText;
    public Text d_downvotesText;
    public Button d_subscribeButton;
    public GameObject d_LoadingImage;
    public Button d_loadButton;
    /// <summary>
    /// Looked up in Start from the button's children; it is null until Start has run.
    /// </summary>
    private Text d_loadButtonText;

    [Header("UpdatePanel")]
    public GameObject updatePanel;
    public Button u_CloseButton;
    public InputField u_NameInputField;
    public InputField u_DescriptionInputField;
    public Image u_Icon;
    public UI_Selection u_visibleSelection;
    public Button u_deleteButton;
    public Button u_loadButton;
    public Button u_updateButton;
    public GameObject u_submitButtonLoading;
    private Text u_loadButtonText;

    [Header("ErrorPanel")]
    public GameObject errorPanel;
    public Text errorText;

    public GameObject workshopLegalPanel;

    /// <summary>
    /// Workshop wrapper that every create, query, update, vote, subscribe and delete call goes
    /// through; built in Awake and disposed in OnDestroy.
    /// </summary>
    private TSteamWorkshopV2<CustomUnitCreator.CustomUnitData> sw;

    /// <summary>
    /// Counted down in Update; when it drops below zero the working state and loading panel are
    /// cleared.
    /// </summary>
    private float timeout;

    /// <summary>
    /// True while an awaited workshop call is running; the close buttons and the mode switch ignore
    /// clicks while it is set, and Update shows the submit spinner from it each frame.
    /// </summary>
    private bool working = false;

    private Sprite currentIcon;

    /// <summary>
    /// Background queue for preview image downloads, started in Awake and stopped in OnDestroy; job
    /// ids are row indices of the current browse list.
    /// </summary>
    private SteamImageDownloadQueue iconQueue;

    /// <summary>
    /// Set by ShowUpdatePanel when the user's own item is not installed; Update then polls
    /// currentOwnDownloadItem and reopens the update panel with sup_Data once it is installed.
    /// Closing the update panel clears both.
    /// </summary>
    bool waitForOwnItemDownload = false;
    Item? currentOwnDownloadItem = null;
    SteamWorkshopUnitItemData sup_Data;

    /// <summary>
    /// State of the detail view: sdp_Data is re-read by UpdateSelectedItemState to rebuild the
    /// panel once the item installs, and the coroutine handle lets a newly shown item stop the
    /// poller of the previous one.
    /// </summary>
    int sdp_Index;
    SteamWorkshopUnitItemData sdp_Data;
    Coroutine sdp_ItemStateCoroutine = null;

    public static CustomUnitCreatorWorkshopPanel Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Creates the workshop wrapper and starts the icon queue once for the lifetime of this object,
    /// and publishes the singleton before any row data is built.
    /// </summary>
    private void Awake()
    {
        instance = this;
        sw = new TSteamWorkshopV2<CustomUnitCreator.CustomUnitData>(defaultSavePath, new string[] { "Customunit" }, new string[] { "Campaign", "Prefab" });
        iconQueue = new SteamImageDownloadQueue();
        iconQueue.Start();
    }

    /// <summary>
    /// Runs every time the panel is opened. Without an initialized, logged-in Steam session the
    /// panel deactivates itself right away.
    /// </summary>
    private void OnEnable()
    {
        if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
        {
            MessageSystem.Instance.ShowMessage("You are not logged into steam!", 3);
            gameObject.SetActive(false);
        }

        errorPanel.SetActive(false);
        submitButtonLoadingImage.gameObject.SetActive(false);
        SetLoadingPanel(false);

        //Get the currently active model as icon
        currentIcon = CustomUnitCreator.Instance.CreateCurrentUnitIcon();

        iconImage.sprite = null;
        iconImage.sprite = currentIcon;


        // OnDisable dropped the icon jobs of the old list, so reopening in browse mode queries the
        // list again.
        if (modeSwitch.SelectedIndex == 1)
        {
            UpdateBrowseListSynced();
        }
    }

    /// <summary>
    /// Wires the permanent listeners once; the per-item buttons of the detail and update panels are
    /// rewired on every show instead, using RemoveAllListeners.
    /// </summary>
    private void Start()
    {
        closeButton.onClick.AddListener(() =>
        {
            if (working)
                return;

            gameObject.SetActive(false);
        });


        //Init UI
        for (int i = 0; i < panels.Length; i++)
        {
            // Only the first panel starts visible, matching the switch's initial state.
            if (i == 0)
            {
                panels[i].SetActive(true);
            }
            else
            {
                panels[i].SetActive(false);
            }
        }

        // Shows only the panel matching the new index, refreshes the list when browse mode is
        // entered, and always hides the detail view since it belongs to a row of the browse list.
        modeSwitch.onValueChanged += new ToggleButtonSwitch.ValueChanged(() =>
        {
            if (working)
                return;

            for (int i = 0; i < panels.Length; i++)
            {
                if (modeSwitch.SelectedIndex == i)
                {
                    panels[i].SetActive(true);

                    if (i == 1)
                    {
                        UpdateBrowseListSynced();
                    }
                }
                else
                {
                    panels[i].SetActive(false);
                }
            }

            detailViewPanel.SetActive(false);
        });


        submitButton.onClick.AddListener(async () =>
        {
            // Title and description must both be non-empty before anything is sent.
            if (string.IsNullOrEmpty(titleInputField.text))
            {
                ShowMessage("Please enter a name for this unit to submit it!", true);
                return;
            }

            if (string.IsNullOrEmpty(descriptionInputField.text))
            {
                ShowMessage("Please enter a description for this unit to submit it!", true);
                return;
            }


            // The visibility selection's entry order must match the WorkshopVisibility enum order,
            // since its index is cast straight to it.
            TWorkshopItemData newItem = new TWorkshopItemData(titleInputField.text, descriptionInputField.text, (TWorkshopItemData.WorkshopVisibility)visibilitySelection.Index);
            // Uses the icon rendered in OnEnable, not one taken at click time.
            newItem.icon = currentIcon.texture;

            working = true;
            SetLoadingPanel(true);
            // Content is the creator's current unit, serialized under the entered title.
            PublishResult result = await sw.CreateItem(newItem, CustomUnitCreator.Instance.GetCurrentCustomUnitData(titleInputField.text));
            working = false;
            SetLoadingPanel(false);

            if (result.Result != Result.OK)
            {
                ShowMessage("Could not upload unit! Failed with error: " + result, true);
            }
            else
            {
                ShowMessage("Uploaded unit!\nIt may take some time until it shows up in the browser", false);

                if (modeSwitch.SelectedIndex == 0)
                {
                    titleInputField.text = "";
                    descriptionInputField.text = "";
                }

                //Add achievement stat
                SteamAchievements.Instance.AddToStat("PublishedUnits", 1);

                // The stat is only raised on a successful upload, and it is only stored when the
                // achievement system reports a pending change.
                if (SteamAchievements.Instance.UpdateRequired)
                {
                    SteamAchievements.Instance.Store();
                }

                // Steam can accept the item while still requiring the workshop agreement, so the
                // legal panel is shown even on success.
                if (result.NeedsWorkshopAgreement)
                {
                    workshopLegalPanel.SetActive(true);
                }
            }
        });

        updateButton.onClick.AddListener(() =>
        {
            UpdateBrowseListSynced();
        });

        // Page, sort and filter edits each trigger a fresh query with the new value.
        pageInputField.InputField.onEndEdit.AddListener((string v) =>
        {
            UpdateBrowseListSynced();
        });

        sortSelection.onValueChanged += new UI_Selection.ValueChanged(() =>
        {
            UpdateBrowseListSynced();
        });

        filterInputField.onEndEdit.AddListener((string v) =>
        {
            UpdateBrowseListSynced();
        });


        // The page is reset to 1 before querying, because a page number from one list type may not
        // exist in another. Filter and sort are enabled here only for the all-items type; once the
        // query ends, UpdateBrowseList sets them again by its own rule.
        typeSelection.onValueChanged += new UI_Selection.ValueChanged(() =>
        {
            pageInputField.InputField.text = "1";

            UpdateBrowseListSynced();

            if (typeSelection.Index == 0)
            {
                filterInputField.interactable = true;
                sortSelection.Interactable = true;
            }
            else
            {
                filterInputField.interactable = false;
                sortSelection.Interactable = false;
            }
        });


        // Type 0 (all published) and type 2 (subscribed) open the read-only detail view, while
        // type 1 (the user's own items) opens the editable update panel. The cast holds because
        // UpdateBrowseList only ever adds SteamWorkshopUnitItemData rows.
        stackPanel.onItemSelected += new UI_StackPanel.ItemSelected((data) =>
        {
            //Check if we are looking at all workshop items or the subscribed items
            if(typeSelection.Index == 0 || typeSelection.Index == 2)
            {
                ShowDetailPanel((SteamWorkshopUnitItemData)data);
            }
            else if(typeSelection.Index == 1)
            {
                ShowUpdatePanel((SteamWorkshopUnitItemData)data);
            }
        });
        d_CloseButton.onClick.AddListener(() =>
        {
            if (working)
                return;

            detailViewPanel.SetActive(false);
        });

        // Label texts are cached once so the load buttons can be relabelled as download state
        // changes.
        d_loadButtonText = d_loadButton.GetComponentInFirstChildRow<Text>();
        u_loadButtonText = u_loadButton.GetComponentInFirstChildRow<Text>();

        updatePanel.SetActive(false);
        // Clearing the watch state stops Update from reopening the update panel after it was
        // closed.
        u_CloseButton.onClick.AddListener(() =>
        {
            if (working)
                return;

            waitForOwnItemDownload = false;
            currentOwnDownloadItem = null;

            updatePanel.SetActive(false);
        });

        //Valid chars ftw!!
        u_NameInputField.onValidateInput += delegate (string text, int charIndex, char addedChar) { return (Array.IndexOf(UI_FileBrowser.allowedSteamWorkshopChars, addedChar) != -1) ? addedChar : '\0'; };
        // onValidateInput returns '\0' to reject a typed character, so both title fields accept
        // only characters listed in allowedSteamWorkshopChars; descriptions are unrestricted.
        titleInputField.onValidateInput += delegate(string text, int charIndex, char addedChar) { return (Array.IndexOf(UI_FileBrowser.allowedSteamWorkshopChars, addedChar) != -1) ? addedChar : '\0'; };
    }


    /// <summary>
    /// Clears queued icon jobs before re-querying, because their ids index into the list about to
    /// be replaced. UpdateBrowseList is async void, so this returns once the query hits its first
    /// await.
    /// </summary>
    void UpdateBrowseListSynced()
    {
        if (iconQueue != null)
        {
            iconQueue.ClearJobs();
        }

        UpdateBrowseList();
    }
    /// <summary>
    /// Maps the sort index to a Steam order, queries the page for the chosen list type, turns the
    /// entries into rows and queues one icon download per row that has a preview URL.
    /// </summary>
    async void UpdateBrowseList()
    {
        SteamWorkshopOrder order = SteamWorkshopOrder.RankedByTrend;

        // The sortSelection entries must be in this order, e.g. index 3 gives RankedByVotesUp; an
        // unknown index prints a note and keeps RankedByTrend.
        switch (sortSelection.Index)
        {
            case 0:
                order = SteamWorkshopOrder.RankedByTrend;
                break;
            case 1:
                order = SteamWorkshopOrder.RankedByVote;
                break;
            case 2:
                order = SteamWorkshopOrder.RankedByPublicationDate;
                break;
            case 3:
                order = SteamWorkshopOrder.RankedByVotesUp;
                break;
            case 4:
                order = SteamWorkshopOrder.NotYetRated;
                break;
            case 5:
                order = SteamWorkshopOrder.RankedByTextSearch;
                break;
            case 6:
                order = SteamWorkshopOrder.CreatedByFriendsRankedByPublicationDate;
                break;
            case 7:
                order = SteamWorkshopOrder.RankedByTotalVotesAsc;
                break;
            case 8:
                order = SteamWorkshopOrder.RankedByTotalUniqueSubscriptions;
                break;
            default:
                print("Missing switch label!");
                break;
        }

        working = true;
        SetLoadingPanel(true);

        ResultPage? page = null;
        // Type 1 runs the same published-items query as type 0 with only the boolean argument
        // changed; type 2 queries subscribed items. uint.Parse throws if the page field is empty
        // or not a number.
        if (typeSelection.Index == 0)
        {
            page = await sw.RequestItems(uint.Parse(pageInputField.InputField.text), order, filterInputField.text, SteamWorkshopUserQueryType.Published, false, 10000);
        }
        else if(typeSelection.Index == 1)
        {
            page = await sw.RequestItems(uint.Parse(pageInputField.InputField.text), order, filterInputField.text, SteamWorkshopUserQueryType.Published, true, 10000);
        }
        else if (typeSelection.Index == 2)
        {
            page = await sw.RequestItems(uint.Parse(pageInputField.InputField.text), order, filterInputField.text, SteamWorkshopUserQueryType.Subscribed, true, 10000);
        }

        working = false;
        SetLoadingPanel(false);

        // A null page (from a type index other than 0 to 2 or from the wrapper) empties the list.
        if (page == null)
        {
            stackPanel.SetData(new List<UI_StackPanel.UI_StackPanelItemData>());
            return;
        }

        currentTotalItemAmount = page.Value.TotalCount;
        // The page cap assumes 50 entries per page, e.g. TotalCount 120 gives 120 / 50 + 1 = 3.
        pageInputField.max = (currentTotalItemAmount / 50) + 1;

        List<UI_StackPanel.UI_StackPanelItemData> data = new List<UI_StackPanel.UI_StackPanelItemData>();
        // Each entry appends exactly one row, so this counter is both the row index and the job id
        // that Update uses to find the row.
        int downloadJobIndex = 0;
        foreach (Steamworks.Ugc.Item item in page.Value.Entries)
        {
            data.Add(new SteamWorkshopUnitItemData(item));

            // Rows without a preview URL get the missing-image sprite at once; a null icon would
            // leave the row showing its loading image.
            if (!string.IsNullOrEmpty(((SteamWorkshopUnitItemData)data[downloadJobIndex]).iconUrl))
            {
                iconQueue.AddJob(new SteamImageDownloadQueue.DownloadJob(downloadJobIndex, ((SteamWorkshopUnitItemData)data[downloadJobIndex]).iconUrl));
            }
            else
            {
                ((SteamWorkshopUnitItemData)data[downloadJobIndex]).icon = missingImageSprite;
            }

            downloadJobIndex++;
        }

        stackPanel.SetData(data);

        // Filter and sort stay disabled for the own-items list and are enabled for the other list
        // types.
        if(typeSelection.Index == 1)
        {
            filterInputField.interactable = false;
            sortSelection.Interactable = false;
        }
        else
        {
            filterInputField.interactable = true;
            sortSelection.Interactable = true;
        }
    }







    private void Update()
    {
        // The countdown only acts when it crosses zero, releasing the working state once.
        if (timeout > 0)
        {
            timeout -= Time.deltaTime;

            if (timeout < 0)
            {
                working = false;
                SetLoadingPanel(false);
            }
        }

        // The submit button state is derived from working every frame, so no other code needs to
        // toggle its spinner or label.
        if (working)
        {
            submitButtonLoadingImage.gameObject.SetActive(true);
            submitButtonText.gameObject.SetActive(false);
            submitButton.interactable = false;
        }
        else
        {
            submitButtonLoadingImage.gameObject.SetActive(false);
            submitButtonText.gameObject.SetActive(true);
            submitButton.interactable = true;
        }


        //Update state of current item download
        if(waitForOwnItemDownload)
        {
            // Checked in order pending, downloading, installed; once installed the watch flag is
            // cleared and the update panel is rebuilt, which re-evaluates the installed and
            // needs-update check for its Load button.
            if(currentOwnDownloadItem?.IsDownloadPending == true)
            {
                u_loadButtonText.text = "Download pending...";
            }
            if (currentOwnDownloadItem?.IsDownloading == true)
            {
                u_loadButtonText.text = "Downloading...";
            }
            if (currentOwnDownloadItem?.IsInstalled == true)
            {
                waitForOwnItemDownload = false;
                ShowUpdatePanel(sup_Data);
            }
        }

        //Dispatch icon downloads to correct image
        if (iconQueue != null)
        {
            // Dispatch yields at most one finished job or null, so one icon is applied per frame.
            SteamImageDownloadQueue.DownloadJobEx nextFinished = iconQueue.Dispatch();

            if (nextFinished != null)
            {
                //Load bytes into image/sprite
                Texture2D tex = new Texture2D(2, 2); // Texture size does not matter, since    
                                                     // LoadImage will replace with incoming image size.
                tex.LoadImage(nextFinished.downloadedData);
                // The sprite covers the whole decoded texture with a centered pivot.
                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

                //Apply image to the current, visible unit items
                if (modeSwitch.SelectedIndex == 1)
                {
                    // Icons are applied only while the browse panel is shown, and the id is
                    // bounds-checked because the list may have been replaced by a shorter one;
                    // otherwise the decoded sprite is dropped.
                    if (nextFinished.id < stackPanel.data.Count)
                    {
                        ((SteamWorkshopUnitItemData)stackPanel.data[nextFinished.id]).SetIcon(sprite);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancelling the pending hide first gives the newest message a full four seconds on screen.
    /// </summary>
    void ShowMessage(string text, bool error)
    {
        CancelInvoke("HideMessage");
        Invoke("HideMessage", 4f);

        errorPanel.SetActive(true);
        if (errorText.text == "")
        {
            errorText.text = text;
        }
        else
        {
            errorText.text = text;
        }
    }

    void HideMessage()
    {
        errorPanel.SetActive(false);
    }

    /// <summary>
    /// Besides the loading overlay, this disables every control that could start a second query or
    /// workshop request while one is running.
    /// </summary>
    void SetLoadingPanel(bool turnOn)
    {
        loadingPanel.SetActive(turnOn);
        updateButton.interactable = !turnOn;
        sortSelection.Interactable = !turnOn;
        filterInputField.interactable = !turnOn;
        typeSelection.Interactable = !turnOn;
        modeSwitch.Interactable = !turnOn;

        d_subscribeButton.interactable = !turnOn;

        u_deleteButton.interactable = !turnOn;
        u_loadButton.interactable = !turnOn;
        u_updateButton.interactable = !turnOn;

        updateButton.interactable = !turnOn;
    }


    /// <summary>
    /// Called on row click and again to refresh after a subscription change or an install. Every
    /// button listener is rebuilt here, so only the handlers of the item currently shown fire.
    /// </summary>
    public void ShowDetailPanel(SteamWorkshopUnitItemData data)
    {
        sdp_Index = stackPanel.data.IndexOf(data);
        sdp_Data = data;

        detailViewPanel.SetActive(true);

        d_NameText.text = (!string.IsNullOrEmpty(data.title) ? data.title : "[Missing Name]");
        d_descriptionText.text = data.description;
        d_IconImage.sprite = null;
        d_IconImage.sprite = data.icon;

        // A null icon means the preview is still downloading, so the loading image stands in.
        if (data.icon == null)
        {
            d_IconImage.gameObject.SetActive(false);
            d_LoadingImage.SetActive(true);
        }
        else
        {
            d_IconImage.gameObject.SetActive(true);
            d_LoadingImage.SetActive(false);
        }

        d_upvotesText.text = "(" + data.upvotes + ")";
        d_downvotesText.text = "(" + data.downvotes + ")";

        // The subscription state is captured when the panel is built and the subscribe handler
        // relies on that value, so the panel must be rebuilt after each change, which the handler
        // does.
        bool alreadySubscribed = data.queryItem.IsSubscribed;
        d_subscribeButton.GetComponentInFirstChildRow<Text>().text = (alreadySubscribed ? "Unsubscribe" : "Subscribe");
        d_subscribeButton.image.color = (alreadySubscribed ? defaultUIRed : defaultUIBlue);

        d_subscribeButton.onClick.RemoveAllListeners();
        d_subscribeButton.onClick.AddListener(async () =>
        {
            bool success = false;

            // On failure the working state is released at once. On success the unit reload flag is
            // raised, and half a second later the panel is rebuilt, re-reading IsSubscribed and
            // the install state.
            working = true;
            SetLoadingPanel(true);
            if (alreadySubscribed)
            {
                success = await sw.UnSubscribeItem(data.queryItem);
            }
            else
            {
                success = await sw.SubscribeItem(data.queryItem);
            }

            if (!success)
            {
                working = false;
                SetLoadingPanel(false);
                ShowMessage("Could not change your subscription!", true);
                return;
            }

            //Reload units everywhere
            CustomUnitWorkshopLoader.requireUnitReload = true;

            this.SuperInvoke(() =>
            {
                working = false;
                SetLoadingPanel(false);

                ShowDetailPanel(data);
            }, 0.5f);
        });


        d_voteUpButton.onClick.RemoveAllListeners();
        d_voteUpButton.onClick.AddListener(() =>
        {
            // Votes are sent without awaiting, and the shown counts are not refreshed afterwards.
            sw.VoteUp(data.queryItem);
        });

        d_voteDownButton.onClick.RemoveAllListeners();
        d_voteDownButton.onClick.AddListener(() =>
        {
            sw.VoteDown(data.queryItem);
        });

        //Stop polling the state of the previously shown item
        if (sdp_ItemStateCoroutine != null)
        {
            // Only one poller runs at a time; showing any item stops the previous one.
            StopCoroutine(sdp_ItemStateCoroutine);
            sdp_ItemStateCoroutine = null;
        }

        //Setup unit load/update button
        if (alreadySubscribed)
        {
            // Subscribed items always show the load button; it works only once the item is
            // installed.
            d_loadButton.gameObject.SetActive(true);
            d_loadButton.onClick.RemoveAllListeners();

            if (data.queryItem.IsInstalled)
            {
                d_loadButtonText.text = "Load Unit";
                d_loadButtonText.color = new Color(1f, 1f, 1f, 1f);

                // Loads the first file in the install directory whose name ends in
                // SerializedContent.xml into the creator and closes this panel.
                d_loadButton.onClick.AddListener(() =>
                {
                    string fullPath = null;
                    DirectoryInfo di = new DirectoryInfo(data.queryItem.Directory);
                    if (di == null || !di.Exists)
                    {
                        ShowMessage("Couldn't load the selected workshop item! The selected item has no content or is not installed!", true);
                        return;
                    }

                    fullPath = di.FullName;

                    if (!string.IsNullOrEmpty(fullPath))
                    {
                        string[] files = Directory.GetFiles(fullPath);
                        for (int j = 0; j < files.Length; j++)
                        {
                            if (files[j].EndsWith("SerializedContent.xml"))
                            {
                                CustomUnitCreator.Instance.LoadUnit(files[j]);
                                gameObject.SetActive(false);
                                break;
                            }
                        }

                    }
                    else
                    {
                        ShowMessage("Couldn't load the selected workshop unit!", true);
                    }
                });

                d_loadButton.interactable = true;
            }
            else
            {
                d_loadButtonText.text = "Item is not installed yet";
                // Alpha 200/255 dims the label of the disabled button.
                d_loadButtonText.color = new Color(1f, 1f, 1f, 200f / 255f);
                d_loadButton.interactable = false;
                // The poller relabels the button while the item downloads and rebuilds this panel
                // once it is installed.
                sdp_ItemStateCoroutine = StartCoroutine(UpdateSelectedItemState(data.queryItem));
            }
        }
        else
        {
            d_loadButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the edit fields from the row's snapshot and rebuilds the update, delete and load
    /// handlers for this item.
    /// </summary>
    public void ShowUpdatePanel(SteamWorkshopUnitItemData data)
    {
        updatePanel.SetActive(true);
        u_NameInputField.text = data.title;
        u_DescriptionInputField.text = data.description;
        u_submitButtonLoading.SetActive(false);
        // Inverse of the cast in the submit handler, so it depends on the same entry order.
        u_visibleSelection.Index = (int)data.visibility;
        u_Icon.sprite = null;
        u_Icon.sprite = data.icon;

        u_updateButton.onClick.RemoveAllListeners();
        u_updateButton.onClick.AddListener(async () =>
        {
            // Setting the id makes the wrapper update the existing item instead of creating one.
            // The content sent is the unit currently open in the creator, not the item's own
            // content.
            TWorkshopItemData newItem = new TWorkshopItemData(u_NameInputField.text, u_DescriptionInputField.text, (TWorkshopItemData.WorkshopVisibility)u_visibleSelection.Index);
            newItem.id = data.itemId;

            working = true;
            SetLoadingPanel(true);
            PublishResult result = await sw.UpdateItem(newItem, CustomUnitCreator.Instance.GetCurrentCustomUnitData(u_NameInputField.text), true);
            working = false;
            SetLoadingPanel(false);

            if (result.Result != Result.OK)
            {
                ShowMessage("Could not upload unit! Failed with error: " + result, true);
            }
            else
            {
                // The title and description inputs are cleared only when the upload mode is
                // selected, as after a fresh upload.
                ShowMessage("Updated unit!", false);

                if (modeSwitch.SelectedIndex == 0)
                {
                    titleInputField.text = "";
                    descriptionInputField.text = "";
                }

                if (result.NeedsWorkshopAgreement)
                {
                    workshopLegalPanel.SetActive(true);
                }
            }
        });

        u_deleteButton.onClick.RemoveAllListeners();
        u_deleteButton.onClick.AddListener(() =>
        {
            // Deletion runs only after confirmation; the call is not awaited, so the message
            // appears without waiting for the result.
            WarningPanel.Instance.Show("Do you really want to delete this workshop item?", "Yes", "No", () =>
            {
                sw.DeleteItem(data.itemId);

                ShowMessage("Deleted your workshop item! It may take a moment until it disappears from the search results", false);
            }, () =>
            {
                //Do nothing
            });
        });

        // Load is offered only when the item is installed and needs no update; otherwise Update
        // watches the download started below.
        if (data.queryItem.IsInstalled && !data.queryItem.NeedsUpdate)
        {
            u_loadButton.interactable = true;
            u_loadButtonText.text = "Load";
            u_loadButton.onClick.RemoveAllListeners();
            u_loadButton.onClick.AddListener(() =>
            {
                string fullPath = null;
                DirectoryInfo di = new DirectoryInfo(data.queryItem.Directory);
                if (di == null || !di.Exists)
                {
                    ShowMessage("Couldn't load the selected workshop item! The selected item has no content or is not installed!", true);
                    return;
                }

                fullPath = di.FullName;

                if (!string.IsNullOrEmpty(fullPath))
                {
                    string[] files = Directory.GetFiles(fullPath);
                    for (int j = 0; j < files.Length; j++)
                    {
                        if (files[j].EndsWith("SerializedContent.xml"))
                        {
                            CustomUnitCreator.Instance.LoadUnit(files[j]);
                            gameObject.SetActive(false);
                            break;
                        }
                    }

                }
                else
                {
                    ShowMessage("Couldn't load the selected workshop unit!", true);
                }
            });
        }
        else
        {
            u_loadButton.interactable = false;
            u_loadButtonText.text = "Not installed!";

            //Watch the download state of the own item in Update
            waitForOwnItemDownload = true;
            currentOwnDownloadItem = data.queryItem;
            // Kept so Update can rebuild this panel for the same item once the download finishes.
            this.sup_Data = data;

            //Start the item downloading. If the item is already pending or downloading, this does nothing!
            data.queryItem.Download(true);
        }
    }
    /// <summary>
    /// Polls the item once per frame until it is installed. Later checks overwrite earlier labels,
    /// so "Download Pending" wins over the download text when both flags are set.
    /// </summary>
    IEnumerator UpdateSelectedItemState(Item item)
    {
        float timeState = 0f;

        while (true)
        {
            if(item.NeedsUpdate == true)
            {
                d_loadButtonText.text = "Download Queued";
            }
            
            if(item.IsInstalled == true)
            {
                // Rebuilding with sdp_Data also stops this coroutine through its stored handle,
                // after which the installed branch enables Load.
                ShowDetailPanel(this.sdp_Data);
                yield break;
            }

            if(item.IsDownloading == true)
            {
                string t = "";

                // timeState cycles from 0 to just over 1 second, giving one dot per 0.2 s elapsed,
                // e.g. 0.5 gives three dots.
                for(float i = 0f; i < timeState; i+=0.2f)
                {
                    t += ".";
                }

                d_loadButtonText.text = "Downloading" + t;
            }

            if(item.IsDownloadPending == true)
            {
                d_loadButtonText.text = "Download Pending";
            }

            timeState += Time.deltaTime;
            if(timeState > 1f)
            {
                timeState = 0f;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Dropping queued jobs keeps a closed panel from continuing to download icons for its list.
    /// </summary>
    private void OnDisable()
    {
        if (iconQueue != null)
        {
            iconQueue.ClearJobs();
        }
    }

    /// <summary>
    /// Releases the singleton, disposes the workshop wrapper and stops the queue started in Awake.
    /// </summary>
    private void OnDestroy()
    {
        instance = null;

        //Cleanup
        sw.Dispose();

        if (iconQueue != null)
        {
            iconQueue.Stop();
        }
    }

    #region Stack Panel

    /// <summary>
    /// Pairs a row index with an image URL.
    /// </summary>
    public class ImageDownloadJob
    {
        public int index;
        public string url;

        public ImageDownloadJob(int index, string url)
        {
            this.index = index;
            this.url = url;
        }

        public ImageDownloadJob()
        {
        }
    }


    /// <summary>
    /// Row data for one query result: the item's fields are copied at construction, and the row
    /// remembers where it was last drawn so an icon that arrives later can be applied in place.
    /// </summary>
    public class SteamWorkshopUnitItemData : UI_StackPanel.UI_StackPanelItemData
    {
        //The title and description are used for the stack panel
        public string title, description;
        /// <summary>
        /// Vote counts as reported when the query ran; they are not refreshed afterwards.
        /// </summary>
        public uint upvotes, downvotes;
        public string iconUrl;
        public Sprite icon = null;
        public ulong itemId;
        public TWorkshopItemData.WorkshopVisibility visibility;

        public Item queryItem;

        /// <summary>
        /// SetIcon writes into lastPhysicalItem only while lastIndex is among the stack panel's
        /// visible ids.
        /// </summary>
        UI_StackPanelItem lastPhysicalItem;
        public int lastIndex;

        public SteamWorkshopUnitItemData(Item queryItem)
        {
            this.queryItem = queryItem;

            //Fill in default data
            this.itemId = queryItem.Id.Value;
            this.title = queryItem.Title;
            this.description = queryItem.Description;
            this.upvotes = queryItem.VotesUp;
            this.downvotes = queryItem.VotesDown;
            this.iconUrl = queryItem.PreviewImageUrl;
            // Private takes precedence over friends-only, and anything else counts as public.
            this.visibility = queryItem.IsPrivate ? TWorkshopItemData.WorkshopVisibility.Private : queryItem.IsFriendsOnly ? TWorkshopItemData.WorkshopVisibility.Friends : TWorkshopItemData.WorkshopVisibility.Public;
        }

        public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
        {
            // Recorded on every draw so that SetIcon knows which row object and index this data
            // was last shown in.
            lastPhysicalItem = item;
            lastIndex = index;

            ((CustomUnitWorkshopPanelItem)item).nameText.text = (!string.IsNullOrEmpty(title) ? title : "[Missing Name]");
            ((CustomUnitWorkshopPanelItem)item).iconImage.sprite = null;
            ((CustomUnitWorkshopPanelItem)item).iconImage.sprite = icon;

            DrawIcon(((CustomUnitWorkshopPanelItem)item));
        }

        public void SetIcon(Sprite icon)
        {
            this.icon = icon;

            //Check if the visible item with the stored index is visible, so we can update the icon
            var ids = CustomUnitCreatorWorkshopPanel.Instance.stackPanel.GetVisibleIds();

            // A late icon is only pushed to the row object while that index is visible; otherwise
            // it is stored and used on the next draw.
            foreach (int v in ids)
            {
                if (v == lastIndex)
                {
                    if (lastPhysicalItem != null)
                    {
                        //Apply the image to the stackpanel item
                        ((CustomUnitWorkshopPanelItem)lastPhysicalItem).iconImage.sprite = null;
                        ((CustomUnitWorkshopPanelItem)lastPhysicalItem).iconImage.sprite = icon;

                        DrawIcon(((CustomUnitWorkshopPanelItem)lastPhysicalItem));
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Shows either the icon or the loading image; activeInHierarchy is checked first so
        /// SetActive is only called when the state actually changes.
        /// </summary>
        void DrawIcon(CustomUnitWorkshopPanelItem item)
        {
            if (icon == null)
            {
                if (item.iconImage.gameObject.activeInHierarchy)
                    item.iconImage.gameObject.SetActive(false);

                if (!item.loadingImage.activeInHierarchy)
                    item.loadingImage.SetActive(true);
            }
            else
            {
                if (!item.iconImage.gameObject.activeInHierarchy)
                    item.iconImage.gameObject.SetActive(true);

                if (item.loadingImage.activeInHierarchy)
                    item.loadingImage.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Row data for one of the user's own items, built from a WorkshopItemData record with its
    /// preview read from disk.
    /// </summary>
    public class SteamWorkshopUnitItemData_Own : UI_StackPanel.UI_StackPanelItemData
    {
        public WorkshopItemData data;

        public Sprite icon;

        public SteamWorkshopUnitItemData_Own(WorkshopItemData data)
        {
            this.data = data;

            //Create preview icon
            if (File.Exists(data.iconPath + "icon.png"))
            {
                // iconPath is joined directly with the file name, so it must already end with a
                // path separator. The file is read synchronously during construction.
                byte[] imageBytes = File.ReadAllBytes(data.iconPath + "icon.png");

                Texture2D tex = new Texture2D(2, 2);
                // LoadImage returns false for bytes it cannot decode, and then the missing-image
                // sprite is used, as it is when the file does not exist.
                if (tex.LoadImage(imageBytes))
                {
                    //Load successfull, apply image
                    icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    //Apply missing image
                    icon = CustomUnitCreatorWorkshopPanel.Instance.missingImageSprite;
                }
            }
            else
            {
                //Apply missing image
                icon = CustomUnitCreatorWorkshopPanel.Instance.missingImageSprite;
            }
        }

        /// <summary>
        /// The icon is always set at construction, so this row has no loading state to draw.
        /// </summary>
        public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
        {
            ((CustomUnitWorkshopPanelItem)item).iconImage.sprite = icon;
            ((CustomUnitWorkshopPanelItem)item).nameText.text = data.title;
        }
    }

    #endregion
}
