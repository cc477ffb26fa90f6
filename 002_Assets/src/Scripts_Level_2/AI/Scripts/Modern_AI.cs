/*
 * Drives units armed with a modern firearm. OnStart takes the weapon from helpComponent, sets
 * melee reach and timing by weapon type, and inserts Shoulder and ArmHook bones so both arms can
 * pitch together. Each frame, OnUpdate counts down the shot and punch timers. OnEndUpdate turns
 * the body toward the target, pitches the shoulder and melees close targets. OnAttackPossible
 * fires only after that turning has set rotationAllowShoot. Shots, bursts, punches and reloads all
 * push the shared timer forward.
 */
using UnityEngine;

public sealed class Modern_AI : AI
{
    public const float halfSkillAccuracy = 0.05f; // 5%    
    public float minShootInterval = 0.4f;
    public float maxShootInterval = 0.5f;

    /// <summary>
    /// SetSkill derives this from the skill, between 0.075 and 0.025; GetShotDirection adds up to
    /// this much noise to each axis of the unit aim direction.
    /// </summary>
    [Readonly]
    public float accuracy = halfSkillAccuracy;

    private ModernWeapon weapon;
    private ModernWeaponPunchCollider weaponPunchCollider;

    private float timer;
    private float punchTimer;
    private float colliderPunchDelay;
    /// <summary>
    /// Targets closer than this are meleed; -1 disables melee, since a distance is never negative.
    /// </summary>
    private float punchDistance = 3;
    /// <summary>
    /// Base seconds between punches, each given up to 0.25 s of jitter either way; also the base of
    /// rifle reach.
    /// </summary>
    private const float punchTimerInterval = 1.5f;

    [HideInInspector]
    public ModernWeapon.AttachmentStartData startAttachment;
    private bool rotationAllowShoot;
    /// <summary>
    /// Extra shots left in the current burst, fired at the weapon's rpm spacing.
    /// </summary>
    private int burstShotsQueued;
    private float shotSoundRange;
    private LayerMask raycastMask;
    private RaycastHit hit;
    public float targetHitHeightOffset;

    private Vector3 currentMuzzlePosition;

    /// <summary>
    /// Degrees of heading error allowed before shooting; widened to 2.5 for automatic rockets.
    /// </summary>
    private float rotationYTargetLimit = 0.5f;

    private Transform rightArm;
    private Transform leftArm;

    private Transform middleBone;
    private Transform shoulder;

    public Transform Shoulder => shoulder;

    private Transform armHook;
    public Transform ArmHook => armHook;

    private bool calcShootCurve;
    /// <summary>
    /// Ballistic aim vector. It is zero when no trajectory reaches the target, which sends
    /// OnAttackPossible back to straight aim.
    /// </summary>
    private Vector3 shootCurveShootDirection;

    protected override void OnStart()
    {
        weapon = helpComponent.currentModernWeapon;

        if (weapon == null)
        {
            print("Modern_AI without modern weapon won't work!");
        }
        else
        {
            shotSoundRange = weapon.ShotSoundRange;

            // Start attachments are applied before the punch collider is added to the weapon.
            if (startAttachment != null && !startAttachment.IsNone)
            {
                weapon.attachmentStartData = startAttachment;
                weapon.AttachmentSetup();
            }

            weaponPunchCollider = weapon.gameObject.AddComponent<ModernWeaponPunchCollider>();

            // Pistols reach 2.2 units and enable the punch collider after a short delay.
            if (weapon.type == Weapon.WeaponAnimationType.Pistol)
            {
                punchDistance = 2.2f;
                colliderPunchDelay = 0.037142854f;
                weaponPunchCollider.damage = 100f;
            }
            else if (weapon.type == Weapon.WeaponAnimationType.Rifle || weapon.type == Weapon.WeaponAnimationType.Crossbow)
            {
                // Rifles and crossbows reach 1.5 plus the weapon length, for example 2.7 for a
                // length of 1.2, with no collider delay.
                punchDistance = punchTimerInterval + weapon.weaponLength;
                weaponPunchCollider.damage = 100f;
                colliderPunchDelay = 0f;
            }

            // A bayonet sets reach to weapon length plus 2 and uses its own delay, whatever the
            // weapon type.
            if (weapon.currentBayonet != null)
            {
                punchDistance = weapon.weaponLength + 2f;
                colliderPunchDelay = 0.034285713f;
            }

            if (priorityQueue != null)
            {
                // Units that target their own faction never melee.
                if (priorityQueue.TargetOwnFaction)
                {
                    punchDistance = -1;
                }
            }
        }

        raycastMask = LayerMask.GetMask("Default", "Character_MovementCollider");

        // The aim point is 2 units above the target's position, overriding any Inspector value.
        targetHitHeightOffset = 2f;

        if (weapon != null && weapon.isAutomaticRocket)
            rotationYTargetLimit = 2.5f;

        if (weapon != null && weapon.needsPrediction)
            calcShootCurve = true;

        PrepareHierarchyForArmRotation();
    }

    /// <summary>
    /// Builds Middle, then Shoulder, then ArmHook, then both arm bones, with Shoulder at the
    /// midpoint of the arms, so rotating Shoulder about Z pitches both arms as one. The arm bones
    /// are the grandparents of the hand end points, and the rig must contain Armature/Middle.
    /// </summary>
    private void PrepareHierarchyForArmRotation()
    {
        rightArm = animHelper.rightHand_end.parent.parent;
        leftArm = animHelper.leftHand_end.parent.parent;

        middleBone = transform.Find("Armature").Find("Middle");

        armHook = new GameObject("ArmHook").transform;
        armHook.SetParent(middleBone);
        armHook.transform.localScale = Vector3.one;
        armHook.transform.localRotation = Quaternion.identity;
        armHook.transform.localPosition = Vector3.zero;

        shoulder = new GameObject("Shoulder").transform;
        shoulder.transform.SetParent(middleBone);
        shoulder.transform.localScale = Vector3.one;
        shoulder.transform.localRotation = Quaternion.identity;
        shoulder.transform.localPosition = (rightArm.localPosition + leftArm.localPosition) / 2f;

        // SetParent keeps world poses here, so the arms stay where they were and ArmHook ends up
        // offset inside Shoulder, which makes Shoulder the pivot.
        rightArm.SetParent(armHook);
        leftArm.SetParent(armHook);
        armHook.transform.SetParent(shoulder);
    }

    protected override void OnUpdate()
    {
        // Both timers run below zero without clamping; zero or less means ready.
        timer -= Time.deltaTime;
        punchTimer -= Time.deltaTime;
    }

    protected override void OnEndUpdate()
    {
        if (!isRider && target != null && ((isInVehicle || (!isOnShip && agent.IsStopped) || (isOnShip && shipAgent.IsStopped))))
        {
            Vector3 dirToTarget = currentTargetPos - currentPos;

            float angle = thisTransform.rotation.eulerAngles.y;
            float newAngle = Quaternion.LookRotation(dirToTarget).eulerAngles.y;
            // Turns at most Time.deltaTime*135 degrees per frame, which is 2.25 at 60 fps.
            float lerpAngle = Mathp.AngleStepWithLimit(angle, newAngle, Time.deltaTime * 135f);

            float heightAngle = float.NaN;

            if (calcShootCurve && weapon != null)
            {
                // With ballistic aim on, solves for the launch direction from bulletForce times
                // its multiplier and from gravity. When there is no solution, heightAngle stays
                // NaN and the shoulder falls back to straight-line pitch.
                if (!Math3D.GetTrajectoryDirection(weapon.transform.position, weapon.bulletForce * weapon.bulletForceMultiplier, currentTargetPos + Vector3.up * targetHitHeightOffset, Mathp.Abs(Physics.gravity.y), out heightAngle, out shootCurveShootDirection))
                {
                    heightAngle = float.NaN;
                    shootCurveShootDirection = Mathp.zeroVector;
                }
                else
                {
                    // The solved angle is negated before it becomes the shoulder pitch, and it
                    // skips the 70-degree clamp.
                    heightAngle = -heightAngle;
                }
            }

            ShoulderRotation(true, heightAngle);

            if (Mathp.Abs(newAngle - angle) > rotationYTargetLimit)
            {
                thisTransform.rotation = Quaternion.Euler(0, lerpAngle, 0);
                rotationAllowShoot = false;
            }
            else
            {
                rotationAllowShoot = true;
            }

            float targetDist = dirToTarget.magnitude;

            // A punch also blocks shooting for this frame.
            if (targetDist < punchDistance && AllowWeaponPunch())
            {
                PunchWithWeapon(targetDist);
                rotationAllowShoot = false;
            }
        }
        else
        {
            // Without a target, the shoulder eases back to level.
            ShoulderRotation(false);
        }
    }

    private bool AllowWeaponPunch()
    {
        // No melee while the layer 1 state of an carries the Reload tag.
        if (an.GetCurrentAnimatorStateInfo(1).IsTag("Reload"))
            return false;

        if (weapon == null)
            return false;

        if (weaponPunchCollider == null)
            return false;

        return true;
    }

    private void PunchWithWeapon(float targetDst)
    {
        if (punchTimer > 0)
            return;

        if (weapon == null)
            return;

        // Punching cancels any pending reload and holds the next shot for at least 1 s; an empty
        // magazine has its reload rescheduled after that hold.
        CancelInvoke("Reload");
        animHelper.CancelInvoke("PlayRepeatReload");

        if (timer < 1f)
            timer = 1f;

        if (weapon.MagazineContent <= 0)
            Invoke("Reload", timer);

        if (weapon.currentBayonet == null)
        {
            an.Play("Punch");

            // Without a bayonet, the punch collider is enabled with 0.5 after colliderPunchDelay.
            this.SuperInvoke(() => weaponPunchCollider.Activate(0.5f), colliderPunchDelay);
        }
        else
        {
            // Targets within 2.1 units get the close bayonet animation.
            if (targetDst < 2.1f)
            {
                an.Play("Bayonet_Close");
            }
            else
            {
                an.Play("Bayonet");
            }

            weapon.currentBayonet.Activate(0.77f);
        }

        // The next punch comes in 1.25 to 1.75 s.
        punchTimer = punchTimerInterval + Random.Range(-0.25f, 0.25f);
    }

    protected override void OnAttackPossible()
    {
        // Firing needs ammo, an aligned heading and an expired shot timer.
        if (weapon.MagazineContent > 0 && rotationAllowShoot && timer <= 0)
        {
            currentMuzzlePosition = weapon.bulletSpawnPoint.position;

            if (!targetOwnFaction) // Prevent shooting allies
            {
                // Casts a ray from the muzzle toward the aim point, up to followDistance+5. If the
                // first hit carries the unit's own side tag, the shot is skipped for one rpm
                // interval, for example 0.1 s at 600 rpm.
                if (Physics.Raycast(currentMuzzlePosition, currentTargetPos + Vector3.up * targetHitHeightOffset - currentMuzzlePosition, out hit, followDistance + 5, raycastMask))
                {
                    if (unitType == global::Unit.UnitType.Blue && hit.collider.tag == blueAITag)
                    {
                        timer = 60f / weapon.rpm;
                        return;
                    }
                    else if (unitType == global::Unit.UnitType.Red && hit.collider.tag == redAITag)
                    {
                        timer = 60f / weapon.rpm;
                        return;
                    }
                }
            }

            if (weapon.isAutomaticRocket)
            {
                weapon.SetAutomaticRocketData(target != null ? target.transform : null, currentTargetPos);
            }


            // Straight aim runs from 2 units above the unit to the aim point; ballistic aim uses
            // the solved direction with a quarter of the spread.
            if (!calcShootCurve || Mathp.CompareVector3(shootCurveShootDirection, Mathp.zeroVector))
            {
                animHelper.Shoot(1, GetShotDirection(currentTargetPos + Vector3.up * targetHitHeightOffset - (currentPos + Vector3.up * 2)));
            }
            else
            {
                animHelper.Shoot(1, GetShotDirection(shootCurveShootDirection, 0.25f));
            }

            nc.MakeNoise(shotSoundRange);

            // Burst shots follow at 60/rpm. Otherwise the pause is random, and an automatic weapon
            // starts a new burst of 2 to 9 shots about 35% of the time.
            if (burstShotsQueued > 0)
            {
                timer = 60f / weapon.rpm;
                burstShotsQueued--;
            }
            else
            {
                timer = Random.Range(minShootInterval, maxShootInterval);
                if (weapon.currentFireMode == ModernWeapon.Firemode.Auto && (Random.value > 0.65f))
                {
                    burstShotsQueued = Random.Range(2, 10);
                }
            }

            if (weapon.MagazineContent <= 0)
            {
                Invoke("Reload", 0.5f);

                if (weapon.animType == ModernWeapon.AnimType.Shotgun || weapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle)
                {
                    // For these types the hold covers the whole magazine: 6 rounds at a reload
                    // length of 0.5 give 0.5 + 3 + 1 = 4.5 s.
                    timer = 0.5f + weapon.magazineCapacity * helpComponent.GetReloadLength() + 1f;
                }
            }
        }
    }

    /// <summary>
    /// Current shoulder pitch in degrees, eased toward the wanted value each frame.
    /// </summary>
    private float currentShoulderZ;

    public void ShoulderRotation(bool hasTarget, float forcedAngle = float.NaN)
    {
        float setZ;
        if(hasTarget)
        {
            if(!float.IsNaN(forcedAngle))
            {
                setZ = forcedAngle;
            }
            else
            {
                float targetY = currentTargetPos.y + targetHitHeightOffset;
                float curPosY = currentPos.y + 2f;

                // Pitch is minus the elevation angle from 2 units above the unit to the aim point:
                // a point 10 units higher at a distance of 20 gives asin(0.5), so -30 degrees.
                setZ = -Mathf.Asin((targetY - curPosY) / (Vector3.Distance(currentPos + Vector3.up * 2f, currentTargetPos + Vector3.up * targetHitHeightOffset))) * Mathf.Rad2Deg;

                if(setZ < -70f)
                {
                    setZ = -70f;
                } 
                else if(setZ > 70f)
                {
                    setZ = 70f;
                }
            }
        }
        else
        {
            setZ = 0;
        }

        // Easing stops within 0.2 degrees of the goal, so the shoulder rotation is left untouched
        // once it has settled.
        if (Mathp.Abs(currentShoulderZ - setZ) > 0.2f)
        {
            currentShoulderZ = Mathf.LerpAngle(currentShoulderZ, setZ, Time.deltaTime * 7.5f);
            shoulder.transform.localRotation = Quaternion.Euler(0f,0f,currentShoulderZ);
        }
    }

    private void Reload()
    {
        // Does nothing if ammo came back in the meantime; otherwise the shot timer is stretched to
        // cover the reload length that animHelper returns.
        if (weapon.MagazineContent <= 0)
        {
            float animLength = animHelper.Reload(1);

            if (timer < animLength)
            {
                timer = animLength;
            }
        }
    }

    /// <summary>
    /// Adds uniform noise of up to accuracy*multiplier to each axis of the unit direction and
    /// scales it back by the original length, so the magnitude varies slightly too.
    /// </summary>
    private Vector3 GetShotDirection(Vector3 originalDirection, float multiplier = 1f)
    {
        Vector3 dir = originalDirection.normalized;
        dir.x += Random.Range(-accuracy, accuracy) * multiplier;
        dir.y += Random.Range(-accuracy, accuracy) * multiplier;
        dir.z += Random.Range(-accuracy, accuracy) * multiplier;
        return dir * originalDirection.magnitude;
    }

    public override void SetSkill(float skill)
    {
        accuracy = Mathp.Lerp(halfSkillAccuracy * 1.5f, halfSkillAccuracy * 0.5f, skill);

        // A skill above 1 also switches on ballistic aim.
        if (skill > 1)
        {
            calcShootCurve = true;
        }
    }
}
