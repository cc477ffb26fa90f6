/*
 * A support item that, once dropped, turns into a temporary ammo crate. Drop builds a trigger
 * sphere on the support-equipment layer and marks the item used. It schedules the object for
 * destruction 60 seconds later and sets up a 3D AudioSource. While it exists, OnTriggerStay hands
 * any collider in range to AmmoPile.AddAmmo at the same tick rate as a pile. Unlike AmmoPile, it
 * does not check the collider's tag or whether the battle has started.
 */
using UnityEngine;

public class Ammokit : SupportEquipment
{

    public float radius = 5f;
    public float tickRate = 1.5f;

    private const int defaultAmountToAdd = 10;

    public AmmoPile.Item[] content;

    public AudioClip[] getBulletsSounds;

    private AudioSource audioSource;
    private float timer;

    private CharacterWeaponTracker cwt;

    public override void Drop()
    {
        GameObject trigger = new GameObject("Trigger");

        trigger.transform.SetParent(gameObject.transform);
        trigger.transform.localPosition = new Vector3(0, 0, 0);
        SphereCollider c = trigger.AddComponent<SphereCollider>();
        c.isTrigger = true;
        c.center = new Vector3(0, 0, 0);
        c.radius = radius;

        trigger.layer = LayerMask.NameToLayer("SupportEquipment");

        base.Drop();
        Used();
        Destroy(gameObject, 60);

        // Starting at tickRate delays the first refill by one tick after the drop.
        timer = tickRate;

        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = 1;
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        audioSource.maxDistance = radius * 2f;
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.volume = Settings.soundEffectVolume;
    }

    void Update()
    {
        if(timer > 0)
        {
            timer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// No tag filter: AddAmmo itself skips colliders without a usable CharacterWeaponTracker.
    /// </summary>
    void OnTriggerStay(Collider col)
    {
        if (timer > 0)
        {
            return;
        }

        cwt = col.GetComponent<CharacterWeaponTracker>();
        CharacterHelpComponent chc = col.GetComponent<CharacterHelpComponent>();

        AmmoPile.AddAmmo(cwt, chc, content, ref timer, tickRate, getBulletsSounds, audioSource, defaultAmountToAdd);
    }

}
