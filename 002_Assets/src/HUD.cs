/*
 * Runs the player's on-screen HUD as a singleton. It places the crosshair and hit marker where the
 * weapon points, lays out value bars for health, ammo and vehicles, and shows timed messages and
 * game-mode panels. Start removes the panels that do not match the current game mode and then lays
 * out an empty loadout. SetPlayer subscribes PlayerChanged to the player's onUpdateHUD event, and
 * PlayerChanged rebuilds the lower-left and lower-right item lists and positions them. Update
 * keeps the crosshair, hit marker, interactable health and swim endurance in step with the player
 * each frame. Other gameplay code pushes in damage, reload, capture, squad and ship data through
 * the public Show and Update methods.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
    [Header("Crosshair")]
    public Image crosshair;

    public Image inactiveCrosshair;

    public Image hitMarker;

    private RectTransform crosshairRt;

    [Header("ValueItems")]
    public HUDValueItem healthItem;

    public HUDValueItem swimEnduranceItem;

    public HUDValueItem hungerItem;

    public HUDValueItem animalHealthItem;

    public HUDValueItem vehicleHealthItem;

    public HUDValueItem airVehicleHealthItem;

    public HUDValueItem shipHealthItem;

    public RectTransform lowerRightContainer;

    public HUDValueItem ammoItem;

    public HUDValueItem magazineItem;

    public HUDValueItem grenadeItem;

    public RectTransform hudPanel;

    public HUDValueItem[] squadUnitItems;

    [Header("Panels")]
    public GameObject capturePanel;

    public Image capturePanelProgress;

    public ConquestHUD conquestHUD;

    public KingOfTHeHillHUD kothHUD;

    public ZombieModeHUD zombieModeHUD;

    [Header("Other")]
    public TextMeshProUGUI infoMessageText;

    public TextMeshProUGUI interactText;

    public RectTransform quickInfoPrefab;

    [Header("Ship Panel")]
    public GameObject shipPanel;

    public Image leftCannonProgressBar;

    public Image rightCannonProgressBar;

    public TextMeshProUGUI leftCannonText;

    public TextMeshProUGUI rightCannonText;

    [Header("Settings")]
    public LayerMask interactionRayLayers = -1;

    private FastList<RectTransform> lowerRightItems = new FastList<RectTransform>(3);

    private FastList<RectTransform> lowerLeftItems = new FastList<RectTransform>(3);

    private static readonly Color defaultUIColor = new Color(1f, 1f, 1f, 0.78431374f);

    private static readonly Color blueUIColor = new Color(47f / 255f, 0.5254902f, 0.9254902f, 0.78431374f);

    private static readonly Color redUIColor = new Color(249f / 255f, 44f / 255f, 44f / 255f, 0.78431374f);

    private static readonly Color greenUIColor = new Color(54f / 255f, 229f / 255f, 98f / 255f, 0.78431374f);

    private const float magazineItemEmptyAlpha = 0.33f;

    /// <summary>
    /// Set in Awake, so the Instance property is valid before any Start method runs; a second HUD
    /// would replace it.
    /// </summary>
    private static HUD instance;

    private HealthComponent player;

    private CameraTarget playerCameraTarget;

    private ModernWeapon currentPlayerWeapon;

    private CharacterMovementController characterMovementController;

    private Camera mainCamera;

    private Vector3 lastHitMarkerPos;

    private Coroutine crosshairCoroutine;

    private Action lastQuickInfoAction;

    private const int warPlaneItemAmount = 6;

    public static HUD Instance => instance;

    /// <summary>
    /// The crosshair is hidden when no weapon is held, and also while aiming in first person with
    /// an enabled camera target.
    /// </summary>
    private bool AllowCrosshair
	{
		get
		{
			if (!(currentPlayerWeapon != null))
			{
				return false;
			}
			if (!(playerCameraTarget == null) && playerCameraTarget.enabled && playerCameraTarget.IsAiming && playerCameraTarget.FirstPerson)
			{
				return false;
			}
			return true;
		}
	}

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        mainCamera = Camera.main;
        hitMarker.enabled = false;
        crosshairRt = crosshair.GetComponent<RectTransform>();
        // Mode-specific HUDs are destroyed when their game mode is not active, including when no
        // unit manager or custom battle data exists.
        if (UnitManagerV2.Instance == null || UnitManagerV2.Instance.gameType != UnitManagerV2.GameType.Conquest)
        {
            UnityEngine.Object.Destroy(conquestHUD.gameObject);
        }
        if (UnitManagerV2.Instance == null || UnitManagerV2.Instance.gameType != UnitManagerV2.GameType.KingOfTheHill)
        {
            UnityEngine.Object.Destroy(kothHUD.gameObject);
        }
        if (CurrentCustomBattleData.data == null || CurrentCustomBattleData.data.gameModeIndex != 4)
        {
            UnityEngine.Object.Destroy(zombieModeHUD.gameObject);
        }
        HideCapturePanel();
        HideInfoMessage();
        HideSquadHUDPanel();
        HideShipPanel();
        HideInteractionInfo();
        HideSquadHUDPanel();
        quickInfoPrefab.gameObject.SetActive(false);
        for (int i = 0; i < squadUnitItems.Length; i++)
        {
            squadUnitItems[i].SetAlpha(0.78f);
        }
        crosshair.sprite = null;
        crosshair.sprite = Crosshair.TypeToCrosshair(Settings.crosshairType);
        crosshair.color = Crosshair.GetColor((Crosshair.CrosshairColor)Settings.crosshairColor);
        // Passing all nulls hides the ammo, magazine and grenade items and lays out the health
        // item alone.
        PlayerChanged(null, null, null);
    }

    public void SetPlayer(GameObject player)
    {
        // A null player leaves the earlier player's cached components in place and only calls
        // HideWarPlanePanels.
        if (player == null)
        {
            HideWarPlanePanels();
            return;
        }
        this.player = player.GetComponent<HealthComponent>();
        playerCameraTarget = player.GetComponent<CameraTarget>();
        characterMovementController = player.GetComponent<CharacterMovementController>();
        // Expects a CharacterHelpComponent on the player; its onUpdateHUD event drives every later
        // layout rebuild.
        player.GetComponent<CharacterHelpComponent>().onUpdateHUD += PlayerChanged;
        if (this.player != null)
        {
            healthItem.SetData(this.player.NormalizedHealth, Mathf.Round(this.player.Health));
        }
    }

    /// <summary>
    /// The value shown comes from hc, not from the damage amount, so HealReceived can reuse this
    /// method. Health below 1 is shown to one decimal and higher health as a whole number: 0.46
    /// shows 0.5 and 57.6 shows 58. A null hc shows 0.
    /// </summary>
    public void DamageTaken(HealthComponent hc, float damage)
    {
        float num = 0f;
        float num2 = 0f;
        if (hc != null)
        {
            num = hc.Health;
            num2 = hc.NormalizedHealth;
        }
        float info = Mathf.Clamp((num >= 1f) ? Mathf.Round(num) : ((float)Math.Round(num, 1)), 0f, 1000000f);
        healthItem.SetData(num2, info);
    }

    public void HealReceived(HealthComponent hc, float heal)
    {
        DamageTaken(hc, 0f - heal);
    }

    /// <summary>
    /// Items are laid out from startPos along direction. The first is shifted by half its size so
    /// its edge touches startPos, and each later step adds the item's size plus margin. For two
    /// items 100 wide with margin 10 moving left, the centres are -50 and -160.
    /// </summary>
    private void UpdateItemPositions(RectTransform[] items, Vector2 startPos, Vector2 direction, float margin = 10f)
    {
        if (items.Length != 0)
        {
            startPos += new Vector2(direction.x * (items[0].sizeDelta.x * 0.5f), direction.y * items[0].sizeDelta.y * 0.5f);
            for (int i = 0; i < items.Length; i++)
            {
                items[i].anchoredPosition = startPos;
                startPos += new Vector2(direction.x * (items[i].sizeDelta.x + margin), direction.y * (items[i].sizeDelta.y + margin));
            }
        }
    }

    private void Update()
    {
        // The inactive crosshair stands in for the main crosshair in first person while not
        // aiming, if the setting allows it.
        inactiveCrosshair.enabled = !crosshair.enabled && Settings.useInactiveCrosshair && CameraTarget.Instance != null && CameraTarget.Instance.FirstPerson && !CameraTarget.Instance.IsAiming;
        if (!(player != null))
        {
            return;
        }
        if (AllowCrosshair)
        {
            if (!crosshair.enabled)
            {
                crosshair.enabled = true;
            }
            // The crosshair sits where the weapon's barrel ray hits geometry on
            // interactionRayLayers, ignoring triggers. With no hit or no spawn point it falls back
            // to a point 35 units along the bullet direction.
            if (currentPlayerWeapon.bulletSpawnPoint != null && Physics.Raycast(GetInteractionRay(currentPlayerWeapon), out var hitInfo, float.PositiveInfinity, interactionRayLayers, QueryTriggerInteraction.Ignore))
            {
                UpdateCrosshairPosition(hitInfo.point);
            }
            else
            {
                UpdateCrosshairPosition(currentPlayerWeapon.transform.position + currentPlayerWeapon.transform.TransformDirection(currentPlayerWeapon.bulletDirection) * 35f);
            }
        }
        else if (crosshair.enabled)
        {
            crosshair.enabled = false;
        }
        // The hit marker is re-projected every frame so it stays on the hit point while the camera
        // moves; the zero vector means no point has been recorded.
        if (hitMarker.enabled && lastHitMarkerPos != default(Vector3))
        {
            UpdateHitMarkerPosition(lastHitMarkerPos);
        }
        if (characterMovementController != null)
        {
            if (characterMovementController.CurrentInteractableHc != null)
            {
                // The current interactable's health is sent to every activated mount item.
                // PlayerChanged decides which of them are active.
                float normData = characterMovementController.CurrentInteractableHc.NormalizedHealth;
                float data = Mathf.Round(characterMovementController.CurrentInteractableHc.Health);
                if (animalHealthItem.Activated)
                {
                    animalHealthItem.SetData(normData, data);
                }
                if (vehicleHealthItem.Activated)
                {
                    vehicleHealthItem.SetData(normData, data);
                }
                if (airVehicleHealthItem.Activated)
                {
                    airVehicleHealthItem.SetData(normData, data);
                }
                if (shipHealthItem.Activated)
                {
                    shipHealthItem.SetData(normData, data);
                }
            }
            if (characterMovementController.InWater)
            {
                // The swim bar shows SwimTimer as a share of SwimTime, and the number shows it as
                // a percentage: 0.42 displays 42.
                float num = characterMovementController.SwimTimer / characterMovementController.SwimTime;
                swimEnduranceItem.SetData(num, Mathf.RoundToInt(num * 100f));
                swimEnduranceItem.Activate();
            }
            else
            {
                swimEnduranceItem.Activate(activate: false);
            }
        }
    }

    public static Ray GetInteractionRay(CharacterHelpComponent characterHelpComponent)
    {
        return GetInteractionRay(characterHelpComponent.currentModernWeapon);
    }

    public static Ray GetInteractionRay(ModernWeapon currentModernWeapon)
    {
        // Without a weapon the ray runs from the main camera through the screen centre. With a
        // weapon it starts at the bullet spawn point and follows bulletDirection turned into world
        // space.
        if (currentModernWeapon == null)
        {
            return Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
        }
        Vector3 vector = currentModernWeapon.transform.TransformDirection(currentModernWeapon.bulletDirection);
        return new Ray(currentModernWeapon.bulletSpawnPoint.position, vector);
    }

    private void UpdateCrosshairPosition(Vector3 targetPoint)
    {
        // Screen pixels are divided by the HUD's local scale to get canvas units. With a scale of
        // 0.5, pixel x 960 becomes anchored x 1920.
        Vector3 vector = mainCamera.WorldToScreenPoint(targetPoint);
        vector.x /= base.gameObject.transform.localScale.x;
        vector.y /= base.gameObject.transform.localScale.y;
        crosshairRt.anchoredPosition = vector;
    }

    private void PlayerChanged(ModernWeapon weapon, SupportEquipment equipment, CharacterWeaponTracker weaponTracker)
    {
        // Both lists are rebuilt from scratch on every call. Adding items in a fixed order keeps
        // ammo, magazine and grenade on the right, and health first on the left.
        lowerRightItems.Clear();
        lowerLeftItems.Clear();
        currentPlayerWeapon = weapon;
        if (weapon != null)
        {
            BulletDatabase.Caliber caliber = weapon.realCaliber;
            // An underbarrel grenade launcher in GL mode counts reserve ammo by its own caliber
            // instead of the rifle's.
            if (weapon.currentFireMode == ModernWeapon.Firemode.GL && weapon.currentWeaponGrip is UnderbarrelGL)
            {
                caliber = ((UnderbarrelGL)weapon.currentWeaponGrip).caliber;
            }
            int num = 0;
            // Reserve ammo is the first entry whose caliber matches. Its stored maximum is raised
            // to the current count when lower, and 90 is the maximum used when nothing matches. A
            // count of 120 against a stored maximum of 90 raises the maximum to 120, so the bar
            // shows full.
            int num2 = 90;
            if (weaponTracker != null && weaponTracker.ammunition != null && weaponTracker.ammunition.bullets != null)
            {
                Tuple<BulletDatabase.Caliber, int, int> tuple = weaponTracker.ammunition.bullets.FirstOrDefault((Tuple<BulletDatabase.Caliber, int, int> n) => n != null && n.item1 == caliber);
                if (tuple != null)
                {
                    num = tuple.item2;
                    if (tuple.item3 < num)
                    {
                        tuple.item3 = num;
                    }
                    num2 = tuple.item3;
                }
            }
            if (num2 < num)
            {
                num2 = num;
            }
            ammoItem.SetData((float)num / (float)num2, num);
            magazineItem.SetData((float)weapon.MagazineContent / (float)weapon.magazineCapacity, weapon.MagazineContent);
            // An empty magazine is dimmed to 0.33 alpha; ShowReloading uses the same value.
            magazineItem.SetAlpha((weapon.MagazineContent > 0) ? 1f : 0.33f);
            lowerRightItems.Add(ammoItem.RectTransform);
            lowerRightItems.Add(magazineItem.RectTransform);
            ammoItem.Activate();
            magazineItem.Activate();
        }
        else
        {
            HideCrosshair();
            ammoItem.Activate(activate: false);
            magazineItem.Activate(activate: false);
        }
        if (equipment != null)
        {
            lowerRightItems.Add(grenadeItem.RectTransform);
            grenadeItem.Activate();
        }
        else
        {
            grenadeItem.Activate(activate: false);
        }
        lowerLeftItems.Add(healthItem.RectTransform);
        if (characterMovementController != null)
        {
            if (characterMovementController.CurrentAnimal != null)
            {
                lowerLeftItems.Add(animalHealthItem.RectTransform);
                animalHealthItem.Activate();
            }
            else
            {
                animalHealthItem.Activate(activate: false);
            }
            if (characterMovementController.CurrentVehicle != null)
            {
                lowerLeftItems.Add(vehicleHealthItem.RectTransform);
                vehicleHealthItem.Activate();
            }
            else
            {
                vehicleHealthItem.Activate(activate: false);
            }
            if (characterMovementController.CurrentWarPlane != null || characterMovementController.CurrentHelicopter != null)
            {
                lowerLeftItems.Add(airVehicleHealthItem.RectTransform);
                airVehicleHealthItem.Activate();
            }
            else
            {
                airVehicleHealthItem.Activate(activate: false);
            }
            if (characterMovementController.CurrentShip != null)
            {
                lowerLeftItems.Add(shipHealthItem.RectTransform);
                shipHealthItem.Activate();
            }
            else
            {
                shipHealthItem.Activate(activate: false);
            }
            if (characterMovementController.hungerThirstController != null)
            {
                lowerLeftItems.Add(hungerItem.RectTransform);
                hungerItem.Activate();
            }
            else
            {
                hungerItem.Activate(activate: false);
            }
            // A siege weapon shows unlimited ammo and a one-shot magazine that reads 1 only when
            // its timer is not above zero.
            if (characterMovementController.currentSiegeWeapon != null)
            {
                ammoItem.SetData(1f, float.PositiveInfinity);
                int num3 = (!(characterMovementController.currentSiegeWeapon.timer > 0f)) ? 1 : 0;
                magazineItem.SetData(num3, num3);
                magazineItem.SetAlpha((num3 > 0) ? 1f : 0.33f);
                lowerRightItems.Add(ammoItem.RectTransform);
                lowerRightItems.Add(magazineItem.RectTransform);
                ammoItem.Activate();
                magazineItem.Activate();
            }
        }
        // The right column grows leftward and the left column rightward, both from their
        // container's origin.
        UpdateItemPositions(lowerRightItems.ToArray(), Vector2.zero, -Vector2.right);
        UpdateItemPositions(lowerLeftItems.ToArray(), Vector2.zero, Vector2.right);
    }

    private void HideCrosshair()
    {
        if (crosshairCoroutine != null)
        {
            // Stopping the coroutine cancels any pending hit marker hide, because the marker is
            // turned off here along with the crosshair.
            StopCoroutine(crosshairCoroutine);
        }
        if (crosshair.enabled)
        {
            crosshair.enabled = false;
            hitMarker.enabled = false;
        }
    }

    public void ShowHitMarker(Vector3 worldPos)
    {
        if (player != null)
        {
            UpdateHitMarkerPosition(worldPos);
            // The point is stored only while a player is set, because Update re-projects
            // lastHitMarkerPos only in that case.
            lastHitMarkerPos = worldPos;
        }
        hitMarker.enabled = true;
        // Each hit restarts the 0.3 second hide, so the marker stays visible until 0.3 seconds
        // after the last hit.
        if (crosshairCoroutine != null)
        {
            StopCoroutine(crosshairCoroutine);
        }
        crosshairCoroutine = this.SuperInvokeWithCoroutine(delegate
        {
            hitMarker.enabled = false;
        }, 0.3f);
    }

    private void UpdateHitMarkerPosition(Vector3 pos)
    {
        Vector3 vector = mainCamera.WorldToScreenPoint(pos);
        vector.x /= base.transform.localScale.x;
        vector.y /= base.transform.localScale.y;
        if (hitMarker != null)
        {
            hitMarker.rectTransform.anchoredPosition = vector;
        }
    }

    public void ShowReloading(float time)
    {
        magazineItem.SetAlpha(0.33f);
        magazineItem.AnimateRefill(time);
    }

    public void SetReloadData(float normData, float data)
    {
        magazineItem.SetData(normData, data);
        magazineItem.SetAlpha(1f);
    }

    public void ShowCapturePanel(Flag flag)
    {
        if (!(capturePanel == null))
        {
            capturePanel.SetActive(value: true);
            // The sign of captureState picks the colour: red below zero, blue above, default at
            // zero. Its magnitude fills the bar, so -0.4 shows red at 0.4.
            if (flag.captureState < 0f)
            {
                capturePanelProgress.color = redUIColor;
            }
            else if (flag.captureState > 0f)
            {
                capturePanelProgress.color = blueUIColor;
            }
            else
            {
                capturePanelProgress.color = defaultUIColor;
            }
            capturePanelProgress.fillAmount = Mathp.Abs(flag.captureState);
        }
    }

    public void HideCapturePanel()
    {
        if (capturePanel != null)
        {
            capturePanel.SetActive(value: false);
        }
    }

    public void ShowInteractionInfo(string text, Vector3 worldPos)
    {
        // A zero world position means there is no anchor, so the text goes to a fixed canvas point
        // instead of following an object.
        if (worldPos != Vector3.zero)
        {
            Vector3 vector = mainCamera.WorldToScreenPoint(worldPos);
            vector.x /= base.transform.localScale.x;
            vector.y /= base.transform.localScale.y;
            interactText.rectTransform.anchoredPosition = vector;
        }
        else
        {
            interactText.rectTransform.anchoredPosition = new Vector2(960f, 200f);
        }
        interactText.text = text;
        interactText.enabled = true;
    }

    public void HideInteractionInfo()
    {
        interactText.enabled = false;
    }

    public void ShowQuickInfo(string info, float time = 2f)
    {
        // Only one quick info is shown at a time. The pending timed blend-out is cancelled and run
        // at once for the old item before a new one is cloned.
        CancelInvoke("InvokeLastQuickInfoAction");
        if (lastQuickInfoAction != null)
        {
            lastQuickInfoAction();
        }
        RectTransform quickInfoItem = UnityEngine.Object.Instantiate(quickInfoPrefab, quickInfoPrefab.parent);
        quickInfoItem.anchoredPosition = quickInfoPrefab.anchoredPosition;
        quickInfoItem.gameObject.SetActive(value: true);
        TextMeshProUGUI componentInChildren = quickInfoItem.GetComponentInChildren<TextMeshProUGUI>();
        componentInChildren.text = "[" + info + "]";
        // The box width follows the bracketed text's preferred width plus 20 units of padding,
        // keeping the prefab's height.
        quickInfoItem.sizeDelta = new Vector2(componentInChildren.preferredWidth + 20f, quickInfoItem.sizeDelta.y);
        quickInfoItem.GetComponent<Animation>().Play("HUD_QuickInfo_BlendIn");
        lastQuickInfoAction = delegate
        {
            quickInfoItem.GetComponent<Animation>().Play("HUD_QuickInfo_BlendOut");
            UnityEngine.Object.Destroy(quickInfoItem.gameObject, 0.5f);
            // Clearing the stored action makes sure a blend-out runs once, whether it comes from
            // the timer or from the next ShowQuickInfo.
            lastQuickInfoAction = null;
        };
        Invoke("InvokeLastQuickInfoAction", time);
    }

    private void InvokeLastQuickInfoAction()
    {
        if (lastQuickInfoAction != null)
        {
            lastQuickInfoAction();
        }
    }

    public void ShowInfoMessage(string text, float time)
    {
        // Cancelling the pending hide gives a new message its full display time instead of the
        // remainder of the old one.
        CancelInvoke("HideInfoMessage");
        infoMessageText.gameObject.SetActive(value: true);
        infoMessageText.text = text;
        Invoke("HideInfoMessage", time);
    }

    public void HideInfoMessage()
    {
        infoMessageText.gameObject.SetActive(value: false);
    }

    public void UpdateHungerItem(float normCalories, float calories)
    {
        hungerItem.SetData(normCalories, Mathf.Round(calories));
    }

    public void HideSquadHUDPanel()
    {
        hudPanel.gameObject.SetActive(value: false);
    }

    public void ShowSquadHUDPanel(Tuple<float, float>[] data)
    {
        if (!(hudPanel == null))
        {
            if (!hudPanel.gameObject.activeInHierarchy)
            {
                hudPanel.gameObject.SetActive(value: true);
            }
            for (int i = 0; i < squadUnitItems.Length; i++)
            {
                // The squad slots show data in order, with item2 as the bar fill and item1 as the
                // number. Slots without a non-null entry are hidden, and entries beyond the number
                // of slots are ignored.
                if (data != null && i < data.Length && data[i] != null)
                {
                    if (!squadUnitItems[i].gameObject.activeInHierarchy)
                    {
                        squadUnitItems[i].gameObject.SetActive(value: true);
                    }
                    squadUnitItems[i].SetData(data[i].item2, data[i].item1);
                }
                else if (squadUnitItems[i].gameObject.activeInHierarchy)
                {
                    squadUnitItems[i].gameObject.SetActive(value: false);
                }
            }
        }
    }

    public void InitWarPlanePanels(WarPlane wp, Helicopter h)
    {
    }

    public void UpdateWarPlanePanels(WarPlane wp, Helicopter h)
    {
    }

    public void HideWarPlanePanels()
    {
    }

    public void ShowShipPanel(Ship ship)
    {
        // The panel is only switched on for a ship that has cannons, but the bars are updated
        // either way.
        if (!shipPanel.activeInHierarchy && ship.cannons.Length != 0)
        {
            shipPanel.SetActive(value: true);
        }
        // Index 1 drives the left cannon and index 2 the right. Each bar fills as its cooldown
        // runs out, so 2 seconds left of 8 shows 0.75.
        leftCannonProgressBar.fillAmount = 1f - ship.cooldown[1] / ship.lastCooldown[1];
        rightCannonProgressBar.fillAmount = 1f - ship.cooldown[2] / ship.lastCooldown[2];
        leftCannonText.text = "\"Q\"";
        rightCannonText.text = "\"E\"";
    }

    public void HideShipPanel()
    {
        shipPanel.SetActive(value: false);
    }
}
