using UnityEngine;

namespace AncientWarfare3.AW3AI
{
    // What the unit manager reads from and hands to everything it lets find targets or be targeted.
    // The getters are read on the manager's worker thread: they must only return cached values.
    public interface ITargeting
    {
        float FieldOfView { get; }
        bool IsTargetOnly { get; }
        bool CountAsUnit { get; }
        Vector3 CurrentPos { get; }
        Vector3 CurrentForward { get; }
        bool ClassificationChanged { get; set; }
        UClassification CurrentClassification { get; }
        TargetData CurrentTarget { get; }
        float LastNoiseTimer { get; }
        float LastNoiseRange { get; }
        float LastDamageTimer { get; }
        bool UseMinAttackRange { get; }
        float MinAttackDistance { get; }
        float AttackDistance { get; }
        float FollowDistance { get; }
        bool TargetOwnFaction { get; }
        bool PrioritizeLowestHealth { get; }
        bool AlsoPrioritizeFullHealthTargets { get; }
        bool IsFlagBearer { get; }
        bool UseFlatDistanceDetection { get; }
        bool UseAngleDetection { get; }
        Vector2 AngleRange { get; }
        int NodeArea { get; }

        TClassification[] GetPriorityQueue();
        void SetTarget(TargetData data);
        // Called on the main thread before each manager pass: cache the position (and forward for a limited field of view).
        void UpdatePos();
        void UpdatePosFor();
    }
}
