/*
 * Keeps a static list of each obstacle from Awake until OnDestroy, along with local-space bounds
 * drawn as a gizmo and a world-to-local matrix cached once in Start, so later moves of the
 * transform don't update that matrix.
 */
using UnityEngine;
using System.Collections.Generic;

public class FullEnvironmentObstacle : MonoBehaviour
{
    public Bounds bounds;
    static List<FullEnvironmentObstacle> instances = new List<FullEnvironmentObstacle>();
    public static List<FullEnvironmentObstacle> Instances { get => instances; }

    [HideInInspector]
    public Matrix4x4 worldToLocalMatrix;

    void Awake()
    {
        instances.Add(this);
    }

    private void Start()
    {
        UpdateWorldToLocalMatrix();
    }

    void UpdateWorldToLocalMatrix()
    {
        worldToLocalMatrix = transform.worldToLocalMatrix;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(bounds.center, bounds.size);
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }
}
