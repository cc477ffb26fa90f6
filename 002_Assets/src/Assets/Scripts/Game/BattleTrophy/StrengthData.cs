/*
 * Keeps a character's cumulative strength multiplier and copies each new value into the
 * AncientWeapon instances it carries; the two components it reads are looked up once in Awake.
 */
using UnityEngine;

public class StrengthData : MonoBehaviour
{
    public float Strength { get; private set; } = 1;

    CharacterWeaponTracker weaponTracker;
    CharacterHelpComponent helpComponent;

    private void Awake()
    {
        weaponTracker = gameObject.GetComponent<CharacterWeaponTracker>();
        helpComponent = gameObject.GetComponent<CharacterHelpComponent>();
    }
    public void MultiplyStrength(float multiplier)
    {
        // Multipliers compound: starting from 1, calls with 1.5 and then 2 leave Strength at 3.
        Strength *= multiplier;

        if (weaponTracker != null)
        {
            if(weaponTracker.primaryWeapon is AncientWeapon)
            {
                ((AncientWeapon)weaponTracker.primaryWeapon).userStrength = Strength;
            }

            if(weaponTracker.secondaryWeapon is AncientWeapon)
            {
                ((AncientWeapon)weaponTracker.secondaryWeapon).userStrength = Strength;
            }
        }
        else if (helpComponent != null)
        {
            // The help component is consulted only when the object has no CharacterWeaponTracker.
            if (helpComponent.currentAncientWeapon != null)
                helpComponent.currentAncientWeapon.userStrength = Strength;
        }
    }
}
