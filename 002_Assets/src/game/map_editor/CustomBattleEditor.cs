/*
 * Runs the scene editor for custom battles as a MonoBehaviour singleton that other scripts reach
 * through Instance. Awake prepares save folders, panels, placement data, layer masks and
 * per-instance selection materials, and Start picks a seed, builds the UI and terrain and
 * optionally loads a pending battle. Each frame, Update walks a fixed chain of early exits: nav
 * preview generation, load locks and UI deselect timers. After those it hands control to one mode,
 * which is elimination-target picking, squad picking, preview placement or selection handling. The
 * selection and preview data and the reference data are shared across the partial class, and the
 * pick modes also keep pauseMenuTimer raised so Escape does not open the pause menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public partial class CustomBattleEditor : MonoBehaviour
{
    [Header("Scene Objects")]
    public RandomEnvironmentGenerator environmentGenerator;
    /// <summary>
    /// Read from this GameObject in Awake.
    /// </summary>
    private CanvasGroup ownCg;

    [Header("Settings Panel")]
    public UI_EnumSelection terrainBiomeSelection;
    public UI_ToggleButton placeGrassToggle;
    public UI_ToggleButton placeRocksToggle;
    public UI_ToggleButton placeTreesToggle;
    public Slider timeSlider;
    public UI_Selection weatherSelection;
    public UI_EnumSelection terrainTopologyEnumSelection;
    public UI_EnumSelection cloudAmountEnumSelection;
    public UI_EnumSelection waterAmountEnumSelection;
    public UI_EnumSelection terrainSizeEnumSelection;
    public UI_EnumSelection fogAmountEnumSelection;
    public UI_EnumSelection dayNightCycleSelection;
    public InputField seedInputField;
    public Button seedButton;
    public Button editTerrainButton;
    public UI_Selection gameOverOnPlayerDeathSelection;
    public UI_Selection gameModeSelection;
    public Button placePlayerButton;
    public Button deletePlayerButton;
    public Button chooseSquadButton;
    public Button resetSquadButton;
    public Button placeTargetButton;
    public Button deleteTargetButton;
    public Button placeFlagButton;
    public Button deleteFlagsButton;
    public Button setEliminationTargetButton;
    public Button deleteEliminationTargetButton;
    public Button unitSettingsButton;
    public Button equipmentPanelButton;
    public UI_Selection playerTypeSelection;
    public InputFieldIntLimiter playerHealthInputField;
    public Slider playerSwimEnduranceSlider;
    public Toggle zombieSurvivalTimeLimitToggle;
    public UI_RangedIntSelection zombieSurvivalTimeLimitSelection;
    public Toggle zombieSurvivalHungerThirstToggle;
    public Toggle captureAllFlagsToWinToggle;
    public UI_Selection friendlyFireModeSelection;
    public UI_EnumSelection airdropEnumSelection;
    public Button placeBlueSpawnButton;
    public Button placeRedSpawnButton;
    public Button placeHostageButton;
    public Button deleteHostageButton;
    public Button placeEvacZoneButton;
    public Button deleteEvacZoneButton;
    public Button airdropSettingsButton;
    public Button placeZombieSpawnButton;
    public Button clearZombieSpawnButton;
    
    [Header("NewPanels")]
    public Button battleSettingsButton;
    public Button environmentSettingsButton;
    public Button playerSettingsButton;
    public GameObject battleSettingsPanel;
    public GameObject environmentSettingsPanel;
    public GameObject playerSettingsPanel;

    [Header("Placement Panel")]
    public ToggleButtonSwitch placementTypeSwitch;

    public InputField unitFilterInputField;
    
    public Text unitEraText;
    public UI_EnumSelection unitEraSelection;

    public Text objectFilterText;
    public UI_EnumSelection objectFilterSelection;
    public Text unitFilterText;
    public UI_EnumSelection unitFilterSelection;
    public Text environmentFilterText;
    public UI_EnumSelection environmentFilterSelection;
    public Text bookmarkFilterText;
    public UI_EnumSelection bookmarkFilterSelection;

    /// <summary>
    /// Its height and Y position are kept in the two fields below.
    /// </summary>
    public UI_ListView placementListView;
    public GameObject placementItemPrefab;
    private RectTransform placementListViewRt;
    private float placementListViewOriginalHeight;
    private float placementListViewOriginalPositionY;


    [Header("Toolbar")]
    public CanvasGroup selectedUnitsToolbar;
    public Button saveButton;
    public Button loadButton;
    public Button playButton;
    public Button mainMenuButton;
    public Button rotate45Button;
    public Button rotate90Button;
    public Button swapFactionButton;
    public Button deleteUnitsButton;
    public Button duplicateUnitsButton;
    public Button replaceUnitsButton;
    public Button steamWorkshopButton;
    public Button previewNavigationButton;
    public Button infoButton;
    public GameObject backToMainMenuPanel;
    public GameObject steamWorkshopPanel;
    
    public Toggle drawOverlayGridToggle;
    public Toggle snapToGridToggle;
    public Toggle linePlacementToggle;
    public Toggle formationPlacementToggle;

    public GameObject gridOverlay;

    [Header("Unit Selection")]
    public Material selectedBlueUnitMaterial;
    public Material selectedRedUnitMaterial;
    public Material selectedZombieUnitMaterial;
    public Material selectedObjectMaterial;
    public Material selectedEquipmentMaterial;
    public Material selectedEnvironmentMaterial;


    [Header("Line Placement")]
    public Material dottedLineMaterial;
    /// <summary>
    /// The renderer for the dotted line drawn during line placement.
    /// </summary>
    private LineRenderer currentLinePlacementRenderer;
    public GameObject linePlacementPanel;
    public Slider linePlacementDistanceSlider;

    [Header("Formation Placement")] 
    public GameObject formationPlacementPanel;
    public ToggleButtonSwitch formationTypeSwitch;
    public Slider formationDistanceSlider;
    public Slider formationAmountSlider;
    public ToggleButtonSwitch formationDirectionSwitch;

    [Header("Todo Panel")]
    public RectTransform todoPanel;
    public GameObject todoTextItemPrefab;
    public GameObject todoToggleItemPrefab;


    [Header("Other notification panels")] 
    public GameObject autosaveNotification;
    
    [Header("ControlsPanel")] 
    public RectTransform controlsPanel;
    public GameObject controlsPanelItemPrefab;


    [Header("File Browser")]
    public UI_FileBrowser fileBrowser;
    
    [Header("Equipment Panel")]
    public EquipmentPanel equipmentPanel;

    [Header("Edit Terrain Panel")] 
    public EditTerrainPanel editTerrainPanel;


    [Header("Unit Settings Panel")]
    public UnitSettingsPanel unitSettingsPanel;
    
    
    [Header("UnitBehaviourPanel")]
    public UnitBehaviourPanel unitBehaviourPanel;
    
    
    [Header("UnitSpawnerPanel")]
    public UnitSpawnerPanel unitSpawnerPanel;
    
    [Header("DropPlaneSettingsPanel")]
    public DropPlaneSettingsPanel dropPlaneSettingsPanel;
    
    [Header("WarPlaneSettingsPanel")]
    public WarPlanePanel warPlanePanel;
    
    [Header("HelicopterBehaviourPanel")]
    public HelicopterBehaviourPanel helicopterBehaviourPanel;
    
    [Header("TransportVehicleSettingsPanel")]
    public TransportVehicleSettingsPanel transportVehicleSettingsPanel;
    
    [Header("AirdropSettingsPanel")]
    public AirdropSettingsPanel airdropSettingsPanel;

    [Header("SettingsPanels")]
    public EditorObjectSettingsPanel[] settingsPanels;
    
    [Header("SelectEliminationTargetPanel")] 
    public GameObject eliminationTargetSelectionInfoPanel;
    
    [Header("NotificationArea")] 
    public EditorNotificationArea notificationArea;
    
    [Header("Initialisation")]
    public GameObject[] objectsToActivateOneFrame;

    [Header("Loading")] 
    public Image loadingProgressImage;
    public LoadWatchPanel loadWatchPanel;
    
    [Header("NavPreview")]
    public NavPreviewPanel navPreviewPanel;
    



    [Header("Other")]
    public Material objectPreviewMaterial;
    public Material genericBuildingSystemPreviewMaterial;
    public Material objectPreviewInvalidMaterial;

    public GameObject airVehicleMarkerPrefab;
    /// <summary>
    /// Spawned from airVehicleMarkerPrefab.
    /// </summary>
    private GameObject airVehicleMarker;

    public GameObject eliminationTargetMarkerPrefab;
    /// <summary>
    /// Spawned from eliminationTargetMarkerPrefab.
    /// </summary>
    private GameObject eliminationTargetMarker;

    public GameObject squadMarkerPrefab;
    public GameObject squadInfoPanel;
    public RectTransform selectionRectRt;


    public Material rangeCircleMaterial;
    public Sprite attackRangeIcon;
    public Sprite followRangeIcon;

    public Material attackAngleArcMaterial;
    public Sprite attackAngleArcIcon;
    public Color attackAngleArcAllowedColor;
    public Color attackAngleArcForbittenColor;


    [HideInInspector]
    public GameObject currentTerrain;
    private RectTransform canvasRt;

    /// <summary>
    /// Set in Awake to the most recently awakened editor, so it is null before any editor has
    /// awoken.
    /// </summary>
    public static CustomBattleEditor Instance { get { return instance; } }
    private static CustomBattleEditor instance;

    /// <summary>
    /// Two minutes, in seconds.
    /// </summary>
    private const float autosaveInterval = 2*60f; //x times 60 seconds
    
    private bool isAutosaving;
    private float timeSinceLastSave;
    private bool isGeneratingNavPreview;
    /// <summary>
    /// Counts down in Update, and AllowPauseMenu stays false until it reaches zero or below. The
    /// pick modes reset it to 0.2 seconds every frame, so the pause menu stays blocked for a short
    /// time after they end.
    /// </summary>
    public float pauseMenuTimer;

    //elimination target
    private bool chooseCurrentEliminationTarget;
    
    //squad units
    private bool squadSelectionMode;
    /// <summary>
    /// Counts frames after a prefab is spawned.
    /// </summary>
    private int framesSincePrefabSpawn;

    private static int placementLayer;
    private static int equipmentPlacementLayer;
    /// <summary>
    /// These three counts are summed in Update and compared against unitAmountWarningThreshold.
    /// </summary>
    public int blueUnitCount;
    public int redUnitCount;
    public int noneUnitCount;
    /// <summary>
    /// The unit warning appears once the total is strictly above this value. For example, 100 blue,
    /// 40 red and 11 unaligned units make 151, which shows the warning, while exactly 150 does not.
    /// </summary>
    private const int unitAmountWarningThreshold = 150;
    /// <summary>
    /// While true, the unit warning is removed even when the count is still above the threshold.
    /// </summary>
    private bool unitAmountWarningClosed;

    
    //Selection and Preview Data
    private float selectionTimer;
    private float currentRotationSpeed; //for new rotating
    private float deselectTimer; //for some UI elements that enter PlacementMode if they are in focus
    
    
    //Building System variables
    private float castleBuildingSystemCustomAngle;
    private int castleBuildingSystemCustomAngleIndex;
    /// <summary>
    /// The generic building system's rotation angle, with its angle index in the next field.
    /// </summary>
    private float genericBuildingSystemAngle;
    public int genericBuildingSystemAngleIndex;
    private float modularBuildingSystemHeight;
    
    //for replaceing prefabs made by the editor
    private float customPrefabRotation;

    private CastleBuildingPart.AttachmentPoint lastAttachmentPoint; //only used in modularBuildingSystem
    private CastleBuildingPart lastCastleBuildingPart; //only used in modularBuildingSystem

    
    
    //line placement
    private Vector3 linePlacementStartPoint;
    
    //USE ONLY FOR NAV PREVIEW
    private RenderTexture renderTexture;
    private GameObject navPreview;

    //for mouse input
    private static int defaultRaycastMask;
    
    //CustomTerrainStuff that needs to be saved
    [HideInInspector]
    public CustomBattleData.CustomTerrainData.HeightmapPoint[] currentHeightPoints;


    
    private static GameObject[] trees; //only used for debugging

    private float formationCooldownFrames;
    private bool isPrefabEditor;
    /// <summary>
    /// The seed most recently used.
    /// </summary>
    private int lastSeed;

    /// <summary>
    /// These expose the shared selection and preview state to other scripts without letting them
    /// replace the containers.
    /// </summary>
    public CustomBattleEditor.SelectionData CurrentSelectionData { get { return currentSelectionData; } }
    public CustomBattleEditor.PreviewData CurrentPreviewData { get { return currentPreviewData; } }
    public List<GameObject> SelectedUnits { get { return currentSelectionData.selectedUnits; } }
    /// <summary>
    /// Returns the first preview object, or null when there is no preview array or it is empty.
    /// </summary>
    public GameObject CurrentPreview { get { if (currentPreviewData.preview != null && currentPreviewData.preview.Length > 0) return currentPreviewData.preview[0]; else return null; } }
    /// <summary>
    /// True only when the list exists, is non-empty and its first entry is not null, so a list
    /// holding destroyed units at index 0 counts as no selection.
    /// </summary>
    public bool HasUnitsSelected { get { return currentSelectionData.selectedUnits != null && currentSelectionData.selectedUnits.Count > 0 && currentSelectionData.selectedUnits[0] != null; } }
    /// <summary>
    /// The pause menu is allowed only when no live preview exists, no elimination-target or squad
    /// pick is running, and pauseMenuTimer has run down. A preview array made up only of nulls
    /// counts as empty.
    /// </summary>
    public bool AllowPauseMenu { get {
            if ((currentPreviewData.preview == null || currentPreviewData.preview.Length == 0 || currentPreviewData.preview.All(n => n == null)) && !chooseCurrentEliminationTarget && !squadSelectionMode) return pauseMenuTimer <= 0;
            return false;
        } }
    /// <summary>
    /// Looks for a MeshFilter on the preview root first, then falls back to
    /// GetComponentInFirstChildRow, and returns null when neither finds one or there is no preview.
    /// </summary>
    public MeshFilter CurrentPreviewMeshFilter {
        get
        {
            if(CurrentPreview == null)
                return null;

            MeshFilter mf = CurrentPreview.GetComponent<MeshFilter>();
            if (mf != null)
                return mf;

            mf = CurrentPreview.GetComponentInFirstChildRow<MeshFilter>();

            if (mf != null)
                return mf;

            return null;
        }
    }

    /// <summary>
    /// Both return null until a terrain exists, so callers must check the result before using it.
    /// </summary>
    public MeshFilter WorldGroundMeshFilter { get { return currentTerrain == null ? null : currentTerrain.GetComponent<CustomTerrain>().worldGround; } }
    public List<Tuple<int, int>> WorldGroundVertSolver { get { return currentTerrain == null ? null : currentTerrain.GetComponent<CustomTerrain>().worldGroundVertSolver; } }

    private event FinishedBattleLoading onFinishedBattleLoading;


    /* LOAD, SAVE AND STORAGE */
    public void InitMP(int seed)
    {
        // Start only picks a random seed when MP is inactive, so in multiplayer this seed is kept.
        // Seeding UnityEngine.Random here makes later random calls follow the same sequence for
        // the same seed.
        CurrentSeed = seed;

        UnityEngine.Random.InitState(seed);
    }

    private Bookmarks bookmarks;

    /* PLACEMENT */
    private List<PlacementItemData>[] placementData; //0: own faction placement data, 1: no faction placement data
    /// <summary>
    /// A flat collection of placement entries, built by CreatePlacementData in Awake.
    /// </summary>
    private PlacementItemData[] allPlacementData;



    /* STARTING */
    private void Awake()
    {
        // The singleton is set first so the setup calls below can already reach Instance.
        instance = this;
		
        defaultSavePath = Application.persistentDataPath + "/CustomBattles/";
        defaultSaveThumbnailPath = defaultSavePath + "Thumbnails/";
        lastSaveName = "New Battle";//this will be overwritten when loaded
        // The save and thumbnail folders are checked before any panel is built.
        ValidateSaveDirectories(defaultSavePath, defaultSaveThumbnailPath);


        ownCg = gameObject.GetComponent<CanvasGroup>();

        InitPanels();
        InstantiateRequiredObjects();
        
        InitPauseMenu();

        CreatePlacementData();

        //layer stuffs
        defaultRaycastMask = LayerMask.GetMask(new[] { "TerrainPlane", "PlacementLayer" });

        // Layer indices are cached once in static fields for later placement and raycast code.
        placementLayer = LayerMask.NameToLayer("PlacementLayer");
        equipmentPlacementLayer = LayerMask.NameToLayer("EquipmentPlacementLayer");

        // Each selection material is replaced by its own copy, so changes to them at runtime stay
        // off the shared material assets.
        selectedBlueUnitMaterial = Instantiate(selectedBlueUnitMaterial);
        selectedRedUnitMaterial = Instantiate(selectedRedUnitMaterial);
        selectedZombieUnitMaterial = Instantiate(selectedZombieUnitMaterial);
        selectedObjectMaterial = Instantiate(selectedObjectMaterial);
        selectedEquipmentMaterial = Instantiate(selectedEquipmentMaterial);
        selectedEnvironmentMaterial = Instantiate(selectedEnvironmentMaterial);
        // On macOS players not running on Metal, the "Always" shader pass is turned off for every
        // selection material copy.
        if (Application.platform == RuntimePlatform.OSXPlayer && SystemInfo.graphicsDeviceType != GraphicsDeviceType.Metal)
        {
            selectedBlueUnitMaterial.SetShaderPassEnabled("Always", false);
            selectedRedUnitMaterial.SetShaderPassEnabled("Always", false);
            selectedZombieUnitMaterial.SetShaderPassEnabled("Always", false);
            selectedObjectMaterial.SetShaderPassEnabled("Always", false);
            selectedEquipmentMaterial.SetShaderPassEnabled("Always", false);
            selectedEnvironmentMaterial.SetShaderPassEnabled("Always", false);
        }
    }

    private void Start()
    {
        // In multiplayer the seed set by InitMP is kept, so it is not overwritten here. Otherwise
        // the seed is drawn from -100000 up to 99999, because the upper bound of Next is
        // exclusive.
        if (!MP.IsActive)
            CurrentSeed = new System.Random().Next(-100000, 100000);
        
        InitUI();
        // A terrain rebuild is requested before any pending battle loads, so LoadBattle runs after
        // the editor has its UI and a terrain request.
        RequestTerrainRebuild();


        // When the load-at-start flag is set, the stored battle data is loaded straight away.
        if (CurrentCustomBattleData.EDITOR_LOAD_AT_START)
        {
            LoadBattle(CurrentCustomBattleData.data);
            return;
        }
    }

    private void OnEnable()
    {
        // Clears any campaign references each time the editor is enabled.
        CurrentCustomBattleData.currentCampaign = null;
        CurrentCustomBattleData.currentCampaignSave = null;  
    }

    
    /// <summary>
    /// The order of checks matters. Nav preview generation stops everything, while the unit warning
    /// and selection rect still update during a load lock. Null references are then removed before
    /// any mode uses them, and timers tick before the deselect gates return early. Only one mode
    /// runs per frame: the elimination pick, the squad pick, or preview and selection handling.
    /// </summary>
    private async void Update()
    {
        // While the nav preview is being generated, all editor input and all timers are frozen.
        if (isGeneratingNavPreview)
            return;

        // The notification is added again every frame while the condition holds, and removed by id
        // as soon as it no longer does.
        if (blueUnitCount + redUnitCount + noneUnitCount > unitAmountWarningThreshold && !unitAmountWarningClosed)
        {
            notificationArea.AddNotification(unitAmountWarningNotification);
        }
        else
        {
            notificationArea.Remove(unitAmountWarningNotification.id);
        }
        
        UpdateSelectionRectVisuals(currentSelectionData);
        
        //LoadWatch
        if (LoadWatch.IsLocked)
        {
            // While LoadWatch is locked, the loading panel is shown and nothing below runs, which
            // includes autosave, the timers and input.
            loadWatchPanel.Show("");
            return;
        }
        else
        {
            loadWatchPanel.Hide();
        }
        
        //Validate all references
        RemoveNullHostages(currentReferenceData);
        // Together with the line above and the line below, this drops destroyed hostages, flags
        // and spawn flags from the reference data before anything reads them.
        RemoveNullFlags(currentReferenceData);
        RemoveNullSpawnFlags(currentReferenceData);

        //autosaving
        if (!isAutosaving && autosaveTimer > 0)
        {
            // Autosave counts down only while the timer is positive and no autosave is already
            // running.
            autosaveTimer -= Time.deltaTime;
            
            if (autosaveTimer <= 0)
            {
                // When the timer expires, autosave is attempted only if the file browser, the
                // workshop panel and the async operation panel are all closed. The await lets the
                // rest of this frame's Update continue only after the save completes.
                if (!fileBrowser.gameObject.activeInHierarchy && !steamWorkshopPanel.activeInHierarchy && !AsyncOperationPanel.Instance.IsActive)
                   await AutosaveCurrent();
                    
            }

        }


        //menu opening timer
        if (pauseMenuTimer > 0)
        {
            pauseMenuTimer -= Time.deltaTime;
        }

        //selection timer
        if (selectionTimer > 0)
            selectionTimer -= Time.deltaTime;


        //Save timer
        timeSinceLastSave += Time.deltaTime;

        //sliders
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            // While the mouse is held or released on a focused slider, a 0.1 second deselect
            // window is opened. This stops the slider drag from also selecting or placing things
            // in the world.
            if (Input.GetKey(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse0))
            {
                if (EventSystem.current.currentSelectedGameObject.GetComponent<Slider>() != null)
                {
                    deselectTimer = 0.1f;
                }
            }
        }

        
        // Scroll or focus on the spawner panel and the plane or vehicle panels blocks world input
        // through their own timers.
        if (UnitSpawnerPanelScrollDetector.deselectTimer > 0)
        {
            return;
        }
        
        if (dropPlaneSettingsPanel.deselectTimer > 0 || warPlanePanel.deselectTimer > 0 || transportVehicleSettingsPanel.deselectTimer > 0)
        {
            return;
        }

        // This timer counts down only here, so it freezes while one of the panel timers above is
        // holding Update.
        if (deselectTimer > 0)
        {
            deselectTimer -= Time.deltaTime;
            return;
        }

        //choosing elimination target
        if (chooseCurrentEliminationTarget)
        {
            // Elimination-target picking takes over input completely until it finishes or is
            // cancelled.
            ChooseEliminationTarget();


            return;
        }

        if (squadSelectionMode)
        {
            // Squad picking likewise replaces placement and selection for the frame.
            ChooseSquadMembers(currentReferenceData);


            return;
        }

        //Update marker
        UpdateEliminationMarker(currentReferenceData);


        // World interaction is skipped while the pointer is over UI, so clicks on panels do not
        // fall through to the map.
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            // An active preview means placement mode, and otherwise the normal selection logic
            // runs.
            if (currentPreviewData.preview != null && currentPreviewData.preview.Length != 0)
            {
                UpdateCurrentPreview(currentPreviewData, currentReferenceData);
                ShowAvailableControls(currentPreviewData);
            }
            else
            {
                SelectionCode(currentSelectionData);
                if (currentSelectionData.selectedUnits != null)
                {
                    ShowAvailableControls(currentSelectionData);
                }
            }
        }

        // Actions on the selection are skipped while a text field has focus, so typing does not
        // trigger editor shortcuts. They are also skipped while placing a preview.
        if ((EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() == null) && (currentPreviewData.preview == null || currentPreviewData.preview.Length == 0))
        {
            if (currentSelectionData.selectedUnits != null && currentSelectionData.selectedUnits.Count > 0 && currentSelectionData.selectedUnits[0] != null)
            {
                // The selection may be cleared during the awaited interaction, so the null check
                // below is repeated before controls are shown.
                await InteractWithSelection(currentSelectionData);

                if (currentSelectionData.selectedUnits != null)
                {
                    ShowAvailableControls(currentSelectionData);
                }
            }
        }
    }

    /// <summary>
    /// The selection rectangle is drawn again after all Update calls, so it also reflects any
    /// selection change made later in the frame.
    /// </summary>
    private void LateUpdate()
    {
        UpdateSelectionRectVisuals(currentSelectionData);
    }

    [ContextMenu("RenderMinimap [x512]")]
    public void RenderAndSaveMinimap_512()
    {
        byte[] imgData = RenderMinimap().EncodeToPNG();
        // The timestamp in ticks gives each render its own file name, so repeated renders do not
        // overwrite each other.
        File.WriteAllBytes("D://Desktop/Minimap" + DateTime.Now.Ticks + ".png", imgData);
    }
    
    [ContextMenu("RenderMinimap [x1024]")]
    public void RenderAndSaveMinimap_1024()
    {
        byte[] imgData = RenderMinimap(1024).EncodeToPNG();
        File.WriteAllBytes("D://Desktop/Minimap" + DateTime.Now.Ticks + ".png", imgData);
    }
    
    /// <summary>
    /// Renders a top-down square image of the whole terrain from a temporary copy of the main
    /// camera, and the caller owns the returned texture.
    /// </summary>
    public Texture2D RenderMinimap(int resolution = 512)
    {
        // The integer value of the terrain size enum is scaled by 3 to get the world width. For
        // example, a value of 200 gives 600 units, an orthographic size of 300 and a camera placed
        // at (300, 100, 300).
        float terrainSize = (int) currentTerrain.GetComponent<CustomTerrain>().size * 3f;
        GameObject miniMapCamera = Instantiate(Camera.main.gameObject);
        Camera cam = miniMapCamera.GetComponent<Camera>();
        // The UI layer is excluded so that editor canvases do not appear in the image.
        cam.cullingMask = ~(1 << LayerMask.NameToLayer("UI"));
        // Only the copy loses its listener and fly-camera components, while the main camera keeps
        // its own.
        if(miniMapCamera.GetComponent<AudioListener>() != null)
            Destroy(miniMapCamera.GetComponent<AudioListener>());
        if(miniMapCamera.GetComponent<SmoothFlyCamera>() != null)
            Destroy(miniMapCamera.GetComponent<SmoothFlyCamera>());
        
        // An orthographic size of half the width makes the square view cover exactly from 0 to
        // terrainSize on both X and Z.
        cam.orthographic = true;
        cam.orthographicSize = terrainSize*0.5f;

        RenderTexture rt2 = new RenderTexture(resolution, resolution, 24);
        
        cam.transform.position = new Vector3(terrainSize*0.5f, 100, terrainSize*0.5f);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);

        cam.targetTexture = rt2;
        cam.Render();
        // ReadPixels copies from the active render texture, so rt2 must be made active before the
        // read. Active is reset to null afterwards.
        RenderTexture.active = rt2;
        Texture2D Image2 = new Texture2D(resolution, resolution);
        Image2.ReadPixels(new Rect(0, 0, resolution, resolution), 0, 0);
        RenderTexture.active = null;

        // The temporary camera and the render texture are destroyed, and only the CPU-side
        // Texture2D is kept.
        Destroy(miniMapCamera);
        Destroy(rt2);

        return Image2;
    }



    /* INIT AND CLEANUP FOR UI ACTIVITY */
    private void ChooseEliminationTarget()
    {
        //cancel
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape ends the mode, but the raycast below still runs during this same frame.
            chooseCurrentEliminationTarget = false;
            eliminationTargetSelectionInfoPanel.SetActive(false);
        }

        //raycast
        if (CustomBattleEditorUnit.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition),
                out CustomBattleEditorUnit.RendererHit rendererHit))
        {
            //transform
            Transform mouseTransform = rendererHit.transform;
            //unit
            CustomBattleEditorUnit newEliminationTarget = mouseTransform.GetComponent<CustomBattleEditorUnit>();

            // Only a fresh left click on a unit counts. Clicks on equipment or objects are
            // ignored, and picking stays active.
            if (Input.GetKeyDown(KeyCode.Mouse0) && newEliminationTarget != null)
            {
                if (!newEliminationTarget.isEquipment && !newEliminationTarget.isObject)
                {
                    currentReferenceData.eliminationTarget = newEliminationTarget;
                    chooseCurrentEliminationTarget = false;
                    eliminationTargetSelectionInfoPanel.SetActive(false);
                    // The short deselect window stops the same click from also selecting the unit
                    // through the normal selection code on the next frames.
                    deselectTimer = 0.2f;
                }
            }
        }

        // Raised every frame, and also on the frame Escape is pressed, so that same Escape press
        // cannot open the pause menu.
        pauseMenuTimer = 0.2f;
    }

    /// <summary>
    /// Toggles units in or out of the player's squad when clicked, and redraws the squad markers
    /// after each change. The player, equipment and objects cannot be added.
    /// </summary>
    private void ChooseSquadMembers(ReferenceData referenceData)
    {
        // Set first so the pause menu stays blocked even on frames where Escape cancels the mode.
        pauseMenuTimer = 0.2f;
        //cancel
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            squadSelectionMode = false;
            squadInfoPanel.SetActive(false);
        }

        //raycast
        if (CustomBattleEditorUnit.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition),
                out CustomBattleEditorUnit.RendererHit rendererHit))
        {
            //transform
            Transform mouseTransform = rendererHit.transform;
            //unit
            CustomBattleEditorUnit newSquadMember = mouseTransform.GetComponent<CustomBattleEditorUnit>();

            if (Input.GetKeyDown(KeyCode.Mouse0) && newSquadMember != null)
            {
                if (!newSquadMember.isEquipment && !newSquadMember.isObject && !newSquadMember.isPlayer)
                {
                    //new member must have the player's unit type
                    if ((int)newSquadMember.unitType != (playerTypeSelection.Index == 0 ? 0 : 1)) 
                        return;
                    
                    //remove or add new member
                    int alreadyIn = -1;
                    // Looks for the clicked unit in the squad, and a match means the click removes
                    // it.
                    for (int i = 0; i < referenceData.squadUnits.Count; i++)
                    {
                        if (referenceData.squadUnits[i] == newSquadMember)
                            alreadyIn = i;
                    }
                    if (alreadyIn != -1)
                    {
                        referenceData.squadUnits.RemoveAt(alreadyIn);
                        DrawSquadUnits(referenceData);
                    }
                    else
                    {
                        // The squad holds at most four units. When it is full, the oldest member
                        // at index 0 is dropped and the rest shift down. For example, [A, B, C, D]
                        // plus E becomes [B, C, D, E].
                        if (referenceData.squadUnits.Count < 4)
                            referenceData.squadUnits.Add(newSquadMember);
                        else
                        {
                            // templist points to the same list rather than a copy. The shift still
                            // works because each slot i+1 is read before the loop overwrites it in
                            // the next step.
                            List<CustomBattleEditorUnit> templist = referenceData.squadUnits;
                            for (int i = 0; i < referenceData.squadUnits.Count-1; i++)
                            {
                                referenceData.squadUnits[i] = templist[i + 1];
                            }

                            referenceData.squadUnits[3] = newSquadMember;
                        }
                        DrawSquadUnits(referenceData);
                    }
                }
            }
        }
    }
}
