/*
 * Runs a catapult that holds a frozen stone at its spawn point, waits out a random cooldown, then
 * plays the arm animation, whose event calls Shoot to launch the stone. Reload, OnAttackPossible
 * and Shoot share currentProjectile. It stays null from launch until Reload runs three seconds
 * later, which blocks new attacks in that gap.
 */
using UnityEngine;

public class Catapult : SiegeWeapon
{

    // Projectile flight time by distance to target
    private AnimationCurve projectileFlyTime = new AnimationCurve
    {
        keys = new Keyframe[]
        {
            new Keyframe(20f, 1f),
            new Keyframe(100f, 3.5f),
            new Keyframe(200f, 7.5f)
        }
    };

    // Projectile prefab to be used
    public GameObject projectile;

    // Mechanics to trigger shot animation
    public Transform mechanics;

    // Collider of vehicle to ignore collisions with after projectile is fired
    public Collider mainCollider;

    // Transform to serve as the parent of spawned projectiles
    public Transform projectileSpawnPoint;

    // Rigidbody of currently loaded projectile
    private Rigidbody currentProjectile;

    // Target's position at fire time
    private Vector3 targetPos = Mathp.zeroVector;

    protected override void OnStart()
    {
        Reload();
        // The first shot comes after a quarter of a normal interval, e.g. a range of 4 to 8 gives
        // a first wait of 1 to 2 seconds.
        timer = Random.Range(timerRange.x, timerRange.y) * 0.25f;
    }

    protected override void OnUpdate()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
        }
    }

    protected override void OnAttackPossible()
    {
        if (!(timer > 0f) && !(currentProjectile == null))
        {
            timer = Random.Range(timerRange.x, timerRange.y);
            // Aim is fixed when the wind-up starts, so a target moving during the animation is not
            // followed.
            targetPos = currentTargetPos;
            mechanics.GetComponent<Animation>().Play();
        }
    }

    public override void Shoot(bool isFromPlayer = false)
    {
        if (!(currentProjectile == null))
        {
            // Player-triggered shots, and any with _ipC set, aim at playerTargetPos instead.
            if (isFromPlayer || _ipC)
            {
                targetPos = playerTargetPos;
            }

            currentProjectile.transform.SetParent(null);
            // Without these the released stone would collide with the catapult's own arm and body
            // at launch.
            Physics.IgnoreCollision(currentProjectile.GetComponent<Collider>(), mechanics.GetComponent<Collider>());
            Physics.IgnoreCollision(currentProjectile.GetComponent<Collider>(), mainCollider);

            currentProjectile.constraints = RigidbodyConstraints.None;
            currentProjectile.useGravity = true;
            // Flight time comes from the curve, using the distance from currentPos to targetPos;
            // e.g. a distance of 100 gives 3.5. Non-player shots, and any with _ipC set, aim 1 to
            // 3 units higher.
            currentProjectile.velocity = Math3D.TrajectoryVelocity(
                currentProjectile.transform.position,
                targetPos + (!isFromPlayer || _ipC
                    ? new Vector3(0f, Random.Range(1f, 3f), 0f)
                    : Mathp.zeroVector),
                projectileFlyTime.Evaluate(Vector3.Distance(currentPos, targetPos))
            );

            var projectileComponent = currentProjectile.GetComponent<CatapultProjectile>();
            if (projectileComponent != null)
            {
                projectileComponent.damage = 1000f;
                projectileComponent.deactivated = false;
            }

            // Clearing the reference stops a second Shoot on the same stone. Reload is invoked by
            // name, so renaming it breaks reloading.
            currentProjectile = null;
            Invoke("Reload", 3f);
        }
    }

    public void Reload()
    {
        // The stone spawns far away and is then parented and zeroed at the spawn point. It is
        // frozen and deactivated, so contacts while it is loaded deal no damage.
        currentProjectile = Instantiate(projectile, new Vector3(10000f, 10000f, 10000f), Quaternion.identity).GetComponent<Rigidbody>();
        currentProjectile.GetComponent<CatapultProjectile>().deactivated = true;
        currentProjectile.transform.SetParent(projectileSpawnPoint);
        currentProjectile.transform.localPosition = Mathp.zeroVector;
        currentProjectile.constraints = RigidbodyConstraints.FreezeAll;
    }

}
