/*
 * A bolt waits frozen on the spawn point until fired. A shot needs the timer run out and a bolt
 * loaded, and it restarts the timer from timerRange; Reload brings the next bolt reloadTime
 * seconds later. The AI fires through OnAttackPossible at its target, while a player shot or _ipC
 * aims at playerTargetPos. Either way the bolt flies a gravity arc whose flight time grows with
 * distance.
 */
using UnityEngine;

// A bolt thrower. A fixed ballista (canMove off) turns its horizontal mechanic instead of its base.
public class Ballista : SiegeWeapon
{
    public Transform horizontalMechanic;

    public GameObject projectile;
    public Transform projectileSpawnPoint;
    public Collider mainCollider;
    public float damage = 150f;
    public float reloadTime = 4f;

    /// <summary>
    /// Flight time by distance is 0.5 s at 20, 1.5 s at 100, and 3 s at 200 and beyond. The keys
    /// have flat tangents, so 60 gives exactly 1.0 s.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe(20f, 0.5f), new Keyframe(100f, 1.5f), new Keyframe(200f, 3f));

    private Rigidbody currentProjectile;
    private Vector3 targetPos = Mathp.zeroVector;

    protected override void OnStart()
    {
        // The first shot comes after a quarter of a normal wait; in the custom battle editor no
        // bolt is loaded at start.
        timer = Random.Range(timerRange.x, timerRange.y) * 0.25f;
        if (!GameManager.IsCustomBattleEditor)
        {
            Reload();
        }
    }

    protected override void OnUpdate()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
        }
        if (!canRotate && !_ipC && controlUnitAI != null && controlUnitAI.Target != null)
        {
            Vector3 dir = currentTargetPos - horizontalMechanic.position;
            // A target straight above or below gives no heading to turn to.
            if (dir.x != 0f || dir.z != 0f)
            {
                Vector3 euler = horizontalMechanic.eulerAngles;
                euler.y = Mathf.MoveTowardsAngle(euler.y, Quaternion.LookRotation(dir).eulerAngles.y, Time.deltaTime * rotateSpeed * 10f);
                horizontalMechanic.rotation = Quaternion.Euler(euler);
            }
        }
    }

    protected override void OnAttackPossible()
    {
        if (timer > 0f) return;
        // The AI aims one unit above the target's position.
        targetPos = currentTargetPos + Vector3.up;
        Shoot();
    }

    public override void Shoot(bool isFromPlayer = false)
    {
        if (timer > 0f || currentProjectile == null) return;
        timer = Random.Range(timerRange.x, timerRange.y);
        if (isFromPlayer || _ipC) targetPos = playerTargetPos;

        currentProjectile.transform.SetParent(null);
        currentProjectile.constraints = RigidbodyConstraints.None;
        currentProjectile.useGravity = true;
        Projectile p = currentProjectile.GetComponent<Projectile>();
        if (p != null)
        {
            p.damage = damage;
            p.isFromPlayer = isFromPlayer;
            p.deactivated = false;
        }
        LookAtVelocity lav = currentProjectile.GetComponent<LookAtVelocity>();
        if (lav != null) lav.enabled = true;
        // A flat 60-unit shot takes 1.0 s, so its start velocity is 60 forward and 4.9 up against
        // gravity of 9.81.
        currentProjectile.velocity = Math3D.TrajectoryVelocity(currentProjectile.transform.position, targetPos,
            projectileFlyTime.Evaluate(Vector3.Distance(currentProjectile.transform.position, targetPos)));

        currentProjectile = null;
        // Invoke finds Reload by its name; until it runs, currentProjectile stays null and Shoot
        // does nothing.
        Invoke("Reload", reloadTime);
    }

    public void Reload()
    {
        if (currentProjectile != null) return;
        GameObject obj = Instantiate(projectile);
        obj.transform.SetParent(projectileSpawnPoint);
        obj.transform.localPosition = Mathp.zeroVector;
        obj.transform.localRotation = Quaternion.identity;
        currentProjectile = obj.GetComponent<Rigidbody>();
        currentProjectile.constraints = RigidbodyConstraints.FreezeAll;
        currentProjectile.useGravity = false;
        Projectile p = obj.GetComponent<Projectile>();
        if (p != null) p.deactivated = true;
        LookAtVelocity lav = obj.GetComponent<LookAtVelocity>();
        if (lav != null) lav.enabled = false;
        // Keeps the released bolt from striking the ballista's own collider.
        if (mainCollider != null) Physics.IgnoreCollision(obj.GetComponent<Collider>(), mainCollider);
    }
}
