/*
 * OnUpdate counts the cooldown down, OnEndUpdate faces the patient, and OnAttackPossible heals the
 * target if it is wounded, then starts a skill-scaled pause.
 */
using UnityEngine;

// Targets wounded units of its own faction (its priority queue) and heals them: with its heal stick, or by touch.
public class Healer_AI : AI
{
    private static readonly Vector2 healTimerRange = new Vector2(1.5f, 2.5f);

    public float healAmount = 25f;

    private float timer;

    protected override void OnUpdate()
    {
        if (timer > 0)
            timer -= Time.deltaTime;
    }

    protected override void OnEndUpdate()
    {
        if (IsStopped)
            TurnToTarget();
    }

    protected override void OnAttackPossible()
    {
        if (timer > 0)
            return;

        HealthComponent health = target.GetComponent<HealthComponent>();
        // A full-health target starts no cooldown, so healing is retried the next frame.
        if (health == null || health.NormalizedHealth >= 1f)
            return;

        HealStickWeapon stick = helpComponent != null ? helpComponent.currentAdvancedWeapon as HealStickWeapon : null;
        if (stick != null)
        {
            // The stick's amount is overwritten with this healer's value before each use.
            stick.healAmount = healAmount;
            stick.Use(currentTargetPos);
        }
        else
        {
            health.Heal(healAmount);
        }

        timer = SkillCooldown(healTimerRange);
    }
}
