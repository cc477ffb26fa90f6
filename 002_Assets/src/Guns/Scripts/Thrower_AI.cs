/*
 * Keeps one throwable parented to the right hand, lobs it at the target on a random cooldown and
 * then spawns the next one. OnEndUpdate turns the unit toward its target and sets
 * rotationAllowShoot. OnAttackPossible starts Attack only when that flag is set and the timer has
 * run out, capturing the target in currentAttackTarget. ThrowWeapon releases the held object
 * toward that captured target with a computed velocity and schedules RespawnWeapon at half the new
 * cooldown.
 */
using UnityEngine;

public class Thrower_AI : AI
{
    public float minShootInterval = 5;
    public float maxShootInterval = 7.5f;
    public GameObject throwPrefab;
    public Vector3 throwObjectPosition;
    public Vector3 throwObjectRotation;
    
    /// <summary>
    /// Maps the distance to the throw point onto the last argument of Math3D.TrajectoryVelocity;
    /// with the default keys, 0 gives 0.5, 15 gives 1.0 and 30 gives 1.5.
    /// </summary>
    public AnimationCurve flyCurve = new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(30f, 1.5f));

    public UnitAsset.ThrowerAISettings.ThrowerAnimType animType;

    /// <summary>
    /// Cooldown in seconds; attacks wait while it is above zero. It starts at half of
    /// maxShootInterval, which is 3.75 with the defaults.
    /// </summary>
    private float timer;

    private bool rotationAllowShoot;

    /// <summary>
    /// Heading error in degrees below which the unit stops turning and may throw.
    /// </summary>
    private const float rotationYTargetLimit = 0.5f;

    private GameObject currentWeapon;
    /// <summary>
    /// Every collider on the unit, gathered at runtime so that each new throwable can ignore
    /// collisions with its own thrower.
    /// </summary>
    private Collider[] c;

    private Transform currentAttackTarget;

    protected override void OnAwake()
    {
        if (GameManager.IsCustomBattleRuntime)
        {
            c = gameObject.GetComponentsInChildren<Collider>();
            // On death the held object is dropped as a free physics body and destroyed after a
            // random despawn time.
            gameObject.GetComponent<HealthComponent>().onKill += () =>
            {
                if (currentWeapon != null)
                {
                    currentWeapon.transform.SetParent(null);
                    Rigidbody wr = currentWeapon.GetComponent<Rigidbody>();
                    if (wr != null)
                    {
                        wr.useGravity = true;
                        wr.isKinematic = false;
                        wr.constraints = RigidbodyConstraints.None;
                    }

                    Destroy(currentWeapon, Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
                }
            };

            // A projectile already under the unit is adopted as the held object.
            Projectile p = gameObject.GetComponentInChildren<Projectile>();

            if (p != null)
            {
                currentWeapon = p.gameObject;
            }
        }

        timer = maxShootInterval * 0.5f;
    }

    protected override void OnUpdate()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    protected override void OnEndUpdate()
    {
        // Turns only when the unit is not a rider, has a target, and is either in a vehicle or has
        // the relevant agent stopped; otherwise rotationAllowShoot keeps its last value.
        if (!isRider && target != null && ((isInVehicle || (!isOnShip && agent.IsStopped) || (isOnShip && shipAgent.IsStopped))))
        {
            float angle = thisTransform.rotation.eulerAngles.y;
            float newAngle = Quaternion.LookRotation(currentTargetPos - currentPos).eulerAngles.y;
            // Eases by Time.deltaTime*2.5 of the gap each frame, so a 90-degree gap closes by
            // about 3.75 degrees in a 60 fps frame.
            float lerpAngle = Mathf.LerpAngle(angle, newAngle, Time.deltaTime * 2.5f);

            if (Mathp.Abs(newAngle - angle) > rotationYTargetLimit)
            {
                thisTransform.rotation = Quaternion.Euler(0, lerpAngle, 0);
                rotationAllowShoot = false;
            }
            else
            {
                rotationAllowShoot = true;
            }
        }
    }

    private void RespawnWeapon()
    {
        currentWeapon = Instantiate(throwPrefab);
        currentWeapon.transform.SetParent(animHelper.rightHand_end);
        currentWeapon.transform.localPosition = throwObjectPosition;
        currentWeapon.transform.localRotation = Quaternion.Euler(throwObjectRotation);

        Projectile p = currentWeapon.GetComponent<Projectile>();

        // The new object stays deactivated and is kept from auto-destroying until it is thrown.
        p.deactivated = true;
        p.dontAutoDestroy = true;

        if (GameManager.IsCustomBattleRuntime)
        {
            Collider cg = currentWeapon.GetComponent<Collider>();

            // c is only filled at runtime, which matches this guard.
            for (int i = 0; i < c.Length; i++)
            {
                Physics.IgnoreCollision(c[i], cg);
            }
        }
    }

    protected override void OnAttackPossible()
    {
        if (timer > 0 || !rotationAllowShoot)
            return;

        if (Target != null)
        {
            // A new attack is not started while layer 1 is already in Attack, so the captured
            // target is not replaced mid-throw.
            if (!an.GetCurrentAnimatorStateInfo(1).IsName("Attack"))
            {
                currentAttackTarget = Target.transform;
                
                an.Play("Attack");
            }
        }
    }

    private void ThrowWeapon()
    {
        if (currentWeapon == null || target == null)
            return;

        // The next cooldown is drawn before the release, and it also sets the respawn delay below.
        timer = Random.Range(minShootInterval, maxShootInterval);

        Rigidbody r = currentWeapon.GetComponent<Rigidbody>();
        currentWeapon.transform.SetParent(null);
        currentWeapon.GetComponent<Projectile>().deactivated = false;
        r.isKinematic = false;
        r.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        r.useGravity = true;
        r.constraints = RigidbodyConstraints.None;

        // Aims between 40% and 80% of UnitHeight above the target's position.
        Vector3 throwTarget = currentAttackTarget.transform.position + Vector3.up * Random.Range(UnitHeight * 0.4f, UnitHeight * 0.8f);

        r.velocity = Math3D.TrajectoryVelocity(currentWeapon.transform.position, throwTarget, flyCurve.Evaluate(Vector3.Distance(currentWeapon.transform.position, throwTarget)));

        LookAtVelocity v = currentWeapon.GetComponent<LookAtVelocity>();

        if (v != null)
        {
            v.enabled = true;
        }

        // A cooldown of 6 s, for example, puts a new object in the hand after 3 s.
        Invoke("RespawnWeapon", timer * 0.5f);
    }

    internal void SetPrefab(GameObject throwPrefab)
    {
        // The first prefab spawns a held object at once; later calls only change what the next
        // respawn creates.
        if (this.throwPrefab == null)
        {
            this.throwPrefab = throwPrefab;
            RespawnWeapon();
        }
        else
        {
            this.throwPrefab = throwPrefab;
        }
    }
}
