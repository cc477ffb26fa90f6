/*
 * Gives a cannon's control unit a grid node for ship movement and a fixed targeting profile.
 * SetGrid stores the grid, reads the current transform position and places the unit on the grid,
 * keeping the returned node. ShipCannon.PositionChanged keeps currentPos up to date, and the two
 * ITargeting update methods refresh it from the transform. Almost every ITargeting member returns
 * a constant. IsTargetOnly is true, SetTarget does nothing and the priority queue is empty, so
 * other units can target this one while it never picks targets itself.
 */
using AncientWarfare3.AW3AI;
using AncientWarfare3.ShipMovement;
using UnityEngine;

public class ShipControlUnit : MonoBehaviour, IShipAgentTargeting, ITargeting
{
    [Readonly]
    public Vector3 currentPos;
    [Readonly]
    public MovementGrid grid;
    [Readonly]
    private Node ownNode;

    public void SetGrid(MovementGrid grid)
    {
        this.grid = grid;
        this.currentPos = transform.position;
        // The node is resolved once here and is not updated when currentPos changes later.
        this.ownNode = grid.PlaceOnGrid(this.currentPos);
    }

    public Node GetCurrentNode()
    {
        return ownNode;
    }

    public Vector3 GetPosition()
    {
        return this.currentPos;
    }

    public MovementGrid CurrentGrid { get { return this.grid; } }

    private void OnDrawGizmosSelected()
    {
        if (ownNode != null)
        {
            // The node position is drawn through the grid's local-to-world matrix, so it is in
            // grid space.
            Gizmos.matrix = grid.LocalToWorldMatrix;
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(ownNode.Position, Vector3.one * 0.1f);
        }
    }

    float ITargeting.FieldOfView => 360f;
    bool ITargeting.IsTargetOnly => true;
    bool ITargeting.CountAsUnit => true;
    Vector3 ITargeting.CurrentPos => this.currentPos;
    Vector3 ITargeting.CurrentForward => this.currentPos;
    bool ITargeting.ClassificationChanged { get { return false; } set { } }
    /// <summary>
    /// It reports itself both as on a ship and as an ancient AI, combined as flags.
    /// </summary>
    UClassification ITargeting.CurrentClassification => UClassification.Is_On_Ship | UClassification.Is_Ancient_AI;
    TargetData ITargeting.CurrentTarget => new TargetData();
    float ITargeting.LastNoiseTimer => 0f;
    float ITargeting.LastNoiseRange => 0f;
    bool ITargeting.UseMinAttackRange => false;
    float ITargeting.MinAttackDistance => 0f;
    float ITargeting.AttackDistance => 0f;
    float ITargeting.FollowDistance => 0f;
    public float LastDamageTimer => 0f;
    float ITargeting.LastDamageTimer => 0f;
    bool ITargeting.TargetOwnFaction => false;
    bool ITargeting.PrioritizeLowestHealth => false;
    bool ITargeting.AlsoPrioritizeFullHealthTargets => false;
    public bool IsFlagBearer => false;
    public bool UseFlatDistanceDetection => false;
    bool ITargeting.UseAngleDetection => false;
    Vector2 ITargeting.AngleRange => new Vector2();
    int ITargeting.NodeArea => 0;

    void ITargeting.UpdatePosFor()
    {
        this.currentPos = transform.position;
    }

    void ITargeting.UpdatePos()
    {
        this.currentPos = transform.position;
    }

    TClassification[] ITargeting.GetPriorityQueue()
    {
        // Returns an empty array, so there are no target priorities.
        return new TClassification[0];
    }

    void ITargeting.SetTarget(TargetData data)
    {

    }
}
