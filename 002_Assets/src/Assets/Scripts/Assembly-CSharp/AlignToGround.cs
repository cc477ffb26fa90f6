/*
 * Inspector settings for placing an object on a surface: an optional angle check, whether to
 * align, and a facing axis.
 */
using UnityEngine;

public class AlignToGround : MonoBehaviour
{
	public bool useAngleDetection;

	[DrawIfTrue("useAngleDetection")]
	public float placementAngle;

	public bool alignToGround = true;

	[Tooltip("This angle will be used for rotating the object towards the surface normal")]
	public Vector3 relativeAngle = Vector3.forward;
}
