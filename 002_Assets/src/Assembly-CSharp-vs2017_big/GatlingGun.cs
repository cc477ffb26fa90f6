/*
 * Siege weapon that turns a gatling mechanism toward its AI operator's target and fires its
 * ModernWeapon only once the turn has finished; a direct Shoot call skips the aiming check.
 */
using UnityEngine;

public class GatlingGun : SiegeWeapon
{
	public Transform horizontalMechanic;

	public Transform verticalMechanic;

	public ModernWeapon modernWeapon;

	private TwoChildAxisRotator tcar;

	private bool verticalRotationAllowsShoot;

	protected override void OnStart()
	{
		// Horizontal turning is disabled, so only the vertical mechanism follows the target, at 10
		// times rotateSpeed.
		tcar = new TwoChildAxisRotator(base.transform, horizontalMechanic, -Vector3.up, Vector3.forward, -Vector3.forward, verticalMechanic, -Vector3.up, -Vector3.right, Vector3.right, rotateSpeed, 0.1f);
		tcar.verticalRotationSpeedMultiplier = 10f;
		tcar.rotateHorizontal = false;
		if (controlUnit != null)
		{
			modernWeapon.ownerType = controlUnit.unitType;
		}
	}

	protected override void OnUpdate()
	{
		// Reset every frame, so shooting is allowed only in frames where the AI has a target and
		// the rotator reports that it has finished turning.
		verticalRotationAllowsShoot = false;
		if ((bool)controlUnitAI && !(controlUnitAI.Target == null))
		{
			tcar.TargetChanged(currentTargetPos);
			tcar.Update();
			if (tcar.FinishedRotation)
			{
				verticalRotationAllowsShoot = true;
			}
		}
	}

	protected override void OnAttackPossible()
	{
		if (verticalRotationAllowsShoot)
		{
			modernWeapon.Shoot();
		}
	}

	/// <summary>
	/// Forces the aim flag so that a direct fire request shoots whatever the current rotation is.
	/// </summary>
	public override void Shoot(bool isFromPlayer = false)
	{
		verticalRotationAllowsShoot = true;
		OnAttackPossible();
	}

	private void OnDrawGizmos()
	{
		tcar.DrawGizmos();
	}
}
