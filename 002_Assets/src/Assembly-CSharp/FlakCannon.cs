/*
 * Anti-air siege weapon that, during custom battle runtime, turns its turret toward the control
 * AI's target and fires homing shots. Each frame the horizontal and vertical transforms ease
 * toward the target. Shoot then fires the ModernWeapon and gives the newest bullet the target
 * transform to follow.
 */
using UnityEngine;

public class FlakCannon : SiegeWeapon
{
	protected override void OnStart()
	{
		if (GameManager.IsCustomBattleEditor)
		{
			this.controlUnit.transform.GetChild(0).Rotate(0f, 0f, 180f);
		}
		this.cannonAnimation.Play();
		// saveLastBullet makes the weapon keep lastBullet, which Shoot needs to set the homing
		// target.
		this.weapon.saveLastBullet = true;
	}

	protected override void OnUpdate()
	{
		if (!GameManager.IsCustomBattleRuntime || this.controlUnitAI == null)
		{
			return;
		}
		if (this.controlUnitAI.Target != null)
		{
			float num = 0f;
			float num2 = 0f;
			// Slerp with deltaTime times 10 covers about a sixth of the remaining angle per frame
			// at 60 fps; yaw is offset by 180 degrees with the X rotation held at -90.
			this.hTransform.rotation = Quaternion.Slerp(this.hTransform.rotation, Quaternion.Euler(-90f, 0f, Quaternion.LookRotation(this.currentTargetPos - this.currentPos).eulerAngles.y + 180f), Time.deltaTime * 10f);
			// Pitch is the asin of height difference over distance, in degrees: a target 5 up and
			// 10 away gives 30 degrees.
			float num3 = Mathf.Asin((this.currentTargetPos.y - this.currentPos.y) / Vector3.Distance(this.currentPos, this.currentTargetPos)) * 57.29578f;
			this.vTransform.localRotation = Quaternion.Slerp(this.vTransform.localRotation, Quaternion.Euler(num3, 0f, 0f), Time.deltaTime * 10f);
			if (Mathp.Abs(num) < 0.75f && Mathp.Abs(num2) < 0.75f)
			{
				this.Shoot();
			}
		}
	}

	private void Shoot()
	{
		if (this.weapon.ShootTimer > 0f || this.weapon.MagazineContent <= 0)
		{
			return;
		}
		int magazineContent = this.weapon.MagazineContent;
		Vector3 targetPos = this.currentTargetPos;
		this.weapon.Shoot(false, default(Vector3), targetPos);
		// The animation plays only when the magazine count changed, meaning a round actually left.
		if (this.weapon.MagazineContent != magazineContent)
		{
			this.cannonAnimation.Play();
		}
		if (this.weapon.lastBullet != null)
		{
			this.weapon.lastBullet.GetComponent<ProjectileFollow>().TargetTransform = this.controlUnitAI.Target.transform;
		}
	}

	public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
	{
	}

	public override bool IsInteractable()
	{
		return false;
	}

	public ModernWeapon weapon;

	public Animation cannonAnimation;

	public Transform hTransform;

	public Transform vTransform;

	private const float rotationSpeed = 10f;
}
