/*
 * Once the attached Grenade raises onExplode, the object freezes in place and, for ten seconds,
 * fires pooled laser projectiles outward from its centre, sweeping the launch direction round a
 * horizontal circle of the given radius. Update keeps the sweep angle and two countdowns: one
 * spacing shots by the rpm rate and one ending the burst, after which the object is destroyed
 * after a random despawn delay.
 */
using UnityEngine;

public class LaserGrenade : MonoBehaviour
{
    public float radius;
    public ObjectPoolExSettings.ObjectPoolId projectileId;
    public float bulletForce;
    public float bulletDamage;
    public float rpm;
    public WeaponAudioData audioData;
    float rpmAsShootTimer;
    ObjectPoolEx projectileObjectPool;
    float shootTimer;
    float timer;
    float currentAngle;
    Collider thisCollider;
    AudioSource source;
    Bullet bullet;
    bool deactivated = true;

    void Awake()
    {
        // Converts rounds per minute into seconds per shot, e.g. rpm 600 gives 600 / 60 = 10 shots
        // a second, so 0.1 s between shots.
        rpmAsShootTimer = 1 / (rpm / 60);

        projectileObjectPool = GameManager.GetObjectPool(projectileId);
        // The handler reads thisCollider, which is only assigned further down in Awake.
        gameObject.GetComponent<Grenade>().onExplode += delegate
        {
            transform.rotation = Quaternion.identity;
            thisCollider.attachedRigidbody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY |
                                                         RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX |
                                                         RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
            // Length of the firing burst in seconds.
            timer = 10;
            deactivated = false;
        };
        thisCollider = gameObject.GetComponent<Collider>();
        source = gameObject.AddComponent<AudioSource>();
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.maxDistance = audioData.shotSoundRange;
        source.spatialBlend = 1;
        bullet = GameManager.bulletDatabase.GetDefaultBulletStruct(BulletDatabase.Caliber._Laser);
    }

    void Update()
    {
        if (deactivated)
            return;
        // The angle is in degrees and grows 50 per second, so one full turn takes 360 / 50 = 7.2
        // s.
        currentAngle += Time.deltaTime * 50;
        timer -= Time.deltaTime;
        if (shootTimer <= 0)
        {
            // Point on the circle in the XZ plane, e.g. an angle of 90 gives (0, 0, radius).
            float posX = radius * Mathf.Cos(currentAngle * Mathf.Deg2Rad);
            float posY = radius * Mathf.Sin(currentAngle * Mathf.Deg2Rad);
            Vector3 dir = new Vector3(posX, 0, posY);
            GameObject projectile = projectileObjectPool.Get(transform.position + dir);
            Projectile proj = projectile.GetComponent<Projectile>();
            Physics.IgnoreCollision(thisCollider, projectile.GetComponent<Collider>());
            // The slight upward tilt lifts each shot, and speed scales with both bulletForce and
            // radius, since dir has length radius.
            proj.GetComponent<Rigidbody>().velocity = (dir + Vector3.up * 0.075f) * bulletForce;
            proj.deactivated = false;
            proj.SetObjectPool(projectileObjectPool);
            proj.bullet = bullet;
            proj.damage = bullet.damage;
            // shootTimer starts at zero, so the first shot leaves on the first active frame.
            shootTimer = rpmAsShootTimer;
            source.PlayOneShot(audioData.shotSounds[0], audioData.shotSoundsVolume * 0.6f * Settings.soundEffectVolume);
        }
        else
        {
            shootTimer -= Time.deltaTime;
        }

        if (timer <= 0)
        {
            // Stops firing while the delayed Destroy is pending.
            deactivated = true;
            Destroy(gameObject, Random.Range(DespawnData.minObjectTime, DespawnData.maxObjectTime));
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, radius);
        float posX = radius * Mathf.Cos(currentAngle * Mathf.Deg2Rad);
        float posY = radius * Mathf.Sin(currentAngle * Mathf.Deg2Rad);
        Gizmos.DrawLine(transform.position, transform.position + new Vector3(posX, posY, 0) * 2);
    }
}
