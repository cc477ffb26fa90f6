/*
 * Holds a shared static current height plus a per-object height range and step size.
 */
using UnityEngine;

public class DynamicHeightObject : MonoBehaviour 
{
	public static float currentHeight = 0;
	public Vector2 heightRange = new Vector2(0, 15);
	public float heightStepSize = 0;
}
