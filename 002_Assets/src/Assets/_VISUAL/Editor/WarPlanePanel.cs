/*
 * Editor settings panel for one selected war plane: drop mode, target mode, drop position, carpet
 * bombing and a count for each bomb in the bomb database. Init creates a hidden drop marker, gives
 * bombAmount a zero entry for each database bomb and wires the UI events, which write single
 * fields straight into the selected unit's warPlaneData. Activate needs exactly one selected
 * object with a WarPlane; it zeroes the counts, loads any existing data and shows it. A bomb count
 * change rebuilds the whole WarPlaneData from the UI through CurrentWarPlaneData and hands it to
 * the plane. Update handles picking the drop position with the mouse on the terrain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WarPlanePanel : EditorObjectSettingsPanel
{
    /// <summary>
    /// One list row per database bomb; its counts are read from the panel each time the row is
    /// drawn, so redrawing shows the current values.
    /// </summary>
    public class BombItemData : UI_ListView.UI_ListViewItemData
    {
        public int id;
        public string name;
        public Sprite icon;

        public BombItemData(int id, string name, Sprite icon)
        {
            this.id = id;
            this.name = name;
            this.icon = icon;
        }

        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            // The list view must use DropPlaneUnitItem rows, or this cast throws.
            DropPlaneUnitItem i = (DropPlaneUnitItem)item;
            i.player.SetActive(false);
            i.unit.SetActive(true);
            i.nameText.text = name;
            i.iconImage.sprite = null;
            i.iconImage.sprite = icon;

            // Both button handlers capture this local copy of the count, and each click updates it
            // and then the panel.
            int tempAmount = WarPlanePanel.Instance.GetAmount(id);
            i.amountText.text = tempAmount.ToString();
            // Listeners are cleared before adding, so redrawing a row does not stack handlers.
            i.lessButton.onClick.RemoveAllListeners();
            i.lessButton.onClick.AddListener(() =>
            {
                tempAmount--;
                // The count is kept at 0 or more; clicking less at 0 still sends an update.
                if (tempAmount < 0)
                {
                    tempAmount = 0;
                }
                WarPlanePanel.instance.SetAmount(id, tempAmount);
                WarPlanePanel.instance.AmountChanged();
                i.amountText.text = tempAmount.ToString();
            });

            i.moreButton.onClick.RemoveAllListeners();
            i.moreButton.onClick.AddListener(() =>
            {
                // Adds only while the total is below capacity, e.g. with capacity 4 and 4 bombs
                // already chosen the click does nothing.
                if (Instance.TotalBombAmount < Instance.currentWarPlane.TotalBombCapacity)
                {
                    tempAmount++;
                    WarPlanePanel.instance.SetAmount(id, tempAmount);
                    WarPlanePanel.instance.AmountChanged();
                    i.amountText.text = tempAmount.ToString();
                }
            });
        }
    }

    [Header("UI")]
    public UI_EnumSelection dropModeEnumSelection;
    public Text dropLocationText;
    public Button setDropLocationButton;
    public UI_Vector3Field dropLocationField;
    public UI_EnumSelection targetEnumSelection;
    public Toggle dropCarpetToggle;
    public Text bombText;
    public Button clearBombsButton;
    public UI_ListView listView;
    public Image setDropLocationButtonIcon;

    [Header("Other")]
    public GameObject dropLocationMarkerPrefab;
    private GameObject currentDropLocationMarker;
    [HideInInspector]
    public float deselectTimer = 0;
    bool isSelectingDropLocation = false;
    Vector3 startDropLocation;
    private List<BombDatabase.BD_Object> allBombs = new List<BombDatabase.BD_Object>();
    /// <summary>
    /// Pairs of bomb id and chosen count, in the same order as allBombs, filled once in Init; item2
    /// is changed in place.
    /// </summary>
    private List<Tuple<int, int>> bombAmount = new List<Tuple<int, int>>();

    private int TotalBombAmount
    {
        get
        {
            int sum = 0;
            for (int i = 0; i < bombAmount.Count; i++)
                sum += bombAmount[i].item2;
            return sum;
        }
    }

    private static WarPlanePanel instance;
    public static WarPlanePanel Instance
    {
        get
        {
            return instance;
        }
    }
    [HideInInspector]
    public WarPlane currentWarPlane;

    /// <summary>
    /// Builds a new object from the current UI state each time it is read. Only bombs with a
    /// positive count enter bombList, e.g. counts (1,0),(2,3) give the single entry (2,3).
    /// </summary>
    CustomBattleData.CustomBattleObject.WarPlaneData CurrentWarPlaneData
    {
        get
        {
            CustomBattleData.CustomBattleObject.WarPlaneData v = new CustomBattleData.CustomBattleObject.WarPlaneData();
            v.warPlaneDropMode = dropModeEnumSelection.GetEnumValue<CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneDropMode>();
            v.warPlaneTargetMode = targetEnumSelection.GetEnumValue<CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneTargetMode>();
            v.dropPosition = dropLocationField.Value;
            v.dropCarpet = dropCarpetToggle.isOn;
            v.bombList = new List<CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneBombEntry>();
            for (int i = 0; i < bombAmount.Count; i++)
            {
                if (bombAmount[i].item2 > 0)
                {
                    v.bombList.Add(new CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneBombEntry(bombAmount[i].item1, bombAmount[i].item2));
                }
            }
            return v;
        }
    }

    protected override void Init()
    {
        instance = this;
        currentDropLocationMarker = Instantiate(dropLocationMarkerPrefab);
        // The marker is not saved with the scene and does not show in the hierarchy.
        currentDropLocationMarker.hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy;
        currentDropLocationMarker.SetActive(false);

        foreach (BombDatabase.BD_Object bomb in GameManager.bombDatabase.bombs)
        {
            allBombs.Add(bomb);
            bombAmount.Add(new Tuple<int, int>(bomb.id, 0));
        }

        // Each handler writes its one field straight to the selected plane's data, bypassing
        // AmountChanged.
        dropModeEnumSelection.GetComponent<UI_Selection>().onValueChanged += () =>
        {
            if (currentWarPlane != null)
            {
                currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData.warPlaneDropMode = dropModeEnumSelection.GetEnumValue<CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneDropMode>();
            }
            UpdateDropLocationVisuals();
        };
        targetEnumSelection.GetComponent<UI_Selection>().onValueChanged += () =>
        {
            if (currentWarPlane != null)
            {
                currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData.warPlaneTargetMode = targetEnumSelection.GetEnumValue<CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneTargetMode>();
            }
        };
        dropLocationField.onValueChanged += delegate (Vector3 position)
        {
            if (currentWarPlane != null)
            {
                currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData.dropPosition = position;
                // The marker is drawn 5 units above the drop position, here as in every other
                // place it is moved.
                currentDropLocationMarker.transform.position = position + Vector3.up * 5f;
            }
        };
        dropCarpetToggle.onValueChanged.AddListener(delegate (bool a)
        {
            if (currentWarPlane != null)
            {
                currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData.dropCarpet = dropCarpetToggle.isOn;
            }
        });

        clearBombsButton.onClick.AddListener(delegate ()
        {
            ResetBombAmount();
        });

        // Enters picking mode for Update and remembers the current position so Escape can restore
        // the marker.
        setDropLocationButton.onClick.AddListener(delegate ()
        {
            if (currentWarPlane != null)
            {
                isSelectingDropLocation = true;
                startDropLocation = currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData.dropPosition;
            }
        });
    }

    protected override void Activate(List<GameObject> selectedUnits)
    {
        // currentWarPlane is assigned inside the condition, so a failed selection leaves it null
        // or pointing at a selected object that has no WarPlane.
        if (selectedUnits != null && selectedUnits.Count == 1 && selectedUnits[0] != null && (currentWarPlane = selectedUnits[0].GetComponent<WarPlane>()) != null)
        {
            // Passes true so the zeroed counts are not written over the plane's stored data before
            // it is loaded.
            ResetBombAmount(true);
            SetUnitText(0);

            if (currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData == null)
            {
                currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData = new CustomBattleData.CustomBattleObject.WarPlaneData();
            }
            else
            {
                LoadAmountFromData(currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData);
            }

            ShowCurrentSettings();
        }
        else
        {
            // With no single war plane selected the panel hides itself.
            gameObject.SetActive(false);
        }
    }

    private void ShowCurrentSettings()
    {
        currentDropLocationMarker.SetActive(true);
        currentDropLocationMarker.transform.position = currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData.dropPosition + Vector3.up * 5f;
        DrawBombList();
        UpdateDropLocationVisuals();
    }

    private void Update()
    {
        // Counts down every frame with no floor; picking keeps it refreshed to 0.2 while the
        // cursor is over terrain.
        deselectTimer -= Time.deltaTime;

        if (isSelectingDropLocation)
        {
            // Kept at 0.2 every frame while picking is active.
            CustomBattleEditor.Instance.pauseMenuTimer = 0.2f;

            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Only hits on the TerrainPlane layer count; with no hit the marker stays put and
            // clicks are ignored.
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, LayerMask.GetMask("TerrainPlane")))
            {
                // Rounds each axis to two decimals, e.g. 12.3456 becomes 12.35.
                Vector3 newPosition = new Vector3((float)Math.Round(hit.point.x, 2), (float)Math.Round(hit.point.y, 2), (float)Math.Round(hit.point.z, 2));
                currentDropLocationMarker.transform.position = newPosition + Vector3.up * 5f;
                deselectTimer = 0.2f;
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData.dropPosition = newPosition;
                    dropLocationField.Value = newPosition;
                    isSelectingDropLocation = false;
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The stored position was never changed while hovering, so only the marker needs
                // restoring.
                currentDropLocationMarker.transform.position = startDropLocation + Vector3.up * 5f;
                isSelectingDropLocation = false;
            }
        }
    }

    /// <summary>
    /// Automatic mode greys out and locks the picker and the x and z fields, leaving y untouched,
    /// and hides the marker.
    /// </summary>
    void UpdateDropLocationVisuals()
    {
        if (dropModeEnumSelection.GetEnumValue<CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneDropMode>() == CustomBattleData.CustomBattleObject.WarPlaneData.WarPlaneDropMode.Automatic)
        {
            dropLocationText.color = new Color(1f, 1f, 1f, 0.5f);
            setDropLocationButtonIcon.color = new Color(1f, 1f, 1f, 0.5f);
            setDropLocationButton.interactable = false;
            dropLocationField.xInputField.interactable = false;
            dropLocationField.zInputField.interactable = false;
            currentDropLocationMarker.SetActive(false);
        }
        else
        {
            dropLocationText.color = Color.white;
            setDropLocationButtonIcon.color = Color.white;
            setDropLocationButton.interactable = true;
            dropLocationField.xInputField.interactable = true;
            dropLocationField.zInputField.interactable = true;
            currentDropLocationMarker.SetActive(true);
        }
    }

    /// <summary>
    /// Copies each stored count onto the entry with the same id; stored ids not in the database are
    /// ignored, and bombs missing from the list keep their current count, which is why Activate
    /// zeroes them first.
    /// </summary>
    void LoadAmountFromData(CustomBattleData.CustomBattleObject.WarPlaneData wpd)
    {
        dropModeEnumSelection.SetDisplayValue(wpd.warPlaneDropMode.ToString(), false);
        targetEnumSelection.SetDisplayValue(wpd.warPlaneTargetMode.ToString(), false);
        dropLocationField.Value = wpd.dropPosition;
        dropCarpetToggle.isOn = wpd.dropCarpet;

        if (wpd.bombList == null)
        {
            SetUnitText(TotalBombAmount);
            return;
        }

        for (int i = 0; i < wpd.bombList.Count; i++)
        {
            for (int j = 0; j < bombAmount.Count; j++)
            {
                if (bombAmount[j].item1 == wpd.bombList[i].id)
                {
                    bombAmount[j].item2 = wpd.bombList[i].amount;
                }
            }
        }
        SetUnitText(TotalBombAmount);
    }

    /// <summary>
    /// Needs currentWarPlane set. CurrentWarPlaneData is built twice here, so the unit and
    /// EDITOR_StateChanged receive two separate but equal objects.
    /// </summary>
    void AmountChanged()
    {
        SetUnitText(TotalBombAmount);
        currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData = CurrentWarPlaneData;
        currentWarPlane.EDITOR_StateChanged(CurrentWarPlaneData);
    }

    /// <summary>
    /// Redraws the visible rows afterwards so they show the zeroed counts.
    /// </summary>
    void ResetBombAmount(bool ignoreAmountChanged = false)
    {
        for (int i = 0; i < bombAmount.Count; i++)
        {
            bombAmount[i].item2 = 0;
        }
        if (!ignoreAmountChanged)
        {
            AmountChanged();
        }

        listView.ForceDrawVisibleItems();
    }

    /// <summary>
    /// The parameter shadows the bombAmount list; the text reads like "Bombs (3 / 4)".
    /// </summary>
    void SetUnitText(int bombAmount)
    {
        bombText.text = "Bombs (" + bombAmount + " / " + currentWarPlane.TotalBombCapacity + ")";
    }

    /// <summary>
    /// Returns 0 for an id that has no entry.
    /// </summary>
    int GetAmount(int id)
    {
        for (int i = 0; i < bombAmount.Count; i++)
        {
            if (bombAmount[i].item1 == id)
            {
                return bombAmount[i].item2;
            }
        }

        return 0;
    }

    /// <summary>
    /// An id that has no entry is ignored.
    /// </summary>
    void SetAmount(int id, int amount)
    {
        for (int i = 0; i < bombAmount.Count; i++)
        {
            if (bombAmount[i].item1 == id)
            {
                bombAmount[i].item2 = amount;
                return;
            }
        }
    }

    private void OnDisable()
    {
        deselectTimer = 0;

        if (currentDropLocationMarker != null)
        {
            currentDropLocationMarker.SetActive(false);
        }
    }

    /// <summary>
    /// Null when no war plane is selected.
    /// </summary>
    protected override object GetCurrentData()
    {
        if (currentWarPlane)
        {
            return currentWarPlane.GetComponent<CustomBattleEditorUnit>().warPlaneData;
        }
        return null;
    }

    /// <summary>
    /// Stores the pasted object on the unit, then loads it into the UI without zeroing the counts
    /// first.
    /// </summary>
    protected override void Paste(object settings)
    {
        if (currentWarPlane)
        {
            currentWarPlane.GetComponent<CustomBattleEditorUnit>().warPlaneData = (CustomBattleData.CustomBattleObject.WarPlaneData)settings;
            LoadAmountFromData(currentWarPlane.CurrentCustomBattleEditorUnit.warPlaneData);
            ShowCurrentSettings();
        }
    }

    void Start()
    {
        DrawBombList();
    }

    /// <summary>
    /// Creates one row per database bomb in database order; counts come from GetAmount when each
    /// row is drawn.
    /// </summary>
    void DrawBombList()
    {
        List<UI_ListView.UI_ListViewItemData> items = new List<UI_ListView.UI_ListViewItemData>(); ;
        for (int i = 0; i < allBombs.Count; i++)
        {
            items.Add(new BombItemData(allBombs[i].id, allBombs[i].name, allBombs[i].icon));
        }
        listView.SetData(items);
    }
}
