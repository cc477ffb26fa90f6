/*
 * Elephant movement: heading to a position uses 70% of speed, and chasing a target uses full
 * speed. The agent is resumed on every call, and the walking flag is set whenever a target or a
 * position is given.
 */
using UnityEngine;
using UnityEngine.AI;

public class Elephant : Animal
{
    public float attackModeDistance = 7.5f;
    public float attackStartDistance = 3f;

    /// <summary>
    /// Read by ElephantBodyPart so that contact damage only applies while the elephant moves.
    /// </summary>
    public bool IsWalking => isCurrentWalking;

    public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
    {
        if (moveToPos)
        {
            agent.speed = speed * 0.7f;
            agent.SetDestination(targetPos);
        }
        else
        {
            agent.speed = speed;
            if (target != null)
            {
                agent.SetDestination(target.transform.position);
            }
        }

        agent.IsStopped = false;

        if (target != null || moveToPos)
        {
            SetIsWalkingBool(true);
        }
        else
        {
            SetIsWalkingBool(false);
        }
    }
}
