/*
 * Runs the spectator overlay: it shows red and blue unit counts, controls game speed and a pause
 * toggle, and lets the player take over one AI unit. Speed comes from timeSelection as Index / 10,
 * and SetPauseButton reapplies that scale whenever it unpauses. The selection, the pause button
 * and PauseMenu.onChanged all go through SetPauseButton. Taking control replaces the chosen unit
 * with a player copy built from its equipment, hands over its mount, siege weapon, weapon and
 * shield, and swaps the camera for a HUD. From then on Update stops refreshing counts and waits
 * for UnitManagerV2 to signal before destroying the original unit, its animal and this HUD.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using System;
using UnityEngine.SceneManagement;

public class SpectateHUD : MonoBehaviour
{
	public static SpectateHUD Instance { get; private set; }

	public UI_Selection timeSelection;
	public Button pauseButton;

	public Text redUnitsAmountText;
	public Text blueUnitsAmountText;

	public Button controlUnitButton;
	public Toggle strategieModeToggle;

    public TextTooltip strategieModeTooltip;

    public GameObject strategiePanel;
    public GameObject controlUnitPanel;
    private TextTooltip pauseButtonTextTooltip;

    [Space]
    public Sprite pauseSprite;
    public Sprite playSprite;

    /// <summary>
    /// Seconds left in the window during which a left click on a unit takes control of it;
    /// controlUnitButton opens it for controlUnitTimerTime (5).
    /// </summary>
    private float controlUnitTimer;
    private const float controlUnitTimerTime = 5;

    /// <summary>
    /// Set once ControlUnit succeeds; from then on Update only checks destroyNow.
    /// </summary>
    private bool playerControl;
    /// <summary>
    /// Raised by UnitManagerV2.OnAllUnitsHaveBeenAdded after control is taken; destroyTarget is the
    /// original unit and destroyTarget2 is its AI animal or null.
    /// </summary>
    private bool destroyNow;
    private GameObject destroyTarget;
    private GameObject destroyTarget2;

    private void Awake()
    {
        Instance = this;
        controlUnitPanel.SetActive(false);
        strategiePanel.SetActive(false);
        if(pauseButton != null)
        {
            pauseButtonTextTooltip = pauseButton.GetComponent<TextTooltip>();
        }
        timeSelection.enabled = true;
        // Keeps the tooltip wording and the strategy panel in step with the toggle; the panel
        // starts hidden above.
        strategieModeToggle.onValueChanged.AddListener((bool a) =>
        {
            if(strategieModeToggle.isOn == true)
            {
                strategieModeTooltip.text = "Deactivate Strategy Mode";
            }
            else
            {
                strategieModeTooltip.text = "Enable Strategy Mode";
            }
            strategiePanel.SetActive(strategieModeToggle.isOn);
        });
    }

	void Start() {
        // PauseMenu changes are mirrored into the button state; when it reports unpaused,
        // SetPauseButton also restores the selected time scale.
        PauseMenu.Instance.onChanged += SetPauseButton;
        timeSelection.onValueChanged += delegate
		{
			if (!PauseMenu.Instance.isActive)
			{
				// Index maps to a tenth of itself, so index 10 gives normal speed 1.0 and index 5
				// half speed; a change while button-paused also clears that pause flag.
				TimeController.Instance.SetTimeScale(timeSelection.Index / 10f);
				if(buttonPaused)
				{
					SetPauseButton(false);
				}
			}
		};
		pauseButton.onClick.AddListener(delegate
		{
			// Button clicks are ignored while the pause menu is open.
			if (!PauseMenu.Instance.isActive)
			{
				if (buttonPaused)
				{
					// Resuming: SetPauseButton reapplies the selected time scale, then each stored
					// body that still exists gets its recorded velocity back and is woken.
					SetPauseButton(false);
					foreach (Tuple<Rigidbody, Vector3> item2 in lastVelocity)
					{
						if(item2.item1 != null)
						{
							item2.item1.velocity = item2.item2;
							item2.item1.WakeUp();
						}
					}
				}
				else
				{
					// Pausing: time scale goes to 0, and every Rigidbody in the scene has its
					// current velocity recorded in lastVelocity and is put to sleep.
					TimeController.Instance.SetTimeScale(0f);
					SetPauseButton(true);
					Rigidbody[] objectsOfType = FindObjectsOfType<Rigidbody>();
					foreach (Rigidbody item in objectsOfType)
					{
						lastVelocity.Add(new Tuple<Rigidbody, Vector3>(item, item.velocity));
						item.Sleep();
					}
				}
			}
		});

        controlUnitButton.onClick.AddListener(delegate
        {
            controlUnitPanel.gameObject.SetActive(true);
            controlUnitTimer = controlUnitTimerTime;
            // SuperInvoke receives a callback that hides the panel after the same 5 seconds the
            // click window lasts.
            this.SuperInvoke(() => controlUnitPanel.gameObject.SetActive(false), controlUnitTimerTime);
        });
    }

	/// <summary>
	/// Velocity snapshots taken on pause and replayed on resume; null bodies are skipped because
	/// they may be destroyed while paused.
	/// </summary>
	List<Tuple<Rigidbody, Vector3>> lastVelocity = new List<Tuple<Rigidbody, Vector3>>();

    private void Update()
    {
        // After control is taken, counts and click handling stop, and the deferred destruction
        // runs once destroyNow is raised.
        if(playerControl == true)
        {
            if (destroyNow)
            {
                Destroy(this.destroyTarget);
                Destroy(this.destroyTarget2);
                Destroy(this.gameObject);
            }
            return;
        }
        blueUnitsAmountText.text = UnitManagerV2.Instance.BlueAmount.ToString();
        redUnitsAmountText.text = UnitManagerV2.Instance.RedAmount.ToString();

        if(controlUnitTimer > 0)
        {
            controlUnitTimer -= Time.deltaTime;
            RaycastHit hit;
            // Only colliders on the Character_MovementCollider layer are hit-tested, and the click
            // must land during the window; the hit collider's GameObject is treated as the unit.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, LayerMask.GetMask("Character_MovementCollider")))
            {
                if(Input.GetKeyDown(KeyCode.Mouse0))
                {
                    ControlUnit(hit.collider.gameObject);
                }
            }
        }
    }

    private bool buttonPaused;

    /// <summary>
    /// Sets the button's child image sprite, its tooltip text and buttonPaused. Unpausing also
    /// resets the time scale from timeSelection, which is how every resume path restores speed;
    /// pausing leaves the scale to the caller.
    /// </summary>
    private void SetPauseButton(bool paused)
    {
		if (paused)
        {
            if (pauseButton != null)
            {
                pauseButton.transform.GetChild(0).GetComponent<Image>().sprite = null;
                pauseButton.transform.GetChild(0).GetComponent<Image>().sprite = pauseSprite;
                pauseButtonTextTooltip.text = "Play";
            }
            buttonPaused = true;
        }
        else
        {
            if (pauseButton != null)
            {
                pauseButton.transform.GetChild(0).GetComponent<Image>().sprite = null;
                pauseButton.transform.GetChild(0).GetComponent<Image>().sprite = playSprite;
                pauseButtonTextTooltip.text = "Pause";
            }
            buttonPaused = false;
            TimeController.Instance.SetTimeScale(timeSelection.Index / 10f);
        }
    }

    /// <summary>
    /// Takes over the given unit. Returns with nothing changed for units without UnitEquipment,
    /// vehicles, zombies (Zombie_AI or ZombieUnit) and units whose weapon id is 236.
    /// </summary>
    public void ControlUnit(GameObject unit)
    {
        Unit unitComponent = unit.GetComponent<Unit>();

        if (unit == null)
        {
            return;
        }

        UnitEquipment UE = unit.GetComponent<UnitEquipment>();
        if(UE == null)
        {
            return;
        }
        if(unit.GetComponent<Vehicle>() != null)
        {
            return;
        }
        if (unit.GetComponent<Zombie_AI>() != null || unit.GetComponent<ZombieUnit>() != null)
        {
            return;
        }
        if (UE.data != null && UE.data.weaponId == 236)
        {
            return;
        }

        // Every CameraTarget component in the scene is removed before the player HUD is created.
        foreach (CameraTarget item in FindObjectsOfType<CameraTarget>())
        {
            Destroy(item);
        }

        // A fresh HUD is instantiated on each takeover from the Resources path Prefabs/HUD.
        GameObject HUD = Instantiate(Resources.Load<GameObject>("Prefabs/HUD"));

        CustomUnit cu = unitComponent.GetComponent<CustomUnit>();

        SerializableColor[] helmetColors = UE.data.helmetColors;
        SerializableColor[] chestArmor = UE.data.chestPlateColors;
        SerializableColor[] armorArms = UE.data.armPlateColors;
        SerializableColor[] armorLowerArms = UE.data.lowerArmPlateColors;
        SerializableColor[] armorLegs = UE.data.legPlateColors;
        SerializableColor[] armorLowerLegs = UE.data.lowerLegPlateColors;

        SerializableColor[] bodyClothingColors = null;
        SerializableColor[] legClothingColors = null;
        SerializableColor[] feetClothingColors = null;

        UnitEquipment.UnitEquipmentData.FaceEquipment[] faceEquipments = null;

        // A CustomUnit with data supplies its own clothing colors; otherwise the equipment data's
        // colors are used only when the matching custom flag is set, else null.
        bodyClothingColors = cu == null || cu.data == null ? (UE.data.customBodyClothingColor ? UE.data.bcColors : null) : cu.data.bcColors;
        legClothingColors = cu == null || cu.data == null ? (UE.data.customLegClothingColor ? UE.data.lcColors : null) : cu.data.lcColors;
        feetClothingColors = cu == null || cu.data == null ? (UE.data.customFeetClothingColor ? UE.data.fcColors : null) : cu.data.fcColors;

        // Face equipment carries over only for custom units with a non-empty list; other units get
        // null.
        if(cu != null)
        {
            if(UE.data.faceEquipments != null && UE.data.faceEquipments.Length > 0)
            {
                faceEquipments = UE.data.faceEquipments;
            }
        }

        // The copy is built from the original's equipment ids and armor colors, and the remaining
        // slots receive fixed -1, 0 and empty tuple values.
        GameObject copiedUnit =
            Armorizer.CreatePlayer(unitComponent.unitType, new EquipmentPanel.EquipmentPanelData(
                                                          -1,
                                                                                  -1,
                                                                                    -1,
                                                                                     -1,
                                                                   UE.data.helmetId,
                                                                   UE.data.chestPlateId,
                                                                    UE.data.armPlateId,
                                                              UE.data.lowerArmPlateId,
                                                                    UE.data.legPlateId,
                                                              UE.data.lowerLegPlateId,
                                                             UE.data.bodyClothingId,
                                                                  UE.data.legClothingId,
                                                                 UE.data.feetClothingId,
                                                                      UE.data.useHorse,
                                                                  UE.data.useElephant,
                                                                                  0,
                                                                                 -1,
                                                                   new Tuple<int, int, int, int, int, int>(),
                                                                  new Tuple<int, int, int, int, int, int>(),
                                                                  new Tuple<int, int, int, int, int, int>(),
                                                                 new Tuple<int, int, int, int, int, int>(),
                                                                   bodyClothingColors,
                                                                    legClothingColors,
                                                                   feetClothingColors,
                                                               UE.data.gloveClothingId,
                                                               UE.data.gcColors,
                                                           UE.data.backpackClothingId,
                                                           UE.data.bpColors, -1, -1, helmetColors, chestArmor, armorArms, armorLowerArms, armorLegs, armorLowerLegs, faceEquipments));
        // Placed where the original stands and facing the same way.
        copiedUnit.transform.position = unitComponent.transform.position;
        copiedUnit.transform.rotation = unitComponent.transform.rotation;
        
        if(cu != null)
        {
            // The copy shares the original's CustomUnit data; Invoke with delay 0 schedules Awake
            // by name rather than calling it at once.
            copiedUnit.AddComponent<CustomUnit>().data = cu.data;
            copiedUnit.GetComponent<CustomUnit>().Invoke("Awake", 0);
        }

        // A mount spawned as a child of the copy is moved to the scene root and registered as the
        // movement controller's current animal.
        Animal animal = copiedUnit.GetComponentInFirstChildRow<Animal>();
        if (animal != null)
        {
            animal.transform.SetParent(null);
            copiedUnit.GetComponent<CharacterMovementController>().CurrentAnimal = animal;
        }

        // A siege weapon the original AI was using is detached, handed to the copy's movement
        // controller and given the copy as its control unit.
        AI unitAI = unit.GetComponent<AI>();
        if (unitAI != null && unitAI.siegeWeaponTransform != null)
        {
            SiegeWeapon sw = unitAI.siegeWeaponTransform.GetComponentInFirstChildRow<SiegeWeapon>();
            if (sw != null)
            {
                sw.transform.SetParent(null);
                copiedUnit.GetComponent<CharacterMovementController>().currentSiegeWeapon = sw;
                sw.controlUnit = copiedUnit.GetComponent<Unit>();
            }
        }

        CharacterAnimationHelper anim = copiedUnit.GetComponent<CharacterAnimationHelper>();
        // Get weapon from soldier
        Weapon tempWeapon = unitComponent.GetComponentInChildren<Weapon>();
        // The original's own Weapon and Shield components are handed to the copy's animation
        // helper.
        if (tempWeapon != null)
        {
            anim.PickUpWeapon(tempWeapon);
        }
        Shield tempShield = unitComponent.GetComponentInChildren<Shield>();
        if (tempShield != null)
        {
            anim.PickupShield(tempShield);
        }

        // Free-fly and RTS camera controllers are removed so they no longer drive the main camera.
        if (Camera.main.GetComponent<SmoothFlyCamera>() != null)
        {
            Destroy(Camera.main.GetComponent<SmoothFlyCamera>());
        }

        if (Camera.main.GetComponent<RTSCamera>() != null)
        {
            Destroy(Camera.main.GetComponent<RTSCamera>());
        }

        HUD.GetComponent<HUD>().SetPlayer(copiedUnit);

        copiedUnit.GetComponent<CharacterHelpComponent>().UpdateHud(copiedUnit.GetComponent<CharacterHelpComponent>().currentModernWeapon, copiedUnit.GetComponent<CharacterWeaponTracker>().support);
        // Registers the copy as a unit, makes it the end-game panel's player, then sets the
        // manager's unit amount to one.
        UnitManagerV2.Instance.AddUnit(copiedUnit.GetComponent<Unit>());

        EndGamePanel.Instance.player = copiedUnit.GetComponent<Unit>();

        UnitManagerV2.Instance.SetUnitAmountToOne();
        // When UnitManagerV2 reports all units added, destroyNow is raised, and Update destroys
        // the originals and this object.
        UnitManagerV2.Instance.OnAllUnitsHaveBeenAdded += () =>
        {
            destroyNow = true;
        };

        playerControl = true;
        destroyTarget = unit;
        // The second target is the original AI's animal GameObject, or null when there is no AI or
        // no animal.
        destroyTarget2 = unit.GetComponent<AI>() != null ? (unit.GetComponent<AI>().animal != null ? unit.GetComponent<AI>().animal.gameObject : null) : null;


        // The originals are only deactivated here; Update destroys them later.
        unit.gameObject.SetActive(false);
        if (destroyTarget2 != null) destroyTarget2.SetActive(false);

        // The controlled copy's death sends the end-game panel back to spectating.
        copiedUnit.GetComponent<HealthComponent>().onKill += () =>
        {
            EndGamePanel.Instance.Spectate();
        };
        // Only the first child is removed, so this component stays alive for the deferred
        // destruction in Update.
        Destroy(gameObject.transform.GetChild(0).gameObject);

    }
}
