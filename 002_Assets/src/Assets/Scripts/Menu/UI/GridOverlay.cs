/*
 * Stores one public scale value, 2 by default, editable in the inspector.
 */
using UnityEngine;

public class GridOverlay : MonoBehaviour {
    public float scale = 2.0f;
}
