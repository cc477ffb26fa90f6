/*
 * Shows the current level of a campaign before play and starts it. Init limits the save's level
 * index, fills in the texts and the health display, and rebinds the reset, equipment and play
 * buttons on every call. Equipment is chosen either through the arsenal inventory panel or through
 * the equipment panel. While either of those is open this panel is hidden by setting its alpha to
 * 0, and the alpha returns to 1 when that panel deactivates. Play stores the campaign, save and
 * level data in CurrentCustomBattleData and loads the battle scene. EndCampaign turns the same
 * panel into a closing screen.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CampaignPreparePanel : MonoBehaviour
{
    #region UI

    public Button closeButton;
    public Text campaignNameText;
    public Text levelNameText;
    public Text levelIndexText;
    public ScrollRect descriptionScrollRect;
    public Text descriptionText;

    public Button equipmentButton;
    public Text equipmentButtonText;

    public Text healthText;
    public Text healthAmountText;
    public Image healthBackground;

    public Button playButton;

    public Button resetCampaignButton;

    #endregion

    [Header("Panels")]
    public ArsenalInventoryPanel aip;
    public EquipmentPanel ep;

    /// <summary>
    /// Seconds left in which a second press of the reset button confirms the reset; Update counts
    /// it down.
    /// </summary>
    float resetTimer = 0;

    #region Events

    public delegate void Deactive();
    public event Deactive onDeactivate;

    #endregion

    CanvasGroup cg;

    /// <summary>
    /// Set in Awake, so Instance stays null until an instance has woken up, and then it refers to
    /// the last one that did.
    /// </summary>
    static CampaignPreparePanel instance;
    public static CampaignPreparePanel Instance { get { return instance; } }

    /// <summary>
    /// Set by Init; while it is false the close button does nothing.
    /// </summary>
    bool allowQuit;

    void Awake()
    {
        instance = this;

        cg = gameObject.GetComponent<CanvasGroup>();

        closeButton.onClick.AddListener(() =>
        {
            if (allowQuit == false)
                return;

            gameObject.SetActive(false);
        });

        #region Check panels

        // Each panel is looked up in order: the inspector reference, then any instance already in
        // the scene, then a prefab loaded from Resources. A prefab copy is created under the same
        // parent and starts hidden.
        if (aip == null)
        {
            aip = FindObjectOfType<ArsenalInventoryPanel>();
            if (aip == null)
            {
                aip = Instantiate(Resources.Load<GameObject>("Prefabs/ArsenalInventoryPanel"), transform.parent).GetComponent<ArsenalInventoryPanel>();
                aip.gameObject.SetActive(false);
            }
        }

        if (ep == null)
        {
            ep = FindObjectOfType<EquipmentPanel>();
            if (ep == null)
            {
                ep = Instantiate(Resources.Load<GameObject>("Prefabs/EquipmentPanel"), transform.parent).GetComponent<EquipmentPanel>();
                ep.gameObject.SetActive(false);
            }
        }

        aip.onDeactivate += () =>
        {
            cg.alpha = 1;
        };

        ep.onDeactivate += () =>
        {
            cg.alpha = 1;
        };

        #endregion
    }

    /// <summary>
    /// If the campaign, the save or the level array is null, it shows an error, raises onDeactivate
    /// and hides the panel without binding anything.
    /// </summary>
    public void Init(Campaign c, CampaignSave cs, bool allowQuit = true)
    {
        this.allowQuit = allowQuit;

        if(c == null || cs == null || c.levels == null)
        {
            MessageSystem.Instance.ShowMessage("An error occured", 3);
            if (onDeactivate != null)
                onDeactivate();

            gameObject.SetActive(false);
            return;
        }

        // The index is limited in three steps: not past the unlocked level, then not past the last
        // level, then not below zero. Example: levelIndex 5 with unlockedIndex 3 and 2 levels
        // becomes 3, then 1.
        if (cs.levelIndex > cs.unlockedIndex)
        {
            cs.levelIndex = cs.unlockedIndex;
        }

        if (cs.levelIndex >= c.levels.Length)
            cs.levelIndex = c.levels.Length - 1;

        if (cs.levelIndex < 0)
            cs.levelIndex = 0;

        campaignNameText.text = c.name;
        // Shown counting from one, e.g. index 0 of 4 levels reads "(1 / 4)".
        levelIndexText.text = "(" + (cs.levelIndex + 1) + " / " + c.levels.Length + ")";
        levelNameText.text = c.levels[cs.levelIndex].name;
        descriptionText.text = c.levels[cs.levelIndex].description;
        // Sets the scroll content's height to the text's preferred height so the whole description
        // can be scrolled.
        descriptionScrollRect.content.sizeDelta = new Vector2(descriptionScrollRect.content.sizeDelta.x, descriptionText.preferredHeight);

        healthText.enabled = c.keepHealthFromPreviousLevel;
        healthAmountText.enabled = c.keepHealthFromPreviousLevel;
        // hp is rounded to the nearest whole number, and the text is set even when it is hidden.
        healthAmountText.text = Mathf.RoundToInt(cs.hp).ToString();
        healthBackground.enabled = c.keepHealthFromPreviousLevel;

        // Listeners are cleared first because Init runs more than once, including from inside the
        // reset handler, and the handlers would otherwise pile up.
        resetCampaignButton.onClick.RemoveAllListeners();
        resetCampaignButton.onClick.AddListener(() =>
        {
            // Confirmation takes two presses. The first press shows a warning and opens a 3 second
            // window. A press inside that window resets the save to level 0 with 300 hp and the
            // campaign's starting inventory, writes it to disk, and runs Init again with allowQuit
            // back at true.
            if (resetTimer > 0)
            {
                cs.levelIndex = 0;
                cs.unlockedIndex = 0;
                cs.hp = 300;
                cs.inventoryData = c.unlockedInventoryData;
                cs.Save();
                Init(c, cs);

                MessageSystem.Instance.ShowMessage("Restarted the campaign!", 3);
            }
            else
            {
                MessageSystem.Instance.ShowMessage("This will delete all progress for this campaign! Press the reset button again to confirm.", 3);
                resetTimer = 3;
            }
        });

        // Equipment can be chosen unless the campaign has no arsenal and the current level forces
        // equipment. A level that forces equipment gets its forcedEquipment when play is pressed.
        equipmentButton.interactable = true;
        if (c.playerHasArsenal)
            equipmentButtonText.text = "Choose equipment";
        else
        {
            if (c.levels[cs.levelIndex].forcePlayerEquipment)
            {
                equipmentButton.interactable = false;
                equipmentButtonText.text = "Can't choose equipment";
            }
            else
                equipmentButtonText.text = "Choose equipment";
        }
        equipmentButton.onClick.RemoveAllListeners();
        equipmentButton.onClick.AddListener(() =>
        {
            if (c.playerHasArsenal)
            {
                cg.alpha = 0;
                aip.gameObject.SetActive(true);
                aip.SetInventoryData(cs.inventoryData, false);
            }
            else
            {
                if (c.levels[cs.levelIndex].forcePlayerEquipment == false)
                {
                    cg.alpha = 0;
                    ep.gameObject.SetActive(true);
                    // The equipment panel starts from empty data, limited by the current level's
                    // restrictions.
                    ep.InitForCampaign(new EquipmentPanel.EquipmentPanelData(), c.levels[cs.levelIndex].playerEquipmentRestrictions);
                }
            }
        });

        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() =>
        {
            // These are static fields, so the values outlive the scene load at the end of this
            // handler.
            CurrentCustomBattleData.currentCampaign = c;
            CurrentCustomBattleData.currentCampaignSave = cs;
            CurrentCustomBattleData.data = c.levels[cs.levelIndex].levelData;
            if (c.playerHasArsenal)
            {
                CurrentCustomBattleData.data.equipmentData = aip.SelectedEquipmentData;
                // For each inventory entry whose a matches one of the seven selected equipment ids
                // and whose b is above zero, b is lowered by one. Because the else-if chain stops
                // at the first match, an entry matching two slots still loses only one. Example:
                // an entry with b 2 that matches the primary weapon ends with b 1.
                for (int i = 0; i < CurrentCustomBattleData.currentCampaignSave.inventoryData.items.Length; i++)
                {
                    // remove selected items from count
                    if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.primaryWeaponId && CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b > 0)
                    {
                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b -= 1;
                    }
                    else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.secondaryWeaponId && CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b > 0)
                    {
                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b -= 1;
                    }
                    else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.shieldId && CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b > 0)
                    {
                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b -= 1;
                    }
                    else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.supportId && CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b > 0)
                    {
                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b -= 1;
                    }
                    else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.helmetId && CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b > 0)
                    {
                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b -= 1;
                    }
                    else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.chestPlateId && CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b > 0)
                    {
                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b -= 1;
                    }
                    else if (CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].a == CurrentCustomBattleData.data.equipmentData.armPlateId && CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b > 0)
                    {
                        CurrentCustomBattleData.currentCampaignSave.inventoryData.items[i].b -= 1;
                    }
                }
                
            }
            else
            {
                // Without an arsenal, the equipment comes from the equipment panel unless the
                // level forces its own.
                if (c.levels[cs.levelIndex].forcePlayerEquipment == false)
                    CurrentCustomBattleData.data.equipmentData = ep.CurrentData;
                else
                    CurrentCustomBattleData.data.equipmentData = c.levels[cs.levelIndex].forcedEquipment;
            }
            // The scene is loaded by name, so it must be listed in the build settings.
            SceneManager.LoadScene("CustomBattleRuntime");
        });
    }

    /// <summary>
    /// Clears the level texts, hides the health display and the equipment button, and rebinds play
    /// to load the main menu. The reset and close buttons keep whatever Init bound to them.
    /// </summary>
    public void EndCampaign(Campaign c)
    {
        campaignNameText.text = c.name;
        levelNameText.text = "Thanks for playing!";
        levelIndexText.text = "";
        descriptionText.text = "";
        healthBackground.enabled = false;
        healthText.enabled = false;
        healthAmountText.enabled = false;
        equipmentButton.gameObject.SetActive(false);
        playButton.GetComponentInFirstChildRow<Text>().text = "Main Menu";
        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() =>
        {
            SceneManager.LoadScene("MainMenu");
        });
    }

    /// <summary>
    /// Only counts down the window for confirming a reset; the value can end a little below zero.
    /// </summary>
    private void Update()
    {
        if (resetTimer > 0)
            resetTimer -= Time.deltaTime;
    }

    /// <summary>
    /// Raised on every disable, whether from the close button or from Init's error path, so the
    /// listening panels restore their alpha.
    /// </summary>
    private void OnDisable()
    {
        if (onDeactivate != null)
            onDeactivate();
    }
}
