/*
 * Handles a cannon projectile hitting something through its trigger collider. On a counted hit it
 * scales damage by any Armor and BodyPart on the struck collider, passes the result to a
 * HealthComponent on the hierarchy root, plays an impact sound and deactivates itself. If set to
 * explode, it also spawns an explosion effect, optional fragments and a separate explosion sound,
 * then destroys itself at once.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class CannonProjectile : MonoBehaviour
    {
        /// <summary>
        /// Base damage before the armor and body-part multipliers.
        /// </summary>
        public float damage;
        /// <summary>
        /// Set after the first counted hit; while it is true, every later trigger is ignored.
        /// </summary>
        [HideInInspector]
        public bool deactivated;
        public bool explodeOnImpact;
        public GameObject explosionParticleSystemPrefab;
        public AudioClip explosionSound;
        public bool scatter;
        /// <summary>
        /// Read only when scatter and explodeOnImpact are both set; each prefab needs a Rigidbody,
        /// because the code sets its velocity.
        /// </summary>
        public GameObject[] projectileFragments;

        [Header("AudioData")]
        public AudioEffectCollection bodyImpactEffects;
        public AudioEffectCollection defaultImpactEffects;
        public AudioEffectCollection metalImpactEffects;
        public AudioEffectCollection shieldImpactEffects;
        public AudioEffectCollection softArmorImpactEffects;
        public AudioEffectCollection stoneImpactEffects;
        public AudioEffectCollection woodImpactEffects;
        /// <summary>
        /// Fixed bullet description passed to Armor.Impact when armor is struck.
        /// </summary>
        private Bullet bullet = new Bullet(BulletDatabase.Caliber._Other_Blunt, 0f, 150f, 0f, 1, 0f);

        void OnTriggerEnter(Collider col)
        {
            if (deactivated)
                return;

            // Hits on weapons, their helper colliders and shields play a shield sound and return
            // without setting deactivated, so the projectile stays live.
            if (col.tag == "Weapon")
            {
                AudioEffectManager.Play(ref shieldImpactEffects.effects[shieldImpactEffects.RandomIndex], shieldImpactEffects.volume, shieldImpactEffects.volume * 0.5f, transform.position);
                return;
            }
            if (col.tag == "WeaponHelpCollider")
            {
                AudioEffectManager.Play(ref shieldImpactEffects.effects[shieldImpactEffects.RandomIndex], shieldImpactEffects.volume, shieldImpactEffects.volume * 0.5f, transform.position);
                return;
            }
            if (col.tag == "Shield")
            {
                AudioEffectManager.Play(ref shieldImpactEffects.effects[shieldImpactEffects.RandomIndex], shieldImpactEffects.volume, shieldImpactEffects.volume * 0.5f, transform.position);
                return;
            }

            // Health is looked up on the root, so a hit on any child collider damages the whole
            // hierarchy.
            Transform root = col.transform.root;
            bool playArmorSound = false;
            float damageToBe = damage;

            Armor armorComponent = col.GetComponent<Armor>();
            BodyPart bodyPartComponent = col.GetComponent<BodyPart>();

            if (armorComponent != null)
            {
                if (armorComponent.armorClass != Armor.ArmorClass.None)
                {
                    // Impact's return value is used as a multiplier: damage 100 and a return of
                    // 0.4 leave 40.
                    float decreaseInDamage = armorComponent.Impact(bullet);
                    damageToBe *= decreaseInDamage;
                }

                // Any armor, even with ArmorClass None, plays an armor sound and suppresses the
                // tag-based sound below.
                if (armorComponent.isMetal)
                {
                    AudioEffectManager.Play(ref metalImpactEffects.effects[metalImpactEffects.RandomIndex], metalImpactEffects.volume, metalImpactEffects.volume * 0.5f, transform.position);
                    playArmorSound = true;
                }
                else
                {
                    AudioEffectManager.Play(ref softArmorImpactEffects.effects[softArmorImpactEffects.RandomIndex], softArmorImpactEffects.volume * 0.5f, softArmorImpactEffects.volume, transform.position);
                    playArmorSound = true;
                }
            }

            if (bodyPartComponent != null)
            {
                // Multipliers stack: continuing the example, a body-part multiplier of 2 turns 40
                // into 80.
                damageToBe *= bodyPartComponent.damageMultiplier;
            }

            if (root.GetComponent<HealthComponent>() != null)
                root.GetComponent<HealthComponent>().AddDamage(damageToBe);

            if (!playArmorSound)
            {
                switch (col.tag)
                {
                    case "BodyPart":
                        AudioEffectManager.Play(ref bodyImpactEffects.effects[bodyImpactEffects.RandomIndex], bodyImpactEffects.volume * 0.5f, bodyImpactEffects.volume, transform.position);
                        break;
                    case "Wood":
                        AudioEffectManager.Play(ref woodImpactEffects.effects[woodImpactEffects.RandomIndex], woodImpactEffects.volume * 0.5f, woodImpactEffects.volume, transform.position);
                        break;
                    case "Metal":
                        AudioEffectManager.Play(ref metalImpactEffects.effects[metalImpactEffects.RandomIndex], metalImpactEffects.volume * 0.5f, metalImpactEffects.volume, transform.position);
                        break;
                    case "Concrete":
                        AudioEffectManager.Play(ref stoneImpactEffects.effects[stoneImpactEffects.RandomIndex], stoneImpactEffects.volume * 0.5f, stoneImpactEffects.volume, transform.position);
                        break;
                    default:
                        AudioEffectManager.Play(ref defaultImpactEffects.effects[defaultImpactEffects.RandomIndex], defaultImpactEffects.volume * 0.5f, defaultImpactEffects.volume, transform.position);
                        break;
                }
            }

            // Without explodeOnImpact, the projectile stays in the scene until this delayed
            // destroy removes it.
            deactivated = true;
            Destroy(gameObject, 7f);

            if (explodeOnImpact)
            {
                Destroy(Instantiate(explosionParticleSystemPrefab, transform.position, Quaternion.identity), 5f);
                if (scatter)
                {
                    // The integer Range excludes its upper bound, so 5 or 6 fragments spawn.
                    int nrOfObjects = Random.Range(5, 7);
                    Vector3 spawnPos = transform.position;
                    for (int i = 0; i < nrOfObjects; ++i)
                    {
                        GameObject obj = Instantiate(projectileFragments[Random.Range(0, projectileFragments.Length)]);
                        obj.transform.position = spawnPos;
                        // Each axis gets a random value in [-1, 1] scaled by 100, so fragment
                        // speeds vary in both direction and size.
                        obj.GetComponent<Rigidbody>().velocity = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 100f;
                    }
                }

                // The sound plays from its own object, so it outlives the projectile destroyed
                // below; the holder is removed after 5 seconds.
                GameObject audioSourceHolderObject = new GameObject("AudioSource");
                audioSourceHolderObject.transform.position = transform.position;
                AudioSource source = audioSourceHolderObject.AddComponent<AudioSource>();
                source.rolloffMode = AudioRolloffMode.Logarithmic;
                source.maxDistance = 150f;
                source.volume = 0.2f;
                source.loop = false;
                source.clip = explosionSound;
                source.spatialBlend = 1f;
                source.Play();
                Destroy(audioSourceHolderObject, 5f);

                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sets the same flag the trigger handler checks, so no later hits are processed.
        /// </summary>
        void Deactivate()
        {
            deactivated = true;
        }
    }
}
