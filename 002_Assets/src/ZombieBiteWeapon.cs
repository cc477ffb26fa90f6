/*
 * Arms a bite hitbox for a limited time through Activate. While armed, it damages and poisons the
 * first object under another root that has a HealthComponent and isn't tagged Armor, Shield or
 * Weapon. It then plays a 3D bite sound and disarms itself, disabling its collider.
 */
using UnityEngine;

public class ZombieBiteWeapon : MonoBehaviour
{
    //assigned in the inspector
    public float damage;
    public AudioClip biteAudioClip;

    public float poison = 0.0f;

    [HideInInspector]
    public bool deactivated = true;
    Transform thisRoot;
    AudioSource audioSource;
    Collider thisCollider;
    HealthComponent hc;
    void Awake()
    {
        thisRoot = gameObject.transform.root;
        // Settings.soundEffectVolume is read once here, so later volume changes don't affect this
        // source.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 1f;
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        audioSource.maxDistance = 20f;
        audioSource.volume = 1.0f * Settings.soundEffectVolume;
        audioSource.clip = biteAudioClip;

        thisCollider = gameObject.GetComponent<Collider>();
    }

    void OnTriggerEnter(Collider col)
    {
        if (deactivated)
        {
            return;
        }

        if(GameManager.IsCustomBattleEditor)
        {
            return;
        }

        //don't damage other stuff
		if (col.tag == "Armor" || col.tag == "Shield" || col.tag == "Weapon")
		{
			return;
		}

		// The root is read again on each hit, because the weapon may be reparented after Awake.
		thisRoot = transform.root;
		if (col.transform.root == thisRoot)
		{
			return;
		}

		hc = col.transform.root.GetComponent<HealthComponent>();
		if (hc != null)
		{
			hc.AddDamage(damage);
            hc.Poison += poison;
            audioSource.Play();
			// Disarming after a hit means each activation deals damage at most once.
			Deactivate();
			hc = null;
		}
    }

    public void Activate(float time = 0.75f)
    {
        deactivated = false;

        if (thisCollider != null)
        {
            thisCollider.enabled = true;
        }

        // Deactivate also disables the collider, so triggers only register inside the active
        // window.
        Invoke("Deactivate", time);
    }
    void Deactivate()
    {
        deactivated = true;

        if (thisCollider != null)
        {
            thisCollider.enabled = false;
        }
    }

    void OnDestroy()
    {
        // Stops a pending Deactivate from running after the object is destroyed.
        CancelInvoke("Deactivate");
    }
}
