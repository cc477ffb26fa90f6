// Stand-in for the Unity engine (UnityEngine.AI: NavMesh, NavMeshData, NavMeshDataInstance, NavMeshBuilder and build types): plain, builds no mesh.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshBuildSourceShape { Mesh = 0, Terrain = 1, Box = 2, Sphere = 3, Capsule = 4, ModifierBox = 5 }
    public enum NavMeshCollectGeometry { RenderMeshes = 0, PhysicsColliders = 1 }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
        public bool overrideVoxelSize { get; set; }
        public float voxelSize { get; set; }
        public bool overrideTileSize { get; set; }
        public int tileSize { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
    }

    public struct NavMeshBuildMarkup { }

    public class NavMeshData : Object { }

    public struct NavMeshDataInstance { }

    public static class NavMesh
    {
        // Only the default agent type (Humanoid, id 0) exists; other indices answer id -1 as Unity does.
        public static NavMeshBuildSettings GetSettingsByIndex(int index) => index == 0
            ? new NavMeshBuildSettings { agentTypeID = 0, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f }
            : new NavMeshBuildSettings { agentTypeID = -1 };

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData) => new NavMeshDataInstance();
        public static void RemoveNavMeshData(NavMeshDataInstance handle) { }
    }

    public static class NavMeshBuilder
    {
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            // No sources are ever gathered and the list is only emptied. Unity fills it with the
            // meshes or colliders under root that match the layer mask.
            results.Clear();
        }

        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation) => new NavMeshData();

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds) => new AsyncOperation();
    }
}
