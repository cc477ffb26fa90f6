/*
 * Carries one world position as a small value type.
 */
using UnityEngine;

public struct LandMovementHit
{
    public Vector3 position { get; set; }
}
