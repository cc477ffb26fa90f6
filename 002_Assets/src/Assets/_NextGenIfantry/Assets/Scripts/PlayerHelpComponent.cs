/*
 * Holds the transforms where primary, secondary, support and shield items rest.
 */
using UnityEngine;

public class PlayerHelpComponent : MonoBehaviour
{
    public Transform primaryWeaponRestTransform;

    public Transform secondaryWeaponRestTransform;

    public Transform supportRestTransform;

    public Transform shieldRestTransform;
}
