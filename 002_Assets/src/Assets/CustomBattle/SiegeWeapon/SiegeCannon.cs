/*
 * Fires either one physics cannonball or a spread of five or six scatter pieces at a target, on a
 * random cooldown. The base class calls OnAttackPossible while the target is in range. That method
 * picks an aim point just above the target and calls Shoot, which a player can also call directly
 * with their own aim point. Each projectile's launch velocity comes from a flight time looked up
 * by distance. Every shot plays muzzle particles, smoke and a positional sound.
 */
using UnityEngine;
using Assets.Scripts;

public class SiegeCannon : SiegeWeapon
{
    public Transform projectileSpawnPoint;

    public GameObject projectilePrefab;
    public GameObject[] projectileScatters;

    public ParticleSystem shotParticleSystem;
    public ParticleSystem smokeParticleSystem;
    public AudioClip shotSound;

    /// <summary>
    /// Maps launch-to-target distance in units to flight time in seconds. At the keys 20, 100 and
    /// 200 units it gives 0.35, 1.75 and 3.5 s, so farther shots take longer in the air.
    /// </summary>
    private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe(20f, 0.35f), new Keyframe(100f, 1.75f), new Keyframe(200, 3.5f));

    private Collider thisCollider;
    AudioSource audioSource;

    private Vector3 targetPos = Mathp.zeroVector;
    
    protected override void OnStart()
    {
        // The first cooldown is half a normal one, so a freshly placed cannon fires sooner.
        timer = Random.Range(timerRange.x, timerRange.y) * 0.5f;
        thisCollider = gameObject.GetComponentInFirstChildRow<Collider>();
        
        // The audio source is added here. Its volume is read from the sound settings once, at
        // start.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = 1.0f;
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        audioSource.maxDistance = 150f;
        audioSource.clip = shotSound;
        audioSource.volume = 0.5f * Settings.soundEffectVolume;
    }

    protected override void OnUpdate()
    {
        if (timer > 0) timer -= Time.deltaTime;
    }

    protected override void OnAttackPossible()
    {
        if (timer > 0) return;
        // Aims 2 to 3 units above the target's position rather than at its base.
        targetPos = currentTargetPos + Vector3.up * Random.Range(2f, 3f);
        Shoot();
    }

    public override void Shoot(bool isFromPlayer = false)
    {
        // Checked again here because a player can call Shoot directly without going through
        // OnAttackPossible.
        if (timer > 0) return;
        timer = Random.Range(timerRange.x, timerRange.y);
        // A player shot replaces the AI aim point with the player's chosen target.
        if (isFromPlayer) targetPos = playerTargetPos;
        if (projectilePrefab != null)
        {
            GameObject projObject = GameObject.Instantiate(projectilePrefab);
            // Stops the projectile from hitting the cannon it spawns inside. This expects the
            // prefab to carry both a MeshCollider and a SphereCollider.
            Physics.IgnoreCollision(thisCollider, projObject.GetComponent<MeshCollider>());
            Physics.IgnoreCollision(thisCollider, projObject.GetComponent<SphereCollider>());
            projObject.transform.position = projectileSpawnPoint.position;
            projObject.GetComponent<CannonProjectile>().deactivated = false;
            projObject.GetComponent<Rigidbody>().velocity = Math3D.TrajectoryVelocity(projObject.transform.position, targetPos, projectileFlyTime.Evaluate(Vector3.Distance(projObject.transform.position, targetPos)));
        }
        else
        {
            // Integer Random.Range excludes its upper bound, so this gives 5 or 6 pieces.
            int count = Random.Range(5, 7);
            for (int i = 0; i < count; ++i)
            {
                GameObject projObject = GameObject.Instantiate(projectileScatters[Random.Range(0, projectileScatters.Length)]);
                MeshCollider[] colliders = projObject.GetComponents<MeshCollider>();
                for (int j = 0; j < colliders.Length; ++j)
                {
                    Physics.IgnoreCollision(thisCollider, colliders[j]);
                }
                projObject.transform.position = projectileSpawnPoint.position;
                Rigidbody rb = projObject.GetComponent<Rigidbody>();
                projObject.GetComponent<CannonProjectile>().deactivated = false;
                Vector3 velocity = Math3D.TrajectoryVelocity(projObject.transform.position, targetPos, projectileFlyTime.Evaluate(Vector3.Distance(projObject.transform.position, targetPos)));
                float force = velocity.magnitude;
                // Each axis of the unit direction is nudged by up to 0.05, and the result is
                // scaled by the original speed. This spreads the pieces into a cone around the
                // exact trajectory.
                velocity = (velocity.normalized + new Vector3(Random.Range(-0.05f, 0.05f), Random.Range(-0.05f, 0.05f), Random.Range(-0.05f, 0.05f))) * force;
                rb.velocity = velocity;
            }
        }

        shotParticleSystem.Play();
        smokeParticleSystem.Play();
        audioSource.Play();
    }
}
