/*
 * Makes a static building selectable as a target through ITargeting: it reports a building
 * classification, marks itself as target-only and not a unit, and exposes the position cached at
 * Start. Every other member returns a default value or does nothing, so the building never
 * searches, aims or applies priorities of its own.
 */
using UnityEngine;
using AncientWarfare3.AW3AI;

public class TargetableBuilding : MonoBehaviour, ITargeting
{
    private Vector3 position;

    private void Start()
    {
        // Cached once; moving the object later does not change the reported position.
        position = gameObject.transform.position;
    }

    float ITargeting.FieldOfView => default;

    bool ITargeting.IsTargetOnly => true;

    bool ITargeting.CountAsUnit => false;

    Vector3 ITargeting.CurrentPos => position;

    /// <summary>
    /// Reports the cached position rather than a direction.
    /// </summary>
    Vector3 ITargeting.CurrentForward => position;

    /// <summary>
    /// Writes are ignored, so ClassificationChanged always reads false.
    /// </summary>
    bool ITargeting.ClassificationChanged { get => false; set { } }

    UClassification ITargeting.CurrentClassification => UClassification.Is_Building;

    TargetData ITargeting.CurrentTarget => default;

    float ITargeting.LastNoiseTimer => default;

    float ITargeting.LastNoiseRange => default;

    bool ITargeting.UseMinAttackRange => default;

    float ITargeting.MinAttackDistance => default;

    float ITargeting.AttackDistance => default;

    float ITargeting.FollowDistance => default;

    public float LastDamageTimer => default;

    float ITargeting.LastDamageTimer => default;

    bool ITargeting.TargetOwnFaction => default;

    bool ITargeting.PrioritizeLowestHealth => default;

    bool ITargeting.AlsoPrioritizeFullHealthTargets => default;

    bool ITargeting.IsFlagBearer => false;

    bool ITargeting.UseFlatDistanceDetection => false;

    bool ITargeting.UseAngleDetection => false;

    Vector2 ITargeting.AngleRange => default;

    int ITargeting.NodeArea => default;

    /// <summary>
    /// A new empty array on each call.
    /// </summary>
    TClassification[] ITargeting.GetPriorityQueue() => new TClassification[0];

    void ITargeting.SetTarget(TargetData data)
    {
    }

    void ITargeting.UpdatePos()
    {
    }

    void ITargeting.UpdatePosFor()
    {
    }
}
