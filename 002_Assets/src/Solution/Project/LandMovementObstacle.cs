/*
 * Lists obstacles while a custom battle runs, so a grid calculation can find them on a dedicated
 * physics layer. EnableForCalculation saves the object's layer and switches to the obstacle layer;
 * CalculationEnded restores the saved layer, so the two calls go in pairs. On destroy, every
 * recorded blocked node index is passed back to the manager for the Unit layer, last index first.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandMovementObstacle : MonoBehaviour
{
    public static List<LandMovementObstacle> instances = new List<LandMovementObstacle>();


    public bool destroyAfterCalculation;
    public bool deactivateAfterCalculation;
    public bool isStatic = true;
    public float customHeight;

    [HideInInspector] public List<int> blockedNodesIndices = new List<int>();

    public static List<LandMovementObstacle> Instances => instances;

    private int originalLayer;

    private void Awake()
    {
        if (GameManager.IsCustomBattleRuntime)
            instances.Add(this);
    }

    public void EnableForCalculation()
    {
        originalLayer = gameObject.layer;
        gameObject.layer = LayerMask.NameToLayer("LandMovementObstacle");
    }

    public void CalculationEnded()
    {
        gameObject.layer = originalLayer;
    }

    private void OnDestroy()
    {
        if (GameManager.IsCustomBattleRuntime)
        {
            if (blockedNodesIndices.Count > 0)
            {
                for (int i = blockedNodesIndices.Count - 1; i >= 0; i--)
                {
                    LandMovementSystemManager.Instance.OnBlockingObjectGotDestroyed(LandMovementSystemLayer.Unit, blockedNodesIndices[i]);
                }
            }
            instances.Remove(this);
        }
    }
}
