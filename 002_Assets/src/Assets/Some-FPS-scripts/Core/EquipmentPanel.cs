/*
 * Drives an equipment selection screen. Awake builds one list view per equipment slot from the
 * equipment database, and every list except face decorations starts with a "None" entry whose id
 * is -1. Awake also hooks every list, filter and selector to handlers, and UpdatePlayer stores
 * each pick in a per-slot field chosen by the active category index. CurrentData folds those
 * fields, the animal, siege and vehicle selectors, attachment data and per-slot color arrays into
 * an EquipmentPanelData, which feeds the off-screen character preview, file saving, and Init,
 * which applies saved data back. Init and InitForCampaign may run before Unity calls Awake, so
 * both call it first, and an init flag keeps it from running twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Category indices used by UpdatePlayer, the color handlers and the panel show methods: 0 primary,
/// 1 secondary, 2 shield, 3 support, 4 helmet, 5 chest plate, 6 and 7 upper and lower arm plate, 8
/// and 9 upper and lower leg plate, 10 body clothing, 11 leg clothing, 12 feet clothing, 13 face,
/// 14 glove, 15 backpack, 16 tertiary weapon and 17 quaternary weapon.
/// </summary>
public class EquipmentPanel : MonoBehaviour
{
    //This class has 3 phases:
    //Phase 1 is to popolate the various panels with availible options.
    //Phase 2 is to update the player's armor instance.
    //Phase 3 is to pass on the Player the settings needed to spawn the player in.
    //but NOT to spawn the player, because the player getting spawned should be seperate from the equipment.

    #region Declarations
    [System.Serializable]
    public class EquipmentPanelData
    {
        /// <summary>
        /// Database ids of each chosen item. -1 marks an empty slot, which is what CurrentData
        /// writes for a slot with no selection.
        /// </summary>
        public int primaryWeaponId, secondaryWeaponId, shieldId, supportId, helmetId, chestPlateId, armPlateId, lowerArmPlateId, legPlateId,lowerLegPlateId, bodyClothingId, legClothingId, feetClothingId;
        public int gloveClothingId, backpackClothingId, tertiaryWeaponId, quaternaryWeaponId;

        /// <summary>
        /// Set from the animal selector, where index 1 gives horse and index 2 gives elephant, so
        /// at most one is true in data built by CurrentData.
        /// </summary>
        public bool horse, elephant;
        /// <summary>
        /// Index into the siege weapon tables further down. Both 0 and -1 yield no siege weapon
        /// there.
        /// </summary>
        public int siegeWeapon;
        /// <summary>
        /// Unit database id of the chosen vehicle, or -1 for none. Init maps it back to a selector
        /// index by searching the vehicles list.
        /// </summary>
        public int vehicleId;

        /// <summary>
        /// Attachment data for each weapon slot. Each starts as a fresh tuple, so a constructor
        /// given null still leaves a non-null value here.
        /// </summary>
        public Tuple<int, int, int, int, int, int> primaryAttachmentData = new Tuple<int, int, int, int, int, int>();
        public Tuple<int, int, int, int, int, int> secondaryAttachmentData = new Tuple<int, int, int, int, int, int>();
        public Tuple<int, int, int, int, int, int> tertiaryAttachmentData = new Tuple<int, int, int, int, int, int>();
        public Tuple<int, int, int, int, int, int> quaternaryAttachmentData = new Tuple<int, int, int, int, int, int>();

        // armor colors
        public SerializableColor[] helmetColors;

        /// <summary>
        /// Per-armor-piece color arrays. A null value means none was stored, and Init then keeps
        /// the panel's current colors for that piece.
        /// </summary>
        public SerializableColor[] chestPlateColors;

        public SerializableColor[] armPlateColors;
        public SerializableColor[] lowerArmPlateColors;

        public SerializableColor[] legPlateColors;
        public SerializableColor[] lowerLegPlateColors;

        /// <summary>
        /// Clothing color arrays follow the same rule: Init copies them in only when they are
        /// non-null.
        /// </summary>
        public SerializableColor[] bodyClothingColors;
        public SerializableColor[] legClothingColors;
        public SerializableColor[] feetClothingColors;
        public SerializableColor[] gloveClothingColors;
        public SerializableColor[] backpackClothingColors;

        // Face equipment
        public UnitEquipment.UnitEquipmentData.FaceEquipment[] faceEquipments;

        /// <summary>
        /// The leading ids and flags are required, and every later argument is optional, defaulting
        /// to -1 for ids and null for arrays. Note that gloveId and backpackId fill gloveClothingId
        /// and backpackClothingId.
        /// </summary>
        public EquipmentPanelData(int primaryWeaponId, int secondaryWeaponId, int shieldId, int supportId, int helmetId, int chestPlateId, int armPlateId, int lowerArmPlateId, int legPlateId, int lowerLegPlateId, int bodyClothingId, int legClothingId, int feetClothingId, bool horse, bool elephant, int siegeWeapon, int vehicleId, Tuple<int, int, int, int, int, int> primaryAttachmentData = null, Tuple<int, int, int, int, int, int> secondaryAttachmentData = null, Tuple<int, int, int, int, int, int> tertiaryAttachmentData = null, Tuple<int, int, int, int, int, int> quaternaryAttachmentData = null, SerializableColor[] bodyClothingColors = null, SerializableColor[] legClothingColors = null, SerializableColor[] feetClothingColors = null, int gloveId = -1, SerializableColor[] gloveClothingColors = null, int backpackId = -1, SerializableColor[] backpackClothingColors = null
            , int tertiaryWeaponId = -1, int quaternaryWeaponId = -1, SerializableColor[] helmetColors = null, SerializableColor[] chestPlateColors = null, SerializableColor[] armPlateColors = null
            , SerializableColor[] lowerArmPlateColors = null, SerializableColor[] legPlateColors = null, SerializableColor[] lowerLegPlateColors = null, UnitEquipment.UnitEquipmentData.FaceEquipment[] faceEquipments = null)
        {
            this.primaryWeaponId = primaryWeaponId; this.secondaryWeaponId = secondaryWeaponId; this.shieldId = shieldId; this.supportId = supportId;
            this.helmetId = helmetId;
            this.chestPlateId = chestPlateId;
            this.armPlateId = armPlateId;
            this.lowerArmPlateId = lowerArmPlateId;
            this.legPlateId = legPlateId;
            this.lowerLegPlateId = lowerLegPlateId;
            this.bodyClothingId = bodyClothingId;
            this.legClothingId = legClothingId;
            this.feetClothingId = feetClothingId;

            this.horse = horse; this.elephant = elephant;
            this.siegeWeapon = siegeWeapon;
            this.vehicleId = vehicleId;

            // The ?? keeps the field initializer's tuple when null is passed. The color arrays
            // below are stored as given, null included.
            this.primaryAttachmentData = primaryAttachmentData ?? this.primaryAttachmentData;
            this.secondaryAttachmentData = secondaryAttachmentData ?? this.secondaryAttachmentData;
            this.tertiaryAttachmentData = tertiaryAttachmentData ?? this.tertiaryAttachmentData;
            this.quaternaryAttachmentData = quaternaryAttachmentData ?? this.quaternaryAttachmentData;

            this.bodyClothingColors = bodyClothingColors;
            this.legClothingColors = legClothingColors;
            this.feetClothingColors = feetClothingColors;

            this.gloveClothingId = gloveId;
            this.gloveClothingColors = gloveClothingColors;
            this.backpackClothingId = backpackId;
            this.backpackClothingColors = backpackClothingColors;
            this.tertiaryWeaponId = tertiaryWeaponId;
            this.quaternaryWeaponId = quaternaryWeaponId;

            this.helmetColors = helmetColors;
            this.chestPlateColors = chestPlateColors;
            this.armPlateColors = armPlateColors;
            this.lowerArmPlateColors = lowerArmPlateColors;
            this.legPlateColors = legPlateColors;
            this.lowerLegPlateColors = lowerLegPlateColors;

            this.faceEquipments = faceEquipments;
        }

        /// <summary>
        /// Leaves every id at 0 and both flags false, not -1. Only the attachment tuples receive
        /// their initializer values.
        /// </summary>
        public EquipmentPanelData() { }

        /// <summary>
        /// Deep copy by binary round-trip. The whole object graph, arrays included, is serialized
        /// into memory and read back, so the copy shares no arrays with the original. Serialize
        /// throws if any referenced field type is not serializable.
        /// </summary>
        public object Clone()
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                bf.Serialize(ms, this);
                // Rewinds the stream so Deserialize reads from the start of what was just written.
                ms.Position = 0;
                return bf.Deserialize(ms);
            }
        }

        /// <summary>
        /// These reset the mount, siege weapon and vehicle choices in place. The siege weapon and
        /// vehicle use -1 as their empty value.
        /// </summary>
        public void DeactivateAnimals() { horse = false; elephant = false; }

        public void DeactivateSiegeWeapons() { siegeWeapon = -1; }

        public void DeactivateVehicles() { vehicleId = -1; }
    }

    /// <summary>
    /// Builds a new snapshot on every read. It takes ids from the per-slot item fields rather than
    /// from the list views, and also reads the three selectors, the attachment panel and the color
    /// arrays. Each empty slot becomes -1; animal index 1 sets horse and 2 sets elephant; the
    /// vehicle id is looked up in vehicles by selector index. Color arrays are passed by reference,
    /// so later in-place color edits also show through an earlier snapshot unless it was cloned.
    /// </summary>
    public EquipmentPanelData CurrentData
    {
        get
        {
            // The vehicle lookup indexes vehicles directly with the selector index, so the
            // selector's entries must stay aligned with the vehicles list built in Awake.
            return new EquipmentPanelData(pwID == null ? -1 : pwID.item.id, swID == null ? -1 : swID.item.id, sID == null ? -1 : sID.item.id, eID == null ? -1 : eID.item.id, hID == null ? -1 : hID.item.id, cpID == null ? -1 : cpID.item.id, apID == null ? -1 : apID.item.id, lapID == null ? -1 : lapID.item.id, lpID == null ? -1 : lpID.item.id, llpID == null ? -1 : llpID.item.id,
               bcID == null ? -1 : bcID.item.id, lcID == null ? -1 : lcID.item.id, fcID == null ? -1 : fcID.item.id, animalSelection.Index == 1, animalSelection.Index == 2, siegeWeaponSelection.Index, vehicles == null ? -1 : vehicles[vehicleSelection.Index].item2, attachmentPanel.CurrentPrimaryData, attachmentPanel.CurrentSecondaryData, attachmentPanel.CurrentTertiaryData, attachmentPanel.CurrentQuaternaryData,
               bcTempC, lcTempC, fcTempC, gID == null ? -1 : gID.item.id, gcTempC, bpID == null ? -1 : bpID.item.id, bpTempC,
               twID == null ? -1 : twID.item.id, qwID == null ? -1 : qwID.item.id, helmetTempC, chestPlateTempC, upperArmPlateTempC, lowerArmPlateTempC, upperLegPlateTempC, lowerLegPlateTempC, GetFaceEquipments());
        }
    }

    /// <summary>
    /// Optional. Start hides the load and save buttons when no browser is assigned.
    /// </summary>
    public UI_FileBrowser fileBrowser;
    public Button loadButton;
    public Button saveButton;
    public ToggleButtonSwitch categorySwitch; //This decides what should be the current View panel in SOLID
    public GameObject[] categoryPanels; //This holds the actual panels i.e. "View" Panels in SOLID which the categorySwitch controls.

    /// <summary>
    /// Extra weapon slot buttons for backpacks. UpdateAdditionalWeaponSlots shows the first N of
    /// them, where N is taken from the chosen backpack.
    /// </summary>
    public Button[] additionlWeaponSlotButtons;

    /// <summary>
    /// One list view per slot. The arm plate list is shared by an upper and a lower view, the leg
    /// plate list likewise, and the face view takes several selections at once.
    /// </summary>
    public UI_ListView primaryWeaponScrollView, secondaryWeaponScrollView, shieldScrollView, supportScrollView, helmetScrollView, chestPlateScrollView, armPlateScrollView, lowerArmPlateScrollView, legPlateScrollView, lowerLegPlateScrollView, bodyClothingScrollView, legClothingScrollView, feetClothingScrollView, faceScrollView,
                     gloveClothingScrollView, backpackClothingScrollView, tertiaryWeaponScrollView, quaternaryWeaponScrollView;
    /// <summary>
    /// Mount, siege weapon and vehicle selectors. Awake makes them mutually exclusive, and Update
    /// locks them in the main menu, on the respawn screen's panel and during campaign setup.
    /// </summary>
    public UI_Selection animalSelection;
    public UI_Selection siegeWeaponSelection;
    public UI_Selection vehicleSelection;

    public delegate void Deactive();
    /// <summary>
    /// Raised from OnDisable before the preview is torn down.
    /// </summary>
    public event Deactive onDeactivate;

    public delegate void OnEquipmentChanged();
    /// <summary>
    /// Raised after any slot, selector, attachment or color change. Awake subscribes
    /// UpdateCharacterPreview, so every change rebuilds the preview.
    /// </summary>
    public event OnEquipmentChanged onEquipmentChanged;

    /// <summary>
    /// Database objects per slot, with the None entry prepended for all of them except
    /// faceEquipment.
    /// </summary>
    IEnumerable<EquipmentDatabase.ED_Object> primaryWeapons, secondaryWeapons, shields, supports, helmets, chestPlates, armPlates, legPlates, bodyClothing,
                                             legClothing, feetClothing, faceEquipment, gloves, backpacks, tertiaryWeapons, quaternaryWeapons;

    /// <summary>
    /// Full, unfiltered list-view data per slot. Filtering always starts from these lists, and
    /// restoring a selection searches them rather than the filtered view.
    /// </summary>
    List<UI_ListView.UI_ListViewItemData> pwD, swD, sD, eD, hD, cpD, apD, lpD, bcD, lcD, fcD, faceD, gD, bpD, twD, qwD;
    /// <summary>
    /// Currently chosen item per slot, or null when nothing is selected. CurrentData reads ids from
    /// these fields, and UpdatePlayer and LoadDataFromCurrentListViewState write them.
    /// </summary>
    EquipmentPanelItemData pwID, swID, sID, eID, hID, cpID, apID, lapID, lpID, llpID, bcID, lcID, fcID, gID, bpID, twID, qwID;

    /// <summary>
    /// Vehicle choices as name and unit-id pairs. Index 0 is the None entry with id -1, and each
    /// list position equals the matching vehicle selector index.
    /// </summary>
    List<Tuple<string, int>> vehicles;

    [Header("FilterPanel")]
    public Button resetFilterButton;
    public RectTransform filterPanel;
    public UI_EnumSelection eraEnumSelection;
    public InputField searchInputField;
    public UI_Selection weaponTypeFilter;

    /// <summary>
    /// Off-screen preview model and the camera that renders it. OnDisable destroys both, and
    /// UpdateCharacterPreview rebuilds them.
    /// </summary>
    GameObject characterPreview;
    Camera characterCamera;

    public AttachmentPanel attachmentPanel;
    public ClothingColorPanel clothingColorPanel;

    /// <summary>
    /// Chosen face decorations, each paired with its own color array. UpdatePlayer's category 13
    /// case keeps this in sync with the face view's multi-selection.
    /// </summary>
    List<(EquipmentPanelItemData, SerializableColor[])> faceID = new List<(EquipmentPanelItemData, SerializableColor[])>();
    /// <summary>
    /// Working color arrays for each armor and clothing slot. A new pick replaces its slot's array
    /// with the prefab defaults, the color panel edits the array in place, and Init overwrites it
    /// from saved data.
    /// </summary>
    SerializableColor[] helmetTempC, chestPlateTempC, upperArmPlateTempC, lowerArmPlateTempC, upperLegPlateTempC, lowerLegPlateTempC, bcTempC, lcTempC, fcTempC, gcTempC, bpTempC;
    /// <summary>
    /// Which faceID entry the color panel is editing. ShowClothingColorPanel sets it, and the color
    /// handler writes through it.
    /// </summary>
    int currentFaceEquipmentColorIndex = 0;
    public CharacterPreview characterPreviewImage;

    /// <summary>
    /// Display names by siege weapon index. Positions must line up with the cases in GetSiegeWeapon
    /// and GetSiegeWeaponPriorityQueue, and the 18 entries cover indices 0 to 17.
    /// </summary>
    static readonly string[] siegeWeaponNames = new string[18] { "None", "Catapult", "Ballista", "Hwacha", "Mortar", "Deathbarrowl", "Siege Shield", "Battering Ram", "Static HMG", "Static HMG[No Shield]", "Siege Cannon", "Scatter Siege Cannon", "Modern Mortar", "Modern Flame Mortar", "Moving Ballista", "Gatling Gun", "Flak Cannon", "Future HMG" };
    /// <summary>
    /// Loads the prefab for a siege weapon index from Resources on each call, with nothing cached
    /// here. The values -1 and 0, and any index outside 1 to 17, give null.
    /// </summary>
    public static GameObject GetSiegeWeapon(int index)
    {
        switch (index)
        {
            case -1:
                return null;
            case 0:
                return null;
            case 1:
                return Resources.Load<GameObject>("SiegeWeapons/CatapultPrefab");
            case 2:
                return Resources.Load<GameObject>("SiegeWeapons/BallistaPrefab");
            case 3:
                return Resources.Load<GameObject>("SiegeWeapons/HwachaPrefab");
            case 4:
                return Resources.Load<GameObject>("SiegeWeapons/MortarPrefab");
            case 5:
                return Resources.Load<GameObject>("SiegeWeapons/BallSiegeWeaponPrefab");
            case 6:
                return Resources.Load<GameObject>("SiegeWeapons/SiegeShieldPrefab");
            case 7:
                return Resources.Load<GameObject>("SiegeWeapons/BatteringRamPrefab");
            case 8:
                return Resources.Load<GameObject>("SiegeWeapons/StaticHMGPrefab");
            case 9:
                return Resources.Load<GameObject>("SiegeWeapons/StaticHMG_NoShield_Prefab");
            case 10:
                return Resources.Load<GameObject>("SiegeWeapons/SiegeCannonPrefab");
            case 11:
                return Resources.Load<GameObject>("SiegeWeapons/SiegeCannonScatterPrefab");
            case 12:
                return Resources.Load<GameObject>("SiegeWeapons/ModernMortarPrefab");
            case 13:
                return Resources.Load<GameObject>("SiegeWeapons/ModernFlameMortarPrefab");
            case 14:
                return Resources.Load<GameObject>("SiegeWeapons/MovingBallistaPrefab");
            case 15:
                return Resources.Load<GameObject>("SiegeWeapons/GatlingGunPrefab");
            case 16:
                return Resources.Load<GameObject>("SiegeWeapons/Flak88mmPrefab");
            case 17:
                return Resources.Load<GameObject>("SiegeWeapons/FutureHMGPrefab");
            default:
                return null;
        }
    }
    /// <summary>
    /// Uses the same index scheme as GetSiegeWeapon, but several indices share one queue asset: 8,
    /// 9 and 17 load the HMG queue, 10 and 11 the Hwacha queue, and 12 and 13 the Mortar queue.
    /// Anything outside 1 to 17 gives null.
    /// </summary>
    public static AncientWarfare3.AW3AI.PriorityQueue GetSiegeWeaponPriorityQueue(int index)
    {
        switch (index)
        {
            case -1:
                return null;
            case 0:
                return null;
            case 1:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Catapult_PriorityQueue");
            case 2:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Ballista_PriorityQueue");
            case 3:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Hwacha_PriorityQueue");
            case 4:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Mortar_PriorityQueue");
            case 5:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Deathbarrowl_PriorityQueue");
            case 6:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/SiegeShield_PriorityQueue");
            case 7:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/BatteringRam_PriorityQueue");
            case 8:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/HMG_PriorityQueue");
            case 9:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/HMG_PriorityQueue");
            case 10:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Hwacha_PriorityQueue");
            case 11:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Hwacha_PriorityQueue");
            case 12:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Mortar_PriorityQueue");
            case 13:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/Mortar_PriorityQueue");
            case 14:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/MovingBallista_PriorityQueue");
            case 15:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/GatlingGun_PriorityQueue");
            case 16:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/FlakCannon_PriorityQueue");
            case 17:
                return Resources.Load<AncientWarfare3.AW3AI.PriorityQueue>("CustomAssets/PriorityQueues/HMG_PriorityQueue");
            default:
                return null;
        }
    }

    public static string[] SiegeWeaponNames { get { return siegeWeaponNames; } }

    /// <summary>
    /// Bounds-checked name lookup. For example, -1 or 18 return "None", while 3 returns the fourth
    /// entry of siegeWeaponNames.
    /// </summary>
    public static string GetSiegeWeaponName(int index)
    {
        if (index < 0 || index >= siegeWeaponNames.Length)
        {
            return "None";
        }
        return siegeWeaponNames[index];
    }
    #endregion

    #region Functions

    /// <summary>
    /// Rebuilds the preview every time the panel is shown, because OnDisable destroyed the previous
    /// one.
    /// </summary>
    void OnEnable()
    {
        UpdateCharacterPreview();
    }

    /// <summary>
    /// Creates the preview from CurrentData with the mount, siege weapon and vehicle stripped out,
    /// then removes gameplay components so only the model remains. It moves the model to a far-off
    /// point on a dedicated layer, and creates the preview camera once by cloning the main camera.
    /// </summary>
    void UpdateCharacterPreview()
    {
        // Scene objects are not created or destroyed while the panel is inactive in the hierarchy.
        // OnEnable calls this method again once the panel shows.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        // Destroy old preview
        if (characterPreview != null)
          Destroy(characterPreview);

        // Create new preview
        var data = CurrentData;
        // The preview shows only the character, so mount, siege weapon and vehicle are cleared on
        // this copy. CurrentData returns a new object each time, so the panel's own selections are
        // untouched.
        data.horse = false;
        data.elephant = false;
        data.siegeWeapon = 0;
        data.vehicleId = 0;
        // In the custom battle editor the team comes from that editor's selector, with index 0
        // giving Blue and anything else Red. Everywhere else it comes from Settings.playerType.
        characterPreview = Armorizer.CreatePlayer((GameManager.IsCustomBattleEditor ? (CustomBattleEditor.Instance.playerTypeSelection.Index == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red) : Settings.playerType), data);
        // The movement controller is removed so the preview does not act on input or move.
        Destroy(characterPreview.GetComponent<CharacterMovementController>());
        // Every child moves to the preview layer. Because the preview camera's culling mask is set
        // to that layer alone, this model is all it draws.
        foreach (Transform t in characterPreview.GetComponentsInChildren<Transform>())
        {
            t.gameObject.layer = LayerMask.NameToLayer("CharacterPreviewLayer");
        }
        // Start is invoked directly on each modern weapon, and only afterwards are its Attachment
        // children gathered and moved to the preview layer.
        ModernWeapon[] mw = characterPreview.GetComponentsInChildren<ModernWeapon>();
        if (mw != null)
        {
            for (int i = 0; i < mw.Length; i++)
            {
                if (mw[i] != null)
                {
                    mw[i].Start();
                    Attachment[] a = mw[i].GetComponentsInChildren<Attachment>();
                    foreach (Attachment attachment in a)
                    {
                        attachment.gameObject.layer = LayerMask.NameToLayer("CharacterPreviewLayer");
                    }
                }
            }
        }
        // Decorate the preview
        characterPreview.tag = "Untagged";

        // CameraTarget and Unit are removed as well, leaving just the visual model.
        if (characterPreview.GetComponent<CameraTarget>() != null)
        {
            Destroy(characterPreview.GetComponent<CameraTarget>());
        }

        Unit u = characterPreview.GetComponent<Unit>();
        if (u != null)
        {
            Destroy(u);
        }

        // Every preview is placed at this same far point. That is why a camera set up once below
        // stays aimed correctly for later rebuilds.
        characterPreview.transform.position = new Vector3(-500f, -500f, -500);

        // The camera is cloned only once per enable. OnDisable destroys it, after which this null
        // check passes again.
        if (characterCamera == null)
        {
            // The clone carries every component of the main camera, so audio listening, flares,
            // camera controllers, image effects and animation are stripped one by one below.
            GameObject cameraClone = (GameObject)Instantiate(Camera.main.gameObject);
            // Untagging keeps Camera.main resolving to the original camera rather than to this
            // clone.
            cameraClone.tag = "Untagged";
            if (cameraClone.GetComponent<AudioListener>() != null)
            {
                Destroy(cameraClone.GetComponent<AudioListener>());
            }
            if (cameraClone.GetComponent<FlareLayer>() != null)
            {
                Destroy(cameraClone.GetComponent<FlareLayer>());
            }
            if (cameraClone.GetComponent<SmoothFlyCamera>() != null)
            {
                Destroy(cameraClone.GetComponent<SmoothFlyCamera>());
            }
            if (cameraClone.GetComponent<RTSCamera>() != null)
            {
                Destroy(cameraClone.GetComponent<RTSCamera>());
            }
            if (cameraClone.GetComponent<AutomaticOrbitCamera>() != null)
            {
                Destroy(cameraClone.GetComponent<AutomaticOrbitCamera>());
            }
            if (cameraClone.GetComponent<UnityStandardAssets.ImageEffects.SunShafts>() != null)
            {
                Destroy(cameraClone.GetComponent<UnityStandardAssets.ImageEffects.SunShafts>());
            }
            if (cameraClone.GetComponent<UnityStandardAssets.ImageEffects.CameraMotionBlur>() != null)
            {
                Destroy(cameraClone.GetComponent<UnityStandardAssets.ImageEffects.CameraMotionBlur>());
            }
            if (cameraClone.GetComponent<UnityStandardAssets.ImageEffects.ScreenOverlay>() != null)
            {
                Destroy(cameraClone.GetComponent<UnityStandardAssets.ImageEffects.ScreenOverlay>());
            }
            if (cameraClone.GetComponent<FadeImageEffect>() != null)
            {
                Destroy(cameraClone.GetComponent<FadeImageEffect>());
            }
            if (cameraClone.GetComponent<MainMenuCameraAnimation>() != null)
            {
                Destroy(cameraClone.GetComponent<MainMenuCameraAnimation>());
            }
            if (cameraClone.GetComponent<Animation>() != null)
            {
                Destroy(cameraClone.GetComponent<Animation>());
            }
            // Places the camera at an offset of (4, 3, 4) from the model, looking at a point 1.75
            // units above its origin.
            cameraClone.transform.position = characterPreview.transform.position + new Vector3(4f, 3f, 4f);
            cameraClone.transform.LookAt(characterPreview.transform.position + Vector3.up * 1.75f);
            cameraClone.name = "CharacterPreviewCamera";
            characterCamera = cameraClone.GetComponent<Camera>();
            // Renders only the preview layer into the render texture loaded from Resources, over a
            // fully transparent solid background, for characterPreviewImage to show.
            characterCamera.cullingMask = LayerMask.GetMask("CharacterPreviewLayer");
            characterCamera.targetTexture = Resources.Load<RenderTexture>("CharacterPreview_RenderTexture");
            characterCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
            characterCamera.clearFlags = CameraClearFlags.SolidColor;
            // Hands the preview image the camera and the same look-at point used just above.
            characterPreviewImage.SetData(characterCamera, characterPreview.transform.position + Vector3.up * 1.75f);
        }
    }

    /// <summary>
    /// Guards Awake, which Init and InitForCampaign may call before Unity does.
    /// </summary>
    bool init = false;
    /// <summary>
    /// Static, so the flag and restrictions are shared by every panel instance. GetFilteredList
    /// applies currentRestrictions only while the flag is true. After InitForCampaign returns, the
    /// flag stays true until the next Init.
    /// </summary>
    static bool isCampaignSetup = false;
    static Campaign.EquipmentRestrictions currentRestrictions = null;

    /// <summary>
    /// Builds every list from the database, wires list, selector, filter, attachment and color
    /// events, builds the vehicle list, and clears all selections. It runs at most once because of
    /// the init flag.
    /// </summary>
    void Awake()
    {
        if (init)
        {
            return;
        }
        init = true;

        // Placeholder "None" entry with id -1 and no prefab. It is prepended to every
        // single-choice list so a slot can be emptied, and filtering always keeps it.
        EquipmentDatabase.ED_Object noneObj = new EquipmentDatabase.ED_Object { era = Unit.UnitEra.All, description = "", icon = GameManager.ResourceReferences.uiNoneSprite, id = -1, name = "None", prefab = null };
        EquipmentDatabase.ED_Object[] noneA = new[] { noneObj };

        // The primary and secondary lists both accept either weapon type, and so do the tertiary
        // and quaternary lists below. Hidden database entries are left out of every list.
        primaryWeapons = from n in GameManager.equipmentDatabase.objects
                         where !n.hide && (n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon || n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon)
                         select n;

        // When the query yields nothing, the list consists of the None entry alone.
        primaryWeapons = noneA.Concat(primaryWeapons == null || primaryWeapons.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : primaryWeapons);

        pwD = GetListViewDataFromDatabaseObjects(primaryWeapons);
        primaryWeaponScrollView.SetData(pwD);
        primaryWeaponScrollView.Sr.scrollSensitivity = 12f;

        secondaryWeapons = from n in GameManager.equipmentDatabase.objects
                                 where !n.hide && (n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon || n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon)//Both because it does not really matter
                                 select n;

        secondaryWeapons = noneA.Concat(secondaryWeapons == null || secondaryWeapons.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : secondaryWeapons);

        swD = GetListViewDataFromDatabaseObjects(secondaryWeapons);
        secondaryWeaponScrollView.SetData(swD);
        secondaryWeaponScrollView.Sr.scrollSensitivity = 12f;

        shields = from n in GameManager.equipmentDatabase.objects
                        where !n.hide && n.type == EquipmentDatabase.EquipmentType.Shield
                        select n;
        shields = noneA.Concat(shields == null || shields.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : shields);
        sD = GetListViewDataFromDatabaseObjects(shields);
        shieldScrollView.SetData(sD);
        shieldScrollView.Sr.scrollSensitivity = 12f;

        supports = from n in GameManager.equipmentDatabase.objects
                         where !n.hide && (n.type == EquipmentDatabase.EquipmentType.Support || n.type == EquipmentDatabase.EquipmentType.Grenade || n.type == EquipmentDatabase.EquipmentType.Rpg)
                         select n;
        supports = noneA.Concat(supports == null || supports.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : supports);
        eD = GetListViewDataFromDatabaseObjects(supports);
        supportScrollView.SetData(eD);
        supportScrollView.Sr.scrollSensitivity = 12f;

        helmets = from n in GameManager.equipmentDatabase.objects
                       where !n.hide && n.type == EquipmentDatabase.EquipmentType.Helmet
                       select n;
        helmets = noneA.Concat(helmets == null || helmets.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : helmets);
        hD = GetListViewDataFromDatabaseObjects(helmets);
        helmetScrollView.SetData(hD);
        helmetScrollView.Sr.scrollSensitivity = 12f;

        chestPlates = from n in GameManager.equipmentDatabase.objects
                      where !n.hide && n.type == EquipmentDatabase.EquipmentType.ChestPlate
                      select n;
        chestPlates = noneA.Concat(chestPlates == null || chestPlates.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : chestPlates);
        cpD = GetListViewDataFromDatabaseObjects(chestPlates);
        chestPlateScrollView.SetData(cpD);
        chestPlateScrollView.Sr.scrollSensitivity = 12f;

        armPlates = from n in GameManager.equipmentDatabase.objects
                    where !n.hide && n.type == EquipmentDatabase.EquipmentType.ArmPlate
                    select n;
        armPlates = noneA.Concat(armPlates == null || armPlates.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : armPlates);
        apD = GetListViewDataFromDatabaseObjects(armPlates);
        armPlateScrollView.SetData(apD);
        armPlateScrollView.Sr.scrollSensitivity = 12f;
        // The upper and lower arm views share one data list, so the same item objects appear in
        // both. The leg plate views below do the same.
        lowerArmPlateScrollView.SetData(apD);
        lowerArmPlateScrollView.Sr.scrollSensitivity = 12f;

        legPlates = from n in GameManager.equipmentDatabase.objects
                    where !n.hide && n.type == EquipmentDatabase.EquipmentType.LegPlate
                    select n;
        legPlates = noneA.Concat(legPlates == null || legPlates.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : legPlates);
        lpD = GetListViewDataFromDatabaseObjects(legPlates);
        legPlateScrollView.SetData(lpD);
        legPlateScrollView.Sr.scrollSensitivity = 12f;
        lowerLegPlateScrollView.SetData(lpD);
        lowerLegPlateScrollView.Sr.scrollSensitivity = 12f;

        bodyClothing = from n in GameManager.equipmentDatabase.objects
                       where !n.hide && n.type == EquipmentDatabase.EquipmentType.UpperBodyClothing
                       select n;
        bodyClothing = noneA.Concat(bodyClothing == null || bodyClothing.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : bodyClothing);
        bcD = GetListViewDataFromDatabaseObjects(bodyClothing);
        bodyClothingScrollView.SetData(bcD);
        bodyClothingScrollView.Sr.scrollSensitivity = 12f;

        legClothing = from n in GameManager.equipmentDatabase.objects
                      where !n.hide && n.type == EquipmentDatabase.EquipmentType.TrowsersClothing
                      select n;
        legClothing = noneA.Concat(legClothing == null || legClothing.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : legClothing);
        lcD = GetListViewDataFromDatabaseObjects(legClothing);
        legClothingScrollView.SetData(lcD);
        legClothingScrollView.Sr.scrollSensitivity = 12f;

        feetClothing = from n in GameManager.equipmentDatabase.objects
                       where !n.hide && n.type == EquipmentDatabase.EquipmentType.ShoesClothing
                       select n;
        feetClothing = noneA.Concat(feetClothing == null || feetClothing.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : feetClothing);
        fcD = GetListViewDataFromDatabaseObjects(feetClothing);
        feetClothingScrollView.SetData(fcD);
        feetClothingScrollView.Sr.scrollSensitivity = 12f;

        // Face decorations get no None entry. The face view is multi-select, so an empty selection
        // means no decoration.
        faceEquipment = from n in GameManager.equipmentDatabase.objects
                        where !n.hide && n.type == EquipmentDatabase.EquipmentType.FaceDecoration
                        select n;
        faceD = GetListViewDataFromDatabaseObjects(faceEquipment);
        faceScrollView.SetData(faceD);
        faceScrollView.Sr.scrollSensitivity = 12f;

        gloves = from n in GameManager.equipmentDatabase.objects
                 where !n.hide && n.type == EquipmentDatabase.EquipmentType.Glove
                 select n;
        gloves = noneA.Concat(gloves == null || gloves.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : gloves);
        gD = GetListViewDataFromDatabaseObjects(gloves);
        gloveClothingScrollView.SetData(gD);
        gloveClothingScrollView.Sr.scrollSensitivity = 12f;

        backpacks = from n in GameManager.equipmentDatabase.objects
                    where !n.hide && n.type == EquipmentDatabase.EquipmentType.Backpack
                    select n;
        backpacks = noneA.Concat(backpacks == null || backpacks.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : backpacks);
        bpD = GetListViewDataFromDatabaseObjects(backpacks);
        backpackClothingScrollView.SetData(bpD);
        backpackClothingScrollView.Sr.scrollSensitivity = 12f;

        tertiaryWeapons = from n in GameManager.equipmentDatabase.objects
                                    where !n.hide && (n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon || n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon)
                                    select n;

        tertiaryWeapons = noneA.Concat(tertiaryWeapons == null || tertiaryWeapons.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : tertiaryWeapons);

        twD = GetListViewDataFromDatabaseObjects(tertiaryWeapons);
        tertiaryWeaponScrollView.SetData(twD);
        tertiaryWeaponScrollView.Sr.scrollSensitivity = 12f;

        quaternaryWeapons = from n in GameManager.equipmentDatabase.objects
                          where !n.hide && (n.type == EquipmentDatabase.EquipmentType.SecondaryWeapon || n.type == EquipmentDatabase.EquipmentType.PrimaryWeapon)//Both because it does not really matter
                          select n;

        quaternaryWeapons = noneA.Concat(quaternaryWeapons == null || quaternaryWeapons.Count() == 0 ? new EquipmentDatabase.ED_Object[] { } : quaternaryWeapons);

        qwD = GetListViewDataFromDatabaseObjects(quaternaryWeapons);
        quaternaryWeaponScrollView.SetData(qwD);
        quaternaryWeaponScrollView.Sr.scrollSensitivity = 12f;

        // Shows only the panel matching the selected category. The selected index is used
        // directly, so it must stay within categoryPanels.
        categorySwitch.onValueChanged += () =>
        {
            //Turn off all panels but only this one.
            categoryPanels.ToList().ForEach(
                              n =>
                              {
                                  n.SetActive(false);
                              }
                          );
            categoryPanels[categorySwitch.SelectedIndex].SetActive(true);
        };

        // Every view routes to UpdatePlayer, which picks the slot from the active category rather
        // than from the view that fired.
        primaryWeaponScrollView.onItemSelected += UpdatePlayer;
        secondaryWeaponScrollView.onItemSelected += UpdatePlayer;
        shieldScrollView.onItemSelected += UpdatePlayer;
        supportScrollView.onItemSelected += UpdatePlayer;
        helmetScrollView.onItemSelected += UpdatePlayer;
        chestPlateScrollView.onItemSelected += UpdatePlayer;
        armPlateScrollView.onItemSelected += UpdatePlayer;
        lowerArmPlateScrollView.onItemSelected += UpdatePlayer;
        legPlateScrollView.onItemSelected += UpdatePlayer;
        lowerLegPlateScrollView.onItemSelected += UpdatePlayer;
        bodyClothingScrollView.onItemSelected += UpdatePlayer;
        legClothingScrollView.onItemSelected += UpdatePlayer;
        feetClothingScrollView.onItemSelected += UpdatePlayer;
        faceScrollView.onItemSelected += UpdatePlayer;
        gloveClothingScrollView.onItemSelected += UpdatePlayer;
        backpackClothingScrollView.onItemSelected += UpdatePlayer;
        tertiaryWeaponScrollView.onItemSelected += UpdatePlayer;
        quaternaryWeaponScrollView.onItemSelected += UpdatePlayer;
        // bpID is still null at this point, so this call hides every extra weapon slot button.
        GenerateAdditionalWeaponSlots();

        // Mount, siege weapon and vehicle are mutually exclusive: choosing one resets the other
        // two to 0. The resets do not raise the other selectors' events, so the three handlers
        // cannot trigger one another.
        animalSelection.onValueChanged += () =>
        {
            if (siegeWeaponSelection.Index != 0)
            {
                siegeWeaponSelection.SetIndexWithoutEvent(0);
            }
            if (vehicleSelection.Index != 0)
            {
                vehicleSelection.SetIndexWithoutEvent(0);
            }
            if (onEquipmentChanged != null)
            {
                onEquipmentChanged.Invoke();
            }
        };
        siegeWeaponSelection.onValueChanged += () =>
        {
            if (animalSelection.Index != 0)
            {
                animalSelection.SetIndexWithoutEvent(0);
            }
            if (vehicleSelection.Index != 0)
            {
                vehicleSelection.SetIndexWithoutEvent(0);
            }
            if (onEquipmentChanged != null)
            {
                onEquipmentChanged.Invoke();
            }
        };
        vehicleSelection.onValueChanged += () =>
        {
            if (animalSelection.Index != 0)
            {
                animalSelection.SetIndexWithoutEvent(0);
            }
            if (siegeWeaponSelection.Index != 0)
            {
                siegeWeaponSelection.SetIndexWithoutEvent(0);
            }
            if (onEquipmentChanged != null)
            {
                onEquipmentChanged.Invoke();
            }
        };

        //set up vehicles
        vehicles = new List<Tuple<string, int>>();
        vehicles.Add(new Tuple<string, int>("None", -1)); //none option.
        // Collects units whose prefab has a Vehicle, Helicopter or WarPlane component and leaves
        // out any unit that also has an MLRS component. Units without a prefab are skipped.
        for (int i = 0; i < GameManager.unitDatabase.units.Length; i++)
        {
            if (GameManager.unitDatabase.units[i].Prefab != null)
            {
                if (GameManager.unitDatabase.units[i].Prefab.GetComponent<Vehicle>() != null || GameManager.unitDatabase.units[i].Prefab.GetComponent<Helicopter>() != null || GameManager.unitDatabase.units[i].Prefab.GetComponent<WarPlane>() != null)
                {
                    if (GameManager.unitDatabase.units[i].Prefab.GetComponent<MLRS>() == null)
                    {//Exclude MLRS from the list because fck MLRS.
                        vehicles.Add(new Tuple<string, int>(GameManager.unitDatabase.units[i].name, GameManager.unitDatabase.units[i].id));
                    }
                }
            }
        }
        // Sorted by unit id. None's -1 keeps it first as long as no unit id is below -1, and the
        // selector's names are then taken in this same order.
        vehicles = vehicles.OrderBy(n => n.item2).ToList();
        List<string> names = new List<string>();
        for (int i = 0; i < vehicles.Count; i++)
        {
            names.Add(vehicles[i].item1);
        }
        vehicleSelection.SetData(names.ToArray(), 0);

        // Any change to the era, search text or weapon type reruns UpdateFilter, which refilters
        // every view and restores the current picks.
        eraEnumSelection.Selection.onValueChanged += () =>
        {
            UpdateFilter();
        };
        searchInputField.onValueChanged.AddListener((string a) =>
        {
            UpdateFilter();
        });
        weaponTypeFilter.onValueChanged += () =>
        {
            UpdateFilter();
        };

        // Starts every view with no selection, which leaves the slot fields null until a pick or a
        // load.
        primaryWeaponScrollView.SelectItem(null);
        secondaryWeaponScrollView.SelectItem(null);
        shieldScrollView.SelectItem(null);
        supportScrollView.SelectItem(null);
        helmetScrollView.SelectItem(null);
        chestPlateScrollView.SelectItem(null);
        armPlateScrollView.SelectItem(null);
        lowerArmPlateScrollView.SelectItem(null);
        legPlateScrollView.SelectItem(null);
        lowerLegPlateScrollView.SelectItem(null);
        bodyClothingScrollView.SelectItem(null);
        legClothingScrollView.SelectItem(null);
        feetClothingScrollView.SelectItem(null);
        faceScrollView.SelectItem(null);
        gloveClothingScrollView.SelectItem(null);
        backpackClothingScrollView.SelectItem(null);
        tertiaryWeaponScrollView.SelectItem(null);
        quaternaryWeaponScrollView.SelectItem(null);

        // The reset button clears the filter controls. Their change handlers then rerun
        // UpdateFilter.
        resetFilterButton.onClick.AddListener(
            () =>
            {
                ResetFilter();
            }
        );

        // Attachment edits only raise onEquipmentChanged, because CurrentData reads the attachment
        // panel directly.
        attachmentPanel.onAttachmentChanged += () =>
        {
            if (onEquipmentChanged != null)
            {
                onEquipmentChanged();
            }
        };
        attachmentPanel.onAttachmentPanelClosed += () =>
        {
            HideAttachmentPanel();
        };

        // Writes the edited color into the working array of the active category, then raises
        // onEquipmentChanged. For category 13 it writes into the faceID entry chosen when the
        // color panel opened. The index is applied directly, so that category's array must already
        // exist and be long enough.
        clothingColorPanel.onColorChanged += (index, color) =>
        {
            if (categorySwitch.SelectedIndex == 4)
            {
                helmetTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            if (categorySwitch.SelectedIndex == 5)
            {
                chestPlateTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            if (categorySwitch.SelectedIndex == 6)
            {
                upperArmPlateTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            if (categorySwitch.SelectedIndex == 7)
            {
                lowerArmPlateTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            if (categorySwitch.SelectedIndex == 8)
            {
                upperLegPlateTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            if (categorySwitch.SelectedIndex == 9)
            {
                lowerLegPlateTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            if (categorySwitch.SelectedIndex == 10)
            {
                bcTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            else if (categorySwitch.SelectedIndex == 11)
            {
                lcTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            else if (categorySwitch.SelectedIndex == 12)
            {
                fcTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            else if (categorySwitch.SelectedIndex == 13)
            {
                // faceID holds value tuples, so the entry is copied out, its color array edited,
                // and the tuple stored back.
                var temp = faceID[currentFaceEquipmentColorIndex];
                temp.Item2[index] = color;
                faceID[currentFaceEquipmentColorIndex] = temp;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            else if (categorySwitch.SelectedIndex == 14)
            {
                gcTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
            else if (categorySwitch.SelectedIndex == 15)
            {
                bpTempC[index] = color;
                if (onEquipmentChanged != null)
                {
                    onEquipmentChanged();
                }
            }
        };
        // Closing the color panel restores the hidden objects and the active category panel.
        clothingColorPanel.onColorPanelClosed += () =>
        {
            HideClothingColorPanel();
        };

        // Added last, so every change path wired above ends by rebuilding the preview.
        onEquipmentChanged += UpdateCharacterPreview;
    }

    /// <summary>
    /// Wires save and load through the shared file browser. Save files go under
    /// persistentDataPath/PlayerEquipments, with thumbnails in its Thumbnails subfolder.
    /// </summary>
    void Start()
    { //Campaign runs on same scene as menu
        var basePath = Application.persistentDataPath + "/PlayerEquipments/";
        var thumbnailBasePath = basePath + "Thumbnails/";
        if (fileBrowser != null)
        {
            // Creates both folders if needed before the browser is first opened.
            ValidateSaveDirectories(basePath, thumbnailBasePath);
            // The save content ignores the chosen path and is always the current snapshot.
            System.Func<string, System.Object> gatherSaveData = path => CurrentData;
            fileBrowser.onFileLoaded += (path, result) =>
            {
                // The browser is shared with other screens, so its events are ignored unless this
                // panel opened it and set isEquipmentPanel.
                if (!fileBrowser.isEquipmentPanel)
                {
                    return;
                }
                // The loaded object is cast straight to EquipmentPanelData and applied by Init.
                // The change event then rebuilds the preview.
                Init((EquipmentPanelData)result);
                if (onEquipmentChanged != null)
                    onEquipmentChanged();
                fileBrowser.gameObject.SetActive(false);
            };
            fileBrowser.onFileSaved += (path, overwrite, data) =>
            {
                if (!fileBrowser.isEquipmentPanel)
                {
                    return;
                }
                // The thumbnail is named after the saved file; for example, a save named Knight
                // produces Thumbnails/Knight.png.
                var savePath = thumbnailBasePath + System.IO.Path.GetFileNameWithoutExtension(path) + ".png";
                CreateThumbnail(savePath);
                // The cached entry for that path is dropped so a stale image under the same name
                // is not kept.
                if (fileBrowser.thumbnailCache.ContainsKey(savePath))
                    fileBrowser.thumbnailCache.Remove(savePath);
                fileBrowser.gameObject.SetActive(false);
                if (MessageSystem.Instance != null)
                {
                    MessageSystem.Instance.ShowMessage("Equipment set saved!", 3f);
                }
            };
            // The load and save buttons differ only in the first Init argument: true for the load
            // button and false for the save button.
            loadButton.onClick.AddListener(() =>
            {
                fileBrowser.gameObject.SetActive(true);
                fileBrowser.isEquipmentPanel = true;
                fileBrowser.Init(true, basePath, thumbnailBasePath, gatherSaveData);
            });
            saveButton.onClick.AddListener(() =>
            {
                fileBrowser.gameObject.SetActive(true);
                fileBrowser.isEquipmentPanel = true;
                fileBrowser.Init(false, basePath, thumbnailBasePath, gatherSaveData);
            });
        }
        else
        { //Hide Load/Save buttons
            loadButton.gameObject.SetActive(false);
            saveButton.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Renders the preview once into a 256 by 256 texture at a fixed 135 degree angle, under flat
    /// grey ambient light with a white sun placed at the camera. It writes the result as a PNG,
    /// then restores every setting it changed. It does nothing if there is no preview camera.
    /// </summary>
    void CreateThumbnail(string path)
    {
        // camera is null, so nothing to render
        if (characterCamera == null)
            return;

        // first save current ambient settings
        var skyColor = RenderSettings.ambientSkyColor;
        // Saved ambient colors, sun pose and sun color are written back at the end, so the scene's
        // lighting is unchanged after the thumbnail is taken.
        var equatorColor = RenderSettings.ambientEquatorColor;
        var groundColor = RenderSettings.ambientGroundColor;
        var sunPosition = RenderSettings.sun.transform.position;
        var sunRotation = RenderSettings.sun.transform.rotation;
        var sunColor = RenderSettings.sun.color;

        // use these for better quality
        RenderSettings.sun.color = new Color(1, 1, 1, 1);

        // use these for flat-colored image with no shadows
        var prevAngle = characterPreviewImage.GetAngle();
        // Equal grey for sky, equator and ground gives even ambient light from all directions.
        RenderSettings.ambientSkyColor = new Color(0.5f, 0.5f, 0.5f, 1);
        RenderSettings.ambientEquatorColor = new Color(0.5f, 0.5f, 0.5f, 1);
        RenderSettings.ambientGroundColor = new Color(0.5f, 0.5f, 0.5f, 1);
        // The sun is moved to the camera and pointed along its view, which lights the model from
        // the front.
        RenderSettings.sun.transform.position = characterCamera.transform.position;
        RenderSettings.sun.transform.rotation = Quaternion.LookRotation(characterCamera.transform.forward);
        // A fixed angle makes every thumbnail face the same way. The previous angle is restored at
        // the end.
        characterPreviewImage.SetAngle(135f);

        var renderSize = 256;
        // A 24-bit depth buffer with 2x antialiasing and anisotropic level 4 is used for this one
        // render.
        RenderTexture characterPreviewTexture = new RenderTexture(renderSize, renderSize, 24);
        characterPreviewTexture.anisoLevel = 4;
        characterPreviewTexture.antiAliasing = 2;
        // The camera's normal target is kept and put back after rendering, so the live preview
        // keeps drawing into it.
        var originalCameraTarget = characterCamera.targetTexture;
        characterCamera.targetTexture = characterPreviewTexture;
        characterCamera.Render();
        // ReadPixels copies from whichever render texture is active, so this texture is made
        // active first and cleared afterwards.
        RenderTexture.active = characterPreviewTexture; //Activate texture in video memory
        Texture2D thumbnailTexture = new Texture2D(renderSize, renderSize, TextureFormat.ARGB32, false);
        thumbnailTexture.ReadPixels(new Rect(0, 0, renderSize, renderSize), 0, 0);
        RenderTexture.active = null; //Deactivate
        characterCamera.targetTexture = originalCameraTarget;
        thumbnailTexture.CenterContent();
        // The temporary render texture is released once its pixels have been read.
        Destroy(characterPreviewTexture);
        thumbnailTexture.Apply();

        //Save to disk
        try
        {
            // Write failures are logged rather than thrown, so the settings below are always
            // restored.
            System.IO.File.WriteAllBytes(path, thumbnailTexture.EncodeToPNG());
        }
        catch
        {
            Debug.LogError("Error occurred while saving thumbnail of equipment data!");
        }

        // restore settings
        characterPreviewImage.SetAngle(prevAngle);
        RenderSettings.ambientSkyColor = skyColor;
        RenderSettings.ambientEquatorColor = equatorColor;
        RenderSettings.ambientGroundColor = groundColor;
        RenderSettings.sun.color = sunColor;
        RenderSettings.sun.transform.position = sunPosition;
        RenderSettings.sun.transform.rotation = sunRotation;
    }

    /// <summary>
    /// Creates the save and thumbnail folders if they are absent. A failure is only printed, and
    /// Start carries on regardless.
    /// </summary>
    void ValidateSaveDirectories(string defaultSavePath, string defaultSaveThumbnailPath)
    {
        if (!System.IO.Directory.Exists(defaultSavePath))
        {
            try
            {
                System.IO.Directory.CreateDirectory(defaultSavePath);
            }
            catch (System.Exception e)
            {
                print("[EquipmentPanel]Could not create default save path at " + defaultSavePath + "\n" + e.Message + "\n" + e.StackTrace);
            }
        }
        if (!System.IO.Directory.Exists(defaultSaveThumbnailPath))
        {
            try
            {
                System.IO.Directory.CreateDirectory(defaultSaveThumbnailPath);
            }
            catch (System.Exception e)
            {
                print("[EquipmentPanel]Could not create default save thumbnail path at " + defaultSaveThumbnailPath + "\n" + e.Message + "\n" + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Wraps each database object in an EquipmentPanelItemData, keeping the same order. An empty
    /// input gives an empty list.
    /// </summary>
    public static List<UI_ListView.UI_ListViewItemData> GetListViewDataFromDatabaseObjects(IEnumerable<EquipmentDatabase.ED_Object> o)
    {
        List<UI_ListView.UI_ListViewItemData> e = new List<UI_ListView.UI_ListViewItemData>();
        foreach (var equipment in o)
        {
            e.Add(new EquipmentPanelItemData(equipment));
        }
        return e;
    }

    /// <summary>
    /// Refilters every view from its full list, then reselects the items from a snapshot taken
    /// before filtering, matching by id in the full lists. With dontSelect, both the reselection
    /// and the backpack slot update are skipped; Init uses this before applying its own selections.
    /// </summary>
    void UpdateFilter(bool dontSelect = false)
    {
        // The snapshot is taken before the views change, so its ids reflect the picks made before
        // this refilter.
        var oldData = CurrentData;

        primaryWeaponScrollView.SetData(GetFilteredList(pwD));
        secondaryWeaponScrollView.SetData(GetFilteredList(swD));
        shieldScrollView.SetData(GetFilteredList(sD));
        supportScrollView.SetData(GetFilteredList(eD));
        helmetScrollView.SetData(GetFilteredList(hD));
        chestPlateScrollView.SetData(GetFilteredList(cpD));
        armPlateScrollView.SetData(GetFilteredList(apD));
        lowerArmPlateScrollView.SetData(GetFilteredList(apD));
        legPlateScrollView.SetData(GetFilteredList(lpD));
        lowerLegPlateScrollView.SetData(GetFilteredList(lpD));
        bodyClothingScrollView.SetData(GetFilteredList(bcD));
        legClothingScrollView.SetData(GetFilteredList(lcD));
        feetClothingScrollView.SetData(GetFilteredList(fcD));
        faceScrollView.SetData(GetFilteredList(faceD));
        gloveClothingScrollView.SetData(GetFilteredList(gD));
        backpackClothingScrollView.SetData(GetFilteredList(bpD));
        tertiaryWeaponScrollView.SetData(GetFilteredList(twD));
        quaternaryWeaponScrollView.SetData(GetFilteredList(qwD));

        if (dontSelect)
        {
            return;
        }

        // FirstOrDefault returns null when no full-list item has the snapshot id, so that view is
        // then given null.
        primaryWeaponScrollView.SelectItem(pwD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.primaryWeaponId)));
        secondaryWeaponScrollView.SelectItem(swD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.secondaryWeaponId)));
        shieldScrollView.SelectItem(sD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.shieldId)));
        supportScrollView.SelectItem(eD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.supportId)));
        helmetScrollView.SelectItem(hD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.helmetId)));
        chestPlateScrollView.SelectItem(cpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.chestPlateId)));
        armPlateScrollView.SelectItem(apD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.armPlateId)));
        lowerArmPlateScrollView.SelectItem(apD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.lowerArmPlateId)));
        legPlateScrollView.SelectItem(lpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.legPlateId)));
        lowerLegPlateScrollView.SelectItem(lpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.lowerLegPlateId)));
        bodyClothingScrollView.SelectItem(bcD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.bodyClothingId)));
        legClothingScrollView.SelectItem(lcD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.legClothingId)));
        feetClothingScrollView.SelectItem(fcD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.feetClothingId)));
        // Face decorations are matched as a set: every face item whose id appears among the
        // snapshot's face entries is selected. With no face entries stored, null is passed.
        faceScrollView.SelectItems(oldData.faceEquipments != null ? faceD.Where(n => oldData.faceEquipments.FirstOrDefault(k => k.id == ((EquipmentPanelItemData)n).item.id) != null).ToArray() : null);
        gloveClothingScrollView.SelectItem(gD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.gloveClothingId)));
        backpackClothingScrollView.SelectItem(bpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.backpackClothingId)));
        tertiaryWeaponScrollView.SelectItem(twD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.tertiaryWeaponId)));
        quaternaryWeaponScrollView.SelectItem(qwD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == oldData.quaternaryWeaponId)));

        // Rechecks the backpack slot buttons against the restored backpack.
        GenerateAdditionalWeaponSlots();
    }

    /// <summary>
    /// Always keeps the None entry. Every other item must match the era, where era value 0 allows
    /// any, and contain the search text ignoring case. A primary, secondary or RPG item must also
    /// pass the weapon type filter. During campaign setup the result is further reduced by the
    /// current restrictions.
    /// </summary>
    List<UI_ListView.UI_ListViewItemData> GetFilteredList(List<UI_ListView.UI_ListViewItemData> data)
    {
        // Weapon type filter values: 0 allows all weapons, 1 only ModernWeapon, 2 any
        // AncientWeapon, 3 only AncientWeapon with cutBodyParts, and 4 only AncientWeapon without
        // it.
        var prefabAllowed = new Func<GameObject, bool>(arg =>
        {
            // A prefab that is null or has no Weapon component is rejected even under filter 0.
            // The final return also rejects a Weapon that is neither modern nor ancient.
            if (arg == null || arg.GetComponent<Weapon>() == null)
                return false;

            // All weapons
            if (weaponTypeFilter.Index == 0)
                return true;

            // If it's a modern weapon, only modern weapons (1)
            if (arg.GetComponent<ModernWeapon>() != null)
            {
                if (weaponTypeFilter.Index == 1)
                    return true;
                return false;
            }

            // If it's an ancient weapon, only classic weapons (2+)
            if (arg.GetComponent<AncientWeapon>() != null)
            {
                if (weaponTypeFilter.Index <= 1)
                    return false;
                // A sword
                if (arg.GetComponent<AncientWeapon>().cutBodyParts)
                {
                    if (weaponTypeFilter.Index == 2 || weaponTypeFilter.Index == 3)
                        return true;
                    return false;
                }
                if (weaponTypeFilter.Index == 2 || weaponTypeFilter.Index == 4)
                    return true;
                return false;
            }

            return false;
        });

        // Items with id -1 skip every test. All other items must pass the era, search and weapon
        // checks together.
        var f = from n in data
                where ((EquipmentPanelItemData)n).item.id == -1 ? true :
                    ((int)eraEnumSelection.GetEnumValue<Unit.UnitEra>() == 0 || ((EquipmentPanelItemData)n).item.era == eraEnumSelection.GetEnumValue<Unit.UnitEra>()) &&
                    (string.IsNullOrEmpty(searchInputField.text) || ((EquipmentPanelItemData)n).item.name.ToLower().Contains(searchInputField.text.ToLower())) &&
                    ((((EquipmentPanelItemData)n).item.type != EquipmentDatabase.EquipmentType.SecondaryWeapon &&
                    ((EquipmentPanelItemData)n).item.type != EquipmentDatabase.EquipmentType.Rpg &&
                    ((EquipmentPanelItemData)n).item.type != EquipmentDatabase.EquipmentType.PrimaryWeapon
                    ) || prefabAllowed(((EquipmentPanelItemData)n).item.prefab))

                select n;

        // Outside campaign setup the filtered items are returned as they are. An empty result
        // gives a new empty list.
        if (f != null && f.Count() != 0)
        {
            if (!isCampaignSetup)
                return f.ToList(); //return a list

            var l = f.ToList();
            // Walks backwards so RemoveAt does not shift items still to be visited. Ids of 0 or
            // below, None included, are never removed. Each item is removed by the first failing
            // check, in this order: era (skipped for era All), melee, ranged, grenade, support,
            // helmet, chest plate, and finally arm and leg plates under one shared flag.
            for (int i = l.Count - 1; i >= 0; i--)
            {
                var x = (EquipmentPanelItemData)l[i];
                if (x.item.id <= 0) continue;
                if (x.item.era != Unit.UnitEra.All &&
                    Array.IndexOf(currentRestrictions.allowedEras, x.item.era) == -1)
                {
                    l.RemoveAt(i);
                    continue;
                }
                else if (!currentRestrictions.allowMelee &&
                    x.item.prefab.GetComponent<AncientWeapon>() != null)
                {
                    l.RemoveAt(i);
                    continue;
                }
                else if (!currentRestrictions.allowRanged &&
                    (x.item.prefab.GetComponent<ModernWeapon>() != null ||
                    x.item.prefab.GetComponent<AdvancedWeapon>() != null))
                {
                    l.RemoveAt(i);
                    continue;
                }
                else if (!currentRestrictions.allowGrenades &&
                    x.item.type == EquipmentDatabase.EquipmentType.Grenade)
                {
                    l.RemoveAt(i);
                    continue;
                }
                else if (!currentRestrictions.allowSupportEquipment &&
                    x.item.type == EquipmentDatabase.EquipmentType.Support)
                {
                    l.RemoveAt(i);
                    continue;
                }
                else if (!currentRestrictions.allowHelmets &&
                    x.item.type == EquipmentDatabase.EquipmentType.Helmet)
                {
                    l.RemoveAt(i);
                    continue;
                }
                else if (!currentRestrictions.allowChestPlates &&
                    x.item.type == EquipmentDatabase.EquipmentType.ChestPlate)
                {
                    l.RemoveAt(i);
                    continue;
                }
                else if (!currentRestrictions.allowArmPlates &&
                    (x.item.type == EquipmentDatabase.EquipmentType.ArmPlate ||
                    x.item.type == EquipmentDatabase.EquipmentType.LegPlate))
                {
                    l.RemoveAt(i);
                    continue;
                }
            }
            return l;
        }
        else
            return new List<UI_ListView.UI_ListViewItemData>();
    }

    /// <summary>
    /// Restores the era, search and weapon type filters. Setting the search text fires its
    /// onValueChanged listener when the text actually changes, which reruns UpdateFilter.
    /// </summary>
    void ResetFilter()
    {
        eraEnumSelection.SetDisplayValue(eraEnumSelection.startValue, false);
        searchInputField.text = "";
        weaponTypeFilter.Index = 0;
    }
    /// <summary>
    /// Each frame, disables the mount, siege weapon and vehicle selectors in the main menu, on the
    /// respawn screen's own panel, or during campaign setup. Because &amp;&amp; binds tighter than
    /// ||, the RespawnCanvas test only forms its own clause. The selectors are never re-enabled
    /// here.
    /// </summary>
    void Update()
    {
        if (GameManager.IsMainMenu || RespawnCanvas.Instance != null && RespawnCanvas.Instance.equipmentPanel == this || isCampaignSetup)
        {
            if (animalSelection.Interactable)
            {
                animalSelection.Interactable = false;
            }
            if (siegeWeaponSelection.Interactable)
            {
                siegeWeaponSelection.Interactable = false;
            }
            if (vehicleSelection.Interactable)
            {
                vehicleSelection.Interactable = false;
            }
        }
    }
    /// <summary>
    /// Init clears isCampaignSetup and currentRestrictions as it finishes, so both are set again
    /// afterwards. The values set before Init make its own filtering honour the restrictions, and
    /// the values set after it keep later filter changes restricted until the next Init.
    /// </summary>
    public void InitForCampaign(EquipmentPanelData playerData, Campaign.EquipmentRestrictions restrictions)
    {
        if (!init)
            Awake();

        isCampaignSetup = true;
        currentRestrictions = restrictions;
        Init(playerData);
        isCampaignSetup = true;
        currentRestrictions = restrictions;

        primaryWeaponScrollView.ForceDrawAllItems();
        secondaryWeaponScrollView.ForceDrawAllItems();
        shieldScrollView.ForceDrawAllItems();
        supportScrollView.ForceDrawAllItems();
        helmetScrollView.ForceDrawAllItems();
        chestPlateScrollView.ForceDrawAllItems();
        armPlateScrollView.ForceDrawAllItems();
        lowerArmPlateScrollView.ForceDrawAllItems();
        legPlateScrollView.ForceDrawAllItems();
        lowerLegPlateScrollView.ForceDrawAllItems();
        bodyClothingScrollView.ForceDrawAllItems();
        legClothingScrollView.ForceDrawAllItems();
        feetClothingScrollView.ForceDrawAllItems();
        faceScrollView.ForceDrawAllItems();
        gloveClothingScrollView.ForceDrawAllItems();
        backpackClothingScrollView.ForceDrawAllItems();
        tertiaryWeaponScrollView.ForceDrawAllItems();
        quaternaryWeaponScrollView.ForceDrawAllItems();
    }

    /// <summary>
    /// Applies saved data. It clears the filters, refilters without reselecting, then selects each
    /// slot's item by id and rebuilds faceID with the saved colors. Next it reloads the slot fields
    /// from the views, then sets the backpack slots, the selectors, the attachments and any
    /// non-null color arrays. With null playerData only the filters are reset. An id with no match
    /// gives that view null.
    /// </summary>
    public void Init(EquipmentPanelData playerData)
    {
        if (!init)
            Awake();

        //forcefulyl load players's equipment into the player equipment panel.
        ResetFilter();
        // dontSelect is used because the picks come from playerData below rather than from the
        // previous state.
        UpdateFilter(true);
        if (playerData != null)
        {
            primaryWeaponScrollView.SelectItem((pwD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.primaryWeaponId))));
            secondaryWeaponScrollView.SelectItem((swD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.secondaryWeaponId))));
            shieldScrollView.SelectItem((sD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.shieldId))));
            supportScrollView.SelectItem((eD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.supportId))));
            helmetScrollView.SelectItem((hD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.helmetId))));
            chestPlateScrollView.SelectItem((cpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.chestPlateId))));
            armPlateScrollView.SelectItem((apD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.armPlateId))));
            lowerArmPlateScrollView.SelectItem((apD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.lowerArmPlateId))));
            legPlateScrollView.SelectItem((lpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.legPlateId))));
            lowerLegPlateScrollView.SelectItem((lpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.lowerLegPlateId))));
            bodyClothingScrollView.SelectItem((bcD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.bodyClothingId))));
            legClothingScrollView.SelectItem((lcD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.legClothingId))));
            feetClothingScrollView.SelectItem((fcD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.feetClothingId))));
            gloveClothingScrollView.SelectItem((gD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.gloveClothingId))));
            backpackClothingScrollView.SelectItem((bpD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.backpackClothingId))));
            tertiaryWeaponScrollView.SelectItem((twD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.tertiaryWeaponId))));
            quaternaryWeaponScrollView.SelectItem((qwD.FirstOrDefault(n => (((EquipmentPanelItemData)n).item.id == playerData.quaternaryWeaponId))));
            faceScrollView.SelectItems(playerData.faceEquipments != null ? faceD.Where(n0 => playerData.faceEquipments.FirstOrDefault(k => k.id == ((EquipmentPanelItemData)n0).item.id) != null).ToArray() : null);
            // faceID is rebuilt from the saved entries, with their saved color arrays. A saved id
            // that is no longer in the face list is dropped.
            faceID.Clear();
            if (playerData.faceEquipments != null)
            {
                for (int i = 0; i < playerData.faceEquipments.Length; i++)
                {
                    var fe = playerData.faceEquipments[i];
                    var match = (EquipmentPanelItemData)faceD.FirstOrDefault(n => ((EquipmentPanelItemData)n).item.id == fe.id);
                    if (match != null)
                        faceID.Add((match, fe.colors));
                }
            }

            // Reads the picks back from the views rather than relying on selection events, so the
            // slot fields match what the views now show.
            LoadDataFromCurrentListViewState();
            GenerateAdditionalWeaponSlots();

            // Horse takes precedence if both flags are set. Setting the index without an event
            // keeps the mutual-reset handlers from firing.
            if (playerData.horse)
                animalSelection.SetIndexWithoutEvent(1);
            else if (playerData.elephant)
                animalSelection.SetIndexWithoutEvent(2);
            else
                animalSelection.SetIndexWithoutEvent(0);
            // The siege weapon index is applied as saved, with no range check in this method.
            siegeWeaponSelection.SetIndexWithoutEvent(playerData.siegeWeapon);
            // A vehicle id not found in vehicles falls back to index 0, the None entry.
            int vehicleIndex = 0;
            if (vehicles != null)
            {
                for (int i = 0; i < vehicles.Count; i++)
                {
                    if (vehicles[i].item2 == playerData.vehicleId)
                    {
                        vehicleIndex = i;
                        break;
                    }
                }
            }
            vehicleSelection.SetIndexWithoutEvent(vehicleIndex);

            attachmentPanel.Awake();
            attachmentPanel.LoadData(playerData.primaryAttachmentData, playerData.secondaryAttachmentData, playerData.tertiaryAttachmentData, playerData.quaternaryAttachmentData);

            // Armor Colors
            if (playerData.helmetColors != null)
                helmetTempC = playerData.helmetColors;
            if (playerData.chestPlateColors != null)
                chestPlateTempC = playerData.chestPlateColors;
            if (playerData.armPlateColors != null)
                upperArmPlateTempC = playerData.armPlateColors;
            if (playerData.lowerArmPlateColors != null)
                lowerArmPlateTempC = playerData.lowerArmPlateColors;
            if (playerData.legPlateColors != null)
                upperLegPlateTempC = playerData.legPlateColors;
            if (playerData.lowerLegPlateColors != null)
                lowerLegPlateTempC = playerData.lowerLegPlateColors;

            if (playerData.bodyClothingColors != null)
                bcTempC = playerData.bodyClothingColors;
            if (playerData.legClothingColors != null)
                lcTempC = playerData.legClothingColors;
            if (playerData.feetClothingColors != null)
                fcTempC = playerData.feetClothingColors;
            if (playerData.gloveClothingColors != null)
                gcTempC = playerData.gloveClothingColors;
            if (playerData.backpackClothingColors != null)
                bpTempC = playerData.backpackClothingColors;
        }

        // Always cleared on exit. InitForCampaign sets both again afterwards.
        isCampaignSetup = false;
        currentRestrictions = null;
    }

    /// <summary>
    /// Copies each single-choice view's selected item into its slot field, or null when none is
    /// selected. Face picks are kept in faceID instead.
    /// </summary>
    void LoadDataFromCurrentListViewState()
    {
        pwID = primaryWeaponScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)primaryWeaponScrollView.SelectedItemData);
        swID = secondaryWeaponScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)secondaryWeaponScrollView.SelectedItemData);
        sID = shieldScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)shieldScrollView.SelectedItemData);
        eID = supportScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)supportScrollView.SelectedItemData);
        hID = helmetScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)helmetScrollView.SelectedItemData);
        cpID = chestPlateScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)chestPlateScrollView.SelectedItemData);
        apID = armPlateScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)armPlateScrollView.SelectedItemData);
        lapID = lowerArmPlateScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)lowerArmPlateScrollView.SelectedItemData);
        lpID = legPlateScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)legPlateScrollView.SelectedItemData);
        llpID = lowerLegPlateScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)lowerLegPlateScrollView.SelectedItemData);
        bcID = bodyClothingScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)bodyClothingScrollView.SelectedItemData);
        lcID = legClothingScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)legClothingScrollView.SelectedItemData);
        fcID = feetClothingScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)feetClothingScrollView.SelectedItemData);
        gID = gloveClothingScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)gloveClothingScrollView.SelectedItemData);
        bpID = backpackClothingScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)backpackClothingScrollView.SelectedItemData);
        twID = tertiaryWeaponScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)tertiaryWeaponScrollView.SelectedItemData);
        qwID = quaternaryWeaponScrollView.SelectedItemData == null ? null : ((EquipmentPanelItemData)quaternaryWeaponScrollView.SelectedItemData);
    }

    /// <summary>
    /// Builds face entries from faceID in order. Each entry gets the flag true and shares its color
    /// array by reference.
    /// </summary>
    UnitEquipment.UnitEquipmentData.FaceEquipment[] GetFaceEquipments()
    {
        UnitEquipment.UnitEquipmentData.FaceEquipment[] fe = new UnitEquipment.UnitEquipmentData.FaceEquipment[faceID.Count];
        for (int i = 0; i < faceID.Count; i++)
        {
            fe[i] = new UnitEquipment.UnitEquipmentData.FaceEquipment(faceID[i].Item1.item.id, true, faceID[i].Item2);
        }
        return fe;
    }

    /// <summary>
    /// Stores the picked item in the slot for the active category. For armor with an id above 0,
    /// the slot's colors are replaced by the prefab's Armor defaults; clothing uses the ClothingSet
    /// defaults instead. Choosing None keeps the old colors. A backpack pick also resizes the
    /// weapon slot buttons. The method ends by raising onEquipmentChanged.
    /// </summary>
    void UpdatePlayer(UI_ListView.UI_ListViewItemData data)
    {
        switch (categorySwitch.SelectedIndex)
        {
            case 0: pwID = data == null ? null : ((EquipmentPanelItemData)data); break;
            case 1: swID = data == null ? null : ((EquipmentPanelItemData)data); break;
            case 2: sID = data == null ? null : ((EquipmentPanelItemData)data); break;
            case 3: eID = data == null ? null : ((EquipmentPanelItemData)data); break;

            case 4:
                hID = data == null ? null : ((EquipmentPanelItemData)data);
                if (hID != null)
                {
                    if (hID.item.id > 0)
                    {
                        // Requires the helmet prefab to carry an Armor component. The same
                        // precondition holds in the other armor cases.
                        helmetTempC = SerializableColor.ArrayFromArmor(hID.item.prefab.GetComponent<Armor>().defaultColors);
                    }
                }
                break;
            case 5:
                cpID = data == null ? null : ((EquipmentPanelItemData)data);
                if (cpID != null)
                {
                    if (cpID.item.id > 0)
                    {
                        chestPlateTempC = SerializableColor.ArrayFromArmor(cpID.item.prefab.GetComponent<Armor>().defaultColors);
                    }
                }
                break;
            case 6:
                apID = data == null ? null : ((EquipmentPanelItemData)data);
                if (apID != null)
                {
                    if (apID.item.id > 0)
                    {
                        upperArmPlateTempC = SerializableColor.ArrayFromArmor(apID.item.prefab.GetComponent<Armor>().defaultColors);
                    }
                }
                break;
            case 7:
                lapID = data == null ? null : ((EquipmentPanelItemData)data);
                if (lapID != null)
                {
                    if (lapID.item.id > 0)
                    {
                        lowerArmPlateTempC = SerializableColor.ArrayFromArmor(lapID.item.prefab.GetComponent<Armor>().defaultColors);
                    }
                }
                break;
            case 8:
                lpID = data == null ? null : ((EquipmentPanelItemData)data);
                if (lpID != null)
                {
                    if (lpID.item.id > 0)
                    {
                        upperLegPlateTempC = SerializableColor.ArrayFromArmor(lpID.item.prefab.GetComponent<Armor>().defaultColors);
                    }
                }
                break;
            case 9:
                llpID = data == null ? null : ((EquipmentPanelItemData)data);
                if (llpID != null)
                {
                    if (llpID.item.id > 0)
                    {
                        lowerLegPlateTempC = SerializableColor.ArrayFromArmor(llpID.item.prefab.GetComponent<Armor>().defaultColors);
                    }
                }
                break;
            case 10:
                bcID = data == null ? null : ((EquipmentPanelItemData)data);
                if (bcID != null)
                {
                    if (bcID.item.id > 0)
                    {
                        // Converts each default Color one by one, so the array length matches the
                        // clothing's color count; for example, 3 defaults give a 3-entry array.
                        // The prefab must carry a ClothingSet.
                        Color[] defaultColors = bcID.item.prefab.GetComponent<ClothingSet>().defaultColors;
                        bcTempC = new SerializableColor[defaultColors.Length];
                        for (int index = 0; index < bcTempC.Length; index++)
                        {
                            bcTempC[index] = (SerializableColor)defaultColors[index];
                        }
                    }
                }
                break;
            case 11:
                lcID = data == null ? null : ((EquipmentPanelItemData)data);
                if (lcID != null)
                {
                    if (lcID.item.id > 0)
                    {
                        Color[] defaultColors = lcID.item.prefab.GetComponent<ClothingSet>().defaultColors;
                        lcTempC = new SerializableColor[defaultColors.Length];
                        for (int index = 0; index < lcTempC.Length; index++)
                        {
                            lcTempC[index] = (SerializableColor)defaultColors[index];
                        }
                    }
                }
                break;
            case 12:
                fcID = data == null ? null : ((EquipmentPanelItemData)data);
                if (fcID != null)
                {
                    if (fcID.item.id > 0)
                    {
                        Color[] defaultColors = fcID.item.prefab.GetComponent<ClothingSet>().defaultColors;
                        fcTempC = new SerializableColor[defaultColors.Length];
                        for (int index = 0; index < fcTempC.Length; index++)
                        {
                            fcTempC[index] = (SerializableColor)defaultColors[index];
                        }
                    }
                }
                break;
            case 13:
                {
                    // The face case ignores data and syncs faceID with the whole multi-selection.
                    // Newly selected ids get the prefab's default colors, deselected ids are
                    // removed, and entries kept selected retain their edited colors.
                    var selected = Array.ConvertAll<UI_ListView.UI_ListViewItemData, EquipmentPanelItemData>(faceScrollView.SelectedItemDatas, n => (EquipmentPanelItemData)n);
                    for (int i = 0; i < selected.Length; i++)
                    {
                        var item = faceID.FirstOrDefault(n => n.Item1.item.id == selected[i].item.id);
                        // FirstOrDefault on a list of value tuples returns a default tuple with
                        // both parts null when nothing matches.
                        if (item.Item1 == null && item.Item2 == null)
                        {
                            faceID.Add((selected[i], SerializableColor.CreateArrayFromColor(GameManager.equipmentDatabase.GetPrefab(selected[i].item.id).GetComponent<ClothingSet>().defaultColors)));
                        }
                    }
                    // Iterates backwards so a removal does not skip the next entry.
                    for (int i = faceID.Count - 1; i >= 0; i--)
                    {
                        if (selected.FirstOrDefault(n => n.item.id == faceID[i].Item1.item.id) == null)
                        {
                            faceID.RemoveAt(i);
                        }
                    }
                }
                break;
            case 14:
                gID = data == null ? null : ((EquipmentPanelItemData)data);
                if (gID != null)
                {
                    if (gID.item.id > 0)
                    {
                        Color[] defaultColors = gID.item.prefab.GetComponent<ClothingSet>().defaultColors;
                        gcTempC = new SerializableColor[defaultColors.Length];
                        for (int index = 0; index < gcTempC.Length; index++)
                        {
                            gcTempC[index] = (SerializableColor)defaultColors[index];
                        }
                    }
                }
                break;
            case 15:
                bpID = data == null ? null : ((EquipmentPanelItemData)data);
                if (bpID != null)
                {
                    if (bpID.item.id > 0)
                    {
                        Color[] defaultColors = bpID.item.prefab.GetComponent<ClothingSet>().defaultColors;
                        bpTempC = new SerializableColor[defaultColors.Length];
                        for (int index = 0; index < bpTempC.Length; index++)
                        {
                            bpTempC[index] = (SerializableColor)defaultColors[index];
                        }
                    }
                }
                // The extra weapon buttons follow the chosen backpack right away.
                GenerateAdditionalWeaponSlots();
                break;
            case 16: twID = data == null ? null : ((EquipmentPanelItemData)data); break;
            case 17: qwID = data == null ? null : ((EquipmentPanelItemData)data); break;
            // Any category index outside 0 to 17 only prints, but the change event below still
            // fires.
            default: print("Switch label missing!"); break;
        }
        if (onEquipmentChanged != null)
        {
            onEquipmentChanged.Invoke();
        }
    }

    /// <summary>
    /// Counts the weapon slots of the chosen backpack, taken from the Backpack component on the
    /// first clothes entry of its ClothingSet prefab. The prefab is looked up by id in the
    /// database. Any missing link, or a None or empty backpack choice, gives 0.
    /// </summary>
    void GenerateAdditionalWeaponSlots()
    {
        if (bpID != null)
        {
            if (bpID.item.id > 0)
            {
                EquipmentDatabase.ED_Object obj = GameManager.equipmentDatabase.GetEquipment(bpID.item.id);
                if (obj != null)
                {
                    if (obj.prefab != null)
                    {
                        if (obj.prefab.GetComponent<ClothingSet>() != null)
                        {
                            if (obj.prefab.GetComponent<ClothingSet>().clothes.Length > 0)
                            {
                                if (obj.prefab.GetComponent<ClothingSet>().clothes[0] != null)
                                {
                                    if (obj.prefab.GetComponent<ClothingSet>().clothes[0].GetComponent<Backpack>() != null)
                                    {
                                        UpdateAdditionalWeaponSlots(obj.prefab.GetComponent<ClothingSet>().clothes[0].GetComponent<Backpack>().weaponSlots.Length);
                                        return;
                                    }
                                    else
                                    {
                                        UpdateAdditionalWeaponSlots(0);
                                        return;
                                    }
                                }
                                else
                                {
                                    UpdateAdditionalWeaponSlots(0);
                                    return;
                                }
                            }
                            else
                            {
                                UpdateAdditionalWeaponSlots(0);
                                return;
                            }
                        }
                        else
                        {
                            UpdateAdditionalWeaponSlots(0);
                            return;
                        }
                    }
                    else
                    {
                        UpdateAdditionalWeaponSlots(0);
                        return;
                    }
                }
                else
                {
                    UpdateAdditionalWeaponSlots(0);
                    return;
                }
            }
            else
            {
                UpdateAdditionalWeaponSlots(0);
                return;
            }
        }
        else
        {
            UpdateAdditionalWeaponSlots(0);
        }
    }

    /// <summary>
    /// Shows the buttons whose index is below required and hides the rest. For example, required 2
    /// with 4 buttons shows buttons 0 and 1. A value larger than the button count shows them all.
    /// </summary>
    void UpdateAdditionalWeaponSlots(int required)
    {
        for (int i = 0; i < additionlWeaponSlotButtons.Length; i++)
        {
            additionlWeaponSlotButtons[i].gameObject.SetActive(i < required);
        }
    }

    /// <summary>
    /// Raises onDeactivate, then destroys the preview and its camera so OnEnable builds fresh ones.
    /// HideAttachmentPanel then restores the category panels.
    /// </summary>
    void OnDisable()
    {
        if (onDeactivate != null)
        {
            onDeactivate.Invoke();
        }

        //Destroy character preview
        if (characterPreview != null)
        {
            Destroy(characterPreview);
        }
        if (characterCamera != null)
        {
            Destroy(characterCamera.gameObject);
        }

        //Hide attachment panel
        HideAttachmentPanel();
    }

    /// <summary>
    /// Opens the attachment editor for the weapon in the active category. Category 0 maps to slot
    /// 0, 1 to slot 1, 16 to slot 2, and any other category to slot 3. The listed objects and all
    /// category panels stay hidden while the editor is open.
    /// </summary>
    public void ShowAttachmentPanel(ModernWeapon weapon)
    {
        attachmentPanel.gameObject.SetActive(true);
        attachmentPanel.Init(weapon, categorySwitch.SelectedIndex == 0 ? 0 : (categorySwitch.SelectedIndex == 1 ? 1 : (categorySwitch.SelectedIndex == 16 ? 2 : 3)));
        for (int i = 0; i < objectsToHideWhileAttachmentPanel.Length; i++)
        {
            objectsToHideWhileAttachmentPanel[i].SetActive(false);
        }
        categoryPanels.ToList().ForEach(n =>
        {
            n.SetActive(false);
        }
        );
    }

    /// <summary>
    /// Shared by the attachment and color panels: hidden when either opens and shown again when
    /// either closes.
    /// </summary>
    public GameObject[] objectsToHideWhileAttachmentPanel;
    /// <summary>
    /// Reverses ShowAttachmentPanel and then reopens only the active category's panel, provided its
    /// index is within range.
    /// </summary>
    public void HideAttachmentPanel()
    {
        attachmentPanel.gameObject.SetActive(false);
        for (int i = 0; i < objectsToHideWhileAttachmentPanel.Length; i++)
        {
            objectsToHideWhileAttachmentPanel[i].SetActive(true);
        }
        categoryPanels.ToList().ForEach(n =>
        {
            n.SetActive(false);
        }
        );
        if (categorySwitch.SelectedIndex >= 0 && categorySwitch.SelectedIndex < categoryPanels.Length)
            categoryPanels[categorySwitch.SelectedIndex].SetActive(true);
    }

    /// <summary>
    /// Opens the color editor on the working array of the active clothing category. Any category
    /// other than 10 to 14 falls through to the backpack array. For face decorations, equipmentId
    /// picks the faceID entry and its index is kept for the color handler; if no entry matches, the
    /// editor gets null.
    /// </summary>
    public void ShowClothingColorPanel(ClothingSet cs, int equipmentId)
    {
        clothingColorPanel.gameObject.SetActive(true);
        SerializableColor[] tempC = null;
        if (categorySwitch.SelectedIndex == 13)
        {
            for (int i = 0; i < faceID.Count; i++)
            {
                if (faceID[i].Item1.item.id == equipmentId)
                {
                    currentFaceEquipmentColorIndex = i;
                    tempC = faceID[i].Item2;
                    break;
                }
            }
        }
        clothingColorPanel.Init(categorySwitch.SelectedIndex == 10 ? bcTempC : (categorySwitch.SelectedIndex == 11 ? lcTempC : (categorySwitch.SelectedIndex == 12 ? fcTempC : (categorySwitch.SelectedIndex == 13 ? tempC : (categorySwitch.SelectedIndex == 14 ? gcTempC : bpTempC)))));

        for (int i = 0; i < objectsToHideWhileAttachmentPanel.Length; i++)
        {
            objectsToHideWhileAttachmentPanel[i].SetActive(false);
        }
        categoryPanels.ToList().ForEach(n =>
        {
            n.SetActive(false);
        }
        );
    }

    /// <summary>
    /// Armor version: hands the editor the working array for categories 4 to 9. Any other category
    /// passes null.
    /// </summary>
    public void ShowClothingColorPanel(Armor a, int equipmentId)
    {
        clothingColorPanel.gameObject.SetActive(true);
        SerializableColor[] tempC = null;
        if (categorySwitch.SelectedIndex == 4)
        {
            tempC = helmetTempC;
        }
        else if (categorySwitch.SelectedIndex == 5)
        {
            tempC = chestPlateTempC;
        }
        else if (categorySwitch.SelectedIndex == 6)
        {
            tempC = upperArmPlateTempC;
        }
        else if (categorySwitch.SelectedIndex == 7)
        {
            tempC = lowerArmPlateTempC;
        }
        else if (categorySwitch.SelectedIndex == 8)
        {
            tempC = upperLegPlateTempC;
        }
        else if (categorySwitch.SelectedIndex == 9)
        {
            tempC = lowerLegPlateTempC;
        }
        clothingColorPanel.Init(tempC);

        for (int i = 0; i < objectsToHideWhileAttachmentPanel.Length; i++)
        {
            objectsToHideWhileAttachmentPanel[i].SetActive(false);
        }
        categoryPanels.ToList().ForEach(n =>
        {
            n.SetActive(false);
        }
        );
    }

    /// <summary>
    /// Closes the color editor and restores the panels the same way HideAttachmentPanel does.
    /// </summary>
    public void HideClothingColorPanel()
    {
        clothingColorPanel.gameObject.SetActive(false);
        for (int i = 0; i < objectsToHideWhileAttachmentPanel.Length; i++)
        {
            objectsToHideWhileAttachmentPanel[i].SetActive(true);
        }
        categoryPanels.ToList().ForEach(n =>
        {
            n.SetActive(false);
        }
        );
        if (categorySwitch.SelectedIndex >= 0 && categorySwitch.SelectedIndex < categoryPanels.Length)
            categoryPanels[categorySwitch.SelectedIndex].SetActive(true);
    }

    /// <summary>
    /// List row data wrapping one database object. Its draw shows the icon and name, and on the
    /// selected row it also shows the attachment and color buttons.
    /// </summary>
    public class EquipmentPanelItemData : UI_ListView.UI_ListViewItemData
    {
        /// <summary>
        /// The wrapped database entry; the None placeholder has id -1 and no prefab.
        /// </summary>
        public EquipmentDatabase.ED_Object item;

        public EquipmentPanelItemData(EquipmentDatabase.ED_Object item)
        {
            this.item = item;
        }

        /// <summary>
        /// Each button's visibility and listeners are set or cleared on every draw, so nothing
        /// carries over from an earlier draw of the same row. The icon is hidden when the item has
        /// none.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            ((EquipmentPanelItem)item).iconImage.sprite = null;
            ((EquipmentPanelItem)item).iconImage.enabled = this.item.icon != null;
            ((EquipmentPanelItem)item).iconImage.sprite = this.item.icon;
            ((EquipmentPanelItem)item).nameText.text = this.item.name;

            // The attachment button appears only on a selected item whose prefab has a
            // ModernWeapon that allows customization.
            if (isSelected && this.item.prefab != null && this.item.prefab.GetComponent<ModernWeapon>() != null && this.item.prefab.GetComponent<ModernWeapon>().AllowCustomization)
            {
                //show panel.
                ((EquipmentPanelItem)item).attachmentButton.gameObject.SetActive(true);
                ((EquipmentPanelItem)item).attachmentButton.onClick.RemoveAllListeners();
                ((EquipmentPanelItem)item).attachmentButton.onClick.AddListener(() =>
                {
                    if (!GameManager.IsCustomUnitCreator)
                    {
                        // Outside the custom unit creator, the owning panel is found by searching
                        // upward from the row.
                        item.rectTransform.GetComponentInParent<EquipmentPanel>().ShowAttachmentPanel(this.item.prefab.GetComponent<ModernWeapon>());
                    }
                    else {
                        CustomUnitCreator.Instance.ShowAttachmentPanel(this.item.prefab.GetComponent<ModernWeapon>());
                    }
                }
                );
            }
            else
            {
                ((EquipmentPanelItem)item).attachmentButton.gameObject.SetActive(false);
            }

            // Demo builds show a lock tooltip on items not allowed in the demo and mark the row as
            // deactivated. Other items have the tooltip hidden.
            item.deactivated = false;
            if (Version.isDemo && !this.item.allowInDemo)
            {
                ((EquipmentPanelItem)item).lockedTooltip.gameObject.SetActive(true);
                ((EquipmentPanelItem)item).lockedTooltip.text = "This is locked in the demo version!";
                item.deactivated = true;
            }
            else if (((EquipmentPanelItem)item).lockedTooltip.gameObject.activeInHierarchy)
            {
                ((EquipmentPanelItem)item).lockedTooltip.gameObject.SetActive(false);
            }

            ((EquipmentPanelItem)item).colorCircleButton.gameObject.SetActive(false);
            // The color button appears on selected armor and clothing types when the ClothingSet
            // can change any color or the Armor has canChangeColor. If a prefab has both, the
            // Armor listener replaces the ClothingSet one, because each setup removes existing
            // listeners first.
            if (isSelected)
            {
                if (this.item.type == EquipmentDatabase.EquipmentType.Helmet || this.item.type == EquipmentDatabase.EquipmentType.ChestPlate || this.item.type == EquipmentDatabase.EquipmentType.ArmPlate || this.item.type == EquipmentDatabase.EquipmentType.LegPlate ||
                    this.item.type == EquipmentDatabase.EquipmentType.UpperBodyClothing || this.item.type == EquipmentDatabase.EquipmentType.TrowsersClothing || this.item.type == EquipmentDatabase.EquipmentType.ShoesClothing || this.item.type == EquipmentDatabase.EquipmentType.FaceDecoration ||
                    this.item.type == EquipmentDatabase.EquipmentType.Glove || this.item.type == EquipmentDatabase.EquipmentType.Backpack
                  )
                {
                    if (this.item.prefab != null)
                    {
                        ClothingSet cs = this.item.prefab.GetComponent<ClothingSet>();
                        if (cs != null)
                        {
                            if (cs.CanChangeAnyColor())
                            {
                                ((EquipmentPanelItem)item).colorCircleButton.gameObject.SetActive(true);
                                ((EquipmentPanelItem)item).colorCircleButton.onClick.RemoveAllListeners();
                                ((EquipmentPanelItem)item).colorCircleButton.onClick.AddListener(() =>
                                {
                                    if (!GameManager.IsCustomUnitCreator)
                                    {
                                        item.rectTransform.GetComponentInParent<EquipmentPanel>().ShowClothingColorPanel(cs, this.item.id);
                                    }
                                    else
                                    {
                                        CustomUnitCreator.Instance.ShowClothingColorSettings(this.item.id);
                                    }
                                }
                                );
                            }
                        }
                    }
                    if (this.item.prefab != null)
                    {
                        Armor a = this.item.prefab.GetComponent<Armor>();
                        if (a != null)
                        {
                            if (a.canChangeColor)
                            {
                                ((EquipmentPanelItem)item).colorCircleButton.gameObject.SetActive(true);
                                ((EquipmentPanelItem)item).colorCircleButton.onClick.RemoveAllListeners();
                                ((EquipmentPanelItem)item).colorCircleButton.onClick.AddListener(() =>
                                {
                                    if (!GameManager.IsCustomUnitCreator)
                                    {
                                        item.rectTransform.GetComponentInParent<EquipmentPanel>().ShowClothingColorPanel(a, this.item.id);
                                    }
                                    else {
                                        CustomUnitCreator.Instance.ShowClothingColorSettings(this.item.id);
                                    }
                                }
                                );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Debug text: a header line followed by the item name, or "Null" when no item is set.
        /// </summary>
        public override string ToString()
        {
            return "[EquipmentPanelItemData]\n" + (item == null ? "Null" : item.name);
        }
    }
    #endregion
}
