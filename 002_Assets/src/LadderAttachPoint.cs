/*
 * Keeps every ladder point in a static list for its lifetime and exposes each to the AI as a
 * stationary, target-only ITargeting object. Prepare must run before the AI reads a point: it
 * copies the world position into a field that the ITargeting members return in place of the
 * transform, and it makes sure a Unit component marked not to be counted exists.
 */
using System.Collections.Generic;
using UnityEngine;
using AncientWarfare3.AW3AI;

// A point on a wall where ladder units attach their ladders; the runtime adds it to the unit manager as a target.
public class LadderAttachPoint : MonoBehaviour, ITargeting
{
    /// <summary>
    /// Filled in Awake and emptied in OnDestroy, so it holds only live points.
    /// </summary>
    public static List<LadderAttachPoint> Instances = new List<LadderAttachPoint>();

    private Vector3 position;

    private void Awake()
    {
        Instances.Add(this);
    }

    private void OnDestroy()
    {
        Instances.Remove(this);
    }

    // Caches the position the unit manager reads from its thread and gives the point the Unit it registers.
    public void Prepare()
    {
        position = transform.position;
        Unit unit = gameObject.GetComponent<Unit>();
        if (unit == null)
        {
            // Added only when absent, so repeated calls keep a single Unit.
            unit = gameObject.AddComponent<Unit>();
        }
        unit.dontCount = true;
    }

    /// <summary>
    /// Apart from position and the ladder classification, these members return default or false:
    /// the point never attacks, is never counted and takes no target, and SetTarget ignores its
    /// argument.
    /// </summary>
    float ITargeting.FieldOfView => default;
    bool ITargeting.IsTargetOnly => true;
    bool ITargeting.CountAsUnit => false;
    Vector3 ITargeting.CurrentPos => position;
    /// <summary>
    /// Returns the position itself, not a direction.
    /// </summary>
    Vector3 ITargeting.CurrentForward => position;
    bool ITargeting.ClassificationChanged { get => false; set { } }
    UClassification ITargeting.CurrentClassification => UClassification.Is_Ladder_Attach_Point;
    TargetData ITargeting.CurrentTarget => default;
    float ITargeting.LastNoiseTimer => default;
    float ITargeting.LastNoiseRange => default;
    bool ITargeting.UseMinAttackRange => default;
    float ITargeting.MinAttackDistance => default;
    float ITargeting.AttackDistance => default;
    float ITargeting.FollowDistance => default;
    float ITargeting.LastDamageTimer => default;
    bool ITargeting.TargetOwnFaction => default;
    bool ITargeting.PrioritizeLowestHealth => default;
    bool ITargeting.AlsoPrioritizeFullHealthTargets => default;
    bool ITargeting.IsFlagBearer => false;
    bool ITargeting.UseFlatDistanceDetection => false;
    bool ITargeting.UseAngleDetection => false;
    Vector2 ITargeting.AngleRange => default;
    int ITargeting.NodeArea => default;
    TClassification[] ITargeting.GetPriorityQueue() => new TClassification[0];
    void ITargeting.SetTarget(TargetData data) { }
    /// <summary>
    /// Both update calls refresh the cached position from the transform.
    /// </summary>
    void ITargeting.UpdatePos() { position = transform.position; }
    void ITargeting.UpdatePosFor() { position = transform.position; }
}
