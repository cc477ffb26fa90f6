/*
 * Edits the settings of the one selected UnitSpawner: team, endless or fixed spawn count, spawn
 * direction, spawn limit, and the ordered queue of units it spawns. Init builds two unit catalogs
 * once from GameManager.unitDatabase, a general one and a zombie one. It also wires each control
 * so that a change writes straight into currentSpawner. Activate picks the spawner, and
 * DisplaySpawnerSettings copies its values into the controls while dontUpdate keeps those
 * callbacks from writing them back. The nested item data classes draw the catalog and queue rows
 * and change the queue through the static instance. Copy and paste go through UnitSpawnerData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UnitSpawnerPanel : EditorObjectSettingsPanel {
	/// <summary>
	/// Set in Init. The nested item classes reach currentSpawner and the list refresh through it,
	/// so with several panels the last one initialized serves them all.
	/// </summary>
	private static UnitSpawnerPanel instance;

	public UI_Selection unitTypeSelection;
	public ToggleButtonSwitch spawnAmountSwitch;
	/// <summary>
	/// Target panel heights, indexed by the spawn amount switch; index 0 is endless spawning and 1
	/// is a fixed count.
	/// </summary>
	public float[] spawnAmountSwitchHeights;
	public InputField spawnAmountInputField;
	public Slider spawnDirectionSlider;
	public InputField unitSpawnLimitInputField;
	public Sprite defaultCustomUnitIcon;

	public UI_ListView listView;
	public UI_ListView unitPlacementListView;
	public InputField unitNameFilter;

	public GameObject flatArrowPrefab;
	private GameObject flatArrow;

	private RectTransform rt;

	/// <summary>
	/// Catalog rows in order: id, name, custom data (null for built-in units), blue icon, red icon
	/// and description. Every custom unit gets id 10000 and is told apart only by its custom data.
	/// </summary>
	private List<Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>> availableUnits = new List<Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>>();
	private List<Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>> availableZombieUnits = new List<Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>>();

	private UnitSpawner currentSpawner;
	/// <summary>
	/// True while DisplaySpawnerSettings fills the controls, so their change callbacks skip writing
	/// to the spawner; it is cleared 0.2 later.
	/// </summary>
	private bool dontUpdate;

	protected override void Init () {
		instance = this;

		rt = GetComponent<RectTransform>();

		spawnAmountSwitch.dontAutoSet = true;

		// Refreshes the catalog on any team change. A second handler below also stores the team,
		// but only when a spawner is shown.
		unitTypeSelection.onValueChanged += delegate {
			UpdatePlacementList();
		};
		unitNameFilter.onValueChanged.AddListener(delegate {
			UpdatePlacementList();
		});

		// A built-in unit with equipment enters only if it uses no horse, elephant or siege weapon
		// and is not hidden. One without equipment enters only if its data asset name contains
		// "Snowman".
		foreach (var unit in GameManager.unitDatabase.units) {
			if(unit.dataAsset == null) continue;
			if(unit.equipmentData != null) {
				if (unit.equipmentData.useHorse || unit.equipmentData.useElephant || unit.equipmentData.siegeWeaponPrefab > 0)
					continue;
				if (unit.hide)
					continue;
			} else if (!unit.dataAsset.name.Contains("Snowman")) {
				continue;
			}

			availableUnits.Add(new Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>(unit.id, unit.name, null, unit.blueIcon, unit.redIcon, unit.description));
		}

		// The zombie catalog takes units without equipment whose name contains "Zombie" and that
		// are not custom units.
		foreach (var unit in GameManager.unitDatabase.units) {
			if(unit.dataAsset == null) continue;
			if(unit.equipmentData != null) continue;

			if (unit.name.Contains("Zombie") && !unit.isCustomUnit)
				availableZombieUnits.Add(new Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>(unit.id, unit.name, null, unit.blueIcon, unit.redIcon, unit.description));
		}

		// A custom unit needs custom data with inner data, and that data must not be excluded from
		// spawners.
		foreach (var unit in GameManager.unitDatabase.customUnits) {
			if(unit.customUnitData == null || unit.customUnitData.data == null) continue;
			if (unit.customUnitData.data.CannotBeUsedInSpawnerAndTransportVehicle())
				continue;

			availableUnits.Add(new Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>(10000, unit.name, unit.customUnitData, unit.blueIcon, unit.redIcon, unit.description));
		}

		UpdatePlacementList();

		unitPlacementListView.onItemSelected += delegate (UI_ListView.UI_ListViewItemData data) {
			if (currentSpawner != null) {
				// A catalog click appends an entry with 3 as its next spawn time, which the queue
				// list then shows in that row's cooldown field.
				currentSpawner.queue.queue.Add(new UnitSpawner.SpawningQueue.SpawningQueueEntry(((MiniUnitPlacementItemData)data).id, 3f, ((MiniUnitPlacementItemData)data).customData));
			}

			UpdateSpawnListView();
		};

		spawnAmountInputField.onEndEdit.AddListener(delegate {
			// Only fixed-count mode reads the field; in endless mode SpawnIterations stays
			// int.MaxValue.
			if (currentSpawner != null && !dontUpdate && spawnAmountSwitch.SelectedIndex != 0) {
				currentSpawner.queue.SpawnIterations = int.Parse(spawnAmountInputField.text);
			}
		});

		spawnAmountSwitch.onValueChanged += delegate {
			if (currentSpawner != null && !dontUpdate) {
				// Endless mode is stored as int.MaxValue. Switching to index 1 reads the field, so
				// "5" gives five iterations.
				if(spawnAmountSwitch.SelectedIndex == 0) {
					currentSpawner.queue.SpawnIterations = int.MaxValue;
				} else {
					currentSpawner.queue.SpawnIterations = int.Parse(spawnAmountInputField.text);
				}
			}
		};

		unitTypeSelection.onValueChanged += delegate {
			if (currentSpawner != null && !dontUpdate) {
				// Index 0 maps to Blue and any other index to Red. Both lists are redrawn because
				// their rows pick the blue or red sprite from this selection.
				currentSpawner.queue.UnitType = unitTypeSelection.Index == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red;

				UpdatePlacementList();
				UpdateSpawnListView();
			}
		};

		spawnDirectionSlider.onValueChanged.AddListener(delegate {
			if (currentSpawner != null && !dontUpdate) {
				
				currentSpawner.spawnDirection = spawnDirectionSlider.value;
				if(flatArrow != null) {
					SetDirectionMarker(currentSpawner.transform.position, currentSpawner.spawnDirection);
				}
			}
		});

		unitSpawnLimitInputField.onValueChanged.AddListener(delegate {
			int result;
			// TryParse ignores text that is not a whole number, so the last valid limit stays in
			// place.
			if (currentSpawner != null && !dontUpdate && int.TryParse(unitSpawnLimitInputField.text, out result)) {
				currentSpawner.spawnLimit = result;
			}
		});

		// The panel stays hidden until Activate finds a spawner.
		gameObject.SetActive(false);
	}

	protected override void Activate (List<GameObject> selectedUnits) {
		// Two or more spawners in the selection show the error panel and leave the shown spawner
		// as it was.
		if (selectedUnits.Where(n => n != null && n.GetComponent<UnitSpawner>() != null).Count() > 1) {
			ShowErrorPanel();
			return;
		} else
			HideErrorPanel();

		// With at most one spawner selected, the loop keeps the last match. A selection without a
		// spawner does not clear currentSpawner.
		for (int i = 0; i < selectedUnits.Count; i++) {
			if (selectedUnits[i].GetComponent<UnitSpawner>() != null) {
				currentSpawner = selectedUnits[i].GetComponent<UnitSpawner>();
			}
		}

		if (currentSpawner != null) {
			DisplaySpawnerSettings();

			// The arrow is made once and reused until OnDisable destroys it; HideInHierarchy keeps
			// it out of the hierarchy view.
			if(flatArrow == null) {
				flatArrow = Instantiate(flatArrowPrefab);
				flatArrow.hideFlags = HideFlags.HideInHierarchy;
			}
			SetDirectionMarker(currentSpawner.transform.position, currentSpawner.spawnDirection);

		} else if (gameObject.activeInHierarchy) {
			gameObject.SetActive(false);
		}
	}

	private void DisplaySpawnerSettings() {
		dontUpdate = true;

		if (!gameObject.activeInHierarchy)
			gameObject.SetActive(true);

		unitTypeSelection.Index = currentSpawner.queue.UnitType == Unit.UnitType.Blue ? 0 : 1;
		spawnDirectionSlider.value = currentSpawner.spawnDirection;
		unitSpawnLimitInputField.text = currentSpawner.spawnLimit.ToString();

		// A zombie spawner fixes the team control, so its queue can only be changed in ways that
		// match the zombie catalog.
		if (currentSpawner.isZombieSpawner) {
			unitTypeSelection.Interactable = false;
		} else {
			unitTypeSelection.Interactable = true;
		}

		// Only int.MaxValue selects endless mode. Any other count selects fixed mode and fills the
		// field; in endless mode the field is preset to "1".
		spawnAmountSwitch.SelectedIndex = currentSpawner.queue.SpawnIterations == int.MaxValue ? 0 : 1;
		if (spawnAmountSwitch.SelectedIndex == 1) {
			spawnAmountInputField.text = currentSpawner.queue.SpawnIterations.ToString();
		} else {
			spawnAmountInputField.text = "1";
		}

		// Clearing the filter fires its change listener when the text actually changes, which
		// rebuilds the catalog for this spawner.
		unitNameFilter.text = "";

		UpdateSpawnListView();
		UpdatePlacementList();

		SetDirectionMarker(transform.position, currentSpawner.spawnDirection);

		// The delay covers control callbacks that fire after this method returns, so they cannot
		// write UI values back into the spawner.
		this.SuperInvoke(() => dontUpdate = false, 0.2f);
	}

	private void Update() {
		if (spawnAmountSwitch.SelectedIndex == 0) {
			if (spawnAmountInputField.gameObject.activeInHierarchy)
				spawnAmountInputField.gameObject.SetActive(false);
		} else {
			if (!spawnAmountInputField.gameObject.activeInHierarchy)
				spawnAmountInputField.gameObject.SetActive(true);
		}

		// The height target is spawnAmountSwitchHeights at the switch index, so the array needs an
		// entry for every switch position.
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, Mathp.Lerp(rt.sizeDelta.y, spawnAmountSwitchHeights[spawnAmountSwitch.SelectedIndex], Time.deltaTime * 15f));
	}

	private void SetDirectionMarker(Vector3 pos, float direction) {
		if (flatArrow != null) {
			// Places the arrow 4 units from pos. Direction 0 gives offset (-4, 0, 0), and
			// direction 90 rotates it to (0, 0, 4).
			Vector3 rpos = Quaternion.Euler(0, direction, 0) * (-Vector3.right * 4f);
			flatArrow.transform.position = pos + rpos;
			// Looking at pos plus twice the offset aims the arrow away from the spawner along the
			// offset; the 90 degree turn about local x then tips it over.
			flatArrow.transform.LookAt(pos + rpos * 2f);
			flatArrow.transform.Rotate(90, 0, 0);
		}
	}

	private void UpdatePlacementList() {
		List<UI_ListView.UI_ListViewItemData> newdata = new List<UI_ListView.UI_ListViewItemData>();

		// Both the filter and the compared texts are lowercased, so matching ignores case.
		string filter = unitNameFilter.text.ToLower();

		// With no spawner shown, the catalog list is cleared.
		if (currentSpawner != null) {
			List<Tuple<int, string, CustomUnitCreator.CustomUnitData, Sprite, Sprite, string>> list = currentSpawner.isZombieSpawner ? availableZombieUnits : availableUnits;
			
			for(int i = 0; i < list.Count; i++) {
				if(filter == "" || list[i].item2.ToLower().Contains(filter) || list[i].item6.ToLower().Contains(filter))	// Filter by unit name and unit displayed description
					newdata.Add(new MiniUnitPlacementItemData(list[i].item1, list[i].item3, list[i].item2, list[i].item4, list[i].item5));
			}
		}
		unitPlacementListView.SetData(newdata);
	}

	private void UpdateSpawnListView() {
		List<UI_ListView.UI_ListViewItemData> newdata = new List<UI_ListView.UI_ListViewItemData>();

		if (currentSpawner != null && currentSpawner.queue != null) {
			for (int i = 0; i < currentSpawner.queue.queue.Count; i++) {
				// Queue entries at id 10000 or above with custom data are custom units. Their 512
				// icons are made on first display and stored on the custom data, so later
				// refreshes reuse them.
				if (currentSpawner.queue.queue[i].id >= 10000 && currentSpawner.queue.queue[i].customData != null) {
					Sprite blueIcon = currentSpawner.queue.queue[i].customData.blueIcon;
					if (blueIcon == null) 
						blueIcon = currentSpawner.queue.queue[i].customData.blueIcon = CustomUnitCreator.CreateUnitIcon(currentSpawner.queue.queue[i].customData.data, currentSpawner.queue.queue[i].customData, Unit.UnitType.Blue, IconResolution.x512);

					Sprite redIcon = currentSpawner.queue.queue[i].customData.redIcon;
					if (redIcon == null) 
						redIcon = currentSpawner.queue.queue[i].customData.redIcon = CustomUnitCreator.CreateUnitIcon(currentSpawner.queue.queue[i].customData.data, currentSpawner.queue.queue[i].customData, Unit.UnitType.Red, IconResolution.x512);

					newdata.Add(new UnitSpawnItemData(currentSpawner.queue.queue[i].id, currentSpawner.queue.queue[i].customData, currentSpawner.queue.queue[i].customData.name, blueIcon, redIcon, currentSpawner.queue.queue[i].nextSpawnTime));
				} else {
					// Entries whose id the database does not know get no row.
					UnitDatabase.UD_Unit ud = GameManager.unitDatabase.GetUnit(currentSpawner.queue.queue[i].id);

					if (ud != null)
						newdata.Add(new UnitSpawnItemData(currentSpawner.queue.queue[i].id, currentSpawner.queue.queue[i].customData, ud.name, ud.blueIcon, ud.redIcon, currentSpawner.queue.queue[i].nextSpawnTime));
				}
			}
		}
		listView.SetData(newdata);
	}

	public class UnitSpawnItemData : UI_ListView.UI_ListViewItemData {
		public int id;
		public CustomUnitCreator.CustomUnitData customData;
		public string name;
		public Sprite blueIcon;
		public Sprite redIcon;

		public float nextUnitSpawnTime;

		/// <summary>
		/// Handlers are removed before new ones are added, so drawing the same item again does not
		/// stack them. Each handler captures this row's index into the queue.
		/// </summary>
		public override void DrawItem(UI_ListViewItem item, bool isSelected, int index) {
			((UnitSpawnItem)item).cooldownInputField.text = nextUnitSpawnTime.ToString().Replace(",", ".");
			((UnitSpawnItem)item).unitIconImage.sprite = null;
			((UnitSpawnItem)item).unitIconImage.sprite = instance.unitTypeSelection.Index == 0 ? (customData == null ? blueIcon : customData.blueIcon) : (customData == null ? redIcon : customData.redIcon);
			((UnitSpawnItem)item).unitNameText.text = customData == null ? name.Replace("Ally", "Unit").Replace("Enemy", "Unit") : customData.name;

			((UnitSpawnItem)item).deleteButton.onClick.RemoveAllListeners();
			((UnitSpawnItem)item).deleteButton.onClick.AddListener(delegate {
				if (instance.currentSpawner != null) {
					// Removes the entry at this row's index and redraws, so every later row shifts
					// up one place.
					instance.currentSpawner.queue.queue.RemoveAt(index);
					instance.UpdateSpawnListView();
				}
			});

			((UnitSpawnItem)item).moveUpButton.onClick.RemoveAllListeners();
			((UnitSpawnItem)item).moveUpButton.onClick.AddListener(delegate {
				// The top row cannot move up; any other row swaps with the entry above it.
				if (instance.currentSpawner != null && index > 0) {
					var temp = instance.currentSpawner.queue.queue[index];
					instance.currentSpawner.queue.queue[index] = instance.currentSpawner.queue.queue[index - 1];
					instance.currentSpawner.queue.queue[index - 1] = temp;
					instance.UpdateSpawnListView();
				}
			});

			((UnitSpawnItem)item).moveDownButton.onClick.RemoveAllListeners();
			((UnitSpawnItem)item).moveDownButton.onClick.AddListener(delegate {
				// The last row cannot move down; any other row swaps with the entry below it.
				if (instance.currentSpawner != null && index < instance.currentSpawner.queue.queue.Count - 1) {
					var temp = instance.currentSpawner.queue.queue[index];
					instance.currentSpawner.queue.queue[index] = instance.currentSpawner.queue.queue[index + 1];
					instance.currentSpawner.queue.queue[index + 1] = temp;
					instance.UpdateSpawnListView();
				}
			});

			((UnitSpawnItem)item).cooldownInputField.onEndEdit.RemoveAllListeners();
			((UnitSpawnItem)item).cooldownInputField.onEndEdit.AddListener(delegate (string val) {
				if (instance.currentSpawner != null) {
					// Commas become dots and the text is parsed with the invariant culture, so
					// "2,5" and "2.5" both give 2.5.
					instance.currentSpawner.queue.queue[index].nextSpawnTime = float.Parse(((UnitSpawnItem)item).cooldownInputField.text.Replace(",", "."), CultureInfo.InvariantCulture);
				}
			});
		}

		public UnitSpawnItemData(int id, CustomUnitCreator.CustomUnitData customData, string name, Sprite blueIcon, Sprite redIcon, float nextUnitSpawnTime) {
			this.id = id;
			this.customData = customData;
			this.name = name;
			this.blueIcon = blueIcon;
			this.redIcon = redIcon;
			this.nextUnitSpawnTime = nextUnitSpawnTime;
		}
	}

	public class MiniUnitPlacementItemData : UI_ListView.UI_ListViewItemData {
		public int id;
		public CustomUnitCreator.CustomUnitData customData;
		public string name;
		public Sprite blueIcon;
		public Sprite redIcon;

		/// <summary>
		/// Catalog rows show the blue or red icon for the team selected in the panel. In the
		/// tooltip, "Ally" and "Enemy" become "Unit".
		/// </summary>
		public override void DrawItem(UI_ListViewItem item, bool isSelected, int index) {
			((MiniUnitPlacementItem)item).iconImage.sprite = null;
			((MiniUnitPlacementItem)item).iconImage.sprite = instance.unitTypeSelection.Index == 0 ? blueIcon : redIcon;
			((MiniUnitPlacementItem)item).tooltip.text = name.Replace("Ally", "Unit").Replace("Enemy", "Unit");
		}

		public MiniUnitPlacementItemData(int id, CustomUnitCreator.CustomUnitData customData, string name, Sprite blueIcon, Sprite redIcon) {
			this.id = id;
			this.customData = customData;
			this.name = name;
			this.blueIcon = blueIcon;
			this.redIcon = redIcon;
		}
	}

	/// <summary>
	/// Losing the spawner here makes the next Activate choose again; the arrow is destroyed so the
	/// next activation makes a new one.
	/// </summary>
	private void OnDisable() {
		currentSpawner = null;

		if(flatArrow != null)
			Destroy(flatArrow);
	}

	protected override bool AllowPaste(object settings) {
		if (ErrorPanelActive)
			return false;

		// Paste is refused while the error panel shows, and between zombie and non-zombie
		// spawners.
		if (currentSpawner != null && currentSpawner.isZombieSpawner == ((UnitSpawnerData)settings).isZombieSpawner) {
			return true;
		}
		return false;
	}

	protected override object GetCurrentData() {
		if (currentSpawner != null) {
			// Returns null when no spawner is shown.
			return new UnitSpawnerData {
				queue = currentSpawner.queue,
				spawnDirection = currentSpawner.spawnDirection,
				isZombieSpawner = currentSpawner.isZombieSpawner
			};
		}
		return null;
	}

	protected override void Paste(object settings) {
		if (currentSpawner != null) {
			// isZombieSpawner is not copied; AllowPaste already requires it to match. Redisplaying
			// puts the pasted values into the controls.
			currentSpawner.queue = ((UnitSpawnerData)settings).queue;
			currentSpawner.spawnDirection = ((UnitSpawnerData)settings).spawnDirection;
			DisplaySpawnerSettings();
		}
	}


	/// <summary>
	/// Copy and paste settings of a spawner: its queue, its direction and its zombie flag.
	/// </summary>
	[Serializable]
	public class UnitSpawnerData {
		public UnitSpawner.SpawningQueue queue;
		public float spawnDirection;
		public bool isZombieSpawner;
	}
}
