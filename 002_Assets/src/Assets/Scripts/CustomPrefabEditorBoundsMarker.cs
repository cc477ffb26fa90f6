/*
 * Draws stacked outline rectangles with one looping LineRenderer on a child object, in this
 * transform's local space: a size.x by size.z rectangle at each whole height from 0 to (int)size.y
 * − 1. Because the line is continuous, each layer joins the next through a sloped segment on the x
 * = 0 side.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomPrefabEditorBoundsMarker : MonoBehaviour {
    public Material material;
    public float width;
    public Vector3 size;

    void Start() {
        GameObject go = new GameObject("LR");
        go.transform.SetParent(this.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        LineRenderer lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = false;
        lr.widthMultiplier = width;
        lr.sharedMaterial = material;
        lr.loop = true;

        List<Vector3> positions = new List<Vector3>();
        for(int y = 0; y < (int) size.y; y++) {
            positions.Add(new Vector3(0f,     y, 0f));
            positions.Add(new Vector3(size.x, y, 0f));
            positions.Add(new Vector3(size.x, y, size.z));
            positions.Add(new Vector3(0f,     y, size.z));
        }

        lr.positionCount = positions.Count;
        lr.SetPositions(positions.ToArray());
    }
}
