/*
 * Melee AI that turns to face its target while stopped. On each allowed attack it plays Attack,
 * activates its weapon with 1f and then waits a random cooldown between minAttackTimer and
 * maxAttackTimer.
 */
using UnityEngine;

public class Wolf_AI : AI
{
	public WolfWeapon weapon;
	public float minAttackTimer;
	public float maxAttackTimer;

	private float timer;

	protected override void OnUpdate()
	{
		if(timer > 0)
		{
			timer -= Time.deltaTime;
		}
	}

	protected override void OnEndUpdate()
	{
		//Rotate in len when the unit is not moving anywhere
		if(target != null && agent != null && agent.IsStopped)
		{
			float angle = thisTransform.rotation.eulerAngles.y;
			float newAngle = Quaternion.LookRotation(currentTargetPos - currentPos).eulerAngles.y;
			float lerpAngle = Mathf.LerpAngle(angle, newAngle, Time.deltaTime * 2.5f);

			// A 0.3-degree dead zone stops the turning once the unit is nearly aligned.
			if(Mathp.Abs(newAngle - angle) > 0.3f)
			{
				thisTransform.rotation = Quaternion.Euler(0, lerpAngle, 0);
			}
		}
	}

	protected override void OnAttackPossible()
	{
		if(timer > 0)
		{
			return;
		}

		timer = Random.Range(minAttackTimer, maxAttackTimer);
		
		an.Play("Attack");

		weapon.Activate(1f);
	}
}
