/*
 * Lets the player choose how many of each unit type fight for the red and blue sides, within a
 * per-side limit read from playerAmountSelection. Start builds allData once from the unit database
 * and custom units, and the public getters and Load call it first, so the list exists whatever
 * order Unity and callers use. Row plus and minus buttons, the clear and random buttons and Load
 * all edit the red and blue counts in allData, then DrawProgress refreshes bars and warnings.
 * SelectedUnits and SelectedCustomUnits read the counts back, split by whether the id is below
 * 10000.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitSettingsPanel : MonoBehaviour
{
    [Header("Scene Objects")]
    public Button deleteButton;
    public Button randomEqualButton;
    public Button randomButton;
    public Image redProgressbar;
    public Image blueProgressbar;
    public Text redAmountText;
    public Text blueAmountText;
    public GameObject tooManyUnitsRed;
    public GameObject tooManyUnitsBlue;
    public Toggle controlPlayerToggle;
    public InputField searchInputField;

    [Header("Prefabs")]
    public GameObject itemPrefab;

    [Header("Other Scene Objects")]
    public UI_RangedIntSelection playerAmountSelection;
    public UI_RangedIntSelection ticketSelection;
    public Text ticketSliderText;
    public Button equipmentButton;

    /// <summary>
    /// Found among the children in Start, so it stays null until Start has run.
    /// </summary>
    private UI_ListView listView;

    /// <summary>
    /// Number of entries Start put into allData; Load removes every entry past this index, so
    /// custom rows added by an earlier Load are dropped before the next one is applied.
    /// </summary>
    private int originalDataCount;

    /// <summary>
    /// Recomputed on each read by summing redAmount over all rows, including rows hidden by the
    /// search filter.
    /// </summary>
    public int RedUnitsAmount 
    { 
        get
        {
            int amount = 0;

            allData.ForEach((UnitSettingsItemData n) => { amount += n.redAmount; });

            return amount;
        } 
    }

    /// <summary>
    /// Same as RedUnitsAmount but sums blueAmount.
    /// </summary>
    public int BlueUnitsAmount 
    {
        get
        {
            int amount = 0;

            allData.ForEach((UnitSettingsItemData n) => { amount += n.blueAmount; });

            return amount;
        }
    }

    /// <summary>
    /// Set at the top of Start so that later calls to Start return at once and allData is not
    /// filled twice.
    /// </summary>
    private bool init = false;

    /// <summary>
    /// Entries are (unit id, side, count), blue before red for each row; when player control is on,
    /// one extra entry with id -1 and count 1 is added for the player's side.
    /// </summary>
    public List<Tuple<int, Unit.UnitType, int>> SelectedUnits
    {
        get
        {
            // Start is private and guarded, so calling it here makes the getter work even before
            // Unity has run Start.
            if(init == false)
            {
                Start();
            }

            List<Tuple<int, Unit.UnitType, int>> items = new List<Tuple<int, Unit.UnitType, int>>();

            for(int i = 0; i < allData.Count; i++)
            {
                // Ids of 10000 and above are custom units, which SelectedCustomUnits returns
                // instead.
                if(allData[i].unitId < 10000)
                {
                    if(allData[i].blueAmount > 0)
                    {
                        items.Add(new Tuple<int, Unit.UnitType, int>(allData[i].unitId, Unit.UnitType.Blue, allData[i].blueAmount));
                    }
                    if (allData[i].redAmount > 0)
                    {
                        items.Add(new Tuple<int, Unit.UnitType, int>(allData[i].unitId, Unit.UnitType.Red, allData[i].redAmount));
                    }
                }
            }

            if(controlPlayerToggle.isOn == true)
            {
                // The side comes from the editor's selection index when a CustomBattleEditor
                // instance exists, otherwise from Settings.playerType.
                items.Add(new Tuple<int, Unit.UnitType, int>(-1, CustomBattleEditor.Instance != null ? (Unit.UnitType)CustomBattleEditor.Instance.playerTypeSelection.Index : Settings.playerType, 1));
            }

            return items;
        }
    }

    /// <summary>
    /// Returns custom-unit rows with a nonzero count; these all carry id 12000, so each entry keeps
    /// its customUnitData to tell them apart.
    /// </summary>
    public List<CustomUnitSpawnEntry> SelectedCustomUnits
    {
        get
        {
            if (init == false)
            {
                Start();
            }

            List<CustomUnitSpawnEntry> items = new List<CustomUnitSpawnEntry>();

            for (int i = 0; i < allData.Count; i++)
            {
                if (allData[i].unitId >= 10000)
                {
                    if (allData[i].blueAmount > 0)
                    {
                        items.Add(new CustomUnitSpawnEntry(allData[i].unitId, Unit.UnitType.Blue, allData[i].blueAmount, allData[i].customUnitData));
                    }
                    if (allData[i].redAmount > 0)
                    {
                        items.Add(new CustomUnitSpawnEntry(allData[i].unitId, Unit.UnitType.Red, allData[i].redAmount, allData[i].customUnitData));
                    }
                }
            }

            return items;
        }
    }

    /// <summary>
    /// Replaces the current selection with data, whose tuples are (unit id, side, count, custom
    /// unit data); id -1 stands for the player and only turns on the control toggle.
    /// </summary>
    public void Load(List<Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>> data)
    {
        if (init == false)
        {
            Start();
        }

        // Clear all the non predefined units
        if (allData.Count > originalDataCount)
        {
            // Walks backwards from the end so RemoveAt does not shift entries that still have to
            // be checked; stops at originalDataCount to keep the database rows.
            for (int i = allData.Count - 1; i >= 0; i--)
            {
                if (i < originalDataCount)
                    break;
                allData.RemoveAt(i);
            }
        }

        // Clear amounts
        deleteButton.onClick.Invoke();

        // Get player units count
        int red = 0;
        int blue = 0;
        // Sums the counts per side, skipping the player entry; the larger total becomes the new
        // limit, for example red 30 and blue 45 set the limit to 45, so neither side starts over
        // the cap.
        for(int i = 0; i < data.Count; i++)
        {
            if(data[i].item1 != -1)
            {
                if(data[i].item2 == Unit.UnitType.Blue)
                {
                    blue += data[i].item3;
                }
                if(data[i].item2 == Unit.UnitType.Red)
                {
                    red += data[i].item3;
                }
            }
        }
        playerAmountSelection.SetIndexFromInt(Mathf.Max(red, blue));

        // Clear player control
        controlPlayerToggle.isOn = false;

        // Each tuple first looks for an existing row: built-in ids match by unitId, custom ids
        // match by reference to the same customUnitData object; a match overwrites that side's
        // count.
        for(int i = 0; i < data.Count; i++)
        {
            bool exist = false;
            for(int j = 0; j < allData.Count; j++)
            {
                if(data[i].item1 < 10000)
                {
                    if (allData[j].unitId == data[i].item1)
                    {
                        if (data[i].item2 == Unit.UnitType.Blue)
                        {
                            allData[j].blueAmount = data[i].item3;
                        }
                        else if (data[i].item2 == Unit.UnitType.Red)
                        {
                            allData[j].redAmount = data[i].item3;
                        }

                        exist = true;
                        break;
                    }
                }
                else
                {
                    if(allData[j].customUnitData == data[i].item4)
                    {
                        if (data[i].item2 == Unit.UnitType.Blue)
                        {
                            allData[j].blueAmount = data[i].item3;
                        }
                        else if (data[i].item2 == Unit.UnitType.Red)
                        {
                            allData[j].redAmount = data[i].item3;
                        }

                        exist = true;
                        break;
                    }
                }
            }

            if(data[i].item1 == -1)
            {
                exist = true;
                controlPlayerToggle.isOn = true;
            }

            // A custom unit with no matching row gets a new row; its icon is rendered from the
            // custom data's equipment, and it takes id 12000 like every other custom unit.
            if (exist == false && data[i].item4 != null)
            {
                UnitEquipment.UnitEquipmentData equipment = new UnitEquipment.UnitEquipmentData(data[i].item4.data.weaponId, data[i].item4.data.shieldId, data[i].item4.data.helmetId, data[i].item4.data.chestPlateId, data[i].item4.data.armPlateId, data[i].item4.data.lowerArmPlateId, data[i].item4.data.legPlateId, data[i].item4.data.lowerLegPlateId, data[i].item4.data.bodyClothingId, data[i].item4.data.legClothingId, data[i].item4.data.feetClothingId, data[i].item4.data.faceEquipments, data[i].item4.data.gloveClothingId, data[i].item4.data.backpackClothingId);
                // Each clothing slot counts as custom-coloured only when its colour array is
                // non-null and non-empty; otherwise the colours are stored as null.
                equipment.customBodyClothingColor = (data[i].item4.bcColors != null && data[i].item4.bcColors.Length > 0);
                equipment.bcColors = equipment.customBodyClothingColor ? data[i].item4.bcColors : null;
                equipment.customLegClothingColor = (data[i].item4.lcColors != null && data[i].item4.lcColors.Length > 0);
                equipment.lcColors = equipment.customLegClothingColor ? data[i].item4.lcColors : null;
                equipment.customFeetClothingColor = (data[i].item4.fcColors != null && data[i].item4.fcColors.Length > 0);
                equipment.fcColors = equipment.customFeetClothingColor ? data[i].item4.fcColors : null;
                equipment.customGloveClothingColor = (data[i].item4.gcColors != null && data[i].item4.gcColors.Length > 0);
                equipment.gcColors = equipment.customGloveClothingColor ? data[i].item4.gcColors : null;
                equipment.customBackpackClothingColor = (data[i].item4.bpColors != null && data[i].item4.bpColors.Length > 0);
                equipment.bpColors = equipment.customBackpackClothingColor ? data[i].item4.bpColors : null;
                Sprite sprite = data[i].item4 != null && data[i].item4.data != null ? CustomUnitCreator.CreateUnitIcon(equipment, data[i].item4, Unit.UnitType.None, IconResolution.x512) : null;

                UnitSettingsItemData itemData = new UnitSettingsItemData(data[i].item4.name, sprite, 12000, data[i].item4, this);
                allData.Add(itemData);
                if (data[i].item2 == Unit.UnitType.Blue)
                {
                    itemData.blueAmount = data[i].item3;
                }
                else if (data[i].item2 == Unit.UnitType.Red)
                {
                    itemData.redAmount = data[i].item3;
                }
            }
        }

        // The new rows and counts are only shown after the list and the bars are redrawn here.
        DrawUnitList();
        DrawProgress();
    }

    /// <summary>
    /// Runs once, whether Unity calls it or a getter or Load does; it fills allData, records
    /// originalDataCount and wires every button listener.
    /// </summary>
    private void Start()
    {
        if (init == true)
            return;
        init = true;


        ScrollRect scrollRect = gameObject.GetComponentInChildren<ScrollRect>();
        listView = gameObject.GetComponentInChildren<UI_ListView>();

        // Keeps database units that have a data asset, prefab and equipment data, use no horse,
        // elephant or siege weapon, have none of the four listed AI components, are neither
        // blacklisted nor hidden, and in the demo are allowed there; the result is sorted by name.
        UnitDatabase.UD_Unit[] units = GameManager.unitDatabase.units.Where((UnitDatabase.UD_Unit n) => 
        {
            return n.dataAsset != null && n.Prefab != null &&
            n.equipmentData != null && n.equipmentData.useHorse == false && n.equipmentData.useElephant == false && n.equipmentData.siegeWeaponPrefab <= 0 &&
            n.Prefab.GetComponent<Zombie_AI>() == null && n.Prefab.GetComponent<ZombieUnit>() == null && n.Prefab.GetComponent<Healer_AI>() == null && n.Prefab.GetComponent<Advanced_AI>() == null &&
            n.blackListed == false && n.hide == false && (!Version.isDemo || n.allowInDemo);
        }).OrderBy((UnitDatabase.UD_Unit n) => n.name).ToArray();

        if (GameManager.unitDatabase.customUnits != null)
        {
            // Custom units are appended after the sorted database units, without sorting, keeping
            // those with data, no horse, elephant or siege weapon, and zombie mode None.
            units = units.Concat(GameManager.unitDatabase.customUnits.Where((UnitDatabase.UD_Unit n) =>
            {
                return n.customUnitData != null && n.customUnitData.data != null && n.customUnitData.data.useHorse == false && n.customUnitData.data.useElephant == false && n.customUnitData.data.siegeWeaponPrefab <= 0 &&
                n.customUnitData.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.None;
            })).ToArray();
        }

        for (int i = 0; i < units.Length; i++)
        {
            // Display names swap underscores for spaces and the listed words for "Unit", then cut
            // the text from the first armour word and add an abbreviation:
            // "Enemy_Knight_HeavyArmored" becomes "Unit Knight HA", and any text after the armour
            // word is dropped too.
            string name = units[i].name.Replace("_", " ").Replace("Character", "Unit").Replace("Enemy", "Unit").Replace("Ally", "Unit");
            if (name.Contains("LightArmored"))
            {
                name = name.Remove(name.IndexOf("LightArmored"));
                name += "LA";
            }
            else if (name.Contains("MediumArmored"))
            {
                name = name.Remove(name.IndexOf("MediumArmored"));
                name += "MA";
            }
            else if (name.Contains("HeavyArmored"))
            {
                name = name.Remove(name.IndexOf("HeavyArmored"));
                name += "HA";
            }

            // Database units keep their id; every custom unit is stored as 12000, so rows for
            // custom units are told apart by customUnitData.
            allData.Add(new UnitSettingsItemData(name, units[i].blueIcon, units[i].id < 10000 ? units[i].id : 12000, units[i].customUnitData, this));
        }

        DrawUnitList();

        // Read after the database and custom rows are in, so Load knows where its own added rows
        // begin.
        originalDataCount = allData.Count;

        // Changing the limit only redraws bars and warnings; existing counts are kept even when
        // they now exceed it.
        playerAmountSelection.onValueChanged += () => { DrawProgress(); };
        DrawProgress();

        if (deleteButton != null)
        {
            deleteButton.onClick.AddListener(() =>
            {
                for (int i = 0; i < allData.Count; i++)
                {
                    allData[i].redAmount = 0;
                    allData[i].blueAmount = 0;
                }

                DrawProgress();
                listView.ForceDrawAllItems();
            });
        }

        if (randomButton != null)
        {
            // Each side independently gets limit-many units, each added to a uniformly chosen row
            // with repeats allowed, so one row can get several units.
            randomButton.onClick.AddListener(() =>
            {
                for (int i = 0; i < allData.Count; i++)
                {
                    allData[i].redAmount = 0;
                    allData[i].blueAmount = 0;
                }

                for (int i = 0; i < playerAmountSelection.Value; i++)
                {
                    allData[Random.Range(0, allData.Count)].redAmount++;
                }
                for (int i = 0; i < playerAmountSelection.Value; i++)
                {
                    allData[Random.Range(0, allData.Count)].blueAmount++;
                }

                DrawProgress();
                listView.ForceDrawAllItems();
            });
        }

        if (randomEqualButton != null)
        {
            // Uses the same random row for both sides on each step, so red and blue end with
            // identical armies.
            randomEqualButton.onClick.AddListener(() =>
            {
                for (int i = 0; i < allData.Count; i++)
                {
                    allData[i].redAmount = 0;
                    allData[i].blueAmount = 0;
                }

                for (int i = 0; i < playerAmountSelection.Value; i++)
                {
                    int rand = Random.Range(0, allData.Count);
                    allData[rand].redAmount++;
                    allData[rand].blueAmount++;
                }

                DrawProgress();
                listView.ForceDrawAllItems();
            });
        }

        if(searchInputField != null)
        {
            searchInputField.onValueChanged.AddListener((string check) =>
            {
                DrawUnitList();
            });
        }

        // The equipment button is only shown while player control is on.
        controlPlayerToggle.onValueChanged.AddListener((bool isOn) =>
        {
            if(equipmentButton != null)
            {
                equipmentButton.gameObject.SetActive(isOn);
            }
        });
    }

    /// <summary>
    /// Holds every row, filtered or not; rows are shared with the list view, so count changes made
    /// here show when rows are redrawn.
    /// </summary>
    private List<UnitSettingsItemData> allData = new List<UnitSettingsItemData>();
    /// <summary>
    /// Rebuilds the visible list from allData, keeping rows whose name contains the search text,
    /// compared case-insensitively; empty search text shows all rows.
    /// </summary>
    private void DrawUnitList()
    {
        List<UI_ListView.UI_ListViewItemData> data = new List<UI_ListView.UI_ListViewItemData>();

        bool filter = searchInputField != null && !string.IsNullOrEmpty(searchInputField.text);
        for (int i = 0; i < allData.Count; i++)
        {
            if(filter == false || searchInputField == null || allData[i].name.ToLower().Contains(searchInputField.text.ToLower()))
            {
                data.Add(allData[i]);
            }
        }

        listView.SetData(data);
    }

    /// <summary>
    /// Bar fill is count divided by the limit, for example 30 red with a limit of 40 fills 0.75;
    /// the warning objects show only when a side's total is strictly above the limit.
    /// </summary>
    private void DrawProgress()
    {
        redProgressbar.fillAmount = RedUnitsAmount / (float)playerAmountSelection.Value;
        blueProgressbar.fillAmount = BlueUnitsAmount / (float)playerAmountSelection.Value;

        redAmountText.text = RedUnitsAmount + "/" + playerAmountSelection.Value;
        blueAmountText.text = BlueUnitsAmount + "/" + playerAmountSelection.Value;

        if (RedUnitsAmount > playerAmountSelection.Value)
        {
            tooManyUnitsRed.SetActive(true);
        }
        else
        {
            tooManyUnitsRed.SetActive(false);
        }

        if (BlueUnitsAmount > playerAmountSelection.Value)
        {
            tooManyUnitsBlue.SetActive(true);
        }
        else
        {
            tooManyUnitsBlue.SetActive(false);
        }
    }

    /// <summary>
    /// One list row: a unit's display name, icon, id, custom data and its red and blue counts, with
    /// a reference back to the owning panel.
    /// </summary>
    public class UnitSettingsItemData : UI_ListView.UI_ListViewItemData
    {
        public string name;

        public Sprite icon;

        public int unitId = -1;

        public int redAmount;
        public int blueAmount;
        public UnitSettingsPanel panel;

        public CustomUnitCreator.CustomUnitData customUnitData;

        public UnitSettingsItemData(string name, Sprite icon, int unitId, CustomUnitCreator.CustomUnitData customUnitData, UnitSettingsPanel panel)
        {
            this.name = name;
            this.icon = icon;
            this.unitId = unitId;
            this.customUnitData = customUnitData;
            this.redAmount = 0;
            this.blueAmount = 0;
            this.panel = panel;
        }

        /// <summary>
        /// The list view passes a reused row widget, so old button listeners are removed before new
        /// ones are bound to this entry.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            UnitSelectionItem s = (UnitSelectionItem)item;

            s.nameText.text = name;
            s.iconImage.sprite = null;
            s.iconImage.sprite = icon;

            s.redText.text = redAmount.ToString();
            s.blueText.text = blueAmount.ToString();

            s.redMinusButton.onClick.RemoveAllListeners();
            s.redPlusButton.onClick.RemoveAllListeners();
            s.blueMinusButton.onClick.RemoveAllListeners();
            s.bluePlusButton.onClick.RemoveAllListeners();

            int id = item.id;
            int indexOfPanelData = -1;

            // Finds this entry's position in panel.allData, by id for built-in units and by
            // customUnitData reference for custom units, because all custom units share id 12000.
            for (int i = 0; i < panel.allData.Count; i++)
            {
                if(unitId < 10000)
                {
                    if(panel.allData[i].unitId == unitId)
                    {
                        indexOfPanelData = i;
                        break;
                    }
                }
                else
                {
                    if(panel.allData[i].customUnitData == customUnitData)
                    {
                        indexOfPanelData = i;
                        break;
                    }
                }
            }

            // The minus buttons never take a count below zero; the changed row updates its own
            // text and the bars without redrawing the whole list.
            s.redMinusButton.onClick.AddListener(() =>
            {
                if(panel.allData[indexOfPanelData].redAmount > 0)
                {
                    panel.allData[indexOfPanelData].redAmount--;
                    s.redText.text = panel.allData[indexOfPanelData].redAmount.ToString();
                    panel.DrawProgress();
                }
            });
            // The plus buttons refuse once that side's total across all rows has reached the
            // limit, so manual edits cannot exceed it.
            s.redPlusButton.onClick.AddListener(() =>
            {
                if(panel.RedUnitsAmount < panel.playerAmountSelection.Value)
                {
                    panel.allData[indexOfPanelData].redAmount++;
                    s.redText.text = panel.allData[indexOfPanelData].redAmount.ToString();
                    panel.DrawProgress();
                }
            });
            s.blueMinusButton.onClick.AddListener(() =>
            {
                if (panel.allData[indexOfPanelData].blueAmount > 0)
                {
                    panel.allData[indexOfPanelData].blueAmount--;
                    s.blueText.text = panel.allData[indexOfPanelData].blueAmount.ToString();
                    panel.DrawProgress();
                }
            });
            s.bluePlusButton.onClick.AddListener(() =>
            {
                if (panel.BlueUnitsAmount < panel.playerAmountSelection.Value)
                {
                    panel.allData[indexOfPanelData].blueAmount++;
                    s.blueText.text = panel.allData[indexOfPanelData].blueAmount.ToString();
                    panel.DrawProgress();
                }
            });
        }
    }
}
