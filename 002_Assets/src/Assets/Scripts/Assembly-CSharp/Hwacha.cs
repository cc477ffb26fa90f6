/*
 * Runs a multi-barrel launcher on the SiegeWeapon timer loop. Loaded projectiles sit frozen at
 * each spawn point, and a shot releases them one per frame toward a jittered target. A reload
 * coroutine then refills every point, also one per frame. The base timer gates firing and is reset
 * to a random value from timerRange after each shot.
 */
using System.Collections;
using UnityEngine;

public class Hwacha : SiegeWeapon
{
	public GameObject projectile;

	public Transform[] bulletSpawnPoints;

	public float reloadTime = 7.5f;

	public float precision = 5f;

	private AnimationCurve projectileFlyTime = new AnimationCurve(new Keyframe(20f, 1.5f), new Keyframe(100f, 3.5f), new Keyframe(200f, 7f));

	public Collider mainCollider;

	private Rigidbody[] currentProjectiles;

	private bool isReloading;

	private Vector3 targetPos = Vector3.zero;
	protected override void OnStart()
	{
		// The first shot waits only a quarter of a normal random interval.
		timer = Random.Range(timerRange.x, timerRange.y) * 0.25f;
		currentProjectiles = new Rigidbody[bulletSpawnPoints.Length];
		if (!GameManager.IsCustomBattleEditor)
		{
			Reload();
		}
	}

	protected override void OnUpdate()
	{
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
		}
	}

	protected override void OnAttackPossible()
	{
		if (!(timer > 0f))
		{
			targetPos = currentTargetPos;
			Shoot();
		}
	}
	public override void Shoot(bool isFromPlayer = false)
	{
		// A zero targetPos counts as no target. For a player shot, this check still sees the
		// previously stored target, because playerTargetPos only replaces it afterwards.
		if (!(timer > 0f) && !(targetPos == Vector3.zero))
		{
			if (isFromPlayer)
			{
				targetPos = playerTargetPos;
			}
			timer = Random.Range(timerRange.x, timerRange.y);
			StartCoroutine(Internal_Shoot());
		}
	}

	private Vector3 ModifyWithAccuracy(Vector3 source)
	{
		// Only x and z are jittered. With precision 5, a target at (100, 0, 50) can land anywhere
		// in x 95 to 105 and z 45 to 55.
		return new Vector3(source.x + Random.Range(0f - precision, precision), source.y, source.z + Random.Range(0f - precision, precision));
	}

	private IEnumerator Internal_Shoot()
	{
		for (int i = 0; i < currentProjectiles.Length; i++)
		{
			if (currentProjectiles[i] != null)
			{
				currentProjectiles[i].constraints = RigidbodyConstraints.None;
				((Component)currentProjectiles[i]).transform.SetParent(null);
				((Component)currentProjectiles[i]).GetComponent<Projectile>().deactivated = false;
				((Component)currentProjectiles[i]).GetComponent<Projectile>().damage = 75f;
				((Behaviour)((Component)currentProjectiles[i]).GetComponent<LookAtVelocity>()).enabled = true;
				Transform child = ((Component)currentProjectiles[i]).transform.GetChild(0);
				if (child != null)
				{
					child.gameObject.SetActive(true);
				}
				Vector3 vector = ModifyWithAccuracy(targetPos);
				// The flight time handed to Math3D.TrajectoryVelocity comes from the distance to
				// the unjittered target through projectileFlyTime. 100 units gives 3.5 s, 200
				// gives 7 s, and distances in between are interpolated from the keys.
				currentProjectiles[i].velocity = Math3D.TrajectoryVelocity(((Component)currentProjectiles[i]).transform.position, vector, projectileFlyTime.Evaluate(Vector3.Distance(currentPos, targetPos)));
			}
			yield return null;
		}
		Reload();
		yield return null;
	}

	public void Reload()
	{
		if (!isReloading)
		{
			isReloading = true;
			StartCoroutine(Internal_Reload());
		}
	}

	private IEnumerator Internal_Reload()
	{
		Quaternion arrowRot = Quaternion.Euler(90f, 0f, 0f);
		for (int i = 0; i < bulletSpawnPoints.Length; i++)
		{
			GameObject gameObject = Object.Instantiate(projectile);
			currentProjectiles[i] = gameObject.GetComponent<Rigidbody>();
			gameObject.transform.SetParent(bulletSpawnPoints[i]);
			gameObject.transform.localPosition = Mathp.zeroVector;
			gameObject.transform.localRotation = arrowRot;
			gameObject.GetComponent<Projectile>().deactivated = true;
			((Behaviour)gameObject.GetComponent<LookAtVelocity>()).enabled = false;
			// FreezeAll holds the projectile at its spawn point until Internal_Shoot clears its
			// constraints. Ignoring mainCollider keeps it from colliding with the launcher's own
			// collider.
			currentProjectiles[i].constraints = RigidbodyConstraints.FreezeAll;
			Physics.IgnoreCollision(gameObject.GetComponent<Collider>(), mainCollider);
			yield return null;
		}
		isReloading = false;
		yield return null;
	}
}
