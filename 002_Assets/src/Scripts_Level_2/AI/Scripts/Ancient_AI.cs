/*
 * OnUpdate counts the cooldown down, OnEndUpdate turns a standing foot unit towards its target,
 * and OnAttackPossible plays a random swing through CharacterAnimationHelper.
 */
using UnityEngine;

// A melee unit: faces its target when standing and strikes with its ancient weapon. Riders' strikes come from their animal.
public class Ancient_AI : AI
{
    /// <summary>
    /// Random.Range with an int upper bound excludes it, so each of the four swings is equally
    /// likely.
    /// </summary>
    private static readonly CharacterAnimationHelper.AttackType[] attackTypes =
    {
        CharacterAnimationHelper.AttackType.RightToLeft, CharacterAnimationHelper.AttackType.LeftToRight,
        CharacterAnimationHelper.AttackType.Stab, CharacterAnimationHelper.AttackType.TopToBottom
    };
    private static readonly Vector2 attackTimerRange = new Vector2(1f, 2f);

    protected float timer;
    protected CharacterAnimationHelper characterAnimationHelper;

    protected override void OnStart()
    {
        characterAnimationHelper = gameObject.GetComponent<CharacterAnimationHelper>();
    }

    protected override void OnUpdate()
    {
        if (timer > 0)
            timer -= Time.deltaTime;
    }

    protected override void OnEndUpdate()
    {
        if (IsStopped && !isRider)
            TurnToTarget();
    }

    protected override void OnAttackPossible()
    {
        if (timer > 0 || isRider || characterAnimationHelper == null)
            return;

        characterAnimationHelper.Attack(attackTypes[Random.Range(0, attackTypes.Length)]);
        // E.g. skill 0.5 gives a 1 to 2 s pause between swings.
        timer = SkillCooldown(attackTimerRange);
    }
}
