/*
 * Drives the custom battle editor panel for a selected drop vehicle. It lists droppable units,
 * each with a count, and lets the user add or remove units up to the vehicle's transport space,
 * put the player aboard, and pick a drop point on the terrain. Counts live in unitAmount, a list
 * of (id, count, custom data) entries that starts with a player entry and then follows the units
 * added to allUnits. List rows read and write those counts through the static instance, and each
 * change made through a row or the reset button rebuilds the vehicle's DropPlaneData from the
 * panel controls. Activate and ShowCurrentSettings load that data back into the panel when a
 * vehicle is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class DropPlaneSettingsPanel : EditorObjectSettingsPanel
{
    public UI_Selection dropSpeedSelection;
    public UI_Selection dropTargetSelection;
    public Button setLocationButton;
    public UI_Vector3Field dropLocationField;
    public Text unitsText;
    public Button resetButton;
    public InputField searchInputField;
    public UI_ListView listView;
    /// <summary>
    /// Units shown in the list. Init fills it from the database, and LoadAmountFromData appends
    /// custom units whose data matches no existing entry.
    /// </summary>
    private List<UnitDatabase.UD_Unit> allUnits = new List<UnitDatabase.UD_Unit>();
    /// <summary>
    /// Entries are (id, count, custom data). The first entry, with id -1, is the player. Custom
    /// units are found by comparing their custom data, and regular units by id.
    /// </summary>
    private List<Tuple<int, int, CustomUnitCreator.CustomUnitData>> unitAmount = new List<Tuple<int, int, CustomUnitCreator.CustomUnitData>>();


    public GameObject dropLocationMarkerPrefab;
    /// <summary>
    /// A single marker instance created in Init and reused for every vehicle. It is hidden from the
    /// hierarchy and not saved.
    /// </summary>
    private GameObject currentDropLocationMarker;
    private IDropAirVehicle currentDropAirVehicle;
    /// <summary>
    /// Cached in ShowCurrentSettings. DrawItem shows blue icons when this value is 0 and red icons
    /// otherwise.
    /// </summary>
    private Unit.UnitType currentDropAirVehicleType;

    /// <summary>
    /// True from a Set Location click until a terrain click or Escape. Update only picks a location
    /// while it is set.
    /// </summary>
    private bool isSelectingDropLocation;
    /// <summary>
    /// Saved when picking starts so that Escape can put the marker back.
    /// </summary>
    Vector3 startDropLocation;

    /// <summary>
    /// Set to 0.2 on each frame the cursor hits terrain while picking, lowered by the frame time in
    /// Update, and zeroed in OnDisable.
    /// </summary>
    public float deselectTimer;

    /// <summary>
    /// Sums every count, including the player entry. For example, entries (-1, 1), (5, 2) and
    /// (10000, 3) give 6.
    /// </summary>
    private int TotalUnitAmount
    {
        get
        {
            var total = 0;
            for (int i = 0; i < unitAmount.Count; i++)
            {
                total += unitAmount[i].item2;
            }
            return total;
        }
    }

    /// <summary>
    /// Builds a new object on each read from the current field values. Only entries with a count
    /// above zero go into the unit list, so (5, 0) and (7, 2) yield just one item, for id 7.
    /// </summary>
    CustomBattleData.CustomBattleObject.DropPlaneData CurrentDropPlaneData
    {
        get
        {
            var data = new CustomBattleData.CustomBattleObject.DropPlaneData();
            data.dropPosition = dropLocationField.Value;
            data.dropSpeed = dropSpeedSelection.Index;
            data.dropTargetLocation = dropTargetSelection.Index;
            data.dropPlaneUnitData = new List<CustomBattleData.CustomBattleObject.DropPlaneData.DropPlaneUnitData>();
            for (int j = 0; j < unitAmount.Count; j++)
            {
                if (unitAmount[j].item2 > 0)
                {
                    data.dropPlaneUnitData.Add(new CustomBattleData.CustomBattleObject.DropPlaneData.DropPlaneUnitData(unitAmount[j].item1, unitAmount[j].item2, unitAmount[j].item3));
                }
            }
            return data;
        }
    }
    /// <summary>
    /// Set in Init. List rows reach the panel's counts and vehicle through this field.
    /// </summary>
    private static DropPlaneSettingsPanel instance;
    public static DropPlaneSettingsPanel Instance
    {
        get
        {
            return instance;
        }
    }

    protected override void Init()
    {
        instance = this;

        currentDropLocationMarker = Instantiate(dropLocationMarkerPrefab);
        currentDropLocationMarker.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
        currentDropLocationMarker.SetActive(false);

        // Any edit to the search text rebuilds the whole row list.
        searchInputField.onValueChanged.AddListener((string value) => { DrawUnitList(); } );

        // The player entry must come first. DrawUnitList's player row uses id -1 to find it.
        unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(-1, 0, null));

        for (int i = 0; i < GameManager.unitDatabase.units.Length; i++)
        {
            var unit = GameManager.unitDatabase.units[i];
            if (unit.Prefab == null)
                continue;
            // Prefabs with ZombieUnit are left out. Those with Zombie_AI are added at once and
            // skip the blacklist, hidden, default-equipment and passive checks below.
            if (unit.Prefab.GetComponent<ZombieUnit>() != null)
                continue;
            if (unit.Prefab != null && unit.Prefab.GetComponent<Zombie_AI>() != null)
            {
                allUnits.Add(unit.Clone());
                unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(unit.id, 0, null));
                continue;
            }
            else if (unit.blackListed || unit.hide || unit.equipmentData == null || !unit.equipmentData.IsDefaultUnit)
                continue;
            if (unit.Prefab != null && unit.Prefab.GetComponent<PassiveUnitController>() != null)
                continue;

            allUnits.Add(unit.Clone());
            unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(unit.id, 0, null));
        }

        // Custom units are kept only when they have data that is allowed in spawners and transport
        // vehicles.
        for (int i = 0; i < GameManager.unitDatabase.customUnits.Length; i++)
        {
            var unit = GameManager.unitDatabase.customUnits[i];
            if (unit.customUnitData == null)
                continue;
            if (unit.customUnitData.data == null)
                continue;
            if (unit.customUnitData.data.CannotBeUsedInSpawnerAndTransportVehicle())
                continue;

            allUnits.Add(unit.Clone());
            // Stores the clone's custom data, which is the same reference DrawUnitList passes to
            // each row. Matching by data then finds this entry.
            unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(unit.id, 0, allUnits[allUnits.Count - 1].customUnitData));
        }

        // These three handlers write straight into the vehicle's existing data without rebuilding
        // it through AmountChanged.
        dropSpeedSelection.onValueChanged += () =>
        {
            if (currentDropAirVehicle != null)
            {
                currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData.dropSpeed = dropSpeedSelection.Index;
            }
        };

        dropTargetSelection.onValueChanged += () =>
        {
            if (currentDropAirVehicle != null)
            {
                currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData.dropTargetLocation = dropTargetSelection.Index;
            }
        };

        dropLocationField.onValueChanged += (Vector3 position) =>
        {
            if (currentDropAirVehicle != null)
            {
                currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData.dropPosition = position;
                currentDropLocationMarker.transform.position = position + Vector3.up * 5;
            }
        };

        resetButton.onClick.AddListener(()=> { ResetUnitAmount(); });

        // Starts terrain picking. Nothing is written until Update sees a click.
        setLocationButton.onClick.AddListener(() =>
        {
            if (currentDropAirVehicle != null)
            {
                isSelectingDropLocation = true;
                startDropLocation = currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData.dropPosition;
            }
        });
    }

    void Start()
    {
        DrawUnitList();
    }

    /// <summary>
    /// Clears the search, then shows settings only when exactly one object is selected and it has
    /// an IDropAirVehicle. A vehicle that has no data gets an empty DropPlaneData first.
    /// </summary>
    protected override void Activate(List<GameObject> selectedUnits)
    {
        searchInputField.text = "";

        if (selectedUnits != null && selectedUnits.Count == 1 && selectedUnits[0] != null)
        {
            currentDropAirVehicle = selectedUnits[0].GetComponent<IDropAirVehicle>();
            if (currentDropAirVehicle != null)
            {
                if (currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData == null)
                {
                    currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData = new CustomBattleData.CustomBattleObject.DropPlaneData();
                }

                ShowCurrentSettings();

                return;
            }
        }

        // if the unit selected is not a drop plane or somehow its null, then just turn the panel off again 
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Zeros the counts, then loads the vehicle's data into the controls, sizes and places the
    /// marker, and redraws the list.
    /// </summary>
    void ShowCurrentSettings()
    {
        // Passing true skips AmountChanged. Without it, the zeroed counts would overwrite the
        // vehicle's data before LoadAmountFromData reads it.
        ResetUnitAmount(true);

        SetUnitText(0);

        LoadAmountFromData(currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData);

        DropPlane dp = currentDropAirVehicle.CurrentCustomBattleEditorUnit.GetComponent<DropPlane>();
        // The drop target choice works only for a DropPlane whose isPlane is set.
        dropTargetSelection.Interactable = dp != null && dp.isPlane;

        currentDropLocationMarker.SetActive(true);
        currentDropLocationMarker.transform.position = currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData.dropPosition + Vector3.up * 5;

        // setting size of the marker to the drop radius
        Projector proj = currentDropLocationMarker.GetComponentInChildren<Projector>();
        if (proj != null && dp != null)
        {
            proj.aspectRatio = 1;
            // With an aspect ratio of 1, the projector covers a square as wide as twice the drop
            // radius.
            proj.orthographicSize = dp.dropRadius;
        }

        // Must be set before DrawUnitList so that the rows pick the right icon colour.
        currentDropAirVehicleType = currentDropAirVehicle.CurrentUnitType;

        DrawUnitList();
    }

    void Update()
    {
        deselectTimer -= Time.deltaTime;

        if (isSelectingDropLocation)
        {
            // Held at 0.2 on every frame of picking, the same frames in which Escape cancels the
            // pick below.
            CustomBattleEditor.Instance.pauseMenuTimer = 0.2f;

            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane")))
            {
                // Rounds the hit point to two decimals. For example, (12.3456, 0.004, -3.215)
                // becomes (12.35, 0, -3.22).
                Vector3 pos = new Vector3((float)Math.Round((double)hit.point.x, 2), (float)Math.Round((double)hit.point.y, 2), (float)Math.Round((double)hit.point.z, 2));

                currentDropLocationMarker.transform.position = pos + Vector3.up * 5;

                deselectTimer = 0.2f;

                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    // A left click commits the point to both the vehicle data and the field, then
                    // ends picking.
                    currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData.dropPosition = pos;
                    dropLocationField.Value = pos;
                    isSelectingDropLocation = false;
                }
            }

            // Cancelling moves only the marker. The data keeps its earlier position, because only
            // a click writes it.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                currentDropLocationMarker.transform.position = startDropLocation;
                isSelectingDropLocation = false;
            }
        }
    }

    /// <summary>
    /// Copies speed, target and position into the controls, then merges the saved unit counts into
    /// unitAmount. The caller must have zeroed the counts first.
    /// </summary>
    void LoadAmountFromData(CustomBattleData.CustomBattleObject.DropPlaneData dpd)
    {
        dropSpeedSelection.Index = dpd.dropSpeed;
        dropTargetSelection.Index = dpd.dropTargetLocation;
        dropLocationField.Value = dpd.dropPosition;

        if (dpd.dropPlaneUnitData == null)
        {
            SetUnitText(TotalUnitAmount);
            return;
        }

        for (int i = 0; i < dpd.dropPlaneUnitData.Count; i++)
        {
            var added = false;
            for (int j = 0; j < unitAmount.Count; j++)
            {
                // Ids of 10000 or more are custom units, matched by their data reference. The
                // first match takes the count.
                if (dpd.dropPlaneUnitData[i].id >= 10000)
                {
                    if (unitAmount[j].item3 == dpd.dropPlaneUnitData[i].customData)
                    {
                        unitAmount[j].item2 = dpd.dropPlaneUnitData[i].amount;
                        added = true;
                        break;
                    }
                }
                else
                {
                    // Regular ids have no break, so every entry with this id receives the count.
                    if (unitAmount[j].item1 == dpd.dropPlaneUnitData[i].id)
                    {
                        unitAmount[j].item2 = dpd.dropPlaneUnitData[i].amount;
                    }
                }
            }

            // Custom data that matches no existing entry gets a new unit built from it. Missing
            // icons are generated first, then the unit is appended to both lists.
            if (!added && dpd.dropPlaneUnitData[i].id >= 10000 && dpd.dropPlaneUnitData[i].customData != null)
            {
                var unit = GameManager.unitDatabase.UD_UnitFromCustomUnitData(dpd.dropPlaneUnitData[i].customData);

                if (unit.customUnitData.blueIcon == null)
                {
                    unit.blueIcon = unit.customUnitData.blueIcon = CustomUnitCreator.CreateUnitIcon(unit.customUnitData.data, unit.customUnitData, Unit.UnitType.Blue, IconResolution.x64);
                }
                if (unit.customUnitData.redIcon == null)
                {
                    unit.redIcon = unit.customUnitData.redIcon = CustomUnitCreator.CreateUnitIcon(unit.customUnitData.data, unit.customUnitData, Unit.UnitType.Red, IconResolution.x64);
                }

                allUnits.Add(unit);
                // The id is stored as exactly 10000, so rows for this unit look up counts by data
                // rather than by id.
                unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(10000, dpd.dropPlaneUnitData[i].amount, unit.customUnitData));
            }
        }

        SetUnitText(TotalUnitAmount);
    }

    /// <summary>
    /// Row data for the unit list. A row either shows a unit with less and more buttons or, when
    /// isPlayer is set, a single aboard switch for the player.
    /// </summary>
    public class DropPlaneUnitItemData : UI_ListView.UI_ListViewItemData
    {
        public Sprite blueIcon;
        public Sprite redIcon;
        public int id;
        public string name;
        public bool isSelected;
        public bool isPlayer = false;
        public CustomUnitCreator.CustomUnitData customData;

        public DropPlaneUnitItemData(Sprite blueIcon, Sprite redIcon, int id, string name, CustomUnitCreator.CustomUnitData customData)
        {
            this.blueIcon = blueIcon;
            this.redIcon = redIcon;
            this.id = id;
            this.name = name;
            this.customData = customData;
        }

        /// <summary>
        /// Fills a reused DropPlaneUnitItem. Listeners are removed before new ones are added, so a
        /// redrawn row drops the handlers from the data it showed before.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            if (isPlayer == false)
            {
                ((DropPlaneUnitItem)item).player.SetActive(false);
                ((DropPlaneUnitItem)item).unit.SetActive(true);
                ((DropPlaneUnitItem)item).iconImage.sprite = null;
                ((DropPlaneUnitItem)item).iconImage.sprite = (int)DropPlaneSettingsPanel.instance.currentDropAirVehicleType == 0 ? blueIcon : redIcon;
                ((DropPlaneUnitItem)item).nameText.text = name;

                // Custom rows, which have id 10000, read their count by data. This local is
                // captured and shared by both button handlers of this draw.
                var amount = id != 10000 ? DropPlaneSettingsPanel.instance.GetAmount(id) : DropPlaneSettingsPanel.instance.GetAmount(customData);
                ((DropPlaneUnitItem)item).amountText.text = amount.ToString();

                ((DropPlaneUnitItem)item).lessButton.onClick.RemoveAllListeners();
                ((DropPlaneUnitItem)item).lessButton.onClick.AddListener(() =>
                {
                    // The count never goes below 0.
                    amount--;
                    if (amount < 0)
                        amount = 0;

                    if (id != 10000)
                        DropPlaneSettingsPanel.instance.SetAmount(id, amount);
                    else
                        DropPlaneSettingsPanel.instance.SetAmount(customData, amount);
                    // Pushes the new count into the vehicle's data and refreshes the total text.
                    DropPlaneSettingsPanel.instance.AmountChanged();

                    ((DropPlaneUnitItem)item).amountText.text = amount.ToString();
                });

                ((DropPlaneUnitItem)item).moreButton.onClick.RemoveAllListeners();
                ((DropPlaneUnitItem)item).moreButton.onClick.AddListener(() =>
                {
                    // Adding stops once the total fills the transport space. With space 8 and a
                    // total of 8, a click does nothing.
                    if (DropPlaneSettingsPanel.instance.TotalUnitAmount >= DropPlaneSettingsPanel.instance.currentDropAirVehicle.UnitTransportSpace)
                    {
                        return;
                    }

                    amount++;
                    if (amount > DropPlaneSettingsPanel.instance.currentDropAirVehicle.UnitTransportSpace)
                        amount = DropPlaneSettingsPanel.instance.currentDropAirVehicle.UnitTransportSpace;

                    if (id != 10000)
                        DropPlaneSettingsPanel.instance.SetAmount(id, amount);
                    else
                        DropPlaneSettingsPanel.instance.SetAmount(customData, amount);

                    DropPlaneSettingsPanel.instance.AmountChanged();

                    ((DropPlaneUnitItem)item).amountText.text = amount.ToString();
                });
            }
            else
            {
                ((DropPlaneUnitItem)item).player.SetActive(true);
                ((DropPlaneUnitItem)item).unit.SetActive(false);

                ((DropPlaneUnitItem)item).nameText.text = "Player";
                ((DropPlaneUnitItem)item).iconImage.sprite = null;
                ((DropPlaneUnitItem)item).iconImage.sprite = GameManager.ResourceReferences.playerIcon;

                ((DropPlaneUnitItem)item).selectedSwitch.RemoveAllOnValueChangedListeners();
                ((DropPlaneUnitItem)item).selectedSwitch.SelectedIndex = DropPlaneSettingsPanel.instance.GetAmount(id) > 0 ? 0 : 1;
                ((DropPlaneUnitItem)item).selectedSwitch.onValueChanged += () =>
                {
                    // Index 0 means the player is aboard, and index 1 means not aboard. The
                    // player's count is 1 or 0.
                    if (((DropPlaneUnitItem)item).selectedSwitch.SelectedIndex == 0)
                    {
                        // The player takes one seat, so the switch works only while the total is
                        // below the transport space.
                        if (DropPlaneSettingsPanel.instance.TotalUnitAmount < DropPlaneSettingsPanel.instance.currentDropAirVehicle.UnitTransportSpace)
                        {
                            DropPlaneSettingsPanel.instance.SetAmount(id, 1);
                            DropPlaneSettingsPanel.instance.AmountChanged();
                            if (CustomBattleEditor.Instance != null)
                            {
                                CustomBattleEditor.Instance.PlayerPlacedInPlane(DropPlaneSettingsPanel.instance.currentDropAirVehicle);
                            }
                        }
                        else
                        {
                            // When there is no room, a message is shown and the switch is flipped
                            // back to not aboard.
                            MessageSystem.Instance.ShowMessage("No enough space in the vehicle!", 3);
                            ((DropPlaneUnitItem)item).selectedSwitch.SelectedIndex = 1;
                        }
                    }
                    else
                    {
                        DropPlaneSettingsPanel.instance.SetAmount(id, 0);
                        DropPlaneSettingsPanel.instance.AmountChanged();
                    }
                };
            }
        }
    }

    /// <summary>
    /// Updates the total text and replaces the vehicle's data with a new object built from the
    /// current controls and counts.
    /// </summary>
    void AmountChanged()
    {
        SetUnitText(TotalUnitAmount);

        currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData = CurrentDropPlaneData;
    }

    /// <summary>
    /// Sets every count, including the player's, to zero. Unless told to skip it, this also writes
    /// the empty list to the vehicle.
    /// </summary>
    void ResetUnitAmount(bool ignoreAmountChanged = false)
    {
        for (int i = 0; i < unitAmount.Count; i++)
        {
            unitAmount[i].item2 = 0;
        }

        if (!ignoreAmountChanged)
            AmountChanged();

        listView.ForceDrawVisibleItems();
    }

    /// <summary>
    /// For example, 3 units in a vehicle with space 8 reads "Units (3 / 8)".
    /// </summary>
    void SetUnitText(int unitAmount)
    {
        unitsText.text = "Units (" + unitAmount + " / " + currentDropAirVehicle.UnitTransportSpace + ")";
    }

    /// <summary>
    /// Returns the count of the first entry with this id, or 0 when no entry has it.
    /// </summary>
    int GetAmount(int id)
    {
        for (int i = 0; i < unitAmount.Count; i++)
        {
            if (unitAmount[i].item1 == id)
            {
                return unitAmount[i].item2;
            }
        }
        return 0;
    }

    /// <summary>
    /// Sets only the first entry with this id.
    /// </summary>
    void SetAmount(int id, int amount)
    {
        for (int i = 0; i < unitAmount.Count; i++)
        {
            if (unitAmount[i].item1 == id)
            {
                unitAmount[i].item2 = amount;
                break;
            }
        }
    }

    /// <summary>
    /// Compares custom data references. A null argument matches the first entry with null data,
    /// which is the player entry.
    /// </summary>
    int GetAmount(CustomUnitCreator.CustomUnitData data)
    {
        for (int i = 0; i < unitAmount.Count; i++)
        {
            if (unitAmount[i].item3 == data)
            {
                return unitAmount[i].item2;
            }
        }
        return 0;
    }

    void SetAmount(CustomUnitCreator.CustomUnitData data, int amount)
    {
        for (int i = 0; i < unitAmount.Count; i++)
        {
            if (unitAmount[i].item3 == data)
            {
                unitAmount[i].item2 = amount;
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds all rows. The player row always comes first, followed by each unit whose name or
    /// description contains the search text, ignoring case.
    /// </summary>
    void DrawUnitList()
    {
        var added = new List<UI_ListView.UI_ListViewItemData>();
        added.Add(new DropPlaneSettingsPanel.DropPlaneUnitItemData(null, null, -1, "", null) { isPlayer = true});

        var search = searchInputField.text;
        var any = !string.IsNullOrEmpty(search);
        for (int i = 0; i < allUnits.Count; i++)
        {
            // An empty search shows every unit. For example, "tank" matches a unit named "Light
            // Tank".
            if (any && !allUnits[i].name.ToLower().Contains(search.ToLower()) && !allUnits[i].description.ToLower().Contains(search.ToLower()))
                continue;
            added.Add(new DropPlaneUnitItemData(allUnits[i].blueIcon, allUnits[i].redIcon, allUnits[i].id, allUnits[i].name, allUnits[i].customUnitData) { isPlayer = false });
        }
        listView.SetData(added);
    }

    /// <summary>
    /// Reloads the panel from the vehicle's data after the player has been taken out of a vehicle.
    /// </summary>
    public void PlayerRemoved()
    {
        if (currentDropAirVehicle != null)
        {
            ShowCurrentSettings();
        }
    }

    /// <summary>
    /// Hides the marker and zeroes the timer whenever the panel is turned off.
    /// </summary>
    private void OnDisable()
    {
        deselectTimer = 0;

        if (currentDropLocationMarker != null)
            currentDropLocationMarker.SetActive(false);
    }

    /// <summary>
    /// Returns the vehicle's own data object, not a copy.
    /// </summary>
    protected override object GetCurrentData()
    {
        if (currentDropAirVehicle != null)
        {
            return currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData;
        }

        return null;
    }

    /// <summary>
    /// Takes the pasted data object as this vehicle's data and redraws the panel.
    /// </summary>
    protected override void Paste(object settings)
    {
        if (currentDropAirVehicle != null)
        {
            var dpd = (CustomBattleData.CustomBattleObject.DropPlaneData)settings;
            if (dpd.dropPlaneUnitData != null)
            {
                // The first player entry with a positive count is removed, so the player is not
                // copied into this vehicle.
                var playerData = dpd.dropPlaneUnitData.FirstOrDefault(n => n.id == -1 && n.amount > 0);
                if (playerData != null)
                {
                    dpd.dropPlaneUnitData.Remove(playerData);
                }
            }

            currentDropAirVehicle.CurrentCustomBattleEditorUnit.dropPlaneData = dpd;
            ShowCurrentSettings();
        }
    }
}
