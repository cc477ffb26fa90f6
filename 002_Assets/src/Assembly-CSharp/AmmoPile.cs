/*
 * Refills a nearby player's ammunition from a limited stock, one batch per tick, for the caliber
 * of the weapon in hand. In a custom battle, Start builds a child sphere trigger and a 3D
 * AudioSource. Outside a custom battle it returns early and sets up neither. Update counts the
 * timer down. Once the timer is spent and the battle has begun, OnTriggerStay passes the colliding
 * player to the static AddAmmo, which Ammokit also uses. AddAmmo moves rounds out of content,
 * plays a clip, shows a HUD note and resets the timer through its ref parameter.
 */
using System;
using System.Linq;
using UnityEngine;

public class AmmoPile : MonoBehaviour
{

    public float radius = 5f;
    /// <summary>
    /// Seconds between two refills; AddAmmo writes this back into timer after each attempt on a
    /// valid tracker.
    /// </summary>
    public float tickRate = 1.5f;
    public int defaultAmountToAdd = 10;

    /// <summary>
    /// Per-caliber stock; each refill lowers the matching entry's amount, so the pile runs dry and
    /// does not refill itself.
    /// </summary>
    public Item[] content;

    public AudioClip[] getBulletsSounds;

    private AudioSource audioSource;
    /// <summary>
    /// Shared cooldown: Update lowers it and OnTriggerStay only acts when it is at or below zero.
    /// </summary>
    private float timer;

    private CharacterWeaponTracker cwt;

    public void Start()
    {
        // Outside a custom battle no trigger or AudioSource is created, so the pile never hands
        // out ammo.
        if(!GameManager.IsCustomBattleRuntime)
        {
            return;
        }
        GameObject trigger = new GameObject("Trigger");

        trigger.transform.SetParent(gameObject.transform);
        trigger.transform.localPosition = new Vector3(0, 0, 0);
        SphereCollider c = trigger.AddComponent<SphereCollider>();
        c.isTrigger = true;
        c.center = new Vector3(0, 0, 0);
        c.radius = radius;

        // The trigger sits on the character movement layer so that its contacts come from
        // characters' movement colliders.
        trigger.layer = LayerMask.NameToLayer("Character_MovementCollider");

        // Starting at tickRate makes a player who is already standing in range wait one full tick
        // before the first refill.
        timer = tickRate;

        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = 1;
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        // With logarithmic rolloff the pickup sound fades out at twice the trigger radius.
        audioSource.maxDistance = radius * 2f;
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.volume = Settings.soundEffectVolume;
    }

    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Runs for every collider in range on every physics step, so the timer check is what limits
    /// refills to one per tickRate.
    /// </summary>
    void OnTriggerStay(Collider col)
    {
        if (GameManager.IsCustomBattleRuntime && !CustomBattleRuntime.BattleStarted)
        {
            return;
        }

        if (timer > 0)
        {
            return;
        }

        // Only the player-controlled character is served; other characters in range are ignored.
        if(col.tag != "ControlledPlayer")
        {
            return;
        }

        cwt = col.GetComponent<CharacterWeaponTracker>();
        CharacterHelpComponent chc = col.GetComponent<CharacterHelpComponent>();

        AddAmmo(cwt, chc, content, ref timer, tickRate, getBulletsSounds, audioSource, defaultAmountToAdd);
    }

    /// <summary>
    /// Use this function to give ammo to a weapon tracker. Run on character stay in collision.
    /// </summary>
    /// <param name="cwt">The CharacterWeaponTracker</param>
    /// <param name="content">Ammo crate content</param>
    /// <param name="timer">(reference) Timer to check if it should add more bullets</param>
    /// <param name="tickRate">Rate timer resets to when bullets are added</param>
    /// <param name="getBulletsSounds">Array of audio clips to use when bullets are added (from crate)</param>
    /// <param name="audioSource">AudioSource component (if any)</param>
    public static void AddAmmo(CharacterWeaponTracker cwt, CharacterHelpComponent chc, Item[] content, ref float timer, float tickRate, AudioClip[] getBulletsSounds, AudioSource audioSource, int defaultAmountToAdd)
    {
        // Without a tracker holding a bullet list, nothing happens and the timer is not reset, so
        // the next physics step tries again. When there is such a list, the timer is reset even if
        // no bullets were added.
        if (cwt != null && cwt.ammunition != null && cwt.ammunition.bullets != null)
        {
            bool hasAddedBullets = false;
            int amountAdded = 0;
            BulletDatabase.Caliber caliber = BulletDatabase.Caliber._5_56x45mm;

            // Find the correct caliber for the current weapon
            BulletDatabase.Caliber targetCaliber = BulletDatabase.Caliber._5_56x45mm;
            // Falls back to 5.56x45mm when the character has no current modern weapon. In
            // grenade-launcher fire mode, the underbarrel launcher's caliber is used instead.
            if (chc != null && chc.currentModernWeapon != null)
            {
                targetCaliber = chc.currentModernWeapon.realCaliber;
                if (chc.currentModernWeapon.currentFireMode == ModernWeapon.Firemode.GL && chc.currentModernWeapon.CurrentUnderbarrelGL != null)
                {
                    targetCaliber = ((ModernWeapon)cwt.primaryWeapon).CurrentUnderbarrelGL.caliber;
                }
            }

            // Both lookups take the first entry of the target caliber; if either side lacks one,
            // or the stock is empty, no ammo is moved.
            var bulletRef = cwt.ammunition.bullets.FirstOrDefault(n => n.item1 == targetCaliber);
            var cinstance = content.FirstOrDefault(n => n.caliber == targetCaliber);
            if (bulletRef != null && cinstance != null && cinstance.amount > 0)
            {
                // Add ammo
                int am = defaultAmountToAdd;
                // The amount is capped by what is left: with defaultAmountToAdd 10 and 4 left, 4
                // rounds move and the entry drops to 0. With 25 left, 10 move and 15 remain.
                if(cinstance.amount < am)
                {
                    am = cinstance.amount;
                }
                cinstance.amount -= am;
                bulletRef.item2 += am;

                hasAddedBullets = true;
                amountAdded = am;
                caliber = cinstance.caliber;
            }

            if (hasAddedBullets)
            {
                // Play audio
                if (audioSource != null)
                {
                    // Picks a random pickup clip; the clip is only played when an AudioSource was
                    // passed in.
                    audioSource.clip = getBulletsSounds[UnityEngine.Random.Range(0, getBulletsSounds.Length)];
                    audioSource.Play();
                }

                // Show Quick Hud Info
                if (HUD.Instance != null)
                {
                    HUD.Instance.ShowQuickInfo("+ " + amountAdded + " bullets of type " + caliber.ToName(), 2);
                }
                // Refreshes the character's HUD so the new bullet count shows for the current
                // weapon and support item.
                CharacterHelpComponent cc = cwt.GetComponent<CharacterHelpComponent>();
                if (cc != null)
                {
                    cc.UpdateHud(cc.currentModernWeapon, cwt.support);
                }
            }

            // Reset
            timer = tickRate;
            cwt = null;
        }
    }

    /// <summary>
    /// Serializable so crate stocks can be set per caliber in the inspector; Ammokit reuses this
    /// type.
    /// </summary>
    [Serializable]
    public class Item
    {
        public BulletDatabase.Caliber caliber;
        public int amount;
    }

}
