/*
 * Runs the custom unit editor: slot markers follow the preview unit's bones on screen, each slot
 * opens a filtered equipment list, and every change rebuilds the preview from the slots and the
 * per-slot color arrays. All state lives in the slot array (`uiEquipmentPoints`), the temp color
 * arrays and `currentData`; `UpdateCurrentUnit` turns them into a fresh preview and `UpdateUI`
 * then fits the distance ranges to the chosen weapon. Saving packs the same state into
 * `CustomUnitData`, writes blue and red PNG icons rendered off-screen by `CreateUnitIcon`, and
 * mirrors the result into both the local unit list and `GameManager.unitDatabase`. Loading goes
 * the other way through `LoadCustomUnit`, and the static coroutines read or rename every XML file
 * in the save folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class is quite long and structure-less I know. Lots of UI management happens here, not so game logic stuff.
/// </summary>
public class CustomUnitCreator : MonoBehaviour
{
	/// <summary>
	/// Set in `Awake`, so `Instance` is null until this component has awoken; list items use it to
	/// reach `DeleteUnit` and `DrawCustomUnitList`.
	/// </summary>
	private static CustomUnitCreator instance;

	public static CustomUnitCreator Instance { get { return instance; } }

	public GameObject defaultUnitPrefab;
	public GameObject skeletonUnitPrefab;
	
	public UIEquipmentPoint[] uiEquipmentPoints;
	public RectTransform uiEquipmentPointPrefab;
	public UI_StackPanel customUnitsStackPanel;

	public InputField descriptionInputField;

	public UI_Selection zombieToggleSelection;

	public UI_RangedIntSelection healthSelection;
	public UI_Selection dismembermentSelection;
	public UI_RangedQuarterFloatSelection damageMultiplierSelection;

	public UI_RangedIntSelection followDistanceSelection;
	public UI_RangedQuarterFloatSelection attackDistanceSelection;
	public UnityEngine.UI.Toggle useMinAttackDistanceToggle;
	public UI_RangedQuarterFloatSelection minAttackDistanceSelection;
	public UI_Selection dualWieldingSelection;

	public Text actualDamageAmountText;

	public Slider unitScaleSlider;

	public UI_ListView listView;
	public Button randomButton;

	public const string customUnitWorkshopTag = "Customunit";

    /// <summary>
    /// The saved form of one custom unit, written to and read from `&lt;name&gt;.xml` with
    /// `XmlSerializer`. The file name, not the stored `name`, is what `LoadAllCustomUnits` keeps as
    /// the unit's name.
    /// </summary>
    [Serializable]
	public class CustomUnitData
	{
        /// <summary>
        /// Behaviour settings from the settings panel, built in `GetCurrentCustomUnitData`; the
        /// field initialisers are the values a file gets when it lacks those elements, since the
        /// serializer uses the empty constructor.
        /// </summary>
        [Serializable]
		public class AdditionalData
        {
            public float followDistance;
            public float attackDistance;
            public float health;
            public float damageMultiplier = 1;
            public bool allowDismemberment = true;

            public float sizeScale = 1;

            public bool useMinAttackDistance;
            public float minAttackDistance = 1;

            public AdditionalData(float followDistance, float attackDistance, float health, float damageMultiplier, bool allowDismemberment, float sizeScale, bool useMinAttackDistance, float minAttackDistance)
            {
                this.followDistance = followDistance;
                this.attackDistance = attackDistance;
                this.health = health;

                this.damageMultiplier = damageMultiplier;
                this.allowDismemberment = allowDismemberment;

                this.sizeScale = sizeScale;

                this.useMinAttackDistance = useMinAttackDistance;
                this.minAttackDistance = minAttackDistance;
            }

            /// <summary>
            /// `XmlSerializer` needs a public parameterless constructor to deserialize, so this
            /// must stay even though the editor only uses the full one.
            /// </summary>
            public AdditionalData()
            {
            }

            /// <summary>
            /// Two nulls are equal, one null is unequal, otherwise every field is compared with
            /// exact `==`, floats included; 0.1f and 0.10000001f count as different.
            /// </summary>
            public static bool operator ==(AdditionalData a, AdditionalData b)
            {
                if (((object)a == null) && ((object)b != null))
                {
                    return false;
                }
                else if (((object)a != null) && ((object)b == null))
                {
                    return false;
                }
                else if (((object)a == null) && ((object)b == null))
                {
                    return true;
                }
                else
                {
                    return a.followDistance == b.followDistance &&
                        a.attackDistance == b.attackDistance &&
                        a.health == b.health &&
                        a.damageMultiplier == b.damageMultiplier &&
                        a.allowDismemberment == b.allowDismemberment &&
                        a.sizeScale == b.sizeScale &&
                        a.useMinAttackDistance == b.useMinAttackDistance &&
                        a.minAttackDistance == b.minAttackDistance;
                }
            }

            public static bool operator !=(AdditionalData a, AdditionalData b)
            {
                return !(a == b);
            }

            public override bool Equals(object obj)
            {
                return obj is AdditionalData && this == (AdditionalData)obj;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// The enum value is cast to and from `zombieToggleSelection.Index`, so the order must
        /// match the selection entries: 0 None (labelled "Default"), 1 Default (labelled "Zombie"),
        /// 2 Feral, 3 Skeleton. Reordering changes what saved files mean.
        /// </summary>
        public enum UnitMode
		{
			[Description("Default")]
			None, 
			[Description("Zombie")]
			Default,
			[Description("Feral Zombie")]
			Feral,
			[Description("Skeleton")]
			Skeleton
		}

		/// <summary>
		/// Overwritten from the file name on load by `LoadAllCustomUnits`; `UpdateCustomUnitFormat`
		/// uses the stored value to rename old files.
		/// </summary>
		public string name;
		/// <summary>
		/// Set to 0 for saved units and to -1 only for the "create new" list entry built by
		/// `CustomUnitItemData`.
		/// </summary>
		public int index;

		public string description;
		public UnitMode zombieMode;

		public UnitEquipment.UnitEquipmentData data;
        public AdditionalData additionalData;

		//xml ignore is needed because texture2d references to unity only types that are exluded to xml processer 
		[NonSerialized, XmlIgnore]
		public Sprite blueIcon;
		[NonSerialized, XmlIgnore]
		public Sprite redIcon;

        #region zombie
        /// <summary>
        /// Body, leg, feet, glove and backpack colors are stored here, while armor plate colors
        /// live inside `data`; `LoadCustomUnit` and `GetCurrentCustomUnitData` must both follow
        /// this split.
        /// </summary>
        public SerializableColor[] bcColors;
		public SerializableColor[] lcColors;
		public SerializableColor[] fcColors;
		public SerializableColor[] gcColors;
		public SerializableColor[] bpColors;
        #endregion

        /// <summary>
        /// Attachment set for the primary weapon; `GetWeaponDamage` reads its `item6` to pick the
        /// bullet type.
        /// </summary>
        public TupleInt6 primaryAttachmentData = new TupleInt6();

        /// <summary>
        /// Needed by `XmlSerializer`, which builds objects through a parameterless constructor.
        /// </summary>
        public CustomUnitData()
        {
        }

        /// <summary>
        /// Only call this if this Unit is not in the Workshop Folder
        /// </summary>
        public void LoadIcons()
		{
			// Without the save folder there is nothing to read, so both icons stay as they were.
			if (!Directory.Exists(GameManager.CustomUnitSavePath))
			{
				print("Custom unit save path doesn't exist![Tried to load icons]");
				return;
			}

			try
			{
				// `LoadImage` replaces the placeholder 512x512 size with the PNG's own size; the
				// sprite rect of 256x256 relies on `FastRescale` having brought it to that size. A
				// missing or unreadable file throws, the empty catch swallows it and `redIcon`
				// keeps its old value.
				Texture2D tex = new Texture2D(512, 512);
				tex.LoadImage(File.ReadAllBytes(GameManager.CustomUnitSavePath + name + "[Red].png"));

                tex.FastRescale(256, 256);

                Sprite newRedIcon = Sprite.Create(tex, new Rect(0.0f, 0.0f, 256, 256), new Vector2(0.5f, 0.5f));
				redIcon = newRedIcon;
			}
			catch
			{
			}

			try
			{
				Texture2D tex = new Texture2D(512, 512);
				tex.LoadImage(File.ReadAllBytes(GameManager.CustomUnitSavePath + name + "[Blue].png"));

                tex.FastRescale(256, 256);

                Sprite newBlueIcon = Sprite.Create(tex, new Rect(0.0f, 0.0f, 256, 256), new Vector2(0.5f, 0.5f));
				blueIcon = newBlueIcon;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same null rules as `AdditionalData`. `index` and the icon sprites are left out, so a
		/// loaded unit and a freshly gathered one with the same content compare equal.
		/// </summary>
		public static bool operator ==(CustomUnitData a, CustomUnitData b)
		{
			if (((object)a == null) && ((object)b != null))
			{
				return false;
			}
			else if (((object)a != null) && ((object)b == null))
			{
				return false;
			}
			else if (((object)a == null) && ((object)b == null))
			{
				return true;
			}
			else
			{
                return a.name == b.name && 
                    a.description == b.description && 
                    a.zombieMode == b.zombieMode && 
                    a.data == b.data && 
                    a.additionalData == b.additionalData &&
                    a.primaryAttachmentData == b.primaryAttachmentData && 
                    a.bcColors.AreEqual(b.bcColors) && 
                    a.lcColors.AreEqual(b.lcColors) && 
                    a.fcColors.AreEqual(b.fcColors) &&
                    a.gcColors.AreEqual(b.gcColors) && 
                    a.bpColors.AreEqual(b.bpColors);
			}
		}

		public static bool operator !=(CustomUnitData a, CustomUnitData b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is CustomUnitData && this == (CustomUnitData)obj;
		}

		/// <summary>
		/// Uses only fields that `==` also compares, so units that compare equal always produce the
		/// same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return (name, description, zombieMode).GetHashCode();
		}
	}

	/// <summary>
	/// Stack panel entry for one saved unit, or for the "save as new" tile when `isCreateNewItem`
	/// is set.
	/// </summary>
	public class CustomUnitItemData : UI_StackPanel.UI_StackPanelItemData
	{
		public CustomUnitData data;
		public bool isCreateNewItem;

		public CustomUnitItemData(CustomUnitData data)
		{
			this.data = data;
		}

		/// <summary>
		/// The tile gets a blank `CustomUnitData` with index -1 and the same sprite for both teams,
		/// so `DrawItem` shows the add icon whichever team the player is on.
		/// </summary>
		public CustomUnitItemData(bool isCreateNewItem, Sprite icon)
		{
			this.isCreateNewItem = isCreateNewItem;

			data = new CustomUnitData();
			data.index = -1;
			data.blueIcon = icon;
			data.redIcon = icon;
		}

        public CustomUnitItemData()
        {
        }

        /// <summary>
        /// Shows the name and the icon for the player's team, and rebinds the delete button,
        /// clearing old listeners first so repeated draws on the same item don't stack delete
        /// handlers.
        /// </summary>
        public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
		{
			(item as CustomUnitItem).nameText.text = data.name;

			(item as CustomUnitItem).iconImage.sprite = null;
			(item as CustomUnitItem).iconImage.sprite = (Settings.playerType == Unit.UnitType.Blue) ? data.blueIcon : data.redIcon;
			(item as CustomUnitItem).deleteButton.onClick.RemoveAllListeners();
			(item as CustomUnitItem).deleteButton.onClick.AddListener(() =>
			{
				// Deletion goes through a confirmation; on "Yes" the files and list entries are
				// removed by `DeleteUnit` and the list is redrawn so the deleted tile disappears.
				WarningPanel.Instance.Show("Do you really want to delete this unit?", "Yes", "No", () =>
				{
					CustomUnitCreator.Instance.DeleteUnit(data.name);
					CustomUnitCreator.Instance.DrawCustomUnitList();
				}, () =>
				{
					WarningPanel.Instance.Hide();
				});
			});

			// The create-new tile gets a tooltip, a smaller hover scale and no delete button;
			// saved units get the reverse.
			if (isCreateNewItem)
			{
				(item as CustomUnitItem).iconScale.expandedScale = 1.2f;
				(item as CustomUnitItem).tooltip.text = "Save as new";
				(item as CustomUnitItem).tooltip.enabled = true;
				(item as CustomUnitItem).deleteButton.gameObject.SetActive(false);
			}
			else
			{
				(item as CustomUnitItem).iconScale.expandedScale = 1.5f;
				(item as CustomUnitItem).tooltip.text = "";
				(item as CustomUnitItem).tooltip.enabled = false;
				(item as CustomUnitItem).deleteButton.gameObject.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// One clickable equipment slot: which kind it is, which bone its screen marker follows, and
	/// what is currently chosen in it.
	/// </summary>
	[Serializable]
	public class UIEquipmentPoint
	{
		public enum SlotType
		{
			Weapon,
			Shield,
			Helmet,
			ChestPlate,
			ArmPlate,
			BodyClothing,
			LegClothing,
			Animal,
			SiegeWeapon,
			Settings,
			Shoes,
			Face,
			LowerArmPlate,
			LegPlate,
			LowerLegPlate,
			Glove,
			Backpack
		}

		public SlotType type;

		public string boneName;
		public Vector3 boneOffset;

		public Sprite noneSprite;

		public bool scaleWithSize;

		/// <summary>
		/// Chosen equipment id for single-choice slots; -1 means nothing. For Animal the ids are 1
		/// horse and 2 elephant, for SiegeWeapon the index used by `EquipmentPanel.GetSiegeWeapon`.
		/// </summary>
		[NonSerialized]
		public int currentId = -1;
		/// <summary>
		/// Used only by the Face slot, which allows several items: each entry is an equipment id
		/// and its colors, the colors being null until `ListViewItemSelected` fills in the
		/// defaults.
		/// </summary>
		[NonSerialized]
		public List<(int, SerializableColor[])> currentIds = new List<(int, SerializableColor[])>();

        /// <summary>
        /// Created in `Awake` from `uiEquipmentPointPrefab`; `uiRt` is moved each frame in `Update`
        /// to sit over the bone.
        /// </summary>
        [HideInInspector]
		public RectTransform uiRt;
		[HideInInspector]
		public Image uiImage;
	}

	public GameObject unitSettingsPanel;
	public GameObject unitEquipmentPanel;
	public RectTransform equipmentPanelRt;
	public InputField unitEquipmentFilter;
	public Button unitEquipmentFilterButton;
	public Image unitEquipmentFilterImage;

	public Sprite unitEquipmentFilterUpSprite;
	public Sprite unitEquipmentFilterDownSprite;

	public RectTransform filterRt;
	public UI_EnumSelection filterEraSelection;
	public UI_Selection filterTypeSelection;

	/// <summary>
	/// Set in the Inspector; `Update` computes the filter panel heights itself.
	/// </summary>
	public float defaultEquipmentPanelHeight;
	public float expandedEquipmentPanelHeight;

	/// <summary>
	/// Toggled by the filter button; `Update` animates the panel toward the open or closed height
	/// each frame from this flag.
	/// </summary>
	bool filterIsExpanded;

	public Button loadButton;
	public Button saveButton;
	public Button steamWorkshopButton;

	[HeaderAttribute("SaveLoadPanel")]
	public UI_FileBrowser loadSavePanel;
	public CustomUnitCreatorWorkshopPanel steamWorkshopPanel;

	public Sprite addIcon;

	public Toggle hideIconsToggle;
	public IconSwitchButton unitTypeSwitch;

	public Button searchButton;
	public InputField searchInputField;

	/// <summary>
	/// True when the browser was opened for loading; `DrawCustomUnitList` then leaves out the "save
	/// as new" tile.
	/// </summary>
	bool isLoadingPanel;

	public GameObject enterSaveNamePanel;
	public InputField enterSaveNameInputField;
	public Button enterSaveNameButton;

	//the data that exists of the current selected items
	private UnitEquipment.UnitEquipmentData currentData;

	public GameObject currentUnit;
	public Renderer currentUnitRenderer;
	CustomUnit currentCustomUnit;

	/// <summary>
	/// Local copy of the non-workshop units from `GameManager.unitDatabase.customUnits`, filled at
	/// the end of `Start`; save, overwrite and delete update this list and the database array
	/// together.
	/// </summary>
	List<UnitDatabase.UD_Unit> customUnits = new List<UnitDatabase.UD_Unit>();
	RectTransform thisRt;

	/// <summary>
	/// Slot whose equipment list is open; null after `ResetAll`. The random button, list selection
	/// and color panel all read it, so they assume a slot was clicked first.
	/// </summary>
	UIEquipmentPoint currentSelectedSlot;

	/// <summary>
	/// Set by `UpdateCurrentUnit` right after the unit is respawned so `Update` skips one frame of
	/// marker placement on the new unit.
	/// </summary>
	bool uiEquipmentPointFrameSkip;

	/// <summary>
	/// Remembers whether the last weapon seen by `UpdateUI` was a ranged weapon, so distance
	/// defaults are reset only when the weapon kind changes, not on every update.
	/// </summary>
	bool lastWasModernWeapon = true;

    //Zombie extra structure start
    public ClothingColorPanel clothingColorPanel;
	
	/// <summary>
	/// Colors for each armor and clothing slot, kept here between edits; `ListViewItemSelected`
	/// resets one to the item's defaults when a new item is picked, the color panel edits them in
	/// place, and saving copies them into the data.
	/// </summary>
	SerializableColor[] helmetTempC;
	SerializableColor[] chestPlateTempC;
	SerializableColor[] upperArmPlateTempC;
	SerializableColor[] lowerArmPlateTempC;
	SerializableColor[] upperLegPlateTempC;
	SerializableColor[] lowerLegPlateTempC;

	SerializableColor[] bcTempC;
	SerializableColor[] lcTempC;
	SerializableColor[] fcTempC;
    SerializableColor[] gcTempC;
    SerializableColor[] bpTempC;
    /// <summary>
    /// Index into the Face slot's `currentIds` of the item whose colors the panel is editing; set
    /// by `ShowClothingColorSettings`.
    /// </summary>
    int currentFaceColorIndex = 0;
    //Zombie extra structure end

    public AttachmentPanel attachmentPanel;

    public Projector attackRangeProjector;

	public UI_Flyout equipmentFlyout;

    /// <summary>
    /// Creates one on-screen marker per slot and wires its click; the prefab stays hidden as a
    /// template.
    /// </summary>
    private void Awake()
	{
		instance = this;

		GameManager.SimulateCustomBattleEditor();

		thisRt = gameObject.GetComponent<RectTransform>();

		for (int i = 0; i < uiEquipmentPoints.Length; i++)
		{
			// Each marker is a copy of the prefab under the same parent; its first child holds the
			// icon image, which starts as the slot's "none" sprite.
			uiEquipmentPoints[i].uiRt = Instantiate(uiEquipmentPointPrefab.gameObject, uiEquipmentPointPrefab.parent).GetComponent<RectTransform>();
			uiEquipmentPoints[i].uiImage = uiEquipmentPoints[i].uiRt.GetChild(0).GetComponent<Image>();
			uiEquipmentPoints[i].uiImage.sprite = uiEquipmentPoints[i].noneSprite;
			uiEquipmentPoints[i].uiRt.gameObject.SetActive(true);
			// Markers go to the front of the sibling list here; `Update` reorders them by depth
			// every frame anyway.
			uiEquipmentPoints[i].uiRt.SetAsFirstSibling();

			// Captured per iteration because the loop variable `i` is shared by all lambdas; using
			// `uiEquipmentPoints[i]` inside the handler would read the array with the final value
			// of `i` and fail.
			var tempSlot = uiEquipmentPoints[i];

			uiEquipmentPoints[i].uiRt.gameObject.AddComponent<UIClickEvent>().onClick += () =>
			{
				if (clothingColorPanel != null)
				{
					clothingColorPanel.gameObject.SetActive(false);
				}

				// The Settings slot opens the settings flyout instead of an equipment list.
				if (tempSlot.type == UIEquipmentPoint.SlotType.Settings)
				{
					unitSettingsPanel.GetComponent<UI_Flyout>().FlyIn();
				}
				else
				{
					// A unit can have a mount or a siege weapon but not both, so opening one of
					// these two slots clears the other.
					if (tempSlot.type == UIEquipmentPoint.SlotType.Animal)
					{
						SetSelectedId(UIEquipmentPoint.SlotType.SiegeWeapon, -1);
					}

					if (tempSlot.type == UIEquipmentPoint.SlotType.SiegeWeapon)
					{
						SetSelectedId(UIEquipmentPoint.SlotType.Animal, -1);
					}

					// Filters are reset before the slot is switched so the new slot's list starts
					// unfiltered; `UpdateListViewData(true)` then reselects the slot's current
					// item.
					unitEquipmentFilter.text = "";
					filterEraSelection.selection.Index = 0;
					filterTypeSelection.Index = 0;

					currentSelectedSlot = tempSlot;
					unitEquipmentPanel.GetComponent<UI_Flyout>().FlyIn();
					unitEquipmentFilter.text = "";
					UpdateListViewData(true);
				}
			};
		}
		// The template itself is hidden so only the copies show.
		uiEquipmentPointPrefab.gameObject.SetActive(false);

		//for alpha material
		attackRangeProjector.material = new Material(attackRangeProjector.material);
	}

	// Use this for initialization
	private void Start()
	{
		// Gives the preview unit empty equipment and a `CustomUnit` component, then wires every UI
		// control to the editor state.
		GameManager.SimulateCustomBattleEditor();

		// The scene's preview unit starts bare; `RespawnUnit` replaces it on the first change.
		currentUnit.GetComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData();
		currentCustomUnit = currentUnit.AddComponent<CustomUnit>();
		UnitArmorizer.ArmorizeUnit(currentUnit);

		// Attack distance may never exceed follow distance: lowering follow distance below the
		// attack distance pulls the attack distance down to it.
		followDistanceSelection.onValueChanged += () =>
		{
			if (attackDistanceSelection.Value > followDistanceSelection.Value)
			{
				attackDistanceSelection.SetIndexFromFloat(followDistanceSelection.Value);
			}
		};

		// The other direction: raising attack distance above follow distance lifts follow distance
		// to the next whole number, since it is an int selection; attack 3.25 with follow 3 sets
		// follow to 4.
		attackDistanceSelection.onValueChanged += () =>
		{
			if (followDistanceSelection.Value < attackDistanceSelection.Value)
			{
				followDistanceSelection.SetIndexFromInt(Mathp.CeilToInt(attackDistanceSelection.Value));
			}
		};

		// A mode change can make equipment invalid, so lists, markers and selections are refreshed
		// and invalid items cleared before the unit is rebuilt.
		zombieToggleSelection.onValueChanged += () =>
		{
			UpdateListViewData();
			UpdateEquipmentPoints();
			ValidateEquipment();

			UpdateCurrentUnit();

			// Index 1 and 2 are the zombie modes and use the zombie material; index 0 takes the
			// blue or red team material from the switch; the skeleton keeps its prefab's material.
			if (zombieToggleSelection.Index == 1 || zombieToggleSelection.Index == 2)
			{
				currentUnitRenderer.sharedMaterial = GameManager.ZombieUnitMaterial;
			}
			else if (zombieToggleSelection.Index == 0)
			{
				currentUnitRenderer.sharedMaterial = (unitTypeSwitch.Index == 0) ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
			}
		};

		currentData = new UnitEquipment.UnitEquipmentData();

		// No slot is selected yet, so this fills the list with just the "None" entry.
		UpdateListViewData();

		unitEquipmentFilter.onValueChanged.AddListener((a) =>
		{
			UpdateListViewData(true);
		});

		// Picks a random entry of the current list, which may be "None"; the Face slot is skipped
		// since it keeps a multi-selection in `currentIds` rather than `currentId`. `Random.Range`
		// with ints excludes the upper bound, so the index stays within 0 to Count-1.
		randomButton.onClick.AddListener(() =>
		{
			if(currentSelectedSlot.type == UIEquipmentPoint.SlotType.Face)
			{
				return;
			}

			int randomNumber = UnityEngine.Random.Range(0, listView.data.Count);
			listView.SelectItem(listView.data[randomNumber]);
			currentSelectedSlot.currentId = ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id;

            ListViewItemSelected();

			UpdateCurrentUnit();
		});

		// Non-face slots store the single chosen id; the Face slot syncs its id list with the
		// multi-selection, keeping colors already set for items that stay selected.
		listView.onItemSelected += (a) =>
		{
			if(currentSelectedSlot.type != UIEquipmentPoint.SlotType.Face)
			{
				currentSelectedSlot.currentId = ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id;
			}
			else
			{
				// `FirstOrDefault` on the tuple list returns the default `(0, null)` when an id is
				// absent, which is how a newly selected item is spotted and added with null
				// colors.
				var selected = Array.ConvertAll(listView.SelectedItemDatas, n => (EquipmentPanel.EquipmentPanelItemData)n);

                //add new selected items for tuple and add colors if they are toggled but not saved to tuple yet
                for (int i = 0; i < selected.Length; i++)
				{
					(int, SerializableColor[]) tuple = currentSelectedSlot.currentIds.FirstOrDefault(n => n.Item1 == selected[i].item.id);

                    if(tuple.Item1 == default && tuple.Item2 == default)
                    {
                        currentSelectedSlot.currentIds.Add((selected[i].item.id, null));
                    }
				}

                //remove old items in tuple list if they are not present in the selected array
                for (int i = currentSelectedSlot.currentIds.Count - 1; i >= 0; i--)
				{
					// Walks backward so `RemoveAt` does not shift entries not yet checked.
					if(selected.FirstOrDefault(n => n.item.id == currentSelectedSlot.currentIds[i].Item1) == null)
					{
						currentSelectedSlot.currentIds.RemoveAt(i);
					}
				}
			}

			ListViewItemSelected();
        };

		// The file browser calls this to get what to save; the unit takes its name from the chosen
		// file name without extension.
		Func<string, object> gatherSaveData = (path) =>
		{
			return GetCurrentCustomUnitData(Path.GetFileNameWithoutExtension(path));
        };

		// Both buttons share the browser panel, the folder under `persistentDataPath` and the data
		// callback; the first `Init` argument selects load or save mode, and `isLoadingPanel` is
		// set before the list is drawn so the create-new tile is shown only in save mode.
		loadButton.onClick.AddListener(() =>
		{			
			isLoadingPanel = true;
			DrawCustomUnitList();

			loadSavePanel.gameObject.SetActive(true);
			loadSavePanel.Init(true, Application.persistentDataPath + "/CustomUnits/", Application.persistentDataPath + "/CustomUnits/", gatherSaveData, null);
			loadSavePanel.headerText.text = "Load Custom Unit";
		});
        
		saveButton.onClick.AddListener(() =>
		{
			isLoadingPanel = false;
			DrawCustomUnitList();

			loadSavePanel.gameObject.SetActive(true);
			loadSavePanel.Init(false, Application.persistentDataPath + "/CustomUnits/", Application.persistentDataPath + "/CustomUnits/", gatherSaveData, null);
			loadSavePanel.headerText.text = "Save Custom Unit";
		});

		// The browser previews units with the blue icon, found by adding this suffix to the unit
		// name.
		loadSavePanel.isCustomUnitCreator = true;
		loadSavePanel.thumbnailAddition = "[Blue]";
		loadSavePanel.iconScale = 1.75f;

		hideIconsToggle.isOn = false;
		// Flips the tooltip text and shows or hides every slot marker.
		hideIconsToggle.onValueChanged.AddListener((a) =>
		{
			if (hideIconsToggle.isOn)
			{
				hideIconsToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Show equipment slots");
			}
			else
			{
				hideIconsToggle.GetComponent<TextTooltip>().SetTextAndUpdate("Hide equipment slots");
			}

			for (int i = 0; i < uiEquipmentPoints.Length; i++)
			{
				uiEquipmentPoints[i].uiRt.gameObject.SetActive(!hideIconsToggle.isOn);
			}
		});

		unitTypeSwitch.onValueChanged += () =>
		{
			UpdateCurrentUnit();
		};

		// The browser hands over the deserialized `CustomUnitData`, which is applied to the editor
		// before the panel closes.
		loadSavePanel.onFileLoaded += (path, data) =>
		{
			LoadCustomUnit((CustomUnitData)data);
			loadSavePanel.gameObject.SetActive(false);
		};

		// After the browser saves, this renders and writes the blue and red icon PNGs, resets the
		// editor and registers the unit; the handler itself writes only the icons.
		loadSavePanel.onFileSaved += (path, overwrite, data) =>
		{
			//create sprites
			Sprite newBlueIcon = null;
			Sprite newRedIcon = null;

			// Icon files are named after the file, e.g. "Knight.xml" gives "Knight[Blue].png" and
			// "Knight[Red].png".
			string name = Path.GetFileNameWithoutExtension(path);

			string savePath = GameManager.CustomUnitSavePath + name + "[Blue].png";
			newBlueIcon = CreateUnitIcon(((CustomUnitData)data).data, (CustomUnitData)data, Unit.UnitType.Blue);
			SaveIcon(savePath, newBlueIcon.texture);
            // Drops the browser's cached thumbnail for this path so it does not keep showing the
            // old image of an overwritten unit.
            if (UI_FileBrowser.Instance.thumbnailCache.ContainsKey(savePath))
            {
                UI_FileBrowser.Instance.thumbnailCache.Remove(savePath);
            }

            savePath = GameManager.CustomUnitSavePath + name + "[Red].png";
			newRedIcon = CreateUnitIcon(((CustomUnitData)data).data, (CustomUnitData)data, Unit.UnitType.Red);
			SaveIcon(savePath, newRedIcon.texture);
            if (UI_FileBrowser.Instance.thumbnailCache.ContainsKey(savePath))
            {
                UI_FileBrowser.Instance.thumbnailCache.Remove(savePath);
            }

            MessageSystem.Instance.ShowMessage("Saved unit \"" + name + "\"", 3);
			// The editor goes back to a blank unit after each save.
			ResetAll();

			loadSavePanel.gameObject.SetActive(false);
			UpdateCurrentUnit();

			//save to database
			UnitDatabase.UD_Unit newUnit = GameManager.unitDatabase.UD_UnitFromCustomUnitData((CustomUnitData)data);
			// The freshly rendered sprites are put on both the database entry and its
			// `customUnitData`, so lists can show them without reading the files.
			newUnit.blueIcon = newUnit.customUnitData.blueIcon = newBlueIcon;
			newUnit.redIcon = newUnit.customUnitData.redIcon = newRedIcon;

			// A new file is appended to both lists; an overwrite replaces the first non-workshop
			// entry with the same name in each, leaving workshop units with that name alone.
			if (!overwrite)
			{
				GameManager.unitDatabase.customUnits = GameManager.unitDatabase.customUnits.Concat(new UnitDatabase.UD_Unit[] { newUnit }).ToArray();
				customUnits.Add(newUnit);
				
				//Add to stack panel to save some memory and loading time
			}
			else
			{
				//Custom units
				for (int i = 0; i < customUnits.Count; i++)
				{
					if (!customUnits[i].isWorkshopUnit)
					{
						if (customUnits[i].name == name)
						{
							customUnits[i] = newUnit;
							break;
						}
					}
				}

				//Update database
				for (int i = 0; i < GameManager.unitDatabase.customUnits.Length; i++)
				{
					if (!GameManager.unitDatabase.customUnits[i].isWorkshopUnit)
					{
						if (GameManager.unitDatabase.customUnits[i].name == name)
						{
							GameManager.unitDatabase.customUnits[i] = newUnit;
							break;
						}
					}
				}
			}
		};

		// The search field starts hidden; the button toggles it and clears its text, which redraws
		// the list unfiltered.
		searchInputField.gameObject.SetActive(false);
		searchButton.onClick.AddListener(() =>
		{
			searchInputField.text = "";
			searchInputField.gameObject.SetActive(!searchInputField.gameObject.activeInHierarchy);
		});

		searchInputField.onValueChanged.AddListener((a) =>
		{
			DrawCustomUnitList();
		});

		steamWorkshopButton.onClick.AddListener(() =>
		{
			steamWorkshopPanel.gameObject.SetActive(true);
		});

		// Only flips the flag and arrow sprite; the open and close animation runs in `Update`.
		unitEquipmentFilterButton.onClick.AddListener(() =>
		{
			filterIsExpanded = !filterIsExpanded;
			unitEquipmentFilterImage.sprite = null;
			unitEquipmentFilterImage.sprite = filterIsExpanded ? unitEquipmentFilterUpSprite : unitEquipmentFilterDownSprite;
        });

		filterEraSelection.selection.onValueChanged += () =>
		{
			UpdateListViewData(true);
		};

		filterTypeSelection.onValueChanged += () =>
		{
			UpdateListViewData(true);
		};

		// The shown damage is weapon damage times the multiplier, so it is recalculated when the
		// multiplier changes.
		damageMultiplierSelection.onValueChanged += () =>
		{
			UpdateDamageAmountText(GetWeaponDamage(currentData.weaponId));
		};

		// Dual wielding is written into `currentData` when there is one and the unit is rebuilt;
		// `UpdateCurrentUnit` warns if the weapon is not a one-hand melee weapon.
		dualWieldingSelection.onValueChanged += () =>
		{
			if (currentData != null)
				currentData.dw = dualWieldingSelection.Index == 1;

			UpdateCurrentUnit();
		};

        // The color panel reports a channel index and color; it is written into the temp array of
        // the open slot, so the arrays must already exist, which `ListViewItemSelected` or
        // `LoadCustomUnit` ensure.
        clothingColorPanel.onColorChanged += (index, color) =>
        {
            if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Helmet)
            {
                helmetTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.ChestPlate)
            {
                chestPlateTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.ArmPlate)
            {
                upperArmPlateTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LowerArmPlate)
            {
                lowerArmPlateTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LegPlate)
            {
                upperLegPlateTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LowerLegPlate)
            {
                lowerLegPlateTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.BodyClothing)
            {
                bcTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LegClothing)
            {
                lcTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Shoes)
            {
                fcTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Glove)
            {
                gcTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Backpack)
            {
                bpTempC[index] = color;
            }
            else if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Face)
            {
                // The tuple is a value copy, so after changing its color array it is stored back
                // at `currentFaceColorIndex`.
                var tuple = currentSelectedSlot.currentIds[currentFaceColorIndex];
                tuple.Item2[index] = color;

                currentSelectedSlot.currentIds[currentFaceColorIndex] = tuple;
            }
            
            UpdateCurrentUnit();
        };

        attachmentPanel.onAttachmentChanged += () =>
        {
            UpdateCurrentUnit();
        };

        // Scaling is applied only to a unit on foot without a siege weapon; `UpdateCurrentUnit`
        // keeps the same rule.
        unitScaleSlider.onValueChanged.AddListener((a) =>
		{
			if (currentUnit != null && !currentData.useHorse && !currentData.useElephant && currentData.siegeWeaponPrefab <= 0)
			{
				currentUnit.transform.localScale = new Vector3(unitScaleSlider.value, unitScaleSlider.value, unitScaleSlider.value);
			}
		});

		// The minimum attack distance can only be edited while its toggle is on.
		useMinAttackDistanceToggle.onValueChanged.AddListener((r) =>
		{
			minAttackDistanceSelection.Interactable = useMinAttackDistanceToggle.isOn;
		});
		useMinAttackDistanceToggle.isOn = false;

		// The save-name panel and both flyouts start closed.
		enterSaveNamePanel.SetActive(false);

		//reset panels
		unitSettingsPanel.GetComponent<UI_Flyout>().FlyOut();
		unitEquipmentPanel.GetComponent<UI_Flyout>().FlyOut();

		//correct the user input
		enterSaveNameInputField.onValidateInput += (string text, int charIndex, char addedChar) =>
		{
			// Characters outside `UI_FileBrowser.allowedFileSystemChars` are rejected by returning
			// '\0', which the input field treats as "do not add"; the same list is used to clean
			// names in `UpdateCustomUnitFormat`.
			if ((Array.IndexOf(UI_FileBrowser.allowedFileSystemChars, addedChar) != -1))
			{
				return addedChar;
			}

			return '\0';
		};

		// Start from a blank unit with default ranges.
		ResetAll();

		// Workshop units are left out so this editor only lists, overwrites and deletes units
		// saved locally.
		for (int i = 0; i < GameManager.unitDatabase.customUnits.Length; i++)
		{
			if (!GameManager.unitDatabase.customUnits[i].isWorkshopUnit)
			{
				customUnits.Add(GameManager.unitDatabase.customUnits[i]);
			}
		}
	}

	/// <summary>
	/// Each time the editor is shown the search starts hidden and empty.
	/// </summary>
	private void OnEnable()
	{
		searchInputField.gameObject.SetActive(false);
		searchInputField.text = "";
	}

	/// <summary>
	/// Animates the equipment panel height, keeps slot markers over their bones with nearer markers
	/// drawn on top, and sizes the attack range projector.
	/// </summary>
	private void Update()
	{
		//Filter panel close animation

		const float defaultFilterPanelHeight = 500;
        float filterPanelStartHeight = defaultFilterPanelHeight;
        // The closed height is the parent height minus the filter input's distance from the top,
        // half its height and a 15 margin; parent 900, input at y -60, height 40 gives 900 - 60 -
        // 20 - 15 = 805. The open height subtracts the filter panel height from that.
        filterPanelStartHeight = (equipmentPanelRt.parent as RectTransform).rect.height - Mathf.Abs(unitEquipmentFilter.GetComponent<RectTransform>().anchoredPosition.y) - (unitEquipmentFilter.GetComponent<RectTransform>().rect.height * 0.5f) - 15;
        float filterPanelOpenHeight = filterPanelStartHeight - filterRt.rect.height;

        // A lerp factor of deltaTime times 10 closes about a sixth of the gap per frame at 60 fps.
        // The y position is half the height, so the panel grows from one edge.
        equipmentPanelRt.sizeDelta = Vector2.Lerp(equipmentPanelRt.sizeDelta, new Vector2(equipmentPanelRt.sizeDelta.x, filterIsExpanded ? filterPanelOpenHeight : filterPanelStartHeight), Time.deltaTime * 10);
		equipmentPanelRt.anchoredPosition = Vector2.Lerp(equipmentPanelRt.anchoredPosition, new Vector2(equipmentPanelRt.anchoredPosition.x, (filterIsExpanded ? filterPanelOpenHeight : filterPanelStartHeight) * 0.5f), Time.deltaTime * 10);
		filterRt.gameObject.SetActive(filterIsExpanded);

		//Other stuff
		float scale = unitScaleSlider.value;

		(Transform, float)[] arr = new (Transform, float)[uiEquipmentPoints.Length];
        // Skipped for the frame right after a respawn.
        if (currentCustomUnit != null && !uiEquipmentPointFrameSkip)
		{
			for (int i = 0; i < uiEquipmentPoints.Length; i++)
			{
				Transform bone = UnitArmorizer.GetBone(currentCustomUnit.gameObject, uiEquipmentPoints[i].boneName);

				if (bone != null)
				{
					// The bone offset is turned into world space and scaled with the unit when the
					// slot asks for it; the viewport point, 0 to 1 on each axis, is multiplied by
					// this panel's size to get the marker position.
					Vector3 screenPoint = Camera.main.WorldToViewportPoint(bone.transform.position + bone.transform.TransformDirection(uiEquipmentPoints[i].boneOffset) * (uiEquipmentPoints[i].scaleWithSize ? scale : 1));
					uiEquipmentPoints[i].uiRt.anchoredPosition3D = new Vector3((screenPoint.x * thisRt.sizeDelta.x), (screenPoint.y * thisRt.sizeDelta.y), screenPoint.z);
					arr[i] = (uiEquipmentPoints[i].uiRt.transform, screenPoint.z);
				}
			}
			// Markers are sorted nearest first and each is moved to the front of the sibling list,
			// so the farthest ends up first and is drawn underneath the nearer ones. Slots whose
			// bone was missing keep a null transform and are skipped.
			arr.Where(n => n.Item1 != null).OrderBy(n => n.Item2).ToList().ForEach(n => n.Item1.SetAsFirstSibling());
		}

		// The skip only lasts one frame.
		uiEquipmentPointFrameSkip = false;

		// The projector circle's radius follows the attack distance, and its line width shrinks
		// inversely so the ring stays thin: distance 2 gives a `_Width` of 0.03.
		attackRangeProjector.orthographicSize = attackDistanceSelection.Value;
		attackRangeProjector.material.SetFloat("_Width", 0.06f / attackDistanceSelection.Value);
	}

	/// <summary>
	/// Builds the equipment list for `currentSelectedSlot` from the database, filtered by the unit
	/// mode and by the search, era and type filters. With `filterChanged` false the first entry is
	/// selected; with it true, the slot's current item is reselected.
	/// </summary>
	void UpdateListViewData(bool filterChanged = false)
	{
		//Add "None" object in front
		EquipmentDatabase.ED_Object[] noneObject = new EquipmentDatabase.ED_Object[]
		{
			new EquipmentDatabase.ED_Object()
			{
				era = Unit.UnitEra.All,
				description = "",
				icon = GameManager.ResourceReferences.uiNoneSprite,
				id = -1,
				name = "None",
				prefab = null
			}
		};

		// On a fresh list the view is first reset to only the "None" entry before the real list is
		// set.
		if (!filterChanged)
			listView.SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(noneObject));

		listView.multiselect = false;

		//Get unit mode
		bool z = zombieToggleSelection.Index == 1 || zombieToggleSelection.Index == 2;
		// Same mode mapping as elsewhere: index 1 or 2 is zombie, 3 skeleton.
		bool sk = zombieToggleSelection.Index == 3;

        //Get filtered list
        IEnumerable<EquipmentDatabase.ED_Object> list = null;
		if (currentSelectedSlot != null)
		{
			switch (currentSelectedSlot.type)
			{
				case UIEquipmentPoint.SlotType.Weapon:
					// Weapons need a prefab without `AdvancedWeapon`; zombies and skeletons may
					// only use prefabs with `AncientWeapon`.
					list = GameManager.equipmentDatabase.objects.Where(n => (!n.hide && (n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon || n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon)) && (!z || (n.prefab != null && n.prefab.GetComponent<AncientWeapon>() != null)) && (n.prefab != null && n.prefab.GetComponent<AdvancedWeapon>() == null));

					// Skeletons are further limited to weapons whose animation type is in
					// `allowedSkeletonTypes`; entries without a `Weapon` component are dropped.
					if (sk)
						list = list.Where(n =>
						{
							Weapon w;
							if (n.prefab != null)
                                if ((w = n.prefab.GetComponent<Weapon>()) != null)
                                    return Array.IndexOf(allowedSkeletonTypes, w.type) != -1;

							return false;
						});
					break;
				case UIEquipmentPoint.SlotType.Shield:
					// Zombies get an empty shield list; skeletons still see shields.
					list = GameManager.equipmentDatabase.objects.Where(n => (!n.hide && (n.type == EquipmentDatabase.EquipmentType.Shield) && !z));
					break;

				case UIEquipmentPoint.SlotType.Helmet:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.Helmet);
					break;

				case UIEquipmentPoint.SlotType.ChestPlate:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.ChestPlate);
					break;

				case UIEquipmentPoint.SlotType.ArmPlate:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.ArmPlate);
					break;

				case UIEquipmentPoint.SlotType.BodyClothing:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.UpperBodyClothing);
					break;

				case UIEquipmentPoint.SlotType.LegClothing:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.TrowsersClothing);
					break;

				case UIEquipmentPoint.SlotType.Animal:
					// Mounts are not in the database; these two entries use ids 1 and 2, the
					// values `currentId` and `useHorse` or `useElephant` are tied to.
					list = new EquipmentDatabase.ED_Object[] { new EquipmentDatabase.ED_Object() { name = "Horse", id = 1 }, new EquipmentDatabase.ED_Object() { name = "Elephant", id = 2 } };
					break;

				case UIEquipmentPoint.SlotType.SiegeWeapon:
					List<EquipmentDatabase.ED_Object> siegeWeaponObjectList = new List<EquipmentDatabase.ED_Object>();
					// Siege weapons are counted from index 1 until `GetSiegeWeapon` returns null,
					// so their ids start at 1 and 0 never names one.
					for (int i = 1; EquipmentPanel.GetSiegeWeapon(i) != null; i++)
					{
						siegeWeaponObjectList.Add(new EquipmentDatabase.ED_Object() { name = EquipmentPanel.GetSiegeWeaponName(i), id = i });
					}

					list = siegeWeaponObjectList;
					break;

				case UIEquipmentPoint.SlotType.Shoes:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.ShoesClothing);
					break;

				case UIEquipmentPoint.SlotType.Face:
					// Only the Face slot allows several selections, and its list gets no "None"
					// entry.
					listView.multiselect = true;
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.FaceDecoration);
					break;

				case UIEquipmentPoint.SlotType.LowerArmPlate:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.ArmPlate);
					break;

				case UIEquipmentPoint.SlotType.LegPlate:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.LegPlate);
					break;

				case UIEquipmentPoint.SlotType.LowerLegPlate:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.LegPlate);
					break;

				case UIEquipmentPoint.SlotType.Glove:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.Glove);
					break;

				case UIEquipmentPoint.SlotType.Backpack:
					list = GameManager.equipmentDatabase.objects.Where(n => !n.hide && n.type == EquipmentDatabase.EquipmentType.Backpack);
					break;
			}
		}

        //And finally add item
        if (currentSelectedSlot == null || currentSelectedSlot.type != UIEquipmentPoint.SlotType.Face)
		{
			// Every other slot, including when no slot is open, gets "None" with id -1 first; an
			// empty or null list leaves just "None".
			list = noneObject.Concat(list == null || list.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : list);
		}

		// The weapon id passed here is kept through every filter.
		FilterEquipmentEntries(unitEquipmentFilter.text, ref list, (currentData != null) ? currentData.weaponId : -1);
		listView.SetData(EquipmentPanel.GetListViewDataFromDatabaseObjects(list));

		// With `currentData` null, during a load, the first entry is selected instead of looking
		// up current ids.
		if (!filterChanged || currentData == null)
		{
			listView.SelectItem(listView.data[0]);
		}
		else
		{
			if (currentSelectedSlot != null)
			{
				switch (currentSelectedSlot.type)
				{
					case UIEquipmentPoint.SlotType.Settings:
						break;
					case UIEquipmentPoint.SlotType.Weapon:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.weaponId));
						break;
					case UIEquipmentPoint.SlotType.Shield:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.shieldId));
						break;
					case UIEquipmentPoint.SlotType.Helmet:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.helmetId));
						break;
					case UIEquipmentPoint.SlotType.ChestPlate:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.chestPlateId));
						break;
					case UIEquipmentPoint.SlotType.ArmPlate:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.armPlateId));
						break;
					case UIEquipmentPoint.SlotType.BodyClothing:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.bodyClothingId));
						break;
					case UIEquipmentPoint.SlotType.LegClothing:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.legClothingId));
						break;
					case UIEquipmentPoint.SlotType.Animal:

						if (currentData.useHorse)
						{
							listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == 1));
						}
						else if (currentData.useElephant)
						{
							listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == 2));
						}
						else
						{
							listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == 0));
						}

						break;

					case UIEquipmentPoint.SlotType.SiegeWeapon:
						// `siegeWeaponPrefab` 0 means no siege weapon, which the list shows as
						// "None" with id -1.
						int id = currentData.siegeWeaponPrefab;
						if (id == 0)
						{
							id = -1;
						}

						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == id));
						break;

					case UIEquipmentPoint.SlotType.Shoes:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.feetClothingId));
						break;

					case UIEquipmentPoint.SlotType.Face:
						// Selects every list entry whose id is among the saved face equipments; a
						// null array passes null to `SelectItems`.
						listView.SelectItems(currentData.faceEquipments != null ? listView.data.Where(n => currentData.faceEquipments.FirstOrDefault(k => k.id == ((EquipmentPanel.EquipmentPanelItemData)n).item.id) != null).ToArray() : null);
						break;

					case UIEquipmentPoint.SlotType.LowerArmPlate:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.lowerArmPlateId));
						break;
					case UIEquipmentPoint.SlotType.LegPlate:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.legPlateId));
						break;
					case UIEquipmentPoint.SlotType.LowerLegPlate:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.lowerLegPlateId));
						break;
					case UIEquipmentPoint.SlotType.Glove:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.gloveClothingId));
						break;
					case UIEquipmentPoint.SlotType.Backpack:
						listView.SelectItem(listView.data.FirstOrDefault(n => ((EquipmentPanel.EquipmentPanelItemData)n).item.id == currentData.backpackClothingId));
						break;
				}
			}
		}
	}

	/// <summary>
	/// Shows or hides slot markers for the unit mode: normal mode shows all, skeletons lose armor,
	/// clothing, glove and face slots, and both zombie and skeleton modes lose Animal and
	/// SiegeWeapon.
	/// </summary>
	void UpdateEquipmentPoints()
	{
		bool z = zombieToggleSelection.Index == 1 || zombieToggleSelection.Index == 2;
		bool sk = zombieToggleSelection.Index == 3;

		for (int i = 0; i < uiEquipmentPoints.Length; i++)
		{
			// Markers are switched back on only in normal mode; the zombie and skeleton branches
			// only hide.
			if (!sk && !z)
			{
				uiEquipmentPoints[i].uiRt.gameObject.SetActive(true);
			}

			// Skeleton keeps only Weapon, Shield, Backpack and Settings markers visible.
			if (sk)
			{
				if (uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.Helmet ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.ChestPlate ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.ArmPlate ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.LowerArmPlate ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.LegPlate ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.LowerLegPlate ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.Glove ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.BodyClothing ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.LegClothing ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.Shoes ||
					uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.Face)
				{
					uiEquipmentPoints[i].uiRt.gameObject.SetActive(false);
				}
			}

			if (sk || z)
			{
				if (uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.Animal || uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.SiegeWeapon)
				{
					uiEquipmentPoints[i].uiRt.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Clears selections the current mode cannot use; normal mode returns straight away.
	/// </summary>
	void ValidateEquipment()
	{
		bool z = zombieToggleSelection.Index == 1 || zombieToggleSelection.Index == 2;
		bool sk = zombieToggleSelection.Index == 3;

		if (!z && !sk)
			return;

		//Remove ranged weapon on zombie or skeleton
		EquipmentDatabase.ED_Object weapon = GameManager.equipmentDatabase.GetEquipment(GetSelectedId(UIEquipmentPoint.SlotType.Weapon));

		// Ranged weapons, mounts and siege weapons are removed for zombies and skeletons.
		if (z || sk)
		{
			if (weapon != null)
			{
				if (weapon.prefab != null && weapon.prefab.GetComponent<ModernWeapon>() != null)
				{
					SetSelectedId(UIEquipmentPoint.SlotType.Weapon, -1);
				}
			}

			SetSelectedId(UIEquipmentPoint.SlotType.Animal, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.SiegeWeapon, -1);
		}

		//Remove everything but weapon on skeleton
		if (sk)
		{
			// Skeletons lose every armor, clothing and face item; weapon, shield and backpack
			// stay.
			SetSelectedId(UIEquipmentPoint.SlotType.Helmet, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.ChestPlate, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.ArmPlate, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.LowerArmPlate, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.LegPlate, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.LowerLegPlate, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.BodyClothing, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.LegClothing, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.Face, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.Glove, -1);
			SetSelectedId(UIEquipmentPoint.SlotType.Shoes, -1);
        }
	}

	/// <summary>
	/// Narrows the list by search text, era and weapon kind. Entries named "None" and the entry
	/// with `currentId` always survive, so the current item stays selectable under any filter.
	/// </summary>
	void FilterEquipmentEntries(string searchString, ref IEnumerable<EquipmentDatabase.ED_Object> list, int currentId)
	{
		searchString = searchString.ToLower();
        Unit.UnitEra selectedEra = filterEraSelection.GetEnumValue<Unit.UnitEra>();

		// Search is a case-insensitive substring match on the name; an empty string matches every
		// name.
		list = list.Where(n => n.name == "None" || (currentData != null && n.id == currentId) || n.name.ToLower().Contains(searchString.ToLower()));

		if (selectedEra != Unit.UnitEra.All)
		{
			// With era All the era filter is skipped.
			list = list.Where(n => n.name == "None" || n.era == selectedEra || n.id == currentId);
		}

		if (filterTypeSelection.Index != 0)
		{
			// Type filter indices: 1 ranged, 2 ancient, 3 ancient weapons that cut body parts, 4
			// ancient weapons that don't.
			switch (filterTypeSelection.Index)
			{
				case 0:
					break;
				case 1:
					list = list.Where(n => n.name == "None" || n.id == currentId || (n.prefab != null && n.prefab.GetComponent<ModernWeapon>() != null));
					break;
				case 2:
					list = list.Where(n => n.name == "None" || n.id == currentId || (n.prefab != null && n.prefab.GetComponent<AncientWeapon>() != null));
					break;
				case 3:
					list = list.Where(n => n.name == "None" || n.id == currentId || (n.prefab != null && n.prefab.GetComponent<AncientWeapon>() != null && n.prefab.GetComponent<AncientWeapon>().cutBodyParts));
					break;
				case 4:
					list = list.Where(n => n.name == "None" || n.id == currentId || (n.prefab != null && n.prefab.GetComponent<AncientWeapon>() != null && !n.prefab.GetComponent<AncientWeapon>().cutBodyParts));
					break;
				default:
					print("Missing switch label!");
					break;
			}
		}
	}

    /// <summary>
    /// Applies the effects of a new list selection: loads default colors for a newly picked armor
    /// or clothing item, fills missing face colors, copies mount and siege choices into
    /// `currentData`, then rebuilds the unit and adjusts the UI ranges.
    /// </summary>
    void ListViewItemSelected()
    {
        // Picking a real item (id above 0) replaces that slot's colors with the prefab's defaults,
        // dropping any custom colors; "None" (-1) leaves the old array in place.
        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Helmet && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			helmetTempC = SerializableColor.ArrayFromArmor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<Armor>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.ChestPlate && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			chestPlateTempC = SerializableColor.ArrayFromArmor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<Armor>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.ArmPlate && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			upperArmPlateTempC = SerializableColor.ArrayFromArmor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<Armor>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LowerArmPlate && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			lowerArmPlateTempC = SerializableColor.ArrayFromArmor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<Armor>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LegPlate && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			upperLegPlateTempC = SerializableColor.ArrayFromArmor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<Armor>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LowerLegPlate && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			lowerLegPlateTempC = SerializableColor.ArrayFromArmor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<Armor>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.BodyClothing && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			bcTempC = SerializableColor.CreateArrayFromColor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<ClothingSet>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.LegClothing && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			lcTempC = SerializableColor.CreateArrayFromColor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<ClothingSet>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Shoes && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			fcTempC = SerializableColor.CreateArrayFromColor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<ClothingSet>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Glove && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			gcTempC = SerializableColor.CreateArrayFromColor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<ClothingSet>().defaultColors);
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Backpack && ((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id > 0)
        {
			bpTempC = SerializableColor.CreateArrayFromColor(GameManager.equipmentDatabase.GetPrefab(((EquipmentPanel.EquipmentPanelItemData)listView.SelectedItemData).item.id).GetComponent<ClothingSet>().defaultColors);
        }

        // Face items added by `onItemSelected` have null colors; each gets its prefab's default
        // colors, while items that already had colors keep them.
        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Face && currentSelectedSlot.currentIds != null)
        {
			for (int i = 0; i < currentSelectedSlot.currentIds.Count; i++)
			{
				if(currentSelectedSlot.currentIds[i].Item2 == default)
                {
					var t = currentSelectedSlot.currentIds[i];
					t.Item2 = SerializableColor.CreateArrayFromColor(GameManager.equipmentDatabase.GetPrefab(currentSelectedSlot.currentIds[i].Item1).GetComponent<ClothingSet>().defaultColors);
					currentSelectedSlot.currentIds[i] = t;
                }
			}
        }

        // Mount and siege choices also go straight into `currentData` so `UpdateUI` sees them.
        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.Animal)
        {
            currentData.useHorse = GetSelectedId(UIEquipmentPoint.SlotType.Animal) == 1;
            currentData.useElephant = GetSelectedId(UIEquipmentPoint.SlotType.Animal) == 2;
        }

        if (currentSelectedSlot.type == UIEquipmentPoint.SlotType.SiegeWeapon)
        {
            currentData.siegeWeaponPrefab = GetSelectedId(UIEquipmentPoint.SlotType.SiegeWeapon);
        }

        // `UpdateCurrentUnit` replaces `currentData`, so `UpdateUI` must run after it to see the
        // new weapon.
        UpdateCurrentUnit();

        if (currentUnit != null)
        {
            UpdateUI(currentData);
        }
    }

	/// <summary>
	/// Destroys the preview unit and spawns a new one from the skeleton or default prefab, pointing
	/// the camera and `currentUnitRenderer` at it.
	/// </summary>
	void RespawnUnit()
	{
		Destroy(currentUnit);

		// The skeleton prefab already carries a `CustomUnit`; the default prefab gets one added.
		if (zombieToggleSelection.Index == 3)
		{
			currentUnit = Instantiate(skeletonUnitPrefab);
			currentUnit.GetComponent<Unit>().unitType = (unitTypeSwitch.Index == 0) ? Unit.UnitType.Blue : Unit.UnitType.Red;
			currentUnit.GetComponent<MaterialChanger>().AdjustMaterials(currentUnit.GetComponent<Unit>().unitType);
			currentCustomUnit = currentUnit.GetComponent<CustomUnit>();
		}
		else
		{
			currentUnit = Instantiate(defaultUnitPrefab);
			// Zombie modes use team None; normal mode uses blue or red from the team switch.
			currentUnit.GetComponent<Unit>().unitType = (zombieToggleSelection.Index == 0) ? ((unitTypeSwitch.Index == 0) ? Unit.UnitType.Blue : Unit.UnitType.Red) : Unit.UnitType.None;
			currentCustomUnit = currentUnit.AddComponent<CustomUnit>();
		}

		currentUnitRenderer = currentUnit.GetComponent<CharacterBodyParts>().combinedRenderer;
		Camera.main.GetComponent<OrbitCamera>().target = currentUnit.transform;

		// `Start` is called here so the component's setup has run before `UpdateCurrentUnit` gives
		// it data and armorizes the unit.
		if (currentUnit.GetComponent<CustomUnit>())
		{
			currentUnit.GetComponent<CustomUnit>().Start();
		}
	}

	/// <summary>
	/// Rebuilds the preview from the slots, colors and settings: respawns the unit, builds a new
	/// `currentData`, attaches a `CustomUnitData`, armorizes, scales and recolors it, then
	/// refreshes the damage text.
	/// </summary>
	void UpdateCurrentUnit()
	{
		RespawnUnit();

		// The unit is armorized at scale 1 and scaled only afterwards.
		currentUnit.transform.localScale = new Vector3(1, 1, 1);

		// Each id comes from `GetSelectedId`, so an empty slot becomes -1.
		currentData = new UnitEquipment.UnitEquipmentData(
			GetSelectedId(UIEquipmentPoint.SlotType.Weapon),
			GetSelectedId(UIEquipmentPoint.SlotType.Shield),
			GetSelectedId(UIEquipmentPoint.SlotType.Helmet),
			GetSelectedId(UIEquipmentPoint.SlotType.ChestPlate),
			GetSelectedId(UIEquipmentPoint.SlotType.ArmPlate),
			GetSelectedId(UIEquipmentPoint.SlotType.LowerArmPlate),
			GetSelectedId(UIEquipmentPoint.SlotType.LegPlate),
			GetSelectedId(UIEquipmentPoint.SlotType.LowerLegPlate),
			GetSelectedId(UIEquipmentPoint.SlotType.BodyClothing),
			GetSelectedId(UIEquipmentPoint.SlotType.LegClothing),
			GetSelectedId(UIEquipmentPoint.SlotType.Shoes),
			GetFaceEquipments(),
			GetSelectedId(UIEquipmentPoint.SlotType.Glove),
			GetSelectedId(UIEquipmentPoint.SlotType.Backpack));

		currentData.useHorse = GetSelectedId(UIEquipmentPoint.SlotType.Animal) == 1;
		currentData.useElephant = GetSelectedId(UIEquipmentPoint.SlotType.Animal) == 2;

		currentData.siegeWeaponPrefab = GetSelectedId(UIEquipmentPoint.SlotType.SiegeWeapon);
		currentData.dw = dualWieldingSelection.Index == 1;

		// The camera and slot markers skip a frame while the new unit settles.
		uiEquipmentPointFrameSkip = true;
		Camera.main.GetComponent<OrbitCamera>().SkipOneFrame();

		currentUnit.GetComponent<UnitEquipment>().data = currentData;

		// `tempData.data` is the same object as `currentData`, so the armor colors set below end
		// up in `currentData` too.
		CustomUnitData tempData = new CustomUnitData();
		tempData.data = currentData;
		tempData.zombieMode = (CustomUnitData.UnitMode)zombieToggleSelection.Index;
		tempData.data.helmetColors = helmetTempC;
		tempData.data.chestPlateColors = chestPlateTempC;
		tempData.data.armPlateColors = upperArmPlateTempC;
		tempData.data.lowerArmPlateColors = lowerArmPlateTempC;
		tempData.data.legPlateColors = upperLegPlateTempC;
		tempData.data.lowerLegPlateColors = lowerLegPlateTempC;
        tempData.bcColors = bcTempC;
        tempData.lcColors = lcTempC;
        tempData.fcColors = fcTempC;
        tempData.gcColors = gcTempC;
        tempData.bpColors = bpTempC;
        tempData.primaryAttachmentData = (TupleInt6)attachmentPanel.CurrentPrimaryData;

		currentUnit.GetComponent<CustomUnit>().data = tempData;

		UnitArmorizer.ArmorizeUnit(currentUnit);

		// Mounted units and siege units are not scaled by the slider.
		if (!currentData.useHorse && !currentData.useElephant && currentData.siegeWeaponPrefab <= 0)
		{
			currentUnit.transform.localScale = new Vector3(unitScaleSlider.value, unitScaleSlider.value, unitScaleSlider.value);
		}

		//Update idle animation in case unit is sitting
		currentUnit.GetComponent<Unit>().unitType = (tempData.zombieMode == CustomUnitData.UnitMode.Default || tempData.zombieMode == CustomUnitData.UnitMode.Skeleton) ? Unit.UnitType.None : Unit.UnitType.Blue;

		// Runs later through `SuperInvoke`: the unit is put back at the origin and raised by the
		// mount's or siege weapon's height difference, with that component disabled so it does not
		// move the preview; a unit without a mount gets its sitting flag cleared.
		this.SuperInvoke(() =>
		{
			currentCustomUnit.transform.position = new Vector3(0, 0, 0);

			Animal a = currentCustomUnit.GetComponentInChildren<Animal>();
            SiegeWeapon s = currentCustomUnit.GetComponentInChildren<SiegeWeapon>();

            if (a != null)
			{
				a.enabled = false;
				currentCustomUnit.transform.position = new Vector3(currentCustomUnit.transform.position.x, a.GetHeightDifference(), currentCustomUnit.transform.position.z);
			}
			else
			{
				currentCustomUnit.GetComponent<Animator>().SetBool("IsSitting", false);
			}

			if (s != null)
			{
				s.enabled = false;
				currentCustomUnit.transform.position = new Vector3(currentCustomUnit.transform.position.x, s.GetHeightDifference(), currentCustomUnit.transform.position.z);
			}
		}, 1);

		//Update Visuals
		if (tempData.zombieMode == CustomUnitData.UnitMode.Default || tempData.zombieMode == CustomUnitData.UnitMode.Feral)
		{
			// The skeleton mode is not recolored here and keeps its prefab's material.
			currentUnitRenderer.sharedMaterial = GameManager.ZombieUnitMaterial;
		}
		else if (tempData.zombieMode == CustomUnitData.UnitMode.None)
		{
			currentUnitRenderer.sharedMaterial = (unitTypeSwitch.Index == 0) ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
		}

		//Update texts based on current unit
		if (currentData.dw)
		{
			// Only a warning is shown; dual wielding stays set.
			EquipmentDatabase.ED_Object weapon = GameManager.equipmentDatabase.GetEquipment(currentData.weaponId);
			if (weapon != null)
			{
				if (weapon.prefab != null && weapon.prefab.GetComponent<Weapon>() != null && weapon.prefab.GetComponent<Weapon>().type != Weapon.WeaponAnimationType.OneHandMeleeWeapon)
				{
					MessageSystem.Instance.ShowMessage("Dual wielding is not supported for this weapon!", 3);
				}
			}
		}

		// Failures while computing damage are swallowed and the text keeps its old value.
		try
		{
			UpdateDamageAmountText(GetWeaponDamage(currentData.weaponId));
		}
		catch
		{
		}
	}

	/// <summary>
	/// Weapon damage times the multiplier, rounded: 40 damage at 1.25 shows "50".
	/// </summary>
	void UpdateDamageAmountText(float weaponDamage)
	{
		actualDamageAmountText.text = Mathf.RoundToInt(weaponDamage * damageMultiplierSelection.Value).ToString();
	}

	/// <summary>
	/// Returns the id of the first slot with this type, or -1 when no slot of that type exists.
	/// </summary>
	int GetSelectedId(UIEquipmentPoint.SlotType type)
	{
		for (int i = 0; i < uiEquipmentPoints.Length; i++)
		{
			if (uiEquipmentPoints[i].type == type)
			{
				return uiEquipmentPoints[i].currentId;
			}
		}

		return -1;
	}

	/// <summary>
	/// Builds face equipment entries from every Face slot's id list, each marked as enabled and
	/// carrying its colors, which may be null.
	/// </summary>
	UnitEquipment.UnitEquipmentData.FaceEquipment[] GetFaceEquipments()
	{
		List<UnitEquipment.UnitEquipmentData.FaceEquipment> faceEquipments = new List<UnitEquipment.UnitEquipmentData.FaceEquipment>();

		for (int i = 0; i < uiEquipmentPoints.Length; i++)
		{
			if (uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.Face)
			{
				for (int j = 0; j < uiEquipmentPoints[i].currentIds.Count; j++)
				{
					faceEquipments.Add(new UnitEquipment.UnitEquipmentData.FaceEquipment(uiEquipmentPoints[i].currentIds[j].Item1, true, uiEquipmentPoints[i].currentIds[j].Item2));
				}
			}
		}

		return faceEquipments.ToArray();
	}

	/// <summary>
	/// Sets only the first slot of this type; no slot of that type means nothing happens.
	/// </summary>
	void SetSelectedId(UIEquipmentPoint.SlotType type, int id)
	{
		for (int i = 0; i < uiEquipmentPoints.Length; i++)
		{
			if (uiEquipmentPoints[i].type == type)
			{
				uiEquipmentPoints[i].currentId = id;
				return;
			}
		}
	}

	/// <summary>
	/// Replaces the Face slot's id list with the saved entries; a null array leaves it empty.
	/// </summary>
	void SetFaceEquipments(UnitEquipment.UnitEquipmentData.FaceEquipment[] equipments)
	{
		for (int i = 0; i < uiEquipmentPoints.Length; i++)
		{
			if (uiEquipmentPoints[i].type == UIEquipmentPoint.SlotType.Face)
			{
				uiEquipmentPoints[i].currentIds.Clear();

				if (equipments == null)
				{
					return;
				}

				for (int j = 0; j < equipments.Length; j++)
				{
					uiEquipmentPoints[i].currentIds.Add((equipments[j].id, equipments[j].colors));
				}
			}
		}
	}

	/// <summary>
	/// Damage shown for a weapon id: 0 for no weapon or no prefab, the bullet damage for ranged
	/// weapons, the weapon's own damage for ancient ones.
	/// </summary>
	float GetWeaponDamage(int weaponId)
	{
		EquipmentDatabase.ED_Object eo = GameManager.equipmentDatabase.GetEquipment(weaponId);
		if (eo == null || eo.prefab == null)
		{
			return 0;
		}

		// The bullet comes from the attachment data on the preview unit; a bullet with damage 0
		// falls back to the default bullet for the weapon's caliber.
		if (eo.prefab.GetComponent<ModernWeapon>() != null)
		{
			Bullet b = GameManager.bulletDatabase.GetBulletStruct(currentCustomUnit.data.primaryAttachmentData.item6);

			if (b.damage == 0)
			{
				b = GameManager.bulletDatabase.GetDefaultBulletStruct(eo.prefab.GetComponent<ModernWeapon>().realCaliber);
			}

			return b.damage;
		}
		else if (eo.prefab.GetComponent<AncientWeapon>() != null)
		{
			return eo.prefab.GetComponent<AncientWeapon>().damage;
		}

		return 0;
	}

	/// <summary>
	/// Reads every XML file in the save folder as a coroutine: each file, XML or not, yields
	/// progress `current / amount` with a null list, and the last yield is 1 with all units read.
	/// With 12 files, after the third it yields 0.25.
	/// </summary>
	public static IEnumerator<(float, List<CustomUnitData>)> LoadAllCustomUnits()
	{
		List<CustomUnitData> units = new List<CustomUnitData>();
		
		string[] filePaths = null;

		// A failure listing the folder logs an error and ends with no final yield, as does a
		// missing folder, so callers must cope with never getting a list.
		try
		{
			if (Directory.Exists(GameManager.CustomUnitSavePath))
			{
				filePaths = Directory.GetFiles(GameManager.CustomUnitSavePath);
			}
		}
		catch
		{
			Debug.LogError("Could not load available custom unit files!");
			yield break;
		}

		if (filePaths == null)
		{
			yield break;
		}

		float amount = filePaths.Length;
		int current = 0;

		foreach (string tempPath in filePaths)
		{
			// Any path containing ".xml" is read; a file that fails to parse is printed and
			// skipped without stopping the rest.
			if (tempPath.Contains(".xml"))
			{
				try
				{
					CustomUnitData newData = null;
					//try to read xml and store data in temp script
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomUnitData));
					using (StreamReader streamReader = new StreamReader(tempPath))
					{
						newData = (CustomUnitData)xmlSerializer.Deserialize(streamReader);
					}

					//Fix name and icon if everything is ok
					newData.name = Path.GetFileNameWithoutExtension(tempPath);

					// Icons are loaded from the save folder using the name just taken from the
					// file name.
					newData.LoadIcons();
					units.Add(newData);
				}
				catch (Exception e)
				{
					print(e.Message + e.StackTrace);
				}
			}

			current++;
			yield return ((float)current / amount, null);
		}

		yield return (1, units);
	}

	/// <summary>
	/// Renames each saved XML file to its stored unit name with disallowed characters turned into
	/// '_', moving old "CustomUnit_"-prefixed icons along; it reports progress like
	/// `LoadAllCustomUnits`.
	/// </summary>
	public static IEnumerator<float> UpdateCustomUnitFormat()
	{
		string[] filePaths = null;

		try
		{
			if (Directory.Exists(GameManager.CustomUnitSavePath))
			{
				filePaths = Directory.GetFiles(GameManager.CustomUnitSavePath);
			}
		}
		catch
		{
			Debug.LogError("Could not load available custom unit files to update them!");
			yield break;
		}

		if (filePaths == null)
		{
			yield break;
		}

		float amount = filePaths.Length;
		int current = 0;

		foreach (string tempPath in filePaths)
		{
			if (tempPath.Contains(".xml"))
			{
				try
				{
					CustomUnitData newData = null;
					//Do the Xml reading
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomUnitData));
					using (StreamReader streamReader = new StreamReader(tempPath))
					{
						newData = (CustomUnitData)xmlSerializer.Deserialize(streamReader);
					}

					//Update name in file system
					string nameNew = newData.name;
					print(nameNew);

					char[] nameNewCharArray = nameNew.ToCharArray();
					// Characters outside `UI_FileBrowser.allowedFileSystemChars` are replaced:
					// "My:Unit" becomes "My_Unit" if ':' is not allowed.
					for (int i = 0; i < nameNewCharArray.Length; i++)
					{
						if (Array.IndexOf(UI_FileBrowser.allowedFileSystemChars, nameNewCharArray[i]) == -1)
						{
							nameNewCharArray[i] = '_';
						}
					}

					nameNew = new string(nameNewCharArray);
					print(nameNew);

					string newPath = GameManager.CustomUnitSavePath + nameNew + ".xml";
					// Nothing is renamed if the new name is empty or a file with it already
					// exists, so an existing file is never replaced.
					if (!string.IsNullOrEmpty(nameNew) && !File.Exists(newPath))
					{
						File.Move(tempPath, newPath);

						//Also update icons
						string OLDPATH_blue = GameManager.CustomUnitSavePath + "CustomUnit_" + Path.GetFileNameWithoutExtension(tempPath) + "[Blue].png";
						// Old icons were named "CustomUnit_" plus the old file name; each is moved
						// only if it exists.
						string OLDPATH_red = GameManager.CustomUnitSavePath + "CustomUnit_" + Path.GetFileNameWithoutExtension(tempPath) + "[Red].png";

						if (File.Exists(OLDPATH_blue))
						{
							File.Move(OLDPATH_blue, GameManager.CustomUnitSavePath + nameNew + "[Blue].png");
						}
						if (File.Exists(OLDPATH_red))
						{
							File.Move(OLDPATH_red, GameManager.CustomUnitSavePath + nameNew + "[Red].png");
						}
					}
				}
				catch (Exception e)
				{
					print("Catched error while updating custom unit format!");
					print(e.Message + e.StackTrace);
				}
			}

			current++;
			yield return (float)current / amount;
		}

		yield return 1;
	}

	/// <summary>
	/// Rebuilds the stack panel from `customUnits`, filtered by the search text (case-insensitive
	/// substring), with the create-new tile first when saving.
	/// </summary>
	void DrawCustomUnitList()
	{
		List<UI_StackPanel.UI_StackPanelItemData> items = new List<UI_StackPanel.UI_StackPanelItemData>();

		if (!isLoadingPanel)
			items.Add(new CustomUnitItemData(true, this.addIcon));

		for (int i = 0; i < customUnits.Count; i++)
		{
			if (searchInputField.text == "" || customUnits[i].name.ToLower().Contains(searchInputField.text.ToLower()))
			{
				items.Add(new CustomUnitItemData(customUnits[i].customUnitData));
			}
		}

		customUnitsStackPanel.SetData(items);
	}

	/// <summary>
	/// Encodes to PNG and overwrites any existing file at the path.
	/// </summary>
	void SaveIcon(string path, Texture2D texture)
    {
		byte[] bytes = texture.EncodeToPNG();
		File.WriteAllBytes(path, bytes);
    }

	/// <summary>
	/// Writes `&lt;name&gt;.xml` and both icons, resets the editor, then adds the unit to both
	/// lists or, when `addToDatabase` is false, replaces the first non-workshop entry with that
	/// name in each.
	/// </summary>
	void SaveCurrentUnit(string name, bool addToDatabase = true)
	{
        CustomUnitData cuData = GetCurrentCustomUnitData(name);

		//create sprites
		Sprite newBlueIcon = null;
		Sprite newRedIcon = null;

        //Save xml data
        using (StreamWriter streamWriter = new StreamWriter(GameManager.CustomUnitSavePath + name + ".xml"))
		{
			// Icons are rendered while the writer is still open, from `currentData` and the
			// preview's `CustomUnit` data, before `ResetAll` clears them.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomUnitData));
			xmlSerializer.Serialize(streamWriter, cuData);

			string savePath = GameManager.CustomUnitSavePath + name + "[Blue].png";
			newBlueIcon = CreateUnitIcon(currentData, currentCustomUnit.data, Unit.UnitType.Blue);
            SaveIcon(savePath, newBlueIcon.texture);

            if (UI_FileBrowser.Instance.thumbnailCache.ContainsKey(savePath))
            {
                UI_FileBrowser.Instance.thumbnailCache.Remove(savePath);
            }

            savePath = GameManager.CustomUnitSavePath + name + "[Red].png";
			newRedIcon = CreateUnitIcon(currentData, currentCustomUnit.data, Unit.UnitType.Red);
			SaveIcon(savePath, newRedIcon.texture);

            if (UI_FileBrowser.Instance.thumbnailCache.ContainsKey(savePath))
            {
                UI_FileBrowser.Instance.thumbnailCache.Remove(savePath);
            }

            MessageSystem.Instance.ShowMessage("Saved unit \"" + name + "\"", 3);
			// Reset happens after both icons are rendered, since rendering reads the current
			// state.
			ResetAll();
		}

		loadSavePanel.gameObject.SetActive(false);
		UpdateCurrentUnit();

		//save to database
		UnitDatabase.UD_Unit newUnit = GameManager.unitDatabase.UD_UnitFromCustomUnitData(cuData);
		newUnit.blueIcon = newUnit.customUnitData.blueIcon = newBlueIcon;
		newUnit.redIcon = newUnit.customUnitData.redIcon = newRedIcon;

		// When true and a unit with the same name exists, a second entry is added rather than
		// replaced.
		if (addToDatabase)
		{
			GameManager.unitDatabase.customUnits = GameManager.unitDatabase.customUnits.Concat(new UnitDatabase.UD_Unit[] { newUnit }).ToArray();
			customUnits.Add(newUnit);
			//Add to stack panel to save some memory and loading time
		}
		else
		{
			//Custom units
			for (int i = 0; i < customUnits.Count; i++)
			{
				if (!customUnits[i].isWorkshopUnit)
				{
					if (customUnits[i].name == name)
					{
						customUnits[i] = newUnit;
						break;
					}
				}
			}

			//Update database
			for (int i = 0; i < GameManager.unitDatabase.customUnits.Length; i++)
			{
				if (!GameManager.unitDatabase.customUnits[i].isWorkshopUnit)
				{
					if (GameManager.unitDatabase.customUnits[i].name == name)
					{
						GameManager.unitDatabase.customUnits[i] = newUnit;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Saves under an existing name, replacing the matching entries instead of adding new ones.
	/// </summary>
	public void OverwriteUnit(string name)
	{
		SaveCurrentUnit(name, false);
	}

	/// <summary>
	/// Returns the editor to a blank normal unit with default settings and melee-sized distance
	/// ranges, clears every slot and closes the equipment flyout.
	/// </summary>
	void ResetAll()
	{
		descriptionInputField.text = "";

		zombieToggleSelection.Index = 0;

		healthSelection.SetIndexFromInt(100);
		dismembermentSelection.Index = 0;
		dualWieldingSelection.Index = 0;
		damageMultiplierSelection.SetIndexFromFloat(1);

		// Single ids go to -1 and face lists are cleared, so `GetSelectedId` and
		// `GetFaceEquipments` report an empty unit.
		for (int i = 0; i < uiEquipmentPoints.Length; i++)
		{
			uiEquipmentPoints[i].currentId = -1;
			uiEquipmentPoints[i].currentIds.Clear();
		}
		currentSelectedSlot = null;

        // Melee ranges: attack 1 to 3 at 2, minimum 0.5 to 3 at 1, follow at 20.
        attackDistanceSelection.SetRange(1, 3);
        attackDistanceSelection.SetIndexFromFloat(2);
        minAttackDistanceSelection.SetRange(0.5f, 3);
        minAttackDistanceSelection.SetIndexFromFloat(1);
        followDistanceSelection.SetIndexFromInt(20);

		unitScaleSlider.value = 1;
		// Marks the last weapon as melee so the next ranged weapon seen by `UpdateUI` applies the
		// ranged defaults.
		lastWasModernWeapon = false;

		unitEquipmentFilter.text = "";
		filterEraSelection.selection.Index = 0;
		filterTypeSelection.Index = 0;

		// The preview unit gets fresh empty equipment and is re-armorized so it shows bare.
		currentData = new UnitEquipment.UnitEquipmentData();
		currentUnit.GetComponent<UnitEquipment>().data = currentData;
        UnitArmorizer.ArmorizeUnit(currentUnit);

        equipmentFlyout.FlyOut();
    }

	/// <summary>
	/// Deletes the XML and both icons if present, then removes the first non-workshop entry with
	/// this name from the local list and the database array; a name with no files or entries does
	/// nothing.
	/// </summary>
	public void DeleteUnit(string name)
	{
		//Delete xml
		if (File.Exists(GameManager.CustomUnitSavePath + name + ".xml"))
		{
			File.Delete(GameManager.CustomUnitSavePath + name + ".xml");
		}

		//Delete icon files
		if (File.Exists(GameManager.CustomUnitSavePath + name + "[Blue].png"))
		{
			File.Delete(GameManager.CustomUnitSavePath + name + "[Blue].png");
		}
		if (File.Exists(GameManager.CustomUnitSavePath + name + "[Red].png"))
		{
			File.Delete(GameManager.CustomUnitSavePath + name + "[Red].png");
		}

		//Custom units
		for (int i = 0; i < customUnits.Count; i++)
		{
			if (!customUnits[i].isWorkshopUnit)
			{
				if (customUnits[i].name == name)
				{
					customUnits.RemoveAt(i);
					break;
				}
			}
		}

		//Update database
		for (int i = 0; i < GameManager.unitDatabase.customUnits.Length; i++)
		{
			if (!GameManager.unitDatabase.customUnits[i].isWorkshopUnit)
			{
				if (GameManager.unitDatabase.customUnits[i].name == name)
				{
					// The database holds an array, so removal goes through a list and writes a new
					// array back.
					List<UnitDatabase.UD_Unit> tempList = GameManager.unitDatabase.customUnits.ToList();
					tempList.RemoveAt(i);
					GameManager.unitDatabase.customUnits = tempList.ToArray();

					return;
				}
			}
		}
	}

	/// <summary>
	/// A missing file returns quietly; an XML error is not caught and propagates to the caller.
	/// </summary>
	public void LoadUnit(string path)
	{
		if (!File.Exists(path))
		{
			return;
		}

		//try to read xml and store data in temp script
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(CustomUnitData));

		CustomUnitData cu = null;
		using (StreamReader streamReader = new StreamReader(path))
		{
			cu = (CustomUnitData)xmlSerializer.Deserialize(streamReader);
		}

		LoadCustomUnit(cu);
	}

	/// <summary>
	/// Puts a loaded unit into the editor: settings, slot ids, colors and attachments are set
	/// first, then the unit is rebuilt, the UI ranges updated, and the saved distances applied
	/// last.
	/// </summary>
	void LoadCustomUnit(CustomUnitData cu)
	{
		//Clear all first
		currentData = null;
		// With `currentData` null the list and handlers treat the editor as having no current
		// equipment while loading; `UpdateCurrentUnit` builds a new one.
		unitEquipmentFilter.text = "";

		if (clothingColorPanel.gameObject.activeInHierarchy)
			clothingColorPanel.gameObject.SetActive(false);

		if (attachmentPanel.gameObject.activeInHierarchy)
            attachmentPanel.gameObject.SetActive(false);

        equipmentFlyout.FlyOut();

		descriptionInputField.text = cu.description;

		// The saved mode is cast straight to the selection index, relying on `UnitMode` order
		// matching the selection.
		zombieToggleSelection.Index = (int)cu.zombieMode;

		healthSelection.SetIndexFromInt((int)cu.additionalData.health);
		// Index 0 means dismemberment on, 1 off; dual wielding is the reverse with 1 meaning on.
		dismembermentSelection.Index = cu.additionalData.allowDismemberment ? 0 : 1;
		dualWieldingSelection.Index = cu.data.dw ? 1 : 0;
		damageMultiplierSelection.SetIndexFromFloat(cu.additionalData.damageMultiplier);

		unitScaleSlider.value = cu.additionalData.sizeScale;
		useMinAttackDistanceToggle.isOn = cu.additionalData.useMinAttackDistance;

        SetSelectedId(UIEquipmentPoint.SlotType.Weapon, cu.data.weaponId);
		SetSelectedId(UIEquipmentPoint.SlotType.Shield, cu.data.shieldId);
		SetSelectedId(UIEquipmentPoint.SlotType.Helmet, cu.data.helmetId);
		SetSelectedId(UIEquipmentPoint.SlotType.ChestPlate, cu.data.chestPlateId);
		SetSelectedId(UIEquipmentPoint.SlotType.ArmPlate, cu.data.armPlateId);
		SetSelectedId(UIEquipmentPoint.SlotType.LowerArmPlate, cu.data.lowerArmPlateId);
		SetSelectedId(UIEquipmentPoint.SlotType.LegPlate, cu.data.legPlateId);
		SetSelectedId(UIEquipmentPoint.SlotType.LowerLegPlate, cu.data.lowerLegPlateId);

		SetSelectedId(UIEquipmentPoint.SlotType.BodyClothing, cu.data.bodyClothingId);
		SetSelectedId(UIEquipmentPoint.SlotType.LegClothing, cu.data.legClothingId);
		SetSelectedId(UIEquipmentPoint.SlotType.Shoes, cu.data.feetClothingId);
		SetFaceEquipments(cu.data.faceEquipments);
		SetSelectedId(UIEquipmentPoint.SlotType.Glove, cu.data.gloveClothingId);
		SetSelectedId(UIEquipmentPoint.SlotType.Backpack, cu.data.backpackClothingId);

		// Mount becomes 1 horse, 2 elephant or 0 for none.
		SetSelectedId(UIEquipmentPoint.SlotType.Animal, cu.data.useHorse ? 1 : cu.data.useElephant ? 2 : 0);
		SetSelectedId(UIEquipmentPoint.SlotType.SiegeWeapon, cu.data.siegeWeaponPrefab);

		// Saved colors are taken as they are, then checked below against each item's defaults.
		helmetTempC = cu.data.helmetColors;
        chestPlateTempC = cu.data.chestPlateColors;
        upperArmPlateTempC = cu.data.armPlateColors;
        lowerArmPlateTempC = cu.data.lowerArmPlateColors;
        upperLegPlateTempC = cu.data.legPlateColors;
        lowerLegPlateTempC = cu.data.lowerLegPlateColors;
        bcTempC = cu.bcColors;
        lcTempC = cu.lcColors;
        fcTempC = cu.fcColors;
        gcTempC = cu.gcColors;
        bpTempC = cu.bpColors;
        
        // Any exception while looking up the item leaves the variable null, so that slot keeps the
        // loaded colors.
        Armor helmetArmor = null;
        try { helmetArmor = GameManager.equipmentDatabase.GetEquipment(cu.data.helmetId).prefab.GetComponent<Armor>(); } catch { }
        if (cu.data.helmetId > 0 && helmetArmor != null)
        {
            // Missing colors, or a count different from the item's defaults, are replaced by the
            // defaults; a helmet with 3 default colors but 2 saved gets its 3 defaults.
            if (cu.data.helmetColors == null || cu.data.helmetColors.Length != helmetArmor.defaultColors.Length)
            {
				helmetTempC = SerializableColor.ArrayFromArmor(helmetArmor.defaultColors);
            }
        }
        
        Armor chestPlateArmor = null;
        try { chestPlateArmor = GameManager.equipmentDatabase.GetEquipment(cu.data.chestPlateId).prefab.GetComponent<Armor>(); } catch { }
        if (cu.data.chestPlateId > 0 && chestPlateArmor != null)
        {
            if (cu.data.chestPlateColors == null || cu.data.chestPlateColors.Length != chestPlateArmor.defaultColors.Length)
            {
				chestPlateTempC = SerializableColor.ArrayFromArmor(chestPlateArmor.defaultColors);
            }
        }
        
        Armor upperArmPlateArmor = null;
        try { upperArmPlateArmor = GameManager.equipmentDatabase.GetEquipment(cu.data.armPlateId).prefab.GetComponent<Armor>(); } catch { }
        if (cu.data.armPlateId > 0 && upperArmPlateArmor != null)
        {
            if (cu.data.armPlateColors == null || cu.data.armPlateColors.Length != upperArmPlateArmor.defaultColors.Length)
            {
				upperArmPlateTempC = SerializableColor.ArrayFromArmor(upperArmPlateArmor.defaultColors);
            }
        }
        
        Armor lowerArmPlateArmor = null;
        try { lowerArmPlateArmor = GameManager.equipmentDatabase.GetEquipment(cu.data.lowerArmPlateId).prefab.GetComponent<Armor>(); } catch { }
        if (cu.data.lowerArmPlateId > 0 && lowerArmPlateArmor != null)
        {
            if (cu.data.lowerArmPlateColors == null || cu.data.lowerArmPlateColors.Length != lowerArmPlateArmor.defaultColors.Length)
            {
				lowerArmPlateTempC = SerializableColor.ArrayFromArmor(lowerArmPlateArmor.defaultColors);
            }
        }

        Armor upperLegPlateArmor = null;
        try { upperLegPlateArmor = GameManager.equipmentDatabase.GetEquipment(cu.data.legPlateId).prefab.GetComponent<Armor>(); } catch { }
        if (cu.data.legPlateId > 0 && upperLegPlateArmor != null)
        {
            if (cu.data.legPlateColors == null || cu.data.legPlateColors.Length != upperLegPlateArmor.defaultColors.Length)
            {
				upperLegPlateTempC = SerializableColor.ArrayFromArmor(upperLegPlateArmor.defaultColors);
            }
        }
        
        Armor lowerLegPlateArmor = null;
        try { lowerLegPlateArmor = GameManager.equipmentDatabase.GetEquipment(cu.data.lowerLegPlateId).prefab.GetComponent<Armor>(); } catch { }
        if (cu.data.lowerLegPlateId > 0 && lowerLegPlateArmor != null)
        {
            if (cu.data.lowerLegPlateColors == null || cu.data.lowerLegPlateColors.Length != lowerLegPlateArmor.defaultColors.Length)
            {
				lowerLegPlateTempC = SerializableColor.ArrayFromArmor(lowerLegPlateArmor.defaultColors);
            }
        }

        // Clothing uses `ClothingSet` defaults and `CreateArrayFromColor`, armor uses `Armor`
        // defaults and `ArrayFromArmor`; the checks are otherwise the same.
        ClothingSet bcClothingSet = null;
        try {  bcClothingSet = GameManager.equipmentDatabase.GetEquipment(cu.data.bodyClothingId).prefab.GetComponent<ClothingSet>(); } catch { }
        if (cu.data.bodyClothingId > 0 && bcClothingSet != null)
        {
            if (cu.bcColors == null || cu.bcColors.Length != bcClothingSet.defaultColors.Length)
            {
				bcTempC = SerializableColor.CreateArrayFromColor(bcClothingSet.defaultColors);
            }
        }
        
        ClothingSet lcClothingSet = null;
        try { lcClothingSet = GameManager.equipmentDatabase.GetEquipment(cu.data.legClothingId).prefab.GetComponent<ClothingSet>(); } catch { }
        if (cu.data.legClothingId > 0 && lcClothingSet != null)
        {
            if (cu.lcColors == null || cu.lcColors.Length != lcClothingSet.defaultColors.Length)
            {
				lcTempC = SerializableColor.CreateArrayFromColor(lcClothingSet.defaultColors);
            }
        }
        
        ClothingSet fcClothingSet = null;
        try { fcClothingSet = GameManager.equipmentDatabase.GetEquipment(cu.data.feetClothingId).prefab.GetComponent<ClothingSet>(); } catch { }
        if (cu.data.feetClothingId > 0 && fcClothingSet != null)
        {
            if (cu.fcColors == null || cu.fcColors.Length != fcClothingSet.defaultColors.Length)
            {
				fcTempC = SerializableColor.CreateArrayFromColor(fcClothingSet.defaultColors);
            }
        }
        
        ClothingSet gcClothingSet = null;
        try { gcClothingSet = GameManager.equipmentDatabase.GetEquipment(cu.data.gloveClothingId).prefab.GetComponent<ClothingSet>(); } catch { }
        if (cu.data.gloveClothingId > 0 && gcClothingSet != null)
        {
            if (cu.gcColors == null || cu.gcColors.Length != gcClothingSet.defaultColors.Length)
            {
				gcTempC = SerializableColor.CreateArrayFromColor(gcClothingSet.defaultColors);
            }
        }
        
        ClothingSet bpClothingSet = null;
        try { bpClothingSet = GameManager.equipmentDatabase.GetEquipment(cu.data.backpackClothingId).prefab.GetComponent<ClothingSet>(); } catch { }
        if (cu.data.backpackClothingId > 0 && bpClothingSet != null)
        {
            if (cu.bpColors == null || cu.bpColors.Length != bpClothingSet.defaultColors.Length)
            {
				bpTempC = SerializableColor.CreateArrayFromColor(bpClothingSet.defaultColors);
            }
        }

		// Older files may have no attachment data, in which case the panel is loaded empty.
		if (cu.primaryAttachmentData != null)
		{
            attachmentPanel.LoadData(cu.primaryAttachmentData, new TupleInt6(), new TupleInt6(), new TupleInt6());
        }
		else
		{
            attachmentPanel.LoadData(new TupleInt6(), new TupleInt6(), new TupleInt6(), new TupleInt6());
        }

		// `UpdateUI` needs the new `currentData` built here to choose the distance ranges.
		UpdateCurrentUnit();

		UpdateUI(currentData);

		//So you can access righ from the start
		followDistanceSelection.SetIndexFromInt((int)cu.additionalData.followDistance);
		// Set after `UpdateUI` because it changes the ranges and may reset the values; setting
		// them last applies the saved distances within the new ranges.
		attackDistanceSelection.SetIndexFromFloat(cu.additionalData.attackDistance);
        minAttackDistanceSelection.SetIndexFromFloat(cu.additionalData.minAttackDistance);
    }

	/// <summary>
	/// Sets the attack, minimum attack and follow distance ranges from the unit's weapon, mount and
	/// siege weapon, and enables the damage multiplier only for non-ranged weapons.
	/// </summary>
	void UpdateUI(UnitEquipment.UnitEquipmentData ued)
	{
		// A weapon id without a database entry takes the no-weapon branch and clamps values into
		// the melee ranges.
		EquipmentDatabase.ED_Object weapon = GameManager.equipmentDatabase.GetEquipment(ued.weaponId);

		if (weapon != null)
		{
			if (weapon.prefab != null)
			{
				if (weapon.prefab.GetComponent<ModernWeapon>() != null)
				{
					if (ued.useHorse || ued.useElephant)
					{
						MessageSystem.Instance.ShowMessage("Ranged weapons will not work on animals!", 3);
					}

                    // Ranged weapons: attack and follow 3 to 150, minimum 0.5 to 50.
                    attackDistanceSelection.SetRange(3, 150);
                    minAttackDistanceSelection.SetRange(0.5f, 50);
                    followDistanceSelection.SetRange(3, 150);

					// Defaults of 30 are set only when switching from melee to ranged, so tuned
					// values survive later updates.
					if (!lastWasModernWeapon)
					{
						attackDistanceSelection.SetIndexFromFloat(30);
						followDistanceSelection.SetIndexFromInt(30);

						lastWasModernWeapon = true;
					}

					damageMultiplierSelection.Interactable = false;
				}
				else
				{
					// Melee: attack 1 to 3, minimum 0.5 to 3, follow 3 to 50; defaults are
					// restored only when switching from ranged.
					attackDistanceSelection.SetRange(1, 3);
                    minAttackDistanceSelection.SetRange(0.5f, 3);
					followDistanceSelection.SetRange(3, 50);

					if (lastWasModernWeapon)
					{
						attackDistanceSelection.SetIndexFromFloat(2);
                        minAttackDistanceSelection.SetIndexFromFloat(1);
						followDistanceSelection.SetIndexFromInt(20);
						lastWasModernWeapon = false;
					}

					damageMultiplierSelection.Interactable = true;
				}
            }
		}
		else
		{
			// With no weapon, values above the melee ranges are clamped: attack to 3, follow to
			// 50.
			attackDistanceSelection.SetRange(1, 3);
			if (attackDistanceSelection.Value > 3)
			{
				attackDistanceSelection.SetIndexFromFloat(3);
            }

            minAttackDistanceSelection.SetRange(0.5f, 3);
            // A minimum attack distance above 3 goes back to 1 rather than to 3.
            if(minAttackDistanceSelection.Value > 3)
            {
                minAttackDistanceSelection.SetIndexFromFloat(1f);
            }

            followDistanceSelection.SetRange(3, 50);
			if (followDistanceSelection.Value > 50)
			{
				followDistanceSelection.SetIndexFromInt(50);
            }
		}

		// Siege weapons override all of the above with ranges up to 600 and always reset the
		// values to follow 150, attack 150, minimum 5.
		if (ued.siegeWeaponPrefab > 0)
		{
			attackDistanceSelection.SetRange(5, 600);
			minAttackDistanceSelection.SetRange(0.5f, 300);
            followDistanceSelection.SetRange(5, 600);
			followDistanceSelection.SetIndexFromInt(150);

			attackDistanceSelection.SetIndexFromFloat(150);
			minAttackDistanceSelection.SetIndexFromFloat(5);
		}

		// As in `UpdateCurrentUnit`, a failed damage calculation leaves the text unchanged.
		try
		{
			UpdateDamageAmountText(GetWeaponDamage(ued.weaponId));
		}
		catch
		{
		}
	}

	/// <summary>
	/// Packs the editor state into a new `CustomUnitData` under the given name; `data` is the live
	/// `currentData` object, not a copy.
	/// </summary>
	public CustomUnitData GetCurrentCustomUnitData(string name)
	{
        // The settings panel values fill `AdditionalData`; dismemberment index 0 means allowed.
        CustomUnitData cuData = new CustomUnitData
        {
            name = name,
            index = 0,
            description = descriptionInputField.text,
            zombieMode = (CustomUnitData.UnitMode)zombieToggleSelection.Index,
            data = currentData,
            additionalData = new CustomUnitData.AdditionalData(followDistanceSelection.Value, attackDistanceSelection.Value, healthSelection.Value, damageMultiplierSelection.Value, dismembermentSelection.Index == 0, unitScaleSlider.value, useMinAttackDistanceToggle.isOn, minAttackDistanceSelection.Value),
			bcColors = bcTempC, 
			lcColors = lcTempC, 
			fcColors = fcTempC, 
			gcColors = gcTempC, 
			bpColors = bpTempC
        };

        // Armor colors are written into `currentData` itself, so they also appear in the returned
        // data and in the preview.
        currentData.helmetColors = helmetTempC;
		currentData.chestPlateColors = chestPlateTempC;
		currentData.armPlateColors = upperArmPlateTempC;
		currentData.lowerArmPlateColors = lowerArmPlateTempC;
		currentData.legPlateColors = upperLegPlateTempC;
		currentData.lowerLegPlateColors = lowerLegPlateTempC;

        cuData.primaryAttachmentData = (TupleInt6)attachmentPanel.CurrentPrimaryData;

        return cuData;
    }

	/// <summary>
	/// Renders a unit icon off-screen: spawns an icon prefab for the mode, equips and colors it for
	/// the team, frames it with a copied main camera, renders to a square texture and returns a
	/// sprite. Lighting and `sizeScale` are changed during the render and put back before
	/// returning.
	/// </summary>
	public static Sprite CreateUnitIcon(UnitEquipment.UnitEquipmentData data, CustomUnitData cuData, Unit.UnitType type = Unit.UnitType.None, IconResolution resolution = IconResolution.x512)
	{
		//Copy ambient colors
		Color ambientSkyColor = RenderSettings.ambientSkyColor;
		Color ambientEquatorColor = RenderSettings.ambientEquatorColor;
		Color ambientGroundColor = RenderSettings.ambientGroundColor;
		Color directionalLightColor = RenderSettings.sun.color;

		//Set proper colors for icon creation
		RenderSettings.sun.color = new Color(1f, 1f, 1f, 1f);
		// Neutral white sun and grey ambient give every icon the same lighting whatever the scene
		// uses.
		RenderSettings.ambientSkyColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		RenderSettings.ambientEquatorColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		RenderSettings.ambientGroundColor = new Color(0.5f, 0.5f, 0.5f, 1f);

		//Save Unit with Equipment
		string prefabPath = "Character/CustomUnits/Character_CustomUnit_ForIconGeneration";

		// Skeleton and zombie modes use their own icon prefabs; normal mode uses the dedicated
		// icon prefab.
		if (cuData.zombieMode == CustomUnitData.UnitMode.Skeleton)
		{
			prefabPath = "Character/CustomUnits/Character_CustomUnit_Skeleton_AncientAI";
		}
		else if (cuData.zombieMode == CustomUnitData.UnitMode.Default || cuData.zombieMode == CustomUnitData.UnitMode.Feral)
		{
			prefabPath = "Character/CustomUnits/Character_CustomUnit_ZombieAI";
		}

		GameObject duplicateObject = (GameObject)Instantiate(Resources.Load(prefabPath));
		// Zombie (Default) and Skeleton get team None; normal and Feral use Blue here, with team
		// colors applied to materials below.
		duplicateObject.GetComponent<Unit>().unitType = (cuData.zombieMode == CustomUnitData.UnitMode.Default || cuData.zombieMode == CustomUnitData.UnitMode.Skeleton) ? Unit.UnitType.None : Unit.UnitType.Blue;

		duplicateObject.GetComponent<UnitEquipment>().data = data;

		// Size is forced to 1 so the icon shows the unit at normal scale; the old value is
		// restored at the end.
		float oldScale = 1;
		if (cuData.additionalData != null)
		{
			oldScale = cuData.additionalData.sizeScale;
			cuData.additionalData.sizeScale = 1;
		}

		duplicateObject.AddComponent<CustomUnit>().data = cuData;

		UnitArmorizer.ArmorizeUnit(duplicateObject);

		// Team materials are swapped only for normal mode and only when the prefab has no
		// `DontChangeMaterialBasedOnType`.
		bool required = duplicateObject.GetComponent<DontChangeMaterialBasedOnType>() == null && cuData.zombieMode == CustomUnitData.UnitMode.None;

		//Update materials for preview
		duplicateObject.transform.position = Vector3.one * -1000;
		// The unit is moved to -1000 on every axis to keep it away from the scene while rendering.
		if (required)
		{
			foreach (SkinnedMeshRenderer smr in duplicateObject.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				if (smr.sharedMaterial == GameManager.BlueUnitMaterial || smr.sharedMaterial == GameManager.RedUnitMaterial)
				{
					smr.sharedMaterial = type == Unit.UnitType.None ? GameManager.WhiteUnitMaterial : type == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
				}
			}

			Shield s = duplicateObject.GetComponentInChildren<Shield>();
			if (s != null)
			{
				s.SetFaction(type);
			}
		}
		// Clothing marked to follow the unit's team is recolored in every mode, with None giving
		// the white material.
		foreach (Clothing c in duplicateObject.GetComponentsInChildren<Clothing>())
		{
			if (c.changeMaterialBasedOnUnit)
			{
				Renderer r = c.GetComponent<Renderer>();
				if (r != null)
				{
					r.sharedMaterial = type == Unit.UnitType.None ? GameManager.WhiteUnitMaterial : type == Unit.UnitType.Blue ? GameManager.BlueUnitMaterial : GameManager.RedUnitMaterial;
				}
			}
		}

		//Attachments
		ModernWeapon[] mw = duplicateObject.GetComponentsInChildren<ModernWeapon>();
		// Attachments on ranged weapons are set up before rendering so they appear in the icon.
		if (mw != null)
		{
			for (int i = 0; i < mw.Length; i++)
			{
				mw[i].AttachmentSetup();
			}
		}

		//Re position camera
		Camera copiedMainCam = Instantiate((GameObject)Resources.Load<GameObject>("Prefabs/CameraSettings/Main Camera")).GetComponent<Camera>();
		// The copied camera's `AudioListener` is removed so the scene keeps a single listener.
		Destroy(copiedMainCam.GetComponent<AudioListener>());
		copiedMainCam.transform.position = duplicateObject.transform.position + IconGenerator.cameraPosition;
		copiedMainCam.transform.rotation = Quaternion.Euler(IconGenerator.cameraRotation);

		// Mounts and siege weapons are bigger, so the camera starts farther back (and higher for
		// mounts) before `FocusOnObject` frames the object.
		if (data.useHorse)
		{
			copiedMainCam.transform.position -= (copiedMainCam.transform.forward * 2);
			copiedMainCam.transform.position += Vector3.up;
		}
		else if (data.useElephant)
		{
			copiedMainCam.transform.position -= (copiedMainCam.transform.forward * 5.5f);
			copiedMainCam.transform.position += Vector3.up * 2;
		}

		if (data.siegeWeaponPrefab >= 1)
		{
			copiedMainCam.transform.position -= (copiedMainCam.transform.forward * 3);
		}

		CameraEx.FocusOnObject(copiedMainCam, duplicateObject, Quaternion.Euler(IconGenerator.cameraRotation) * -Vector3.forward, 1.1f);

		//Render icon
		copiedMainCam.cullingMask = LayerMask.GetMask("Default", "Character_ArmatureCollider", "Character_MovementCollider", "Weapon_HelpCollider", "Shield_Layer", "Armor", "Default_IgnoreVisiblityTest");
		// A clear, transparent background leaves only the unit in the icon.
		copiedMainCam.backgroundColor = new Color(0, 0, 0, 0);
		copiedMainCam.clearFlags = CameraClearFlags.SolidColor;

		// Unknown resolution values fall back to 512.
		int resolutionNumber = 0;
		switch (resolution)
		{
			case IconResolution.x32:
				resolutionNumber = 32;
				break;

			case IconResolution.x64:
				resolutionNumber = 64;
				break;

			case IconResolution.x128:
				resolutionNumber = 128;
				break;

			case IconResolution.x256:
				resolutionNumber = 256;
				break;

			case IconResolution.x512:
				resolutionNumber = 512;
				break;

			default:
				resolutionNumber = 512;
				print("Missing switch label!");
				break;
		}

		// Square render target with a 24-bit depth buffer, sized by the resolution above.
		RenderTexture tempRT = new RenderTexture(resolutionNumber, resolutionNumber, 24);
		tempRT.anisoLevel = 4;
		tempRT.antiAliasing = 2;
		copiedMainCam.targetTexture = tempRT;
		copiedMainCam.Render();
		RenderTexture.active = tempRT;

		//Read to texture
		Texture2D iconHighRes = new Texture2D(resolutionNumber, resolutionNumber, TextureFormat.ARGB32, false);
		// `ReadPixels` copies from the active render texture, so `tempRT` must stay active until
		// this call.
		iconHighRes.ReadPixels(new Rect(0, 0, resolutionNumber, resolutionNumber), 0, 0);
		// The active target is cleared before `tempRT` is destroyed.
		RenderTexture.active = null;
		copiedMainCam.targetTexture = null;
		iconHighRes.CenterContent();

		//Destroy Camera
		Destroy(copiedMainCam.gameObject);
		Destroy(tempRT);

		//Save texture
		iconHighRes.Apply();

		//Clear stuff
		duplicateObject.SetActive(false);
		// Deactivated first because `Destroy` only takes effect at the end of the frame.
		Destroy(duplicateObject);

		//Set back colors
		RenderSettings.ambientSkyColor = ambientSkyColor;
		RenderSettings.ambientEquatorColor = ambientEquatorColor;
		RenderSettings.ambientGroundColor = ambientGroundColor;
		RenderSettings.sun.color = directionalLightColor;

		//Create sprite and return it
		Sprite icon = Sprite.Create(iconHighRes, new Rect(0.0f, 0.0f, iconHighRes.width, iconHighRes.height), new Vector2(0.5f, 0.5f));

		// Puts back the scale saved earlier; the caller's `cuData` is the same object, so skipping
		// this would leave it at 1.
		if (cuData.additionalData != null)
		{
			cuData.additionalData.sizeScale = oldScale;
		}

		return icon;
	}

	/// <summary>
	/// Icon of the editor's current unit with neutral team colors at 512 pixels.
	/// </summary>
	public Sprite CreateCurrentUnitIcon()
	{
		return CreateUnitIcon(currentData, GetCurrentCustomUnitData(""), Unit.UnitType.None, IconResolution.x512);
	}

	/// <summary>
	/// Opens the color panel with the open slot's color array; for the Face slot it finds the entry
	/// with this equipment id and records its index for `onColorChanged`.
	/// </summary>
	public void ShowClothingColorSettings(int equipmentId)
	{
		clothingColorPanel.gameObject.SetActive(true);
		SerializableColor[] originalFaceColors = null;
		SerializableColor[] currentColors = null;

		switch (currentSelectedSlot.type)
		{
			case UIEquipmentPoint.SlotType.Helmet:
				currentColors = helmetTempC;
				break;
			case UIEquipmentPoint.SlotType.ChestPlate:
				currentColors = chestPlateTempC;
				break;
			case UIEquipmentPoint.SlotType.ArmPlate:
				currentColors = upperArmPlateTempC;
				break;
			case UIEquipmentPoint.SlotType.LowerArmPlate:
				currentColors = lowerArmPlateTempC;
				break;
			case UIEquipmentPoint.SlotType.LegPlate:
				currentColors = upperLegPlateTempC;
				break;
			case UIEquipmentPoint.SlotType.LowerLegPlate:
				currentColors = lowerLegPlateTempC;
				break;
			case UIEquipmentPoint.SlotType.BodyClothing:
				currentColors = bcTempC;
				break;
			case UIEquipmentPoint.SlotType.LegClothing:
				currentColors = lcTempC;
				break;
			case UIEquipmentPoint.SlotType.Shoes:
				currentColors = fcTempC;
				break;
			case UIEquipmentPoint.SlotType.Glove:
				currentColors = gcTempC;
				break;
			case UIEquipmentPoint.SlotType.Backpack:
				currentColors = bpTempC;
				break;
			default:
				break;
		}

		// If no Face entry has the id, the colors are null and `currentFaceColorIndex` keeps its
		// previous value.
		if(currentSelectedSlot.type == UIEquipmentPoint.SlotType.Face)
		{
			for (int i = 0; i < currentSelectedSlot.currentIds.Count; i++)
			{
				if(currentSelectedSlot.currentIds[i].Item1 == equipmentId)
				{
					currentFaceColorIndex = i;
					originalFaceColors = currentSelectedSlot.currentIds[i].Item2;
					break;
				}
			}

			currentColors = originalFaceColors;
        }

		// The panel edits this same array object, which is why changes reach the temp arrays.
		clothingColorPanel.Init(currentColors);
	}

    /// <summary>
    /// Opens the attachment panel for the given ranged weapon; changes come back through
    /// `onAttachmentChanged`, which rebuilds the unit.
    /// </summary>
    public void ShowAttachmentPanel(ModernWeapon modernWeapon)
    {
        attachmentPanel.gameObject.SetActive(true);
        attachmentPanel.Init(modernWeapon, 0);
    }

    /// <summary>
    /// Weapon animation types skeletons may use; `UpdateListViewData` drops every other weapon from
    /// the skeleton's list.
    /// </summary>
    Weapon.WeaponAnimationType[] allowedSkeletonTypes = new Weapon.WeaponAnimationType[]{
        Weapon.WeaponAnimationType.OneHandMeleeWeapon,
        Weapon.WeaponAnimationType.SpearMeleeWeapon,
        Weapon.WeaponAnimationType.Bow,
        Weapon.WeaponAnimationType.Crossbow,
        Weapon.WeaponAnimationType.TwoHandMeleeWeapon
    };
}
