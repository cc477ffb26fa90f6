/*
 * Drives the editor panel where a player builds a multi-level campaign, edits each level's name,
 * description, battle file and equipment rules, and publishes it to the Steam Workshop or reloads
 * one of their own published items to edit. Awake wires every input control so it writes straight
 * into the one shared Campaign held in currentCampaign, and per-level edits go to the entry at
 * currentLevelIndex. DrawLevelNavigationButtons and DrawLevelPage redraw the numbered level bar
 * and the level page from that state, and every action that changes the level list or the
 * selection calls them again. Loading pages through the user's published items, then
 * LoadCampaignSelected either deserializes the installed item's XML or starts a download that
 * Update polls until it can retry. Reset and LoadCampaign replace currentCampaign as a whole, and
 * isLoadedCampaign decides whether submit creates a new item or updates the loaded one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Steamworks;
using Steamworks.Ugc;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 618

/// <summary>
/// Expects a CanvasGroup on the same GameObject; its alpha hides this panel while a child panel
/// covers it.
/// </summary>
public class CreateCampaignPanel : MonoBehaviour
{
    public Button loadCampaignButton;
    public InputField campaignNameInputField;
    public InputField campaignDescriptionInputField;
    /// <summary>
    /// Index 0 means the player keeps their own arsenal; the Awake handler maps it to
    /// playerHasArsenal and to whether unlockedEquipmentButton can be used.
    /// </summary>
    public ToggleButtonSwitch playerArsenalSwitch;
    /// <summary>
    /// Index 0 maps to keepHealthFromPreviousLevel being true.
    /// </summary>
    public ToggleButtonSwitch playerKeepHealthSwitch;
    public Button unlockedEquipmentButton;
    public Button submitButton;
    /// <summary>
    /// Rewritten every frame in Update to read Update or Upload, depending on isLoadedCampaign.
    /// </summary>
    public Text submitButtonText;
    public Button deleteCampaignButton;

    [Header("LevelPanel")]
    public Text headerText;

    public InputField nameInputField;
    public InputField descriptionInputField;
    public Button battleFileButton;
    public InputField battleFileInputField;
    public Text playerEquipmentText;
    public UI_Selection playerEquipmentSelection;

    public Button choosePlayerEquipmentButton;
    public Text allowedEquipmentText;
    /// <summary>
    /// Order matters: positions 0 to 6 map to ranged, melee, grenades, support equipment, helmets,
    /// chest plates and arm plates, both in Awake and in DrawPlayerEquipmentSettings. Any further
    /// entry only prints a message.
    /// </summary>
    public UI_ToggleButton[] allowedEquipmentTypeToggleButtons;
    public Text allowedErasText;
    /// <summary>
    /// Each pair couples an era (item1) with its toggle (item2); a toggle that is on means its era
    /// is listed in the level's allowedEras.
    /// </summary>
    public RandomBattlePanel.Tuple_UnitEra_ToggleButton[] allowedEraToggleButtons;

    public Button deleteButton;

    /// <summary>
    /// The first entry scrolls left and the last scrolls right. The entries in between show level
    /// numbers or a plus for appending, or are hidden; see DrawLevelNavigationButtons.
    /// </summary>
    public Button[] levelSelectionBarButtons;
    public Text playerEquipmentNotificationText;

    [Header("Colors")]
    public Color defaultUIColor;

    public Color highlightedUIColor;

    [Header("Others")] public EquipmentPanel equipmentPanel;
    public UI_FileBrowser fileBrowser;
    public ArsenalInventoryPanel inventoryPanel;
    public CampaignsPanel campaignsPanel;
    public LoadCampaignPanel loadCampaignPanel;

    public GameObject workshopLegalPanel;

    public delegate void Deactive();

    /// <summary>
    /// Raised from OnDisable each time this panel is disabled.
    /// </summary>
    public event Deactive onDeactivate;

    /// <summary>
    /// The campaign being edited. Every input handler writes into it directly, and Reset,
    /// LoadCampaign and LoadCampaignSelected swap in a different instance.
    /// </summary>
    [NonSerialized] private Campaign currentCampaign;

    /// <summary>
    /// Zero-based index of the level shown on the page; the navigation bar shows one-based numbers.
    /// </summary>
    private int currentLevelIndex = 0;
    /// <summary>
    /// Shift of the numbered buttons: with offset 2 the first number button shows level 3.
    /// </summary>
    private int currentLevelOffset = 0;

    private CanvasGroup cg;

    /// <summary>
    /// isLoadedCampaign makes submit update instead of create; countDeleteTimer lets Update advance
    /// deleteConfirmTimer for the two-click reset.
    /// </summary>
    private bool isLoadedCampaign = false, updateUploadProgress = false, countDeleteTimer = false;

    /// <summary>
    /// loadedWiData holds the workshop id of a loaded campaign and is reused as currentWiData when
    /// that campaign is updated.
    /// </summary>
    private TWorkshopItemData currentWiData, loadedWiData;

    private float deleteConfirmTimer = 0.0f;

    /// <summary>
    /// Items still to fetch while paging; replaced by the first page's TotalCount.
    /// </summary>
    private int ownItemsLeft;

    /// <summary>
    /// While set, Update polls currentDownloadingCampaign and re-enters LoadCampaignSelected once
    /// it is installed and current.
    /// </summary>
    private bool waitForCampaignDownload;

    private Item currentDownloadingCampaign;

    /// <summary>
    /// Animation phase for the downloading dots drawn in Update.
    /// </summary>
    private float points;

    private List<Steamworks.Ugc.Item> ownOnlineItems = new List<Steamworks.Ugc.Item>();
    /// <summary>
    /// Next page to request; reset to 1 before each load.
    /// </summary>
    private uint ownItemsPage = 1;

    /// <summary>
    /// Subscribes every control first, then creates an empty one-level campaign and draws it. The
    /// handlers are the only path from the UI into currentCampaign.
    /// </summary>
    private void Awake()
    {
        cg = gameObject.GetComponent<CanvasGroup>();

        playerArsenalSwitch.onValueChanged +=
            delegate
            {
                // The unlocked-equipment list can only be edited in arsenal mode (index 0).
                unlockedEquipmentButton.interactable = playerArsenalSwitch.SelectedIndex == 0;

                if (currentCampaign != null)
                {
                    currentCampaign.playerHasArsenal = playerArsenalSwitch.SelectedIndex == 0;
                }

                // The level page is redrawn because arsenal mode hides or shows all of the
                // per-level equipment controls.
                if (currentCampaign != null && currentCampaign.levels != null &&
                    currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                    currentCampaign.levels[currentLevelIndex] != null)
                {
                    DrawPlayerEquipmentSettings(currentCampaign.levels[currentLevelIndex]);
                }
            };

        // currentCampaign is still null here, so if the switch raises onValueChanged on this
        // assignment, only the button state changes.
        playerArsenalSwitch.SelectedIndex = 0;
        
        playerKeepHealthSwitch.onValueChanged +=
            delegate
            {
                if (currentCampaign != null)
                {
                    currentCampaign.keepHealthFromPreviousLevel = playerKeepHealthSwitch.SelectedIndex == 0;
                }
            };

        playerKeepHealthSwitch.SelectedIndex = 0;

        // Child panels hide this one by setting alpha to 0; their deactivation restores it.
        inventoryPanel.onDeactivate += delegate { cg.alpha = 1.0f; };
        loadCampaignPanel.onDeactive += delegate { cg.alpha = 1.0f; };

        currentCampaign = new Campaign();

        // Makes sure there is at least one level, since DrawLevelPage is handed levels[0] right
        // after.
        if (currentCampaign.levels == null || currentCampaign.levels.Length == 0)
        {
            currentCampaign.levels = new Campaign.CampaignLevel[1];
            currentCampaign.levels[0] = new Campaign.CampaignLevel();
        }

        DrawLevelNavigationButtons(currentCampaign, currentLevelIndex, currentLevelOffset);
        DrawLevelPage(currentCampaign.levels[0]);

        campaignNameInputField.onValueChanged.AddListener(delegate (string a)
        {
            if (currentCampaign != null)
            {
                currentCampaign.name = campaignNameInputField.text;
            }
        });

        campaignDescriptionInputField.onValueChanged.AddListener(delegate(string a)
        {
            if (currentCampaign != null)
            {
                currentCampaign.description = campaignDescriptionInputField.text;
            }
        });

        inventoryPanel.onInventoryChanged += delegate
        {
            if (currentCampaign != null)
            {
                currentCampaign.unlockedInventoryData = inventoryPanel.CurrentInventoryData;
            }
        };

        unlockedEquipmentButton.onClick.AddListener(delegate
        {
            if (currentCampaign != null)
            {
                inventoryPanel.gameObject.SetActive(true);
                inventoryPanel.SetInventoryData(currentCampaign.unlockedInventoryData, true);
                cg.alpha = 0.0f;
            }
        });

        nameInputField.onValueChanged.AddListener(delegate(string a)
        {
            // Same guard as every per-level handler: a campaign exists and currentLevelIndex
            // points at a non-null level.
            if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                currentCampaign.levels[currentLevelIndex] != null)
            {
                currentCampaign.levels[currentLevelIndex].name = nameInputField.text;
            }
        });

        descriptionInputField.onValueChanged.AddListener(delegate(string a)
        {
            if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                currentCampaign.levels[currentLevelIndex] != null)
            {
                currentCampaign.levels[currentLevelIndex].description = descriptionInputField.text;
            }
        });

        battleFileButton.onClick.AddListener(delegate()
        {
            // The browser is given the CustomBattles folder under the persistent data path and its
            // Thumbnails subfolder; the result arrives through onFileLoaded below.
            fileBrowser.gameObject.SetActive(true);
            fileBrowser.Init(true,
                Application.persistentDataPath + "/CustomBattles/",
                Application.persistentDataPath + "/CustomBattles/Thumbnails/");
        });

        fileBrowser.onFileLoaded += delegate(string path, object data)
        {
            // data is cast to CustomBattleData, so the browser must deliver that type. Null data
            // leaves the level unchanged and the browser open.
            if (data != null && currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                currentCampaign.levels[currentLevelIndex] != null)
            {
                currentCampaign.levels[currentLevelIndex].levelData = (CustomBattleData) data;
                DrawLevelPage(currentCampaign.levels[currentLevelIndex]);
                fileBrowser.gameObject.SetActive(false);
            }
        };

        deleteButton.onClick.AddListener(delegate
        {
            if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                currentCampaign.levels[currentLevelIndex] != null)
            {
                // A campaign keeps at least one level so the page always has something to show.
                if (currentLevelIndex == 0 && currentCampaign.levels.Length == 1)
                {
                    MessageSystem.Instance.ShowMessage("Can't delete the only level!", 3.0f);
                    return;
                }

                // The levels field is a fixed-size array, so it is rebuilt through a list to drop
                // one entry.
                List<Campaign.CampaignLevel> levelsList = currentCampaign.levels.ToList();
                levelsList.RemoveAt(currentLevelIndex);
                currentCampaign.levels = levelsList.ToArray();

                // Stepping back keeps the index in range: deleting index 2 of 3 levels moves to
                // index 1, while deleting index 0 stays at 0, which is now the former second
                // level.
                if (currentLevelIndex > 0)
                {
                    currentLevelIndex--;
                }

                // Scrolls the bar back one step whenever it is scrolled at all.
                if (currentLevelOffset > 0)
                {
                    currentLevelOffset--;
                }

                DrawLevelPage(currentCampaign.levels[currentLevelIndex]);
                DrawLevelNavigationButtons(currentCampaign, currentLevelIndex, currentLevelOffset);
            }
        });
        
        choosePlayerEquipmentButton.onClick.AddListener(delegate()
        {
            if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                currentCampaign.levels[currentLevelIndex] != null)
            {
                // Forced equipment is created on demand so the equipment panel always gets an
                // object to edit.
                if (currentCampaign.levels[currentLevelIndex].forcedEquipment == null)
                {
                    currentCampaign.levels[currentLevelIndex].forcedEquipment = new EquipmentPanel.EquipmentPanelData();
                }

                equipmentPanel.Init(currentCampaign.levels[currentLevelIndex].forcedEquipment);
                equipmentPanel.gameObject.SetActive(true);
            }
        });

        equipmentPanel.onEquipmentChanged += delegate
        {
            if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                currentCampaign.levels[currentLevelIndex] != null)
            {
                // Takes the panel's current data whole, replacing what the level held.
                currentCampaign.levels[currentLevelIndex].forcedEquipment = equipmentPanel.CurrentData;
            }
        };
        
        playerEquipmentSelection.onValueChanged += delegate
        {
            if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                currentCampaign.levels[currentLevelIndex] != null)
            {
                // Index 1 means the level forces a fixed loadout; index 0 means the player picks
                // within the restrictions.
                currentCampaign.levels[currentLevelIndex].forcePlayerEquipment = playerEquipmentSelection.Index == 1;
                DrawPlayerEquipmentSettings(currentCampaign.levels[currentLevelIndex]);
            }
        };

        for (var i = 0; i < allowedEraToggleButtons.Length; i++)
        {
            // Declared inside the loop body, so each closure keeps its own pair.
            var t = allowedEraToggleButtons[i];

            t.item2.onValueChanged.AddListener(delegate()
            {
                if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                    currentCampaign.levels[currentLevelIndex] != null && !currentCampaign.levels[currentLevelIndex].forcePlayerEquipment)
                {
                    if (currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions == null)
                    {
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions = new Campaign.EquipmentRestrictions();
                    }

                    // Adding only when absent and removing only when present keeps allowedEras
                    // free of duplicates, so turning a toggle on twice still leaves one entry.
                    if (t.item2.IsOn)
                    {
                        if (Array.IndexOf(currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowedEras, t.item1) == -1)
                        {
                            List<Unit.UnitEra> allowedErasList =
                                currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowedEras
                                    .ToList();
                            allowedErasList.Add(t.item1);
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowedEras =
                                allowedErasList.ToArray();
                        }
                    }
                    else
                    {
                        if (Array.IndexOf(currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowedEras, t.item1) !=
                            -1)
                        {
                            List<Unit.UnitEra> allowedErasList =
                                currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowedEras
                                    .ToList();
                            allowedErasList.Remove(t.item1);
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowedEras =
                                allowedErasList.ToArray();
                        }
                    }
                }
            });
        }

        for (var i = 0; i < allowedEquipmentTypeToggleButtons.Length; i++)
        {
            var tb = allowedEquipmentTypeToggleButtons[i];
            // All closures share the loop variable of a for statement, so its value is copied for
            // the switch below.
            var _i = i;

            tb.onValueChanged.AddListener(delegate()
            {
                if (currentCampaign != null && currentLevelIndex >= 0 && currentLevelIndex < currentCampaign.levels.Length &&
                    currentCampaign.levels[currentLevelIndex] != null)
                {
                    if (currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions == null)
                    {
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions = new Campaign.EquipmentRestrictions();
                    }

                    // Maps the toggle position to a restriction flag; DrawPlayerEquipmentSettings
                    // reads them back in the same order.
                    switch (_i)
                    {
                        case 0:
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowRanged = tb.IsOn;
                            break;
                        case 1:
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowMelee = tb.IsOn;
                            break;
                        case 2:
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowGrenades = tb.IsOn;
                            break;
                        case 3:
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowSupportEquipment = tb.IsOn;
                            break;
                        case 4:
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowHelmets = tb.IsOn;
                            break;
                        case 5:
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowChestPlates = tb.IsOn;
                            break;
                        case 6:
                            currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowArmPlates = tb.IsOn;
                            break;
                        default:
                            print("Missing switch label");
                            break;
                    }
                }
            });
        }

        //LoadPanel
        loadCampaignButton.onClick.AddListener(async delegate()
        {
            // Hides and locks this panel while the load panel fetches items; the load panel's
            // onDeactive restores alpha.
            cg.alpha = 0.0f;
            cg.interactable = false;
            
            // Each load starts from an empty list and page 1, so repeated loads don't duplicate
            // entries.
            ownOnlineItems.Clear();
            ownItemsPage = 1;
            ownItemsLeft = int.MaxValue;

            MessageSystem.Instance.ShowMessage("Loading available campaigns to edit...",
                100.0f);
            loadCampaignPanel.gameObject.SetActive(true);
            loadCampaignPanel.loadingPanel.SetActive(false);
            loadCampaignPanel.noItemsText.enabled = true;

            ResultPage? queryResult;

            // Paging example: a TotalCount of 120 with 50 results per page leaves 70, then 20,
            // then -30, so three pages are fetched.
            do
            {
                // If the panel was closed during an await, paging stops and interactivity comes
                // back without filling the list.
                if (!gameObject.activeInHierarchy)
                {
                    cg.interactable = true;
                    return;
                }

                queryResult = await campaignsPanel.Workshop.RequestItems(ownItemsPage, SteamWorkshopOrder.RankedByPublicationDate,
                    "",
                    SteamWorkshopUserQueryType.Published, true);

                // A failed query ends paging and shows whatever pages were already gathered.
                if (!queryResult.HasValue) break;
                
                foreach (var item in queryResult.Value.Entries)
                {
                    ownOnlineItems.Add(item);
                }

                // Only the first page sets the total; later pages just subtract their ResultCount.
                if (ownItemsPage == 1)
                {
                    ownItemsLeft = queryResult.Value.TotalCount;
                }

                ownItemsLeft -= queryResult.Value.ResultCount;
                ownItemsPage++;
            }
            while (ownItemsLeft > 0);

            UpdateLoadCampaignsListView(ownOnlineItems.ToArray());
        });

        loadCampaignPanel.listView.onItemSelected += delegate
        {
            LoadCampaignSelected();
        };

        submitButton.onClick.AddListener(async delegate()
        {
            // Checks run in a fixed order and stop at the first failure, so the user sees one
            // message at a time.
            if (string.IsNullOrEmpty(currentCampaign.name) || string.IsNullOrWhiteSpace(currentCampaign.name))
            {
                MessageSystem.Instance.ShowMessage("Please enter a name for your campaign!", 3.0f);
                return;
            }

            if (string.IsNullOrEmpty(currentCampaign.description) || string.IsNullOrWhiteSpace(currentCampaign.description))
            {
                MessageSystem.Instance.ShowMessage("Please enter a description for your campaign!", 3.0f);
                return;
            }

            // A campaign needs two or more levels to be submitted, although the editor itself
            // allows one.
            if (currentCampaign.levels == null || currentCampaign.levels.Length < 2)
            {
                MessageSystem.Instance.ShowMessage("Campaigns must contain at least 2 levels!", 3.0f);
                return;
            }

            int unnamedLevelsCount = 0;
            int descriptionlessLevelsCount = 0;
            int levelsWithNoBattleFileCount = 0;

            // Counts every level with a missing name, description or battle file, but only the
            // first non-zero count is reported.
            for (int i = 0; i < currentCampaign.levels.Length; i++)
            {
                if (string.IsNullOrEmpty(currentCampaign.levels[i].name) ||
                    string.IsNullOrWhiteSpace(currentCampaign.levels[i].name))
                {
                    unnamedLevelsCount++;
                }
                
                if (string.IsNullOrEmpty(currentCampaign.levels[i].description) ||
                    string.IsNullOrWhiteSpace(currentCampaign.levels[i].description))
                {
                    descriptionlessLevelsCount++;
                }
                
                if (currentCampaign.levels[i].levelData == null)
                {
                    levelsWithNoBattleFileCount++;
                }
            }
            
            if (unnamedLevelsCount > 0)
            {
                MessageSystem.Instance.ShowMessage(unnamedLevelsCount + " levels have no name!", 3.0f);
                return;
            }
            
            if (descriptionlessLevelsCount > 0)
            {
                MessageSystem.Instance.ShowMessage(descriptionlessLevelsCount + " levels have no description!", 3.0f);
                return;
            }
            
            if (levelsWithNoBattleFileCount > 0)
            {
                MessageSystem.Instance.ShowMessage(levelsWithNoBattleFileCount + " levels have no battle file!", 3.0f);
                return;
            }

            PublishResult result;
            
            // A campaign loaded from the workshop is updated under its stored id; otherwise a new
            // public item is created.
            if (!isLoadedCampaign)
            {
                currentWiData = new TWorkshopItemData(currentCampaign.name, currentCampaign.description,
                    TWorkshopItemData.WorkshopVisibility.Public);

                // Only the create call is wrapped: an exception restores interactivity, shows an
                // error and logs the message and stack trace.
                try
                {
                    MessageSystem.Instance.ShowMessage("Creating workshop item...", 100.0f);
                    cg.interactable = false;
                    result = await campaignsPanel.Workshop.CreateItem(currentWiData, currentCampaign);
                }
                catch (Exception e)
                {
                    cg.interactable = true;
                    MessageSystem.Instance.ShowMessage("An error occured while creating the workshop item!", 3.0f);
                    Debug.LogError("[CreateCampaign]\n" + e.Message + "\n" + e.StackTrace);
                    return;
                }
            }
            else
            {
                //Update
                currentWiData = loadedWiData;
                // loadedWiData only had its id set when it was loaded, so title, description and
                // visibility are filled from the current campaign.
                currentWiData.title = currentCampaign.name;
                currentWiData.description = currentCampaign.description;
                currentWiData.visibility = TWorkshopItemData.WorkshopVisibility.Public;

                MessageSystem.Instance.ShowMessage("Updating workshop item...", 100.0f);
                cg.interactable = false;
                result = await campaignsPanel.Workshop.UpdateItem(currentWiData, currentCampaign, false);
            }

            // Clears the progress message and unlocks the panel whatever the outcome.
            MessageSystem.Instance.Hide();
            cg.interactable = true;
            updateUploadProgress = false;

            // Any result other than Result.OK keeps the campaign in the editor so the user can
            // retry.
            if (result.Result != Result.OK)
            {
                MessageSystem.Instance.ShowMessage("Could not upload campaign! Failed with error: " + result, 5.0f);
                return;
            }
            
            MessageSystem.Instance.ShowMessage("Uploaded campaign!\nYou can always update your campaign by pressing the load button left to the headline and load this campaign.", 7.0f);
            // After success the editor starts over with an empty campaign and isLoadedCampaign
            // cleared.
            Reset();

            // If Steam reports that the workshop agreement is still needed, the legal panel opens
            // after the reset.
            if (result.NeedsWorkshopAgreement)
            {
                workshopLegalPanel.SetActive(true);
            }
        });
        
        deleteCampaignButton.onClick.AddListener(delegate
        {
            // Two-click confirm. The first click starts the timer, and a second click between 0.1
            // and 3 seconds later resets. A quicker second click, or one after 3 seconds, warns
            // again and restarts the timer. The timer starts at 0, so the very first click always
            // warns.
            if (deleteConfirmTimer > 0.1f && deleteConfirmTimer < 3.0f)
            {
                Reset();
            }
            else
            {
                MessageSystem.Instance.ShowMessage(
                    "This will reset you progress on this campaign. Press the delete button again to confirm",
                    3.0f);
                deleteConfirmTimer = 0.0f;
                countDeleteTimer = true;
            }
        });
    }

    /// <summary>
    /// Loads the campaign picked in the load list; called by the list view and again by Update once
    /// a pending download has finished.
    /// </summary>
    private void LoadCampaignSelected()
    {
        //Selected an item to download
        Item selectedItem =
            ((LoadCampaignItemData) loadCampaignPanel.listView.SelectedItemData).queryItem;

        // A missing or outdated item is downloaded first. The method returns, and Update calls it
        // again once IsInstalled is true and NeedsUpdate is false.
        if (!selectedItem.IsInstalled || selectedItem.NeedsUpdate)
        {
            //Item needs download -> let it download and load campaign after
            waitForCampaignDownload = true;
            currentDownloadingCampaign = selectedItem;

            selectedItem.Download(true);
            loadCampaignPanel.loadingPanel.SetActive(true);
            MessageSystem.Instance.ShowMessage("Downloading your campaign...", 3.0f);
            return;
        }

        //Get campaign
        Campaign nextLoaded = null;

        //if workshop item is directory and exists
        var dir = new DirectoryInfo(selectedItem.Directory);

        // Covers an item whose install folder does not exist on disk.
        if (dir == null || !dir.Exists)
        {
            MessageSystem.Instance.ShowMessage(
                "Couldn't load the selected workshop item! The selected item has no content or is not installed!", 5.0f);
            return;
        }

        string folderFullname = dir.FullName;
        
        if (!string.IsNullOrEmpty(folderFullname))
        {
            //get all files in the workshop item and try to deserialize them to find campaign data file
            string[] files = Directory.GetFiles(folderFullname);
            // Every file ending in SerializedContent.xml is read; if several match, the last one
            // read wins.
            for (int j = 0; j < files.Length; j++)
            {
                //deserialize campaign
                if (files[j].EndsWith("SerializedContent.xml"))
                {
                    using (XmlReader reader = XmlReader.Create(files[j]))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(Campaign));

                        // CanDeserialize checks that the reader sits on a Campaign root element; a
                        // mismatch aborts the whole load.
                        if (!(xmlSerializer.CanDeserialize(reader)))
                        {
                            MessageSystem.Instance.ShowMessage("Error! The loaded campaign data is not valid", 3.0f);
                            return;
                        }

                        nextLoaded = (Campaign) xmlSerializer.Deserialize(reader);

                        //Loaded datas
                        loadedWiData = new TWorkshopItemData();
                        // Only the item id is kept here; title and description are filled in at
                        // submit time.
                        loadedWiData.id = (ulong) selectedItem.Id;
                    }
                }
            }
        }
        else
        {
            MessageSystem.Instance.ShowMessage("Couldn't load the selected workshop item!", 3.0f);
            return;
        }

        // Reached when the folder holds no matching file.
        if (nextLoaded == null)
        {
            MessageSystem.Instance.ShowMessage("Couldn't load the selected workshop item!", 3.0f);
            return;
        }

        // The deserialized campaign replaces the current one and marks this session as an update
        // of that item.
        currentCampaign = nextLoaded;
        isLoadedCampaign = true;
        LoadCampaign(currentCampaign);

        MessageSystem.Instance.ShowMessage(
            "Campaign loaded! To upload your changes, press the Update button", 3.0f);
        loadCampaignPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Fills the load list and hides the busy message; the no-items text stays visible when nothing
    /// was found.
    /// </summary>
    private void UpdateLoadCampaignsListView(Item[] items)
    {
        MessageSystem.Instance.Hide();
        cg.interactable = true;

        List<UI_ListView.UI_ListViewItemData> dataList = new List<UI_ListView.UI_ListViewItemData>();
        for (int i = 0; i < items.Length; i++)
        {
            dataList.Add(new LoadCampaignItemData(items[i]));
        }

        loadCampaignPanel.listView.SetData(dataList);

        if (dataList.Count > 0)
        {
            loadCampaignPanel.noItemsText.enabled = false;
        }
    }

    /// <summary>
    /// DrawItem casts to LoadCampaignItem, so the list view must create that item type.
    /// </summary>
    public class LoadCampaignItemData : UI_ListView.UI_ListViewItemData
    {
        public Steamworks.Ugc.Item queryItem;

        public LoadCampaignItemData(Steamworks.Ugc.Item queryItem)
        {
            this.queryItem = queryItem;
        }

        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            ((LoadCampaignItem) item).nameText.text = queryItem.Title;
            ((LoadCampaignItem) item).descriptionText.text = queryItem.Description;
        }
    }

    /// <summary>
    /// Runs each frame: advances the delete confirmation timer, relabels the submit button and
    /// polls a pending workshop download.
    /// </summary>
    void Update()
    {
        if (countDeleteTimer)
        {
            deleteConfirmTimer += Time.deltaTime;

            // After 3 seconds the timer stops and keeps its value, so the next delete click counts
            // as a first click.
            if (deleteConfirmTimer > 3.0f)
            {
                countDeleteTimer = false;
            }
        }

        if (isLoadedCampaign)
        {
            submitButtonText.text = "Update";
        }
        else
        {
            submitButtonText.text = "Upload";
        }

        if (updateUploadProgress)
        {
            MessageSystem.Instance.UpdateMessage("Uploading item...");
        }

        if (waitForCampaignDownload)
        {
            if (currentDownloadingCampaign.IsDownloadPending)
            {
                loadCampaignPanel.loadingPanelText.text = "Download pending...";
            }

            if (currentDownloadingCampaign.IsDownloading)
            {
                // points rises by 2 per second and the label shows ceil(points) dots, so 1.3 gives
                // two dots. Once it passes 4 it wraps to 0, a cycle of about two seconds.
                points += Time.deltaTime * 2.0f;
                string pointsString = "";

                for (int i = 0; i < Mathp.CeilToInt(points); i++)
                {
                    pointsString += ".";
                }

                loadCampaignPanel.loadingPanelText.text = "Downloading" + pointsString;

                if (points > 4.0f)
                {
                    points = 0.0f;
                }
            }

            // Clearing the flag first stops polling. LoadCampaignSelected then reads the list's
            // current selection again, not currentDownloadingCampaign, so it loads whatever is
            // selected at that moment.
            if (currentDownloadingCampaign.IsInstalled && !currentDownloadingCampaign.NeedsUpdate)
            {
                waitForCampaignDownload = false;
                loadCampaignPanel.loadingPanel.SetActive(false);
                LoadCampaignSelected();
            }
        }
    }

    /// <summary>
    /// Clearing the input fields while the old campaign is still current writes blanks into it
    /// through their handlers; that object is replaced a few lines later.
    /// </summary>
    public void Reset()
    {
        campaignNameInputField.text = "";
        campaignDescriptionInputField.text = "";
        playerArsenalSwitch.SelectedIndex = 0;
        playerKeepHealthSwitch.SelectedIndex = 0;

        currentLevelIndex = 0;
        currentLevelOffset = 0;
        currentCampaign = new Campaign();
        currentCampaign.levels = new Campaign.CampaignLevel[1];
        currentCampaign.levels[0] = new Campaign.CampaignLevel();
        DrawLevelNavigationButtons(currentCampaign, currentLevelIndex, currentLevelOffset);
        DrawLevelPage(currentCampaign.levels[currentLevelIndex]);

        // The next submit will create a new workshop item.
        isLoadedCampaign = false;
    }
    
    /// <summary>
    /// Shows the level in the page controls. The header number comes from currentLevelIndex, not
    /// from the level passed in, so callers set the index first.
    /// </summary>
    public void DrawLevelPage(Campaign.CampaignLevel level)
    {
        headerText.text = "- Level " + (currentLevelIndex + 1) + " -";
        nameInputField.text = level.name;
        descriptionInputField.text = level.description;
        battleFileInputField.text = level.levelData != null ? level.levelData.name : "";
        // Index 0 shows the restriction toggles and index 1 the forced-loadout button, matching
        // the selection handler in Awake.
        playerEquipmentSelection.SetIndexWithoutEvent( !level.forcePlayerEquipment ? 0 : 1);
        DrawPlayerEquipmentSettings(level);
    }

    /// <summary>
    /// Makes c the edited campaign, selects its first level and fills every campaign-wide control
    /// from it. Unlike LoadCampaignSelected, it leaves isLoadedCampaign unchanged.
    /// </summary>
    public void LoadCampaign(Campaign c)
    {
        currentCampaign = c;

        currentLevelIndex = 0;
        currentLevelOffset = 0;
        
        if (currentCampaign.levels == null || currentCampaign.levels.Length == 0)
        {
            currentCampaign.levels = new Campaign.CampaignLevel[1];
            currentCampaign.levels[0] = new Campaign.CampaignLevel();
        }

        DrawLevelNavigationButtons(currentCampaign, currentLevelIndex, currentLevelOffset);
        DrawLevelPage(currentCampaign.levels[0]);
        
        // Setting these texts fires the input handlers, which write the same values back into
        // currentCampaign.
        campaignNameInputField.text = currentCampaign.name;
        campaignDescriptionInputField.text = currentCampaign.description;
        // Inverse of the switch handlers: true maps to index 0.
        playerArsenalSwitch.SelectedIndex = currentCampaign.playerHasArsenal ? 0 : 1;
        playerKeepHealthSwitch.SelectedIndex = currentCampaign.keepHealthFromPreviousLevel ? 0 : 1;
        inventoryPanel.SetInventoryData(currentCampaign.unlockedInventoryData, true);
    }

    /// <summary>
    /// With an arsenal, only the notification shows. Without one, the selector shows, plus either
    /// the forced-equipment button or the restriction toggles, depending on forcePlayerEquipment.
    /// </summary>
    private void DrawPlayerEquipmentSettings(Campaign.CampaignLevel level)
    {
        bool playerHasArsenal = currentCampaign.playerHasArsenal;
            
        playerEquipmentNotificationText.enabled = playerHasArsenal;
        
        playerEquipmentSelection.gameObject.SetActive(!playerHasArsenal);
        playerEquipmentText.gameObject.SetActive(!playerHasArsenal);
        
        choosePlayerEquipmentButton.gameObject.SetActive(level.forcePlayerEquipment && !playerHasArsenal);
            
        allowedEquipmentText.gameObject.SetActive(!level.forcePlayerEquipment && !playerHasArsenal);
            
        allowedErasText.gameObject.SetActive(!level.forcePlayerEquipment && !playerHasArsenal);

        //Buttons
        for (int i = 0; i < allowedEquipmentTypeToggleButtons.Length; i++)
        {
            allowedEquipmentTypeToggleButtons[i].gameObject.SetActive(!level.forcePlayerEquipment && !playerHasArsenal);
        }

        var t = allowedEraToggleButtons;

        for (int i = 0; i < t.Length; i++)
        {
            // Creates missing restrictions on the level itself, so drawing a level also sets them
            // up.
            if (level.playerEquipmentRestrictions == null)
            {
                level.playerEquipmentRestrictions = new Campaign.EquipmentRestrictions();
            }

            // With no allowedEras list, every era toggle is drawn as on.
            if (level.playerEquipmentRestrictions != null && level.playerEquipmentRestrictions.allowedEras != null)
            {
                t[i].item2.SetIsOnWithoutEvent(
                    Array.IndexOf(level.playerEquipmentRestrictions.allowedEras, t[i].item1) != -1);
            }
            else
            {
                t[i].item2.SetIsOnWithoutEvent(true);
            }

            t[i].item2.gameObject.SetActive(!level.forcePlayerEquipment && !playerHasArsenal);
        }

        for (int i = 0; i < allowedEquipmentTypeToggleButtons.Length; i++)
        {
            var tb = allowedEquipmentTypeToggleButtons[i];

            if (level.playerEquipmentRestrictions == null)
            {
                level.playerEquipmentRestrictions = new Campaign.EquipmentRestrictions();
            }

            // Reads the level at currentLevelIndex rather than the level argument, so this must be
            // called with that level.
            switch (i)
            {
                case 0:
                    tb.SetIsOnWithoutEvent(currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowRanged);
                    break;
                case 1:
                    tb.SetIsOnWithoutEvent(
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowMelee);
                    break;
                case 2:
                    tb.SetIsOnWithoutEvent(
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowGrenades);
                    break;
                case 3:
                    tb.SetIsOnWithoutEvent(
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowSupportEquipment);
                    break;
                case 4:
                    tb.SetIsOnWithoutEvent(
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowHelmets);
                    break;
                case 5:
                    tb.SetIsOnWithoutEvent(
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowChestPlates);
                    break;
                case 6:
                    tb.SetIsOnWithoutEvent(
                        currentCampaign.levels[currentLevelIndex].playerEquipmentRestrictions.allowArmPlates);
                    break;
                default:
                    print("Missing switch label");
                    break;
            }
        }
    }

    /// <summary>
    /// Button i shows the one-based number i + currentLevelOffset. With 3 levels and offset 0,
    /// buttons 1 to 3 show 1, 2 and 3, button 4 shows a plus, and the rest are hidden. The shift is
    /// read from the field this.currentLevelOffset, and the currentLevelIndex parameter decides the
    /// highlight.
    /// </summary>
    public void DrawLevelNavigationButtons(Campaign c, int currentLevelIndex, int currentLevelOffset)
    {
        for (int i = 0; i < levelSelectionBarButtons.Length; i++)
        {
            levelSelectionBarButtons[i].gameObject.SetActive(true);
            // Every button is made visible and given the default color before its role is decided.
            levelSelectionBarButtons[i].image.color = defaultUIColor;

            if (i == 0) //Left button
            {
                //Always show -> <
                levelSelectionBarButtons[i].GetComponentInFirstChildRow<Text>().text = "<";

                SetButtonListener(levelSelectionBarButtons[i], delegate()
                {
                    // Scrolls left until offset 0, where the first number button shows level 1.
                    if (this.currentLevelOffset > 0)
                    {
                        this.currentLevelOffset--;
                        DrawLevelNavigationButtons(c, currentLevelIndex, this.currentLevelOffset);
                    }
                });
            }
            else if (i == levelSelectionBarButtons.Length - 1) //Right button
            {
                //Always show -> >
                levelSelectionBarButtons[i].GetComponentInFirstChildRow<Text>().text = ">";

                SetButtonListener(levelSelectionBarButtons[i], delegate
                {
                    // Scrolls right only while levels remain beyond the window. With 12 levels,
                    // offset 0 gives 10 < 12, so it moves to 1; at offset 2, 12 < 12 fails and it
                    // stops.
                    if (this.currentLevelOffset + 1 + 9 < currentCampaign.levels.Length)
                    {
                        this.currentLevelOffset++;
                        DrawLevelNavigationButtons(c, currentLevelIndex, this.currentLevelOffset);
                    }
                });
            }
            else
            {
                //Show numbers for existing levels and "+" for the button after the last element
                int tempIndex = i + this.currentLevelOffset;

                // tempIndex is the one-based level number this button stands for.
                if (c.levels != null && tempIndex <= c.levels.Length)
                {
                    levelSelectionBarButtons[i].GetComponentInFirstChildRow<Text>().text = (i + this.currentLevelOffset).ToString();

                    // Highlights the button whose number equals currentLevelIndex + 1.
                    if (i == (currentLevelIndex + 1) - this.currentLevelOffset)
                    {
                        levelSelectionBarButtons[i].image.color = highlightedUIColor;
                    }

                    SetButtonListener(levelSelectionBarButtons[i], delegate
                    {
                        // The field is set before the redraw because DrawLevelPage takes its
                        // header number from it.
                        this.currentLevelIndex = tempIndex - 1;
                        DrawLevelNavigationButtons(c, this.currentLevelIndex, this.currentLevelOffset);
                        DrawLevelPage(c.levels[tempIndex - 1]);
                    });
                }
                else if (c.levels != null && tempIndex == c.levels.Length + 1)
                {
                    // The slot just after the last level becomes the append button.
                    levelSelectionBarButtons[i].GetComponentInFirstChildRow<Text>().text = "+";
                    
                    SetButtonListener(levelSelectionBarButtons[i], delegate()
                    {
                        this.currentLevelIndex = tempIndex - 1;
                        // Appends a new empty level and selects it.
                        c.levels = c.levels.Concat(new[] {new Campaign.CampaignLevel()}).ToArray();
                        // Assigns the captured parameter, so the redraw at the end also highlights
                        // the new level.
                        currentLevelIndex = tempIndex - 1;
                        DrawLevelNavigationButtons(c, this.currentLevelIndex, this.currentLevelOffset);
                        DrawLevelPage(c.levels[tempIndex - 1]);
                        
                        // Scrolls once if the new level grew the list past the window, using the
                        // same bound as the right button.
                        if (this.currentLevelOffset + 1 + 9 < currentCampaign.levels.Length)
                        {
                            this.currentLevelOffset++;
                            DrawLevelNavigationButtons(c, currentLevelIndex, this.currentLevelOffset);
                        }
                    });
                }
                else
                {
                    // Slots beyond the append button are hidden.
                    levelSelectionBarButtons[i].gameObject.SetActive(false);
                }
            }
        }
    }
    
    /// <summary>
    /// Earlier listeners are cleared first: the bar is redrawn on every click and would otherwise
    /// stack handlers.
    /// </summary>
    private void SetButtonListener(Button b, Action action)
    {
        b.onClick.RemoveAllListeners();

        b.onClick.AddListener(delegate()
        {
            action.Invoke();
        });
    }
    
    /// <summary>
    /// Notifies subscribers whenever Unity disables the panel, including when its GameObject is
    /// deactivated.
    /// </summary>
    private void OnDisable()
    {
        if (onDeactivate != null)
        {
            onDeactivate();
        }
    }
}
