/*
 * Marks a point on a ship where units leave it. Init places the point on the movement grid and
 * records how far it lies from its node. animationType chooses between jumping and walking off,
 * and height and forwardDistance describe the path that the gizmo draws.
 */
using AncientWarfare3.ShipMovement;
using UnityEngine;

public class ShipJumpOffPoint : MonoBehaviour, IShipAgentTargeting
{
    [Readonly]
    public Transform selfTransform;
    public JumpOffType animationType;
    [Readonly]
    public bool available;
    public float forwardDistance = 1f;
    [Readonly]
    public Vector3 groundPoint;
    public float height = 1f;
    [Readonly]
    public float nodeDistance;
    [SerializeField, Readonly]
    private Node ownNode;

    [Header("Naval Boarding")]
    public Ship.CannonDirection direction;

    public Node OwnNode { get { return ownNode; } }
    /// <summary>
    /// Unlike ShipControlUnit, this point reports no grid.
    /// </summary>
    public MovementGrid CurrentGrid => null;

    /// <summary>
    /// Fills selfTransform in the editor so that Init and GetPosition have a transform to read.
    /// </summary>
    private void OnValidate()
    {
        if (selfTransform == null)
            selfTransform = gameObject.transform;
    }

    public void Init(MovementGrid grid)
    {
        this.ownNode = grid.PlaceOnGrid(this.selfTransform.position);

        // If placement fails, the method logs a warning and returns before nodeDistance is
        // computed, so that field keeps its previous value.
        if (ownNode == null)
        {
            Debug.LogWarning("ownNode can't be null! This will cause errors!");
            return;
        }

        this.nodeDistance = grid.GetNodeOffset(this.selfTransform.position, ownNode);
    }

    public Vector3 GetPosition()
    {
        return this.selfTransform.position;
    }

    public Node GetCurrentNode()
    {
        return ownNode;
    }

    public enum JumpOffType
    {
        Jump,
        Walk
    }

    private void OnDrawGizmosSelected()
    {
        // Draws a line up by height, then forward by forwardDistance, along the point's own axes.
        Gizmos.DrawLine(transform.position, transform.position + transform.up * this.height);
        Gizmos.DrawLine(transform.position + transform.up * this.height, transform.position + transform.up * this.height + transform.forward * this.forwardDistance);
    }
}
