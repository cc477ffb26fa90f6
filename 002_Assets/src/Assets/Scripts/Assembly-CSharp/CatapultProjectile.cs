/*
 * Applies a catapult stone's impact. While the stone is active, each trigger contact scales damage
 * by the struck armor's Impact result and the body part multiplier. It adds the result to the
 * HealthComponent on the struck object's root and plays one impact sound, chosen by armor material
 * or, without armor, by collider tag. Catapult sets damage and clears deactivated at launch. Two
 * seconds after a contact the stone deactivates, and it is destroyed 17.5 seconds after a contact.
 */
using UnityEngine;

public class CatapultProjectile : MonoBehaviour
{
    // Total damage to be dealt
    [HideInInspector]
    public float damage;

    // Nullifies collisions
    [HideInInspector]
    public bool deactivated;

    // Data for base bullet to be used upon impact
    private Bullet bullet = new Bullet(BulletDatabase.Caliber._Other_Blunt, 0f, 150f, 0f, 1, 0f);

    // List of impact sound effects on body hit
    [Header("AudioData")]
    public AudioEffectCollection bodyImpactEffects;

    /// <summary>
    /// Used when there is no armor and the tag matches none of the switch cases.
    /// </summary>
    public AudioEffectCollection defaultImpactEffects;

    // List of impact sound effects on metal hit
    public AudioEffectCollection metalImpactEffects;

    public AudioEffectCollection shieldImpactEffects;

    public AudioEffectCollection softArmorImpactEffects;

    public AudioEffectCollection stoneImpactEffects;

    public AudioEffectCollection woodImpactEffects;

    private void OnTriggerEnter(Collider col)
    {
        if (deactivated)
        {
            return;
        }

        // Further contacts in the next two seconds still count, so a bouncing stone can hit
        // several colliders.
        Invoke("Deactivate", 2f);
        var root = col.transform.root;
        var soundPlayed = false;
        // Example: 1000 damage, armor Impact 0.4 and body part multiplier 1.5 give 600.
        var totalDamage = damage;
        var armor = col.GetComponent<Armor>();
        var bodyPart = col.GetComponent<BodyPart>();

        if (armor != null)
        {
            // Armor of class None does not scale damage but still picks the armor sound.
            if (armor.armorClass != Armor.ArmorClass.None)
            {
                float impact = armor.Impact(bullet);
                totalDamage *= impact;
            }

            if (armor.isMetal)
            {
                AudioEffectManager.Play(
                    ref metalImpactEffects.effects[metalImpactEffects.RandomIndex],
                    metalImpactEffects.volume,
                    metalImpactEffects.volume * 0.5f,
                    transform.position
                );
                soundPlayed = true;
            }
            else
            {
                AudioEffectManager.Play(
                    ref softArmorImpactEffects.effects[softArmorImpactEffects.RandomIndex],
                    softArmorImpactEffects.volume * 0.5f,
                    softArmorImpactEffects.volume,
                    transform.position
                );
                soundPlayed = true;
            }
        }

        if (bodyPart != null)
        {
            totalDamage *= bodyPart.damageMultiplier;
        }

        // Damage goes to the root, so hitting any child collider harms the whole object. Without a
        // HealthComponent only the sound plays.
        if (root.GetComponent<HealthComponent>() != null)
        {
            root.GetComponent<HealthComponent>().AddDamage(totalDamage);
        }

        if (!soundPlayed)
        {
            // Reached only when the collider has no Armor, since both armor branches set
            // soundPlayed. The Concrete tag uses stoneImpactEffects.
            switch (col.tag)
            {
                case "BodyPart":
                    AudioEffectManager.Play(
                        ref bodyImpactEffects.effects[bodyImpactEffects.RandomIndex],
                        bodyImpactEffects.volume * 0.5f,
                        bodyImpactEffects.volume,
                        transform.position
                    );
                    break;

                case "Wood":
                    AudioEffectManager.Play(
                        ref woodImpactEffects.effects[woodImpactEffects.RandomIndex],
                        woodImpactEffects.volume * 0.5f,
                        woodImpactEffects.volume,
                        transform.position
                    );
                    break;

                case "Metal":
                    AudioEffectManager.Play(
                        ref metalImpactEffects.effects[metalImpactEffects.RandomIndex],
                        metalImpactEffects.volume * 0.5f,
                        metalImpactEffects.volume,
                        transform.position
                    );
                    break;

                case "Concrete":
                    AudioEffectManager.Play(
                        ref stoneImpactEffects.effects[stoneImpactEffects.RandomIndex],
                        stoneImpactEffects.volume * 0.5f,
                        stoneImpactEffects.volume,
                        transform.position
                    );
                    break;

                default:
                    AudioEffectManager.Play(
                        ref defaultImpactEffects.effects[defaultImpactEffects.RandomIndex],
                        defaultImpactEffects.volume * 0.5f,
                        defaultImpactEffects.volume,
                        transform.position
                    );
                    break;
            }
        }

        Destroy(gameObject, 17.5f);
    }

    /// <summary>
    /// Invoked by name from OnTriggerEnter, so renaming it breaks the delayed deactivation.
    /// </summary>
    private void Deactivate()
    {
        deactivated = true;
    }

}
