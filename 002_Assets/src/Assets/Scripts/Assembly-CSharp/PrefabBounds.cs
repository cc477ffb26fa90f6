/*
 * Holds a serialized Bounds per object and one static debug flag.
 */
using UnityEngine;

public class PrefabBounds : MonoBehaviour
{
	public Bounds bounds;
	public static bool debug;
}
