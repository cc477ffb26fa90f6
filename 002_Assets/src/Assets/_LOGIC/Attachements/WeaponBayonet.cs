/*
 * Bayonet attachment that can switch on melee damage for a time window through the AncientWeapon
 * on the same object.
 */
using UnityEngine;

public class WeaponBayonet : Attachment
{
    AncientWeapon weapon;
    Collider c;
    /// <summary>
    /// Null when there is no collider, or when the collider has no attached rigidbody.
    /// </summary>
    public Rigidbody Rb
    {
        get
        {
            if (c == null)
            {
                return null;
            }
            return c.attachedRigidbody;
        }
    }

    private void Awake()
    {
        weapon = gameObject.GetComponent<AncientWeapon>();
        c = gameObject.GetComponent<Collider>();
        // Moves the whole object onto the Projectile_Collider layer when it wakes.
        gameObject.layer = LayerMask.NameToLayer("Projectile_Collider");
    }

    public void Activate(float time)
    {
        if(c != null)
        {
            // Disabling and re-enabling the collider resets its contacts, so colliders it already
            // overlaps can report enter events again.
            c.enabled = false;
            c.enabled = true;
        }
        if(weapon != null)
        {
            weapon.AllowDamage(time);
        }
    }
}
