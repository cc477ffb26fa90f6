using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An axis-aligned box in local space marking where terrain is cut. Every live instance is kept in
/// a static list.
/// </summary>
public class TerrainHole : MonoBehaviour
{
    public Bounds areaToCut;
    public float depth = 1.25f;

    private static List<TerrainHole> instances = new List<TerrainHole>();
    public static List<TerrainHole> Instances
    {
        get
        {
            return instances;
        }
    }

    public const float iceColliderAreaIncrease = 1f;

    private void Awake()
    {
        // The list is static and outlives scenes, so OnDestroy must remove each entry.
        Instances.Add(this);
        tag = "TerrainHole";
    }

    /// <summary>
    /// Returns true if the local space of the given point is inside of the areaToCut.
    /// </summary>
    /// <param name="point">World position in space.</param>
    /// <returns></returns>
    public bool AreaContainsPoint(Vector3 point, float areaIncrease = 0f)
    {
        // First transform the given valuee in to local space to check.
        point = (transform.InverseTransformPoint(point) - areaToCut.center);

        // Checks if the given value is inside the area bounds.
        float xPos = areaToCut.size.x / 2 + (areaIncrease);
        // The bounds are strict, so a point exactly on a face is outside. areaIncrease widens each
        // half-extent in local units. For example, size x 4 with increase 1 accepts |x| < 3.
        if (point.x < xPos && point.x > -xPos)
        {
            float yPos = areaToCut.size.y / 2 + (areaIncrease);
            if (point.y < yPos && point.y > -yPos)
            {
                float zPos = areaToCut.size.z / 2 + (areaIncrease);
                if (point.z < zPos && point.z > -zPos)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same test as AreaContainsPoint, but local z is ignored.
    /// </summary>
    public bool FlatAreaContainsPoint(Vector3 point, float areaIncrease = 0f)
    {
        // First transform the given valuee in to local space to check.
        point = (transform.InverseTransformPoint(point) - areaToCut.center);

        // Checks if the given value is inside the area bounds.
        float xPos = areaToCut.size.x / 2 + (areaIncrease);
        if (point.x < xPos && point.x > -xPos)
        {
            float yPos = areaToCut.size.y / 2 + (areaIncrease);
            if (point.y < yPos && point.y > -yPos)
            {
                return true;
            }
        }
        return false;
    }

    public void OnEditorPlaced()
    {
        // CustomTerrain.Instance must exist here, because this call, unlike OnEditorDestroyed,
        // does not check it.
        CustomTerrain.Instance.CutHole(this);
    }

    public void OnEditorDestroyed()
    {
        if (GameManager.IsCustomBattleEditor && CustomTerrain.Instance != null)
        {
            CustomTerrain.Instance.RevertHole(this);
        }
    }

    private void OnDestroy()
    {
        Instances.Remove(this);
    }

    private void OnDrawGizmosSelected()
    {
        // The gizmo uses the object's matrix so the drawn box matches the local-space containment
        // test.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(areaToCut.center, areaToCut.size);
    }
}
