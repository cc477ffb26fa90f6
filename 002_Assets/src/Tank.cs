/*
 * Drives the turret weapons of a vehicle. At start, each configured weapon gets an audio source,
 * muzzle and smoke effects, object pools, an optional PositionThreadSync for its own targeting,
 * and a non-targetable Unit registered with UnitManagerV2. Each update, unless the vehicle is an
 * MLRS or player-controlled, every eligible weapon that is not moving counts down its cooldown. It
 * then turns its horizontal transform toward its target, or back to the hull's forward when out of
 * range, elevates through RotateVertical, and calls ShootWeapon once aligned and off cooldown.
 * ShootWeapon launches a pooled or instantiated projectile on a straight-line velocity, cycles
 * spawn points and resets the cooldown. TankWeapon holds both inspector settings and the runtime
 * objects OnStartLayer2 fills in, so OnStartLayer2 has to run before updating or firing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using AncientWarfare3.AW3AI;
using System;

public class Tank : Vehicle
{
    /// <summary>
    /// Per-weapon settings edited in the inspector, plus runtime references (audio source, particle
    /// systems, pools, PositionThreadSync, Animation); the fields hidden from the inspector are
    /// filled in OnStartLayer2.
    /// </summary>
    [System.Serializable]
    public class TankWeapon
    {
        [Header("Weapon")]
        public GameObject weapon;
        /// <summary>
        /// Handed to the weapon's own PositionThreadSync in OnStartLayer2; not used when
        /// useMainTarget is set, since no PositionThreadSync is added then.
        /// </summary>
        public PriorityQueue priorityQueue;
        /// <summary>
        /// When set, shots rotate through bulletSpawnPoints via bulletSpawnIndex and one muzzle
        /// particle clone is made per point; otherwise bulletSpawnPoint is used alone.
        /// </summary>
        public bool useManyBulletSpawnPoints = false;
        public Transform[] bulletSpawnPoints;
        /// <summary>
        /// Also the first parent of the audio source and the parent of the smoke effect, whatever
        /// useManyBulletSpawnPoints says.
        /// </summary>
        public Transform bulletSpawnPoint;
        /// <summary>
        /// When true the weapon aims at the vehicle's own target (Target, currentTargetPos,
        /// CurrentTargetData) instead of running its own PositionThreadSync search.
        /// </summary>
        public bool useMainTarget = false;

        [Header("Rotation")]
        public Vector3 customAngleDirection;
        public Transform horizontalRotationTransform;
        /// <summary>
        /// Turn rate in degrees per second is this value times 5, applied about the transform's
        /// local Z axis each frame.
        /// </summary>
        public float horizontalRotationSpeed;
        public Transform verticalRotationTransform;
        public float verticalRotationSpeed;
        /// <summary>
        /// When true, firing also waits until RotateVertical reports the elevation within 1 degree
        /// of the aim; when false, elevation never blocks a shot.
        /// </summary>
        public bool testVerticalRotation;
        /// <summary>
        /// With no target, RotateVertical drives the elevation axis back toward zero at the normal
        /// speed.
        /// </summary>
        public bool rotateVerticalBackToDefault;
        /// <summary>
        /// Weapon-local direction used by RaycastTest for its ray.
        /// </summary>
        public Vector3 defaultBulletDirection = new Vector3(0, 1, 0);
        /// <summary>
        /// Index into places whose seat must be occupied for the AI to use this weapon; -1 means no
        /// seat requirement, the driver's own index skips the occupancy check, and an index past
        /// the end of places keeps the weapon idle.
        /// </summary>
        public int requiredUnit = -1;
        public Vector3 defaultHorizontalAxisRotation = new Vector3(-90, 0, 0);

        /// <summary>
        /// Which local Euler component RotateVertical turns and compares against the aim rotation.
        /// </summary>
        public LocalRotationAxis verticalRotationAxis;

        [Header("Rotation Options")]
        public bool restrictVerticalRotation = false;
        /// <summary>
        /// Read as an excluded band: an angle strictly between x and y is snapped to the nearer of
        /// the two by RestrictVerticalAngle.
        /// </summary>
        public Vector2 verticalRotationRestriction;
        public bool restrictHorizontalRotation = false;
        /// <summary>
        /// Same excluded-band rule as verticalRotationRestriction, applied by
        /// RestrictHorizontalAngle and RestrictHorizontalAngle2.
        /// </summary>
        public Vector2 horizontalRotationRestriction;
        [HideInInspector]
        public Quaternion startRotation;

        /// <summary>
        /// When set, every horizontal turning step in OnUpdateLayer2 is followed by
        /// weaponRotationLimitation.Restrict.
        /// </summary>
        public bool useNewRotationLimitation = false;
        public TankWeaponRotationLimitation weaponRotationLimitation;

        [Header("Weapon Settings")]
        public bool dropBulletShell = false;
        /// <summary>
        /// Launch direction for ejected shells in the vehicle's local space, turned into world
        /// space in ShootWeapon.
        /// </summary>
        public Vector3 shellDirection;
        public float shellForce;
        public Transform bulletShellSpawnPoint;
        public ModernWeapon.Caliber caliber;
        /// <summary>
        /// Passed to the Bullet created for each Projectile shot.
        /// </summary>
        public BulletDatabase.Caliber realCaliber;
        public ObjectPoolExSettings.ObjectPoolId shellId;
        [HideInInspector]
        public ObjectPoolEx shellObjectPool;
        /// <summary>
        /// Prefab cloned under the spawn point or points at start; the clones, not this prefab, are
        /// what get played.
        /// </summary>
        public ParticleSystem particleSystem;
        public GameObject smokeParticleSystem;
        /// <summary>
        /// Switches the inspector between projectileId and customProjectile; ShootWeapon itself
        /// decides by whether customProjectile is assigned.
        /// </summary>
        public bool useCustomProjectile;

        [DrawIfFalse("useCustomProjectile")]
        public ObjectPoolExSettings.ObjectPoolId projectileId;

        [DrawIfTrue("useCustomProjectile")]
        public GameObject customProjectile;
        [HideInInspector]
        public ObjectPoolEx projectileObjectPool;

        [Header("Sound Effects")]
        public AudioClip customSoundEffect;
        /// <summary>
        /// Becomes the audio source's maxDistance; minDistance is fixed at 5 with logarithmic
        /// rolloff.
        /// </summary>
        public float customSoundEffectRange;
        /// <summary>
        /// Multiplied by Settings.soundEffectVolume once at start, so later changes to that setting
        /// don't reach this source.
        /// </summary>
        public float customSoundEffectVolume;

        [Header("Weapon Stats")]
        public float damage;
        public Vector2 shootTimerRange; // X is minimum cooldown while Y is maximum cooldown
        public float bulletForce; // For the physics
        public float attackRange; // For range used for calculating and updating the unit manager
        public float minAttackRange; // For range used for calculating and updating the unit manager
        public float unitHeightOffset; // For manual height offsetting
        /// <summary>
        /// Each axis of the aim point gets an independent offset in [-accuracy, accuracy]; with 0.5
        /// and a target 50 units away, the shot can tilt by up to about 0.6 degrees per axis.
        /// </summary>
        public float accuracy; // For RNG spread of projectiles
        [Readonly]
        public float currentTimer;

        [HideInInspector]
        public AudioSource audioSource;
        [HideInInspector]
        public ParticleSystem ps;
        [HideInInspector]
        public ParticleSystem[] psArray;
        [HideInInspector]
        public ParticleSystem smokePs;
        [HideInInspector]
        public PositionThreadSync pts;
        [HideInInspector]
        public Animation an;
        [HideInInspector]
        public int bulletSpawnIndex;


        [System.Serializable]
        public enum LocalRotationAxis
        {
            XAxis, YAxis, ZAxis
        }
    }
    [System.Serializable]
    public class TankWeaponRotationLimitation
    {
        [System.Serializable]
        public class RuleEntry
        {
            /// <summary>
            /// SmallerThan keeps z from going above angle and LargerThan keeps it from going below,
            /// but only within 10 degrees of the limit.
            /// </summary>
            public Rule rule;
            public float angle;
        }
        public enum Rule
        {
            SmallerThan, LargerThan
        }
        public RuleEntry[] horizontalRules;

        public bool debug;

        public void Restrict(Transform t)
        {
            Vector3 e = t.localRotation.eulerAngles;

            e.z = Mathp.NormalizeAngle(e.z);

            if (debug)
                print(e.z);

            // Rules run in array order, and each sees z as already clamped by earlier ones; an
            // empty array leaves the angle as read, though the rotation is still rebuilt from
            // Euler angles.
            for (int i = 0; i < horizontalRules.Length; i++)
            {
                if (horizontalRules[i].rule == Rule.SmallerThan)
                {
                    // Example: SmallerThan at 45 turns a z of 50 into 45, but a z of 60 lies
                    // outside the 10-degree band and is left alone, so a single turning step of
                    // more than 10 degrees can pass the limit.
                    if (e.z > horizontalRules[i].angle && e.z < horizontalRules[i].angle + 10)
                    {
                        e.z = horizontalRules[i].angle;
                    }
                }
                else if (horizontalRules[i].rule == Rule.LargerThan)
                {
                    // Mirror case: LargerThan at -30 turns a z of -35 into -30, while -45 is
                    // untouched.
                    if (e.z < horizontalRules[i].angle && e.z > horizontalRules[i].angle - 10)
                    {
                        e.z = horizontalRules[i].angle;
                    }
                }
            }

            // Rebuilding from Euler angles keeps the x and y components that were read at the
            // start.
            t.localRotation = Quaternion.Euler(e);
        }
    }

    [Space(10)]
    [Header("Tank")]
    public TankWeapon[] weapons;

    /// <summary>
    /// Scratch references used by ShootWeapon and cleared after each shot.
    /// </summary>
    private Grenade g;
    private Projectile p;

    // Start is called before the first frame update
    protected override void OnStartLayer2()
    {
        if (weapons == null)
        {
            weapons = new TankWeapon[0];
        }

        for(int i = 0; i < weapons.Length; i++)
        {
            // Error check, here we check of the transform root of the weapon is not the same as the vehicles own root!
            // If the error check succeeds, the weapon will not be added to "someone elses" tanks!
            if (weapons[i].weapon.transform.root != gameObject.transform.root) 
            {
                print("Critical Error! Trying to modify a weapon of another vehicle!");
                print("Source Vehicle: " + gameObject.name);
                // The return abandons setup of this and every later weapon, leaving their runtime
                // fields unset.
                return;
            }

            // Each weapon starts with a random cooldown from shootTimerRange rather than being
            // ready at once.
            weapons[i].currentTimer = UnityEngine.Random.Range(weapons[i].shootTimerRange.x, weapons[i].shootTimerRange.y);

            // Audio Source
            GameObject audioGo = new GameObject("Audio Source");
            audioGo.transform.SetParent(weapons[i].bulletSpawnPoint);
            audioGo.transform.localPosition = Mathp.zeroVector;
            weapons[i].audioSource = audioGo.AddComponent<AudioSource>();
            weapons[i].audioSource.playOnAwake = false;
            weapons[i].audioSource.loop = false;
            // Fully 3D sound, so volume falls off with listener distance between minDistance 5 and
            // customSoundEffectRange.
            weapons[i].audioSource.spatialBlend = 1f;
            weapons[i].audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
            weapons[i].audioSource.minDistance = 5f;
            weapons[i].audioSource.maxDistance = weapons[i].customSoundEffectRange;
            weapons[i].audioSource.volume = weapons[i].customSoundEffectVolume * Settings.soundEffectVolume;


            weapons[i].audioSource.clip = weapons[i].customSoundEffect;

            // Reparented to the weapon object and recentred, so the sound plays from the weapon's
            // origin rather than the muzzle.
            audioGo.transform.SetParent(weapons[i].weapon.transform);
            audioGo.transform.localPosition = Vector3.zero;

            // Particle System Creation at Runtime if the particleSystem variable is specified
            if (weapons[i].particleSystem != null)
            {
                if (weapons[i].useManyBulletSpawnPoints)
                {
                    // One clone per spawn point, indexed the same as bulletSpawnPoints.
                    weapons[i].psArray = new ParticleSystem[weapons[i].bulletSpawnPoints.Length];
                    for (int z = 0; z < weapons[i].bulletSpawnPoints.Length; z++)
                    {
                        GameObject gmPs = Instantiate(weapons[i].particleSystem.gameObject);
                        gmPs.transform.SetParent(weapons[i].bulletSpawnPoints[z]);
                        gmPs.transform.localPosition = Mathp.zeroVector;
                        gmPs.transform.localScale = new Vector3(1, 1, 1);
                        gmPs.transform.localRotation = Quaternion.Euler(90, 0, 0);
                        weapons[i].psArray[z] = gmPs.GetComponent<ParticleSystem>();
                    }
                }
                else
                {
                    GameObject gmPs = Instantiate(weapons[i].particleSystem.gameObject);
                    gmPs.transform.SetParent(weapons[i].bulletSpawnPoint);
                    gmPs.transform.localPosition = Mathp.zeroVector;
                    gmPs.transform.localScale = new Vector3(1, 1, 1);
                    gmPs.transform.localRotation = Quaternion.Euler(90, 0, 0);
                    weapons[i].ps = gmPs.GetComponent<ParticleSystem>();
                }
            }    

            // Smoke Particle System
            if (weapons[i].smokeParticleSystem != null)
            {
                GameObject gmPs = Instantiate(weapons[i].smokeParticleSystem);
                gmPs.transform.SetParent(weapons[i].bulletSpawnPoint);
                gmPs.transform.localPosition = Mathp.zeroVector;
                gmPs.transform.localScale = new Vector3(1, 1, 1);
                gmPs.transform.localRotation = Quaternion.Euler(90, 0, 0);
                weapons[i].smokePs = gmPs.GetComponent<ParticleSystem>();
            }

            if (!weapons[i].useCustomProjectile)
            {
                // A custom projectile is instantiated per shot instead, so no pool is looked up.
                weapons[i].projectileObjectPool = GameManager.GetObjectPool(weapons[i].projectileId);
            }
            
            if (weapons[i].dropBulletShell)
            {
                weapons[i].shellObjectPool = GameManager.GetObjectPool(weapons[i].shellId);

            }

            // Save initial rotation, for later use
            if (weapons[i].horizontalRotationTransform != null)
            {
                weapons[i].startRotation = weapons[i].horizontalRotationTransform.localRotation;
            }


            // Animation component
            weapons[i].an = weapons[i].weapon.GetComponent<Animation>();


            // Weapons with their own targeting get a passive PositionThreadSync with a full
            // 360-degree view, whose attack and follow distances come from the weapon's ranges.
            if (!weapons[i].useMainTarget)
            {
                PositionThreadSync pts = weapons[i].weapon.AddComponent<PositionThreadSync>();
                pts.passiveMode = true;
                pts.fieldOfView = 360;
                pts.minAttackDistance = weapons[i].minAttackRange;
                pts.attackDistance = weapons[i].attackRange;
                pts.followDistance = weapons[i].attackRange;
                pts.priorityQueue = weapons[i].priorityQueue;
                weapons[i].pts = pts;
            }


            // A non-targetable Unit carrying the vehicle's unitType is added to the weapon and
            // registered with UnitManagerV2 when one exists; the vehicle object must already have
            // a Unit component.
            Unit u = weapons[i].weapon.AddComponent<Unit>();
            u.nonTargetable = true;
            u.unitType = gameObject.GetComponent<Unit>().unitType;

            if (UnitManagerV2.Instance != null)
            {
                UnitManagerV2.Instance.AddUnit(u);
            }
        }
    }

    protected override void OnUpdateLayer2()
    {
        // MLRS vehicles hand control entirely to mlrs each frame and skip the weapon loop.
        if (isMLRS)
        {
            mlrs._Update(target != null ? target.transform : null);
            return;
        }
        #region Weapon Control
        for (int i = 0; i < weapons.Length; i++)
        {

            // Player-controlled vehicles skip every weapon here. Under AI control, a weapon tied
            // to a seat other than the driver's runs only when that seat exists and is occupied.
            if (weapons[i].requiredUnit != -1)
            {
                if (weapons[i].requiredUnit != driverPlaceIndex && !isPlayerControlled)
                {
                    if (weapons[i].requiredUnit >= places.Length)
                    {
                        continue;
                    }

                    if (places[weapons[i].requiredUnit].currentUnit == null)
                    {
                        continue;
                    }         
                }
                else if(isPlayerControlled)
                {
                    continue;
                }
            }
            else
            {
                if (isPlayerControlled)
                    continue;
            }
            


            // Turrets neither aim, fire nor count down while the relevant mover (the weapon's
            // PositionThreadSync or the vehicle) reports MoveToPos.
            if (!(!weapons[i].useMainTarget? weapons[i].pts.MoveToPos : moveToPos))
            {
                // Without a target the distance stays at 10000, which exceeds any smaller
                // attackRange and sends the turret back toward the hull's forward.
                float distance = 10000;
                if (weapons[i].useMainTarget? Target != null : weapons[i].pts.HasTarget)
                {
                    distance = !weapons[i].useMainTarget ? Vector3.Distance(currentPos, weapons[i].pts.TP) : Vector3.Distance(currentPos, currentTargetPos);
                }

                if (weapons[i].currentTimer > 0)
                {
                    weapons[i].currentTimer -= Time.deltaTime;
                }

                // Also make sure there is a basic rotation!
                if (distance > weapons[i].attackRange && weapons[i].horizontalRotationTransform != null)
                {
                    // Signed yaw about world up between the hull forward and the barrel direction,
                    // negated so its sign gives the turning direction used below.
                    float hAngle = -Vector3.SignedAngle(base.transform.forward, weapons[i].customAngleDirection == Vector3.zero ? -weapons[i].horizontalRotationTransform.up : weapons[i].horizontalRotationTransform.TransformDirection(weapons[i].customAngleDirection), Vector3.up);


                    // Within 0.1 degrees no turn is made; otherwise each frame turns by speed * 5
                    // * deltaTime degrees, e.g. 2 * 5 * 0.02 = 0.2 degrees at speed 2 and 50
                    // frames per second.
                    if (hAngle < -0.1f || hAngle > 0.1f)
                    {
                        weapons[i].horizontalRotationTransform.localRotation *= Quaternion.AngleAxis(Mathf.Sign(hAngle) * Time.deltaTime * weapons[i].horizontalRotationSpeed * 5, Vector3.forward);

                        if (weapons[i].useNewRotationLimitation)
                        {
                            weapons[i].weaponRotationLimitation.Restrict(weapons[i].horizontalRotationTransform);
                        }
                    }
                }
                else if (weapons[i].useMainTarget ? Target != null : weapons[i].pts.HasTarget)
                {
                    // World-space aim rotation from the vertical pivot to the target, later passed
                    // to RotateVertical, which compares it against local angles.
                    Vector3 targetRot = Quaternion.LookRotation((weapons[i].useMainTarget ? ((MonoBehaviour)Target).transform.position : weapons[i].pts.TP) - weapons[i].verticalRotationTransform.position).eulerAngles;

                    Vector3 targetRot2 = default(Vector3);
                    bool canShoot = true;



                    if (weapons[i].horizontalRotationTransform != null)
                    {
                        if(!weapons[i].useMainTarget)
                        {
                            targetRot2 = weapons[i].pts.TP - weapons[i].horizontalRotationTransform.position;
                        }
                        else
                        {
                            targetRot2 = currentTargetPos - weapons[i].horizontalRotationTransform.position;
                        }
                        // Both vectors are flattened to the horizontal plane so only yaw is
                        // compared.
                        targetRot2.y = 0;

                        Vector3 weaponDirection = weapons[i].customAngleDirection == Vector3.zero ? -weapons[i].horizontalRotationTransform.up : weapons[i].horizontalRotationTransform.TransformDirection(weapons[i].customAngleDirection);
                        weaponDirection.y = 0;

                        float hAngle = -Vector3.SignedAngle(targetRot2.normalized, weaponDirection, Vector3.up);

                        // Beyond 1 degree the turret keeps turning and firing is blocked, except
                        // when the error is under 2.5 degrees and a recheck finds it within 1
                        // degree.
                        if (Mathp.Abs(hAngle) > 1f)
                        {
                            weapons[i].horizontalRotationTransform.localRotation *= Quaternion.AngleAxis(Mathf.Sign(hAngle) * Time.deltaTime * weapons[i].horizontalRotationSpeed * 5, Vector3.forward);

                            if (weapons[i].useNewRotationLimitation)
                            {
                                weapons[i].weaponRotationLimitation.Restrict(weapons[i].horizontalRotationTransform);
                            }


                            canShoot = false;

                            if (Mathf.Abs(hAngle) < 2.5f)
                            {
                                // The recheck uses -up directly, ignoring customAngleDirection.
                                hAngle = -Vector3.SignedAngle(targetRot2.normalized, -weapons[i].horizontalRotationTransform.up, Vector3.up);

                                if (hAngle > -1 && hAngle < 1)
                                {
                                    canShoot = true;
                                }
                            }

                        }
                    }


                    bool vCanShoot = false;

                    // When one transform does both yaw and pitch, RotateVertical is not called and
                    // elevation never blocks firing.
                    if(weapons[i].horizontalRotationTransform != weapons[i].verticalRotationTransform)
                    { 
                         vCanShoot = RotateVertical(weapons[i], targetRot);
                    }
                    else
                    {
                        vCanShoot = true;
                    }


                    // Firing needs allowShooting, an expired cooldown, horizontal alignment and,
                    // if testVerticalRotation is set, vertical alignment.
                    if (allowShooting && weapons[i].currentTimer <= 0)
                    {
                        if (canShoot && (!weapons[i].testVerticalRotation || vCanShoot))
                        { 
                                // The aim point is raised by the tracked target's height; for the
                                // main target the raise is at least 1 unit, so a height of 0.4
                                // becomes 1.
                                if(!weapons[i].useMainTarget)
                                {
                                    ShootWeapon(weapons[i], weapons[i].pts.TP + Vector3.up * weapons[i].pts.CurrentTargetHeight);
                                }
                                else
                                {
                                    ShootWeapon(weapons[i], currentTargetPos + Vector3.up * Mathp.Max(1, CurrentTargetData.targetHeight));
                                }
                        }
                    }
                    
                }
                else // No target, just move back 
                {

                    // Reached when there is no target and the out-of-range branch was not taken,
                    // e.g. a weapon without horizontalRotationTransform.
                    if (weapons[i].rotateVerticalBackToDefault)
                    {
                        RotateVertical(weapons[i], Vector3.zero);
                    }

                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Moves one local Euler axis of the vertical transform toward the matching component of
    /// targetRot by at most speed * 5 * deltaTime degrees, the shorter way round. It then applies
    /// RestrictVerticalAngle and returns true when the value before restriction was within 1 degree
    /// of the target, so a snapped angle can still report true.
    /// </summary>
    private bool RotateVertical(TankWeapon w, Vector3 targetRot)
    {
        bool falseOrTrue = false;

        Vector3 e = w.verticalRotationTransform.localRotation.eulerAngles;
        switch (w.verticalRotationAxis)
        {
            case TankWeapon.LocalRotationAxis.XAxis:
                e.x = Mathf.MoveTowardsAngle(e.x, targetRot.x, Time.deltaTime * w.verticalRotationSpeed * 5);
                if (Mathp.Abs(e.x - targetRot.x) < 1)
                {
                    falseOrTrue = true;
                }

                e.x = RestrictVerticalAngle(e.x, w);
                break;
            case TankWeapon.LocalRotationAxis.YAxis:
                e.y = Mathf.MoveTowardsAngle(e.y, targetRot.y, Time.deltaTime * w.verticalRotationSpeed * 5);
                if (Mathp.Abs(e.y - targetRot.y) < 1)
                {
                    falseOrTrue = true;
                }

                e.y = RestrictVerticalAngle(e.y, w);
                break;
            case TankWeapon.LocalRotationAxis.ZAxis:
                e.z = Mathf.MoveTowardsAngle(e.z, targetRot.z, Time.deltaTime * w.verticalRotationSpeed * 5);
                if (Mathp.Abs(e.z - targetRot.z) < 1)
                {
                    falseOrTrue = true;
                }

                e.z = RestrictVerticalAngle(e.z, w);
                break;
            // Only reached for an enum value outside the three axes; the rotation is then
            // rewritten from its own Euler angles.
            default:
                print("Switch label missing!");
                break;
        }

        w.verticalRotationTransform.localRotation = Quaternion.Euler(e);

        return falseOrTrue;
    }

    private float RestrictVerticalAngle(float angle, TankWeapon weapon)
    {
        angle = Mathp.NormalizeAngle(angle);


        // With restriction off, the angle is still returned normalised.
        if (!weapon.restrictVerticalRotation)
        {
            return angle;
        }

        // Example with restriction (10, 80): 30 snaps to 10 (20 away versus 50) and 60 snaps to
        // 80. An exact midpoint of 45 goes to x, and angles at or outside 10 and 80 pass through.
        if (angle > weapon.verticalRotationRestriction.x && angle < weapon.verticalRotationRestriction.y)
        {
            float diffA = Mathp.Abs(angle - weapon.verticalRotationRestriction.x);
            float diffB = Mathp.Abs(angle - weapon.verticalRotationRestriction.y);
            if (diffA <= diffB)
            {
                angle = weapon.verticalRotationRestriction.x;
            }
            else
            {
                angle = weapon.verticalRotationRestriction.y;
            }
        }

        return angle;
    }

    /// <summary>
    /// Same excluded-band clamp as RestrictVerticalAngle, using horizontalRotationRestriction.
    /// </summary>
    private float RestrictHorizontalAngle(float angle, TankWeapon weapon)
    {
        angle = Mathp.NormalizeAngle(angle);

        if (!weapon.restrictHorizontalRotation)
        {
            return angle;
        }

        if (angle > weapon.horizontalRotationRestriction.x && angle < weapon.horizontalRotationRestriction.y)
        {
            float diffA = Mathp.Abs(angle - weapon.horizontalRotationRestriction.x);
            float diffB = Mathp.Abs(angle - weapon.horizontalRotationRestriction.y);
            if (diffA <= diffB)
            {
                angle = weapon.horizontalRotationRestriction.x;
            }
            else
            {
                angle = weapon.horizontalRotationRestriction.y;
            }
        }

        return angle;
    }

    /// <summary>
    /// Clamps like RestrictHorizontalAngle but writes the result into the horizontal transform's
    /// local Z; with restriction off it returns before writing anything.
    /// </summary>
    private void RestrictHorizontalAngle2(float angle, TankWeapon weapon)
    {
        angle = Mathp.NormalizeAngle(angle);

        if (!weapon.restrictHorizontalRotation)
        {
            return;
        }

        if (angle > weapon.horizontalRotationRestriction.x && angle < weapon.horizontalRotationRestriction.y)
        {
            float diffA = Mathp.Abs(angle - weapon.horizontalRotationRestriction.x);
            float diffB = Mathp.Abs(angle - weapon.horizontalRotationRestriction.y);
            if (diffA <= diffB)
            {
                angle = weapon.horizontalRotationRestriction.x;
            }
            else
            {
                angle = weapon.horizontalRotationRestriction.y;
            }
        }


        Vector3 e = weapon.horizontalRotationTransform.localRotation.eulerAngles;
        e.z = angle;
        weapon.horizontalRotationTransform.localRotation = Quaternion.Euler(e);
    }

    /// <summary>
    /// Casts an unlimited-length ray from the muzzle (the first spawn point in multi-point mode)
    /// along defaultBulletDirection in weapon space. Returns true only when the first hit belongs
    /// to the hierarchy rooted at targetRoot; a miss returns false.
    /// </summary>
    protected bool RaycastTest(TankWeapon weapon, Transform targetRoot)
    {
        Ray r = new Ray();
        if (!weapon.useManyBulletSpawnPoints)
        {
             r = new Ray(weapon.bulletSpawnPoint.position, weapon.weapon.transform.TransformDirection(weapon.defaultBulletDirection));
        }
        else
        { 
            r = new Ray(weapon.bulletSpawnPoints[0].position, weapon.weapon.transform.TransformDirection(weapon.defaultBulletDirection));
        }

        RaycastHit rch;
        if (Physics.Raycast(r, out rch) && rch.transform.root == targetRoot)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    

    /// <summary>
    /// Launches one shot. customTargetPos, when not exactly zero, is the aim point; zero means aim
    /// at the tracked target plus its height. isFromPlayer is copied onto Projectile components.
    /// </summary>
    public void ShootWeapon(TankWeapon weapon, Vector3 customTargetPos = default(Vector3), bool isFromPlayer = false)
    {
        GameObject projectile = null;

        // Decided by whether customProjectile is assigned, not by useCustomProjectile; the pool
        // path needs projectileObjectPool from OnStartLayer2.
        if (!weapon.customProjectile)
        {
            projectile = weapon.projectileObjectPool.Get(weapon.useManyBulletSpawnPoints ? weapon.bulletSpawnPoints[weapon.bulletSpawnIndex].position : weapon.bulletSpawnPoint.position);
        }
        else
        {
            projectile = Instantiate(weapon.customProjectile, 
                weapon.useManyBulletSpawnPoints? weapon.bulletSpawnPoints[weapon.bulletSpawnIndex].position : weapon.bulletSpawnPoint.position,
                Quaternion.identity);
        }


        // The next shot waits a fresh random time from shootTimerRange.
        weapon.currentTimer = UnityEngine.Random.Range(weapon.shootTimerRange.x, weapon.shootTimerRange.y);


        if (weapon.an != null)
        {
            weapon.an.Play();
        }

        Rigidbody rb = projectile.GetComponent<Rigidbody>();

        if (weapon.useManyBulletSpawnPoints)
        {
            // Post-increment fires from the current point and then advances; with 3 points the
            // order is 0, 1, 2, 0.
            projectile.transform.position = weapon.bulletSpawnPoints[weapon.bulletSpawnIndex++].transform.TransformPoint(Vector3.zero);

            if (weapon.bulletSpawnIndex >= weapon.bulletSpawnPoints.Length)
            {
                weapon.bulletSpawnIndex = 0;
            }
        }
        else
        {
            projectile.transform.position = weapon.bulletSpawnPoint.transform.TransformPoint(Vector3.zero);
        }

        // Velocity points in a straight line at the jittered aim point with magnitude bulletForce
        // regardless of distance, e.g. bulletForce 300 gives speed 300 whether the target is 20 or
        // 200 units away.
        projectile.GetComponent<Rigidbody>().velocity = ((customTargetPos == Mathp.zeroVector? (weapon.useMainTarget? currentTargetPos : weapon.pts.TP) + new Vector3(0, weapon.useMainTarget? CurrentTargetData.targetHeight : weapon.pts.CurrentTargetHeight, 0) : customTargetPos)
            + new Vector3(
            UnityEngine.Random.Range(-weapon.accuracy, weapon.accuracy), 
            UnityEngine.Random.Range(-weapon.accuracy, weapon.accuracy), 
            UnityEngine.Random.Range(-weapon.accuracy, weapon.accuracy))
            - projectile.transform.position).normalized * weapon.bulletForce;

        // Objects may carry Grenade, Projectile, both or neither; each component found is
        // reactivated and given the weapon's damage.
        g = projectile.GetComponent<Grenade>();
        if (g != null)
        {
            g.deactivated = false;
            g.impactDamage = weapon.damage;
            g = null;
        }

        p = projectile.GetComponent<Projectile>();
        if (p != null)
        {
            p.deactivated = false;
            p.damage = weapon.damage;
            // Projectiles get a fresh Bullet of realCaliber and the owning vehicle's unitType.
            p.bullet = new Bullet(weapon.realCaliber, caliber_: 0f);
            p.isFromPlayer = isFromPlayer;
            p.ownerType = thisUnit.unitType;
            p = null;
        }

        // Plays the clip set at start; the muzzle flash and smoke play only if they were created.
        weapon.audioSource.PlayOneShot(weapon.audioSource.clip);

        if (weapon.ps != null)
        {
            weapon.ps.Play();
        }

        if (weapon.smokePs != null)
        {
            weapon.smokePs.Play();
        }

        if (weapon.dropBulletShell)
        {
            GameObject shell = weapon.shellObjectPool.Get();
            shell.transform.position = weapon.bulletShellSpawnPoint.transform.TransformPoint(Vector3.zero);
            // Only the random jitter is scaled by shellForce plus a random -1 to 1.2;
            // shellDirection, turned into world space by the vehicle transform, is added unscaled.
            shell.GetComponent<Rigidbody>().velocity = thisTransform.TransformDirection(weapon.shellDirection) + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f)) * (weapon.shellForce + UnityEngine.Random.Range(-1f, 1.2f));
            // Gives the Shell component the pool it was taken from.
            shell.GetComponent<Shell>().SetObjectPool(weapon.shellObjectPool);
        }
    }
}
