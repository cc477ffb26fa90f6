/*
 * Melee weapon behaviour that turns a physics collision during an animator-opened swing window
 * into damage, dismemberment, fire, kill statistics, a hit sound and an optional hit callback. The
 * animator calls AllowDamage to open the window, OnCollisionEnter filters out invalid contacts and
 * applies the hit, and DeactivateWeapon then blocks further hits briefly, so one swing usually
 * lands once per contact. Damage scales with userStrength, the struck armor and the body-part
 * multipliers. Sounds come from a per-weapon AudioSource child and the shared sound table indexed
 * by soundType. The weapon also registers itself in CharacterInteractionManager.allObjects from
 * Awake until OnDestroy, so characters can find it as a pickup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AncientWeapon : Weapon, IReceivableObject
{

    /// <summary>
    /// Cached layer index shared by all instances; -1 means not yet looked up, and it stays -1 and
    /// is looked up again in each Awake if the layer name does not exist.
    /// </summary>
    private static int weaponHelpColliderLayer = -1;
    private static bool DEBUG_HIT_DATA = false;

    public float damage;

    //if true, body parts will be dismembered at the point of impact
    public bool cutBodyParts = false;

    //flame
    public bool createFlame;
    [Range(0,1)][DrawIfTrue("createFlame")]
    public float flameProbability;
    [DrawIfTrue("createFlame")]
    public float flameDamage;

    //private
    [HideInInspector]
    public bool allowDamage;
    [HideInInspector]
    public Transform ownAnimal;
    [HideInInspector]
    public NoiseController nc;

    //the player's strength attribute value
    [NonSerialized]
    public float userStrength = 1;

    [Header("Sound")]
    private AudioSource source;

    public AudioData.SoundType soundType;

    //other
    [Header("Other")]

    //if OnHit() should be called
    public bool forwardOnHit;
    /// <summary>
    /// Receives OnHit after a successful hit, but only when forwardOnHit is also true.
    /// </summary>
    public AncientWeaponOnHit onHitListener;
    //true iff last hit cycle was counted by OnHit()
    [NonSerialized]
    [HideInInspector]
    public bool forwardedHitLastCycle;

    // Use this for initialization
    void Awake()
    {

        // Paired with Unregister in OnDestroy so the shared list never keeps a destroyed weapon.
        Register();

        allowDamage = false;

        // A dedicated child AudioSource with spatialBlend 1 makes the hit sounds fully 3D and
        // follow the weapon; its maxDistance is set per clip in PlayCurrentAudioClip.
        source = new GameObject("AudioSource").AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.transform.SetParent(gameObject.transform);
        source.transform.localPosition = new Vector3(0, 0, 0);
        source.loop = false;
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.minDistance = 2.5f;
        source.spatialBlend = 1f;
        source.volume = 1f;

        if (weaponHelpColliderLayer == -1) {
            weaponHelpColliderLayer = LayerMask.NameToLayer("Weapon_HelpCollider");
        }
        if (gameObject.transform.childCount != 0) {
            // Every direct child is tagged, so any helper colliders must sit one level below the
            // weapon.
            for (int i=0;i< gameObject.transform.childCount; i ++) {
                gameObject.transform.GetChild(i).tag = "WeaponHelpCollider";
            }
        }

    }

     void OnCollisionEnter(Collision col) {
        

        // Set by DeactivateWeapon for 0.3 s after each hit, which stops one swing from scoring
        // repeatedly on the same contact.
        if (deactivated) {
            return;
        }

        //only counts if the weapon swings

        if (!allowDamage)
        {
            return;
        }

        //if hit your own body, return
        if (col.contacts[0].otherCollider.transform == lastOwner)
        {
            return;
        }

        //if you hit an other players weapon helpcollider, return
        if (col.contacts[0].thisCollider.gameObject.layer == weaponHelpColliderLayer) {
           
            return;
        }

        //if other hits a weapon help collider
        if(col.transform.gameObject.layer == weaponHelpColliderLayer) {

            DeactivateWeapon();

            return;
        }

        //if col hits an other weapon
        if (col.transform.gameObject.tag == "Weapon") {

            //sound effects
            PlayLightMetalHitSound();

            DeactivateWeapon();

            return;
        }

        //if hit an other shield
        if (col.transform.gameObject.tag == "Shield") {

            //sound effects
            PlayLightMetalHitSound();

            DeactivateWeapon();

            return;
        }

        //return if col belongs to own animal
        if(col.transform.root.gameObject.tag == "Animal" && col.transform.root == ownAnimal)
        {
            return;
        }

        //return if collider belongs to weapon of the player and player is on animal
        if (isPlayerWeapon) {
            // A mounted player must not hurt their own horse, which has a different root than the
            // player.
            CharacterMovementController script = gameObject.transform.root.GetComponent<CharacterMovementController>();
            if (script != null)
            {
                if (script.CurrentAnimal != null)
                {
                    if (col.transform.root == script.CurrentAnimal.transform)
                    {
                        return;
                    }
                }
            }
        }

        // Although named attacker, this root belongs to the object that was struck; allTransform
        // is the exact collider that was hit.
        Transform allTransform = col.contacts[0].otherCollider.transform;

        Transform attacker = allTransform.root;

        if(attacker == null)
        {
            return;
        }

        if(attacker == gameObject.transform.root)
        {
            return;
        }

        // Example: damage 20 and userStrength 1.5 give 30; HitWeaponMultiplier 0.5 gives 15; a
        // body part with damageMultiplier 2 then gives 30 again.
        float incomingDamage = damage * userStrength;

        Armor armor = allTransform.GetComponent<Armor>();
        BodyPart bp = allTransform.GetComponent<BodyPart>();
        HealthComponent health = attacker.GetComponent<HealthComponent>();


        if (armor != null)
        {
            // Cutting weapons use the melee multiplier and blunt ones use the hit multiplier, so
            // one armor can resist them differently.
            if (cutBodyParts)
            {
                incomingDamage *= armor.MeleeWeaponMultiplier;
            }
            else
            {
                incomingDamage *= armor.HitWeaponMultiplier;
            }
        }

        //if the enemy has bodyparts, calculate with the body part multiplier
        if (bp != null)
        {
            incomingDamage *= bp.damageMultiplier;
        }

        // Damage, fire and statistics are skipped only when the target has a HealthComponent of
        // the owner's type and friendly fire is off; the sound and deactivation below still run.
        if (health == null || health.Type != ownerType || GameManager.FriendlyFire)
        {
            // Starts true; it becomes false after a dismemberment or when AddDamage returns false,
            // and false is what triggers the kill counters below.
            bool woundAnimal = true;

            if (cutBodyParts)
            {
                //cut the body part
                if (health == null || !health.isPlayer)
                {
                    CharacterBodyParts cbp = attacker.GetComponent<CharacterBodyParts>();

                    if (cbp != null)
                    {
                        //only dismember if the target has to much hp left
                        bool letDismember = true;

                        // Example: Health 50 and incomingDamage 30 leave 20 > 0, so with
                        // dontDismemberUntilLowHealth the limb stays on until a hit would bring
                        // health to zero or below.
                        if (health != null && health.dontDismemberUntilLowHealth && health.Health - incomingDamage > 0)
                        {
                            letDismember = false;
                        }

                        if (letDismember)
                        {
                           
                            //dont cut armor!
                            if (armor == null)
                            {
                                cbp.DestroyBodyPart(col.contacts[0].otherCollider.gameObject);
                                woundAnimal = false;
                            }
                            else if (!armor.HasMeleeWeaponProtection)
                            {
                                cbp.DestroyBodyPart(col.contacts[0].otherCollider.gameObject);
                                woundAnimal = false;
                            }
                        }
                    }
                }


            }

            if (health != null)
            {

                // Random.value lies in [0,1], so a flameProbability of 0 never ignites and 1
                // always does.
                if (createFlame && UnityEngine.Random.value < flameProbability)
                {
                    health.AddFlame(flameDamage);
                }


                if (woundAnimal)
                {
                    woundAnimal = health.AddDamage(incomingDamage);
                }
                else
                {
                    // After a dismemberment the return value is ignored, so woundAnimal stays
                    // false and the hit is counted as a kill.
                    health.AddDamage(incomingDamage);
                }


                if (isPlayerWeapon && SquadController.Instance != null)
                {
                    SquadController.Instance.LastTarget = health;
                }
            }

            // Statistics are counted only for the player's weapon, and each kill increments
            // exactly one of horse, building, friendly or player kills.
            if (isPlayerWeapon)
            {
                //horse kills
                if (!woundAnimal)
                {
                    HorseIdentifier hi = attacker.GetComponent<HorseIdentifier>();
                    if (hi != null)
                    {
                        EndGamePanel.horseKills ++;
                    }
                    else
                    {
                        //tower
                        Tower t = health != null ? health.GetComponent<Tower>() : null;
                        if (t != null)
                        {
                            EndGamePanel.buildingDestructions ++;
                        }
                        else
                        {
                            //player kills
                            Unit unitScript = attacker.GetComponent<Unit>();

                            // Units of the player's own type count as friendly kills; every other
                            // unit, and roots without a Unit, count as player kills.
                            if(unitScript != null && EndGamePanel.Instance != null && unitScript.unitType == EndGamePanel.Instance.PlayerType)
                            {
                                EndGamePanel.friendlyKills ++;
                            }
                            else
                            {
                                EndGamePanel.playerKills ++;
                            }
                           

                            //skeleton kills
                            if (unitScript != null && unitScript.IsSkeleton)
                            {
                                if(transform.root != null)
                                {
                                    if(transform.root.GetComponent<HealthComponent>() != null)
                                    {
                                        if (transform.root.GetComponent<HealthComponent>().MaxHealth <= 301f)
                                        {
                                            EndGamePanel.skeletonKills ++;
                                        }
                                    }
                                }
                            }
                           
                        }
                    }
                }
            }

          
        }

        // The sound depends only on the struck armor: metal, soft, or bare body when no armor was
        // hit.
        if (armor != null)
        {
            if (armor.isMetal)
            {
                PlayMetalHitSound();
            }
            else
            {
                PlaySoftHitSound();
            }
        }
        else
        {
            PlayBodyHitSound();
        }

        // Called after every hit that got past the filters, even when damage was skipped for a
        // teammate.
        DeactivateWeapon();

        //run on hit
        if (forwardOnHit && onHitListener != null) {
            onHitListener.OnHit();
            // Cleared again by AllowDamage, so it reports only the current swing.
            forwardedHitLastCycle = true;
        }


        if (DEBUG_HIT_DATA) {
            print(gameObject.transform.root.name + " hit " + attacker.name + " with " + displayName + " at his " + (armor != null ? (armor.name) : ( bp.name)) + " and caused " + incomingDamage + " damage!");
        }



    }

    public override void ResetWeapon()
    {
        // Cancels a pending reactivation so that an earlier DeactivateWeapon timer cannot change
        // deactivated after the reset.
        CancelInvoke("ActivateWeapon");

        base.ResetWeapon();

    }

    void ActivateWeapon()
    {
        deactivated = false;
    }

    /// <summary>
    /// Cancelling first means each new hit restarts the 0.3 s lockout instead of keeping an
    /// earlier, shorter timer; Invoke looks the method up by its string name, so renaming
    /// ActivateWeapon breaks it without a compile error.
    /// </summary>
    void DeactivateWeapon(float time = .3f)
    {
        CancelInvoke("ActivateWeapon");

        deactivated = true;

        Invoke("ActivateWeapon", time);
    }

    //called from animator
    public void AllowDamage(float time = .77f)
    {
        CancelInvoke("ForbitDamage");

        allowDamage = true;

        forwardedHitLastCycle = false;

        Invoke("ForbitDamage", time);
    }

    void ForbitDamage()
    {

        allowDamage = false;

    }

    public void PlaySwingSound()
    {
    }

    //the metal hit sound
    public void PlayMetalHitSound()
    {
        // The enum value is used as an array index, so the order of SoundType must match the order
        // of GameManager.ancientWeaponSoundData.
        cad = GameManager.ancientWeaponSoundData[(int)soundType].metalHitData;

        PlayCurrentAudioClip();
        
    }

    //the body hit sound
    public void PlayBodyHitSound()
    {
        cad = GameManager.ancientWeaponSoundData[(int)soundType].bodyHitData;

        PlayCurrentAudioClip();
    }

    public void PlaySoftHitSound()
    {
        cad = GameManager.ancientWeaponSoundData[(int)soundType].softHitData;

        PlayCurrentAudioClip();
    }

    public void PlayLightMetalHitSound()
    {
        cad = GameManager.ancientWeaponSoundData[(int)soundType].lightMetalHitData;

        PlayCurrentAudioClip();
    }

    /// <summary>
    /// The clip set chosen by the last Play…Sound call, which PlayCurrentAudioClip reads.
    /// </summary>
    AudioData cad;

    private void PlayCurrentAudioClip() {

        //guard for debuggging
        if (cad == null || cad.effects == null)
        {
            return;
        }

        source.maxDistance = cad.range;

        // When nc is set, each hit sound also calls MakeNoise with three quarters of the clip's
        // audible range.
        if (nc != null)
        {
            nc.MakeNoise(cad.range * 0.75f);
        }

        // The integer Random.Range excludes its upper bound, so any clip in effects can be picked;
        // the volume is scaled by the global sound-effect setting.
        source.PlayOneShot(cad.effects[UnityEngine.Random.Range(0, cad.effects.Length)], cad.volume * Settings.soundEffectVolume);
    }

    void OnDestroy()
    {
        Unregister();
    }

    [Serializable]
    public class AudioData {
        /// <summary>
        /// Its order is index-bearing: add new types only at the end.
        /// </summary>
        public enum SoundType {
            Sword,
            Mace,
            LightMetal,  //e.g. axe, pitchfork
            NonMetal,  //e.g. torch
            Lightsaber
        }

        public AudioClip[] effects;
        public float range = 50;
        public float volume = 1.0f;
    }

    //receievable object methods

    public bool CanBeReceived()
    {
        // The weapon can be picked up only when it is not parented, for example not held, and
        // pickup is not forbidden.
        return transform.parent == null && !forbitPickup;
    }

    public IReceivableObjectType GetReceivableObjectType()
    {
        return IReceivableObjectType.AncientWeapon;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public GameObject GetGameObject()
    {
        // Unity's overloaded equality reports a destroyed component as null, so callers get null
        // instead of an exception from a stale list entry.
        if (this == null)
        {
            return null;
        }

        return gameObject;
    }


    public void Register()
    {
        CharacterInteractionManager.allObjects.Add(this);
    }

    public void Unregister()
    {
        CharacterInteractionManager.allObjects.Remove(this);
    }

    public bool CanGetAmmoFrom()
    {
        return false;
    }

    public Tuple<BulletDatabase.Caliber, int> GetAmmo()
    {
        return new Tuple<BulletDatabase.Caliber, int>();
    }

    public bool IsRaycastOnly()
    {
        return false;
    }
}
