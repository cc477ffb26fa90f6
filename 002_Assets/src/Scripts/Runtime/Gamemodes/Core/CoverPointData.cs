using System.Collections.Generic;
using UnityEngine;

// A walkable node beside low cover, facing the cover (worldDir); made by the navigation generator.
[System.Serializable]
public class CoverPointData
{
    public Vector3 worldPos;
    public Vector3 worldDir;

    private LandMovementSystemNode node;
    // The destructible objects that make the cover.
    private List<HealthComponent> dependencies = new List<HealthComponent>();

    public CoverPointData(Vector3 worldPos, Vector3 worldDir, LandMovementSystemNode node)
    {
        this.worldPos = worldPos;
        this.worldDir = worldDir;
        this.node = node;
    }

    public void SetDependencies(List<HealthComponent> dependencies)
    {
        this.dependencies = dependencies;
    }

    // Taken by a unit standing on it, or its cover has been destroyed.
    public bool IsBlocked
    {
        get
        {
            if (node != null && node.blockedByUnit)
                return true;

            for (int i = 0; i < dependencies.Count; i++)
            {
                if (dependencies[i] == null)
                    return true;
            }
            return false;
        }
    }
}
