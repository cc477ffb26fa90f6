/*
 * Reads input each frame and turns it into driving a vehicle, turning and pushing a siege weapon,
 * or moving the character itself through its CharacterController, or by setting the transform
 * directly when the controller is missing or disabled. When nothing is being controlled, Update
 * does several things: it passes equipment keys to the animation helpers, turns the character by
 * mouse X, and counts down water time toward a forced kill. It also picks the vertical speed from
 * ladder, jump or gravity, in that order. Each mount setter recomputes CurrentInteractableHc.
 * Freeze stops Update until UnFreeze. Ladder and water triggers must call InteractLadder,
 * IsInWater and IsNotInWater. The step stored in LastMovementStep is reused by OnCollisionStay to
 * push AI agents by the same amount.
 */
using System.Collections.Generic;
using UnityEngine;

// The player's character: walks, runs, jumps, swims, climbs ladders, fights, shoots, throws and picks up by input, or
// steers what it controls (vehicle, siege weapon; the air vehicles have their own player controllers)
public class CharacterMovementController : MonoBehaviour
{
    /// <summary>
    /// Set by the controller that woke last; OnDestroy clears it only while it still points at that
    /// same controller.
    /// </summary>
    public static CharacterMovementController Instance { get; private set; }

    /// <summary>
    /// Base movement in units per second; it also divides an animal's speed to scale movement while
    /// riding.
    /// </summary>
    public float speed = 4f;
    /// <summary>
    /// Applied only while sprinting forward out of water.
    /// </summary>
    public float runSpeedMultiplier = 1.8f;
    /// <summary>
    /// Starting upward velocity of a jump, not a force; gravity lowers it every airborne frame.
    /// </summary>
    public float jumpForce = 5f;
    /// <summary>
    /// Vertical units per second for each unit of the vertical axis while on a ladder.
    /// </summary>
    public float climbSpeed = 2.5f;

    [HideInInspector] public SiegeWeapon currentSiegeWeapon;
    [HideInInspector] public PlayerHungerThirstController hungerThirstController;
    [HideInInspector] public bool hasNightVisionDevice;
    [HideInInspector] public CharacterUnarmedController unarmedController;
    // The AIs' movement agents by their game object's instance id: the player pushes them aside
    [HideInInspector] public Dictionary<int, LandMovementAgent> collisionData;

    private Animal currentAnimal;
    private Vehicle currentVehicle;
    private Helicopter currentHelicopter;
    private WarPlane currentWarPlane;
    private Ship currentShip;

    private CharacterController cc;
    private Animator an;
    private CharacterAnimationPolisher animPolisher;
    private HealthComponent hc;
    private CharacterHelpComponent helpComponent;
    private CharacterAnimationHelper animationHelper;
    private AnimationHelper gunHelper;
    private CharacterWeaponTracker weaponTracker;
    private CharacterInteractionManager interactionManager;
    private bool frozen;
    private bool canSwim = true;
    /// <summary>
    /// Kept between frames so gravity accumulates while airborne.
    /// </summary>
    private float verticalVelocity;
    /// <summary>
    /// Counts down in Update; ladder mode lasts while it stays above zero.
    /// </summary>
    private float ladderTimer;

    /// <summary>
    /// Each mount setter calls MountChanged, so CurrentInteractableHc always follows whichever
    /// mount is set.
    /// </summary>
    public Animal CurrentAnimal { get { return currentAnimal; } set { currentAnimal = value; MountChanged(); } }
    public Vehicle CurrentVehicle { get { return currentVehicle; } set { currentVehicle = value; MountChanged(); } }
    public Helicopter CurrentHelicopter { get { return currentHelicopter; } set { currentHelicopter = value; MountChanged(); } }
    public WarPlane CurrentWarPlane { get { return currentWarPlane; } set { currentWarPlane = value; MountChanged(); } }
    public Ship CurrentShip { get { return currentShip; } set { currentShip = value; MountChanged(); } }
    // Health of the animal or vehicle the player uses
    public HealthComponent CurrentInteractableHc { get; private set; }

    public NoiseController Nc { get; private set; }
    // Horizontal movement of the last frame, divided by speed
    public Vector3 LastMovementStep { get; private set; }
    public bool IsRunning { get; private set; }
    public bool InWater { get; private set; }
    /// <summary>
    /// SwimTime is the allowance; SwimTimer holds the seconds left and is refilled from it.
    /// </summary>
    public float SwimTime { get; private set; } = 30f;
    public float SwimTimer { get; private set; } = 30f;

    private void Awake()
    {
        Instance = this;
        cc = gameObject.GetComponent<CharacterController>();
        an = gameObject.GetComponent<Animator>();
        animPolisher = gameObject.GetComponent<CharacterAnimationPolisher>();
        hc = gameObject.GetComponent<HealthComponent>();
        helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
        animationHelper = gameObject.GetComponent<CharacterAnimationHelper>();
        gunHelper = gameObject.GetComponent<AnimationHelper>();
        weaponTracker = gameObject.GetComponent<CharacterWeaponTracker>();
        interactionManager = gameObject.GetComponent<CharacterInteractionManager>();
        unarmedController = gameObject.GetComponent<CharacterUnarmedController>();
        // Added when missing, so Nc is never null after Awake.
        Nc = gameObject.GetComponent<NoiseController>();
        if (Nc == null)
            Nc = gameObject.AddComponent<NoiseController>();
    }

    private void OnDestroy()
    {
        // Another controller may have woken later and taken Instance; that registration is left in
        // place.
        if (Instance == this)
            Instance = null;
    }

    private void MountChanged()
    {
        // Checks in the order animal, vehicle, helicopter, war plane, ship, so with both an animal
        // and a vehicle set the animal's health is used; Unity's null comparison also treats
        // destroyed mounts as absent.
        Component mount = currentAnimal;
        if (mount == null) mount = currentVehicle;
        if (mount == null) mount = currentHelicopter;
        if (mount == null) mount = currentWarPlane;
        if (mount == null) mount = currentShip;
        CurrentInteractableHc = mount != null ? mount.GetComponent<HealthComponent>() : null;
    }

    public void Freeze()
    {
        frozen = true;
        // Walking state 0 also clears LastMovementStep and IsRunning, so a frozen player neither
        // animates walking nor pushes agents.
        SetMovement(0f, 0f, 0f, 0);
    }

    public void UnFreeze()
    {
        frozen = false;
    }

    // canSwim false: the player drowns in water; swimTime: seconds the player can stay in water
    public void SetSwimSettings(bool canSwim, float swimTime)
    {
        this.canSwim = canSwim;
        SwimTime = swimTime;
        // Starting over with the full allowance.
        SwimTimer = swimTime;
    }

    public void IsInWater()
    {
        InWater = true;
    }

    public void IsNotInWater()
    {
        InWater = false;
        // Leaving the water refills the whole allowance, whatever was used.
        SwimTimer = SwimTime;
    }

    // Called each physics frame while the player stands in a ladder's trigger
    public void InteractLadder()
    {
        // Each call refreshes 0.1 s, so ladder mode ends about 0.1 s after the calls stop.
        ladderTimer = 0.1f;
    }

    private void Update()
    {
        // Everything below, including the night vision toggle and turning, is skipped while
        // frozen.
        if (frozen)
            return;

        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");

        // Placed before the mount checks, so the toggle works while driving or flying too.
        if (hasNightVisionDevice && Input.GetKeyDown(InputControls.Current.headDeviceKey.code) && Camera.main != null)
        {
            CameraImageEffects effects = Camera.main.GetComponent<CameraImageEffects>();
            if (effects != null)
                effects.EnableNightVision = !effects.EnableNightVision;
        }

        if (currentVehicle != null)
        {
            // The vehicle receives the raw axes, and the character itself does not move.
            currentVehicle.Move(v, h);
            return;
        }
        if (currentHelicopter != null || currentWarPlane != null || currentShip != null)
            return;

        // Horizontal input turns the weapon at rotateSpeed × 10 degrees per second per axis unit,
        // and vertical input moves it along its own forward. Equipment keys, mouse turning and
        // swimming are all skipped.
        if (currentSiegeWeapon != null)
        {
            if (currentSiegeWeapon.canRotate)
                currentSiegeWeapon.Rotate(new Vector3(0f, h * currentSiegeWeapon.rotateSpeed * 10f * Time.deltaTime, 0f));
            if (currentSiegeWeapon.canMove && v != 0f)
            {
                currentSiegeWeapon.MoveRelative(currentSiegeWeapon.transform.forward * (v * currentSiegeWeapon.speed * Time.deltaTime));
                currentSiegeWeapon.MoveAxis();
            }
            return;
        }

        // UseEquipmentKeys reads helpComponent.currentModernWeapon, so it runs only when that
        // component exists.
        if (helpComponent != null)
            UseEquipmentKeys();

        // Mouse X is not scaled by deltaTime, so the yaw is degrees per frame taken straight from
        // the axis.
        float yaw = Input.GetAxis("Mouse X") * Settings.mouseSensitivity;
        transform.Rotate(0f, yaw, 0f);

        if (InWater)
        {
            // With canSwim false the kill happens on the first frame in water. Otherwise it comes
            // once SwimTime seconds have passed, for example 30 s by default.
            SwimTimer -= Time.deltaTime;
            if ((!canSwim || SwimTimer <= 0f) && hc != null)
            {
                SwimTimer = 0f;
                hc.ForceKill();
                return;
            }
        }

        Vector3 direction = transform.right * h + transform.forward * v;
        // Input (1, 1) has length √2 and is cut to 1 so diagonals are not faster; a smaller analog
        // input keeps its length.
        if (direction.sqrMagnitude > 1f)
            direction.Normalize();
        bool moving = direction != Vector3.zero;

        // Running needs movement, positive vertical input, no water and the sprint key held.
        IsRunning = moving && v > 0f && !InWater && Input.GetKey(InputControls.Current.sprintKey.code);
        float factor = IsRunning ? runSpeedMultiplier : 1f;
        if (InWater)
            factor *= 0.5f;
        // speed > 0 avoids a division by zero. With speed 4 and an animal speed of 8 the factor
        // doubles, so walking on the animal moves at 8.
        if (currentAnimal != null && speed > 0f)
            factor *= currentAnimal.speed / speed;

        // Without an enabled controller there is no grounding or gravity: the branch below then
        // sets vertical velocity to 0.
        bool useCc = cc != null && cc.enabled;
        if (ladderTimer > 0f)
        {
            // On a ladder the vertical axis becomes climbing speed and forward motion is dropped,
            // leaving only sideways movement; jumping and gravity do not apply.
            ladderTimer -= Time.deltaTime;
            verticalVelocity = v * climbSpeed;
            direction = transform.right * h;
        }
        else if (!useCc || cc.isGrounded || InWater)
        {
            // Jumping needs an enabled, grounded controller, no water and no animal; GetKeyDown
            // makes it a single-frame impulse.
            if (useCc && !InWater && currentAnimal == null && Input.GetKeyDown(InputControls.Current.jumpKey.code))
                verticalVelocity = jumpForce;
            else
                verticalVelocity = useCc && !InWater ? -1f : 0f; // keeps the controller on the ground
        }
        else
        {
            // Airborne frames add gravity. With jumpForce 5 and gravity −9.81, vertical speed is
            // about 0.1 after half a second.
            verticalVelocity += Physics.gravity.y * Time.deltaTime;
        }

        // Holds the horizontal step without speed. A full forward walk at 60 fps gives 1/60 ≈
        // 0.0167, which becomes about 0.067 units after multiplying by speed 4.
        LastMovementStep = direction * (factor * Time.deltaTime);
        Vector3 motion = LastMovementStep * speed + Vector3.up * (verticalVelocity * Time.deltaTime);
        if (useCc)
            cc.Move(motion);
        else
            transform.position += motion;

        // Walking state 0 is idle, 1 is walking and 2 is running.
        SetMovement(h, v, yaw, !moving ? 0 : IsRunning ? 2 : 1);
    }

    // Pick-ups, weapon choice, throws, shots and reloads, melee attacks and defence by the player's keys
    private void UseEquipmentKeys()
    {
        InputControls controls = InputControls.Current;
        // A pick-up needs both the key press and a selection from the interaction manager.
        if (Input.GetKeyDown(controls.interactKey.code) && interactionManager.SelectedReceivable != null)
            Receive(interactionManager.SelectedReceivable);

        // The four weapon keys map to equipment slots 1 to 4.
        KeyCode[] weaponKeys = { controls.weapon1Key.code, controls.weapon2Key.code, controls.weapon3Key.code, controls.weapon4Key.code };
        for (int i = 0; i < weaponKeys.Length; i++)
            if (Input.GetKeyDown(weaponKeys[i]))
                animationHelper.UseEquipment(i + 1);

        if (Input.GetKeyDown(controls.equipmentKey.code))
            animationHelper.ThrowGrenade();
        // The throw key throws the held support item when there is one, and the current weapon
        // otherwise.
        if (Input.GetKeyDown(controls.throwKey.code))
        {
            if (weaponTracker.support != null)
                animationHelper.ThrowGrenade();
            else
                animationHelper.ThrowCurrentWeapon();
        }

        // With a modern weapon, holding attack shoots and releasing it stops. Reload triggers on
        // key down. The return skips defending and melee.
        if (helpComponent.currentModernWeapon != null)
        {
            int layer = helpComponent.GetCurrentWeaponLayer();
            if (Input.GetKey(controls.attackKey.code))
                gunHelper.Shoot(layer);
            else
                gunHelper.StopShooting();
            if (Input.GetKeyDown(controls.reloadKey.code))
                gunHelper.Reload(layer);
            return;
        }

        // Defend follows the held key every frame. Only one melee attack starts per frame, checked
        // in this order: attack key (its direction chosen by the secondary key), then stab key or
        // wheel up, then top key or wheel down.
        animationHelper.Defend(Input.GetKey(controls.defendKey.code));
        float wheel = Input.GetAxis("Mouse ScrollWheel");
        if (Input.GetKeyDown(controls.attackKey.code))
            animationHelper.Attack(Input.GetKey(controls.secondaryAttackKey.code) ? CharacterAnimationHelper.AttackType.LeftToRight : CharacterAnimationHelper.AttackType.RightToLeft);
        else if (Input.GetKeyDown(controls.stabAttackKey.code) || wheel > 0f)
            animationHelper.Attack(CharacterAnimationHelper.AttackType.Stab);
        else if (Input.GetKeyDown(controls.topAttackKey.code) || wheel < 0f)
            animationHelper.Attack(CharacterAnimationHelper.AttackType.TopToBottom);
    }

    // What the interaction manager selected: weapon, shield or support equipment taken in hand, an airdrop package opened
    private void Receive(IReceivableObject receivable)
    {
        GameObject item = receivable.GetGameObject();
        // Types not listed here do nothing.
        switch (receivable.GetReceivableObjectType())
        {
            case IReceivableObjectType.AncientWeapon:
            case IReceivableObjectType.ModernWeapon:
                animationHelper.PickUpWeapon(item.GetComponent<Weapon>());
                break;
            case IReceivableObjectType.Shield:
                animationHelper.PickupShield(item.GetComponent<Shield>());
                break;
            case IReceivableObjectType.SupportEquipment:
                animationHelper.PickupSupport(item.GetComponent<SupportEquipment>());
                break;
            case IReceivableObjectType.InvokeInteract:
                item.GetComponent<AirdropPackage>().Interact();
                break;
        }
    }

    private void SetMovement(float h, float v, float yaw, int walkingState)
    {
        // Idle clears the step, so OnCollisionStay pushes nothing while standing.
        if (walkingState == 0)
        {
            LastMovementStep = Vector3.zero;
            IsRunning = false;
        }
        if (an != null)
            an.SetInteger("WalkingState", walkingState);
        if (animPolisher != null)
            animPolisher.SetMovementData(h * speed, v * speed, h, v, yaw, Mathf.Clamp(yaw, -1f, 1f), walkingState * 0.5f);
    }

    private void OnCollisionStay(Collision col)
    {
        LandMovementAgent agent;
        // Only agents registered in collisionData under the colliding object's instance id are
        // pushed. Each is moved by the player's own last step times speed.
        if (collisionData != null && col.gameObject != null && collisionData.TryGetValue(col.gameObject.GetInstanceID(), out agent) && agent != null)
            agent.Move(LastMovementStep * speed);
    }
}
