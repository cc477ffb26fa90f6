using UnityEngine;
using AncientWarfare3.ShipMovement;

namespace AncientWarfare3.AW3AI
{
    // A target handed to a unit: a unit to attack, or a position to go to when target is null.
    public class TargetData
    {
        public Unit target;
        public float distance;
        public Vector3 position;
        public UClassification classification;
        public float targetHeight;
        public CoverPointData coverPoint;
        public IShipAgentTargeting shipAgentTarget;
        // How many units chose this unit as their target in the manager's current pass.
        public int targetedAmount;

        private bool isDirectInstruction;
        // Set for orders given by the player (strategy mode) rather than found by the unit manager.
        public bool IsDirectInstruction => isDirectInstruction;

        public void SetData(Unit target, float distance, Vector3 position, UClassification classification, float targetHeight, CoverPointData coverPoint)
        {
            this.target = target;
            this.distance = distance;
            this.position = position;
            this.classification = classification;
            this.targetHeight = targetHeight;
            this.coverPoint = coverPoint;
            shipAgentTarget = null;
            isDirectInstruction = false;
        }

        public void SetDirectInstruction()
        {
            isDirectInstruction = true;
        }

        public void CopyFrom(TargetData data)
        {
            SetData(data.target, data.distance, data.position, data.classification, data.targetHeight, data.coverPoint);
            shipAgentTarget = data.shipAgentTarget;
            isDirectInstruction = data.isDirectInstruction;
        }
    }
}
