/*
 * Holds the battle editor's working state and the UI helpers built on it. It arranges the settings
 * panels in a row around a centre slot and draws the selection rectangle. It also shows a bar of
 * key hints for the current placement preview or selection; the bar hides itself 0.2 seconds after
 * the last refresh, so callers must keep redrawing it for it to stay visible. The nested row types
 * feed the placement list: each row carries a variants drop-down and a bookmark toggle.
 * PreviewData describes what is being placed, and its Set overloads change it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class CustomBattleEditor : MonoBehaviour
{
	/// <summary>
	/// Starts with no preview objects, id -1 and variant index -1. The Set overloads overwrite
	/// every field except the preview array, so preview objects survive a change of item.
	/// </summary>
	[System.NonSerialized]
	internal CustomBattleEditor.PreviewData currentPreviewData = new CustomBattleEditor.PreviewData(null, -1, Unit.UnitType.Blue, false, false, false, false, -1, null, null);

	/// <summary>
	/// These two fields and currentPreviewData are NonSerialized, so Unity's inspector
	/// serialization skips them and they keep the values built here.
	/// </summary>
	[System.NonSerialized]
	private CustomBattleEditor.ReferenceData currentReferenceData = CustomBattleEditor.ReferenceData.Create();

	[System.NonSerialized]
	private CustomBattleEditor.SelectionData currentSelectionData = CustomBattleEditor.SelectionData.Create();

	private string lastSaveName = "";

	/// <summary>
	/// Only ".xml" is listed, so any check against this array accepts that single extension.
	/// </summary>
	public static readonly string[] battleFileExtensions = new string[]
	{
		".xml"
	};

	public Color selectedItemColor = Color.white;

	private float autosaveTimer = 120f;

	private string currentSavePath = "";

	private string defaultSavePath = "";

	private string defaultSaveThumbnailPath = "";

	public UnityEvent onPlaceUnitItemClicked = new UnityEvent();

	public UnityEvent onUnitPlaced = new UnityEvent();

	public UnityEvent onUnitSelected = new UnityEvent();

	public List<CustomBattleData.CustomTerrainData.RoadData> roads = new List<CustomBattleData.CustomTerrainData.RoadData>();

	public CustomBattleData.CustomTerrainData.NonTreeArea nonTreeArea = new CustomBattleData.CustomTerrainData.NonTreeArea();

	/// <summary>
	/// Blue and red icons are cached separately under the same CustomUnitData key, because a unit
	/// needs a different sprite per side.
	/// </summary>
	public TCache<CustomUnitCreator.CustomUnitData, Sprite> customUnitBlueIconCache = new TCache<CustomUnitCreator.CustomUnitData, Sprite>();

	public TCache<CustomUnitCreator.CustomUnitData, Sprite> customUnitRedIconCache = new TCache<CustomUnitCreator.CustomUnitData, Sprite>();

	private List<GameObject> spawnAreaObjects = new List<GameObject>();

	private List<GameObject> rangeRenderer = new List<GameObject>();

	/// <summary>
	/// For each preview object, pairs every renderer with a Material array kept for that renderer.
	/// </summary>
	private Dictionary<GameObject, List<Tuple<Renderer, Material[]>>> previewMaterialList = new Dictionary<GameObject, List<Tuple<Renderer, Material[]>>>();

	private List<GameObject> squadUnitMarkers = new List<GameObject>();

	private List<ControlsPanelItem> controlsPanelItems = new List<ControlsPanelItem>();

	private static readonly int[] foundationIds = new int[]
	{
		220,
		236,
		246
	};

	private static readonly TerrainType[] startTerrainTypes = new TerrainType[]
	{
		TerrainType.Plains,
		TerrainType.Forest,
		TerrainType.Conifer_Forest
	};

	private static readonly float[] startTimes = new float[]
	{
		0.67f,
		0.33f,
		0.3f,
		0.72f
	};

	public static readonly bool useHighlightSystem = false;

	private static readonly EditorNotificationArea.Notification dontPlaceUnitsNotification = new EditorNotificationArea.Notification(1, "Units placed in conquest or koth won't respawn, but they will work like default units.");

	private static readonly EditorNotificationArea.Notification unitAmountWarningNotification = new EditorNotificationArea.Notification(2, "The game is not designed to handle that many units. For optimal performance consider to reduce the unit amount.");

	/// <summary>
	/// Hides the terrain, player and per-selection panels, but leaves the battle and environment
	/// settings panels as they are.
	/// </summary>
	private void HideSettingsPanels()
	{
		editTerrainPanel.gameObject.SetActive(false);
		playerSettingsPanel.gameObject.SetActive(false);
		for (int i = 0; i < settingsPanels.Length; i++)
		{
			settingsPanels[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The order of this list decides the layout: the first active panel is centred, the next goes
	/// to its left, then the right, and so on. The edit-terrain panel is not part of it.
	/// </summary>
	private void PositionAllPanelsOnScreen()
	{
		List<GameObject> panels = new List<GameObject>();
		panels.Add(battleSettingsPanel);
		panels.Add(environmentSettingsPanel);
		panels.Add(playerSettingsPanel);
		for (int i = 0; i < settingsPanels.Length; i++)
		{
			panels.Add(settingsPanels[i].gameObject);
		}
		PositionPanelsOnScreen(panels.ToArray());
	}

	/// <summary>
	/// Each call adds a new OnDeactivateListener to every panel. A second call would therefore run
	/// the layout twice per deactivation, so this should be registered only once.
	/// </summary>
	private void RegisterDeactivateEventsForAllPanels()
	{
		battleSettingsPanel.AddComponent<OnDeactivateListener>().onDeactivate += PositionAllPanelsOnScreen;
		environmentSettingsPanel.AddComponent<OnDeactivateListener>().onDeactivate += PositionAllPanelsOnScreen;
		playerSettingsPanel.AddComponent<OnDeactivateListener>().onDeactivate += PositionAllPanelsOnScreen;
		for (int i = 0; i < settingsPanels.Length; i++)
		{
			settingsPanels[i].gameObject.AddComponent<OnDeactivateListener>().onDeactivate += PositionAllPanelsOnScreen;
		}
	}

	/// <summary>
	/// Lays out the active panels from the centre outward with a 25-unit gap. For example, widths
	/// 400, 300 and 200 give x = 0, then 0 - 200 - 150 - 25 = -375 on the left, then 0 + 200 + 100
	/// + 25 = 325 on the right. Only the first panel's y is reset; the others keep their own y.
	/// </summary>
	private void PositionPanelsOnScreen(GameObject[] objects)
	{
		int placedCount = 0;
		RectTransform leftmost = null;
		RectTransform rightmost = null;
		RectTransform first = null;
		List<RectTransform> placed = new List<RectTransform>();
		// Counted before the loop so that the evenness test after it sees the number of panels
		// that were laid out.
		int activeCount = objects.Count(n => n.activeInHierarchy);
		for (int i = 0; i < objects.Length; i++)
		{
			if (!objects[i].activeInHierarchy)
			{
				continue;
			}
			RectTransform rt = objects[i].GetComponent<RectTransform>();
			// The first panel anchors both edges; leftmost and rightmost then track the outer
			// panels that later ones attach to.
			if (placedCount == 0)
			{
				rt.anchoredPosition = Vector2.zero;
				first = rt;
				leftmost = rt;
				rightmost = rt;
			}
			else if (placedCount % 2 == 0)
			{
				rt.anchoredPosition = new Vector2(rightmost.anchoredPosition.x + rightmost.rect.width * 0.5f + rt.rect.width * 0.5f + 25f, rt.anchoredPosition.y);
				rightmost = rt;
			}
			else
			{
				rt.anchoredPosition = new Vector2(leftmost.anchoredPosition.x - leftmost.rect.width * 0.5f - rt.rect.width * 0.5f - 25f, rt.anchoredPosition.y);
				leftmost = rt;
			}
			placed.Add(rt);
			placedCount++;
		}
		// With an even count, one side has an extra panel, so everything is shifted right by half
		// the first width plus half a gap. Two panels of width 400 sit at 0 and -425, then move to
		// 212.5 and -212.5. The null check also covers the case of zero active panels, since zero
		// is even.
		if (activeCount % 2 == 0 && first != null)
		{
			float offset = first.rect.width * 0.5f + 12.5f;
			for (int i = 0; i < placed.Count; i++)
			{
				placed[i].anchoredPosition += new Vector2(offset, 0f);
			}
		}
	}

	/// <summary>
	/// Each panel is activated first and then handed the currently selected units, so it shows data
	/// for the current selection.
	/// </summary>
	public void EnableAllSettingsPanels()
	{
		for (int i = 0; i < settingsPanels.Length; i++)
		{
			settingsPanels[i].gameObject.SetActive(true);
			settingsPanels[i].InternalActivate(currentSelectionData.selectedUnits);
		}
	}

	/// <summary>
	/// The rectangle is hidden while either corner is at the screen origin. Otherwise it is
	/// converted from screen pixels to canvas units by scaling with canvas size over screen size.
	/// On a 1920-wide screen and a 960-wide canvas, min x 100 and width 200 give size 100 and
	/// centre x 50 + 50 = 100. Abs keeps the size positive when the rectangle is dragged toward the
	/// origin and has a negative width or height.
	/// </summary>
	public void UpdateSelectionRectVisuals(CustomBattleEditor.SelectionData selectionData)
	{
		Rect rect = selectionData.selectionRect;
		selectionRectRt.gameObject.SetActive(rect.min != Vector2.zero && rect.max != Vector2.zero);
		if (selectionRectRt.gameObject.activeInHierarchy)
		{
			float canvasWidth = canvasRt.rect.width;
			float canvasHeight = canvasRt.rect.height;
			selectionRectRt.sizeDelta = new Vector2(Mathp.Abs(rect.width / Screen.width * canvasWidth), Mathp.Abs(rect.height / Screen.height * canvasHeight));
			selectionRectRt.anchoredPosition = new Vector2(rect.min.x / Screen.width * canvasWidth + rect.width * 0.5f / Screen.width * canvasWidth, rect.min.y / Screen.height * canvasHeight + rect.height * 0.5f / Screen.height * canvasHeight);
		}
	}

	public bool IsBookmarked(int id, CustomBattleEditor.PlacementItemType type)
	{
		return bookmarks.ContainsBookmark(id, type);
	}

	/// <summary>
	/// Toggles the bookmark and saves at once, returning the new state. Rows use that state to
	/// switch their on/off images.
	/// </summary>
	public bool Bookmark(int id, CustomBattleEditor.PlacementItemType type)
	{
		bool isBookmarked = bookmarks.ToggleBookmark(id, type);
		bookmarks.Save();
		return isBookmarked;
	}

	public void EditTerrainPanelRebuild()
	{
		RequestTerrainRebuild();
		// ReplaceAllUnits is deferred through SuperInvoke rather than run right after the rebuild
		// request in the same call.
		this.SuperInvoke(() => ReplaceAllUnits(), 1);
	}

	/// <summary>
	/// Only the first preview object is inspected for height options. Base hints are rotate, cancel
	/// and place; a height hint is added for a ModularBuilding that allows height variation, or
	/// else for a DynamicHeightObject.
	/// </summary>
	private void ShowAvailableControls(CustomBattleEditor.PreviewData data)
	{
		ShowAvailableControls();
		GameObject preview = null;
		if (data.preview != null && data.preview.Length != 0 && data.preview[0] != null)
		{
			preview = data.preview[0];
		}
		// A custom prefab suppresses the height hints even when a preview object exists.
		if (data.customPrefabData != null)
		{
			preview = null;
		}
		FastList<(string, bool, bool, KeyCode[])> controls = new FastList<(string, bool, bool, KeyCode[])>(8, false);
		controls.Add(("Rotate", false, true, new KeyCode[] { KeyCode.Q, KeyCode.E }));
		controls.Add(("Cancel Placement", false, true, new KeyCode[] { KeyCode.Escape }));
		controls.Add(("Place", false, true, new KeyCode[] { KeyCode.Mouse0 }));
		if (preview != null)
		{
			ModularBuilding building = preview.GetComponent<ModularBuilding>();
			if (building != null && building.allowHeightVariation)
			{
				controls.Add(("Change height", false, true, new KeyCode[] { KeyCode.LeftControl, KeyCode.Q, KeyCode.E }));
			}
			else if (preview.GetComponent<DynamicHeightObject>() != null)
			{
				// Unlike the modular building case, this entry has no key list and uses different
				// flag values.
				controls.Add(("Change height", true, false, new KeyCode[0]));
			}
		}
		DrawControls(controls);
	}

	private void ShowAvailableControls(CustomBattleEditor.SelectionData data)
	{
		// With nothing selected this returns before refreshing the hide timer, so a visible bar
		// disappears within 0.2 seconds.
		if (data.selectedUnits == null || data.selectedUnits.Count == 0 || data.selectedUnits[0] == null)
		{
			return;
		}
		ShowAvailableControls();
		FastList<(string, bool, bool, KeyCode[])> controls = new FastList<(string, bool, bool, KeyCode[])>(8, false);
		controls.Add(("Rotate", false, true, new KeyCode[] { KeyCode.Q, KeyCode.E }));
		controls.Add(("Delete", false, true, new KeyCode[] { KeyCode.Delete }));
		controls.Add(("Deselect", false, true, new KeyCode[] { KeyCode.Escape }));
		controls.Add(("Duplicate", false, true, new KeyCode[] { KeyCode.LeftControl, KeyCode.D }));
		DrawControls(controls);
	}

	private void ShowAvailableControls()
	{
		// Cancelling and re-scheduling by name restarts the 0.2-second countdown on each call. The
		// string must match the HideAvailableControls method name, or nothing is hidden.
		CancelInvoke("HideAvailableControls");
		Invoke("HideAvailableControls", 0.2f);
	}

	private void DrawControls(FastList<(string, bool, bool, KeyCode[])> options)
	{
		float totalWidth = 0f;
		if (controlsPanelItems.Count > options.Count)
		{
			int firstRemoved = controlsPanelItems.Count - options.Count;
			for (int i = controlsPanelItems.Count - 1; i >= firstRemoved; i--)
			{
				Destroy(controlsPanelItems[i].gameObject);
				controlsPanelItems.RemoveAt(i);
			}
		}
		// Existing items are reused in order and new ones are created only past the pool's end.
		// Each item's x is the running width plus half its own width, and its y is its own height.
		for (int i = 0; i < options.Count; i++)
		{
			ControlsPanelItem item;
			if (i < controlsPanelItems.Count)
			{
				item = controlsPanelItems[i];
			}
			else
			{
				// New items are cloned from the prefab as siblings under the prefab's parent.
				item = Instantiate(controlsPanelItemPrefab, controlsPanelItemPrefab.transform.parent).GetComponent<ControlsPanelItem>();
				controlsPanelItems.Add(item);
			}
			item.gameObject.SetActive(true);
			item.SetText(options[i].Item1, options[i].Item2, options[i].Item3, options[i].Item4);
			item.Rt.anchoredPosition = new Vector2(totalWidth + item.Rt.sizeDelta.x * 0.5f, item.Rt.sizeDelta.y);
			totalWidth += item.Rt.sizeDelta.x + 5f;
		}
		// Shifts the row left by half the total width, which includes the trailing 5-unit gap.
		// Widths 100 and 60 give 50 and 135 with a total of 170, ending at -35 and 50.
		for (int i = 0; i < options.Count; i++)
		{
			controlsPanelItems[i].Rt.anchoredPosition -= new Vector2(totalWidth * 0.5f, 0f);
		}
	}

	/// <summary>
	/// Items are only deactivated, not destroyed, so DrawControls can reuse them next time.
	/// </summary>
	private void HideAvailableControls()
	{
		for (int i = 0; i < controlsPanelItems.Count; i++)
		{
			controlsPanelItems[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Row data for the placement list view. DrawItem rebinds a row element to this data, so every
	/// listener is removed before one is added; otherwise handlers would pile up each time a row
	/// element is drawn again.
	/// </summary>
	public class PlacementItemData : UI_ListView.UI_ListViewItemData
	{
		public int id;

		public Unit.UnitType type;

		public bool isObject;

		public bool isEquipment;

		public bool isEnvironment;

		public bool isPreset;

		public string name;

		public string description;

		public Sprite icon;

		public Unit.UnitEra era;

		public (int, Sprite, Sprite, string)[] variants;

		public CustomUnitCreator.CustomUnitData customData;

		public CustomPrefabData customPrefabData;

		public ObjectDatabase.OD_Object.ObjectFilterCategory objectCategory;

		public EnvironmentDatabase.ED_Object.EnvironmentObjectType environmentType;

		public CustomBattleEditor.PlacementFilter unitFilters;

		public PlacementItemData(int id, Unit.UnitType type, bool isObject, bool isEquipment, bool isEnvironment, bool isPreset, string name, string description, Sprite icon, Unit.UnitEra era, (int, Sprite, Sprite, string)[] variants)
		{
			this.id = id;
			this.type = type;
			this.isObject = isObject;
			this.isEquipment = isEquipment;
			this.isEnvironment = isEnvironment;
			this.isPreset = isPreset;
			this.name = name;
			this.description = description;
			this.icon = icon;
			this.era = era;
			this.variants = variants;
		}

		public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
		{
			PlacementItem pi = (PlacementItem)item;
			pi.nameText.text = this.name;
			pi.nameScrollRect.horizontalNormalizedPosition = 0f;
			// When the name plus 5 units is wider than the viewport, the scroll rect is enabled
			// and its content widened. The hover handlers below then scroll the name and reset it
			// when hovering ends.
			float num = pi.nameText.preferredWidth + 5f;
			if (num > pi.nameScrollRectWidth)
			{
				pi.nameScrollRect.enabled = true;
				pi.nameScrollRect.content.sizeDelta = new Vector2(num, pi.nameScrollRect.content.sizeDelta.y);
			}
			else
			{
				pi.nameScrollRect.enabled = false;
			}
			pi.descriptionText.text = this.description;
			pi.iconImage.sprite = null;
			pi.iconImage.sprite = this.icon;
			pi.deactivated = false;
			pi.variantsButton.gameObject.SetActive(this.variants != null && this.variants.Length != 0);
			pi.variantsButton.image.sprite = null;
			pi.variantsButton.image.sprite = pi.addSprite;
			pi.variantsButtonTooltip.text = "Variants";
			pi.variantsButton.onClick.RemoveAllListeners();
			// Drawing starts from the collapsed state, with the variants panel off and the add
			// sprite shown.
			if (pi.variantsStackPanel.Sr.enabled)
			{
				pi.variantsStackPanel.Sr.enabled = false;
			}
			pi.variantsButton.onClick.AddListener(delegate()
			{
				pi.variantsButton.image.sprite = null;
				// The row counts as collapsed while its height equals its original height, so a
				// click expands it. Any other height makes the click collapse it.
				if (item.rectTransform.sizeDelta.y == item.originalHeight)
				{
					pi.variantsStackPanel.Sr.enabled = true;
					pi.variantsButton.image.sprite = pi.minusSprite;
					pi.variantsButtonTooltip.SetTextAndUpdate("Hide Variants");
					List<UI_StackPanel.UI_StackPanelItemData> list = new List<UI_StackPanel.UI_StackPanelItemData>();
					for (int j = 0; j < this.variants.Length; j++)
					{
						list.Add(new CustomBattleEditor.UnitVariantItemData
						{
							id = this.variants[j].Item1,
							icon = (this.type == Unit.UnitType.Blue) ? this.variants[j].Item2 : this.variants[j].Item3,
							name = this.variants[j].Item4
						});
					}
					// Variants sit five to a row at 70 units each; 7 variants give ceil(1.4) = 2
					// rows, adding 140 to the height.
					float num2 = (float)list.Count / 5f;
					item.SetHeight(item.originalHeight + 70f * Mathf.Ceil(num2));
					pi.variantsStackPanel.SetData(list);
					pi.variantsStackPanel.ClearItemSelectedEvent();
					pi.variantsStackPanel.onItemSelected += delegate(UI_StackPanel.UI_StackPanelItemData a)
					{
						// Picking a variant raises the list's item-selected event with a copy of
						// this row. The copy takes the variant's id and has no variants.
						pi.listView.InvokeOnItemSelected(new CustomBattleEditor.PlacementItemData(((CustomBattleEditor.UnitVariantItemData)pi.variantsStackPanel.SelectedItemData).id, this.type, this.isObject, this.isEquipment, this.isEnvironment, this.isPreset, this.name, this.description, this.icon, this.era, null));
					};
					return;
				}
				item.ResetHeight();
				pi.variantsButton.image.sprite = pi.addSprite;
				pi.variantsButtonTooltip.SetTextAndUpdate("Variants");
			});
			pi.hoverDetector.onHoverStarted.RemoveAllListeners();
			// The bookmark button appears on hover only for items that are neither custom units
			// nor presets.
			if (this.customData == null && !this.isPreset)
			{
				pi.hoverDetector.onHoverStarted.AddListener(delegate()
				{
					pi.bookmarkButton.gameObject.SetActive(true);
				});
			}
			pi.hoverDetector.onHoverEnded.RemoveAllListeners();
			pi.hoverDetector.onHoverEnded.AddListener(delegate()
			{
				pi.bookmarkButton.gameObject.SetActive(false);
				if (pi.nameScrollRect != null)
				{
					pi.nameScrollRect.horizontalNormalizedPosition = 0f;
				}
			});
			pi.hoverDetector.onWhileHovered.RemoveAllListeners();
			pi.hoverDetector.onWhileHovered.AddListener(delegate()
			{
				if (pi.nameScrollRect != null)
				{
					pi.nameScrollRect.horizontalNormalizedPosition += Time.deltaTime * 1f;
				}
			});
			pi.bookmarkButton.gameObject.SetActive(false);
			// The closure below captures isBookmarked and updates it after each toggle, so the
			// images follow the value Bookmark returns.
			bool isBookmarked = CustomBattleEditor.Instance.IsBookmarked(this.id, this.GetItemType());
			pi.bookmarkButtonOffImage.enabled = !isBookmarked;
			pi.bookmarkButtonOnImage.enabled = isBookmarked;
			pi.bookmarkButtonTooltip.text = (isBookmarked ? "Remove bookmark" : "Bookmark");
			pi.bookmarkButton.onClick.RemoveAllListeners();
			pi.bookmarkButton.onClick.AddListener(delegate()
			{
				isBookmarked = CustomBattleEditor.Instance.Bookmark(this.id, this.GetItemType());
				pi.bookmarkButtonOffImage.enabled = !isBookmarked;
				pi.bookmarkButtonOnImage.enabled = isBookmarked;
				pi.bookmarkButtonTooltip.SetTextAndUpdate(isBookmarked ? "Remove bookmark" : "Bookmark");
				// When the switch is at index 7, the list is redrawn and its scroll position
				// restored, so the view does not jump.
				if (CustomBattleEditor.Instance.placementTypeSwitch.SelectedIndex == 7)
				{
					float verticalNormalizedPosition = CustomBattleEditor.Instance.placementListView.GetComponent<ScrollRect>().verticalNormalizedPosition;
					CustomBattleEditor.Instance.DrawPlacementList();
					CustomBattleEditor.Instance.placementListView.GetComponent<ScrollRect>().verticalNormalizedPosition = verticalNormalizedPosition;
				}
			});
		}

		/// <summary>
		/// The checks run in a fixed order: object, equipment, environment, preset, then unit side.
		/// A None side maps to zombie, and any other side falls back to BlueUnit. The result is the
		/// bookmark key, so reordering the checks would change which bookmark a row reads.
		/// </summary>
		public CustomBattleEditor.PlacementItemType GetItemType()
		{
			if (this.isObject)
			{
				return CustomBattleEditor.PlacementItemType.Object;
			}
			if (this.isEquipment)
			{
				return CustomBattleEditor.PlacementItemType.Equipment;
			}
			if (this.isEnvironment)
			{
				return CustomBattleEditor.PlacementItemType.Environment;
			}
			if (this.isPreset)
			{
				return CustomBattleEditor.PlacementItemType.Preset;
			}
			if (this.type == Unit.UnitType.Blue)
			{
				return CustomBattleEditor.PlacementItemType.BlueUnit;
			}
			if (this.type == Unit.UnitType.Red)
			{
				return CustomBattleEditor.PlacementItemType.RedUnit;
			}
			if (this.type == Unit.UnitType.None)
			{
				return CustomBattleEditor.PlacementItemType.ZombieUnit;
			}
			return CustomBattleEditor.PlacementItemType.BlueUnit;
		}
	}

	public class UnitVariantItemData : UI_StackPanel.UI_StackPanelItemData
	{
		public Sprite icon;

		public string name;

		public int id;

		public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
		{
			((UnitVariantItem)item).iconImage.sprite = null;
			((UnitVariantItem)item).iconImage.sprite = this.icon;
			List<string> list = new List<string>();
			// Each bracketed segment of the name becomes one tooltip line. The lazy match keeps
			// pairs apart: "X [a] [b]" yields "a" and "b", and a name without brackets yields an
			// empty tooltip.
			System.Text.RegularExpressions.MatchCollection matchCollection = System.Text.RegularExpressions.Regex.Matches(this.name, "\\[(.*?)\\]");
			if (matchCollection != null)
			{
				for (int i = 0; i < matchCollection.Count; i++)
				{
					list.Add(matchCollection[i].Value.Replace("[", "").Replace("]", ""));
				}
			}
			((UnitVariantItem)item).tooltip.SetTooltipData(list.ToArray());
		}
	}

	[Serializable]
	public class PreviewData
	{
		/// <summary>
		/// originalPrefabData starts equal to customPrefabData. This lets customPrefabData be
		/// changed later while the starting prefab data is kept.
		/// </summary>
		public PreviewData(GameObject[] currentPreview, int currentId, Unit.UnitType currentType, bool currentIsObject = false, bool currentIsEquipment = false, bool currentIsVehicle = false, bool currentIsEnvironment = false, int currentVariantIndex = -1, CustomUnitCreator.CustomUnitData customUnitData = null, CustomPrefabData customPrefabData = null)
		{
			this.preview = currentPreview;
			this.id = currentId;
			this.type = currentType;
			this.isObject = currentIsObject;
			this.isEquipment = currentIsEquipment;
			this.isVehicle = currentIsVehicle;
			this.isEnvironment = currentIsEnvironment;
			this.variantIndex = currentVariantIndex;
			this.customUnitData = customUnitData;
			this.customPrefabData = customPrefabData;
			this.originalPrefabData = customPrefabData;
		}

		public PreviewData()
		{
		}

		public void Set(int currentId, Unit.UnitType currentType, bool currentIsObject = false, bool currentIsEquipment = false, bool currentIsVehicle = false, bool currentIsEnvironment = false, int currentVariantIndex = -1, CustomUnitCreator.CustomUnitData customUnitData = null, CustomPrefabData customPrefabData = null)
		{
			this.id = currentId;
			this.type = currentType;
			this.isObject = currentIsObject;
			this.isEquipment = currentIsEquipment;
			this.isVehicle = currentIsVehicle;
			this.isEnvironment = currentIsEnvironment;
			this.variantIndex = currentVariantIndex;
			this.customUnitData = customUnitData;
			this.customPrefabData = customPrefabData;
			this.originalPrefabData = customPrefabData;
		}

		/// <summary>
		/// Copies every field except preview, including pd's originalPrefabData rather than
		/// resetting it from customPrefabData.
		/// </summary>
		public void Set(CustomBattleEditor.PreviewData pd)
		{
			this.id = pd.id;
			this.type = pd.type;
			this.isObject = pd.isObject;
			this.isEquipment = pd.isEquipment;
			this.isVehicle = pd.isVehicle;
			this.isEnvironment = pd.isEnvironment;
			this.variantIndex = pd.variantIndex;
			this.customUnitData = pd.customUnitData;
			this.customPrefabData = pd.customPrefabData;
			this.originalPrefabData = pd.originalPrefabData;
		}

		public static CustomBattleEditor.PreviewData FromCustomBattleObject(CustomBattleData.CustomBattleObject cbo)
		{
			// A saved object carries no preview objects and no prefab data, and isVehicle is
			// always false here.
			return new CustomBattleEditor.PreviewData(null, cbo.id, cbo.type, cbo.isObject, cbo.isEquipment, false, cbo.isEnvironment, cbo.variantIndex, cbo.customData, null);
		}

		public bool IsUnit
		{
			get
			{
				// Only the object, equipment and environment flags are checked, so a vehicle or a
				// preset still counts as a unit.
				return !this.isObject && !this.isEquipment && !this.isEnvironment;
			}
		}

		public GameObject[] preview;

		public int id;

		public int variantIndex;

		public Unit.UnitType type;

		public bool isObject;

		public bool isEquipment;

		public bool isVehicle;

		public bool isEnvironment;

		public CustomUnitCreator.CustomUnitData customUnitData;

		public CustomPrefabData customPrefabData;

		public CustomPrefabData originalPrefabData;
	}

	[Serializable]
	public partial class ReferenceData
	{
		public GameObject player;

		public List<CustomBattleEditorUnit> squadUnits;

		public CustomBattleEditorUnit eliminationTarget;

		public List<GameObject> blueSpawnFlags;

		public List<GameObject> redSpawnFlags;

		public List<GameObject> flags;

		public GameObject target;

		public List<GameObject> hostages;

		public GameObject evacZone;

		public List<GameObject> zombieSpawnPoints;
	}
}
