/*
 * Parks weapons and a shield on fixed mount transforms and stores ammunition multipliers, overall
 * and per caliber, without using them itself. SetWeaponTo reparents a weapon to a slot, freezes
 * its physics and places it at the weapon's own backpack rest pose; SetShieldToRestPos places the
 * shield the same way but leaves its physics untouched.
 */
using System;
using UnityEngine;

// A worn backpack: extra weapon slots (tertiary and quaternary weapons), a shield slot and more ammunition.
public class Backpack : MonoBehaviour
{
    [Serializable]
    public class AmmoSlot
    {
        public BulletDatabase.Caliber caliber;
        public float amountMultiplier = 1f;
    }

    public Transform[] weaponSlots = new Transform[0];
    public Transform shieldSlot;
    public float generalAmmoMultiplier = 1f;
    public AmmoSlot[] ammoSlots;

    public void SetWeaponTo(Weapon weapon, int slot)
    {
        if (weapon == null)
        {
            return;
        }
        // slot must be a valid index into weaponSlots; with the default empty array, any call with
        // a non-null weapon throws here.
        weapon.transform.SetParent(weaponSlots[slot]);
        Rigidbody r = weapon.GetComponent<Rigidbody>();
        if (r != null)
        {
            // Kinematic and without gravity, so the parked weapon follows the slot instead of
            // falling off it.
            r.isKinematic = true;
            r.useGravity = false;
        }
        weapon.transform.localPosition = weapon.backpackRestPosition;
        weapon.transform.localRotation = Quaternion.Euler(weapon.backpackRestRotation);

        ModernWeapon mw = weapon as ModernWeapon;
        if (mw != null && mw.currentWeaponModification != null)
        {
            // A modern weapon's active modification is switched off while it hangs on the
            // backpack.
            mw.currentWeaponModification.TurnOff();
        }
    }

    public void SetShieldToRestPos(Shield shield)
    {
        shield.transform.SetParent(shieldSlot);
        shield.transform.localPosition = shield.restPosition;
        shield.transform.localRotation = Quaternion.Euler(shield.restRotation);
    }
}
