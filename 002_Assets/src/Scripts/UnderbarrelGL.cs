/*
 * Single-round launcher grip for a ModernWeapon. Awake fills the magazine to capacity. Shoot
 * spends a round, spawns the projectile with a set velocity and arms it if it is a Grenade. Reload
 * sets the round count. Every sound is played through Owner with this launcher's audio data
 * swapped in for the call.
 */
using UnityEngine;

public class UnderbarrelGL : WeaponGrip
{
    public int magazineCapacity = 1;
    public Transform bulletSpawnPoint;
    public Vector3 bulletSpawnDirection;
    public float bulletForce;
    public GameObject projectilePrefab;

    public BulletDatabase.Caliber caliber;

    private int magazineContent;

    public int MagazineContent
    {
        get { return magazineContent; }
    }

    public float damage;
    public float damageRange;

    public ModernWeapon Owner {get;set;}

    public WeaponAudioData audioData;
    private WeaponAudioData tempAudioData;

    void Awake()
    {
        magazineContent = magazineCapacity;
    }

    public bool Shoot()
    {
        // return false, if magazine is empty

        if (magazineContent <= 0)
        {
            // With an empty magazine only the empty-shot sound plays; with no Owner nothing is
            // heard. The owner's audioData is swapped and then restored so its own sounds keep
            // their data.
            if (Owner != null)
            {
                tempAudioData = Owner.audioData;
                Owner.audioData = audioData;
                Owner.PlayEmptyShotSound();
                Owner.audioData = tempAudioData;
            }

            return false;
        }

        magazineContent -= 1;

        // spawn projectile

        GameObject projectile;
        Rigidbody rgb;

        projectile = (GameObject)Instantiate(projectilePrefab, bulletSpawnPoint.position, Quaternion.identity);

        rgb = projectile.GetComponent<Rigidbody>();
        if (rgb != null)
        {
            // The direction is local to the spawn point and becomes world space, scaled by
            // bulletForce; e.g. (0,0,1) with force 30 gives 30 units/s along the spawn point's
            // forward axis. Velocity is set directly, not added as a force.
            rgb.velocity = bulletSpawnPoint.TransformDirection(bulletSpawnDirection) * bulletForce;
        }

        // handle grenade

        Grenade grenade = projectile.GetComponent<Grenade>();
        if (grenade != null)
        {
            // Clearing deactivated lets the grenade act, with this launcher's impact damage and
            // range.
            grenade.deactivated = false;
            grenade.impactDamage = damage;
            grenade.impactDamageRange = damageRange;
        }

        // fire sounds

        if (Owner != null)
        {
            tempAudioData = Owner.audioData;
            Owner.audioData = audioData;
            Owner.PlaySimpleShotSound();
            Owner.audioData = tempAudioData;
        }

        return true;
    }

    public void Reload(int amount = 1)
    {
        // The count is replaced, not increased, so Reload() with the default sets exactly one
        // round.
        magazineContent = amount;

        if (Owner != null)
        {
            tempAudioData = Owner.audioData;
            Owner.audioData = audioData;
            Owner.PlayInsertMagazineSound();
            Owner.audioData = tempAudioData;
        }
    }

}
