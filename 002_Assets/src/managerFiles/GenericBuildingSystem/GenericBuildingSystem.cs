using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Simple generic building system for all objects derived from GenericBuildingSystemObject. Manages all placements of objects correctly.
/// This can be easily used with 3x3TerrainTile's because of this.
/// </summary>
public static class GenericBuildingSystem
{
    /// <summary>
    /// Type of a derived buildable object
    /// </summary>
    public enum ObjectType
    {
        None,
        WoodFence,
        StoneWall,
        EmptyField_Small,
        EmptyField_Large,
        CornField_Small,
        CornField_Large,
        WheatField_Small,
        WheatField_Large,
        SandBarricade,
        ConcreteBarricade,
        WoodSpikeBarricade,
        WoodLogWall,
        CinderblockWall,
        TrainingRange,
        ConcreteWall,
        WireFence,
        Trench,
        ModularWoodBridge,
        Hedge,
        /// <summary>
        /// Types are stored as int keys and saved in TypeData.type, so inserting or reordering
        /// values would map saved data to different types. New types go after the last value.
        /// </summary>
        FutureWall//DO NOT CHANGE THE ENUM ORDER
    }

    /// <summary>
    /// Mostly used to save all neighbours in a battle
    /// </summary>
    [Serializable]
    public class GenericBuildingSystemData
    {
        public List<TypeData> data = new List<TypeData>();

        public GenericBuildingSystemData(List<TypeData> matrixList)
        {
            data = matrixList;
        }

        public GenericBuildingSystemData()
        {
        }

        [Serializable]
        public class TypeData
        {
            public ObjectType type;
            //item1: id of this, item2: node this, item3: id of neighbour
            public List<Tuple<ulong, int, ulong>> nodeNeighbourId;

            public TypeData(ObjectType type, List<Tuple<ulong, int, ulong>> nodeNeighbourId)
            {
                this.type = type;
                this.nodeNeighbourId = nodeNeighbourId;
            }

            public TypeData()
            {
            }
        }
    }

    private static Dictionary<int, List<GenericBuildingSystemObject>> registeredObjects;
    public static Dictionary<int, List<GenericBuildingSystemObject>> RegisteredObjects
    {
        get
        {
            return registeredObjects;
        }
    }

    /// <summary>
    /// Used to generate unique building id's
    /// </summary>
    public static ulong currentId { get; private set; } = 0;

    /// <summary>
    /// Used to hide placementpoints of last type if needed
    /// </summary>
    private static ObjectType lastType = ObjectType.None;

    /// <summary>
    /// Creates an empty list for every enum value up front, so UnRegisterObject and
    /// UpdateAllNeighbours can index by type without checking for the key.
    /// </summary>
    static GenericBuildingSystem()
    {
        registeredObjects = new Dictionary<int, List<GenericBuildingSystemObject>>();
        foreach (ObjectType type in Enum.GetValues(typeof(ObjectType)))
        {
            registeredObjects.Add((int)type, new List<GenericBuildingSystemObject>());
        }
    }

    public static ulong RegisterObject(GenericBuildingSystemObject o, ulong forceId)
    {
        // Only reached for an int value outside the enum, since every defined type already has a
        // list.
        if (!registeredObjects.ContainsKey((int)o.type))
        {
            registeredObjects.Add((int)o.type, new List<GenericBuildingSystemObject>());
        }
        registeredObjects[(int)o.type].Add(o);

        // Zero means "no forced id", so ids handed out are never 0. A neighbour id of 0 is read as
        // "no neighbour" when saving and restoring.
        if (forceId != 0)
        {
            // A forced id of 5 sets currentId to 6, so the next unforced call returns 7.
            currentId = forceId + 1;
            return forceId;
        }
        else
        {
            currentId++;
            return currentId;
        }
    }

    public static void UnRegisterObject(GenericBuildingSystemObject o)
    {
        registeredObjects[(int)o.type].Remove(o);
    }

    /// <summary>
    /// Shows the placement nodes of all registered objects of a type for the given preview
    /// </summary>
    public static void DrawPlacementNodes(ObjectType type, MeshFilter mf, Transform preview)
    {
        if (!registeredObjects.ContainsKey((int)type))
        {
            return;
        }

        GameObject previewGameObject = preview.gameObject;
        // Set before the loop so HidePlacementNodes resets the same list this call filled.
        lastType = type;

        Bounds bounds = mf.sharedMesh.bounds;

        foreach (GenericBuildingSystemObject other in registeredObjects[(int)type])
        {
            // The preview is skipped so it never offers placement nodes against itself.
            if (other.gameObject != previewGameObject)
            {
                other.InitPreview(bounds, mf, preview);
            }
            else
            {
                Debug.Log("Ignore one");
            }
        }
    }

    /// <summary>
    /// Hide placementnodes which where drawn last time with the DrawPlacementNodes function.
    /// </summary>
    public static void HidePlacementNodes()
    {
        if (!registeredObjects.ContainsKey((int)lastType))
        {
            return;
        }

        foreach (GenericBuildingSystemObject other in registeredObjects[(int)lastType])
        {
            other.ResetPreview();
        }
    }

    /// <summary>
    /// To realize a connection/pairing/node update between 2 neighbour objects. 
    /// If they have 2 node pairing nodes selects the closest one. 
    /// For use to save and rebuild complex battlefield objects like a wall system or bridge system.
    /// </summary>
    public static void NeighbourUpdate(GenericBuildingSystemObject o1, GenericBuildingSystemObject.PlacementNode o1Node, GenericBuildingSystemObject o2)
    {
        if (o1 == null)
        {
            return;
        }

        o1Node.neighbour = o2;

        // o2 must have at least one placement node, because index 0 is read unchecked. On equal
        // distances the lower index wins.
        int oFromZeroNode = 0;
        float distance = Vector3.Distance(o1Node.node.position, o2.placementNodes[0].node.position);
        for (int i = 1; i < o2.placementNodes.Length; i++)
        {
            float iDistance = Vector3.Distance(o1Node.node.position, o2.placementNodes[i].node.position);
            if (iDistance < distance)
            {
                distance = iDistance;
                oFromZeroNode = i;
            }
        }
        o2.placementNodes[oFromZeroNode].neighbour = o1;
    }

    /// <summary>
    /// Update all neighbour nodes from a bridge system matrix
    /// </summary>
    public static void UpdateAllNeighbours(GenericBuildingSystemData matrix)
    {
        if (matrix == null) return;

        for (int i = 0; i < matrix.data.Count; i++)
        {
            for (int i2 = 0; i2 < matrix.data[i].nodeNeighbourId.Count; i2++)
            {
                // Entries with no neighbour are skipped. Both objects are looked up only among
                // objects of this entry's type.
                if (matrix.data[i].nodeNeighbourId[i2].item3 != 0)
                {
                    GenericBuildingSystemObject other = registeredObjects[(int)matrix.data[i].type].Find(n => n.genericBuildingId == matrix.data[i].nodeNeighbourId[i2].item1);
                    // A saved node index beyond the object's current node count is ignored.
                    if (other != null && matrix.data[i].nodeNeighbourId[i2].item2 < other.placementNodes.Length)
                    {
                        GenericBuildingSystemObject neighbour = registeredObjects[(int)matrix.data[i].type].Find(n => n.genericBuildingId == matrix.data[i].nodeNeighbourId[i2].item3);
                        if (neighbour != null)
                        {
                            other.placementNodes[matrix.data[i].nodeNeighbourId[i2].item2].neighbour = neighbour;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Get the current system as GenericBuildingSystemData
    /// </summary>
    public static GenericBuildingSystemData GetCurrentData()
    {
        GenericBuildingSystemData matrix = new GenericBuildingSystemData(new List<GenericBuildingSystemData.TypeData>());

        // Every type gets an entry, even one with no objects. Each object adds one tuple per node,
        // so two objects with two nodes each give four tuples.
        foreach (int type in registeredObjects.Keys)
        {
            // This is the index of the entry added on the next line.
            int lastIndex = matrix.data.Count;
            matrix.data.Add(new GenericBuildingSystemData.TypeData((ObjectType)type, new List<Tuple<ulong, int, ulong>>()));

            //add every node neighbour
            foreach (var o in registeredObjects[type])
            {
                for (int i = 0; i < o.placementNodes.Length; i++)
                {
                    matrix.data[lastIndex].nodeNeighbourId.Add(new Tuple<ulong, int, ulong>(o.genericBuildingId, i, o.placementNodes[i].neighbour != null ? o.placementNodes[i].neighbour.genericBuildingId : 0));
                }
            }
        }

        return matrix;
    }
}
