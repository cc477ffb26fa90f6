/*
 * Connects the editor's controls to their actions, builds and filters the placement list, creates
 * previews and special markers, tracks the selection, and converts the scene to CustomBattleData
 * and back. InitUI registers every listener once. The listeners lead into PlacementItemClicked,
 * Recreate, DeleteObject, SelectUnits and the file browser. Saving reads every
 * CustomBattleEditorUnit through GetCurrentObjects and the panel controls through
 * GetCurrentBattleData. LoadBattle's coroutine destroys the current objects, resets the UI,
 * restores settings without raising change events, loads the objects over several frames, then
 * drains PostObjectLoadingRoutine. DrawPlacementList reads the arrays that CreatePlacementData
 * fills, so those arrays must exist first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

// The editor's core: UI set-up, the placement list, preview handling, selection, and saving and loading battles.
public partial class CustomBattleEditor : MonoBehaviour
{
    public delegate void FinishedBattleLoading();

    /// <summary>
    /// The order matters: DrawPlacementList compares the tab index with these values. Indices 0 to
    /// 2 are the unit tabs, and they also index its factions array, so ZombieUnit maps to
    /// Unit.UnitType.None. Any tab index above Preset is a bookmark tab.
    /// </summary>
    public enum PlacementItemType { BlueUnit, RedUnit, ZombieUnit, Object, Equipment, Environment, Preset }

    // Unit kinds for the unit filter, from the unit's AI type.
    public enum PlacementFilter { All, Melee, Ranged, Explosive, Support, Passive }

    // The index order of the game mode selection (CustomBattleData.gameModeIndex).
    public enum GAMEMODE { Normal, Checkpoint, Conquest, KingOfTheHill, ZombieSurvival, Elimination, Hostage }

    /// <summary>
    /// The outcome of testing whether the preview may be placed: a yes or no, the message to show
    /// when it is no, and the generic building system's neighbours and node when a building part is
    /// involved.
    /// </summary>
    public struct PlacementTestResult
    {
        public bool allowPlacement;
        public string errorMessage;
        public bool useGenericBuildingSystemColor;
        public GenericBuildingSystemObject[] buildingNeighbours;
        public GenericBuildingSystemObject.PlacementNode buildingPlacementNode;

        /// <summary>
        /// The building fields default to false or null, so a plain allow or deny result needs only
        /// the first two arguments.
        /// </summary>
        public PlacementTestResult(bool allowPlacement, string errorMessage, bool useGenericBuildingSystemColor = false, GenericBuildingSystemObject[] buildingNeighbours = null, GenericBuildingSystemObject.PlacementNode buildingPlacementNode = null)
        {
            this.allowPlacement = allowPlacement;
            this.errorMessage = errorMessage;
            this.useGenericBuildingSystemColor = useGenericBuildingSystemColor;
            this.buildingNeighbours = buildingNeighbours;
            this.buildingPlacementNode = buildingPlacementNode;
        }
    }

    /// <summary>
    /// The editor's selection state. SelectionCode writes selectionRect while the left mouse button
    /// is held, and the lists are handed on through SelectUnits.
    /// </summary>
    public class SelectionData
    {
        public List<GameObject> selectedUnits;
        public List<Renderer> selectedRenderer;
        public List<Material[]> selectedMaterials;
        public List<HighlightPlus.HighlightEffect> highlightEffects;
        public Rect selectionRect; //screen space, set while the mouse drags

        /// <summary>
        /// All four lists start empty rather than null, so callers can add to them without checks.
        /// </summary>
        public static SelectionData Create()
        {
            return new SelectionData { selectedUnits = new List<GameObject>(), selectedRenderer = new List<Renderer>(), selectedMaterials = new List<Material[]>(), highlightEffects = new List<HighlightPlus.HighlightEffect>() };
        }
    }

    public partial class ReferenceData
    {
        /// <summary>
        /// Every list starts empty. The single references (player, target, evacZone,
        /// eliminationTarget) are left null. ClearUIBeforeLoad swaps in a fresh instance made here.
        /// </summary>
        public static ReferenceData Create()
        {
            return new ReferenceData { squadUnits = new List<CustomBattleEditorUnit>(), blueSpawnFlags = new List<GameObject>(), redSpawnFlags = new List<GameObject>(), flags = new List<GameObject>(), hostages = new List<GameObject>(), zombieSpawnPoints = new List<GameObject>() };
        }
    }

    /* INIT */
    private void InitPanels()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        // Without a Canvas among the parents, the editor's own RectTransform stands in as the
        // canvas rect.
        canvasRt = canvas != null ? canvas.GetComponent<RectTransform>() : GetComponent<RectTransform>();
        bookmarks = new Bookmarks();

        //activated for one frame, so that they initialise themselves
        foreach (GameObject go in objectsToActivateOneFrame)
            go.SetActive(true);
        // The switch-off is deferred through SuperInvoke so each object first gets its activation
        // pass. The same objectsToActivateOneFrame collection is read again when the deferred call
        // runs.
        this.SuperInvoke(() => { foreach (GameObject go in objectsToActivateOneFrame) go.SetActive(false); }, 1);

        RegisterDeactivateEventsForAllPanels();
        // Every panel starts hidden; the buttons registered in InitUI toggle them later.
        HideSettingsPanels();
        battleSettingsPanel.SetActive(false);
        environmentSettingsPanel.SetActive(false);
        linePlacementPanel.SetActive(false);
        formationPlacementPanel.SetActive(false);
        eliminationTargetSelectionInfoPanel.SetActive(false);
        squadInfoPanel.SetActive(false);
        backToMainMenuPanel.SetActive(false);
    }

    private void InitPauseMenu()
    {
        // Without a PauseMenu instance the editor adds no pause entries. Nothing else in this
        // method depends on it.
        if (PauseMenu.Instance == null)
            return;
        // PauseMenu runs an entry's action and then closes itself if it is still open. Continue
        // closes the menu itself. Save closes it first, which restores the time scale, and only
        // then opens the save browser through the save button. Play and Main Menu leave the
        // closing to PauseMenu.
        PauseMenu.Instance.Init(new Tuple<string, Action>[] {
            new Tuple<string, Action>("Continue", () => PauseMenu.Instance.ShowHide()),
            new Tuple<string, Action>("Save", () => { PauseMenu.Instance.ShowHide(); saveButton.onClick.Invoke(); }),
            new Tuple<string, Action>("Play", () => playButton.onClick.Invoke()),
            new Tuple<string, Action>("Main Menu", () => SceneManager.LoadScene("MainMenu"))
        });
    }

    /// <summary>
    /// Adds listeners without removing any, so a second call would make every control act twice.
    /// </summary>
    private void InitUI()
    {
        // Skips selected objects destroyed since selection and objects without a
        // CustomBattleEditorUnit. Selection markers are therefore never rotated, deleted or
        // copied.
        List<CustomBattleEditorUnit> Selected() => currentSelectionData.selectedUnits.Where(n => n != null).Select(n => n.GetComponent<CustomBattleEditorUnit>()).Where(n => n != null).ToList();
        // Debounces terrain rebuilds by cancelling the pending EditTerrainPanelRebuild and
        // scheduling a new one 0.3 s later. For example, slider changes at 0.0, 0.1 and 0.2 s
        // cause a single rebuild at about 0.5 s.
        void Rebuild() { CancelInvoke(nameof(EditTerrainPanelRebuild)); Invoke(nameof(EditTerrainPanelRebuild), 0.3f); }
        // Starts a preview of an item with no objects yet, reusing the same path as a click in the
        // placement list.
        void Place(int id, Unit.UnitType type) => PlacementItemClicked(new PreviewData(null, id, type));
        // Index 0 of the player type selection means Blue; any other index means Red.
        Unit.UnitType PlayerType() => playerTypeSelection.Index == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red;
        // Copies units by serialising them and loading the result again, so a copy gets every
        // setting that GetCurrentObjects saves. With swapFaction the originals are deleted and
        // reloaded with the other faction. Without it, new copies appear at offset.
        void Recreate(List<CustomBattleEditorUnit> units, bool swapFaction, Vector3 offset)
        {
            // Negative ids (player, flags, markers) are never copied. When swapping, objects,
            // equipment, environment pieces and units without a faction are filtered out as well,
            // so they are neither deleted nor recreated and stay as they are.
            units = units.Where(n => n.id >= 0 && (!swapFaction || (!n.isObject && !n.isEquipment && !n.isEnvironment && n.unitType != Unit.UnitType.None))).ToList();
            // The state must be read before DeleteObject runs, because GetCurrentObjects reads the
            // live transforms and components.
            List<CustomBattleData.CustomBattleObject> objects = GetCurrentObjects(units);
            if (swapFaction)
            {
                // DeleteObject needs a list by ref; what it collects there is not used by this
                // caller.
                List<CustomBattleEditorUnit> updated = new List<CustomBattleEditorUnit>();
                foreach (CustomBattleEditorUnit unit in units)
                    DeleteObject(unit, ref updated);
            }
            List<GameObject> created = new List<GameObject>();
            foreach (CustomBattleData.CustomBattleObject obj in objects)
            {
                if (swapFaction)
                    obj.type = obj.type == Unit.UnitType.Blue ? Unit.UnitType.Red : Unit.UnitType.Blue;
                obj.pos += offset;
                // A copy never takes over squad membership or the elimination target role from the
                // unit it was made from.
                obj.isCurrentEliminationTarget = obj.isSquadMember = false;
                // Objects that LoadObject cannot create come back null and are left out of the new
                // selection.
                GameObject go = LoadObject(obj, PlayerType(), equipmentPanel.CurrentData);
                if (go != null)
                    created.Add(go);
            }
            // Dependencies are looked up only after the whole batch exists, so each lookup runs
            // with every new copy already in the scene.
            foreach (GameObject go in created)
                FindDependencies(go);
            // The new copies are handed to SelectUnits as the selection, so a swap or duplicate
            // can be moved or rotated right away.
            SelectUnits(currentSelectionData, created.ToArray());
        }

        //random start environment
        terrainBiomeSelection.SetDisplayValue(startTerrainTypes[UnityEngine.Random.Range(0, startTerrainTypes.Length)].ToString(), false);
        // The value is set without notifying, and the Rebuild listeners are registered only
        // afterwards, so the random start time triggers no rebuild.
        timeSlider.SetValueWithoutNotify(startTimes[UnityEngine.Random.Range(0, startTimes.Length)]);

        //environment settings
        foreach (UI_EnumSelection s in new[] { terrainBiomeSelection, terrainTopologyEnumSelection, cloudAmountEnumSelection, waterAmountEnumSelection, terrainSizeEnumSelection, fogAmountEnumSelection })
            s.Selection.onValueChanged += Rebuild;
        foreach (UI_ToggleButton t in new[] { placeGrassToggle, placeRocksToggle, placeTreesToggle })
            t.onValueChanged.AddListener(Rebuild);
        timeSlider.onValueChanged.AddListener(v => Rebuild());
        weatherSelection.onValueChanged += Rebuild;
        // A rebuild is scheduled only for an int that differs from lastSeed. Text that is not an
        // int, or the same seed, puts lastSeed back in the field. For example, "abc" restores the
        // previous seed.
        seedInputField.onEndEdit.AddListener(s => { if (int.TryParse(s, out int seed) && seed != lastSeed) Rebuild(); else CurrentSeed = lastSeed; });
        // System.Random.Next excludes its upper bound, so the new seed lies in [-100000, 99999].
        seedButton.onClick.AddListener(() => { CurrentSeed = new System.Random().Next(-100000, 100000); Rebuild(); });
        editTerrainButton.onClick.AddListener(() => { HideSettingsPanels(); editTerrainPanel.gameObject.SetActive(true); });

        //battle settings
        gameModeSelection.onValueChanged += () =>
        {
            DrawSpawnAreas();
            // The counts come from SelectionCode. In Conquest or King of the Hill, one counted
            // unit of any faction is enough to show the notification; otherwise it is removed.
            if ((CurrentGameMode == GAMEMODE.Conquest || CurrentGameMode == GAMEMODE.KingOfTheHill) && blueUnitCount + redUnitCount + noneUnitCount > 0)
                notificationArea.AddNotification(dontPlaceUnitsNotification);
            else
                notificationArea.Remove(dontPlaceUnitsNotification.id);
        };
        // -1 is the player case of GetSpecialUnitInstance. The special buttons below use the
        // switch's other negative ids: -2 flag, -3 target, -4 and -5 spawn flags, -6 hostage, -7
        // evac zone, -8 zombie spawn point.
        placePlayerButton.onClick.AddListener(() => Place(-1, PlayerType()));
        // Besides the placed player, DestroyPlayersInPlanes is called as well.
        deletePlayerButton.onClick.AddListener(() => { if (currentReferenceData.player != null) Destroy(currentReferenceData.player); DestroyPlayersInPlanes(null); });
        chooseSquadButton.onClick.AddListener(() => { squadSelectionMode = true; squadInfoPanel.SetActive(true); DrawSquadUnits(currentReferenceData); });
        resetSquadButton.onClick.AddListener(() => { currentReferenceData.squadUnits.Clear(); DrawSquadUnits(currentReferenceData); });
        placeTargetButton.onClick.AddListener(() => Place(-3, Unit.UnitType.None));
        deleteTargetButton.onClick.AddListener(() => { if (currentReferenceData.target != null) Destroy(currentReferenceData.target); });
        placeFlagButton.onClick.AddListener(() => Place(-2, Unit.UnitType.None));
        deleteFlagsButton.onClick.AddListener(() => DestroyCurrentFlags(currentReferenceData));
        setEliminationTargetButton.onClick.AddListener(() => { chooseCurrentEliminationTarget = true; eliminationTargetSelectionInfoPanel.SetActive(true); });
        // Only the reference is dropped; the unit that was the elimination target stays in the
        // scene.
        deleteEliminationTargetButton.onClick.AddListener(() => currentReferenceData.eliminationTarget = null);
        placeBlueSpawnButton.onClick.AddListener(() => Place(-4, Unit.UnitType.Blue));
        placeRedSpawnButton.onClick.AddListener(() => Place(-5, Unit.UnitType.Red));
        // The hostage is placed with the player's faction, which GetSpecialUnitInstance writes
        // onto its Unit.
        placeHostageButton.onClick.AddListener(() => Place(-6, PlayerType()));
        // Every hostage object is destroyed and then the list is emptied, so no destroyed entries
        // stay referenced.
        deleteHostageButton.onClick.AddListener(() => { foreach (GameObject h in currentReferenceData.hostages) Destroy(h); currentReferenceData.hostages.Clear(); });
        placeEvacZoneButton.onClick.AddListener(() => Place(-7, Unit.UnitType.None));
        deleteEvacZoneButton.onClick.AddListener(() => { if (currentReferenceData.evacZone != null) Destroy(currentReferenceData.evacZone); });
        placeZombieSpawnButton.onClick.AddListener(() => Place(-8, Unit.UnitType.None));
        clearZombieSpawnButton.onClick.AddListener(ClearZombieSpawnPoints);
        unitSettingsButton.onClick.AddListener(() => unitSettingsPanel.gameObject.SetActive(true));
        equipmentPanelButton.onClick.AddListener(() => equipmentPanel.gameObject.SetActive(true));
        airdropSettingsButton.onClick.AddListener(() => airdropSettingsPanel.gameObject.SetActive(true));

        //panels
        battleSettingsButton.onClick.AddListener(() => { battleSettingsPanel.SetActive(!battleSettingsPanel.activeSelf); PositionAllPanelsOnScreen(); });
        environmentSettingsButton.onClick.AddListener(() => { environmentSettingsPanel.SetActive(!environmentSettingsPanel.activeSelf); PositionAllPanelsOnScreen(); });
        playerSettingsButton.onClick.AddListener(() => { playerSettingsPanel.SetActive(!playerSettingsPanel.activeSelf); PositionAllPanelsOnScreen(); });

        //placement list
        placementTypeSwitch.onValueChanged += DrawPlacementList;
        unitFilterInputField.onValueChanged.AddListener(s => DrawPlacementList());
        foreach (UI_EnumSelection s in new[] { unitEraSelection, objectFilterSelection, unitFilterSelection, environmentFilterSelection, bookmarkFilterSelection })
            s.Selection.onValueChanged += DrawPlacementList;
        // The item's type is the faction that DrawPlacementList last wrote onto it for the open
        // tab, so the same entry places Blue, Red or zombie units depending on the tab.
        placementListView.onItemSelected += data =>
        {
            PlacementItemData item = (PlacementItemData)data;
            PlacementItemClicked(new PreviewData(null, item.id, item.type, item.isObject, item.isEquipment, false, item.isEnvironment, -1, item.customData, item.customPrefabData));
            onPlaceUnitItemClicked.Invoke();
        };

        //toolbar; the prefab editor saves and loads prefabs in its own folders
        string SavePath() => isPrefabEditor ? CustomPrefabEditor.Instance.DefaultSavePath : defaultSavePath;
        string ThumbnailPath() => isPrefabEditor ? CustomPrefabEditor.Instance.DefaultSaveThumbnailPath : defaultSaveThumbnailPath;
        saveButton.onClick.AddListener(() =>
        {
            fileBrowser.gameObject.SetActive(true);
            // The callback builds what gets saved: prefab data in the prefab editor, otherwise
            // battle data named after the chosen path. The cast to object gives both branches of
            // the conditional a common type.
            fileBrowser.Init(false, SavePath(), ThumbnailPath(), path => isPrefabEditor ? (object)GetCurrentPrefabData() : GetCurrentBattleData(path), null);
        });
        loadButton.onClick.AddListener(() => { fileBrowser.gameObject.SetActive(true); fileBrowser.Init(true, SavePath(), ThumbnailPath()); });
        fileBrowser.onFileSaved += (path, overwrite, data) =>
        {
            if (fileBrowser.isEquipmentPanel) //the equipment panel's save, handled there
                return;
            currentSavePath = path;
            // GetCurrentBattleData falls back to lastSaveName when no path is given, for example
            // when Play is pressed before any save.
            lastSaveName = Path.GetFileNameWithoutExtension(path);
            // Resetting this keeps the main menu button from asking to save right after a save.
            timeSinceLastSave = 0;
            if (data is CustomPrefabData prefab)
            {
                CustomPrefabEditor.Instance.PostSaveDatabaseUpdate(path, overwrite, prefab, CustomPrefabEditor.Instance.SaveIcon(path));
                MessageSystem.Instance.ShowMessage("Prefab saved at " + path.Replace("\\", "/"), 3f);
            }
            else
                CreateThumbnail(defaultSaveThumbnailPath + lastSaveName + ".png");
            fileBrowser.gameObject.SetActive(false);
        };
        fileBrowser.onFileLoaded += (path, data) =>
        {
            // Any other data type is ignored and the browser stays open.
            if (data is CustomBattleData || data is CustomPrefabData)
            {
                currentSavePath = path;
                fileBrowser.gameObject.SetActive(false);
                if (data is CustomPrefabData prefab)
                    CustomPrefabEditor.Instance.LoadPrefab(prefab);
                else
                    LoadBattle((CustomBattleData)data);
            }
        };
        playButton.onClick.AddListener(() =>
        {
            // The runtime scene gets the battle through the static CurrentCustomBattleData.data,
            // built from the editor's current state rather than from the file on disk.
            CurrentCustomBattleData.data = GetCurrentBattleData(currentSavePath);
            SceneManager.LoadScene("CustomBattleRuntime");
        });
        mainMenuButton.onClick.AddListener(() =>
        {
            // When timeSinceLastSave exceeds 60, the panel is shown instead of leaving, so unsaved
            // work is not lost silently.
            if (timeSinceLastSave > 60f)
                backToMainMenuPanel.SetActive(true); //asks to save first
            else
                SceneManager.LoadScene("MainMenu");
        });
        // Rotation is about the world up axis, so tilted objects still turn around the vertical.
        rotate45Button.onClick.AddListener(() => { foreach (CustomBattleEditorUnit u in Selected()) u.transform.Rotate(0, 45, 0, Space.World); });
        rotate90Button.onClick.AddListener(() => { foreach (CustomBattleEditorUnit u in Selected()) u.transform.Rotate(0, 90, 0, Space.World); });
        swapFactionButton.onClick.AddListener(() => Recreate(Selected(), true, Vector3.zero));
        // Copies appear 2 m along both x and z from their originals and become the selection.
        duplicateUnitsButton.onClick.AddListener(() => Recreate(Selected(), false, new Vector3(2f, 0, 2f)));
        deleteUnitsButton.onClick.AddListener(() =>
        {
            List<CustomBattleEditorUnit> updated = new List<CustomBattleEditorUnit>();
            foreach (CustomBattleEditorUnit u in Selected())
                DeleteObject(u, ref updated);
            // Calling SelectUnits with no objects clears the now destroyed selection.
            SelectUnits(currentSelectionData);
        });
        replaceUnitsButton.onClick.AddListener(() => ReplaceUnits(false, Selected().ToArray()));
        steamWorkshopButton.onClick.AddListener(() => steamWorkshopPanel.SetActive(true));
        previewNavigationButton.onClick.AddListener(DisplayNavigationData);
        drawOverlayGridToggle.onValueChanged.AddListener(on => gridOverlay.SetActive(on));
        // The listener only fires on changes, so the overlay is brought in line with the toggle's
        // starting state here.
        gridOverlay.SetActive(drawOverlayGridToggle.isOn);
        // Line and formation placement exclude each other. Turning one on sets the other off, and
        // that toggle's own listener then hides its panel.
        linePlacementToggle.onValueChanged.AddListener(on => { linePlacementPanel.SetActive(on); if (on) formationPlacementToggle.isOn = false; });
        formationPlacementToggle.onValueChanged.AddListener(on => { formationPlacementPanel.SetActive(on); if (on) linePlacementToggle.isOn = false; });

        // Once the user closes the unit amount warning, this flag stays set so the warning is not
        // shown again on its own.
        notificationArea.onItemClosedByUser += id => { if (id == unitAmountWarningNotification.id) unitAmountWarningClosed = true; };

        DrawPlacementList();
    }

    /* PLACEMENT LIST */
    private void CreatePlacementData()
    {
        // Units and all other items are kept apart: placementData[0] feeds the unit tabs and
        // placementData[1] the others.
        List<PlacementItemData> units = new List<PlacementItemData>();
        List<PlacementItemData> others = new List<PlacementItemData>();

        //units, the ones differing only by [tags] in their names are variants of one item
        UnitDatabase.UD_Unit[] allUnits = (GameManager.unitDatabase.units ?? new UnitDatabase.UD_Unit[0]).Concat(GameManager.unitDatabase.customUnits ?? new UnitDatabase.UD_Unit[0])
            .Where(n => n != null && !n.hide && !n.blackListed && (!Version.isDemo || n.allowInDemo)).ToArray();
        // Custom units group by "#" plus their id, so each stays its own item. Other units group
        // by name with bracketed tags removed, so "Knight [Heavy]" and "Knight [Light]" both
        // become "Knight" and form one item with two variants.
        foreach (IGrouping<string, UnitDatabase.UD_Unit> group in allUnits.GroupBy(n => n.isCustomUnit ? "#" + n.id : Regex.Replace(n.name, "\\[(.*?)\\]", "").Trim()))
        {
            // The first unit of a group gives the item its id, icon, description, area and unit
            // filter.
            UnitDatabase.UD_Unit first = group.First();
            // AI types without a case keep All. Such units only show while the unit filter is set
            // to All, because DrawPlacementList requires an exact match otherwise.
            PlacementFilter filter = PlacementFilter.All;
            if (first.dataAsset != null)
            {
                switch (first.dataAsset.data.type)
                {
                    case UnitAsset.UnitType.Ancient: case UnitAsset.UnitType.Skeleton: filter = PlacementFilter.Melee; break;
                    case UnitAsset.UnitType.Modern: case UnitAsset.UnitType.Advanced: case UnitAsset.UnitType.Thrower: filter = PlacementFilter.Ranged; break;
                    case UnitAsset.UnitType.Grenade: filter = PlacementFilter.Explosive; break;
                    case UnitAsset.UnitType.Healer: case UnitAsset.UnitType.Ladder: filter = PlacementFilter.Support; break;
                    case UnitAsset.UnitType.PassiveUnit: filter = PlacementFilter.Passive; break;
                }
            }
            (int, Sprite, Sprite, string)[] variants = group.Count() > 1 ? group.Select(n => (n.id, n.blueIcon, n.redIcon, n.name)).ToArray() : null;
            // Blue is only a starting value; DrawPlacementList overwrites the type for each unit
            // tab.
            units.Add(new PlacementItemData(first.id, Unit.UnitType.Blue, false, false, false, false, variants != null ? group.Key : first.name, first.description, first.blueIcon, first.area, variants)
            {
                customData = first.isCustomUnit ? first.customUnitData : null,
                unitFilters = filter
            });
        }

        foreach (ObjectDatabase.OD_Object o in GameManager.objectDatabase.objects ?? new ObjectDatabase.OD_Object[0])
            if (!o.hide)
                others.Add(new PlacementItemData(o.id, Unit.UnitType.None, true, false, false, false, o.name, o.description, o.icon, Unit.UnitEra.All, null) { objectCategory = o.category });
        foreach (EquipmentDatabase.ED_Object e in GameManager.equipmentDatabase.objects ?? new EquipmentDatabase.ED_Object[0])
            if (!e.hide && (!Version.isDemo || e.allowInDemo))
                others.Add(new PlacementItemData(e.id, Unit.UnitType.None, false, true, false, false, e.name, e.description, e.icon, e.era, null));
        foreach (EnvironmentDatabase.ED_Object e in GameManager.environmentDatabase.objects ?? new EnvironmentDatabase.ED_Object[0])
            others.Add(new PlacementItemData(e.id, Unit.UnitType.None, false, false, true, false, e.name, e.description, e.icon, Unit.UnitEra.All, null) { environmentType = e.type });
        CustomPrefabDatabase.CP_Object[] presets = GameManager.customPrefabDatabase?.objects ?? new CustomPrefabDatabase.CP_Object[0];
        // A preset's id is its index in the custom prefab database, so reordering that array
        // changes which preset an id means.
        for (int i = 0; i < presets.Length; i++)
            others.Add(new PlacementItemData(i, Unit.UnitType.None, false, false, false, true, presets[i].name, "", presets[i].rectIcon, Unit.UnitEra.All, null) { customPrefabData = presets[i].data });

        placementData = new[] { units, others };
        // allPlacementData is the flat list that the bookmark tabs filter.
        allPlacementData = units.Concat(others).ToArray();
    }

    // Tabs of the placement type switch: the PlacementItemType values, then the bookmarks.
    public void DrawPlacementList()
    {
        // A switch with nothing selected reports a negative index, which is treated as the first
        // tab.
        int tab = Mathf.Max(0, placementTypeSwitch.SelectedIndex);
        // Tabs 0 to 2 (Blue, Red, zombie units) all show the same unit list.
        bool unitTab = tab <= (int)PlacementItemType.ZombieUnit;
        unitEraText.gameObject.SetActive(unitTab);
        unitEraSelection.gameObject.SetActive(unitTab);
        unitFilterText.gameObject.SetActive(unitTab);
        unitFilterSelection.gameObject.SetActive(unitTab);
        objectFilterText.gameObject.SetActive(tab == (int)PlacementItemType.Object);
        objectFilterSelection.gameObject.SetActive(tab == (int)PlacementItemType.Object);
        environmentFilterText.gameObject.SetActive(tab == (int)PlacementItemType.Environment);
        environmentFilterSelection.gameObject.SetActive(tab == (int)PlacementItemType.Environment);
        bookmarkFilterText.gameObject.SetActive(tab > (int)PlacementItemType.Preset);
        bookmarkFilterSelection.gameObject.SetActive(tab > (int)PlacementItemType.Preset);

        Unit.UnitType[] factions = { Unit.UnitType.Blue, Unit.UnitType.Red, Unit.UnitType.None };
        IEnumerable<PlacementItemData> items;
        if (unitTab)
        {
            // The shared items are changed in place, so every unit item carries the faction of the
            // tab drawn last. On tab 1 each becomes Red.
            foreach (PlacementItemData d in placementData[0])
                d.type = factions[tab];
            items = placementData[0];
        }
        else if (tab <= (int)PlacementItemType.Preset)
        {
            // The other items only show on the tab equal to their own item type.
            items = placementData[1].Where(n => (int)n.GetItemType() == tab);
        }
        else
        {
            PlacementItemType bookmarkType = bookmarkFilterSelection.GetEnumValue<PlacementItemType>();
            // On bookmark tabs, each unit is expanded into three new items, one per faction, so a
            // unit bookmarked for one faction is matched by that faction's type only. Other items
            // pass through unchanged.
            items = allPlacementData.SelectMany(n => !n.isObject && !n.isEquipment && !n.isEnvironment && !n.isPreset
                    ? factions.Select(f => new PlacementItemData(n.id, f, false, false, false, false, n.name, n.description, n.icon, n.era, n.variants) { customData = n.customData, unitFilters = n.unitFilters })
                    : new[] { n })
                .Where(n => n.GetItemType() == bookmarkType && IsBookmarked(n.id, bookmarkType));
        }

        // A case-insensitive substring match on the name; a null name counts as empty and matches
        // only an empty filter.
        string filterText = unitFilterInputField.text.ToLower();
        Unit.UnitEra era = unitEraSelection.GetEnumValue<Unit.UnitEra>();
        PlacementFilter unitFilter = unitFilterSelection.GetEnumValue<PlacementFilter>();
        ObjectDatabase.OD_Object.ObjectFilterCategory objectCategory = objectFilterSelection.GetEnumValue<ObjectDatabase.OD_Object.ObjectFilterCategory>();
        EnvironmentDatabase.ED_Object.EnvironmentObjectType environmentType = environmentFilterSelection.GetEnumValue<EnvironmentDatabase.ED_Object.EnvironmentObjectType>();
        // Era and unit filters apply only on unit tabs, so bookmarked units are not filtered by
        // them. The object and environment filters apply only on their own tabs.
        placementListView.SetData(items.Where(n =>
            (filterText.Length == 0 || (n.name ?? "").ToLower().Contains(filterText))
            && (!unitTab || ((era == Unit.UnitEra.All || n.era == era) && (unitFilter == PlacementFilter.All || n.unitFilters == unitFilter)))
            && (tab != (int)PlacementItemType.Object || objectCategory == ObjectDatabase.OD_Object.ObjectFilterCategory.All || n.objectCategory == objectCategory)
            && (tab != (int)PlacementItemType.Environment || environmentType == EnvironmentDatabase.ED_Object.EnvironmentObjectType.All || n.environmentType == environmentType))
            .Cast<UI_ListView.UI_ListViewItemData>().ToList());
    }

    private void PlacementItemClicked(PreviewData previewData)
    {
        // The current preview data takes over the clicked item's values, and the preview is then
        // rebuilt from it.
        if (previewData != currentPreviewData)
        {
            currentPreviewData.Set(previewData);
        }
        if (HasUnitsSelected)
        {
            // An existing selection is cleared, so placing a new item and editing the selection do
            // not mix.
            SelectUnits(currentSelectionData);
        }
        CreatePreview(currentPreviewData);
    }

    /* PREVIEW */
    // hideHelpers: also hide the attachment points, building nodes and markers drawn for the preview (not when it is replaced by a new one).
    internal void DestroyCurrentPreview(PreviewData previewData, bool hideHelpers = true)
    {
        if (previewData.preview != null)
        {
            foreach (GameObject preview in previewData.preview)
            {
                if (preview != null)
                {
                    // Each preview object leaves previewMaterialList before it is destroyed, so
                    // the list keeps no destroyed entries.
                    previewMaterialList.Remove(preview);
                    Destroy(preview);
                }
            }
        }
        previewData.preview = null;
        framesSincePrefabSpawn = 0;
        // The modular building preview is always hidden, even when hideHelpers is false.
        ModularBuildingSystem.HidePreview();
        if (hideHelpers)
        {
            CastleBuildingPart.HideAllAttachmentPoints();
            GenericBuildingSystem.HidePlacementNodes();
            airVehicleMarker.SetActive(false);
            // Zero marks "no line started", so the next line placement begins from a fresh start
            // point.
            linePlacementStartPoint = Vector3.zero;
            if (currentLinePlacementRenderer != null)
                Destroy(currentLinePlacementRenderer.gameObject);
        }
    }

    // cacheResult: store the mask on the preview's editor unit (cachedRaycastMask).
    private static LayerMask GetRaycastMask(in PreviewData previewData, bool cacheResult = true)
    {
        GameObject preview = previewData.preview != null && previewData.preview.Length > 0 ? previewData.preview[0] : null;
        // The checks run in order and the first match wins: equipment is tested before the
        // preview's components, and any other preview keeps defaultRaycastMask.
        LayerMask mask = defaultRaycastMask;
        if (previewData.isEquipment)
            mask = LayerMask.GetMask("TerrainPlane", "PlacementLayer", "EquipmentPlacementLayer");
        else if (preview != null && preview.GetComponent<Ship>() != null)
            mask = LayerMask.GetMask("TerrainPlane", "Water");
        else if (preview != null && (preview.GetComponent<Tower>() != null || preview.GetComponent<ModularBuilding>() != null || preview.CompareTag("TerrainHole")))
            mask = LayerMask.GetMask("TerrainPlane"); //buildings stand on the ground only
        CustomBattleEditorUnit unit;
        if (cacheResult && preview != null && (unit = preview.GetComponent<CustomBattleEditorUnit>()) != null)
            unit.cachedRaycastMask = mask;
        return mask;
    }

    // The position of the preview for a ground hit: bridges level themselves, animals, siege weapons and equipment get their height offsets; a terrain hole stands on the uncut ground, cut once placed.
    private Vector3 PreviewAdjustPosition(in PreviewData previewData, GameObject preview, ref RaycastHit hit)
    {
        BridgePlacement bridgePlacement = preview.GetComponent<BridgePlacement>();
        // The bridge may move the hit point. hit is passed by ref, so the caller also sees the
        // moved point.
        if (bridgePlacement != null)
            hit.point = bridgePlacement.Place(hit.point);
        Vector3 position = hit.point;
        MeshRenderer meshRenderer = preview.GetComponent<MeshRenderer>();
        if (previewData.isEquipment && meshRenderer != null)
        {
            Bounds bounds = meshRenderer.bounds;
            // Lifts equipment by the distance from its pivot down to its bounds' bottom, so it
            // rests on the hit point. For a mesh 2 m tall centred on its pivot, the lift is 1 - 0
            // = 1 m; with the pivot at the bottom, the lift is 1 - 1 = 0.
            position.y += bounds.size.y * 0.5f - (bounds.center.y - preview.transform.position.y);
        }
        Animal animal = preview.GetComponentInFirstChildRow<Animal>();
        if (animal != null)
            position.y += animal.GetHeightDifference();
        SiegeWeapon siegeWeapon = preview.GetComponentInFirstChildRow<SiegeWeapon>();
        if (siegeWeapon != null)
            position.y += siegeWeapon.CorrectionHeight;
        return position;
    }

    // Snaps the hit to the 1 m grid and finds the surface under the snapped point.
    private void SnapOldRaycastHitToGrid(ref RaycastHit hit, PreviewData previewData, LayerMask raycastMask)
    {
        // Only x and z are rounded: a hit at (3.4, 2, 7.6) snaps to (3, 2, 8).
        Vector3 snapped = new Vector3(Mathf.Round(hit.point.x), hit.point.y, Mathf.Round(hit.point.z));
        // A ray from 5 m above the snapped point, up to 100 m long, finds the surface there. When
        // it misses, the old hit keeps its normal and height, and only x and z change.
        if (Physics.Raycast(snapped + Vector3.up * 5f, Vector3.down, out RaycastHit snappedHit, 100f, raycastMask))
            hit = snappedHit;
        else
            hit.point = snapped;
    }

    // Player, flags, markers, spawn flags, hostages and spawn points (ids below 0); each is registered in the reference data.
    private GameObject GetSpecialUnitInstance(PreviewData previewData, ReferenceData referenceData, Unit.UnitType playerType, EquipmentPanel.EquipmentPanelData playerEquipment)
    {
        GameObject go;
        switch (previewData.id)
        {
            case -1:
                // The player, target and evac zone exist once each: placing a new one destroys the
                // previous one. Flags, spawn flags, hostages and zombie spawn points accumulate in
                // their lists.
                if (referenceData.player != null)
                    Destroy(referenceData.player);
                go = referenceData.player = Armorizer.CreatePlayer(playerType, playerEquipment);
                break;
            case -2:
                go = Instantiate(Resources.Load<GameObject>("Prefabs/Flag"));
                referenceData.flags.Add(go);
                break;
            case -3:
                if (referenceData.target != null)
                    Destroy(referenceData.target);
                go = referenceData.target = Instantiate(Resources.Load<GameObject>("Prefabs/TargetMarker"));
                break;
            case -4:
                go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeFlag_Blue"));
                referenceData.blueSpawnFlags.Add(go);
                break;
            case -5:
                go = Instantiate(Resources.Load<GameObject>("Prefabs/HomeFlag_Red"));
                referenceData.redSpawnFlags.Add(go);
                break;
            case -6:
                go = Instantiate(Resources.Load<GameObject>("Prefabs/HostageUnit"));
                if (go.GetComponent<Unit>() != null)
                    go.GetComponent<Unit>().unitType = previewData.type;
                referenceData.hostages.Add(go);
                break;
            case -7:
                if (referenceData.evacZone != null)
                    Destroy(referenceData.evacZone);
                go = referenceData.evacZone = Instantiate(Resources.Load<GameObject>("Prefabs/EvacZone"));
                break;
            case -8:
                // A zombie spawn point is an empty GameObject; only its transform and the editor
                // unit added below matter.
                go = new GameObject("ZombieSpawnPoint");
                referenceData.zombieSpawnPoints.Add(go);
                break;
            default:
                // Any other id returns null before anything is created or registered.
                return null;
        }
        if (go.GetComponent<Unit>() == null) //units get their editor unit when prepared
        {
            CustomBattleEditorUnit cu = go.AddComponent<CustomBattleEditorUnit>();
            cu.id = previewData.id;
            cu.unitType = previewData.type;
            if (previewData.id == -2)
                cu.flagSettings = new CustomBattleData.CustomBattleObject.FlagSettings();
        }
        // The new object is parked far from the map until the preview logic positions it.
        go.transform.position = Vector3.one * 5000;
        return go;
    }

    // The objects of a custom prefab (the preview of a preset), with the dependencies between them.
    private GameObject[] GetCustomPrefabInstance(PreviewData previewData, CustomPrefabData prefabData)
    {
        if (prefabData.objects == null)
            return new GameObject[0];
        // Entries with negative ids become null, so the result stays index-aligned with
        // prefabData.objects.
        GameObject[] result = prefabData.objects.Select(n => n.id < 0 ? null : LoadObject(n, previewData.type, equipmentPanel.CurrentData)).ToArray();
        for (int i = 0; i < result.Length; i++)
        {
            CustomBattleEditorUnit cu = result[i] == null ? null : result[i].GetComponent<CustomBattleEditorUnit>();
            // Objects saved as placed on the terrain are skipped; only objects that rested on
            // another object get their dependency back.
            if (cu == null || prefabData.objects[i].placedOnTerrain)
                continue;
            FindDependencies(result[i], cu.isObject, cu.isEquipment);
            // The offset is measured in the local space of the object it depends on, so the preset
            // keeps that arrangement while the preview is moved or rotated.
            if (cu.dependsOn != null)
                result[i].AddComponent<CustomPrefabEditorPlacementData>().localOffset = cu.dependsOn.transform.InverseTransformPoint(result[i].transform.position);
        }
        return result;
    }

    /* SELECTION */
    private void SelectionCode(SelectionData selectionData)
    {
        // The faction counts are recomputed on every call, before the selectionTimer check.
        // Special markers, objects, equipment, environment pieces and units marked dontCount are
        // not counted, and units with neither Blue nor Red count as none.
        blueUnitCount = redUnitCount = noneUnitCount = 0;
        foreach (CustomBattleEditorUnit unit in CustomBattleEditorUnit.Instances)
        {
            if (unit.id < 0 || unit.dontCount || unit.isObject || unit.isEquipment || unit.isEnvironment)
                continue;
            if (unit.unitType == Unit.UnitType.Blue) blueUnitCount++;
            else if (unit.unitType == Unit.UnitType.Red) redUnitCount++;
            else noneUnitCount++;
        }

        if (selectionTimer > 0)
            return;
        Vector2 mouse = Input.mousePosition;
        // The rectangle starts at the press and grows with the mouse. Its size can be negative
        // when the mouse is dragged left or down.
        if (Input.GetKeyDown(KeyCode.Mouse0))
            selectionData.selectionRect = new Rect(mouse, Vector2.zero);
        else if (Input.GetKey(KeyCode.Mouse0))
            selectionData.selectionRect.size = mouse - selectionData.selectionRect.position;
        if (!Input.GetKeyUp(KeyCode.Mouse0))
            return;

        Rect rect = selectionData.selectionRect;
        // Under 5 pixels on both axes counts as a click: a press and release at (100, 100) and
        // (102, 103) selects whatever the ray hits, or clears the selection on a miss.
        if (Mathf.Abs(rect.width) < 5f && Mathf.Abs(rect.height) < 5f) //click
        {
            selectionData.selectionRect = new Rect();
            if (CustomBattleEditorUnit.Raycast(Camera.main.ScreenPointToRay(mouse), out CustomBattleEditorUnit.RendererHit hit))
                SelectUnits(selectionData, hit.transform.gameObject);
            else
                SelectUnits(selectionData);
        }
        else
        {
            // A drag calls SelectUnits without objects and leaves selectionRect set, unlike the
            // click branch, which resets it.
            SelectUnits(selectionData);
        }
    }

    // Keys on the selected units: rotate (Q/E), delete, duplicate (Ctrl+D), deselect (Escape).
    private Task InteractWithSelection(SelectionData selectionData)
    {
        // Rotates every selected object that still exists by the same angle about the world up
        // axis.
        float rotation = GetObjectRotationInput(false);
        if (rotation != 0)
        {
            foreach (GameObject unit in selectionData.selectedUnits)
                if (unit != null)
                    unit.transform.Rotate(0, rotation, 0, Space.World);
        }
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            // Keys go through the buttons' own handlers, so a key and its button always do the
            // same thing.
            deleteUnitsButton.onClick.Invoke();
        }
        else if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.D))
        {
            duplicateUnitsButton.onClick.Invoke();
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The Escape key also sets pauseMenuTimer to 0.2 while it clears the selection.
            pauseMenuTimer = 0.2f;
            SelectUnits(selectionData);
        }
        // All the work is done synchronously; the returned task is already complete.
        return Task.CompletedTask;
    }

    /* NAVIGATION PREVIEW */
    private void UpdateNavigationProgress(string text, float progress)
    {
        loadingProgressImage.fillAmount = progress;
        // progress runs from 0 to 1 and is shown as a rounded percentage: 0.456 appears as "46%".
        AsyncOperationPanel.Instance.Show(text + " " + Mathf.RoundToInt(progress * 100f) + "%");
    }

    // Whether two nodes are linked: grid neighbours (1 m grid) on a walkable slope.
    private bool ConfirmLink(LandMovementSystemNode a, LandMovementSystemNode b)
    {
        Vector3 d = b.worldPos - a.worldPos;
        float flat = new Vector2(d.x, d.z).magnitude;
        // A flat distance between 0.01 and 1.5 covers straight (1 m) and diagonal (about 1.41 m)
        // grid neighbours but not nodes stacked in one column. The height change may be at most
        // tan 35° ≈ 0.70 of the flat distance: about 0.70 m for a straight step and about 0.99 m
        // for a diagonal one.
        return flat > 0.01f && flat < 1.5f && Mathf.Abs(d.y) <= flat * Mathf.Tan(35f * Mathf.Deg2Rad);
    }

    /* SAVE AND LOAD */
    public static List<CustomBattleData.CustomBattleObject> GetCurrentObjects(IEnumerable<CustomBattleEditorUnit> units = null)
    {
        List<CustomBattleData.CustomBattleObject> result = new List<CustomBattleData.CustomBattleObject>();
        // Reads the static Instance, so an editor must exist even when units are passed in.
        ReferenceData references = Instance.currentReferenceData;
        GameObject[] preview = Instance.currentPreviewData.preview;
        // The collection is copied first, so objects created or destroyed during the loop do not
        // affect it.
        foreach (CustomBattleEditorUnit u in (units ?? CustomBattleEditorUnit.Instances).ToArray())
        {
            // Preview objects are never saved, even when passed in explicitly.
            if (u == null || (preview != null && Array.IndexOf(preview, u.gameObject) != -1))
                continue;
            Vector3 pos = u.transform.position;
            Animal animal = u.GetComponentInFirstChildRow<Animal>();
            if (animal != null)
                pos.y -= animal.GetHeightDifference();
            CustomUnit customUnit = u.GetComponent<CustomUnit>();
            CustomUnitCreator.CustomUnitData customData = customUnit != null ? customUnit.data : null;
            UnitSpawner spawner = u.GetComponent<UnitSpawner>();
            GenericBuildingSystemObject building = u.GetComponent<GenericBuildingSystemObject>();
            bool isShip = u.CompareTag("Ship");
            // A non-ship object counts as on a ship when its root is tagged Ship. It counts as
            // placed on the terrain when it depends on nothing or depends on the terrain. Squad
            // membership and the elimination target role are read from the current reference data.
            result.Add(new CustomBattleData.CustomBattleObject(u.id, u.unitType, u.isObject, u.isEquipment, u.isEnvironment, pos, u.transform.eulerAngles, u.behaviour, customData != null, customData,
                building != null ? building.genericBuildingId : 0, spawner != null ? spawner.queue : new UnitSpawner.SpawningQueue(), spawner != null ? spawner.spawnDirection : 0f, spawner != null ? spawner.spawnLimit : 0,
                !isShip && u.transform.root.CompareTag("Ship"), isShip, u.shipBehaviour, u.objectTargetBehaviour, u.buildingBehaviour, u.dropPlaneData, references.eliminationTarget == u, u.warPlaneData,
                references.squadUnits.Contains(u), u.variantIndex, u.hostageData, u.helicopterData, u.transportVehicleData, u.signSettings, u.vehicleColorSettings, u.modernWeaponSettings, u.shieldFieldSettings,
                u.objectColorSettings, u.flagSettings) { placedOnTerrain = u.dependsOn == null || u.dependsOnTerrain });
        }
        return result;
    }

    public CustomBattleData GetCurrentBattleData(string path)
    {
        // With no path, for example when pressing Play before a save, the battle keeps the last
        // saved name.
        string name = string.IsNullOrEmpty(path) ? lastSaveName : Path.GetFileNameWithoutExtension(path);
        CustomBattleData.CustomTerrainData terrainData = new CustomBattleData.CustomTerrainData(terrainBiomeSelection.GetEnumValue<TerrainType>(), terrainTopologyEnumSelection.GetEnumValue<TerrainHeightType>(),
            terrainSizeEnumSelection.GetEnumValue<TerrainSize>(), cloudAmountEnumSelection.GetEnumValue<CloudAmount>(), waterAmountEnumSelection.GetEnumValue<WaterAmount>(), fogAmountEnumSelection.GetEnumValue<FogAmount>(),
            dayNightCycleSelection.GetEnumValue<DayNightCycleSetting>(), CurrentSeed, timeSlider.value, weatherSelection.Index == 1, placeGrassToggle.IsOn, placeRocksToggle.IsOn, placeTreesToggle.IsOn, currentHeightPoints, roads, nonTreeArea);
        // The camera pose is saved with the battle, and LoadBattle puts the camera back there.
        Transform cam = Camera.main.transform;
        // The selection's value is stored in seconds: 5 becomes 300. LoadBattle divides by 60 and
        // rounds to restore the selection.
        return new CustomBattleData(name, DateTime.Now, Version.version.ToString(), gameOverOnPlayerDeathSelection.Index == 1, gameModeSelection.Index, GetCurrentObjects().ToArray(), terrainData, cam.position, cam.rotation, playerTypeSelection.Index == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red)
        {
            playerHealth = playerHealthInputField.Value,
            playerSwimEndurance = (int)playerSwimEnduranceSlider.value,
            equipmentData = equipmentPanel.CurrentData,
            unitSpawnData = unitSettingsPanel.SelectedUnits,
            customUnitSpawnData = unitSettingsPanel.SelectedCustomUnits,
            tickets = unitSettingsPanel.ticketSelection.Value,
            captureAllToWin = captureAllFlagsToWinToggle.isOn,
            zombieSurvivalTimeLimitEnabled = zombieSurvivalTimeLimitToggle.isOn,
            zombieSurvivalTimeLimit = zombieSurvivalTimeLimitSelection.Value * 60f,
            zombieSurvivalHungerThirst = zombieSurvivalHungerThirstToggle.isOn,
            friendlyFireMode = friendlyFireModeSelection.Index,
            airdropInterval = airdropEnumSelection.GetEnumValue<CustomBattleData.AirdropInterval>(),
            airdropSettings = airdropSettingsPanel.CurrentSettings,
            genericBuildingSystemData = GenericBuildingSystem.GetCurrentData()
        };
    }

    public static CustomBattleData GetBattleFromFile(TextAsset file)
    {
        return CustomBattleData.EncodeFromResource(file);
    }

    // Resets what the editor shows of the current battle (selection, panels, references, markers) before another one is loaded.
    public void ClearUIBeforeLoad()
    {
        SelectUnits(currentSelectionData);
        HideSettingsPanels();
        chooseCurrentEliminationTarget = squadSelectionMode = false;
        eliminationTargetSelectionInfoPanel.SetActive(false);
        squadInfoPanel.SetActive(false);
        // The fresh reference data has empty lists and null references. Squad drawing and the
        // elimination marker are then redrawn from it, so they show nothing.
        currentReferenceData = ReferenceData.Create();
        DrawSquadUnits(currentReferenceData);
        UpdateEliminationMarker(currentReferenceData);
        airVehicleMarker.SetActive(false);
    }

    // Steps after the objects of a battle or prefab are loaded: (description, step, step count or -1).
    public IEnumerator<(string, int, int)> PostObjectLoadingRoutine(CustomBattleData data)
    {
        // Works on a copy, so the list of instances can change while the routine is suspended
        // between steps.
        CustomBattleEditorUnit[] units = CustomBattleEditorUnit.Instances.ToArray();
        for (int i = 0; i < units.Length; i++)
        {
            // Units that already have a dependency keep it; only the others are looked up.
            if (units[i] != null && units[i].dependsOn == null)
                FindDependencies(units[i].gameObject, units[i].isObject, units[i].isEquipment);
            // Reports after every 200 units: at i = 199 it yields ("Finding dependencies", 200,
            // N).
            if (i % 200 == 199)
                yield return ("Finding dependencies", i + 1, units.Length);
        }
        IEnumerator<Vector2Int> buildingUpdate = ModularBuildingSystem.AsyncFullBuildUpdate();
        // The modular building update is drained here, passing its own progress on step by step.
        while (buildingUpdate.MoveNext())
            yield return ("Connecting buildings", buildingUpdate.Current.x, buildingUpdate.Current.y);
        if (data != null && data.genericBuildingSystemData != null)
            GenericBuildingSystem.UpdateAllNeighbours(data.genericBuildingSystemData);
        // -1 marks a step without a count. After this yield, the rest of the routine runs on the
        // caller's final MoveNext.
        yield return ("Connecting objects", -1, -1);
        Powerline.ConnectAllPoints();
        Powerline.DrawWires();
        DrawSquadUnits(currentReferenceData);
        DrawSpawnAreas();
        UpdateTrees();
    }

    public void LoadBattle(CustomBattleData data)
    {
        IEnumerator Load()
        {
            AsyncOperationPanel.Instance.Show("Deleting old objects");
            // Every editor unit is destroyed. Unity destroys objects at the end of the frame,
            // which is why the coroutine yields before anything new is loaded.
            foreach (CustomBattleEditorUnit unit in CustomBattleEditorUnit.Instances.ToArray())
                Destroy(unit.gameObject);
            ClearUIBeforeLoad();
            DestroyCurrentPreview(currentPreviewData);
            yield return null;

            // Older saves are brought up to date before any field is read.
            data.UpdateForVersion();
            lastSaveName = data.name;

            //environment
            CustomBattleData.CustomTerrainData t = data.terrainData;
            if (t != null)
            {
                terrainBiomeSelection.SetDisplayValue(t.terrainType.ToString(), false);
                terrainTopologyEnumSelection.SetDisplayValue(t.heightType.ToString(), false);
                terrainSizeEnumSelection.SetDisplayValue(t.terrainSize.ToString(), false);
                cloudAmountEnumSelection.SetDisplayValue(t.cloudAmount.ToString(), false);
                waterAmountEnumSelection.SetDisplayValue(t.waterAmount.ToString(), false);
                fogAmountEnumSelection.SetDisplayValue(t.fogAmount.ToString(), false);
                dayNightCycleSelection.SetDisplayValue(t.dayNightCycle.ToString(), false);
                CurrentSeed = t.seed;
                timeSlider.SetValueWithoutNotify(t.time);
                // The settings are set without events, so the Rebuild listeners don't fire for
                // each one; a single terrain rebuild is requested after all of them.
                weatherSelection.SetIndexWithoutEvent(t.weather ? 1 : 0);
                placeGrassToggle.SetIsOnWithoutEvent(t.placeGrass);
                placeRocksToggle.SetIsOnWithoutEvent(t.placeRocks);
                placeTreesToggle.SetIsOnWithoutEvent(t.placeTrees);
                currentHeightPoints = t.points;
                // Missing roads or non-tree areas become empty ones, so later code never meets
                // null.
                roads = t.roads ?? new List<CustomBattleData.CustomTerrainData.RoadData>();
                nonTreeArea = t.nonTreeArea ?? new CustomBattleData.CustomTerrainData.NonTreeArea();
            }

            //battle and player settings
            gameModeSelection.SetIndexWithoutEvent(data.gameModeIndex);
            gameOverOnPlayerDeathSelection.SetIndexWithoutEvent(data.gameOverOnPlayerDeath ? 1 : 0);
            playerTypeSelection.SetIndexWithoutEvent(data.playerType == Unit.UnitType.Red ? 1 : 0);
            playerHealthInputField.InputField.text = data.playerHealth.ToString();
            playerSwimEnduranceSlider.value = data.playerSwimEndurance;
            zombieSurvivalTimeLimitToggle.isOn = data.zombieSurvivalTimeLimitEnabled;
            // The saved limit is in seconds: 300 selects the entry for 5.
            zombieSurvivalTimeLimitSelection.SetIndexFromInt(Mathf.RoundToInt(data.zombieSurvivalTimeLimit / 60f));
            zombieSurvivalHungerThirstToggle.isOn = data.zombieSurvivalHungerThirst;
            captureAllFlagsToWinToggle.isOn = data.captureAllToWin;
            friendlyFireModeSelection.SetIndexWithoutEvent(data.friendlyFireMode);
            airdropEnumSelection.SetDisplayValue(data.airdropInterval.ToString(), false);
            if (data.airdropSettings != null)
                airdropSettingsPanel.Load(data.airdropSettings);
            if (data.equipmentData != null)
                equipmentPanel.Init(data.equipmentData);
            unitSettingsPanel.Load(CombineUnitSettingsData(data.unitSpawnData, data.customUnitSpawnData));
            unitSettingsPanel.ticketSelection.SetIndexFromInt(data.tickets);
            Camera.main.transform.position = data.cameraPosition;
            Camera.main.transform.rotation = data.cameraRotation;

            RequestTerrainRebuild();
            yield return null;

            //objects
            AsyncOperationPanel.Instance.Show("Loading objects");
            Stopwatch sw = Stopwatch.StartNew();
            CustomBattleData.CustomBattleObject[] objects = data.objects ?? new CustomBattleData.CustomBattleObject[0];
            for (int i = 0; i < objects.Length; i++)
            {
                LoadObject(objects[i], data.playerType, data.equipmentData);
                loadingProgressImage.fillAmount = (i + 1f) / objects.Length;
                // Objects keep loading until 32 ms have passed, then the coroutine yields a frame
                // and restarts the clock, so large battles load without freezing the screen.
                if (sw.ElapsedMilliseconds > 32)
                {
                    yield return null;
                    sw.Restart();
                }
            }
            yield return null;

            IEnumerator<(string, int, int)> post = PostObjectLoadingRoutine(data);
            while (post.MoveNext())
            {
                // A step with a count is shown as, for example, "Finding dependencies(200/1000)";
                // a step with -1 shows its text alone.
                AsyncOperationPanel.Instance.Show(post.Current.Item1 + (post.Current.Item3 != -1 ? string.Format("({0}/{1})", post.Current.Item2, post.Current.Item3) : ""));
                yield return null;
            }

            AsyncOperationPanel.Instance.Hide();
            timeSinceLastSave = 0;
            // Clears the static flag once the battle is fully loaded.
            CurrentCustomBattleData.EDITOR_LOAD_AT_START = false;
            onFinishedBattleLoading?.Invoke();
        }

        // Returns at once while loading goes on over the following frames; onFinishedBattleLoading
        // marks the end.
        StartCoroutine(Load());
    }
}
