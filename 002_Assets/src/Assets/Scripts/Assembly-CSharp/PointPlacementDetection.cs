/*
 * Exposes an Inspector-set array of placement height point Transforms; nothing else.
 */
using ModelShark;
using UnityEngine;

public class PointPlacementDetection : MonoBehaviour
{
	public Transform[] placementHeightPoints;
}
