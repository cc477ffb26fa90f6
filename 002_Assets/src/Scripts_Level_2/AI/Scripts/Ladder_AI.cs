using AncientWarfare3.AW3AI;
using UnityEngine;

// A melee unit carrying a ladder: at a ladder attach point on a wall it sets the ladder up, then fights as usual.
public class Ladder_AI : Ancient_AI
{
    public GameObject ladderPrefab;

    private bool ladderPlaced;

    protected override void OnAttackPossible()
    {
        if (!ladderPlaced && ladderPrefab != null && UClassificationHelper.HasFlag(CurrentTargetData.classification, UClassification.Is_Ladder_Attach_Point))
        {
            Instantiate(ladderPrefab, target.transform.position, target.transform.rotation);
            ladderPlaced = true;
            return;
        }

        base.OnAttackPossible();
    }
}
