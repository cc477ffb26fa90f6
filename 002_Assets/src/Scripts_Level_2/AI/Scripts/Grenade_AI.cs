/*
 * A grenade instance is parented to the hand with its physics off, and OnUpdate respawns one once
 * the cooldown ends. OnAttackPossible detaches it, switches physics on and gives it a ballistic
 * velocity towards the target. With waitUntilPreviousObjectHasBeenDestroyed, no new grenade
 * appears while the last thrown one still exists.
 */
using UnityEngine;

// Holds a grenade (or other throwable) in its right hand and throws it at its target every throwTimerRange seconds.
public class Grenade_AI : AI
{
    // Horizontal throw speed at a multiplier of 1.
    private const float throwSpeed = 15f;

    public GameObject grenadePrefab;
    public Vector2 throwTimerRange = new Vector2(5f, 8f);
    // Aim at the middle of the target's height instead of its feet.
    public bool calcUnitHeight;
    public float throwForceMultiplier = 1f;
    public bool waitUntilPreviousObjectHasBeenDestroyed;

    private GameObject currentGrenade;
    private GameObject lastThrown;
    private float timer;

    protected override void OnStart()
    {
        // The first throw can come after half the shortest interval, e.g. 2.5 s with the default
        // range.
        timer = throwTimerRange.x * 0.5f;
        RespawnGrenade();
    }

    public void RespawnGrenade()
    {
        // Nothing spawns without a prefab or a hand to hold it, or while one is already held.
        if (grenadePrefab == null || currentGrenade != null || animHelper == null)
            return;

        currentGrenade = Instantiate(grenadePrefab);
        currentGrenade.transform.SetParent(animHelper.rightHand_end);
        currentGrenade.transform.localPosition = Vector3.zero;
        currentGrenade.transform.localRotation = Quaternion.identity;
        // While held it is kinematic and without gravity, and its Grenade or Projectile is
        // deactivated.
        SetThrown(currentGrenade, false);
    }

    protected override void OnUpdate()
    {
        if (timer > 0)
            timer -= Time.deltaTime;
        else if (currentGrenade == null && (!waitUntilPreviousObjectHasBeenDestroyed || lastThrown == null))
            RespawnGrenade();
    }

    protected override void OnEndUpdate()
    {
        if (IsStopped)
            TurnToTarget();
    }

    protected override void OnAttackPossible()
    {
        if (timer > 0 || currentGrenade == null)
            return;

        Vector3 from = currentGrenade.transform.position;
        Vector3 to = currentTargetPos + (calcUnitHeight ? Vector3.up * CurrentTargetData.targetHeight * 0.5f : Vector3.zero);
        // Flight time is distance over speed: 30 units at multiplier 1 take 2 s; the 0.1 s floor
        // keeps very close throws from getting huge velocities.
        float time = Mathp.Max(Vector3.Distance(from, to) / (throwSpeed * throwForceMultiplier), 0.1f);

        if (!noAnimator && an != null)
            an.Play("Grenade", 1);

        // Detached before physics is switched on, so it no longer follows the hand.
        currentGrenade.transform.SetParent(null);
        SetThrown(currentGrenade, true);
        Rigidbody rb = currentGrenade.GetComponent<Rigidbody>();
        if (rb != null)
            rb.velocity = Math3D.TrajectoryVelocity(from, to, time);

        // Kept only so waitUntilPreviousObjectHasBeenDestroyed can tell when it is gone.
        lastThrown = currentGrenade;
        currentGrenade = null;
        timer = SkillCooldown(throwTimerRange);
    }

    private static void SetThrown(GameObject go, bool thrown)
    {
        Rigidbody rb = go.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = !thrown;
            rb.useGravity = thrown;
            // Continuous detection while flying keeps the fast grenade from passing through thin
            // colliders.
            rb.collisionDetectionMode = thrown ? CollisionDetectionMode.ContinuousDynamic : CollisionDetectionMode.Discrete;
        }

        Grenade grenade = go.GetComponent<Grenade>();
        if (grenade != null)
            grenade.deactivated = !thrown;

        Projectile projectile = go.GetComponent<Projectile>();
        if (projectile != null)
            projectile.deactivated = !thrown;
    }
}
