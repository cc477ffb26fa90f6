/*
 * Keeps a static list of every live EnvironmentObstacle, each added in Awake and removed in
 * OnDestroy, together with its range value.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentObstacle : MonoBehaviour
{
    private static List<EnvironmentObstacle> instances = new List<EnvironmentObstacle>();
    public static List<EnvironmentObstacle> Instances => instances;

    public float range;

    void Awake()
    {
        instances.Add(this);
    }

    void OnDestroy()
    {
        instances.Remove(this);
    }
}
