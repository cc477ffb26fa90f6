/*
 * Component holding one local offset vector and no behavior of its own.
 */
using UnityEngine;
public class CustomPrefabEditorPlacementData : MonoBehaviour {
    public Vector3 localOffset;
}
