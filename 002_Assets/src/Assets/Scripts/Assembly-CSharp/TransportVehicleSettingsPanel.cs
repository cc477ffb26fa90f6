/*
 * Lets the battle editor change a selected transport vehicle's cargo and drop point. Init builds a
 * fixed catalogue of eligible units, kept alongside a count list (unitAmount). DrawUnitList turns
 * the catalogue, filtered by the search text, into list rows whose less and more buttons change
 * counts through the static instance. Every count change goes through AmountChanged, which
 * rebuilds TransportVehicleData from the counts and writes it onto the vehicle's
 * CustomBattleEditorUnit. The drop point is set from the vector field or by clicking terrain while
 * Update is in picking mode, and a marker floats 5 units above it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TransportVehicleSettingsPanel : EditorObjectSettingsPanel
{
	/// <summary>
	/// Row data for one catalogue entry: it keeps only display values and a key, and reads and
	/// writes counts through the panel's static instance, so the panel's list stays the one store
	/// of counts.
	/// </summary>
	public class DropPlaneUnitItemData : UI_ListView.UI_ListViewItemData
	{
		public Sprite blueIcon;

		public Sprite redIcon;

		public int id;

		public string name;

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
		/// Fills a reused row: chooses the icon by the current vehicle's side, shows the stored
		/// count and replaces both button listeners, so a recycled row never keeps handlers from an
		/// earlier entry. The local amount is captured by both handlers, which change it and write
		/// it back. Entries with id 10000 are looked up by customData, since every custom unit
		/// shares that id.
		/// </summary>
		public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
		{
			DropPlaneUnitItem dropPlaneUnitItem = (DropPlaneUnitItem)item;
			dropPlaneUnitItem.player.SetActive(false);
			dropPlaneUnitItem.unit.SetActive(true);
			dropPlaneUnitItem.iconImage.sprite = null;
			dropPlaneUnitItem.iconImage.sprite = ((instance.currentTransportVehicleType == Unit.UnitType.Blue) ? blueIcon : redIcon);
			dropPlaneUnitItem.nameText.text = name;
			int amount = ((id == 10000) ? instance.GetAmount(customData) : instance.GetAmount(id));
			dropPlaneUnitItem.amountText.text = amount.ToString();
			dropPlaneUnitItem.lessButton.onClick.RemoveAllListeners();
			dropPlaneUnitItem.lessButton.onClick.AddListener(delegate
			{
				// Decrementing stops at zero, so a count of 0 stays 0, but the vehicle data is
				// still saved again through AmountChanged.
				amount--;
				if (amount < 0)
				{
					amount = 0;
				}
				if (id != 10000)
				{
					instance.SetAmount(id, amount);
				}
				else
				{
					instance.SetAmount(customData, amount);
				}
				instance.AmountChanged();
				dropPlaneUnitItem.amountText.text = amount.ToString();
			});
			dropPlaneUnitItem.moreButton.onClick.RemoveAllListeners();
			dropPlaneUnitItem.moreButton.onClick.AddListener(delegate
			{
				// Adds only while the total over all entries is below the number of placement
				// points: with 4 points and counts 3 and 1, further presses do nothing. The inner
				// clamp caps this one entry at the same capacity.
				if (instance.TotalUnitAmount < instance.currentTransportVehicle.unitPlacementPoints.Length)
				{
					amount++;
					if (amount > instance.currentTransportVehicle.unitPlacementPoints.Length)
					{
						amount = instance.currentTransportVehicle.unitPlacementPoints.Length;
					}
					if (id != 10000)
					{
						instance.SetAmount(id, amount);
					}
					else
					{
						instance.SetAmount(customData, amount);
					}
					instance.AmountChanged();
					dropPlaneUnitItem.amountText.text = amount.ToString();
				}
			});
		}
	}

	public Button setLocationButton;

	public UI_Vector3Field dropLocationField;

	public Text unitsText;

	public Button resetButton;

	public InputField searchInputField;

	public UI_ListView listView;

	public GameObject dropLocationMarkerPrefab;

	/// <summary>
	/// Created in Init and hidden from the hierarchy and from saving; shown while a vehicle is
	/// displayed and hidden in OnDisable.
	/// </summary>
	private GameObject currentDropLocationMarker;

	/// <summary>
	/// Index i here matches index i in unitAmount, because Init and LoadAmountFromData always
	/// append to both lists together.
	/// </summary>
	private List<UnitDatabase.UD_Unit> allUnits = new List<UnitDatabase.UD_Unit>();

	/// <summary>
	/// One (id, count, custom data) record per catalogue entry; counts are zeroed rather than
	/// removed, so the records carry over from one vehicle to the next.
	/// </summary>
	private List<Tuple<int, int, CustomUnitCreator.CustomUnitData>> unitAmount = new List<Tuple<int, int, CustomUnitCreator.CustomUnitData>>();

	private TransportVehicleComponent currentTransportVehicle;

	/// <summary>
	/// Side of the current vehicle; DrawItem uses it to choose the blue or red icon.
	/// </summary>
	private Unit.UnitType currentTransportVehicleType;

	/// <summary>
	/// True while Update makes the marker follow the mouse to pick a drop point.
	/// </summary>
	private bool isSelectingDropLocation;

	/// <summary>
	/// Drop point when picking began; Escape moves the marker back to it.
	/// </summary>
	private Vector3 startDropLocation;

	/// <summary>
	/// Counts down every frame, is pushed back to 0.2 s while the cursor is over terrain during
	/// picking, and is zeroed on disable.
	/// </summary>
	public float deselectTimer;

	/// <summary>
	/// Set in Init; row handlers reach the panel through it, so they talk to whichever panel ran
	/// Init last.
	/// </summary>
	private static TransportVehicleSettingsPanel instance;

	/// <summary>
	/// Sum of all counts, checked against the vehicle's placement point count; counts 2, 0 and 3
	/// give 5.
	/// </summary>
	private int TotalUnitAmount
	{
		get
		{
			int num = 0;
			for (int i = 0; i < unitAmount.Count; i++)
			{
				num += unitAmount[i].item2;
			}
			return num;
		}
	}

	/// <summary>
	/// Builds a new object from the drop field and every entry whose count is above zero, so
	/// entries at zero are left out; it never edits the vehicle's existing object.
	/// </summary>
	private CustomBattleData.CustomBattleObject.TransportVehicleData CurrentTransportVehicleData
	{
		get
		{
			CustomBattleData.CustomBattleObject.TransportVehicleData transportVehicleData = new CustomBattleData.CustomBattleObject.TransportVehicleData();
			transportVehicleData.dropPosition = dropLocationField.Value;
			transportVehicleData.unitPlaceData = new List<CustomBattleData.CustomBattleObject.TransportVehicleData.TransportVehicleUnitData>();
			for (int i = 0; i < unitAmount.Count; i++)
			{
				if (unitAmount[i].item2 > 0)
				{
					transportVehicleData.unitPlaceData.Add(new CustomBattleData.CustomBattleObject.TransportVehicleData.TransportVehicleUnitData(unitAmount[i].item1, unitAmount[i].item2, unitAmount[i].item3));
				}
			}
			return transportVehicleData;
		}
	}

	public static TransportVehicleSettingsPanel Instance => instance;

	/// <summary>
	/// Order matters: instance is set first, the marker exists before any handler moves it, and the
	/// catalogue is full before Start draws the list.
	/// </summary>
	protected override void Init()
	{
		instance = this;
		currentDropLocationMarker = UnityEngine.Object.Instantiate(dropLocationMarkerPrefab);
		currentDropLocationMarker.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
		currentDropLocationMarker.SetActive(false);
		searchInputField.onValueChanged.AddListener(delegate
		{
			DrawUnitList();
		});
		foreach (UnitDatabase.UD_Unit unit in GameManager.unitDatabase.units)
		{
			// Skips units with no prefab and ZombieUnit prefabs; units with Zombie_AI get in
			// without the blacklist, hidden, default-equipment and passive-controller checks the
			// others must pass.
			if (!(unit.Prefab == null) && !(unit.Prefab.GetComponent<ZombieUnit>() != null))
			{
				if (unit.Prefab.GetComponent<Zombie_AI>() != null)
				{
					allUnits.Add(unit.Clone());
					unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(unit.id, 0, null));
				}
				else if (!unit.blackListed && !unit.hide && !(unit.equipmentData == null) && unit.equipmentData.IsDefaultUnit && !(unit.Prefab.GetComponent<PassiveUnitController>() != null))
				{
					allUnits.Add(unit.Clone());
					unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(unit.id, 0, null));
				}
			}
		}
		// Custom units are admitted unless their data says they cannot be used in spawners and
		// transport vehicles; they are told apart by customUnitData, not by id.
		foreach (UnitDatabase.UD_Unit customUnit in GameManager.unitDatabase.customUnits)
		{
			if (!(customUnit.customUnitData == null) && !(customUnit.customUnitData.data == null) && !customUnit.customUnitData.data.CannotBeUsedInSpawnerAndTransportVehicle())
			{
				allUnits.Add(customUnit.Clone());
				// Uses the clone's customUnitData, the object DrawUnitList later gives to rows, so
				// the == lookups in GetAmount and SetAmount find this record.
				unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(10000, 0, allUnits[allUnits.Count - 1].customUnitData));
			}
		}
		// Typed edits move the vehicle's drop point and the marker together; ignored while no
		// vehicle is selected.
		dropLocationField.onValueChanged += delegate(Vector3 position)
		{
			if (currentTransportVehicle != null)
			{
				currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData.dropPosition = position;
				currentDropLocationMarker.transform.position = position + Vector3.up * 5f;
			}
		};
		resetButton.onClick.AddListener(delegate
		{
			ResetUnitAmount();
		});
		// Starts picking mode and remembers the current drop point so Escape can restore the
		// marker.
		setLocationButton.onClick.AddListener(delegate
		{
			if (currentTransportVehicle != null)
			{
				isSelectingDropLocation = true;
				startDropLocation = currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData.dropPosition;
			}
		});
	}

	private void Start()
	{
		DrawUnitList();
	}

	/// <summary>
	/// Clearing the search also redraws the list through the search field's listener. Only a single
	/// selection with a TransportVehicleComponent is accepted; anything else hides the panel.
	/// </summary>
	protected override void Activate(List<GameObject> selectedUnits)
	{
		searchInputField.text = "";
		// currentTransportVehicle is assigned inside the condition, so it changes only when the
		// first three checks pass.
		if (selectedUnits != null && selectedUnits.Count == 1 && !(selectedUnits[0] == null) && (currentTransportVehicle = selectedUnits[0].GetComponent<TransportVehicleComponent>()) != null)
		{
			// A vehicle without data gets a new object, so later reads of dropPosition don't hit
			// null.
			if (currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData == null)
			{
				currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData = new CustomBattleData.CustomBattleObject.TransportVehicleData();
			}
			ShowCurrentSettings();
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Zeroes counts without saving, because saving here would overwrite the vehicle's data with
	/// empty counts before it is read. It then loads the stored counts, places the marker, records
	/// the side and redraws.
	/// </summary>
	private void ShowCurrentSettings()
	{
		ResetUnitAmount(ignoreAmountChanged: true);
		SetUnitText(0);
		LoadAmountFromData(currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData);
		currentDropLocationMarker.SetActive(value: true);
		currentDropLocationMarker.transform.position = currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData.dropPosition + Vector3.up * 5f;
		currentTransportVehicleType = currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().unitType;
		DrawUnitList();
	}

	/// <summary>
	/// While picking, it keeps the editor's pauseMenuTimer at 0.2 each frame and ray-casts the
	/// mouse against the TerrainPlane layer. The marker moves to the hit point rounded to two
	/// decimals, so a hit at (12.3456, 0.004, 7.891) becomes (12.35, 0, 7.89). A left click commits
	/// the point to the vehicle and the field. Escape restores the starting point even when the
	/// cursor is off the terrain.
	/// </summary>
	private void Update()
	{
		deselectTimer -= Time.deltaTime;
		if (!isSelectingDropLocation)
		{
			return;
		}
		CustomBattleEditor.Instance.pauseMenuTimer = 0.2f;
		if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hitInfo, float.PositiveInfinity, LayerMask.GetMask("TerrainPlane")))
		{
			Vector3 vector = new Vector3((float)Math.Round(hitInfo.point.x, 2), (float)Math.Round(hitInfo.point.y, 2), (float)Math.Round(hitInfo.point.z, 2));
			currentDropLocationMarker.transform.position = vector + Vector3.up * 5f;
			deselectTimer = 0.2f;
			if (Input.GetKeyDown(KeyCode.Mouse0))
			{
				currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData.dropPosition = vector;
				dropLocationField.Value = vector;
				isSelectingDropLocation = false;
			}
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			currentDropLocationMarker.transform.position = startDropLocation + Vector3.up * 5f;
			isSelectingDropLocation = false;
		}
	}

	/// <summary>
	/// Standard entries are matched by id and custom entries by customData. A custom unit found in
	/// the data but not in the catalogue is rebuilt from its custom data and given 512 blue and red
	/// icons if it lacks them. It is then appended to both lists with its stored count, so it stays
	/// listed from then on.
	/// </summary>
	private void LoadAmountFromData(CustomBattleData.CustomBattleObject.TransportVehicleData tvd)
	{
		dropLocationField.Value = tvd.dropPosition;
		if (tvd.unitPlaceData == null)
		{
			SetUnitText(TotalUnitAmount);
			return;
		}
		for (int i = 0; i < tvd.unitPlaceData.Count; i++)
		{
			bool flag = false;
			for (int j = 0; j < unitAmount.Count; j++)
			{
				if (tvd.unitPlaceData[i].id == 10000)
				{
					if (unitAmount[j].item3 == tvd.unitPlaceData[i].customData)
					{
						unitAmount[j].item2 = tvd.unitPlaceData[i].amount;
						flag = true;
						break;
					}
				}
				else if (unitAmount[j].item1 == tvd.unitPlaceData[i].id)
				{
					unitAmount[j].item2 = tvd.unitPlaceData[i].amount;
				}
			}
			if (!flag && tvd.unitPlaceData[i].id == 10000 && tvd.unitPlaceData[i].customData != null)
			{
				UnitDatabase.UD_Unit uD_Unit = GameManager.unitDatabase.UD_UnitFromCustomUnitData(tvd.unitPlaceData[i].customData);
				if (uD_Unit.customUnitData.blueIcon == null)
				{
					uD_Unit.blueIcon = (uD_Unit.customUnitData.blueIcon = CustomUnitCreator.CreateUnitIcon(uD_Unit.customUnitData.data, uD_Unit.customUnitData, Unit.UnitType.Blue, IconResolution.x512));
				}
				if (uD_Unit.customUnitData.redIcon == null)
				{
					uD_Unit.redIcon = (uD_Unit.customUnitData.redIcon = CustomUnitCreator.CreateUnitIcon(uD_Unit.customUnitData.data, uD_Unit.customUnitData, Unit.UnitType.Red, IconResolution.x512));
				}
				allUnits.Add(uD_Unit);
				unitAmount.Add(new Tuple<int, int, CustomUnitCreator.CustomUnitData>(10000, tvd.unitPlaceData[i].amount, uD_Unit.customUnitData));
			}
		}
		SetUnitText(TotalUnitAmount);
	}

	/// <summary>
	/// Refreshes the header and replaces the vehicle's data with a newly built object; runs after
	/// every count change, including a full reset.
	/// </summary>
	private void AmountChanged()
	{
		SetUnitText(TotalUnitAmount);
		currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData = CurrentTransportVehicleData;
	}

	/// <summary>
	/// With ignoreAmountChanged the vehicle's data is left alone; visible rows are redrawn either
	/// way so they show the zeroed counts.
	/// </summary>
	private void ResetUnitAmount(bool ignoreAmountChanged = false)
	{
		for (int i = 0; i < unitAmount.Count; i++)
		{
			unitAmount[i].item2 = 0;
		}
		if (!ignoreAmountChanged)
		{
			AmountChanged();
		}
		listView.ForceDrawVisibleItems();
	}

	/// <summary>
	/// Shows used over capacity, for example "Units (3 / 8)" for 8 placement points; needs
	/// currentTransportVehicle set.
	/// </summary>
	private void SetUnitText(int unitAmount)
	{
		unitsText.text = "Units (" + unitAmount + " / " + currentTransportVehicle.unitPlacementPoints.Length + ")";
	}

	/// <summary>
	/// Returns the first matching record's count, or 0 if none matches; callers send id 10000 to
	/// the customData overload instead, because all custom entries share it.
	/// </summary>
	private int GetAmount(int id)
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
	/// Updates only the first matching record and does nothing when none matches.
	/// </summary>
	private void SetAmount(int id, int amount)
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
	/// Returns the count of the first record whose custom data is == data, or 0.
	/// </summary>
	private int GetAmount(CustomUnitCreator.CustomUnitData data)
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

	private void SetAmount(CustomUnitCreator.CustomUnitData data, int amount)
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
	/// A search that isn't empty keeps units whose name or description contains the text, ignoring
	/// case, so "rif" matches "Rifleman". Rows read counts when drawn, so filtering never loses a
	/// count.
	/// </summary>
	private void DrawUnitList()
	{
		List<UI_ListView.UI_ListViewItemData> list = new List<UI_ListView.UI_ListViewItemData>();
		string text = searchInputField.text;
		bool flag = !string.IsNullOrEmpty(text);
		for (int i = 0; i < allUnits.Count; i++)
		{
			if (!flag || allUnits[i].name.ToLower().Contains(text.ToLower()) || allUnits[i].description.ToLower().Contains(text.ToLower()))
			{
				list.Add(new DropPlaneUnitItemData(allUnits[i].blueIcon, allUnits[i].redIcon, allUnits[i].id, allUnits[i].name, allUnits[i].customUnitData));
			}
		}
		listView.SetData(list);
	}

	/// <summary>
	/// Hides the marker while the panel is closed; the null check covers a disable before Init has
	/// created it.
	/// </summary>
	private void OnDisable()
	{
		deselectTimer = 0f;
		if (currentDropLocationMarker != null)
		{
			currentDropLocationMarker.SetActive(value: false);
		}
	}

	/// <summary>
	/// Hands out the vehicle's own data object, not a copy, or null when no vehicle is selected.
	/// </summary>
	protected override object GetCurrentData()
	{
		if (currentTransportVehicle != null)
		{
			return currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData;
		}
		return null;
	}

	/// <summary>
	/// Assigns the given object directly as the vehicle's data, then ShowCurrentSettings reloads
	/// counts and marker from it; an object of another type makes the cast throw.
	/// </summary>
	protected override void Paste(object settings)
	{
		if (currentTransportVehicle != null)
		{
			currentTransportVehicle.GetComponent<CustomBattleEditorUnit>().transportVehicleData = (CustomBattleData.CustomBattleObject.TransportVehicleData)settings;
			ShowCurrentSettings();
		}
	}
}
