/*
 * Carries a rider and runs flanking charges. While the rider has a target, OnUpdate steps the
 * counter s from approach to a sideways pass to a run-through. NavigationUpdate ignores ordinary
 * navigation requests while s is above 0. Each step sets a 2.5 second timer that drops s back to 0
 * when it runs out.
 */
using UnityEngine;

public class Horse : Animal
{
    public Material[] materialVariations;
    public float attackModeDistance = 7.5f;
    public float attackStartDistance = 3;
    public float attackOffset = 2;

    public bool debug = false;
    Unit lastTarget;
    bool left;

    protected override void OnStart()
    {
        CharacterBodyParts bodyparts = gameObject.GetComponent<CharacterBodyParts>();
        
        if (bodyparts != null)
        {
            // Expects at least one material. The chosen one is shared by the combined renderer and
            // every single-part renderer.
            Material variation = materialVariations[Random.Range(0, materialVariations.Length)];

            bodyparts.combinedRenderer.sharedMaterial = variation;

            for (int i = 0; i < bodyparts.singlePartRenderer.Length; i++)
            {
                if (bodyparts.singlePartRenderer[i] != null)
                {
                    bodyparts.singlePartRenderer[i].sharedMaterial = variation;
                }
            }
        }
    }

    /// <summary>
    /// 0 is normal navigation, 1 is heading for a point beside the target, and 2 is carrying on
    /// past it after the attack.
    /// </summary>
    int s = 0;
    float sResetTimer = 0;

    protected override void OnUpdate()
    {
        if(sResetTimer > 0)
        {
            sResetTimer -= Time.deltaTime;

            if(sResetTimer <= 0)
            {
                s = 0;
            }
        }

        if (riderAI == null || riderAI.Target == null)
        {
            return;
        }

        float d = Vector3.Distance(currentPos, currentTargetPos);

        // Back within 2 units after the run-through, the charge starts over at once.
        if (s == 2 && d < 2)
        {
            s = 0;
            sResetTimer = 0;
        }

        if (d < attackModeDistance && s == 0)
        {
            // Aims attackOffset units to the side chosen by left, along t.right.
            agent.SetDestination(currentTargetPos + (!left ? t.right : -t.right) * attackOffset, false);
            s++;
            sResetTimer = 2.5f;
        }

        if (d < attackStartDistance && !riderAI.isModern && s == 1)
        {
            // Only riders that are not modern swing, on whichever side is nearer the target, found
            // by comparing points one unit either way along t.right.
            riderAncientAnimationHelper.Attack(Vector3.Distance(currentPos + t.right, currentTargetPos) < Vector3.Distance(currentPos - t.right, currentTargetPos) ? CharacterAnimationHelper.AttackType.Riding_Right : CharacterAnimationHelper.AttackType.Riding_Left);
            // Then aims 25 units beyond, so the horse rides through instead of stopping beside the
            // target.
            agent.SetDestination(currentTargetPos + (!left ? t.right : -t.right) * attackOffset + t.forward * 25, false);
            s++;
            sResetTimer = 2.5f;
        }
    }

    public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
        if(s > 0)
        {
            return;
        }

        lastTarget = target;

        if (agent != null)
        {
            if (moveToPos)
            {
                // Moving to a position runs at 70% speed, while chasing a target uses full speed
                // and picks the flanking side again.
                agent.speed = speed * 0.7f;
                agent.SetDestination(targetPos, false);
            }
            else
            {
                agent.speed = speed;

                if (target != null)
                {
                    agent.SetDestination(target.transform.position, false);

                    left = Random.value < 0.5f;
                }
            }

            agent.IsStopped = false;

            if (target == null && !moveToPos)
            {
                SetIsWalkingBool(false);
            }
            else
            {
                SetIsWalkingBool(true);
            }
        }
    }
}
