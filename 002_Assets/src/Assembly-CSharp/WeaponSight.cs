/*
 * Sight attachment holding a zoom factor, an aim position offset, and center and aim-point
 * transforms.
 */
using UnityEngine;

public class WeaponSight : Attachment
{
	public float zoom = 1f;

	public Vector3 aimPositionModification;

	public Transform center;

	public Transform aimPoint;
}
