/*
 * Answers the unit manager for the player's character with fixed values: a target only, with a
 * full 360-degree view, no target of its own, no ranges and no priority queue. Only the position
 * and forward are live. UpdatePos or UpdatePosFor copies them from the transform into cached
 * fields, so the getters the manager's worker thread reads never touch the transform.
 */
using AncientWarfare3.AW3AI;
using UnityEngine;

// The player's entry in the unit manager (on the player's character): a target only, counted on its side and known
// as the player (UnitManagerV2.AddUnit reads UClassification.Is_Player).
public class PlayerTargeting : MonoBehaviour, ITargeting
{
    private Vector3 cachedPos, cachedForward;

    float ITargeting.FieldOfView => 360f;
    bool ITargeting.IsTargetOnly => true;
    bool ITargeting.CountAsUnit => true;
    Vector3 ITargeting.CurrentPos => cachedPos;
    Vector3 ITargeting.CurrentForward => cachedForward;
    bool ITargeting.ClassificationChanged { get => false; set { } }
    /// <summary>
    /// Is_Player carries no vehicle or non-unit flag, so TC_All_Units and TC_Units match the
    /// player, and Is_On_Terrain also lets TC_Units_On_Ground match it.
    /// </summary>
    UClassification ITargeting.CurrentClassification => UClassification.Is_Player | UClassification.Is_On_Terrain;
    TargetData ITargeting.CurrentTarget => null;
    float ITargeting.LastNoiseTimer => 0f;
    float ITargeting.LastNoiseRange => 0f;
    float ITargeting.LastDamageTimer => 0f;
    bool ITargeting.UseMinAttackRange => false;
    float ITargeting.MinAttackDistance => 0f;
    float ITargeting.AttackDistance => 0f;
    float ITargeting.FollowDistance => 0f;
    bool ITargeting.TargetOwnFaction => false;
    bool ITargeting.PrioritizeLowestHealth => false;
    bool ITargeting.AlsoPrioritizeFullHealthTargets => false;
    bool ITargeting.IsFlagBearer => false;
    bool ITargeting.UseFlatDistanceDetection => false;
    bool ITargeting.UseAngleDetection => false;
    Vector2 ITargeting.AngleRange => Vector2.zero;
    /// <summary>
    /// -1 makes TC_Units_On_Walkable_Surface fail for the player.
    /// </summary>
    int ITargeting.NodeArea => -1;

    TClassification[] ITargeting.GetPriorityQueue() => null;
    void ITargeting.SetTarget(TargetData data) { }

    private void Awake()
    {
        ((ITargeting)this).UpdatePosFor();
    }

    void ITargeting.UpdatePos()
    {
        cachedPos = transform.position;
    }

    void ITargeting.UpdatePosFor()
    {
        cachedPos = transform.position;
        cachedForward = transform.forward;
    }
}
