/*
 * Holds the local position and Euler rotation that place an item on its parent.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class PassiveUnitEquipment : MonoBehaviour
{
    public Vector3 localPosition;

    public Vector3 localRotation;
}
