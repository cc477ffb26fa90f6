/*
 * Moves a weapon between its usual parent and a rest spot on a body bone. Init must run first to
 * supply the bone and the weapon. Hide records the weapon's parent and local pose, then re-parents
 * it to the bone at a fixed rest offset. Show puts that recorded state back. Calling Hide twice
 * without Show in between records the rest pose over the first one.
 */
using UnityEngine;

public class AIWeaponSlot : MonoBehaviour
{
    private Transform middleBone;
    private Weapon weapon;

    private Transform originalTransform;
    private Vector3 originalPos;
    private Quaternion originalRot;

    private static readonly Vector3 primaryPos = new Vector3(0.00325f, 0.00348f, 0.00380f);
    private static readonly Quaternion primaryRot = Quaternion.identity;

    private static readonly Vector3 secondaryPos = new Vector3(0f, -0.001420003f, 0.003369981f);
    private static readonly Quaternion secondaryRot = Quaternion.Euler(-180f, 0f, 0f);

    public void Init(Transform middleBone, Weapon weapon)
    {
        this.middleBone = middleBone;
        this.weapon = weapon;
    }

    public void Hide()
    {
        if (weapon == null)
            return;

        originalTransform = weapon.transform.parent;
        originalPos = weapon.transform.localPosition;
        originalRot = weapon.transform.localRotation;

        weapon.transform.SetParent(middleBone);
        // Primary rests add restPosition to their base offset; secondary rests subtract it from
        // theirs and are flipped 180 degrees about X.
        weapon.transform.localPosition = weapon.restAtPrimary ? primaryPos + weapon.restPosition : secondaryPos - weapon.restPosition;
        weapon.transform.localRotation = (weapon.restAtPrimary ? primaryRot : secondaryRot) * Quaternion.Euler(weapon.restRotation);
    }

    public void Show()
    {
        // Show does nothing until Hide has stored a parent to return to.
        if (weapon == null || originalTransform == null)
            return;

        weapon.transform.SetParent(originalTransform);
        weapon.transform.localPosition = originalPos;
        weapon.transform.localRotation = originalRot;
    }
}
