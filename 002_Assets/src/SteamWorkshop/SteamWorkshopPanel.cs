/*
 * Runs the Steam Workshop window in which the player uploads the current editor content, browses
 * and searches published items, opens an item's detail view, and edits or deletes their own items.
 * Awake picks one of two workshop back ends by isPrefabEditor: battle data or prefab data. Every
 * later call branches on that flag to reach the one back end that exists. OnEnable resets the UI
 * and starts CaptureScreenshots, which renders three candidate icons into the shared screenshots
 * array that the upload and update paths read. Browse queries go through UpdateBrowseListSynced
 * and UpdateBrowseList, which fill listView and queue icon downloads by row index. Update applies
 * one finished icon per frame, spins the busy indicator while the shared working flag is set, and
 * polls own-item downloads. SetLoadingPanel brackets every asynchronous call, switching control
 * interactivity off and back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Steamworks;
using Steamworks.Ugc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Result = Steamworks.Result;

public class SteamWorkshopPanel : MonoBehaviour
{
    /// <summary>
    /// Pairs a list position with the URL of an image to fetch; the parameterless constructor
    /// leaves index at 0 and url null.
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
    /// Assigned in Awake and cleared in OnDestroy. If several panels exist, the most recent Awake
    /// decides which one Instance returns.
    /// </summary>
    private static SteamWorkshopPanel instance;
    /// <summary>
    /// While a workshop battle file is being deserialized, the whole panel is made non-interactive
    /// and dimmed to half alpha through this group. It is restored when loading ends or fails.
    /// </summary>
    public CanvasGroup cg;

    public Button closeButton;

    /// <summary>
    /// The selected index decides which entry of panels is shown. Index 0 is the upload form and
    /// clears its fields after an upload. Index 1 is the browse list that icon downloads, filtering
    /// and sorting key on. OnEnable may hide the last button.
    /// </summary>
    public ToggleButtonSwitch panelSwitch;
    public GameObject[] panels;

    public GameObject errorPanel;
    public Text errorText;
    public Button errorButton;

    /// <summary>
    /// defaultUIBlue colours the Subscribe button and defaultUIRed the Unsubscribe button in
    /// ShowDetailPanel. defaultUIGrey is not read in this class.
    /// </summary>
    public Color defaultUIGrey = new Color(.6f, .6f, .6f);
    public Color defaultUIBlue = new Color(0.4f, 0.5f, 0.698f);
    public Color defaultUIRed = new Color(0.698f, 0.4f, 0.4f);


    [Header("UploadPanel")]
    public InputField titleInputField;

    public InputField descriptionInputField;
    public ToggleButtonSwitch iconSwitch;
    public Image[] iconImages;
    public UI_Selection visibilitySelection;
    public Button submitButton;
    public Text submitButtonText;
    public RectTransform submitButtonLoading;
    public Button updateIconsButton;

    [Header("BrowsePanel")]
    public InputField filterInputField;
    public ToggleButtonSwitch sortSwitch;
    public Button updateButton;
    public Button filterButton;
    public UI_StackPanel listView;
    public GameObject loadingPanel;
    public GameObject loadingPanelLarge;
    public InputFieldIntLimiter pageInputField;
    public Text pageLimitText;
    public Sprite missingImageSprite;
    public UI_Selection typeSelection;

    public RectTransform filterPanel;

    public RectTransform sortPanel;
    public Button sortButton;

    /// <summary>
    /// Total hit count of the last browse query, from which the page limit is derived at fifty
    /// items per page.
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
    public Image d_loadButtonProgress;
    /// <summary>
    /// Label text of the detail view's play button, found once in Start and switched between
    /// "Play", "Loading..." and not-installed text.
    /// </summary>
    Text d_loadButtonText;
    public Button d_loadButton2;
    public Image d_loadButton2Progress;
    Text d_loadButton2Text;
    public ScrollRect d_DescriptionScrollRect;

    [Header("UpdatePanel")]
    public GameObject updatePanel;

    public Button u_CloseButton;
    public InputField u_NameInputField;
    public InputField u_DescriptionInputField;
    public UI_ToggleButton u_updateIconToggle;
    public Button u_updateIconsButton;
    public ToggleButtonSwitch u_iconSwitch;
    public Image[] u_iconImages;
    public UI_Selection u_visibleSelection;
    public Button u_deleteButton;
    public Button u_loadButton;
    public Image u_loadButtonProgress;
    public Button u_updateButton;
    public GameObject u_submitButtonLoading;
    Text u_loadButtonText;
    public GameObject updateNotification;
    public GameObject u_DownloadPanel;
    public Text u_DownloadText;

    [Header("WMC")]
    public Text wmcText;
    public Text wmcNumberText;
    public Button submitWMCButton;

    [Header("Other")]
    public RectTransform[] otherPanels;

    public GameObject submitWMCPanel;
    public GameObject workshopLegalPanel;

    /// <summary>
    /// True while a screenshot capture or an awaited workshop call is running. The close buttons
    /// and the tab switch ignore clicks while it is set, and Update shows the spinner and disables
    /// the submit button.
    /// </summary>
    bool working;
    /// <summary>
    /// While positive, Update counts this down by frame time and clears working and the loading
    /// panel once it drops below zero.
    /// </summary>
    float timeout;

    /// <summary>
    /// Background queue for list icons. Jobs carry the row index and URL, and Update pulls finished
    /// downloads with Dispatch so textures are created in the frame loop.
    /// </summary>
    SteamImageDownloadQueue iconQueue;
    /// <summary>
    /// Three icon candidates chosen with iconSwitch on upload and u_iconSwitch on update. They
    /// start as emptyScreenshot on each enable and are replaced by CaptureScreenshots.
    /// </summary>
    Texture2D[] screenshots;
    /// <summary>
    /// Fully transparent placeholder built on first enable and kept for the panel's lifetime, so
    /// later enables reuse it.
    /// </summary>
    Texture2D emptyScreenshot;
    RenderTexture renderTexture;

    public static SteamWorkshopPanel Instance => instance;
    /// <summary>
    /// Only created in battle mode; prefabWorkshop is only created in prefab mode, and each call
    /// site checks isPrefabEditor to pick the one that was built.
    /// </summary>
    TSteamWorkshopV2<CustomBattleData> workshop;

    TSteamWorkshopV2<CustomPrefabData> prefabWorkshop;
    public bool isPrefabEditor;
    /// <summary>
    /// Receives a rescaled copy of a prefab item's icon after a successful subscribe or unsubscribe
    /// in prefab mode.
    /// </summary>
    SteamWorkshopIconCache prefabIconCache;

    /// <summary>
    /// Set by ShowUpdatePanel when the player's own item is missing or outdated locally. Update
    /// then polls it each frame until it is installed and current, and reopens the update panel.
    /// </summary>
    private Item currentOwnItem;
    bool waitForOwnItemDownload;

    void Awake()
    {
        instance = this;

        // The two modes differ in the storage folder and in the two tag arrays handed to the back
        // end. Battle mode passes an empty first array and lists "Prefab" among the second, while
        // prefab mode passes "Prefab" first.
        if (!isPrefabEditor)
        {
            workshop = new TSteamWorkshopV2<CustomBattleData>(
                "/SteamWorkshop/", new string[0],
                new[] { "Customunit", "Campaign", "Prefab" });
        }
        else
        {
            prefabWorkshop = new TSteamWorkshopV2<CustomPrefabData>(
                "/Prefab_Workshop/", new[] { "Prefab" },
                new[] { "Customunit", "Campaign" });
        }

        prefabIconCache = new SteamWorkshopIconCache();

        // The queue is started once here and stopped only in OnDestroy. Disabling the panel merely
        // clears its jobs.
        iconQueue = new SteamImageDownloadQueue();
        iconQueue.Start();
    }

    void OnEnable()
    {
        // Without a Steam login the panel deactivates itself. The method does not return here, so
        // the remaining setup still runs for this call.
        if (!SteamManager.Instance.Initialized || !SteamManager.Instance.LoggedIn)
        {
            MessageSystem.Instance.ShowMessage("You are not logged into steam!", 3f);
            gameObject.SetActive(false);
        }

        // Disable weekly map competition if not available
        if (WeeklyMapCompetitionInfoPanel.CurrentCompetition == null)
        {
            // Requiring at least two buttons means the tab hidden here is never the only one, and
            // the null check covers an unassigned last slot.
            if (panelSwitch.buttons != null
                && panelSwitch.buttons.Length >= 2
                && panelSwitch.buttons[panelSwitch.buttons.Length - 1] != null)
            {
                panelSwitch.buttons[panelSwitch.buttons.Length - 1].gameObject.SetActive(false);
            }
        }

        errorPanel.SetActive(false);
        submitButtonLoading.gameObject.SetActive(false);
        SetLoadingPanel(false);

        // Prefab mode uses a 1280x720 placeholder and battle mode 1920x1080. Every pixel is set to
        // transparent black.
        if (emptyScreenshot == null)
        {
            // Block out one screenshot in case no screenshot is found
            emptyScreenshot = isPrefabEditor ? new Texture2D(1280, 720) : new Texture2D(1920, 1080);
            var clearPixels = isPrefabEditor ? new Color[1280 * 720] : new Color[1920 * 1080];
            for (var i = 0; i < clearPixels.Length; i++)
            {
                clearPixels[i] = new Color(0, 0, 0, 0);
            }

            emptyScreenshot.SetPixels(clearPixels);
        }

        // A fresh array on each enable makes all three slots point at the same placeholder until
        // the capture coroutine replaces them.
        screenshots = new Texture2D[3];
        for (var i = 0; i < screenshots.Length; i++)
        {
            screenshots[i] = emptyScreenshot;
        }

        // The capture sets working for its whole run, so the panel cannot be closed or switched
        // between tabs until the three icons exist.
        StartCoroutine(CaptureScreenshots());

        // OnDisable sets this flag only when downloads were still queued. If the browse tab is
        // open again, every current row's icon URL is requeued with its row index as the job id.
        if (restartIconDownload)
        {
            if (iconQueue != null)
            {
                if (panelSwitch.SelectedIndex == 1)
                {
                    for (var i = 0; i < listView.data.Count; i++)
                    {
                        iconQueue.AddJob(new SteamImageDownloadQueue.DownloadJob(i,
                            ((SteamWorkshopBattleItemData)listView.data[i]).iconUrl));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Captures icons by cloning the main camera into an offscreen camera that renders into
    /// renderTexture. In battle mode it takes three viewpoints and assigns each result to the
    /// matching upload and update icon image. In prefab mode one captured icon fills all three
    /// slots. It sets working while running and destroys the clone at the end.
    /// </summary>
    IEnumerator CaptureScreenshots()
    {
        working = true;

        if (renderTexture == null)
        {
            renderTexture = Resources.Load<RenderTexture>("WorkshopRenderTexture");
        }

        var go = Instantiate(Camera.main.gameObject);
        // Untagging keeps Camera.main resolving to the real camera, since the clone would
        // otherwise carry the same main-camera tag.
        go.tag = "Untagged";

        // The clone's audio listener and camera-control components are removed so only its Camera
        // is used for rendering.
        Destroy(go.GetComponent<AudioListener>());
        if (go.GetComponent<SmoothFlyCamera>() != null)
        {
            Destroy(go.GetComponent<SmoothFlyCamera>());
        }

        if (go.GetComponent<RTSCamera>() != null)
        {
            Destroy(go.GetComponent<RTSCamera>());
        }

        var camera = go.GetComponent<Camera>();
        camera.targetTexture = renderTexture; // write to this texture

        Vector3 average = new Vector3(0, 0, 0);

        // The units tagged for both sides give the point the generated viewpoints aim at.
        var gos = GameObject.FindGameObjectsWithTag("EditorBlueUnit")
            .Concat(GameObject.FindGameObjectsWithTag("EditorRedUnit")).ToArray();

        for (int i = 0; i < gos.Length; i++)
        {
            average += gos[i].transform.position;
        }

        // With no tagged units this divides zero by zero, giving NaN components, which the next
        // check replaces with the fixed point (150, 0, 150).
        average = new Vector3(average.x / gos.Length, average.y / gos.Length, average.z / gos.Length);

        if (float.IsNaN(average.x) || float.IsNaN(average.y) || float.IsNaN(average.z))
        {
            average = new Vector3(150, 0, 150);
        }

        // The first viewpoint copies the main camera. The other two sit 30 and 50 units further
        // along world forward from the average and are raised by a random 10–15 and 20–30 units.
        // For example, with the average at (100, 0, 100) the second lies at (100, 10..15, 130).
        Vector3[] positions = new[]
        {
            Camera.main.transform.position,
            average + Vector3.forward * 30 + Vector3.up * Random.Range(10f, 15f),
            average + Vector3.forward * 50 + Vector3.up * Random.Range(20f, 30f)
        };

        // A zero rotation marks a viewpoint that looks at the average point in the loop below,
        // while the first entry keeps the main camera's exact orientation.
        Vector3[] rotations = new[]
        {
            Camera.main.transform.rotation.eulerAngles,
            Vector3.zero,
            Vector3.zero
        };

        // Components removed with Destroy are only gone after the current frame, so rendering
        // waits one frame.
        yield return null;

        Sprite prefabSprite = null;
        // The prefab icon is taken from every editor unit instance and later reused for all three
        // slots, so prefab mode renders nothing through the cloned camera.
        if (isPrefabEditor)
        {
            prefabSprite = CustomPrefabEditor.Instance.CaptureIcon(CustomBattleEditorUnit.Instances.ToArray());
            yield return null;
        }

        for (var i = 0; i < positions.Length; i++)
        {
            if (!isPrefabEditor)
            {
                go.transform.position = positions[i];
                if (rotations[i] != Vector3.zero)
                {
                    go.transform.rotation = Quaternion.Euler(rotations[i]);
                }
                else
                {
                    go.transform.LookAt(average);
                }

                yield return null;
                // ReadPixels copies from whichever render texture is active, so the target is made
                // active before rendering and reset to null after reading.
                RenderTexture.active = renderTexture;

                camera.Render();

                // A new texture is allocated per capture at the render texture's size, so earlier
                // screenshots are not overwritten.
                screenshots[i] = new Texture2D(renderTexture.width, renderTexture.height);
                screenshots[i].ReadPixels(new Rect(0, 0, screenshots[i].width, screenshots[i].height), 0, 0);
                screenshots[i].Apply();

                RenderTexture.active = null;

                // One sprite, pivoted at its centre, is shared by the upload and update icon
                // images for the same slot index.
                var sprite = Sprite.Create(screenshots[i],
                    new Rect(0, 0, screenshots[i].width, screenshots[i].height), new Vector2(0.5f, 0.5f));
                iconImages[i].sprite = null;
                iconImages[i].sprite = sprite;
                u_iconImages[i].sprite = null;
                u_iconImages[i].sprite = sprite;

                yield return null;
            }
            else
            {
                screenshots[i] = prefabSprite.texture;
                iconImages[i].sprite = null;
                iconImages[i].sprite = prefabSprite;
                u_iconImages[i].sprite = null;
                u_iconImages[i].sprite = prefabSprite;
            }
        }

        // Destroying the clone's GameObject also removes its camera, and clearing working
        // re-enables closing and tab switching.
        Destroy(camera.gameObject);

        working = false;
        yield return null;
    }

    void Start()
    {
        // Closing is ignored while a capture or workshop call runs.
        closeButton.onClick.AddListener(() =>
        {
            if (!working)
            {
                gameObject.SetActive(false);
            }
        });

        // Only the first panel is visible at start. The end of Start then selects the browse tab
        // and calls UpdatePanels.
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].SetActive(i == 0 ? true : false);
        }

        // A tab change while working leaves the panels unchanged. Otherwise the new tab is shown
        // and the browse list is requeried when tab 1 is selected.
        panelSwitch.onValueChanged += () =>
        {
            if (!working)
            {
                UpdatePanels(true);
            }
        };
        sortButton.onClick.AddListener(() => { sortSwitch.gameObject.SetActive(!sortSwitch.gameObject.activeInHierarchy); });

        // Upload needs a non-empty title and description. The visibility selection index is cast
        // straight to WorkshopVisibility, and the icon is the screenshot slot picked on
        // iconSwitch. Battle mode uploads the editor's battle data under the file name
        // "WorkshopItem.xml". Prefab mode uploads the current prefab data renamed to the title.
        submitButton.onClick.AddListener(async () =>
        {
            if (string.IsNullOrEmpty(titleInputField.text))
            {
                MessageSystem.Instance.ShowMessage("Please enter a title for this item to submit it!", 5f);
                return;
            }

            if (string.IsNullOrEmpty(descriptionInputField.text))
            {
                MessageSystem.Instance.ShowMessage("Please enter a description for this item to submit it!", 5f);
                return;
            }

            working = true;
            SetLoadingPanel(true);

            TWorkshopItemData data = new TWorkshopItemData(titleInputField.text, descriptionInputField.text,
                (TWorkshopItemData.WorkshopVisibility)visibilitySelection.Index, null);
            data.icon = screenshots[iconSwitch.SelectedIndex];

            Steamworks.Ugc.PublishResult publishResult;

            if (!isPrefabEditor)
            {
                publishResult =
                    await workshop.CreateItem(data, CustomBattleEditor.Instance.GetCurrentBattleData("WorkshopItem.xml"));
            }
            else
            {
                CustomPrefabData customPrefabData = CustomBattleEditor.GetCurrentPrefabData();
                customPrefabData.name = data.title;

                publishResult = await prefabWorkshop.CreateItem(data, customPrefabData);
            }


            // The busy state is cleared before the result is checked, so failure and success both
            // re-enable the controls.
            working = false;
            SetLoadingPanel(false);

            if (publishResult.Result != Result.OK)
            {
                ShowMessage("Could not upload item! Failed with error: " + publishResult.Result, true);
                working = false;
                return;
            }

            MessageSystem.Instance.ShowMessage("Uploaded item!", 5f);

            // The form is only cleared when the upload tab is still selected.
            if (panelSwitch.SelectedIndex == 0)
            {
                titleInputField.text = "";
                descriptionInputField.text = "";
            }

            // When Steam reports that the workshop agreement is still needed, the legal panel is
            // shown on top of the success message.
            if (publishResult.NeedsWorkshopAgreement)
            {
                workshopLegalPanel.SetActive(true);
            }


            // Stat failures are caught and logged so they cannot undo the message of an upload
            // that already succeeded. Store is only called when the achievements object reports
            // pending changes.
            try
            {
                SteamAchievements.Instance.AddToStat("PublishedMaps", 1);
                if (SteamAchievements.Instance.UpdateRequired)
                {
                    SteamAchievements.Instance.Store();
                }
            }
            catch
            {
                Debug.Log("Could not steam stat PlayerWorkshopMaps");
            }
        });

        errorButton.onClick.AddListener(() =>
        {
            errorText.text = "";
            errorPanel.SetActive(false);
        });

        // Refresh, page edits, sort changes and filter edits all run a new query, and each first
        // drops queued icon downloads through UpdateBrowseListSynced.
        updateButton.onClick.AddListener(() => { UpdateBrowseListSynced(); });

        pageInputField.InputField.onEndEdit.AddListener((string a) => { UpdateBrowseListSynced(); });

        sortSwitch.onValueChanged += () => { UpdateBrowseListSynced(); };

        filterInputField.onEndEdit.AddListener((string a) => { UpdateBrowseListSynced(); });

        // user type selection is changed
        typeSelection.onValueChanged += () =>
        {
            pageInputField.InputField.text = "1";
            UpdateBrowseListSynced();

            if (typeSelection.Index == 0)
            {
                filterInputField.interactable = true;
                sortSwitch.Interactable = true;
            }
            else
            {
                filterInputField.interactable = false;
                sortSwitch.Interactable = false;
            }
        };

        // Type 0 (all published) and type 2 (subscribed) open the read-only detail view. Type 1
        // (the player's own items) opens the editable update panel.
        listView.onItemSelected += (UI_StackPanel.UI_StackPanelItemData data) =>
        {
            if (typeSelection.Index == 0 || typeSelection.Index == 2) ShowDetailPanel((SteamWorkshopBattleItemData)data);
            else if (typeSelection.Index == 1) ShowUpdatePanel((SteamWorkshopBattleItemData)data);
        };

        // Stopping the install-polling coroutine keeps it from calling ShowDetailPanel and
        // reopening the view after it is closed.
        d_CloseButton.onClick.AddListener(() =>
        {
            if (!working)
            {
                if (sdp_ItemStateCoroutine != null)
                {
                    StopCoroutine(sdp_ItemStateCoroutine);
                }

                detailViewPanel.SetActive(false);
                listView.gameObject.SetActive(true);

                filterButton.gameObject.SetActive(true);
                filterInputField.gameObject.SetActive(true);
                sortPanel.gameObject.SetActive(true);
                filterPanel.gameObject.SetActive(true);
            }
        });

        d_loadButtonText = d_loadButton.GetComponentInFirstChildRow<Text>();
        d_loadButton2Text = d_loadButton2.GetComponentInFirstChildRow<Text>();


        // The update panel's load label switches between "Load", "Loading..." and "Not
        // installed!".
        u_loadButtonText = u_loadButton.GetComponentInFirstChildRow<Text>();

        updatePanel.SetActive(false);
        // Closing the update panel restores the browse controls and the update notification that
        // ShowUpdatePanel hid.
        u_CloseButton.onClick.AddListener(() =>
        {
            if (!working)
            {
                updatePanel.SetActive(false);
                listView.gameObject.SetActive(true);

                filterButton.gameObject.SetActive(true);
                filterInputField.gameObject.SetActive(true);
                updateNotification.SetActive(true);
                sortPanel.gameObject.SetActive(true);
                filterPanel.gameObject.SetActive(true);
            }
        });

        // Both recapture buttons only act in battle mode, so prefab icons are captured once per
        // enable.
        updateIconsButton.onClick.AddListener(() =>
        {
            if (!isPrefabEditor)
            {
                StartCoroutine(CaptureScreenshots());
            }
        });

        u_updateIconsButton.onClick.AddListener(() =>
        {
            if (!isPrefabEditor)
            {
                StartCoroutine(CaptureScreenshots());
            }
        });

        // Returning '\0' from onValidateInput makes the input field drop the typed character, so
        // both title fields accept only characters listed in allowedSteamWorkshopChars.
        u_NameInputField.onValidateInput += (string text, int charIndex, char addedChar) =>
        {
            return Array.IndexOf(UI_FileBrowser.allowedSteamWorkshopChars, addedChar) != -1 ? addedChar : '\0';
        };

        titleInputField.onValidateInput += (string text, int charIndex, char addedChar) =>
        {
            return Array.IndexOf(UI_FileBrowser.allowedSteamWorkshopChars, addedChar) != -1 ? addedChar : '\0';
        };

        // Display WMC data if available
        if (WeeklyMapCompetitionInfoPanel.CurrentCompetition != null)
        {
            // The competition number is only shown when UpdateWMCData reports that the competition
            // is still running.
            if (UpdateWMCData())
            {
                wmcNumberText.text = WeeklyMapCompetitionInfoPanel.CurrentCompetition.number.ToString();
            }
        }

        submitWMCButton.onClick.AddListener(() =>
        {
            submitWMCPanel.SetActive(true);
            gameObject.SetActive(false);
        });


        // Serialization errors come from whichever back end Awake created.
        if (!isPrefabEditor)
        {
            workshop.onSerializeErrorOccured += Workshop_OnSerializeErrorOccured;
        }
        else
        {
            prefabWorkshop.onSerializeErrorOccured += Workshop_OnSerializeErrorOccured;
        }

        // Hiding the filter field clears its text and requeries so the list is no longer filtered.
        // Showing it gives it keyboard focus.
        filterButton.onClick.AddListener(() =>
        {
            filterInputField.gameObject.SetActive(!filterInputField.gameObject.activeInHierarchy);
            if (!filterInputField.gameObject.activeInHierarchy)
            {
                filterInputField.text = "";
                UpdateBrowseListSynced();
            }
            else
            {
                filterInputField.Select();
            }
        });

        filterInputField.gameObject.SetActive(false);


        // Sort index 1 maps to trend ranking over the 7 range in UpdateBrowseList. The sort
        // dropdown starts closed, and UpdatePanels runs here without its refresh flag.
        sortSwitch.SelectedIndex = 1;
        sortSwitch.gameObject.SetActive(false);
        panelSwitch.SelectedIndex = 1;

        UpdatePanels();
    }

    /// <summary>
    /// Shows the message and stack trace in the error panel, then clears working and the loading
    /// state so the UI is usable again. Upload fields are cleared when the upload tab is open.
    /// </summary>
    private void Workshop_OnSerializeErrorOccured(Exception e)
    {
        ShowMessage("An error occured while writing the data! " + e.Message + "\n" + e.StackTrace, true);
        working = false;

        if (panelSwitch.SelectedIndex == 0)
        {
            titleInputField.text = "";
            descriptionInputField.text = "";
        }

        SetLoadingPanel(false);
    }

    /// <summary>
    /// Shows only the selected panel and requeries the browse list when asked and tab 1 is
    /// selected. It always closes the detail view, and shows the filter and sort bars only on the
    /// browse tab.
    /// </summary>
    void UpdatePanels(bool updateBrowseList = false)
    {
        for (var i = 0; i < panels.Length; i++)
        {
            if (panelSwitch.SelectedIndex == i)
            {
                panels[i].SetActive(true);

                if (i == 1)
                {
                    if (updateBrowseList)
                    {
                        UpdateBrowseListSynced();
                    }
                }
            }
            else
            {
                panels[i].SetActive(false);
            }
        }

        // reset these
        detailViewPanel.SetActive(false);

        filterPanel.gameObject.SetActive(panelSwitch.SelectedIndex == 1);
        sortPanel.gameObject.SetActive(panelSwitch.SelectedIndex == 1);

        // A closed sort bar also closes the sort option list that sortButton toggles.
        if (!sortPanel.gameObject.activeInHierarchy)
        {
            sortSwitch.gameObject.SetActive(false);
        }
    }

    /// <returns>If a competition is in progress</returns>
    bool UpdateWMCData()
    {
        bool flag = false;
        if (WeeklyMapCompetitionInfoPanel.CurrentCompetition == null)
        {
            return false;
        }

        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(
            "Weekly Map Competition " + WeeklyMapCompetitionInfoPanel.CurrentCompetition.number +
            " is in progress!");
        stringBuilder.AppendLine("<size=25>Topic: \t</size>" + WeeklyMapCompetitionInfoPanel.CurrentCompetition.topic);
        DateTime now = DateTime.UtcNow;

        if (WeeklyMapCompetitionInfoPanel.CurrentCompetition.endTime > now)
        {
            TimeSpan timeSpan = WeeklyMapCompetitionInfoPanel.CurrentCompetition.endTime - now;

            stringBuilder.AppendLine(string.Concat(new object[]
            {
                "<size=25>Time left: \t</size>",
                timeSpan.Days,
                "d, ",
                timeSpan.Hours,
                "h, ",
                timeSpan.Minutes,
                "m, ",
                timeSpan.Seconds,
                "s"
            }));
            flag = true;
        }

        stringBuilder.AppendLine("<size=25>Reward: \t</size> Choose one equipment/object/item for the next poll");
        this.wmcText.text = stringBuilder.ToString();
        return flag;
    }

    /// <summary>
    /// Queued icon jobs from the previous list are cleared first, because job ids are row indices
    /// and would otherwise be applied to unrelated rows of the new list.
    /// </summary>
    void UpdateBrowseListSynced()
    {
        iconQueue.ClearJobs();
        UpdateBrowseList();
    }

    /// <summary>
    /// Maps sortSwitch to a Steam ranking and a query range: 10000 by default, with 7 or 30 for the
    /// narrower trend and vote variants. It then queries one page for the selected type and builds
    /// list rows. Prefab mode always passes 10000 whatever the sort. It is async void, so callers
    /// do not wait for it, and two overlapping calls each fill the list when they finish.
    /// </summary>
    async void UpdateBrowseList()
    {
        SteamWorkshopOrder order = SteamWorkshopOrder.RankedByTrend;
        int queryRange = 10000;

        switch (sortSwitch.SelectedIndex)
        {
            case 0:
                order = SteamWorkshopOrder.RankedByTrend;
                break;
            case 1:
                order = SteamWorkshopOrder.RankedByTrend;
                queryRange = 7;
                break;
            case 2:
                order = SteamWorkshopOrder.RankedByTrend;
                queryRange = 30;
                break;
            case 3:
                order = SteamWorkshopOrder.RankedByVotesUp;
                break;
            case 4:
                order = SteamWorkshopOrder.RankedByVotesUp;
                queryRange = 7;
                break;
            case 5:
                order = SteamWorkshopOrder.RankedByVotesUp;
                queryRange = 30;
                break;
            case 6:
                order = SteamWorkshopOrder.RankedByPublicationDate;
                break;
            case 7:
                order = SteamWorkshopOrder.RankedByTextSearch;
                break;
            case 8:
                order = SteamWorkshopOrder.CreatedByFriendsRankedByPublicationDate;
                break;
            case 9:
                order = SteamWorkshopOrder.RankedByTotalUniqueSubscriptions;
                break;
            case 10:
                order = SteamWorkshopOrder.CreatedByFollowedUsersRankedByPublicationDate;
                break;
            default:
                Debug.Log("Missing switch label!");
                break;
        }

        SetLoadingPanel(true);

        // An empty, non-numeric or negative page text makes uint.Parse throw, and the page stays
        // 1. A text of "0" parses to 0 and is passed on unchanged.
        uint page = 1;

        try
        {
            page = uint.Parse(pageInputField.InputField.text);
        }
        catch
        {
        }

        // A type index outside 0–2 leaves this null, and the list is not changed.
        ResultPage? resultPage = null;

        if (!isPrefabEditor)
        {
            // Type 0 queries all published items, type 1 published items limited to the player
            // (the true flag), and type 2 the player's subscriptions.
            if (typeSelection.Index == 0)
            {
                resultPage = await workshop.RequestItems(page, order, filterInputField.text,
                    SteamWorkshopUserQueryType.Published, false, queryRange);
            }
            else if (typeSelection.Index == 1)
            {
                resultPage = await workshop.RequestItems(page, order, filterInputField.text,
                    SteamWorkshopUserQueryType.Published, true, queryRange);
            }
            else if (typeSelection.Index == 2)
            {
                resultPage = await workshop.RequestItems(page, order, filterInputField.text,
                    SteamWorkshopUserQueryType.Subscribed, true, queryRange);
            }
        }
        else
        {
            if (typeSelection.Index == 0)
            {
                resultPage = await prefabWorkshop.RequestItems(page, order, filterInputField.text,
                    SteamWorkshopUserQueryType.Published, false, 10000);
            }
            else if (typeSelection.Index == 1)
            {
                resultPage = await prefabWorkshop.RequestItems(page, order, filterInputField.text,
                    SteamWorkshopUserQueryType.Published, true, 10000);
            }
            else if (typeSelection.Index == 2)
            {
                resultPage = await prefabWorkshop.RequestItems(page, order, filterInputField.text,
                    SteamWorkshopUserQueryType.Subscribed, true, 10000);
            }
        }

        SetLoadingPanel(false);

        if (resultPage != null)
        {
            currentTotalItemAmount = resultPage.Value.TotalCount;
            // Integer division by fifty plus one gives the page limit. For example, 120 results
            // give 120 / 50 + 1 = 3, and zero results still give 1.
            pageInputField.max = currentTotalItemAmount / 50 + 1;
            pageLimitText.text = "/ " + pageInputField.max.ToString();

            // Create UI Battle Data
            List<UI_StackPanel.UI_StackPanelItemData> d = new List<UI_StackPanel.UI_StackPanelItemData>();
            var i = 0;

            // The row index i is both the item's position in d and the icon job id, which Update
            // uses to find the row again. Items without an icon URL get missingImageSprite
            // immediately.
            foreach (var ugc in resultPage.Value.Entries)
            {
                d.Add(new SteamWorkshopBattleItemData(ugc, i));

                if (!string.IsNullOrEmpty(((SteamWorkshopBattleItemData)d[i]).iconUrl))
                {
                    iconQueue.AddJob(new SteamImageDownloadQueue.DownloadJob(i, ((SteamWorkshopBattleItemData)d[i]).iconUrl));
                }
                else
                {
                    ((SteamWorkshopBattleItemData)d[i]).icon = missingImageSprite;
                }

                i++;
            }

            listView.SetData(d);

            // The player's own-item list keeps filter and sort locked after loading, because
            // SetLoadingPanel(false) had just enabled them.
            if (typeSelection.Index == 1)
            {
                filterInputField.interactable = false;
                sortSwitch.Interactable = false;
            }
            else
            {
                filterInputField.interactable = true;
                sortSwitch.Interactable = true;
            }
        }
    }

    void Update()
    {
        // Once timeout moves from positive to below zero, the busy state and loading panel are
        // cleared.
        if (timeout > 0)
        {
            timeout -= Time.deltaTime;

            if (timeout < 0)
            {
                working = false;
                SetLoadingPanel(false);
            }
        }

        // The spinner turns at -100 degrees per second around Z, about 1.7 degrees per frame at 60
        // fps. The submit button is disabled every frame while working.
        if (working)
        {
            if (!submitButtonLoading.gameObject.activeInHierarchy)
            {
                submitButtonLoading.gameObject.SetActive(true);
                submitButtonText.gameObject.SetActive(false);
            }

            submitButtonLoading.transform.rotation =
                Quaternion.Euler(submitButtonLoading.transform.rotation.eulerAngles + new Vector3(0, 0,
                    Time.deltaTime * -100));

            submitButton.interactable = false;
        }
        else
        {
            // Submit is only re-enabled on the frame the spinner is hidden, which avoids rewriting
            // the button each frame.
            if (submitButtonLoading.gameObject.activeInHierarchy)
            {
                submitButtonLoading.gameObject.SetActive(false);
                submitButtonText.gameObject.SetActive(true);
                submitButton.interactable = true;
            }
        }

        // Show the update notification while browsing own items
        if (panelSwitch.SelectedIndex == 1 && typeSelection.Index == 1 && !updatePanel.activeInHierarchy)
        {
            if (!updateNotification.activeInHierarchy)
            {
                updateNotification.SetActive(true);
            }
        }
        else if (updateNotification.activeInHierarchy)
        {
            updateNotification.SetActive(false);
        }

        // When the awaited own item is installed and needs no update, ShowUpdatePanel runs again
        // with the stored data. Its checks then fail, so waiting is not restarted. The download
        // panel stays up for the rest of this frame and is hidden on the next.
        if (waitForOwnItemDownload)
        {
            if (currentOwnItem.IsInstalled && !currentOwnItem.NeedsUpdate)
            {
                // the item finished downloading
                waitForOwnItemDownload = false;
                ShowUpdatePanel(sup_Data);
            }

            u_DownloadPanel.SetActive(true);
            if (currentOwnItem.IsDownloadPending)
            {
                u_DownloadText.text = "Item download pending. Please wait...";
            }
            else if (currentOwnItem.IsDownloading)
            {
                u_DownloadText.text = "Downloading item data. Please wait...";
            }
            else
            {
                u_DownloadText.text = "Waiting for downloads to start...";
            }
        }
        else
        {
            u_DownloadPanel.SetActive(false);
        }

        if (WeeklyMapCompetitionInfoPanel.CurrentCompetition != null)
        {
            var b = UpdateWMCData();
            submitWMCButton.gameObject.SetActive(b);
            wmcText.gameObject.SetActive(b);
        }


        // At most one finished download is handled per frame. LoadImage resizes the 2x2 texture to
        // the decoded image. The sprite is only applied while the browse tab is open and the job
        // id still names an existing row.
        if (iconQueue != null)
        {
            var job = iconQueue.Dispatch();

            if (job != null)
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(job.downloadedData);

                var sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));

                if (panelSwitch.SelectedIndex == 1)
                {
                    if (job.id < listView.data.Count)
                    {
                        ((SteamWorkshopBattleItemData)listView.data[job.id]).SetIcon(sprite);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Messages accumulate, separated by newlines, until errorButton clears the text. Errors are
    /// wrapped in a rich-text colour tag first.
    /// </summary>
    void ShowMessage(string text, bool error)
    {
        errorPanel.SetActive(true);

        if (error)
            text = "<color=#f92c2cc8>" + text + "</color>";

        if (errorText.text == "")
        {
            errorText.text = text;
        }
        else
        {
            errorText.text += "\n" + text;
        }
    }

    /// <summary>
    /// Switches browsing, tab, subscribe, update, delete, load and competition controls together.
    /// The filter field is left alone while the event system is in the middle of a selection. Any
    /// exception, for example when there is no current event system, is ignored.
    /// </summary>
    void SetLoadingPanel(bool turnOn)
    {
        loadingPanel.SetActive(turnOn);
        updateButton.interactable = !turnOn;
        sortSwitch.Interactable = !turnOn;

        try
        {
            if (!EventSystem.current.alreadySelecting)
                filterInputField.interactable = !turnOn;
        }
        catch
        {
        }

        typeSelection.Interactable = !turnOn;
        panelSwitch.Interactable = !turnOn;

        d_subscribeButton.interactable = !turnOn;
        u_deleteButton.interactable = !turnOn;
        u_loadButton.interactable = !turnOn;
        u_updateButton.interactable = !turnOn;
        submitWMCButton.interactable = !turnOn;
    }

    /// <summary>
    /// The row index and data of the item in the detail view. sdp_ItemStateCoroutine is the
    /// install-polling coroutine, if any, that must be stopped before the view is rebuilt or
    /// closed.
    /// </summary>
    int sdp_Index;
    SteamWorkshopBattleItemData sdp_Data;
    Coroutine sdp_ItemStateCoroutine;

    /// <summary>
    /// Fills the detail view after awaiting the creator's Steam profile so the name can be shown.
    /// It rebinds the subscribe, vote and load buttons to this item, removing old listeners first
    /// so repeated calls do not stack handlers. It calls itself again after subscription changes
    /// and once a pending download finishes installing, to refresh the state.
    /// </summary>
    public async void ShowDetailPanel(SteamWorkshopBattleItemData data)
    {
        sdp_Index = listView.data.IndexOf(data);

        sdp_Data = data;

        detailViewPanel.SetActive(true);
        listView.gameObject.SetActive(false);

        filterButton.gameObject.SetActive(false);
        filterInputField.gameObject.SetActive(false);
        sortPanel.gameObject.SetActive(false);
        filterPanel.gameObject.SetActive(false);

        Steamworks.Friend creator = new Steamworks.Friend(data.ownerId);
        loadingPanelLarge.SetActive(true);
        await creator.RequestInfoAsync();
        loadingPanelLarge.SetActive(false);

        d_NameText.text = ((!string.IsNullOrEmpty(data.title) ? data.title : "[Missing Name]") + " <size=21>by " + creator.Name + "</size>");

        d_descriptionText.text = data.description.TrimEnd();
        d_IconImage.sprite = null;
        d_IconImage.sprite = data.icon;
        // The scroll content height is set to the text's preferred height, and a normalized
        // position of 1 scrolls back to the top.
        d_DescriptionScrollRect.content.sizeDelta = new Vector2(d_DescriptionScrollRect.content.sizeDelta.x,
            d_descriptionText.preferredHeight);
        d_DescriptionScrollRect.verticalNormalizedPosition = 1;

        // A null icon means the download has not arrived yet, so a loading image stands in.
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

        // The label and colour use the state at open time, while the click handler rereads
        // IsSubscribed so it acts on the current state.
        bool isSubscribed = data.queryItem.IsSubscribed;
        d_subscribeButton.GetComponentInFirstChildRow<Text>().text =
            (isSubscribed ? "Unsubscribe" : "Subscribe") + " (" + data.subscriberCount + ")";
        d_subscribeButton.image.color = isSubscribed ? defaultUIRed : defaultUIBlue;
        d_subscribeButton.onClick.RemoveAllListeners();
        d_subscribeButton.onClick.AddListener(async () =>
        {
            working = true;
            SetLoadingPanel(true);

            if (!isPrefabEditor)
            {
                var b = false;
                if (data.queryItem.IsSubscribed)
                {
                    b = await workshop.UnSubscribeItem(data.queryItem);
                }
                else
                {
                    b = await workshop.SubscribeItem(data.queryItem);
                }

                working = false;
                SetLoadingPanel(false);

                if (!b)
                {
                    ShowMessage("An error occured while changing the item subscription state", true);
                }

                // Battle mode refreshes the view half a second later whether or not the change
                // succeeded. Prefab mode returns on failure without refreshing.
                this.SuperInvoke(() => { ShowDetailPanel(data); }, 0.5f);
                return;
            }
            else
            {
                bool b = false;
                if (data.queryItem.IsSubscribed)
                {
                    b = await prefabWorkshop.UnSubscribeItem(data.queryItem);
                }
                else
                {
                    b = await prefabWorkshop.SubscribeItem(data.queryItem);
                }

                working = false;
                SetLoadingPanel(false);

                if (!b)
                {
                    ShowMessage("An error occured while changing the item subscription state", true);
                    return;
                }
                else
                {
                    // On success in prefab mode, a copy of the icon scaled to 228x128 is cached
                    // under the item id, and the prefab loader is flagged to reload.
                    if (data.icon != null)
                    {
                        var tex = TextureHelper.Clone(data.icon.texture);
                        TextureHelper.FastRescale(tex, 228, 128);
                        prefabIconCache.StoreIcon((ulong)data.queryItem.Id, tex, "");
                    }


                    CustomPrefabWorkshopLoader.requiredPrefabReload = true;
                }

                this.SuperInvoke(() => { ShowDetailPanel(data); }, 0.5f);
            }
        });
        d_voteUpButton.onClick.RemoveAllListeners();
        d_voteUpButton.onClick.AddListener(() =>
        {
            if (!isPrefabEditor)
            {
                workshop.VoteUp(data.queryItem);
            }
            else
            {
                prefabWorkshop.VoteUp(data.queryItem);
            }

            MessageSystem.Instance.ShowMessage(
                "You vote has been submitted. It may take some time until it gets registered.", 5f);
        });
        d_voteDownButton.onClick.RemoveAllListeners();
        d_voteDownButton.onClick.AddListener(() =>
        {
            if (!isPrefabEditor)
            {
                workshop.VoteDown(data.queryItem);
            }
            else
            {
                prefabWorkshop.VoteDown(data.queryItem);
            }

            MessageSystem.Instance.ShowMessage(
                "You vote has been submitted. It may take some time until it gets registered.", 5f);
        });

        if (sdp_ItemStateCoroutine != null)
        {
            StopCoroutine(sdp_ItemStateCoroutine);
            sdp_ItemStateCoroutine = null;
        }

        // The load buttons exist only for subscribed items, and the play button is hidden in
        // prefab mode.
        if (isSubscribed)
        {
            d_loadButton.gameObject.SetActive(!isPrefabEditor);
            d_loadButton.onClick.RemoveAllListeners();
            if (data.queryItem.IsInstalled)
            {
                d_loadButtonText.text = "Play";
                d_loadButtonText.color = new Color(1, 1, 1, 1);
                // Plays the first file in the item folder whose name ends in CustomBattleData.xml
                // or SerializedContent.xml, in GetFiles order. It counts the stat, deserializes
                // the file with progress shown on the button, clears campaign state and loads the
                // runtime scene. In prefab mode a match just returns.
                d_loadButton.onClick.AddListener(async () =>
                {
                    working = true;
                    SetLoadingPanel(true);

                    var folder = new DirectoryInfo(data.queryItem.Directory);
                    if (folder != null && folder.Exists)
                    {
                        var path = folder.FullName;

                        if (!string.IsNullOrEmpty(path))
                        {
                            var files = Directory.GetFiles(path);

                            for (var i = 0; i < files.Length; i++)
                            {
                                if (files[i].EndsWith("CustomBattleData.xml") ||
                                    files[i].EndsWith("SerializedContent.xml"))
                                {
                                    if (!isPrefabEditor)
                                    {
                                        SteamAchievements.Instance.AddToStat("PlayedWorkshopMaps", 1);
                                        if (SteamAchievements.Instance.UpdateRequired)
                                        {
                                            SteamAchievements.Instance.Store();
                                        }

                                        var loader = AsyncFileLoader<CustomBattleData>.GetLoader<CustomBattleData>();

                                        // Progress values go through MTDispatcher.Dispatch before
                                        // the fill image is changed.
                                        var p = new ProgressReportAction(progress => MTDispatcher.Dispatch(() =>
                                        {
                                            d_loadButtonProgress.fillAmount = progress;
                                        }));

                                        cg.interactable = false;
                                        cg.alpha = 0.5f;
                                        d_loadButtonText.text = "Loading...";

                                        // A failed deserialize restores the panel, reports the
                                        // error and stops, so no scene is loaded.
                                        try
                                        {
                                            CurrentCustomBattleData.data =
                                                await loader.DeserializeFromFile(files[i], p);
                                        }
                                        catch
                                        {
                                            cg.interactable = true;
                                            cg.alpha = 1f;
                                            d_loadButtonText.text = "Play";
                                            working = false;
                                            SetLoadingPanel(false);
                                            ShowMessage("Couldn't load the selected workshop battle!", true);
                                            return;
                                        }

                                        CurrentCustomBattleData.data.name = data.queryItem.Title;

                                        CurrentCustomBattleData.currentCampaign = null;
                                        CurrentCustomBattleData.currentCampaignSave = null;
                                        SceneManager.LoadScene("CustomBattleRuntime");
                                    }

                                    return;
                                }
                            }

                            // Reached when the folder holds no file with either name.
                            ShowMessage("Couldn't load the selected workshop battle!", true);
                        }
                        else
                        {
                            ShowMessage("Couldn't load the selected workshop battle!", true);
                        }
                    }
                    else
                    {
                        ShowMessage(
                            "Couldn't load the selected workshop item! The selected item has no content or is not installed!",
                            true);
                    }

                    working = false;
                    SetLoadingPanel(false);
                });
                d_loadButton.interactable = true;
            }
            else
            {
                d_loadButtonText.text = "Item is not installed yet";
                d_loadButtonText.color = new Color(1, 1, 1, 200f / 255f);

                d_loadButton.interactable = false;

                // The download is requested with high priority, and the coroutine polls until the
                // item is installed and then rebuilds this view.
                data.queryItem.Download(true);

                sdp_ItemStateCoroutine = StartCoroutine(UpdateSelectedItemState(data));
            }

            d_loadButton2.gameObject.SetActive(true);
            d_loadButton2.onClick.RemoveAllListeners();

            if (data.queryItem.IsInstalled)
            {
                d_loadButton2Text.text = "Load in editor";
                d_loadButton2Text.color = new Color(1, 1, 1, 1);
                // Same file search as the play button. Battle mode deserializes into the battle
                // editor and closes this panel. Prefab mode hands the file path to the prefab
                // editor. A failed deserialize leaves battleData null, so nothing is loaded and
                // the panel stays open with its error shown.
                d_loadButton2.onClick.AddListener(async () =>
                {
                    working = true;
                    SetLoadingPanel(true);

                    var folder = new DirectoryInfo(data.queryItem.Directory);
                    if (folder != null && folder.Exists)
                    {
                        var path = folder.FullName;

                        if (!string.IsNullOrEmpty(path))
                        {
                            var files = Directory.GetFiles(path);

                            for (var i = 0; i < files.Length; i++)
                            {
                                if (files[i].EndsWith("CustomBattleData.xml") ||
                                    files[i].EndsWith("SerializedContent.xml"))
                                {
                                    if (!isPrefabEditor)
                                    {
                                        var loader = AsyncFileLoader<CustomBattleData>.GetLoader<CustomBattleData>();

                                        var p = new ProgressReportAction(progress => MTDispatcher.Dispatch(() =>
                                        {
                                            d_loadButton2Progress.fillAmount = progress;
                                        }));

                                        cg.interactable = false;
                                        cg.alpha = 0.5f;
                                        d_loadButton2Text.text = "Loading...";

                                        CustomBattleData battleData = null;
                                        try
                                        {
                                            battleData = await loader.DeserializeFromFile(files[i], p);
                                        }
                                        catch
                                        {
                                            cg.interactable = true;
                                            cg.alpha = 1f;
                                            d_loadButton2Text.text = "Load";
                                            working = false;
                                            SetLoadingPanel(false);
                                            ShowMessage("Couldn't load the selected workshop item!", true);
                                        }

                                        cg.interactable = true;
                                        cg.alpha = 1f;
                                        d_loadButton2Text.text = "Load";

                                        if (battleData != null)
                                        {
                                            gameObject.SetActive(false);
                                            CustomBattleEditor.Instance.LoadBattle(battleData);
                                        }

                                        battleData = null;
                                    }
                                    else
                                    {
                                        CustomPrefabEditor.Instance.LoadFromFile(files[i]);
                                        gameObject.SetActive(false);
                                    }

                                    return;
                                }
                            }

                            ShowMessage("Couldn't load the selected workshop item!", true);
                        }
                        else
                        {
                            ShowMessage("Couldn't load the selected workshop item!", true);
                        }
                    }
                    else
                    {
                        ShowMessage(
                            "Couldn't load the selected workshop item! The selected item has no content or is not installed!",
                            true);
                    }

                    working = false;
                    SetLoadingPanel(false);
                });
                d_loadButton2.interactable = true;
            }
            else
            {
                d_loadButton2Text.text = "Item is not installed yet";
                d_loadButton2Text.color = new Color(1, 1, 1, 200f / 255f);

                // Without an install the second button is disabled, and UpdateSelectedItemState
                // writes download progress into its label.
                d_loadButton2.interactable = false;
            }
        }
        else
        {
            d_loadButton.gameObject.SetActive(false);
            d_loadButton2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Polls every frame while the item is not installed, showing the pending or downloading state
    /// on the second load button. When installation completes it rebuilds the detail view, which
    /// now finds the item installed and binds the load actions.
    /// </summary>
    IEnumerator UpdateSelectedItemState(SteamWorkshopBattleItemData data)
    {
        while (!data.queryItem.IsInstalled)
        {
            if (data.queryItem.IsDownloadPending)
                d_loadButton2Text.text = "Download pending...";

            if (data.queryItem.IsDownloading)
                d_loadButton2Text.text = "Downloading...";

            yield return null;
        }

        ShowDetailPanel(data);
        yield return null;
    }

    /// <summary>
    /// Opens the editor for one of the player's own items and fills the fields from the item. It
    /// starts a high-priority download when the local copy is missing or outdated; Update then
    /// reopens this panel once it is ready. It rebinds update, delete and load, all behind
    /// WarningPanel confirmations.
    /// </summary>
    public void ShowUpdatePanel(SteamWorkshopBattleItemData data)
    {
        sup_Data = data;

        updatePanel.SetActive(true);
        listView.gameObject.SetActive(false);

        filterButton.gameObject.SetActive(false);
        filterInputField.gameObject.SetActive(false);
        updateNotification.SetActive(false);
        sortPanel.gameObject.SetActive(false);
        filterPanel.gameObject.SetActive(false);

        u_NameInputField.text = data.title;
        u_DescriptionInputField.text = data.description;
        u_submitButtonLoading.SetActive(false);

        u_updateIconToggle.IsOn = true;
        // Private maps to selection 2, friends-only to 1 and anything else to 0. For example, a
        // private item opens with index 2.
        u_visibleSelection.Index = data.queryItem.IsPrivate ? 2 : data.queryItem.IsFriendsOnly ? 1 : 0;

        u_updateButton.onClick.RemoveAllListeners();

        if (!data.queryItem.IsInstalled || data.queryItem.NeedsUpdate)
        {
            currentOwnItem = data.queryItem;
            waitForOwnItemDownload = true;

            data.queryItem.Download(true);
        }

        u_updateButton.onClick.AddListener(() =>
        {
            WarningPanel.Instance.Show(
                "Updating the item will overwrite the item with the currently loaded editor data!",
                "Upload",
                "Cancel",
                async () =>
                {
                    // Index 0, 1 and 2 map to Public, Friends and Private. Any other index stays
                    // Public.
                    TWorkshopItemData.WorkshopVisibility vis = TWorkshopItemData.WorkshopVisibility.Public;

                    if (u_visibleSelection.Index == 0)
                    {
                        vis = TWorkshopItemData.WorkshopVisibility.Public;
                    }
                    else if (u_visibleSelection.Index == 1)
                    {
                        vis = TWorkshopItemData.WorkshopVisibility.Friends;
                    }
                    else if (u_visibleSelection.Index == 2)
                    {
                        vis = TWorkshopItemData.WorkshopVisibility.Private;
                    }

                    TWorkshopItemData d = new TWorkshopItemData(u_NameInputField.text, u_DescriptionInputField.text,
                        vis, null);
                    // The existing item id makes this an update of that item rather than a new
                    // upload. The icon is only replaced when the toggle is on, using the slot
                    // picked on u_iconSwitch.
                    d.id = data.itemId;

                    if (u_updateIconToggle.IsOn)
                    {
                        d.icon = screenshots[u_iconSwitch.SelectedIndex];
                    }

                    working = true;
                    SetLoadingPanel(true);

                    // Update the battle/content
                    if (!isPrefabEditor)
                    {
                        // Battle mode uploads the editor's current battle data, so the item's
                        // content is replaced by whatever is loaded in the editor.
                        await workshop.UpdateItem(d, CustomBattleEditor.Instance.GetCurrentBattleData(""), true);
                    }
                    else
                    {
                        CustomPrefabData customPrefabData = CustomBattleEditor.GetCurrentPrefabData();
                        customPrefabData.name = d.title;
                        await prefabWorkshop.UpdateItem(d, customPrefabData, true);
                    }

                    working = false;
                    SetLoadingPanel(false);

                    MessageSystem.Instance.ShowMessage("Updated item!", 5f);
                },
                () => { WarningPanel.Instance.Hide(); });
        });
        u_deleteButton.onClick.RemoveAllListeners();
        u_deleteButton.onClick.AddListener(() =>
        {
            WarningPanel.Instance.Show(
                "Do you really want to delete this item?",
                "Yes",
                "No",
                () =>
                {
                    if (!isPrefabEditor)
                    {
                        // The delete call is not awaited. The message, closing the panel and the
                        // list refresh follow straight away.
                        workshop.DeleteItem((ulong)data.queryItem.Id);
                    }
                    else
                    {
                        prefabWorkshop.DeleteItem((ulong)data.queryItem.Id);
                    }

                    MessageSystem.Instance.ShowMessage(
                        "Deleted your item! It may take a moment to disappear from the search results.", 5f);

                    updatePanel.SetActive(false);
                    UpdateBrowseListSynced();
                },
                () => { WarningPanel.Instance.Hide(); });
        });


        // The first file whose name ends in CustomBattleData.xml or SerializedContent.xml is
        // loaded into the battle editor or the prefab editor by mode, and then this panel closes.
        // Without an install the button is disabled and labelled accordingly.
        if (data.queryItem.IsInstalled)
        {
            u_loadButton.interactable = true;
            u_loadButtonText.text = "Load";
            u_loadButton.onClick.RemoveAllListeners();
            u_loadButton.onClick.AddListener(() =>
            {
                WarningPanel.Instance.Show(
                    "This will override all unsaved progress in the editor. Do you really want to load this item?",
                    "Yes",
                    "No",
                    async () =>
                    {
                        WarningPanel.Instance.Hide();

                        var folder = new DirectoryInfo(data.queryItem.Directory);
                        if (folder != null && folder.Exists)
                        {
                            var path = folder.FullName;

                            if (!string.IsNullOrEmpty(path))
                            {
                                var files = Directory.GetFiles(path);

                                for (var i = 0; i < files.Length; i++)
                                {
                                    if (files[i].EndsWith("CustomBattleData.xml") ||
                                        files[i].EndsWith("SerializedContent.xml"))
                                    {
                                        if (!isPrefabEditor)
                                        {
                                            var loader = AsyncFileLoader<CustomBattleData>.GetLoader<CustomBattleData>();

                                            var p = new ProgressReportAction(progress => MTDispatcher.Dispatch(() =>
                                            {
                                                u_loadButtonProgress.fillAmount = progress;
                                            }));

                                            cg.interactable = false;
                                            cg.alpha = 0.5f;
                                            u_loadButtonText.text = "Loading...";

                                            CustomBattleData battleData = null;
                                            try
                                            {
                                                battleData = await loader.DeserializeFromFile(files[i], p);
                                            }
                                            catch
                                            {
                                                cg.interactable = true;
                                                cg.alpha = 1f;
                                                u_loadButtonText.text = "Load";
                                            }

                                            cg.interactable = true;
                                            cg.alpha = 1f;
                                            u_loadButtonText.text = "Load";

                                            if (battleData != null)
                                            {
                                                gameObject.SetActive(false);
                                                CustomBattleEditor.Instance.LoadBattle(battleData);
                                            }

                                            battleData = null;
                                        }
                                        else
                                        {
                                            CustomPrefabEditor.Instance.LoadFromFile(files[i]);
                                        }

                                        gameObject.SetActive(false);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                ShowMessage("Couldn't load the selected workshop item!", true);
                            }
                        }
                        else
                        {
                            ShowMessage(
                                "Couldn't load the selected workshop item! The selected item has no content or is not installed!",
                                true);
                        }
                    },
                    () => { WarningPanel.Instance.Hide(); });
            });
        }
        else
        {
            u_loadButton.interactable = false;
            u_loadButtonText.text = "Not installed!";
        }
    }


    /// <summary>
    /// Remembers whether icon downloads were still queued so OnEnable can requeue them, then drops
    /// the queued jobs.
    /// </summary>
    void OnDisable()
    {
        restartIconDownload = false;

        if (iconQueue != null)
        {
            if (iconQueue.JobCount > 0)
            {
                restartIconDownload = true;
            }

            iconQueue.ClearJobs();
        }
    }

    /// <summary>
    /// Set in OnDisable and read in OnEnable. It is only true when jobs were pending at disable
    /// time.
    /// </summary>
    bool restartIconDownload;

    /// <summary>
    /// Releases both workshop back ends that were created and stops the icon queue's background
    /// work started in Awake.
    /// </summary>
    void OnDestroy()
    {
        instance = null;

        if (workshop != null)
        {
            workshop.Dispose();
        }

        if (prefabWorkshop != null)
        {
            prefabWorkshop.Dispose();
        }

        if (iconQueue != null)
        {
            iconQueue.Stop();
        }
    }

    /// <summary>
    /// The item shown in the update panel. Update passes it back to ShowUpdatePanel once the
    /// awaited download completes.
    /// </summary>
    SteamWorkshopBattleItemData sup_Data;
}
