using UnityEngine;

/// <summary>
/// Derive from this to create a buildable object with customized placement node/points.
/// </summary>
public class GenericBuildingSystemObject : MonoBehaviour
{
    /// <summary>
    /// Sort the object in the GenericBuildingSystem for better checks.
    /// </summary>
    public GenericBuildingSystem.ObjectType type;

    /// <summary>
    /// Placement node/points of your object prefab.
    /// With this position correct datas for node placement are calculated in the InitPreview function.
    /// </summary>
    public PlacementNode[] placementNodes;

    /// <summary>
    /// If only certain rotations are allowed that fit your prefab to your 3x3TerrainTile.
    /// </summary>
    public bool allowFixedRotationsOnly = false;

    /// <summary>
    /// Fixed rotations allowed to fit you prefab on your 3x3TerrainTile.
    /// </summary>
    public float[] allowedRotations;

    /// <summary>
    /// If your object sits not correctly on your 3x3TerrainTile you can use this to give it an offset of up/down.
    /// </summary>
    public float correction = 0;

    /// <summary>
    /// Helps to adjust your prefab bounds without editing your prefab
    /// </summary>
    public BoundsSwap boundsSwap;

    /// <summary>
    /// If your prefab has the wrong rotation axis, you can use this to rotate it without Editing your prefab
    /// </summary>
    public Transform rotationTransform;

    /// <summary>
    /// if prefab has no mesh filter
    /// </summary>
    public bool emptyParentObject = false;

    /// <summary>
    /// if you prefab has no mesh filter, you can use the child's mesh filter as a collider.
    /// Use with emptyParentObject
    /// </summary>
    public bool useRendererAsCollider = false;

    /// <summary>
    /// Auto generated id for a class/object, do not edit this, only for debugging
    /// </summary>
    [ReadonlyAttribute]
    public ulong genericBuildingId = 0;

    [HideInInspector]
    public ulong forcedBuildingId = 0;

    /// <summary>
    /// Use your own Bounds instead of the object bounds.
    /// </summary>
    public bool useOwnBounds = false;

    /// <summary>
    /// Your Bounds you want to use.
    /// </summary>
    public Bounds ownBounds;

    /// <summary>
    /// You can use this if the MeshFilter BoundingBox is slightly too big at the top.   
    /// </summary>
    public bool detailedBoxCollider = false;

    /// <summary>
    /// Length Axis of your prefab e.g. a fence lengthAxis would be Vector3.right, the direction your mesh "points"
    /// </summary>
    public Vector3 lengthAxis = Vector3.up;

    /// <summary>
    /// When to search for nodes
    /// </summary>
    [Range(5, 179)]
    public float maxAngle = 90;

    public enum BoundsSwap { X_Y_Z, X_Z_Y, Y_X_Z, Y_Z_X, Z_X_Y, Z_Y_X };

    /// <summary>
    /// Simple forward direction is a must, even if a node has no neighbour.
    /// </summary>
    [System.Serializable]
    public class PlacementNode
    {
        public Transform node;
        public Vector3 direction;
        public bool dontNegateIfEmptyParent = false;
        [HideInInspector] public BoxCollider boxCollider;
        [HideInInspector] public MeshFilter mf;
        [HideInInspector] public MeshRenderer mr;
        [HideInInspector] public GenericBuildingSystemObject neighbour;
    }

    private void Start()
    {
        if (!GameManager.IsCustomBattleEditor)
        {
            Destroy(this);
            return;
        }

        genericBuildingId = GenericBuildingSystem.RegisterObject(this, forcedBuildingId);

        //add transparent preview renderers at the nodes
        for (int i = 0; i < placementNodes.Length; i++)
        {
            if (!useRendererAsCollider)
            {
                //Add Box Collider for scale via the meshfilter
                placementNodes[i].boxCollider = placementNodes[i].node.gameObject.AddComponent<BoxCollider>();
                placementNodes[i].boxCollider.isTrigger = true;
                placementNodes[i].boxCollider.size = Vector3.zero;
            }

            //Add Mesh Filter for scale
            GameObject go = new GameObject("Renderer");
            go.transform.SetParent(placementNodes[i].node);
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            placementNodes[i].mf = go.AddComponent<MeshFilter>();
            placementNodes[i].mr = go.AddComponent<MeshRenderer>();
            placementNodes[i].mr.sharedMaterial = CustomBattleEditor.Instance.objectPreviewMaterial;

            placementNodes[i].node.gameObject.layer = LayerMask.NameToLayer("TerrainPlane");

            if (useRendererAsCollider)
            {
                placementNodes[i].boxCollider = placementNodes[i].mf.gameObject.AddComponent<BoxCollider>();
                placementNodes[i].boxCollider.isTrigger = true;
                placementNodes[i].boxCollider.size = Vector3.zero;
                placementNodes[i].mf.gameObject.layer = LayerMask.NameToLayer("TerrainPlane");
            }
        }

        if (rotationTransform == null)
        {
            rotationTransform = gameObject.transform;
        }
    }

    /// <summary>
    /// Get the neighbor of other obejct (GenericBuildingSystemObject) and set box colliders at every possible placement node
    /// </summary>
    public void InitPreview(Bounds bounds, MeshFilter mf, Transform other)
    {
        for (int i = 0; i < placementNodes.Length; i++)
        {
            if (placementNodes[i].neighbour != null)
            {
                continue;
            }

            if (useOwnBounds)
            {
                bounds = ownBounds;
            }

            placementNodes[i].mf.sharedMesh = mf.sharedMesh;
            placementNodes[i].mr.enabled = true;

            Vector3 neighbourPosition = GetNeighbourPosition(placementNodes[i], bounds, other, mf);
            if (!useRendererAsCollider)
            {
                placementNodes[i].boxCollider.center = placementNodes[i].node.InverseTransformPoint(neighbourPosition)
                    + (emptyParentObject ? new Vector3(0, bounds.size.z * 0.5f, 0) : Vector3.forward * bounds.size.z * 0.5f);
                if (detailedBoxCollider)
                {
                    placementNodes[i].boxCollider.center = new Vector3
                        (
                        placementNodes[i].boxCollider.center.x,
                        placementNodes[i].boxCollider.center.y,
                        (-bounds.size.z) * 0.5f + 0.1f
                        );
                }

                switch (boundsSwap)
                {
                    case BoundsSwap.X_Y_Z:
                        placementNodes[i].boxCollider.size = new Vector3(bounds.size.x, bounds.size.y, bounds.size.z);
                        break;
                    case BoundsSwap.X_Z_Y:
                        placementNodes[i].boxCollider.size = new Vector3(bounds.size.x, bounds.size.z, bounds.size.y);
                        break;
                    case BoundsSwap.Y_X_Z:
                        placementNodes[i].boxCollider.size = new Vector3(bounds.size.y, bounds.size.x, bounds.size.z);
                        break;
                    case BoundsSwap.Y_Z_X:
                        placementNodes[i].boxCollider.size = new Vector3(bounds.size.y, bounds.size.z, bounds.size.x);
                        break;
                    case BoundsSwap.Z_X_Y:
                        placementNodes[i].boxCollider.size = new Vector3(bounds.size.z, bounds.size.x, bounds.size.y);
                        break;
                    case BoundsSwap.Z_Y_X:
                        placementNodes[i].boxCollider.size = new Vector3(bounds.size.z, bounds.size.y, bounds.size.x);
                        break;
                    default:
                        print("Missing switch label");
                        break;
                }
            }
            else
            {
                placementNodes[i].boxCollider.center = placementNodes[i].mf.sharedMesh.bounds.center;
                placementNodes[i].boxCollider.size = placementNodes[i].mf.sharedMesh.bounds.size;
            }

            placementNodes[i].mf.transform.position = neighbourPosition;
            placementNodes[i].mf.transform.rotation = rotationTransform.rotation;
        }
    }

    private float GetLengthOfOther(GenericBuildingSystemObject other, Bounds bounds)
    {
        if (useOwnBounds)
        {
            bounds = ownBounds;
        }

        float length = bounds.size.x;
        if (other.lengthAxis.y != 0)
        {
            length = bounds.size.y;
        }
        else if (other.lengthAxis.z != 0)
        {
            length = bounds.size.z;
        }

        return length;
    }

    private float GetScaleOfOther(MeshFilter filter, GenericBuildingSystemObject b)
    {
        float distance = filter.transform.lossyScale.x;
        if (b.lengthAxis.y != 0)
        {
            distance = filter.transform.lossyScale.y;
        }
        else if (b.lengthAxis.z != 0)
        {
            distance = filter.transform.lossyScale.z;
        }

        return distance;
    }

    /// <summary>
    /// Hide all placement points
    /// </summary>
    public void ResetPreview()
    {
        for (int i = 0; i < placementNodes.Length; i++)
        {
            placementNodes[i].boxCollider.center = Mathp.zeroVector;
            placementNodes[i].boxCollider.size = Mathp.zeroVector;
            placementNodes[i].mf.sharedMesh = null;
            placementNodes[i].mr.enabled = true;
        }
    }

    /// <summary>
    /// For the neighbour position
    /// </summary>
    private float CalcDistance(PlacementNode node, Bounds bounds, Transform other)
    {
        if (useOwnBounds)
        {
            bounds = ownBounds;
        }

        float distance = 0;
        if (node.direction.x != 0)
        {
            distance = bounds.size.x;
            distance *= other.localScale.x;
        }
        if (node.direction.y != 0)
        {
            distance = bounds.size.y;
            distance *= other.localScale.y;
        }
        if (node.direction.z != 0)
        {
            distance = bounds.size.z;
            distance *= other.localScale.z;
        }
        return distance;
    }

    /// <summary>
    /// If you want to create a custom neighbour position setter
    /// </summary>
    public Vector3 GetNeighbourPosition(PlacementNode node, Bounds bounds, Transform other, MeshFilter mf)
    {
        if (useOwnBounds)
        {
            bounds = ownBounds;
        }

        GenericBuildingSystemObject otherObject = other.GetComponent<GenericBuildingSystemObject>();
        return node.node.position + gameObject.transform.TransformDirection(node.direction) *
            GetLengthOfOther(otherObject, bounds) * GetScaleOfOther(mf, otherObject) * 0.5f;
    }

    internal void HidePlacementPoints()
    {
        for (int i = 0; i < placementNodes.Length; i++)
        {
            if (placementNodes[i] == null || placementNodes[i].boxCollider == null)
            {
                continue;
            }

            placementNodes[i].boxCollider.size = Vector3.zero;
        }
    }

    private PlacementNode lastNode;
    /// <summary>
    /// For preview objects, can use during a mouse raycast hit on a box collider
    /// </summary>
    public void HidePlacementPointOneFrame(PlacementNode node)
    {
        if (lastNode != null)
        {
            lastNode.mr.enabled = true;
        }

        lastNode = node;
        node.mr.enabled = false;

        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }

        coroutine = StartCoroutine(ReEnablePlacementPoint(node));
    }

    public void FindNeighbours()
    {
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf == null)
        {
            mf = gameObject.GetComponentInFirstChildRow<MeshFilter>();
        }

        if (mf == null || mf.sharedMesh == null)
        {
            return;
        }
    }

    Coroutine coroutine;
    private System.Collections.IEnumerator ReEnablePlacementPoint(PlacementNode node)
    {
        yield return null;
        node.mr.enabled = true;
        yield return null;
    }

    private void OnDestroy()
    {
        if (GameManager.IsCustomBattleEditor)
        {
            GenericBuildingSystem.UnRegisterObject(this);
        }
    }
}
