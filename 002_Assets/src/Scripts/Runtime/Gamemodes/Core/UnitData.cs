/*
 * Consists only of plain public fields with no logic of their own; the manager fills and reads
 * them directly. The defaults below are what a record holds before its first pass.
 */
using UnityEngine;
using AncientWarfare3.ShipMovement;

namespace AncientWarfare3.AW3AI
{
    // The unit manager's record of one unit: its settings, cached on adding, and its state between passes.
    public class UnitData
    {
        public Unit source;
        public int index;
        public AI ai;
        public int aiId;
        public ITargeting targeting;
        public HealthComponent hc;
        public IShipAgentTargeting shipMovementAgent;
        public TargetData targetData;
        public TClassification[] priorityQueue;
        public Unit.UnitType unitType;
        public AI.UnitBehaviour behaviour;
        public UClassification classification;
        /// <summary>
        /// -1 is the no-area value, as ITargeting.NodeArea gives for the player;
        /// TC_Units_On_Walkable_Surface never matches a target with it.
        /// </summary>
        public int nodeArea = -1;

        public bool noTarget;
        public bool isTargetOnly;
        public bool countAsUnit;
        public bool isPlayer;
        public bool isVehicle;
        public bool isSquadUnit;
        public bool isFlagBearer;
        public bool canFindCoverPoint;
        public bool targetOwnFaction;
        public bool prioritizeLowestHealth;
        public bool alsoTargetFullHealthTargets;
        public bool doTargetAmountTest;
        public bool setNoneTarget;

        public bool useMinAttackRange;
        public float minAttackDistance;
        public float attackDistance;
        public float followDistance;
        public float fov;
        public float unitHeight;
        public bool useFlatDistance;
        public bool useAngleDetection;
        public float angleRangeMin;
        public float angleRangeMax;

        /// <summary>
        /// -1 before any target index is stored.
        /// </summary>
        public int lastTargetIndex = -1;
        /// <summary>
        /// Starts at 1, full health on a 0 to 1 scale.
        /// </summary>
        public float lastNormalizedHealth = 1f;
        public float lastNoiseTimer;
        public float lastNoiseRange;
        public float lastDamageTimer;
    }
}
