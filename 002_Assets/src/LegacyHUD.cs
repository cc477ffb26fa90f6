/*
 * Drives the player's heads-up display: a health bar, a stack of toggled status items, a crosshair
 * and hit marker projected from world points, weapon, grenade and reload readouts, and panels for
 * respawn, capture, siege reload, arena, zombie survival, squad, war plane or helicopter, ship and
 * swimming. Other scripts reach it through the static Instance set in Awake. They call SetPlayer
 * to bind a player object and subscribe to its onUpdateHUD event, then call the public Show, Hide
 * and Update methods. Update runs every frame to place the crosshair on the weapon's aim point and
 * refresh the health bar. Progress bars are Image fill amounts, set directly by callers or
 * advanced each frame by coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Linq;
using Math = System.Math;

public class LegacyHUD : MonoBehaviour
{
    /// <summary>
    /// Only Awake assigns the backing field, so this returns the most recently awakened HUD.
    /// </summary>
    public static LegacyHUD Instance { get { return instance; } }
    private static LegacyHUD instance;

    /// <summary>
    /// False when no weapon is held; otherwise true unless the player is aiming through a weapon
    /// sight in enabled first-person view. For example, aiming a sighted weapon in first person
    /// hides the crosshair, while the same aim in third person keeps it.
    /// </summary>
    private bool AllowCrosshair { get { return currentPlayerWeapon != null && (playerCameraTarget == null || !playerCameraTarget.enabled || !playerCameraTarget.IsAiming || !playerCameraTarget.FirstPerson || currentPlayerWeapon.currentWeaponSight == null); } }

    [Header("Scene Objects")]
    public Image healthProgressbar;
    /// <summary>
    /// Template row that Start keeps inactive and clones once per data entry; its anchored position
    /// is the top slot of the stack.
    /// </summary>
    public HUDItem itemPrefab;
    /// <summary>
    /// Supplies the start position and the row height that DrawItems uses to space the rows.
    /// </summary>
    RectTransform ipRt;

    [Header("ModernWeaponPanel")]
    public GameObject modernWeaponPanel;
    public Text magazineContentText;
    public Text slashText;
    public Text ammoAmountText;
    public Text fireModeText;
    public Image grenadeIconImage;
    public Text grenadeAmountText;
    public Image reloadingProgress;
    public Text reloadingText;
    public Image reloadingIconImage;

    [Header("Crosshair")]
    public Image crosshair;
    public Image hitMarker;
    RectTransform crosshairRt;

    [Header("Data")]
    public HUDItem_Data[] data;

    [Header("RespawnPanel")]
    public GameObject respawnPanel;
    public Image respawnProgress;

    [Header("CapturePanel")]
    public GameObject capturePanel;
    public Image captureProgress;

    [Header("SiegeReload")]
    public GameObject siegeReloadBackground;
    public Image siegeReloadProgress;

    [Header("GladiatorArena")]
    public GameObject gladiatorArenaPanel;
    public Text gladiatorArenaText;

    [Header("ZombieModeHUD")]
    public GameObject zombieModeHUD;
    public Image hungerProgress;
    public Image thirstProgress;
    public GameObject timerBackground;
    public Text timerText;

    [Header("SwimPanel")]
    public GameObject swimPanel;
    public Image swimProgress;

    [Header("SquadHUD")]
    public GameObject squadHUD;
    public SquadHUDItem[] squadHUDItems;

    [Header("WarPlaneHUD")]
    public GameObject[] warPlaneHudPanels;
    public Text warPlaneHeightText;
    public Text warPlanespeedText;
    public Image warPlaneThrottleProgressbar;
    public Text warPlaneAmmoText;
    public RectTransform warPlaneBombListView;
    public GameObject warPlaneBombListViewItemPrefab;
    /// <summary>
    /// Each tuple holds, in order, a bomb row's root object, its key frame image, the key label
    /// inside the frame and the bomb name label, as built in InitWarPlanePanels.
    /// </summary>
    List<Tuple<GameObject, Image, Text, Text>> warPlaneBombListViewItems = new List<Tuple<GameObject, Image, Text, Text>>();
    /// <summary>
    /// InitWarPlanePanels creates this many bomb rows no matter how many bomb jobs exist;
    /// UpdateWarPlanePanels hides the rows that have no job.
    /// </summary>
    const int warPlaneItemAmount = 6;
    public Image warPlanePanel2Image;

    //helicopter
    public Image helicopterRocketsIcon;
    public Text helicopterRocketsText;
    public Text lowHeightWarningText;
    public Text lowSpeedWarningText;

    [Header("ShipHUD")]
    public GameObject shipPanel;
    public Image leftCannonProgressBar;
    public Image rightCannonProgressBar;
    public Text leftCannonText;
    public Text rightCannonText;

    [Header("Other")]
    public ConquestHUD conquestHUD;
    public KingOfTHeHillHUD kingOfTheHillHUD;
    public Color redColor;
    public Color blueColor;
    public Color defaultColor;
    public Text interactionText;

    /// <summary>
    /// ~0 sets every layer bit, so by default the crosshair raycast can hit any layer.
    /// </summary>
    public LayerMask interactionRayLayers = ~0;

    /// <summary>
    /// item1 is the cloned row and item3 is the data entry whose id is matched.
    /// </summary>
    List<Tuple<HUDItem, bool, HUDItem_Data>> items = new List<Tuple<HUDItem, bool, HUDItem_Data>>();

    Camera mainCamera;

    HealthComponent player;
    CameraTarget playerCameraTarget;
    ModernWeapon currentPlayerWeapon;
    CharacterMovementController characterMovementController;
    /// <summary>
    /// World point of the last hit; Update treats the zero vector as "no hit stored".
    /// </summary>
    Vector3 lastHitMarkerPos;

    GameObject[] tempPlayers;
    HealthComponent hc;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Cached once, so crosshair and hit-marker projections keep using this camera even if the
        // main camera changes later.
        mainCamera = Camera.main;
        hitMarker.enabled = false;
        crosshairRt = crosshair.GetComponent<RectTransform>();
        // Deactivating the template keeps it from showing as an extra row, and clones made from an
        // inactive object start inactive, so each row stays hidden until ShowItem.
        itemPrefab.gameObject.SetActive(false);
        ipRt = itemPrefab.GetComponent<RectTransform>();
        for (int i = 0; i < data.Length; i++)
        {
            HUDItem newItem = (GameObject.Instantiate(itemPrefab.gameObject) as GameObject).GetComponent<HUDItem>();
            // Clones sit beside the template so they share its layout parent; the scale is reset
            // to one after reparenting.
            newItem.transform.SetParent(itemPrefab.transform.parent);
            newItem.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            newItem.iconImage.sprite = null;
            newItem.iconImage.sprite = data[i].icon;
            items.Add(new Tuple<HUDItem, bool, HUDItem_Data>(newItem, false, data[i]));
        }
        // Every clone is still inactive here, so this pass moves nothing yet.
        DrawItems();

        // The conquest and king-of-the-hill HUDs survive only when a unit manager exists and runs
        // that game type; otherwise their objects are destroyed.
        if (UnitManagerV2.Instance == null || UnitManagerV2.Instance.gameType != UnitManagerV2.GameType.Conquest)
        {
            Destroy(conquestHUD.gameObject);
        }

        if (UnitManagerV2.Instance == null || UnitManagerV2.Instance.gameType != UnitManagerV2.GameType.KingOfTheHill)
        {
            Destroy(kingOfTheHillHUD.gameObject);
        }

        // All optional panels start hidden until a caller shows them.
        HideRespawnPanel();
        HideCapturePanel();
        HideReloadSiegeWeapon();
        HideGladiatorArenaPanel();
        HideSquadHUDPanel();
        HideInteractionText();
        HideShipPanel();
        HideSwimPanel();

        crosshair.sprite = null;
        // Crosshair sprite and colour come from saved settings and are read only once, at start.
        crosshair.sprite = Crosshair.TypeToCrosshair(Settings.crosshairType);
        crosshair.color = Crosshair.GetColor((Crosshair.CrosshairColor)Settings.crosshairColor);

    }

    /// <summary>
    /// Stacks the active rows downward from the template's position, each one prefab height plus 2
    /// units below the last, so inactive rows take no slot. For example, with a template at y = 0,
    /// height 30 and three active rows, they land at 0, -32 and -64.
    /// </summary>
    void DrawItems()
    {
        Vector2 nextPos = new Vector2(ipRt.anchoredPosition.x, ipRt.anchoredPosition.y);
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item1.isActiveAndEnabled)
            {
                items[i].item1.GetComponent<RectTransform>().anchoredPosition = nextPos;
                nextPos.y -= ipRt.rect.height + 2.0f;
            }
        }
    }

    /// <summary>
    /// Activates every row whose id matches, so duplicate ids all show, and an unknown id does
    /// nothing. Layout reruns only when a row becomes visible, because changing the text of an
    /// already visible row does not move anything.
    /// </summary>
    public void ShowItem(int id, string message)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item3.id == id)
            {
                if (items[i].item1 != null)
                {
                    // activeInHierarchy is also false when a parent is inactive; in that case the
                    // row is activated again and relaid out.
                    if (!items[i].item1.gameObject.activeInHierarchy)
                    {
                        items[i].item1.gameObject.SetActive(true);
                        items[i].item1.text.text = message;
                        DrawItems();
                    }
                    else if (items[i].item1.text.text != message)
                    {
                        items[i].item1.text.text = message;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirror of ShowItem; relayout happens only when a visible row is hidden, which closes the gap
    /// it left.
    /// </summary>
    public void HideItem(int id)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].item3.id == id)
            {
                if (items[i].item1 != null)
                {
                    if (items[i].item1.gameObject.activeInHierarchy)
                    {
                        items[i].item1.gameObject.SetActive(false);
                        DrawItems();
                    }
                }
            }
        }
    }


    /// <summary>
    /// With no player bound, the only work done is resetting the forced-crosshair flag.
    /// </summary>
    void Update()
    {
        if (player != null)
        {
            if (AllowCrosshair)
            {
                if (!crosshair.enabled) crosshair.enabled = true;
                RaycastHit hit;
                // Casts from the muzzle along the bullet direction and ignores trigger colliders;
                // the null check comes first so GetInteractionRay never reads a missing spawn
                // point.
                if (currentPlayerWeapon.bulletSpawnPoint != null && Physics.Raycast(GetInteractionRay(currentPlayerWeapon), out hit, Mathf.Infinity, interactionRayLayers, QueryTriggerInteraction.Ignore))
                {
                    UpdateCrosshairPosition(hit.point);
                }
                else
                {
                    // With no hit, or no spawn point, the crosshair goes 35 units along the bullet
                    // direction from the weapon's origin. A weapon at the origin firing along
                    // world +X places it at (35, 0, 0).
                    UpdateCrosshairPosition(currentPlayerWeapon.transform.position + currentPlayerWeapon.transform.TransformDirection(currentPlayerWeapon.bulletDirection) * 35.0f);
                }
            }
            else if (!crosshairForced && crosshair.enabled)
            {
                crosshair.enabled = false;
            }


            // Inside a vehicle, the bar shows the vehicle's health if it has a HealthComponent;
            // otherwise the bar keeps its last value.
            if (characterMovementController.CurrentVehicle != null)
            {
                hc = characterMovementController.CurrentVehicle.GetComponent<HealthComponent>();
                if (hc != null)
                {
                    healthProgressbar.fillAmount = hc.NormalizedHealth;
                    // Cleared so the field does not hold the vehicle's component between frames.
                    hc = null;
                }
            }
            else
            {
                healthProgressbar.fillAmount = player.NormalizedHealth;
            }

            // The hit marker is projected again each frame, so it stays on the hit point while the
            // camera moves.
            if (hitMarker.enabled)
            {
                if (lastHitMarkerPos != default(Vector3))
                {
                    UpdateHitMarkerPosition(lastHitMarkerPos);
                }
            }

        }
        // Reset at the end of every frame, so forcing lasts only until the next Update; callers
        // must call DrawCrosshair each frame to keep it.
        crosshairForced = false;
    }

    /// <summary>
    /// Resolves the helper component's current weapon and defers to the weapon overload.
    /// </summary>
    public static Ray GetInteractionRay(CharacterHelpComponent characterHelpComponent)
    {
        return GetInteractionRay(characterHelpComponent.currentModernWeapon);
    }

    /// <summary>
    /// Without a weapon, returns a ray through the screen centre of the main camera. Otherwise the
    /// ray starts at the weapon's bullet spawn point and follows its local bulletDirection turned
    /// into world space, so a non-null weapon needs a spawn point.
    /// </summary>
    public static Ray GetInteractionRay(ModernWeapon currentModernWeapon)
    {
        if (currentModernWeapon == null)
        {
            return (Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f)));
        }

        Vector3 weaponDirection = currentModernWeapon.transform.TransformDirection(currentModernWeapon.bulletDirection);
        return new Ray(currentModernWeapon.bulletSpawnPoint.position, weaponDirection);
    }

    bool crosshairForced;
    /// <summary>
    /// Lets other code place the crosshair at a world point for the current frame, overriding
    /// AllowCrosshair.
    /// </summary>
    public void DrawCrosshair(Vector3 targetPoint)
    {
        crosshairForced = true;
        if (!crosshair.enabled) crosshair.enabled = true;
        UpdateCrosshairPosition(targetPoint);
    }


    /// <summary>
    /// WorldToScreenPoint returns pixels, and dividing by this object's local scale turns them into
    /// anchored units. For example, screen x 960 under a scale of 1.5 gives 640.
    /// </summary>
    void UpdateCrosshairPosition(Vector3 targetPoint)
    {
        Vector3 screenPos = mainCamera.WorldToScreenPoint(targetPoint);
        screenPos.x /= base.gameObject.transform.localScale.x;
        screenPos.y /= base.gameObject.transform.localScale.y;
        crosshairRt.anchoredPosition = screenPos;
    }



    /// <summary>
    /// A null player only destroys the war-plane panels and keeps every other binding. Otherwise it
    /// caches the player's components and adds a new onUpdateHUD handler on each call.
    /// </summary>
    public void SetPlayer(GameObject player)
    {
        if (player == null)
        {
            HideWarPlanePanels();
            return;
        }

        this.player = player.GetComponent<HealthComponent>();
        playerCameraTarget = player.GetComponent<CameraTarget>();
        characterMovementController = player.GetComponent<CharacterMovementController>();
        // Local helpers that tint the ammo group and the grenade group together; the handler below
        // uses them.
        Action<Color> colorizeAmmoUI = delegate (Color obj)
        {
            magazineContentText.color = obj;
            slashText.color = obj;
            ammoAmountText.color = obj;
            fireModeText.color = obj;
        };
        Action<Color> colorizeGrenadeUI = delegate (Color obj)
        {
            grenadeIconImage.color = obj;
            grenadeAmountText.color = obj;
        };
        // Starts in the idle "Loaded" state with the reload UI dimmed to alpha 0.33.
        reloadingText.text = "Loaded";
        ColorizeReloadUI(new Color(1.0f, 1.0f, 1.0f, 0.33f));
        // Picks one of four panel states from whether an active weapon and a piece of equipment
        // exist, then fills the magazine, fire-mode, reserve-ammo and grenade readouts.
        player.GetComponent<CharacterHelpComponent>().onUpdateHUD += delegate (ModernWeapon weapon, SupportEquipment equipment, CharacterWeaponTracker weaponTracker)
        {
            if (weapon == null) HideCrosshair();

            // With neither an active weapon nor equipment, the handler returns early only if the
            // panel was visible; if it was already hidden, execution falls through to the text
            // updates below.
            if ((weapon == null || !weapon.gameObject.activeInHierarchy) && equipment == null)
            {
                if (modernWeaponPanel.activeInHierarchy)
                {
                    modernWeaponPanel.SetActive(false);
                    currentPlayerWeapon = null;
                    return;
                }
            }
            else if (weapon == null || !weapon.gameObject.activeInHierarchy)
            {

                if (!modernWeaponPanel.activeInHierarchy) modernWeaponPanel.SetActive(true);
                colorizeAmmoUI(new Color(1.0f, 1.0f, 1.0f, 0.33f));
                colorizeGrenadeUI(Color.white);
                ColorizeReloadUI(new Color(1.0f, 1.0f, 1.0f, 0.33f));
            }
            else if (equipment == null)
            {
                if (!modernWeaponPanel.activeInHierarchy) modernWeaponPanel.SetActive(true);
                colorizeAmmoUI(Color.white);
                colorizeGrenadeUI(new Color(1.0f, 1.0f, 1.0f, 0.33f));
            }
            else
            {
                if (!modernWeaponPanel.activeInHierarchy) modernWeaponPanel.SetActive(true);
                colorizeAmmoUI(Color.white);
                colorizeGrenadeUI(Color.white);
            }
            // A weapon that is non-null but inactive still takes this branch and becomes
            // currentPlayerWeapon.
            if (weapon != null)
            {
                // In GL mode the magazine count comes from the underbarrel launcher, or 0 if there
                // is none.
                if (weapon.currentFireMode == ModernWeapon.Firemode.GL)
                {
                    magazineContentText.text = (weapon.CurrentUnderbarrelGL != null ? weapon.CurrentUnderbarrelGL.MagazineContent : 0).ToString();
                }
                else
                {
                    magazineContentText.text = weapon.MagazineContent.ToString();
                }

                //set firemode text
                string firemodeText = "";
                // All three burst modes show "Burst", and Repeating shows "Single".
                switch (weapon.currentFireMode)
                {
                    case ModernWeapon.Firemode.Repeating:
                        firemodeText = "Single";
                        break;
                    case ModernWeapon.Firemode.Semi:
                        firemodeText = "Semi";
                        break;
                    case ModernWeapon.Firemode.Burst_x2:
                        firemodeText = "Burst";
                        break;
                    case ModernWeapon.Firemode.Burst_x3:
                        firemodeText = "Burst";
                        break;
                    case ModernWeapon.Firemode.Burst_x4:
                        firemodeText = "Burst";
                        break;
                    case ModernWeapon.Firemode.Auto:
                        firemodeText = "Auto";
                        break;
                    case ModernWeapon.Firemode.GL:
                        firemodeText = "GL";
                        break;
                    default:
                        print("Missing switch label");
                        break;
                }
                fireModeText.text = "[    " + firemodeText + "    ]";
                //set ammo left text
                Tuple<BulletDatabase.Caliber, int, int> ammunition = null;
                // Reserve ammo is the first tracker entry whose caliber matches: the launcher's
                // caliber in GL mode with a launcher, otherwise the weapon's realCaliber. item2 of
                // that entry is the count shown.
                if (weaponTracker != null)
                {
                    weaponTracker.Start();
                    if (weapon.currentFireMode == ModernWeapon.Firemode.GL && weapon.CurrentUnderbarrelGL != null)
                    {
                        ammunition = weaponTracker.ammunition.bullets.FirstOrDefault(n => n.item1 == weapon.CurrentUnderbarrelGL.caliber);
                    }
                    else
                    {
                        ammunition = weaponTracker.ammunition.bullets.FirstOrDefault(n => n.item1 == weapon.realCaliber);
                    }
                }

                // Shows "0" when there is no tracker or no entry with a matching caliber.
                if (ammunition != null)
                {
                    ammoAmountText.text = ammunition.item2.ToString();
                }
                else
                {
                    ammoAmountText.text = "0";
                }
                // Assigned before the AllowCrosshair check because that property reads this field.
                currentPlayerWeapon = weapon;
                if (AllowCrosshair)
                {
                    ShowCrosshair();
                }
            }
            else
            {
                magazineContentText.text = "0";
                currentPlayerWeapon = null;
                HideCrosshair();
                hitMarker.enabled = false;
                // Stops any pending hit-marker timer so it cannot bring the crosshair back after
                // the weapon is gone.
                if (crosshairCoroutine != null) StopCoroutine(crosshairCoroutine);
            }

            if (equipment != null)
            {
                grenadeIconImage.sprite = null;
                // The icon is looked up by equipment id, and the count shows "1" whenever
                // equipment is present.
                grenadeIconImage.sprite = GameManager.equipmentDatabase.GetIcon(equipment.id);

                grenadeAmountText.text = "1";
            }
            else
            {
                grenadeAmountText.text = "0";
            }
        };
        // When binding, vehicle panels are set up if the player is already in a war plane or
        // helicopter; otherwise they are destroyed.
        if (characterMovementController != null)
        {
            if (characterMovementController.CurrentWarPlane != null || characterMovementController.CurrentHelicopter != null)
            {
                InitWarPlanePanels(characterMovementController.CurrentWarPlane, characterMovementController.CurrentHelicopter);
            }
            else
            {
                HideWarPlanePanels();
            }
        }
    }

    /// <summary>
    /// Turns the crosshair on only when the hit marker is off and the crosshair is not forbidden;
    /// hideHitMarker clears the marker first so the crosshair can return in the same call.
    /// </summary>
    void ShowCrosshair(bool hideHitMarker = false, bool forbitCrosshair = false)
    {
        if (hideHitMarker) hitMarker.enabled = false;
        if (!crosshair.enabled && !hitMarker.enabled && !forbitCrosshair) crosshair.enabled = true;
    }

    /// <summary>
    /// The hit marker is switched off only when the crosshair was enabled; a pending hit-marker
    /// timer is stopped in either case.
    /// </summary>
    void HideCrosshair()
    {
        if (crosshairCoroutine != null) StopCoroutine(crosshairCoroutine);
        if (crosshair.enabled)
        {
            crosshair.enabled = false;
            hitMarker.enabled = false;
        }
    }

    Coroutine crosshairCoroutine;
    /// <summary>
    /// Shows the marker, moving it only when a player is bound. After 0.3 s the timer hides it and
    /// restores the crosshair. AllowCrosshair is read inside the lambda, so it is evaluated when
    /// the timer fires, and a new hit restarts the timer.
    /// </summary>
    public void ShowHitMarker(Vector3 worldPos)
    {
        if (player != null)
        {
            UpdateHitMarkerPosition(worldPos);
            lastHitMarkerPos = worldPos;
        }

        hitMarker.enabled = true;
        if (crosshairCoroutine != null) StopCoroutine(crosshairCoroutine);
        crosshairCoroutine = this.SuperInvokeWithCoroutine(() => ShowCrosshair(true, !AllowCrosshair), 0.3f, false);
    }

    /// <summary>
    /// Same pixel-to-anchored conversion as UpdateCrosshairPosition, applied to the hit marker.
    /// </summary>
    void UpdateHitMarkerPosition(Vector3 pos)
    {
        Vector3 screenPos = mainCamera.WorldToScreenPoint(pos);
        screenPos.x /= transform.localScale.x;
        screenPos.y /= transform.localScale.y;

        if (hitMarker != null) hitMarker.rectTransform.anchoredPosition = screenPos;
    }

    void ColorizeReloadUI(Color color)
    {
        reloadingText.color = color;
        reloadingIconImage.color = color;
    }

    /// <summary>
    /// Lights the reload UI and fills its bar over the given seconds, after which the coroutine
    /// restores "Loaded" and the dimmed colours.
    /// </summary>
    public void ShowReloading(float time)
    {
        ColorizeReloadUI(Color.white);

        reloadingText.text = "Reloading...";
        StartCoroutine(AnimateReloading(time));
    }

    /// <summary>
    /// Fill is elapsed time divided by the duration: with time = 2, after 0.5 s the fill is 0.25. A
    /// duration of zero or less skips the loop and resets at once.
    /// </summary>
    IEnumerator AnimateReloading(float time)
    {
        float start = 0.0f;
        while (start < time)
        {
            start += Time.deltaTime;
            reloadingProgress.fillAmount = start / time;
            yield return null;
        }
        reloadingProgress.fillAmount = 0.0f;
        reloadingText.text = "Loaded";
        ColorizeReloadUI(new Color(1.0f, 1.0f, 1.0f, 0.33f));
    }

    public void ShowRespawnPanel(float respawnTime)
    {
        if (respawnPanel != null)
        {
            respawnPanel.SetActive(true);
            StartCoroutine(AnimateRespawnProgress(respawnTime));
        }
    }

    /// <summary>
    /// Same elapsed-over-duration fill as the reload bar, ending by hiding the respawn panel.
    /// </summary>
    IEnumerator AnimateRespawnProgress(float respawnTime)
    {
        float start = 0.0f;
        while (start < respawnTime)
        {
            start += Time.deltaTime;
            respawnProgress.fillAmount = start / respawnTime;
            yield return null;
        }
        HideRespawnPanel();
    }

    public void HideRespawnPanel()
    {
        respawnPanel.SetActive(false);
    }

    /// <summary>
    /// Colours the bar by the flag's owner. Its length is the absolute capture state, so -0.4 and
    /// 0.4 both fill 40%.
    /// </summary>
    public void ShowCapturePanel(Flag flag)
    {
        if (capturePanel == null) return;
        capturePanel.SetActive(true);

        switch (flag.owner)
        {
            case Unit.UnitType.Blue:
                captureProgress.color = blueColor;
                break;

            case Unit.UnitType.Red:
                captureProgress.color = redColor;
                break;

            case Unit.UnitType.None:
                captureProgress.color = defaultColor;
                break;

            default:
                print("Missing switch label!");
                break;
        }
        captureProgress.fillAmount = Mathf.Abs(flag.captureState);
    }

    public void HideCapturePanel()
    {
        if (capturePanel != null) capturePanel.SetActive(false);
    }

    public void ShowInteractionText(string text)
    {
        interactionText.enabled = true;
        interactionText.text = text;
    }

    public void HideInteractionText()
    {
        interactionText.enabled = false;
    }

    /// <summary>
    /// The coroutine handle is kept so HideReloadSiegeWeapon can stop it; a second call overwrites
    /// the stored handle.
    /// </summary>
    public void ReloadSiegeWeapon(float time)
    {
        siegeReloadBackground.SetActive(true);
        siegeReloadCoroutine = StartCoroutine(AnimateSiegeReloading(time));
    }

    Coroutine siegeReloadCoroutine;
    IEnumerator AnimateSiegeReloading(float time)
    {
        float start = 0.0f;
        while (start < time)
        {
            start += Time.deltaTime;
            siegeReloadProgress.fillAmount = start / time;
            yield return null;
        }
        siegeReloadProgress.fillAmount = 0.0f;
        HideReloadSiegeWeapon();
    }

    /// <summary>
    /// Stopping the coroutine first prevents a running animation from later hiding the panel or
    /// resetting its fill.
    /// </summary>
    public void HideReloadSiegeWeapon()
    {
        if (siegeReloadCoroutine != null) StopCoroutine(siegeReloadCoroutine);
        siegeReloadBackground.SetActive(false);
    }

    /// <summary>
    /// A pending hide is cancelled by name, so each call shows the text for a full new period.
    /// Shown for 3 s and called again after 2 s with 3 s, the panel hides 5 s after the first call.
    /// </summary>
    public void ShowGladiatorArenaPanel(string text, float time)
    {
        try
        {
            CancelInvoke("HideGladiatorArenaPanel");
        }
        catch { }
        gladiatorArenaPanel.SetActive(true);
        gladiatorArenaText.text = text;
        Invoke("HideGladiatorArenaPanel", time);
    }
    public void HideGladiatorArenaPanel()
    {
        gladiatorArenaPanel.SetActive(false);
    }

    public void EnableZombieModeHUD()
    {
        zombieModeHUD.SetActive(true);
    }

    /// <summary>
    /// Both values go straight into fill amounts and are expected as fractions from 0 to 1.
    /// </summary>
    public void UpdateZombieModeHUD(float calories, float water)
    {
        if (hungerProgress == null) return;
        hungerProgress.fillAmount = calories;
        thirstProgress.fillAmount = water;
    }

    public void EnableTimer()
    {
        timerBackground.SetActive(true);
    }

    /// <summary>
    /// Rounds to the nearest whole second, with halves going to the even number, so 12.5 shows
    /// "12s" and 13.5 shows "14s".
    /// </summary>
    public void SetTimer(float time)
    {
        timerText.text = Mathf.RoundToInt(time) + "s";
    }

    public void HideSquadHUDPanel()
    {
        squadHUD.SetActive(false);
    }

    /// <summary>
    /// Fills rows in order from data; rows past its length or with a null entry are hidden. Null
    /// data hides every row but leaves the panel visible.
    /// </summary>
    public void ShowSquadHUDPanel(Tuple<string, float>[] data)
    {
        if (!squadHUD.activeInHierarchy) squadHUD.SetActive(true);
        for (int i = 0; i < squadHUDItems.Length; i++)
        {
            if (data != null && i < data.Length && data[i] != null)
            {
                if (!squadHUDItems[i].item.activeInHierarchy) squadHUDItems[i].item.SetActive(true);
                squadHUDItems[i].text.text = data[i].item1;
                squadHUDItems[i].healthBar.fillAmount = data[i].item2;
            }
            else
            {
                if (squadHUDItems[i].item.activeInHierarchy) squadHUDItems[i].item.SetActive(false);
            }
        }
    }

    /// <summary>
    /// For a war plane with bomb jobs, builds the bomb rows and hides the helicopter rocket
    /// readout; otherwise it hides the bomb list. It then turns off both warnings and runs a first
    /// update.
    /// </summary>
    public void InitWarPlanePanels(WarPlane wp, Helicopter h)
    {
        if (wp != null && wp.bombDropJobs != null && wp.bombDropJobs.Count > 0)
        {
            RectTransform rt = warPlaneBombListViewItemPrefab.GetComponent<RectTransform>();
            for (int i = 0; i < warPlaneItemAmount; i++)
            {
                GameObject go = Instantiate(warPlaneBombListViewItemPrefab);
                RectTransform goRt = go.GetComponent<RectTransform>();
                goRt.SetParent(warPlaneBombListView);
                goRt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                goRt.anchoredPosition = rt.anchoredPosition;
                // Rows stack upward from the template position, spaced one row height plus 5 units
                // apart.
                goRt.anchoredPosition += (Vector2.up) * i * (goRt.rect.height + 5.0f);

                // Children are found by the paths "Frame", "Frame/ButtonText" and "NameText", so
                // the row prefab must contain them.
                warPlaneBombListViewItems.Add(new Tuple<GameObject, Image, Text, Text>(go, go.transform.Find("Frame").GetComponent<Image>(), go.transform.Find("Frame/ButtonText").GetComponent<Text>(), go.transform.Find("NameText").GetComponent<Text>()));
                // Only the first row shows a key frame, labelled with the throw key's code.
                if (i != 0)
                {
                    warPlaneBombListViewItems[i].item2.gameObject.SetActive(false);
                }
                else
                {
                    warPlaneBombListViewItems[i].item3.text = InputControls.Current.throwKey.code.ToString();
                }

                // Alpha follows (255 - 42.5 × (i - 2)) / 255: rows 0 to 2 get 1 or more, and rows
                // 3, 4 and 5 get about 0.83, 0.67 and 0.5.
                go.AddComponent<CanvasGroup>().alpha = (255.0f - 42.5f * (i - 2)) / 255.0f;
            }

            helicopterRocketsIcon.gameObject.SetActive(false);
            helicopterRocketsText.gameObject.SetActive(false);

        }
        else
        {
            warPlanePanel2Image.gameObject.SetActive(false);
            warPlaneBombListView.gameObject.SetActive(false);
        }
        // The template is deactivated after cloning, so the clones stay active and the template
        // never shows.
        warPlaneBombListViewItemPrefab.SetActive(false);

        lowHeightWarningText.enabled = false;
        lowSpeedWarningText.enabled = false;

        UpdateWarPlanePanels(wp, h);
    }

    /// <summary>
    /// When both are given, the war plane takes precedence over the helicopter.
    /// </summary>
    public void UpdateWarPlanePanels(WarPlane wp, Helicopter h)
    {
        if (wp != null)
        {
            if (wp.wpController != null)
            {
                warPlaneThrottleProgressbar.transform.parent.gameObject.SetActive(true);
                // Maps throttle input from -1…1 to a 0…1 fill; an input of -0.5 gives 0.25.
                warPlaneThrottleProgressbar.fillAmount = (wp.wpController.ThrottleInput * 0.5f + 0.5f);
                warPlaneHeightText.text = Math.Round(wp.wpController.Altitude, 0) + " m";
                warPlanespeedText.text = Math.Round(wp.wpController.ForwardSpeed, 0) + " m/s";

                // Warnings switch on at 40 m altitude or below and at 20 m/s forward speed or
                // below.
                lowHeightWarningText.enabled = wp.wpController.Altitude <= 40.0f;
                lowSpeedWarningText.enabled = wp.wpController.ForwardSpeed <= 20.0f;
            }
            else
            {
                warPlaneThrottleProgressbar.transform.parent.gameObject.SetActive(false);
                warPlaneThrottleProgressbar.fillAmount = 0.0f;
                warPlaneHeightText.text = "";
                warPlanespeedText.text = "";

                lowHeightWarningText.enabled = false;
                lowSpeedWarningText.enabled = false;
            }


            helicopterRocketsIcon.enabled = false;
            helicopterRocketsText.text = "";

            // Gun ammo is the sum of the magazine contents of every non-null plane weapon.
            int bulletCount = 0;
            for (int i = 0; i < wp.modernWeapons.Length; i++)
            {
                if (wp.modernWeapons[i] == null) continue;
                bulletCount += wp.modernWeapons[i].MagazineContent;
            }

            warPlaneAmmoText.text = bulletCount.ToString();
            if (wp != null && wp.bombDropJobs != null)
            {
                for (int i = 0; i < warPlaneBombListViewItems.Count; i++)
                {
                    // Rows with no matching bomb job are hidden; the other rows show the job's
                    // name.
                    if (i >= wp.bombDropJobs.Count || wp.bombDropJobs[i] == null)
                    {
                        if (warPlaneBombListViewItems[i].item1.activeInHierarchy)
                        {
                            warPlaneBombListViewItems[i].item1.SetActive(false);
                        }
                        continue;
                    }

                    warPlaneBombListViewItems[i].item4.text = wp.bombDropJobs[i].name;
                }
            }
        }
        else if (h != null && h.phc != null)
        {
            int internalWeapons = 0;
            int rockets = 0;
            for (int i = 0; i < h.weapons.Length; i++)
            {
                if (h.weapons[i] == null)
                {
                    continue;
                }
                else if (h.weapons[i].isDefaultWeapon && h.weapons[i].weapon != null)
                {
                    internalWeapons += h.weapons[i].weapon.MagazineContent;
                }
                else if (h.weapons[i].rockets != null)
                {
                    rockets += h.weapons[i].rockets.Count;
                }
            }


            warPlaneAmmoText.text = internalWeapons.ToString();
            helicopterRocketsIcon.enabled = true;
            helicopterRocketsText.text = rockets.ToString();

            // Uses the same throttle mapping as the plane; the low-height warning starts at 30 m,
            // and the speed warning stays off for helicopters.
            warPlaneThrottleProgressbar.fillAmount = (h.phc.Throttle * 0.5f + 0.5f);
            warPlaneHeightText.text = Math.Round(h.phc.Height, 0) + " m";
            warPlanespeedText.text = Math.Round(h.phc.Speed, 0) + " m/s";

            lowHeightWarningText.enabled = h.phc.Height <= 30.0f;
            lowSpeedWarningText.enabled = false;
        }
    }

    /// <summary>
    /// The panels are destroyed rather than deactivated.
    /// </summary>
    public void HideWarPlanePanels()
    {
        for (int i = 0; i < warPlaneHudPanels.Length; i++)
        {
            Destroy(warPlaneHudPanels[i]);
        }
    }

    /// <summary>
    /// Each bar fills as 1 minus remaining cooldown over the last full cooldown; slot 1 is left and
    /// slot 2 is right. A remaining 2 of 8 gives 0.75. The panel is activated only when the ship
    /// has cannons, but the bars are updated either way.
    /// </summary>
    public void ShowShipPanel(Ship ship)
    {
        if (!shipPanel.activeInHierarchy && ship.cannons.Length > 0) shipPanel.SetActive(true);

        leftCannonProgressBar.fillAmount = 1.0f - ship.cooldown[1] / ship.lastCooldown[1];
        rightCannonProgressBar.fillAmount = 1.0f - ship.cooldown[2] / ship.lastCooldown[2];

        leftCannonText.text = "\"Q\"";
        rightCannonText.text = "\"E\"";
    }

    public void HideShipPanel()
    {
        shipPanel.SetActive(false);
    }
    /// <summary>
    /// Air left is used directly as the fill amount.
    /// </summary>
    public void ShowSwimPanel(float normalizedAirLeft)
    {
        if (!swimPanel.activeInHierarchy) swimPanel.gameObject.SetActive(true);
        swimProgress.fillAmount = normalizedAirLeft;
    }

    public void HideSwimPanel()
    {
        swimPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Inspector-set entry: Start copies icon onto the cloned row, and id is the key used by
    /// ShowItem and HideItem.
    /// </summary>
    [Serializable]
    public class HUDItem_Data
    {
        [Header("Data")]
        public Sprite icon;

        [Header("Identifier")]
        public int id;
    }

    /// <summary>
    /// One pre-placed squad row, switched on or off and filled by ShowSquadHUDPanel.
    /// </summary>
    [Serializable]
    public class SquadHUDItem
    {
        public GameObject item;
        public Text text;
        public Image healthBar;
    }
}
