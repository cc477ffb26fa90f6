/*
 * A siege weapon that lobs a grenade projectile on a random cooldown. It fires either when the AI
 * reports that an attack is possible or when a player fires at a chosen point.
 */
using System;
using UnityEngine;

public class Mortar : SiegeWeapon
{
	protected override void OnStart()
	{
		// The first cooldown is a quarter of a normal one, so the first shot comes sooner.
		this.timer = UnityEngine.Random.Range(this.timerRange.x, this.timerRange.y) * 0.25f;
		if (this.thisCollider == null)
		{
			this.thisCollider = base.gameObject.GetComponent<Collider>();
		}
	}

	protected override void OnUpdate()
	{
		if (this.timer > 0f)
		{
			this.timer -= Time.deltaTime;
		}
	}

	protected override void OnAttackPossible()
	{
		if (this.controlUnitAI == null)
		{
			return;
		}
		this.Shoot(false);
	}

	public override void Shoot(bool isFromPlayer = false)
	{
		if (this.timer > 0f)
		{
			// Player and AI shots share this cooldown.
			return;
		}
		if (isFromPlayer)
		{
			this.currentTargetPos = this.playerTargetPos;
		}
		this.timer = UnityEngine.Random.Range(this.timerRange.x, this.timerRange.y);
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.projectilePrefab);
		Physics.IgnoreCollision(gameObject.GetComponent<Collider>(), this.thisCollider);
		gameObject.transform.position = this.projectileSpawnPoint.TransformPoint(Vector3.zero);
		// Flight time comes from the curve by distance to the unscattered target, so 100 units
		// gives 6 seconds. The aimed point itself is scattered by precision.
		gameObject.GetComponent<Rigidbody>().velocity = Math3D.TrajectoryVelocity(this.currentPos, this.ModifyWithAccuracy(this.currentTargetPos), this.projectileFlyTime.Evaluate(Vector3.Distance(this.currentPos, this.currentTargetPos)));
		gameObject.GetComponent<Grenade>().deactivated = false;
	}

	private Vector3 ModifyWithAccuracy(Vector3 source)
	{
		// Scatters x and z each by up to plus or minus precision and keeps the target height.
		return new Vector3(source.x + UnityEngine.Random.Range(-this.precision, this.precision), source.y, source.z + UnityEngine.Random.Range(-this.precision, this.precision));
	}

	public override void NavigationUpdate(bool moveToPos, Vector3 targetPos, Unit target)
	{
	}

	public float precision = 3f;

	public GameObject projectilePrefab;

	public Transform projectileSpawnPoint;

	private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe[]
	{
		new Keyframe(20f, 2f),
		new Keyframe(100f, 6f),
		new Keyframe(200f, 12f)
	});

	[SerializeField]
	private Collider thisCollider;
}
