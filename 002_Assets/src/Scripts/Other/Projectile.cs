/*
 * Controls a fired projectile from spawn to disposal and decides what each hit does. A projectile
 * either gets a timed destroy or, once SetObjectPool hands it a pool, goes back to that pool after
 * 4 seconds or on impact. OnCollisionEnter sorts contacts by collider tag. Glass keeps it moving,
 * weapons and shields only give feedback, and shield fields take damage. Any other hit runs the
 * full path: optional sticking, armor and body-part damage scaling, health, fire and poison, kill
 * stats, blood, impact sound and visuals, then disposal.
 */
using FXV;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Projectile : MonoBehaviour, IPoolableObject
{
	/// <summary>
	/// Cached at Awake; when present, Start skips the timed destroy, and any sticking or full hit
	/// removes the component.
	/// </summary>
	private LookAtVelocity lav;

	public Bullet bullet;

	public bool stickToHitObject;

	public bool penetrateObject;

	[DrawIfTrue("penetrateObject")]
	public float penetrationDistance;

	[DrawIfTrue("penetrateObject")]
	public bool overrideDirection;

	[DrawIfTrue("overrideDirection")]
	public Vector3 penetrationDirection = new Vector3(0f, 0f, 1f);

	public bool destroyDelayed;

	[DrawIfTrue("destroyDelayed")]
	public float destroyDelayedTime = 1f;

	public bool dontCreateBlood;

	public bool forceForwardBlood;

	public float damage;

	public bool createFlame;

	[DrawIfTrue("createFlame")]
	[Range(0f, 1f)]
	public float flameProbability;

	[DrawIfTrue("createFlame")]
	public float flameDamage;

	public float poisonDamage;

	public bool isPaintball;

	[HideInInspector]
	public bool isFromPlayer;

	[HideInInspector]
	public bool dontAutoDestroy;

	/// <summary>
	/// Set at the end of a full hit so later contacts are ignored; the tag branches for glass,
	/// weapons, shields and shield fields leave it unchanged.
	/// </summary>
	[HideInInspector]
	public bool deactivated;

	/// <summary>
	/// Assigned by SetObjectPool; while non-null, a hit returns the object to this pool instead of
	/// destroying it, unless destroyDelayed is set.
	/// </summary>
	private ObjectPoolEx pool;

	protected Rigidbody rb;

	[HideInInspector]
	public bool hideSounds;

	/// <summary>
	/// Health components of this type take no damage unless friendly fire is on; Blue also selects
	/// the blue paintball splash.
	/// </summary>
	[HideInInspector]
	public Unit.UnitType ownerType;

	[HideInInspector]
	public float destructionDelay;

	/// <summary>
	/// Any collider whose root transform is this one is passed over without damage, sound or
	/// disposal.
	/// </summary>
	[HideInInspector]
	public Transform ignoreRoot;

	[Header("AudioData")]
	public AudioEffectCollection bodyImpactEffects;

	public AudioEffectCollection defaultImpactEffects;

	public AudioEffectCollection metalImpactEffects;

	public AudioEffectCollection shieldImpactEffects;

	public AudioEffectCollection softArmorImpactEffects;

	public AudioEffectCollection stoneImpactEffects;

	public AudioEffectCollection woodImpactEffects;

	private HealthComponent hc;

	/// <summary>
	/// Kept so UnignoreCollisions can restore exactly the pairs that IgnoreCollisions disabled.
	/// </summary>
	private Collider[] collisionIgnoreColliders;

	private Collider thisCollider;

	private TrailRenderer trailRenderer;

	private void Awake()
	{
		lav = base.gameObject.GetComponent<LookAtVelocity>();
		rb = base.gameObject.GetComponent<Rigidbody>();
		trailRenderer = base.gameObject.GetComponent<TrailRenderer>();
	}

	private void Start()
	{
		// SetObjectPool has to run before Start for a pooled projectile to skip this timed
		// destroy; with destructionDelay 2 the object goes after 9.5 seconds.
		if (lav == null && !stickToHitObject && !dontAutoDestroy && pool == null)
		{
			UnityEngine.Object.Destroy(base.gameObject, 7.5f + destructionDelay);
		}
	}

	public void IgnoreCollisions(Collider[] c)
	{
		// The collider is fetched lazily, so either method can be called before the other, or
		// before Start.
		if (thisCollider == null)
		{
			thisCollider = base.gameObject.GetComponent<Collider>();
		}
		collisionIgnoreColliders = c;
		for (int i = 0; i < c.Length; i++)
		{
			UnityEngine.Physics.IgnoreCollision(thisCollider, c[i]);
		}
	}

	public void UnignoreCollisions()
	{
		if (thisCollider == null)
		{
			thisCollider = base.gameObject.GetComponent<Collider>();
		}
		for (int i = 0; i < collisionIgnoreColliders.Length; i++)
		{
			UnityEngine.Physics.IgnoreCollision(thisCollider, collisionIgnoreColliders[i], ignore: false);
		}
	}

	private void OnCollisionEnter(Collision col)
	{
		if (deactivated)
		{
			return;
		}
		// Sets velocity from the negated relative velocity of the contact, so the projectile keeps
		// moving and stays active to hit whatever is behind.
		if (col.collider.tag == "GlassWindow")
		{
			rb.velocity = -col.relativeVelocity;
		}
		else if (col.collider.tag == "Weapon")
		{
			// Weapons, their helper colliders and shields only give feedback: no damage, no
			// disposal, and the projectile stays active.
			if (!hideSounds)
			{
				AudioEffectManager.Play(ref shieldImpactEffects.effects[shieldImpactEffects.RandomIndex], shieldImpactEffects.volume, shieldImpactEffects.volume, base.transform.position);
			}
			EndDebugTrace();
		}
		else if (col.collider.tag == "WeaponHelpCollider")
		{
			if (!hideSounds)
			{
				AudioEffectManager.Play(ref shieldImpactEffects.effects[shieldImpactEffects.RandomIndex], shieldImpactEffects.volume, shieldImpactEffects.volume, base.transform.position);
			}
			EndDebugTrace();
		}
		else if (col.collider.tag == "Shield")
		{
			if (!hideSounds)
			{
				AudioEffectManager.Play(ref shieldImpactEffects.effects[shieldImpactEffects.RandomIndex], shieldImpactEffects.volume, shieldImpactEffects.volume, base.transform.position);
				GameManager.bulletImpactEffectPool.ShowMetalImpact(col.contacts[0].point, col.contacts[0].normal);
			}
			EndDebugTrace();
		}
		else if (col.collider.tag == "ShieldField")
		{
			// The shield's own HealthComponent, if any, takes the unscaled damage, and the
			// projectile is disposed of at once.
			FXVShield shield = col.collider.GetComponent<FXVShield>();
			shield.OnHit(col.contacts[0].point, 1f);
			hc = shield.GetComponent<HealthComponent>();
			if (hc != null)
			{
				hc.AddDamage(damage);
			}
			if (pool != null)
			{
				AddToPool();
			}
			else
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			EndDebugTrace();
		}
		else
		{
			Transform root = col.transform.root;
			// Hits on the ignored root end here, so the projectile stays active and can still hit
			// something else.
			if (root == ignoreRoot)
			{
				EndDebugTrace();
				return;
			}
			// Sticking removes the rigidbody, the collider and LookAtVelocity, and parents the
			// projectile to what it hit, so it rides along with that object.
			if (stickToHitObject)
			{
				Rigidbody body = base.gameObject.GetComponent<Rigidbody>();
				body.constraints = RigidbodyConstraints.FreezeAll;
				base.gameObject.transform.SetParent(col.collider.transform);
				UnityEngine.Object.Destroy(body);
				UnityEngine.Object.Destroy(base.gameObject.GetComponent<Collider>());
				if (lav != null)
				{
					UnityEngine.Object.Destroy(lav);
				}
				// With penetrationDistance 0.2 the projectile moves 0.2 units deeper along its
				// forward axis, or along penetrationDirection taken as a local direction.
				if (penetrateObject)
				{
					if (!overrideDirection)
					{
						base.transform.position += base.transform.forward * penetrationDistance;
					}
					else
					{
						base.transform.position += base.transform.TransformDirection(penetrationDirection) * penetrationDistance;
					}
				}
			}
			bool armorHit = false;
			// Damage is scaled in sequence, e.g. 40 times an armor factor of 0.5 times a body-part
			// multiplier of 2 gives 40.
			float finalDamage = damage;
			Armor armor = col.contacts[0].otherCollider.GetComponent<Armor>();
			BodyPart bodyPart = col.contacts[0].otherCollider.GetComponent<BodyPart>();
			if (armor != null)
			{
				// Armor class 0 leaves damage unscaled but still plays the armor sound and blocks
				// the surface impact effects below.
				if (armor.armorClass != 0)
				{
					float armorFactor = armor.Impact(bullet);
					finalDamage *= armorFactor;
				}
				if (armor.isMetal)
				{
					if (!hideSounds)
					{
						AudioEffectManager.Play(ref metalImpactEffects.effects[metalImpactEffects.RandomIndex], metalImpactEffects.volume, metalImpactEffects.volume, base.transform.position);
						GameManager.bulletImpactEffectPool.ShowMetalImpact(col.contacts[0].point, col.contacts[0].normal);
					}
					armorHit = true;
				}
				else
				{
					if (!hideSounds)
					{
						AudioEffectManager.Play(ref softArmorImpactEffects.effects[softArmorImpactEffects.RandomIndex], softArmorImpactEffects.volume, softArmorImpactEffects.volume, base.transform.position);
					}
					armorHit = true;
				}
			}
			if (bodyPart != null)
			{
				finalDamage *= bodyPart.damageMultiplier;
			}
			// Damage goes to the HealthComponent on the hit object's root, not on the struck
			// collider.
			hc = root.GetComponent<HealthComponent>();
			if (hc != null && (hc.Type != ownerType || GameManager.FriendlyFire))
			{
				bool stillAlive = hc.AddDamage(finalDamage);
				// Random.value lies in 0..1, so a flameProbability of 0.25 ignites on about one
				// hit in four.
				if (createFlame && UnityEngine.Random.value <= flameProbability)
				{
					hc.AddFlame(flameDamage);
				}
				if (hc.canBePoisoned && poisonDamage > 0f)
				{
					hc.Poison += poisonDamage;
				}
				// A pooled projectile is not destroyed here; the disposal step at the end returns
				// it to the pool.
				if (!destroyDelayed)
				{
					EndDebugTrace();
					if (pool == null)
					{
						UnityEngine.Object.Destroy(base.gameObject);
					}
				}
				if (isFromPlayer)
				{
					if (SquadController.Instance != null)
					{
						SquadController.Instance.LastTarget = hc;
					}
					// Kills are counted once each, as horse, building, friendly unit (same type as
					// the player) or enemy kill, in that priority.
					if (!stillAlive)
					{
						if (hc.GetComponent<HorseIdentifier>() != null)
						{
							EndGamePanel.horseKills++;
						}
						else if (hc.GetComponent<Tower>() != null)
						{
							EndGamePanel.buildingDestructions++;
						}
						else
						{
							Unit unit = hc.GetComponent<Unit>();
							if (unit != null && EndGamePanel.Instance != null && unit.unitType == EndGamePanel.Instance.PlayerType)
							{
								EndGamePanel.friendlyKills++;
							}
							else
							{
								EndGamePanel.playerKills++;
							}
						}
					}
				}
				if (Settings.showBloodSplashes && !dontCreateBlood && hc.CanBleed)
				{
					if (!stickToHitObject && !forceForwardBlood)
					{
						// Two splashes are placed: one 0.6 units back along the impact direction,
						// facing back, and one at the contact, facing forward.
						BloodSplashManager.ShowBloodSplash(col.contacts[0].point - col.relativeVelocity.normalized * 0.6f, -col.relativeVelocity, hc.Type);
						BloodSplashManager.ShowBloodSplash(col.contacts[0].point, col.relativeVelocity, hc.Type);
					}
					else
					{
						BloodSplashManager.ShowBloodSplash(col.contacts[0].point, col.relativeVelocity, hc.Type);
					}
				}
			}
			// The surface sound and visual come from the collider tag, with paintballs swapping
			// the surface visual for a coloured splash.
			if (!armorHit && !hideSounds)
			{
				if (isPaintball)
				{
					if (ownerType == Unit.UnitType.Blue)
					{
						GameManager.bulletImpactEffectPool.ShowBluePaintballImpact(col.contacts[0].point, col.contacts[0].normal);
					}
					else
					{
						GameManager.bulletImpactEffectPool.ShowRedPaintballImpact(col.contacts[0].point, col.contacts[0].normal);
					}
				}
				switch (col.collider.tag)
				{
				case "BodyPart":
					AudioEffectManager.Play(ref bodyImpactEffects.effects[bodyImpactEffects.RandomIndex], bodyImpactEffects.volume, bodyImpactEffects.volume, base.transform.position);
					break;
				case "Wood":
					AudioEffectManager.Play(ref woodImpactEffects.effects[woodImpactEffects.RandomIndex], woodImpactEffects.volume, woodImpactEffects.volume, base.transform.position);
					if (!isPaintball)
					{
						GameManager.bulletImpactEffectPool.ShowWoodImpact(col.contacts[0].point, col.contacts[0].normal);
					}
					break;
				case "Metal":
					AudioEffectManager.Play(ref metalImpactEffects.effects[metalImpactEffects.RandomIndex], metalImpactEffects.volume, metalImpactEffects.volume, base.transform.position);
					if (!isPaintball)
					{
						GameManager.bulletImpactEffectPool.ShowMetalImpact(col.contacts[0].point, col.contacts[0].normal);
					}
					break;
				case "Concrete":
					AudioEffectManager.Play(ref stoneImpactEffects.effects[stoneImpactEffects.RandomIndex], stoneImpactEffects.volume, stoneImpactEffects.volume, base.transform.position);
					if (!isPaintball)
					{
						GameManager.bulletImpactEffectPool.ShowStoneImpact(col.contacts[0].point, col.contacts[0].normal);
					}
					break;
				case "Sand":
					AudioEffectManager.Play(ref defaultImpactEffects.effects[defaultImpactEffects.RandomIndex], defaultImpactEffects.volume, defaultImpactEffects.volume, base.transform.position);
					if (!isPaintball)
					{
						GameManager.bulletImpactEffectPool.ShowSandImpact(col.contacts[0].point, col.contacts[0].normal);
					}
					break;
				default:
					AudioEffectManager.Play(ref defaultImpactEffects.effects[defaultImpactEffects.RandomIndex], defaultImpactEffects.volume, defaultImpactEffects.volume, base.transform.position);
					if (!isPaintball)
					{
						GameManager.bulletImpactEffectPool.ShowDirtImpact(col.contacts[0].point, col.contacts[0].normal);
					}
					break;
				}
			}
			if (isFromPlayer)
			{
				// A root with a Unit shows the hit marker; in arsenal mode a Unit on the struck
				// transform itself also shows one.
				if (col.transform.root.GetComponent<Unit>() != null)
				{
					HUD.Instance.ShowHitMarker(col.contacts[0].point);
				}
				if (GameManager.IsArsenal && col.transform.GetComponent<Unit>() != null)
				{
					HUD.Instance.ShowHitMarker(col.contacts[0].point);
				}
			}
			if (DebugConsole.Enabled)
			{
				HitDetector.Instance.BulletImpact(isFromPlayer, root, finalDamage);
			}
			if (lav != null)
			{
				UnityEngine.Object.Destroy(lav);
			}
			// destroyDelayed wins over the pool; without a pool, the projectile is destroyed after
			// 1 second.
			if (destroyDelayed)
			{
				EndDebugTrace();
				UnityEngine.Object.Destroy(base.gameObject, destroyDelayedTime);
			}
			else if (pool != null)
			{
				AddToPool();
			}
			else
			{
				EndDebugTrace();
				UnityEngine.Object.Destroy(base.gameObject, 1f);
			}
			deactivated = true;
		}
	}

	/// <summary>
	/// Removes all points of the trail, if the object has one.
	/// </summary>
	public void ResetTrail()
	{
		if (trailRenderer != null)
		{
			trailRenderer.Clear();
		}
	}

	/// <summary>
	/// Cancelling the pending timed call means a projectile returned on impact is not added to the
	/// pool a second time 4 seconds later.
	/// </summary>
	public void AddToPool()
	{
		EndDebugTrace();
		CancelInvoke("AddToPool");
		pool.Add(base.gameObject);
	}

	/// <summary>
	/// Schedules an automatic return to the pool after 4 seconds, covering projectiles that never
	/// hit anything.
	/// </summary>
	public void SetObjectPool(ObjectPoolEx pool)
	{
		this.pool = pool;
		Invoke("AddToPool", 4f);
	}

	private void EndDebugTrace()
	{
		// The path tracer is only used while the debug console is enabled.
		if (DebugConsole.Enabled)
		{
			BulletPathTracer.Instance.DeleteBullet(this);
		}
	}
}
