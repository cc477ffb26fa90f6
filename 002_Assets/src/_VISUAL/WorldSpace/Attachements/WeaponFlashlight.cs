/*
 * Flashlight attachment that enables or disables its light while keeping the on state in the base
 * class.
 */
using UnityEngine;

public class WeaponFlashlight : WeaponModification {

	public Light lightSource;
    
    public override void TurnOff()
    {
        lightSource.enabled = false;
        base.TurnOff();
    }

    public override void TurnOn()
    {
        lightSource.enabled = true;
        base.TurnOn();
    }

    public void OffsetToLength(float length)
    {
        // Adds to the light's current local position, so repeated calls accumulate.
        lightSource.transform.localPosition += Vector3.up * length;
    }
}
