using UnityEngine;

namespace AncientWarfare3.AW3AI
{
    // A unit's targeting settings asset (CustomAssets/PriorityQueues/...): the kinds of targets it looks for, first match wins.
    public class PriorityQueue : ScriptableObject
    {
        public TClassification[] priorities;
        public bool targetOwnFaction;
        public bool prioritizeLowestHealth;
        public bool alsoPrioritizeFullHealthTargets;

        public bool TargetOwnFaction => targetOwnFaction;
    }
}
