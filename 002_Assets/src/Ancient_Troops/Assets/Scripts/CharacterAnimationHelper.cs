/*
 * Equips and switches a character's weapons, shields and support items, and drives the matching
 * Animator layers and attack states. Items move between the CharacterWeaponTracker's storage (four
 * weapon slots, a shield slot and a support slot) and the hand bones from AnimationHelper.
 * CharacterHelpComponent records what is in each hand and which weapon family is active.
 * PickUpWeapon is the hub: UseEquipment calls it to switch slots, it calls itself after filling a
 * free slot, and it ends by activating the Animator layer for the new weapon. Melee attacks chain
 * through nextAttackType and lastAttackType, which AttackFinished consumes once a swing has
 * played.
 */
using UnityEngine;

public class CharacterAnimationHelper : MonoBehaviour
{
    private Animator anim;
    private AnimationHelper animHelper;
    private CharacterHelpComponent helpComponent;
    private CharacterWeaponTracker weaponTracker;

    /// <summary>
    /// Looked up only for the player, under Armature/Middle. ThrowSupport aims the throw along its
    /// negative right axis.
    /// </summary>
    private Transform middleBone;

    private Unit unit;

    /// <summary>
    /// Set at the end of Start. PickUpWeapon, PickupShield, PickupSupport and ActivateLayer check
    /// it and call Start first, so they work before Unity has run Start; Start returns at once on
    /// later calls.
    /// </summary>
    private bool init = false;

    /// <summary>
    /// The Animator layer last passed to ActivateLayer, -1 until then. Play, CrossFade and the
    /// attack-state check use it, and Attack skips its combo check while it is -1.
    /// </summary>
    private int currentLayer = -1;

    public delegate void SelectedWeaponChanged();
    public event SelectedWeaponChanged onSelectedWeaponChanged;

    public enum AttackType
    {
        None,
        RightToLeft,
        LeftToRight,
        Stab,
        TopToBottom,
        Riding_Right,
        Riding_Left
    }

    /// <summary>
    /// A follow-up swing queued while an attack is still playing. AttackFinished plays it and
    /// resets this to None.
    /// </summary>
    private AttackType nextAttackType = AttackType.None;
    /// <summary>
    /// The swing most recently started. Attack will not queue the same type again, and
    /// AttackFinished clears this back to None after a delay.
    /// </summary>
    private AttackType lastAttackType = AttackType.None;

    void Start()
    {
        if (init) return;

        anim = this.gameObject.GetComponent<Animator>();
        animHelper = this.gameObject.GetComponent<AnimationHelper>();
        helpComponent = this.gameObject.GetComponent<CharacterHelpComponent>();
        weaponTracker = this.gameObject.GetComponent<CharacterWeaponTracker>();
        unit = this.gameObject.GetComponent<Unit>();
        // Other characters keep middleBone null.
        if (helpComponent.isPlayer)
            middleBone = this.transform.Find("Armature").Find("Middle").transform;

        init = true;
    }

    /// <summary>
    /// Puts the weapon in the right hand. A weapon already in a slot is simply drawn. A new one
    /// goes into the first free slot and the method calls itself; if every slot is full, it takes
    /// the slot of the weapon in hand, which is reset. The method then sets the weapon-family
    /// fields, physics, local pose and Animator layer.
    /// </summary>
    public void PickUpWeapon(Weapon weapon)
    {
        if (!init) Start();

        if (helpComponent.isPlayer)
        {
            // A shotgun reload can be interrupted, so it is cancelled here, before the isReloading
            // check below. Any other reload still blocks the switch for the player.
            if (helpComponent.currentModernWeapon != null && helpComponent.currentModernWeapon.animType == ModernWeapon.AnimType.Shotgun)
                animHelper.CancelShotgunReload();

            if (animHelper.isReloading) return;
        }

        // The null check comes after the reload handling, so a null weapon still cancels a
        // player's shotgun reload.
        if (weapon == null) return;

        weapon.CancelWeaponDestroyDelayed();

        if (helpComponent.isPlayer)
        {
            if (animHelper.recoilAnimation.IsPlaying)
            {
                animHelper.recoilAnimation.ForceStop();
            }
        }

        // If the weapon is already stored, every stowed weapon goes back to its rest position, and
        // then the others are placed according to which one is drawn. The drawn weapon is
        // reparented to the hand further down, which overrides any rest position given to it here.
        if (weapon == weaponTracker.primaryWeapon || weapon == weaponTracker.secondaryWeapon || weapon == weaponTracker.tertiaryWeapon || weapon == weaponTracker.quaternaryWeapon)
        {
            SetWeaponsToOriginalRestPos();

            if (weapon == weaponTracker.primaryWeapon)
            {
                weaponTracker.SetToSecondaryRestPos(weaponTracker.primaryWeapon);
            }
            else if (weapon == weaponTracker.secondaryWeapon)
            {
                weaponTracker.SetToSecondaryRestPos(weaponTracker.primaryWeapon);
            }
            else if (weapon == weaponTracker.tertiaryWeapon)
            {
                // SetWeaponsToOriginalRestPos puts the tertiary weapon in backpack slot 0. While
                // the tertiary is drawn, the primary takes that slot; without a backpack, the
                // weapon in hand is reset instead.
                if (weaponTracker.backpack != null)
                {
                    weaponTracker.backpack.SetWeaponTo(weaponTracker.primaryWeapon, 0);
                }
                else if (helpComponent.GetCurrentWeapon() != null)
                {
                    helpComponent.GetCurrentWeapon().ResetWeapon();
                }
            }
            else if (weapon == weaponTracker.quaternaryWeapon)
            {
                // Same as the tertiary case, with the quaternary weapon and backpack slot 1.
                if (weaponTracker.backpack != null)
                {
                    weaponTracker.backpack.SetWeaponTo(weaponTracker.primaryWeapon, 1);
                }
                else if (helpComponent.GetCurrentWeapon() != null)
                {
                    helpComponent.GetCurrentWeapon().ResetWeapon();
                }
            }

        }
        else
        {
            // The first free slot wins, in the order primary, secondary, tertiary, quaternary. The
            // last two exist only when the backpack has at least one or two weaponSlots. Example:
            // with the primary taken, no backpack and the secondary empty, the weapon goes to the
            // secondary slot.
            if (IsAnySlotFree())
            {
                if (weaponTracker.primaryWeapon == null)
                    weaponTracker.primaryWeapon = weapon;
                else if (weaponTracker.secondaryWeapon == null)
                    weaponTracker.secondaryWeapon = weapon;
                else if (HasTertiaryWeaponSlot() && weaponTracker.tertiaryWeapon == null)
                    weaponTracker.tertiaryWeapon = weapon;
                else if (HasQuaternaryWeaponSlot() && weaponTracker.quaternaryWeapon == null)
                    weaponTracker.quaternaryWeapon = weapon;

                // The weapon now sits in a slot, so the recursive call takes the already-owned
                // branch. Returning afterwards stops the rest of this method from running a second
                // time.
                PickUpWeapon(weapon);
                return;
            }

            // If all slots are full, the new weapon replaces the slot of the weapon in hand, and
            // the old weapon is reset. If the held weapon is in no slot (index -1), no slot
            // changes, but it is still reset. If nothing is in hand, the new weapon is equipped
            // without being stored in any slot.
            if (helpComponent.GetCurrentWeapon() != null)
            {
                int index = GetCurrentWeaponIndex();
                switch (index)
                {
                    case 0:
                        weaponTracker.primaryWeapon = weapon;
                        break;
                    case 1:
                        weaponTracker.secondaryWeapon = weapon;
                        break;
                    case 2:
                        weaponTracker.tertiaryWeapon = weapon;
                        break;
                    case 3:
                        weaponTracker.quaternaryWeapon = weapon;
                        break;
                }
                helpComponent.GetCurrentWeapon().ResetWeapon();
            }
        }

        if (helpComponent.isPlayer)
        {
            weapon.isPlayerWeapon = true;
        }

        // A weapon that forbids shields takes the shield off the left hand before it is equipped.
        if (!weapon.allowShield)
        {
            DropShield();
        }

        weapon.transform.SetParent(animHelper.rightHand_end);

        Rigidbody rb;
        // Exactly one of the three current-weapon fields is left non-null. isAncientWeapon is
        // checked before isAdvancedWeapon, and anything else is cast to ModernWeapon.
        if (weapon.isAncientWeapon)
        {
            helpComponent.currentAncientWeapon = (AncientWeapon)weapon;
            helpComponent.currentModernWeapon = null;
            helpComponent.currentAdvancedWeapon = null;

            // Strength is 1 when the character has no StrengthData component.
            float userStrength = 1;
            StrengthData sd = this.gameObject.GetComponent<StrengthData>();
            if (sd != null)
                userStrength = sd.Strength;

            ((AncientWeapon)weapon).userStrength = userStrength;
        }
        else if (weapon.isAdvancedWeapon)
        {
            helpComponent.currentAdvancedWeapon = (AdvancedWeapon)weapon;
            helpComponent.currentModernWeapon = null;
            helpComponent.currentAncientWeapon = null;
        }
        else
        {
            helpComponent.currentModernWeapon = (ModernWeapon)weapon;
            helpComponent.currentAncientWeapon = null;
            helpComponent.currentAdvancedWeapon = null;
        }

        rb = weapon.GetComponent<Rigidbody>();
        // Ancient weapons stay non-kinematic, with gravity and continuous collision detection, but
        // every axis is frozen, so physics does not move them while they still collide. They also
        // take Nc from CharacterMovementController for the player, or from AI otherwise, so one of
        // those components must exist. Other weapons become kinematic and follow the hand.
        if (weapon.isAncientWeapon)
        {
            rb.isKinematic = false;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.constraints = RigidbodyConstraints.FreezeAll;
            rb.useGravity = true;
            ((AncientWeapon)weapon).nc = helpComponent.isPlayer ? this.gameObject.GetComponent<CharacterMovementController>().Nc : this.gameObject.GetComponent<AI>().Nc;
        }
        else
        {
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rb.isKinematic = true;
            rb.useGravity = false;
        }

        // The pose relative to the hand comes from the weapon's defaults. RifleDefault and
        // PistolDefault modern weapons then use the shared static rotation, while Custom keeps
        // defaultRotation.
        weapon.transform.localPosition = weapon.defaultPosition;
        weapon.transform.localRotation = Quaternion.Euler(weapon.defaultRotation);
        if (weapon is ModernWeapon)
        {
            if (((ModernWeapon)weapon).rotType != ModernWeapon.PositionType.Custom)
            {
                switch (((ModernWeapon)weapon).rotType)
                {
                    case ModernWeapon.PositionType.Custom:
                        break;
                    case ModernWeapon.PositionType.RifleDefault:
                        weapon.transform.localRotation = ModernWeapon.defaultRifleRotation;
                        break;
                    case ModernWeapon.PositionType.PistolDefault:
                        weapon.transform.localRotation = ModernWeapon.defaultPistolRotation;
                        break;

                    default:
                        print("Missing switch label!");
                        break;
                }
            }
        }

        // Runs after the current-weapon fields above are updated. It sets the layer weights for
        // the layer helpComponent reports.
        ActivateLayer(helpComponent.GetCurrentWeaponLayer());
        weapon.deactivated = false;

        if (unit != null)
            weapon.ownerType = unit.unitType;

        weapon.lastOwner = transform;

        if (helpComponent.isPlayer)
        {
            // This is an exact type match, so subclasses of ModernWeapon skip turning on the
            // modification.
            if (weapon.GetType() == typeof(ModernWeapon) && ((ModernWeapon)weapon).currentWeaponModification != null)
                ((ModernWeapon)weapon).currentWeaponModification.TurnOn();

            if (weapon.GetComponent<Lightsaber>() != null) weapon.GetComponent<Lightsaber>().TurnOn();

            // Only the player updates the HUD and raises onSelectedWeaponChanged.
            helpComponent.UpdateHud(helpComponent.currentModernWeapon, weaponTracker.support);

            if (onSelectedWeaponChanged != null)
                onSelectedWeaponChanged();
        }
    }

    /// <summary>
    /// Any shield already in the left hand is dropped first (stored or reset by DropShield), and
    /// then the new shield is parented to the left hand as a kinematic body. If the weapon in hand
    /// forbids shields, the new shield is dropped straight away. It is then stored at the shield
    /// rest position if the tracker's shield slot is empty or already holds it.
    /// </summary>
    public void PickupShield(Shield shield)
    {
        if (!init) Start();

        shield.CancelShieldDestroyDelayed();

        DropShield();
        helpComponent.leftHandItem = shield.gameObject;
        shield.transform.SetParent(animHelper.leftHand_end);
        shield.transform.localPosition = shield.defaultPosition;
        shield.transform.localRotation = Quaternion.Euler(shield.defaultRotation);
        Rigidbody rb = shield.GetComponent<Rigidbody>();
        rb.useGravity = false;
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rb.isKinematic = true;

        if (helpComponent.GetCurrentWeapon() != null && !helpComponent.GetCurrentWeapon().allowShield)
        {
            DropShield();
        }
    }

    /// <summary>
    /// Does nothing unless the left hand holds a Shield. The tracker's own shield is moved to the
    /// shield rest position. If the tracker has no shield, this one is adopted and moved there. A
    /// different shield, or any shield when resetShield is true, is reset instead. In each of these
    /// cases leftHandItem is cleared.
    /// </summary>
    public void DropShield(bool resetShield = false)
    {
        if (helpComponent.leftHandItem == null || helpComponent.leftHandItem.GetComponent<Shield>() == null) return;

        Shield shield = helpComponent.leftHandItem.GetComponent<Shield>();

        if (weaponTracker.shield == shield && !resetShield)
        {
            weaponTracker.SetToShieldRestPos(shield);
        }
        else if (weaponTracker.shield == null && !resetShield)
        {
            weaponTracker.shield = shield;
            weaponTracker.SetToShieldRestPos(shield);
        }
        else
        {
            shield.ResetShield();
        }

        helpComponent.leftHandItem = null;


    }

    /// <summary>
    /// A different support item already stored is reset and replaced. Picking up the stored one
    /// again just puts it back at the support rest position.
    /// </summary>
    public void PickupSupport(SupportEquipment support)
    {
        if (!init) Start();

        if (weaponTracker.support != null && weaponTracker.support != support)
        {
            weaponTracker.support.ResetSupport();
            weaponTracker.support = null;
        }

        weaponTracker.support = support;

        weaponTracker.SetToSupportRestPos(weaponTracker.support);

        if (helpComponent.isPlayer)
        {
            helpComponent.UpdateHud(helpComponent.currentModernWeapon, weaponTracker.support);
        }
    }

    /// <summary>
    /// Draws the weapon in slot n (1 to 4, primary to quaternary) and takes the stored shield again
    /// if that weapon allows one. Any other n only cancels a shotgun reload. The player cannot
    /// switch while the left hand holds something other than a shield, or while reloading.
    /// </summary>
    public void UseEquipment(int n)
    {
        if (helpComponent.isPlayer)
        {
            if (helpComponent.leftHandItem != null && helpComponent.leftHandItem.GetComponent<Shield>() == null) return;
            if (animHelper.isReloading) return;

            if (animHelper.recoilAnimation.IsPlaying)
            {
                animHelper.recoilAnimation.ForceStop();
            }
        }

        // This runs for every caller. PickUpWeapon cancels only a player's shotgun reload.
        animHelper.CancelShotgunReload();

        switch (n)
        {
            case 1:
                if (weaponTracker.primaryWeapon != null)
                {
                    PickUpWeapon(weaponTracker.primaryWeapon);
                    if (weaponTracker.primaryWeapon.allowShield && weaponTracker.shield != null)
                        PickupShield(weaponTracker.shield);
                }
                break;
            case 2:
                if (weaponTracker.secondaryWeapon != null)
                {
                    PickUpWeapon(weaponTracker.secondaryWeapon);
                    if (weaponTracker.secondaryWeapon.allowShield && weaponTracker.shield != null)
                        PickupShield(weaponTracker.shield);
                }
                break;
            case 3:
                if (weaponTracker.tertiaryWeapon != null)
                {
                    PickUpWeapon(weaponTracker.tertiaryWeapon);
                    if (weaponTracker.tertiaryWeapon.allowShield && weaponTracker.shield != null)
                        PickupShield(weaponTracker.shield);
                }
                break;
            case 4:
                if (weaponTracker.quaternaryWeapon != null)
                {
                    PickUpWeapon(weaponTracker.quaternaryWeapon);
                    if (weaponTracker.quaternaryWeapon.allowShield && weaponTracker.shield != null)
                        PickupShield(weaponTracker.shield);
                }
                break;
        }
    }

    /// <summary>
    /// Only starts the Grenade state; GrabSupport and ThrowSupport move the item itself. It needs a
    /// stored support, an empty left hand and, for the player, no recoil playing. While
    /// currentLayer is -1, Animator.Play uses the first layer that has the state.
    /// </summary>
    public void ThrowGrenade()
    {
        if (helpComponent.isPlayer)
        {
            if (animHelper.recoilAnimation.IsPlaying) return;
        }

        if (weaponTracker.support != null)
        {
            if (helpComponent.leftHandItem == null)
                anim.Play("Grenade", currentLayer);
        }
    }

    /// <summary>
    /// Moves the stored support item into the left hand, marks it used and, for the player, flags a
    /// Grenade as the player's. The item then lives only in leftHandItem: the tracker's support
    /// slot is cleared, and the HUD shows that empty slot. ThrowSupport reads the item from
    /// leftHandItem.
    /// </summary>
    private void GrabSupport()
    {
        if (weaponTracker.support != null)
        {
            weaponTracker.support.transform.SetParent(animHelper.leftHand_end);
            weaponTracker.support.transform.localPosition = weaponTracker.support.defaultPosition;
            weaponTracker.support.transform.localRotation = Quaternion.Euler(weaponTracker.support.defaultRotation);
            weaponTracker.support.Used();

            if (helpComponent.isPlayer)
            {
                Grenade grenade = weaponTracker.support.GetComponent<Grenade>();
                if (grenade != null)
                {
                    grenade.isFromPlayer = true;
                }
            }

            helpComponent.leftHandItem = weaponTracker.support.gameObject;
            weaponTracker.support = null;

            if (helpComponent.isPlayer)
            {
                helpComponent.UpdateHud(helpComponent.currentModernWeapon, weaponTracker.support);
            }
        }
    }

    /// <summary>
    /// Releases the support item in the left hand. It unparents and drops the item, tags it with
    /// this unit's type and, if it has a Rigidbody, launches it along middleBone's negative right
    /// axis at throwForce. Collision with the collider on the hand bone's parent is ignored. This
    /// needs unit and middleBone, which Start fills from the Unit component and, for the player
    /// only, the bone.
    /// </summary>
    private void ThrowSupport()
    {
        if (helpComponent.leftHandItem != null)
        {
            SupportEquipment support = helpComponent.leftHandItem.GetComponent<SupportEquipment>();
            if (support != null)
            {
                support.transform.parent = null;
                support.Drop();
                support.unitType = this.unit.unitType;
                Rigidbody rb = support.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    Physics.IgnoreCollision(rb.GetComponent<Collider>(), animHelper.leftHand_end.transform.parent.GetComponent<Collider>());
                    rb.isKinematic = false;
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    rb.useGravity = true;
                    rb.velocity = -middleBone.right * support.throwForce;
                    Grenade grenade = support.GetComponent<Grenade>();
                    // A Grenade is activated again only after the 0.1 delay given to SuperInvoke.
                    this.SuperInvoke(() =>
                    {
                        if (grenade != null)
                            grenade.deactivated = false;
                    }, 0.1f);
                }
                helpComponent.leftHandItem = null;
                weaponTracker.support = null;
            }
        }
    }

    /// <summary>
    /// Layer 0 is never touched. Of layers 1 and up, only the given layer gets weight 1, and all
    /// others get 0. Example: with 4 layers and layer = 2, layers 1 to 3 get 0, 1, 0. A layer of 0,
    /// -1 or beyond layerCount leaves every upper layer at 0, yet currentLayer still stores it.
    /// </summary>
    public void ActivateLayer(int layer)
    {
        if (!init) Start();

        currentLayer = layer;

        for (int i = 1; i < anim.layerCount; i++)
        {
            if (i == layer)
            {
                anim.SetLayerWeight(i, 1);
            }
            else
            {
                anim.SetLayerWeight(i, 0);
            }
        }
    }

    /// <summary>
    /// Only an ancient weapon can be thrown, and only with the left hand empty. SuperInvoke clears
    /// IsThrowing again after 0.3, so the Animator sees a short pulse.
    /// </summary>
    public void ThrowCurrentWeapon()
    {
        if (helpComponent.currentAncientWeapon == null) return;
        if (helpComponent.leftHandItem != null) return;

        anim.SetBool("IsThrowing", true);
        this.SuperInvoke(() =>
        {
            anim.SetBool("IsThrowing", false);
        }, 0.3f);
    }

    /// <summary>
    /// IsDefending is 2 when blocking with a shield in the left hand, 1 when blocking without one,
    /// and 0 when not defending.
    /// </summary>
    public void Defend(bool isDefending)
    {
        if (isDefending)
        {
            if (helpComponent.leftHandItem != null && helpComponent.leftHandItem.GetComponent<Shield>() != null)
                anim.SetInteger("IsDefending", 2);
            else
                anim.SetInteger("IsDefending", 1);
        }
        else
            anim.SetInteger("IsDefending", 0);
    }

    /// <summary>
    /// Starts a swing. While a player's swing is still playing, it queues one follow-up instead,
    /// which AttackFinished plays later.
    /// </summary>
    public void Attack(AttackType type)
    {
        // Only the player's attacks are queued, and only once a layer has been activated. Other
        // attacks always start at once.
        if (helpComponent.isPlayer && currentLayer != -1)
        {
            if (anim.GetCurrentAnimatorStateInfo(currentLayer).IsTag("Attack"))
            {
                // During a swing, a RightToLeft press counts as LeftToRight. A follow-up is queued
                // only if none is waiting and it differs from the last swing. Example: after
                // LeftToRight, pressing RightToLeft becomes LeftToRight and is ignored, while
                // pressing Stab is queued.
                if (type == AttackType.RightToLeft)
                    type = AttackType.LeftToRight;

                if (nextAttackType == AttackType.None && type != lastAttackType)
                {
                    nextAttackType = type;
                }
                return;
            }
        }

        // Starting a fresh swing discards any queued follow-up.
        nextAttackType = AttackType.None;


        // Damage is enabled before the state starts. An ancient weapon gets AllowDamage(0.77f). A
        // player without one uses the unarmed controller, and an AI without one enables nothing.
        if (helpComponent.isPlayer)
        {
            if (helpComponent.currentAncientWeapon != null)
            {
                helpComponent.currentAncientWeapon.AllowDamage(0.77f);
            }
            else
            {
                helpComponent.characterMovementController.unarmedController.AllowDamage();
            }
        }
        else
        {
            if (helpComponent.currentAncientWeapon != null)
            {
                helpComponent.currentAncientWeapon.AllowDamage(0.77f);
            }
        }

        switch (type)
        {
            case AttackType.RightToLeft:
                anim.Play("Attack[Right->Left]", currentLayer);
                break;
            case AttackType.LeftToRight:
                anim.Play("Attack[Left->Right]", currentLayer);
                break;
            case AttackType.Stab:
                anim.Play("Attack[Stab]", currentLayer);
                break;
            case AttackType.TopToBottom:
                anim.Play("Attack[Top->Bottom]", currentLayer);
                break;
            case AttackType.Riding_Right:
                anim.Play("Attack_Horse[Right]", currentLayer);
                break;
            case AttackType.Riding_Left:
                anim.Play("Attack_Horse[Left]", currentLayer);
                break;

            case AttackType.None:
                break;

            default:
                print("Label not implemented!");
                break;
        }

        // This is recorded even for None, which then lets any follow-up be queued.
        lastAttackType = type;

        // For an armed player, AttackFinished is invoked one state length after SuperInvoke's 1
        // delay. That length is read when the lambda runs, from whichever state is current on
        // currentLayer at that moment.
        if (helpComponent.isPlayer)
        {
            if (!helpComponent.characterMovementController.unarmedController.IsUnarmed)
                this.SuperInvoke(() => { Invoke("AttackFinished", anim.GetCurrentAnimatorStateInfo(currentLayer).length); }, 1);
        }
    }

    /// <summary>
    /// Plays the queued follow-up, if any, with a 0.25 cross-fade, and enables weapon damage again
    /// for it. Riding swings are never chained here. SuperInvoke clears lastAttackType after its 1
    /// delay, so the same swing can be queued again after that.
    /// </summary>
    private void AttackFinished()
    {
        AttackType type = AttackType.None;

        if (nextAttackType != AttackType.None)
        {
            type = nextAttackType;
            nextAttackType = AttackType.None;
        }

        if (type != AttackType.None)
            if (helpComponent.currentAncientWeapon != null)
            {
                helpComponent.currentAncientWeapon.AllowDamage(0.77f);
            }

        switch (type)
        {
            case AttackType.RightToLeft:
                anim.CrossFade("Attack[Right->Left]", 0.25f, currentLayer);
                break;
            case AttackType.LeftToRight:
                anim.CrossFade("Attack[Left->Right]", 0.25f, currentLayer);
                break;
            case AttackType.Stab:
                anim.CrossFade("Attack[Stab]", 0.25f, currentLayer);
                break;
            case AttackType.TopToBottom:
                anim.CrossFade("Attack[Top->Bottom]", 0.25f, currentLayer);
                break;

            case AttackType.None:
                break;
            case AttackType.Riding_Right:
                break;
            case AttackType.Riding_Left:
                break;

            default:
                print("Label not implemented!");
                break;
        }

        this.SuperInvoke(() => { lastAttackType = AttackType.None; }, 1);

        // Whether or not a follow-up played, an ancient weapon set to forward hits calls its
        // onHitListener if it did not forward one last cycle.
        if (helpComponent.currentAncientWeapon != null && helpComponent.currentAncientWeapon.forwardOnHit && !helpComponent.currentAncientWeapon.forwardedHitLastCycle && helpComponent.currentAncientWeapon.onHitListener != null)
        {
            helpComponent.currentAncientWeapon.onHitListener.OnHit();
        }
    }

    /// <summary>
    /// Releases the held ancient weapon as a projectile. It is removed from every slot holding it,
    /// reset, pushed forward with an impulse of 30, and given damage at double value. Example:
    /// damage 10 becomes 20, and after SuperInvoke's 2 delay the weapon is deactivated and damage
    /// returns to 10. The stored originalDamage is what is restored. currentAncientWeapon must be
    /// non-null.
    /// </summary>
    private void Anim_ThrowCurrentWeapon()
    {
        if (helpComponent.currentAncientWeapon == weaponTracker.primaryWeapon) weaponTracker.primaryWeapon = null;
        if (helpComponent.currentAncientWeapon == weaponTracker.secondaryWeapon) weaponTracker.secondaryWeapon = null;
        if (helpComponent.currentAncientWeapon == weaponTracker.tertiaryWeapon) weaponTracker.tertiaryWeapon = null;
        if (helpComponent.currentAncientWeapon == weaponTracker.quaternaryWeapon) weaponTracker.quaternaryWeapon = null;

        AncientWeapon weapon = helpComponent.currentAncientWeapon;
        weapon.ResetWeapon();
        weapon.rb.AddForce(this.gameObject.transform.forward * 30, ForceMode.Impulse);
        weapon.deactivated = false;
        weapon.allowDamage = true;
        AncientWeapon lastAW = helpComponent.currentAncientWeapon;
        float originalDamage = lastAW.damage;

        lastAW.damage *= 2;
        this.SuperInvoke(() =>
        {
            lastAW.deactivated = true;
            lastAW.damage = originalDamage;
        }, 2);


        helpComponent.currentAncientWeapon = null;
    }

    /// <summary>
    /// A tertiary slot exists when the backpack has at least one weaponSlots entry.
    /// </summary>
    private bool HasTertiaryWeaponSlot()
    {
        return weaponTracker.backpack != null && weaponTracker.backpack.weaponSlots != null && weaponTracker.backpack.weaponSlots.Length > 0;
    }
    /// <summary>
    /// A quaternary slot exists when the backpack has at least two weaponSlots entries.
    /// </summary>
    private bool HasQuaternaryWeaponSlot()
    {
        return weaponTracker.backpack != null && weaponTracker.backpack.weaponSlots != null && weaponTracker.backpack.weaponSlots.Length > 1;
    }

    /// <summary>
    /// Checks the slots in the same order that PickUpWeapon fills them; a backpack slot counts only
    /// if it exists.
    /// </summary>
    private bool IsAnySlotFree()
    {
        return (weaponTracker.primaryWeapon == null) ||
               (weaponTracker.secondaryWeapon == null) ||
               (HasTertiaryWeaponSlot() && weaponTracker.tertiaryWeapon == null) ||
               (HasQuaternaryWeaponSlot() && weaponTracker.quaternaryWeapon == null);
    }

    /// <summary>
    /// Maps the weapon in hand to its slot, 0 to 3 for primary to quaternary, checked in that
    /// order. Returns -1 when the weapon is in no slot. PickUpWeapon uses this to choose which slot
    /// a new weapon replaces.
    /// </summary>
    private int GetCurrentWeaponIndex()
    {
        if (helpComponent.GetCurrentWeapon() == weaponTracker.primaryWeapon)
            return 0;
        if (helpComponent.GetCurrentWeapon() == weaponTracker.secondaryWeapon)
            return 1;
        if (helpComponent.GetCurrentWeapon() == weaponTracker.tertiaryWeapon)
            return 2;
        if (helpComponent.GetCurrentWeapon() == weaponTracker.quaternaryWeapon)
            return 3;

        return -1;
    }

    /// <summary>
    /// Puts the secondary at its rest position and, when a backpack exists, the tertiary and
    /// quaternary into backpack slots 0 and 1. The primary is not placed here; PickUpWeapon
    /// positions it according to which weapon is drawn.
    /// </summary>
    private void SetWeaponsToOriginalRestPos()
    {
        weaponTracker.SetToSecondaryRestPos(weaponTracker.secondaryWeapon);
        if (weaponTracker.tertiaryWeapon != null && weaponTracker.backpack != null)
            weaponTracker.backpack.SetWeaponTo(weaponTracker.tertiaryWeapon, 0);
        if (weaponTracker.quaternaryWeapon != null && weaponTracker.backpack != null)
            weaponTracker.backpack.SetWeaponTo(weaponTracker.quaternaryWeapon, 1);
    }
}
