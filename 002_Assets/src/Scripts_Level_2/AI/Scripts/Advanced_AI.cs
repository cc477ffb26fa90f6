/*
 * OnUpdate counts the cooldown down, OnEndUpdate turns a standing unit towards its target, and
 * OnAttackPossible starts the weapon's animation, then fires it after the weapon's useDelay in the
 * form its overload type asks for.
 */
using UnityEngine;

// A unit with an advanced weapon (launchers, staffs...): faces its target and uses the weapon every attackTimerRange seconds.
public class Advanced_AI : AI
{
    public Vector2 attackTimerRange = new Vector2(2f, 4f);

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
        AdvancedWeapon weapon = helpComponent != null ? helpComponent.currentAdvancedWeapon : null;
        if (timer > 0 || weapon == null)
            return;

        // Set before the delay, so no second use can begin while this one is pending.
        timer = SkillCooldown(attackTimerRange);

        if (!noAnimator && an != null && !string.IsNullOrEmpty(weapon.animationName))
            an.Play(weapon.animationName, 1);

        // Captured now, so the delayed shot aims where the target stood when the attack began.
        Vector3 aim = currentTargetPos;
        this.SuperInvoke(() =>
        {
            // The weapon may be destroyed during the delay.
            if (weapon == null)
                return;

            switch (weapon.overloadType)
            {
                case AdvancedWeapon.AdvancedWeaponUseOverloadType.TargetPos:
                    weapon.Use(aim);
                    break;
                case AdvancedWeapon.AdvancedWeaponUseOverloadType.TargetDirection:
                    weapon.Use((aim - weapon.transform.position).normalized);
                    break;
                default:
                    weapon.Use();
                    break;
            }
        }, weapon.useDelay);
    }
}
