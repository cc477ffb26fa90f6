/*
 * Shows an equipment inventory split into six categories (weapons, shields, support and grenades,
 * helmets, chest plates, arm plates), each with its own list view and empty-state text.
 * SetInventoryData fills the category lists from the equipment database in one of two modes:
 * adjusting amounts (chooseAmount) or picking what to equip. DrawListView then applies the era,
 * search and weapon-type filters and hands the results to the views. Row callbacks reach the panel
 * through the static Instance to report amount changes or toggle equipped items. Selection changes
 * rebuild a character preview that a cloned camera renders into a texture, and
 * CurrentInventoryData turns the lists back into id/amount pairs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityStandardAssets.ImageEffects;

public class ArsenalInventoryPanel : MonoBehaviour
{
	/// <summary>
	/// SelectedIndex shows one of categoryPanels and picks the slot used by SelectButtonClicked and
	/// ItemIsSelected: 0 primary/secondary weapon, 1 shield, 2 support, 3 helmet, 4 chest plate, 5
	/// arm plate.
	/// </summary>
	[SerializeField] public ToggleButtonSwitch categorySwitch;

	[SerializeField] public GameObject[] categoryPanels;
	/// <summary>
	/// DrawListView indexes this array 0 to 5 in the category order above, so it needs at least six
	/// entries; an entry is active when its category's filtered list is empty.
	/// </summary>
	[SerializeField] public GameObject[] categoryPanelTexts;

	[SerializeField] public CharacterPreview characterPreviewImage;

	/// <summary>
	/// The six list views follow the same category order as categorySwitch indices and
	/// categoryPanelTexts.
	/// </summary>
	[SerializeField] public UI_ListView primaryWeaponScrollView;
	[SerializeField] public UI_ListView shieldScrollView;
	[SerializeField] public UI_ListView supportScrollView;
	[SerializeField] public UI_ListView helmetScrollView;
	[SerializeField] public UI_ListView chestPlateScrollView;
    [SerializeField] public UI_ListView armPlateScrollView;

	[SerializeField] public Button resetFilterButton;
	[SerializeField] public RectTransform filterPanel;
	[SerializeField] public UI_EnumSelection eraEnumSelection;
    [SerializeField] public InputField searchInputField;
    /// <summary>
    /// Index meaning, as read by prefabAllowed: 0 any weapon, 1 ModernWeapon, 2 any AncientWeapon,
    /// 3 AncientWeapon with cutBodyParts, 4 AncientWeapon without it.
    /// </summary>
    [SerializeField] public UI_Selection weaponTypeFilter;

	/// <summary>
	/// Each preview update destroys and respawns this object; OnDisable also destroys it.
	/// </summary>
	private GameObject characterPreview;
	/// <summary>
	/// Created once on the first preview, reused by later rebuilds, and destroyed in OnDisable.
	/// </summary>
	private Camera characterCamera;

	/// <summary>
	/// Set in Awake; rows reach the panel through Instance, so row callbacks go to whichever panel
	/// awoke last.
	/// </summary>
	private static ArsenalInventoryPanel instance;

	/// <summary>
	/// These lists hold every item of a category; DrawListView passes filtered copies of the lists,
	/// but the item objects are shared, so amount edits from rows show up in CurrentInventoryData.
	/// </summary>
	private List<ArsenalInventoryItemData> pwItems = new List<ArsenalInventoryItemData>();  //PrimaryWeapon & SeconaryWeapon
	private List<ArsenalInventoryItemData> sItems = new List<ArsenalInventoryItemData>();
	private List<ArsenalInventoryItemData> seItems = new List<ArsenalInventoryItemData>(); //Support & Grenade
	private List<ArsenalInventoryItemData> hItems = new List<ArsenalInventoryItemData>();
	private List<ArsenalInventoryItemData> cpItems = new List<ArsenalInventoryItemData>(); //ChestPlate
	private List<ArsenalInventoryItemData> apItems = new List<ArsenalInventoryItemData>(); //ArmPlate

    /// <summary>
    /// Decides which weapon slot is overwritten when both are full: even replaces primary, odd
    /// replaces secondary. SetInventoryData resets it to 0.
    /// </summary>
    private int primaryWeaponCounter;

	private EquipmentPanel.EquipmentPanelData selectedEquipmentData = new EquipmentPanel.EquipmentPanelData();

	public delegate void InventoryChanged();
	public event InventoryChanged onInventoryChanged;
	public delegate void Deactive();
	public event Deactive onDeactivate;

	public static ArsenalInventoryPanel Instance { get { return instance; } }
    public EquipmentPanel.EquipmentPanelData SelectedEquipmentData { get { return selectedEquipmentData; } }

    /// <summary>
    /// Gathers all six lists and keeps only items with amount above zero. Example: id 3 with amount
    /// 2 and id 7 with amount 0 give items = [(3,2)].
    /// </summary>
    public ArsenalInventoryData CurrentInventoryData
	{
		get
		{
			ArsenalInventoryData newInvData = new ArsenalInventoryData();

            List<ArsenalInventoryItemData> items = pwItems.Concat(sItems).Concat(seItems).Concat(hItems).Concat(cpItems).Concat(apItems).ToList();

            List<ArsenalInventoryData.IntTuple> invList = new List<ArsenalInventoryData.IntTuple>();

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].amount > 0)
                {
                    invList.Add(new ArsenalInventoryData.IntTuple(items[i].item.id, items[i].amount));
                }
            }

			newInvData.items = invList.ToArray();

			return newInvData;
		}
	}

	[System.Serializable]
	public class ArsenalInventoryData
	{
		[System.Serializable]
		public class IntTuple
		{
			public int a;
			public int b;

            public IntTuple(int a, int b)
            {
                this.a = a;
                this.b = b;
            }

            public IntTuple()
            {
            }
		}

		/// <summary>
		/// Starts as an empty array, so the lookup loop in SetInventoryData runs zero times rather
		/// than failing on null.
		/// </summary>
		public IntTuple[] items = new IntTuple[0];
	}

    /// <summary>
    /// Data for one list row. chooseAmount picks amount mode (less/more buttons) or equip mode
    /// (equip button).
    /// </summary>
    public class ArsenalInventoryItemData : UI_ListView.UI_ListViewItemData
    {
        public EquipmentDatabase.ED_Object item;
        public int amount;
        public bool chooseAmount;

        public ArsenalInventoryItemData(EquipmentDatabase.ED_Object item, int amount, bool chooseAmount)
        {
            this.item = item;
            this.amount = amount;
            this.chooseAmount = chooseAmount;
        }
        /// <summary>
        /// List views can reuse row objects, so each draw clears old listeners and sets every
        /// button's visibility again. Without this, a recycled row would keep handlers bound to an
        /// earlier item.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            ArsenalInventoryPanelItem listItem = item as ArsenalInventoryPanelItem;

            listItem.iconImage.sprite = null;
            listItem.iconImage.sprite = this.item.icon;
            listItem.nameText.text = this.item.name;
            SetAmountText(item);

            if (chooseAmount)
            {
                listItem.lessButton.gameObject.SetActive(true);
                listItem.lessButton.onClick.RemoveAllListeners();
                // Amount never drops below zero; each change recolours the row and raises
                // onInventoryChanged through Instance.AmountChanged.
                listItem.lessButton.onClick.AddListener(() =>
                {
                    if (amount > 0)
                    {
                        this.amount--;
                        SetAmountText(item);
                        ColorizeBackground(item);
                        ArsenalInventoryPanel.Instance.AmountChanged();
                    }
                });

                listItem.moreButton.gameObject.SetActive(true);
                listItem.moreButton.onClick.RemoveAllListeners();
                listItem.moreButton.onClick.AddListener(() =>
                {
                    // The increment has no upper bound.
                    this.amount++;
                    SetAmountText(item);
                    ColorizeBackground(item);
                    ArsenalInventoryPanel.Instance.AmountChanged();
                });

                ColorizeBackground(item);
            }
            else
            {
                listItem.lessButton.gameObject.SetActive(false);
                listItem.moreButton.gameObject.SetActive(false);
                listItem.equipButton.onClick.RemoveAllListeners();
                // SelectButtonClicked toggles this id in the slot of the currently shown category
                // and returns whether it is now equipped, which sets the row colour.
                listItem.equipButton.onClick.AddListener(() =>
                {
                    bool selected = ArsenalInventoryPanel.Instance.SelectButtonClicked(this.item.id);
                    ColorizeBackground(item, selected);
                });
                // The initial highlight checks the category currently shown by categorySwitch, not
                // the item's own type.
                ColorizeBackground(item, ArsenalInventoryPanel.Instance.ItemIsSelected(this.item.id));
            }

            // The equip button appears only in equip mode; the attachment button is always hidden.
            listItem.equipButton.gameObject.SetActive(!chooseAmount);
            listItem.attachmentButton.gameObject.SetActive(false);

            item.deactivated = false;
        }

        /// <summary>
        /// A row is highlighted in the blue UI colour at alpha 150/255 (about 0.59) when it has a
        /// positive amount in amount mode, or when selected is true. Otherwise it uses the default
        /// UI colour. In amount mode selected stays false, so only the amount counts.
        /// </summary>
        private void ColorizeBackground(UI_ListViewItem item, bool selected = false)
        {
            ArsenalInventoryPanelItem listItem = item as ArsenalInventoryPanelItem;

            if ((chooseAmount && amount > 0) || selected)
            {
                Color c = GameManager.BlueUIColor;
                c.a = 150.0f / 255.0f;
                listItem.backgroundImage.color = c;
            }
            else
            {
                listItem.backgroundImage.color = GameManager.DefaultUIColor;
            }
        }

        private void SetAmountText(UI_ListViewItem item)
        {
            ArsenalInventoryPanelItem listItem = item as ArsenalInventoryPanelItem;

            listItem.amountText.text = "Amount: " + amount;
        }

        public override string ToString()
        {
            return string.Format("[EquipmentPanelItemData]\n{0}", item == null ? "Null" : item.name);
        }
    }

	/// <summary>
	/// Runs on each amount change and notifies subscribers that CurrentInventoryData has changed.
	/// </summary>
	private void AmountChanged()
	{
		if (onInventoryChanged != null) onInventoryChanged();
	}

	private void Awake()
	{
        // Instance is assigned before any list is drawn, because DrawItem in equip mode calls
        // Instance.
        instance = this;

        categorySwitch.onValueChanged += delegate { CategorySwitchChanged(); };
		// Called once so panel visibility matches the switch before any user input.
		CategorySwitchChanged();

        // Each filter change rebuilds all six filtered lists.
        weaponTypeFilter.onValueChanged += delegate { DrawListView(); };
        eraEnumSelection.Selection.onValueChanged += delegate { DrawListView(); };
        searchInputField.onValueChanged.AddListener(delegate (string input) { DrawListView(); });
	}

    private void CategorySwitchChanged()
	{
		for (int i = 0; i < categoryPanels.Length; i++)
		{
			// Only the panel whose index equals SelectedIndex stays active; a negative index hides
			// them all.
			categoryPanels[i].SetActive(i == categorySwitch.SelectedIndex);
		}
	}

    #region Data
    /// <summary>
    /// With null data the method returns at once and the earlier lists and selection stay as they
    /// were.
    /// </summary>
    public void SetInventoryData(ArsenalInventoryData data, bool chooseAmount, EquipmentPanel.EquipmentPanelData startEquipment = null)
	{
        if (data == null)
        {
            return;
        }

        pwItems.Clear();
        sItems.Clear();
        seItems.Clear();
        hItems.Clear();
        cpItems.Clear();
        apItems.Clear();

        primaryWeaponCounter = 0;

		// Objects that are null, have no prefab, or are hidden are skipped. count comes from the
		// first entry whose id matches, so a duplicate id keeps only its first amount.
		foreach (EquipmentDatabase.ED_Object obj in GameManager.equipmentDatabase.objects)
		{
			if (obj == null || !obj.prefab) continue;
            if (obj.hide) continue;

            int count = 0;
			for (int i = 0; i < data.items.Length; i++)
			{
				if (data.items[i].a == obj.id)
				{
					count = data.items[i].b;
					break;
				}
			}

			// In equip mode only owned items (count above zero) are listed; amount mode lists
			// every item, including those at zero.
			if (!chooseAmount && count <= 0) continue;

			// Clothing and face decoration are not listed. Primary weapons, secondary weapons and
			// Rpg share the weapon list, and grenades and support share one list.
			switch (obj.type) //Each type of equipements are distrubruted in their category
			{
				case EquipmentDatabase.EquipmentType.UpperBodyClothing:
					break;
				case EquipmentDatabase.EquipmentType.TrowsersClothing:
					break;
				case EquipmentDatabase.EquipmentType.ShoesClothing:
					break;
				case EquipmentDatabase.EquipmentType.FaceDecoration:
					break;
				case EquipmentDatabase.EquipmentType.PrimaryWeapon:
					pwItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
					break;
				case EquipmentDatabase.EquipmentType.SecondaryWeapon:
					pwItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
					break;
				case EquipmentDatabase.EquipmentType.Shield:
					sItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
                    break;
				case EquipmentDatabase.EquipmentType.Grenade:
					seItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
					break;
				case EquipmentDatabase.EquipmentType.Support:
					seItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
					break;
				case EquipmentDatabase.EquipmentType.Rpg:
					pwItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
					break;
				case EquipmentDatabase.EquipmentType.Helmet:
					hItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
					break;
				case EquipmentDatabase.EquipmentType.ChestPlate:
					cpItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
					break;
                case EquipmentDatabase.EquipmentType.ArmPlate:
                    apItems.Add(new ArsenalInventoryItemData(obj, count, chooseAmount));
                    break;
                default:
					// An unlisted type is only logged and the object does not appear.
					print("Missing switch label!");
					break;
			}
		}

        // In equip mode the selection becomes startEquipment itself, not a copy, so later toggles
        // change the caller's object. Amount mode keeps the previous selection.
        if (!chooseAmount)
        {
            selectedEquipmentData = startEquipment != null ? startEquipment : new EquipmentPanel.EquipmentPanelData();
            UpdateCharacterPreview();
        }
        
        DrawListView();
    }
    #endregion

    #region Main Part
    /// <summary>
    /// Each category is filtered and handed to its view, then its empty-state text is shown when
    /// the view's data is null or empty.
    /// </summary>
    private void DrawListView()
	{
        primaryWeaponScrollView.SetData(GetFilteredList(pwItems.Cast<UI_ListView.UI_ListViewItemData>().ToList()));
        categoryPanelTexts[0].SetActive(primaryWeaponScrollView.data == null || primaryWeaponScrollView.data.Count == 0);

        shieldScrollView.SetData(GetFilteredList(sItems.Cast<UI_ListView.UI_ListViewItemData>().ToList()));
        categoryPanelTexts[1].SetActive(shieldScrollView.data == null || shieldScrollView.data.Count == 0);

        supportScrollView.SetData(GetFilteredList(seItems.Cast<UI_ListView.UI_ListViewItemData>().ToList()));
        categoryPanelTexts[2].SetActive(supportScrollView.data == null || supportScrollView.data.Count == 0);

        helmetScrollView.SetData(GetFilteredList(hItems.Cast<UI_ListView.UI_ListViewItemData>().ToList()));
        categoryPanelTexts[3].SetActive(helmetScrollView.data == null || helmetScrollView.data.Count == 0);

        chestPlateScrollView.SetData(GetFilteredList(cpItems.Cast<UI_ListView.UI_ListViewItemData>().ToList()));
        categoryPanelTexts[4].SetActive(chestPlateScrollView.data == null || chestPlateScrollView.data.Count == 0);

        armPlateScrollView.SetData(GetFilteredList(apItems.Cast<UI_ListView.UI_ListViewItemData>().ToList()));
        categoryPanelTexts[5].SetActive(armPlateScrollView.data == null || armPlateScrollView.data.Count == 0);
    }

    /// <summary>
    /// Filters by era (unless All), by a case-insensitive search on the name, and by weapon type
    /// for primary, secondary and Rpg items only. Items with id -1 skip every filter.
    /// </summary>
    private List<UI_ListView.UI_ListViewItemData> GetFilteredList(List<UI_ListView.UI_ListViewItemData> data)
    {
        System.Func<GameObject, bool> prefabAllowed = arg =>
        {
            // A prefab with no Weapon component is rejected for every filter value.
            if (arg == null || arg.GetComponent<Weapon>() == null)
            {
                return false;
            }
            // Worked cases: a ModernWeapon passes at index 0 or 1. An AncientWeapon passes at 0 or
            // 2, at 3 only with cutBodyParts, and at 4 only without it. A Weapon that is neither
            // passes only at 0.
            if (weaponTypeFilter.Index == 0)
            {
                return true;
            }
            else if (arg.GetComponent<ModernWeapon>() != null)
            {
                if (weaponTypeFilter.Index == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (arg.GetComponent<AncientWeapon>() != null)
            {
                if (weaponTypeFilter.Index == 2)
                {
                    return true;
                }
                else if (arg.GetComponent<AncientWeapon>().GetComponent<AncientWeapon>().cutBodyParts)
                {
                    if (weaponTypeFilter.Index == 2 || weaponTypeFilter.Index == 3)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (weaponTypeFilter.Index == 2 || weaponTypeFilter.Index == 4)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        };

        // && binds tighter than ||, so a non-weapon type passes the last clause outright, and a
        // weapon type has to pass prefabAllowed.
        var dataOrdered = data.Where(n => ((ArsenalInventoryItemData)n).item.id == -1 || ((eraEnumSelection.GetEnumValue<Unit.UnitEra>() == Unit.UnitEra.All || ((ArsenalInventoryItemData)n).item.era == eraEnumSelection.GetEnumValue<Unit.UnitEra>()) && (string.IsNullOrEmpty(searchInputField.text) || ((ArsenalInventoryItemData)n).item.name.ToLower().Contains(searchInputField.text.ToLower())) && (((ArsenalInventoryItemData)n).item.type != EquipmentDatabase.EquipmentType.SecondaryWeapon && ((ArsenalInventoryItemData)n).item.type != EquipmentDatabase.EquipmentType.Rpg && ((ArsenalInventoryItemData)n).item.type != EquipmentDatabase.EquipmentType.PrimaryWeapon || prefabAllowed(((ArsenalInventoryItemData)n).item.prefab))));

        // Where never returns null. An empty result and a non-empty one both come back as a new
        // list.
        if (dataOrdered != null && dataOrdered.Count() > 0)
        {
            return dataOrdered.ToList();
        }

        return new List<UI_ListView.UI_ListViewItemData>();
    }

    /// <summary>
    /// Toggles id in the selection slot of the current category and returns whether it ended up
    /// equipped. A negative switch index counts as category 0.
    /// </summary>
    private bool SelectButtonClicked(int id)
    {
        int selectedIndex = categorySwitch.SelectedIndex;
        if (selectedIndex < 0)
        {
            selectedIndex = 0;
        }

        // The delayed work redraws the visible rows of the category so rows that lost their
        // selection clear their highlight, then rebuilds the preview. SuperInvoke receives 2 as
        // its delay argument.
        this.SuperInvoke(() =>
        {
            switch (selectedIndex)
            {
                case 0:
                    primaryWeaponScrollView.ForceDrawVisibleItems();
                    break;
                case 1:
                    shieldScrollView.ForceDrawVisibleItems();
                    break;
                case 2:
                    supportScrollView.ForceDrawVisibleItems();
                    break;
                case 3:
                    helmetScrollView.ForceDrawVisibleItems();
                    break;
                case 4:
                    chestPlateScrollView.ForceDrawVisibleItems();
                    break;
                case 5:
                    armPlateScrollView.ForceDrawVisibleItems();
                    break;
                default:
                    print("Switch label missing!");
                    break;
            }
            UpdateCharacterPreview();
        }, 2);
        

        // Weapons have two slots. Clicking an equipped weapon unequips it. Otherwise the first
        // empty slot (id 0 or below) is filled, primary before secondary.
        switch (selectedIndex)
		{
			case 0:
				if (SelectedEquipmentData.primaryWeaponId == id)
                {
                    selectedEquipmentData.primaryWeaponId = -1;
                    return false;
                }
				else if (SelectedEquipmentData.secondaryWeaponId == id)
                {
                    selectedEquipmentData.secondaryWeaponId = -1;
                    return false;
                }
                else if (SelectedEquipmentData.primaryWeaponId <= 0)
                {
                    selectedEquipmentData.primaryWeaponId = id;
                    return true;
                }
				else if (SelectedEquipmentData.secondaryWeaponId <= 0)
				{
                    selectedEquipmentData.secondaryWeaponId = id;
                    return true;
                }
				else
				{
					// When both slots are full they are replaced in turn. With counter 0 the
					// primary is replaced and the counter becomes 1; the next click replaces the
					// secondary.
					int bId = -1;

					if (primaryWeaponCounter % 2 == 0)
					{
						bId = SelectedEquipmentData.primaryWeaponId;
						selectedEquipmentData.primaryWeaponId = id;
					}
					else
					{
						bId = SelectedEquipmentData.secondaryWeaponId;
                        selectedEquipmentData.secondaryWeaponId = id;
					}

					primaryWeaponCounter++;

					if (bId != -1)
					{
						// Redraws at once so the displaced weapon's row loses its highlight before
						// the delayed redraw.
						primaryWeaponScrollView.ForceDrawVisibleItems();
					}
                    return true;
				}
            // The remaining categories have one slot each: a new id replaces the slot, and the
            // equipped id clears it to -1.
            case 1:
                if (SelectedEquipmentData.shieldId != id)
                {
                    selectedEquipmentData.shieldId = id;
                    return true;
                }
                else
                {
                    selectedEquipmentData.shieldId = -1;
                    return false;
                }
            case 2:
				if (SelectedEquipmentData.supportId != id)
				{
                    selectedEquipmentData.supportId = id;
                    return true;
                }
				else
				{
                    selectedEquipmentData.supportId = -1;
                    return false;
                }
            case 3:
				if (SelectedEquipmentData.helmetId != id)
                {
                    selectedEquipmentData.helmetId = id;
                    return true;
                }
				else
                {
                    selectedEquipmentData.helmetId = -1;
                    return false;
                }
            case 4:
				if (SelectedEquipmentData.chestPlateId != id)
                {
                    selectedEquipmentData.chestPlateId = id;
                    return true;
                }
				else
                {
                    selectedEquipmentData.chestPlateId = -1;
                    return false;
                }
            case 5:
                if (SelectedEquipmentData.armPlateId != id)
                {
                    selectedEquipmentData.armPlateId = id;
                    return true;
                }
                else
                {
                    selectedEquipmentData.armPlateId = -1;
                    return false;
                }
            // An unexpected index is logged and reported as selected.
            default:
                print("Switch label missing!");
                return true;
        }
    }

    /// <summary>
    /// Reports whether id fills a slot in the currently shown category; in category 0, either
    /// weapon slot counts.
    /// </summary>
    private bool ItemIsSelected(int id)
    {
        int selectedIndex = categorySwitch.SelectedIndex;
        if (selectedIndex < 0)
        {
            selectedIndex = 0;
        }

        switch (selectedIndex)
        {
            case 0:
                if (SelectedEquipmentData.primaryWeaponId == id || SelectedEquipmentData.secondaryWeaponId == id)
                {
                    return true;
                }
                break;
            case 1:
                if (SelectedEquipmentData.shieldId == id)
                {
                    return true;
                }
                break;
            case 2:
                if (SelectedEquipmentData.supportId == id)
                {
                    return true;
                }
                break;
            case 3:
                if (SelectedEquipmentData.helmetId == id)
                {
                    return true;
                }
                break;
            case 4:
                if (SelectedEquipmentData.chestPlateId == id)
                {
                    return true;
                }
                break;
            case 5:
                if (SelectedEquipmentData.armPlateId == id)
                {
                    return true;
                }
                break;
            default:
                print("Switch label missing!");
                break;
        }

        return false;
    }
    #endregion

    /// <summary>
    /// Does nothing while the panel is inactive in the hierarchy, so a SetInventoryData call on an
    /// inactive panel builds no preview.
    /// </summary>
    private void UpdateCharacterPreview()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (characterPreview != null)
        {
            Destroy(characterPreview);
        }


        // This is the stored selection object, not a copy, so clearing the mount and vehicle
        // fields below also changes selectedEquipmentData.
        EquipmentPanel.EquipmentPanelData tempEqData = SelectedEquipmentData;

        if (tempEqData == null)
        {
            tempEqData = new EquipmentPanel.EquipmentPanelData();
        }

        tempEqData.horse = false;
        tempEqData.elephant = false;
        tempEqData.siegeWeapon = 0;
        tempEqData.vehicleId = 0;

        // In the custom battle editor, selection index 0 gives a Blue player and any other index
        // gives Red; elsewhere the type comes from Settings.playerType.
        characterPreview = Armorizer.CreatePlayer(GameManager.IsCustomBattleEditor ? (CustomBattleEditor.Instance.playerTypeSelection.Index == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red) : Settings.playerType, tempEqData);

        // Movement control is removed so the preview is only displayed.
        Destroy(characterPreview.GetComponent<CharacterMovementController>());

        // Every child goes to the preview layer, the only layer the preview camera renders.
        foreach (Transform transform in characterPreview.GetComponentsInChildren<Transform>())
        {
            transform.gameObject.layer = LayerMask.NameToLayer("CharacterPreviewLayer");
        }

        ModernWeapon[] modernWeapons = characterPreview.GetComponentsInChildren<ModernWeapon>();

        if (modernWeapons != null)
        {
            for (int i = 0; i < modernWeapons.Length; i++)
            {
                if (modernWeapons[i] != null)
                {
                    // Start is called on each modern weapon here, then its attachments are moved
                    // to the preview layer as well, which also covers any attachments present only
                    // after Start.
                    modernWeapons[i].Start();

                    Attachment[] allAtt = modernWeapons[i].GetComponentsInChildren<Attachment>();

                    foreach (Attachment att in allAtt)
                    {
                        att.gameObject.layer = LayerMask.NameToLayer("CharacterPreviewLayer");
                    }
                }
            }
        }

        // The tag, CameraTarget and Unit are removed so the preview does not count as a scene unit
        // or camera target.
        characterPreview.tag = "Untagged";
        if (characterPreview.GetComponent<CameraTarget>() != null)
        {
            Destroy(characterPreview.GetComponent<CameraTarget>());
        }

        Unit unit = characterPreview.GetComponent<Unit>();
        if (unit != null)
        {
            Destroy(unit);
        }

        // The preview always spawns at this same far-off point, so the camera aimed at it once
        // stays aimed for every later rebuild.
        characterPreview.transform.position = new Vector3(10000, 10000, 10000);


        // The camera is built once by cloning Camera.main, which must exist, so it keeps the main
        // camera's settings. Then its audio, control scripts, image effects and animations are
        // stripped.
        if (characterCamera  == null)
        {
            GameObject newCamera = Instantiate(Camera.main.gameObject);

            newCamera.tag = "Untagged";
            if (newCamera.GetComponent<AudioListener>() != null)
            {
                Destroy(newCamera.GetComponent<AudioListener>());
            }
            if (newCamera.GetComponent<FlareLayer>() != null)
            {
                Destroy(newCamera.GetComponent<FlareLayer>());
            }
            if (newCamera.GetComponent<SmoothFlyCamera>() != null)
            {
                Destroy(newCamera.GetComponent<SmoothFlyCamera>());
            }
            if (newCamera.GetComponent<RTSCamera>() != null)
            {
                Destroy(newCamera.GetComponent<RTSCamera>());
            }
            if (newCamera.GetComponent<AutomaticOrbitCamera>() != null)
            {
                Destroy(newCamera.GetComponent<AutomaticOrbitCamera>());
            }
            if (newCamera.GetComponent<SunShafts>() != null)
            {
                Destroy(newCamera.GetComponent<SunShafts>());
            }
            if (newCamera.GetComponent<CameraMotionBlur>() != null)
            {
                Destroy(newCamera.GetComponent<CameraMotionBlur>());
            }
            if (newCamera.GetComponent<ScreenOverlay>() != null)
            {
                Destroy(newCamera.GetComponent<ScreenOverlay>());
            }
            if (newCamera.GetComponent<FadeImageEffect>() != null)
            {
                Destroy(newCamera.GetComponent<FadeImageEffect>());
            }
            if (newCamera.GetComponent<MainMenuCameraAnimation>() != null)
            {
                Destroy(newCamera.GetComponent<MainMenuCameraAnimation>());
            }
            if (newCamera.GetComponent<Animation>() != null)
            {
                Destroy(newCamera.GetComponent<Animation>());
            }

            // Placed at offset (4, 3, 4) from the character and aimed at a point 1.75 units above
            // its base.
            newCamera.transform.position = characterPreview.transform.position + new Vector3(4, 3, 4);
            newCamera.transform.LookAt(characterPreview.transform.position + Vector3.up * 1.75f);
            newCamera.name = "CharacterPreviewCamera";
            characterCamera = newCamera.GetComponent<Camera>();
            characterCamera.cullingMask = LayerMask.GetMask("CharacterPreviewLayer");
            // The camera renders only the preview layer into a render texture loaded from
            // Resources, cleared to transparent black so only the character shows.
            characterCamera.targetTexture = Resources.Load<RenderTexture>("CharacterPreview_RenderTexture");
            characterCamera.backgroundColor = new Color(0, 0, 0, 0);
            characterCamera.clearFlags = CameraClearFlags.SolidColor;

            // The preview image gets the camera and focus point only when the camera is created.
            characterPreviewImage.SetData(characterCamera, characterPreview.transform.position + Vector3.up * 1.75f);
        }
    }

    /// <summary>
    /// Fires onDeactivate first, then destroys the preview and its camera. Once destroyed,
    /// characterCamera compares equal to null, so the next preview builds a new one.
    /// </summary>
    private void OnDisable()
    {
        if (onDeactivate != null)
            onDeactivate();

        if (characterPreview != null)
        {
            Destroy(characterPreview);
        }

        if (characterCamera != null)
        {
            Destroy(characterCamera.gameObject);
        }
    }
}

#region UI
/// <summary>
/// Row view that DrawItem casts list items to; the row prefab used by these list views must have
/// this component, or the cast gives null.
/// </summary>
public class ArsenalInventoryPanelItem : UI_ListViewItem
{
    public Image backgroundImage;
    public Image iconImage;
    public Text nameText;

    public Button attachmentButton;
    public Button equipButton;
    public Text amountText;
    public Button lessButton;
    public Button moreButton;
}
#endregion
