/*
 * Abstract base holding the unit eras an attachment allows and its local position.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public abstract class Attachment : MonoBehaviour
{
    public Unit.UnitEra[] allowedEras;
    public Vector3 localPosition;
}
