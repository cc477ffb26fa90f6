/*
 * Runs a held or dropped firearm-style weapon. Awake scales it and saves its accuracy. Start runs
 * once: it registers the weapon for pickup, sets layers and pose, clones a live magazine, builds
 * audio sources, pools and effects, then calls AttachmentSetup to spawn attachment prefabs and
 * fold their multipliers into recoil, damage, force and spread. Shoot gates on shootTimer and the
 * ammo count, then fires as a flamethrower, continuous ray, penetration ray, bouncy ray or
 * ordinary projectile weapon, and Update ticks the timers that keep flame and ray visuals alive.
 * Magazine methods share magazineContent and currentMagazine with Shoot and CanFire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModernWeapon : Weapon, IReceivableObject
{
	private void Awake()
	{
		if (GameManager.IsCustomBattleRuntime || GameManager.IsCustomUnitCreator)
		{
			// In the custom battle runtime and the custom unit creator the weapon starts on the
			// armature collider layer; Start may still move it to the ModernWeapon layer, except
			// in the unit creator.
			base.gameObject.layer = LayerMask.NameToLayer("Character_ArmatureCollider");
		}
		this.thisTransform = base.transform;
		// The factor equals globalWeaponScale. Awake runs once per instance, so each spawned
		// weapon is enlarged exactly once.
		this.thisTransform.localScale *= 1.15f;
		// AttachmentSetup restores accuracy from this saved value before applying barrel and
		// bullet changes. Repeated setups therefore start from the prefab's accuracy rather than
		// from an already modified one.
		this.originalAccuracy = this.accuracy;
	}

	public void Start()
	{
		// Start is public and may be called by other code before Unity does. The flag makes every
		// later call return at once, so registration, magazine cloning and effect creation happen
		// only once.
		if (this.started)
		{
			return;
		}
		this.Register();
		this.started = true;
		// Preview-layer objects, the main menu and the unit creator keep their layer; everywhere
		// else the weapon and its magazine template move to the ModernWeapon layer.
		if (base.gameObject.layer != LayerMask.NameToLayer("CharacterPreviewLayer") && !GameManager.IsMainMenu && !GameManager.IsCustomUnitCreator)
		{
			base.gameObject.layer = LayerMask.NameToLayer("ModernWeapon");
			if (this.magazinePrefab != null)
			{
				this.magazinePrefab.layer = LayerMask.NameToLayer("ModernWeapon");
			}
		}
		// The default pose is applied only when the weapon has a parent that is not tagged
		// WeaponHoldParent. Dropped weapons and weapons already in a hold parent keep their
		// transform, as does any weapon with dontAutoSetPosition set.
		if (!this.dontAutoSetPosition && base.gameObject.transform.parent != null && base.gameObject.transform.parent.tag != "WeaponHoldParent")
		{
			base.gameObject.transform.localRotation = Quaternion.Euler(this.defaultRotation);
			// The switch overrides the rotation set just above. RifleDefault and PistolDefault use
			// the shared static rotations, and Custom reapplies defaultRotation.
			switch (this.rotType)
			{
			case ModernWeapon.PositionType.RifleDefault:
				base.gameObject.transform.localRotation = ModernWeapon.defaultRifleRotation;
				break;
			case ModernWeapon.PositionType.PistolDefault:
				base.gameObject.transform.localRotation = ModernWeapon.defaultPistolRotation;
				break;
			case ModernWeapon.PositionType.Custom:
				base.gameObject.transform.localRotation = Quaternion.Euler(this.defaultRotation);
				break;
			default:
				print("Missing switch label!");
				break;
			}
			base.gameObject.transform.localPosition = this.defaultPosition;
		}
		// The prefab magazine is hidden and used only as a template and an anchor. A clone becomes
		// the live magazine, placed at the template's local pose under the same parent, so
		// DropMagazine can throw it away and ReloadMagazine can put a new one in the template's
		// slot.
		if (this.magazinePrefab != null)
		{
			this.magazinePrefab.SetActive(false);
			this.currentMagazine = this.GetMagazine();
			this.currentMagazine.layer = base.gameObject.layer;
			this.currentMagazine.transform.SetParent(this.magazinePrefab.transform.parent);
			this.currentMagazine.transform.localPosition = this.magazinePrefab.transform.localPosition;
			this.currentMagazine.transform.localRotation = this.magazinePrefab.transform.localRotation;
			this.currentMagazine.SetActive(true);
			this.hasMagazine = true;
		}
		else
		{
			this.hasMagazine = false;
		}
		this.ConnectedRigidbody = base.gameObject.GetComponent<Rigidbody>();
		if (this.bulletSpawnPoint != null)
		{
			// The spawn point offset is scaled by its parent's world scale, and weaponLength takes
			// the largest absolute axis. Example: local (0.02, 0.5, 0.01) under scale 1 gives 0.5.
			Vector3 localPosition = this.bulletSpawnPoint.localPosition;
			localPosition.Scale(this.bulletSpawnPoint.parent.lossyScale);
			this.weaponLength = ((Mathp.Abs(localPosition.x) > Mathp.Abs(localPosition.y)) ? ((Mathp.Abs(localPosition.x) > Mathp.Abs(localPosition.z)) ? Mathp.Abs(localPosition.x) : Mathp.Abs(localPosition.z)) : ((Mathp.Abs(localPosition.y) > Mathp.Abs(localPosition.z)) ? Mathp.Abs(localPosition.y) : Mathp.Abs(localPosition.z)));
		}
		// A multiplier of zero is treated as unset and leaves bulletForce unchanged. Any other
		// value is applied once here, before baseBulletForce is captured.
		if (this.bulletForceMultiplier != 0f)
		{
			this.bulletForce *= this.bulletForceMultiplier;
		}
		// The weapon starts with a full magazine.
		this.magazineContent = this.magazineCapacity;
		// rpm is rounds per minute, so the interval is 60 / rpm seconds; 600 rpm gives 0.1 s. An
		// rpm of zero falls back to one shot per second instead of dividing by zero.
		if (this.rpm == 0f)
		{
			this.rpmAsShootTimer = 1f;
		}
		else
		{
			this.rpmAsShootTimer = 60f / this.rpm;
		}
		this.repeatRifleLoaded = true;
		// Factory for fully 3D, non-looping child audio sources with logarithmic rolloff from 3
		// units. It is used once for the main source and, for some weapons, a second time for the
		// tail source.
		Func<AudioSource> func = delegate()
		{
			GameObject gameObject = new GameObject("AudioSource");
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.playOnAwake = false;
			audioSource.transform.SetParent(base.gameObject.transform);
			audioSource.transform.localPosition = new Vector3(0f, 0f, 0f);
			audioSource.loop = false;
			audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
			audioSource.minDistance = 3f;
			audioSource.spatialBlend = 1f;
			return audioSource;
		};
		this.audioSource = func();
		// Fast, large-capacity weapons get a dedicated source preloaded with the tail clip, so the
		// tail can restart with Play each shot without cutting the shot sound. Example: 900 rpm
		// with 100 rounds qualifies; 900 rpm with 30 rounds shares the main source.
		if (this.rpm >= 800f && this.magazineCapacity > 50)
		{
			this.secondAudioSourceForTrail = true;
			this.secondaryAudioSource = func();
			this.secondaryAudioSource.clip = this.audioData.shotTailSound;
			this.secondaryAudioSource.volume = this.audioData.shotTailVolume;
		}
		else
		{
			this.secondaryAudioSource = this.audioSource;
		}
		this.thisTransform = base.gameObject.transform;
		// The first listed fire mode is the starting mode. NextFireMode cycles from here.
		if (this.supportedFireModes != null && this.supportedFireModes.Length != 0)
		{
			this.currentFireMode = this.supportedFireModes[0];
		}
		// Bows hold a single arrow. MagazineContent also reports 1 for bows regardless of this
		// field.
		if (this.animType == ModernWeapon.AnimType.Bow)
		{
			this.magazineContent = 1;
		}
		// An RPG fires its loaded magazine object as the rocket, so the spawn point is moved to
		// where that rocket sits.
		if (this.animType == ModernWeapon.AnimType.RPG)
		{
			this.bulletSpawnPoint.localPosition = this.magazinePrefab.transform.localPosition;
		}
		this.thisCollider = base.gameObject.GetComponent<Collider>();
		this.thisColliderAsArray = new Collider[]
		{
			this.thisCollider
		};
		// These base values are captured before the first AttachmentSetup. Later calls restore
		// recoil and bullet force from them before applying attachment multipliers again, so those
		// multipliers do not stack.
		this.baseRecoilSettings = this.recoilSettings;
		this.baseBulletForce = this.bulletForce;
		this.attachmentBaseStored = true;
		this.AttachmentSetup();
		// The flame effect is created without a parent. Update moves it to the spawn point and
		// aims it along GlobalBulletDirection every frame, so its initial local pose matters only
		// until then. The Flame component deals this weapon's damage per second and knows its
		// owner's health component.
		if (this.isFlameThrower)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.flameParticleSystem);
			gameObject.transform.localPosition = Mathp.zeroVector;
			gameObject.transform.localRotation = Quaternion.Euler(this.flameRotation);
			gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			this.shotParticleSystem = gameObject.GetComponent<ParticleSystem>();
			this.flameTransform = gameObject.transform;
			this.flameEmissionModule = this.shotParticleSystem.emission;
			Flame flame = gameObject.AddComponent<Flame>();
			flame.damagePerSecond = this.damage;
			flame.flame = 100f;
			flame.ownUnitHc = base.transform.root.GetComponent<HealthComponent>();
		}
		// The ray is drawn by a LineRenderer parented to the spawn point. Its second point starts
		// at zero length, and Update grows or shrinks it toward targetRayLength.
		if (this.isRayTypeWeapon)
		{
			GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.shotParticleEffectPrefab);
			gameObject2.transform.SetParent(this.bulletSpawnPoint);
			gameObject2.transform.localPosition = Vector3.zero;
			gameObject2.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			gameObject2.transform.localScale = new Vector3(1f, 1f, 1f);
			this.rayRenderer = gameObject2.GetComponent<LineRenderer>();
			this.rayRenderer.SetPosition(1, Vector3.zero);
			// The ray sound plays through Play rather than PlayOneShot, so its volume is set on
			// the source itself.
			this.audioSource.volume = this.audioData.shotSoundsVolume;
			List<string> categories = new List<string>();
			int layer = LayerMask.NameToLayer("Projectile_Collider");
			for (int num = 0; num < 32; num++)
			{
				if (!Physics.GetIgnoreLayerCollision(layer, num))
				{
					string item = LayerMask.LayerToName(num);
					categories.Add(item);
					this.rayWeaponMask |= num;
				}
			}
			// The Update raycast for ray weapons uses this mask, which holds only the
			// Character_ArmatureCollider layer.
			this.rayWeaponMask = LayerMask.GetMask(new string[]
			{
				"Character_ArmatureCollider"
			});
		}
		// The projectile pool is always fetched, even when useObjectPool is false. Paintball guns
		// replace it in Shoot according to their owner's team.
		this.projectileObjectPool = GameManager.GetObjectPool(this.projectileId);
		// A shell pool is fetched when shells are created, and for both repeat-rifle kinds even
		// when dontCreateShell is set.
		if (!this.dontCreateShell || this.animType == ModernWeapon.AnimType.RepeatRifle || this.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle)
		{
			this.shellObjectPool = GameManager.GetObjectPool(this.shellId);
		}
		// The muzzle effect is created only when the global setting and the weapon flag are both
		// on. It sits at the spawn point, or at the spawn point pushed along the weapon's up axis
		// by the barrel length when a barrel is fitted, and faces the firing direction.
		if (Settings.weaponParticleEffects && this.createShotParticleEffect)
		{
			GameObject gameObject3 = UnityEngine.Object.Instantiate<GameObject>(this.shotParticleEffectPrefab);
			gameObject3.transform.SetParent(this.thisTransform);
			if (this.currentWeaponBarrel != null)
			{
				gameObject3.transform.position = this.bulletSpawnPoint.position + this.thisTransform.up * this.currentWeaponBarrel.length;
			}
			else
			{
				gameObject3.transform.localPosition = this.bulletSpawnPoint.localPosition;
			}
			gameObject3.transform.rotation = Quaternion.LookRotation(this.GlobalBulletDirection);
			gameObject3.transform.localScale = new Vector3(1f, 1f, 1f);
			this.shotParticleSystem = gameObject3.GetComponent<ParticleSystem>();
			return;
		}
		// Clearing the flag lets Shoot skip the muzzle effect without checking the setting again.
		this.createShotParticleEffect = false;
	}

	/// <summary>
	/// This only stores the chosen attachment and bullet ids. They take effect the next time
	/// AttachmentSetup runs, which Start does once and other code may do again.
	/// </summary>
	internal void LoadAttachmentData(CustomBattleData.CustomBattleObject.ModernWeaponSettings mws)
	{
		this.attachmentStartData = new ModernWeapon.AttachmentStartData(mws.sightAttachment, mws.barrelAttachment, mws.modificationAttachment, mws.gripAttachment, mws.bayonetAttachment, mws.bulletId);
	}

	/// <summary>
	/// Rebuilds the weapon's stats from its base values. It restores accuracy, and also recoil and
	/// force once Start has stored them. For each id in attachmentStartData that passes its checks,
	/// it spawns the attachment under the weapon and multiplies its modifiers in. Last, it applies
	/// the bullet's projectile count and damage. The default bullet for the caliber is used when no
	/// bullet id is set.
	/// </summary>
	public void AttachmentSetup()
	{
		this.bullet = GameManager.bulletDatabase.GetDefaultBulletStruct(this.realCaliber);
		this.accuracy = this.originalAccuracy;
		if (this.attachmentBaseStored)
		{
			this.recoilSettings = this.baseRecoilSettings;
			this.bulletForce = this.baseBulletForce;
		}
		// Horizontal and vertical spread start equal to the overall accuracy. GetShotGunAccuracy
		// uses uniform jitter while they stay equal, and separate axes once a barrel makes them
		// differ.
		this.hAccuracy = this.accuracy;
		this.vAccuracy = this.accuracy;
		if (this.attachmentStartData != null)
		{
			AttachmentDatabase.AD_Object attachment = GameManager.attachmentDatabase.GetAttachment(this.attachmentStartData.sightId);
			// With an accepted sight, the iron sight is hidden; otherwise it is shown.
			if (this.AllowSight(attachment))
			{
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(attachment.prefab);
				gameObject.transform.SetParent(base.gameObject.transform);
				// The default placement is the weapon's sight anchor plus the attachment's own
				// offset. A matching entry in customSightPositions then replaces it with an
				// absolute position, and the first match by id wins.
				gameObject.transform.localPosition = this.weaponSightPosition + gameObject.GetComponent<Attachment>().localPosition;
				gameObject.transform.localRotation = Quaternion.identity;
				this.currentWeaponSight = gameObject.GetComponent<WeaponSight>();
				Vector3 localScale = gameObject.transform.localScale;
				localScale.Scale(this.weaponSightScale);
				gameObject.transform.localScale = localScale;
				if (this.customSightPositions != null)
				{
					for (int i = 0; i < this.customSightPositions.Length; i++)
					{
						if (this.customSightPositions[i].id == attachment.id)
						{
							gameObject.transform.localPosition = this.customSightPositions[i].position;
							break;
						}
					}
				}
				if (this.ironSight != null)
				{
					this.ironSight.SetActive(false);
				}
			}
			else if (this.ironSight != null)
			{
				this.ironSight.SetActive(true);
			}
			AttachmentDatabase.AD_Object attachment2 = GameManager.attachmentDatabase.GetAttachment(this.attachmentStartData.barrelId);
			if (this.AllowBarrel(attachment2))
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(attachment2.prefab);
				gameObject2.transform.SetParent(base.gameObject.transform);
				// Barrels are placed like sights but use attachmentPositions for per-id overrides.
				gameObject2.transform.localPosition = this.weaponBarrelPosition + gameObject2.GetComponent<Attachment>().localPosition;
				gameObject2.transform.localRotation = Quaternion.identity;
				this.currentWeaponBarrel = gameObject2.GetComponent<WeaponBarrel>();
				Vector3 localScale2 = gameObject2.transform.localScale;
				localScale2.Scale(this.weaponBarrelScale);
				gameObject2.transform.localScale = localScale2;
				if (this.attachmentPositions != null)
				{
					for (int j = 0; j < this.attachmentPositions.Length; j++)
					{
						if (this.attachmentPositions[j].id == attachment2.id)
						{
							gameObject2.transform.localPosition = this.attachmentPositions[j].position;
							break;
						}
					}
				}
				if (this.currentWeaponBarrel != null)
				{
					if (this.currentWeaponBarrel.modifyRecoil)
					{
						this.recoilSettings.wvr *= this.currentWeaponBarrel.verticalRecoilMultiplier;
						this.recoilSettings.wsr *= this.currentWeaponBarrel.sideRecoilMultiplier;
					}
					// Damage and bullet speed always scale with the barrel. Recoil and spread
					// change only when the barrel enables them.
					this.damage *= this.currentWeaponBarrel.damageMultiplier;
					this.bulletForce *= this.currentWeaponBarrel.bulletSpeedMultiplier;
					if (this.currentWeaponBarrel.modifySpray)
					{
						// Overall accuracy takes the mean of the two spray multipliers. Example:
						// vertical 0.8 and horizontal 1.2 leave it unchanged (×1.0), while the two
						// axis values become ×0.8 and ×1.2.
						this.accuracy *= (this.currentWeaponBarrel.verticalSprayMultiplier + this.currentWeaponBarrel.horizontalSprayMultiplier) * 0.5f;
						this.vAccuracy *= this.currentWeaponBarrel.verticalSprayMultiplier;
						this.hAccuracy *= this.currentWeaponBarrel.horizontalSprayMultiplier;
					}
				}
			}
			AttachmentDatabase.AD_Object attachment3 = GameManager.attachmentDatabase.GetAttachment(this.attachmentStartData.modificationId);
			// A modification is accepted when it exists, has a prefab, the weapon allows
			// modifications, and its era is All or matches the weapon's era.
			if (attachment3 != null && attachment3.prefab != null && this.allowModificationCustomization && (attachment3.era == Unit.UnitEra.All || attachment3.era == this.era))
			{
				GameObject gameObject3 = UnityEngine.Object.Instantiate<GameObject>(attachment3.prefab);
				gameObject3.transform.SetParent(base.gameObject.transform);
				gameObject3.transform.localPosition = this.weaponModificationPosition + gameObject3.GetComponent<Attachment>().localPosition;
				gameObject3.transform.localRotation = Quaternion.Euler(this.weaponModificationRotation);
				this.currentWeaponModification = gameObject3.GetComponent<WeaponModification>();
				Vector3 localScale3 = gameObject3.transform.localScale;
				localScale3.Scale(this.weaponModificationScale);
				gameObject3.transform.localScale = localScale3;
				// A weapon whose parent's name contains "Rest" has its modification switched off
				// at once.
				if (base.gameObject.transform.parent != null && base.gameObject.transform.parent.name.Contains("Rest"))
				{
					this.currentWeaponModification.TurnOff();
				}
				if (this.currentWeaponModification is WeaponFlashlight)
				{
					try
					{
						// The offset runs from the light source to the bullet spawn point,
						// measured in the flashlight's space. A fitted barrel adds its length
						// divided by 100 to the y component before the flashlight is stretched by
						// that amount. Any exception here is swallowed, and the flashlight keeps
						// its unadjusted length.
						Vector3 vector = ((WeaponFlashlight)this.currentWeaponModification).transform.InverseTransformPoint(this.bulletSpawnPoint.transform.position) - ((WeaponFlashlight)this.currentWeaponModification).lightSource.transform.localPosition;
						if (this.currentWeaponBarrel != null)
						{
							vector.y += this.currentWeaponBarrel.length / 100f;
						}
						((WeaponFlashlight)this.currentWeaponModification).OffsetToLength(vector.y);
					}
					catch
					{
					}
				}
			}
			AttachmentDatabase.AD_Object attachment4 = GameManager.attachmentDatabase.GetAttachment(this.attachmentStartData.gripId);
			if (attachment4 != null && attachment4.prefab != null && this.allowGripCustomization && (attachment4.era == Unit.UnitEra.All || attachment4.era == this.era))
			{
				GameObject gameObject4 = UnityEngine.Object.Instantiate<GameObject>(attachment4.prefab);
				gameObject4.transform.SetParent(base.gameObject.transform);
				gameObject4.transform.localPosition = this.gripPosition + gameObject4.GetComponent<Attachment>().localPosition;
				gameObject4.transform.localRotation = Quaternion.identity;
				this.currentWeaponGrip = gameObject4.GetComponent<WeaponGrip>();
				if (this.currentWeaponGrip != null)
				{
					// Grips scale vertical and side recoil on top of any barrel changes already
					// applied.
					this.recoilSettings.wvr *= this.currentWeaponGrip.verticalRecoilMultiplier;
					this.recoilSettings.wsr *= this.currentWeaponGrip.sideRecoilMultiplier;
				}
				UnderbarrelGL component;
				if ((component = gameObject4.GetComponent<UnderbarrelGL>()) != null)
				{
					// The grenade-launcher mode is appended only if it is not already listed, so
					// repeated setups do not add duplicate GL entries. The launcher is told which
					// weapon owns it.
					if (Array.IndexOf<ModernWeapon.Firemode>(this.supportedFireModes, ModernWeapon.Firemode.GL) == -1)
					{
						this.supportedFireModes = this.supportedFireModes.Concat(new ModernWeapon.Firemode[]
						{
							ModernWeapon.Firemode.GL
						}).ToArray<ModernWeapon.Firemode>();
					}
					component.Owner = this;
				}
				Vector3 localScale4 = gameObject4.transform.localScale;
				localScale4.Scale(this.weaponGripScale);
				gameObject4.transform.localScale = localScale4;
			}
			AttachmentDatabase.AD_Object attachment5 = GameManager.attachmentDatabase.GetAttachment(this.attachmentStartData.bayonetId);
			if (attachment5 != null && attachment5.prefab != null && this.allowBayonetCustomization && (attachment5.era == Unit.UnitEra.All || attachment5.era == this.era))
			{
				GameObject gameObject5 = UnityEngine.Object.Instantiate<GameObject>(attachment5.prefab);
				gameObject5.transform.SetParent(base.gameObject.transform);
				gameObject5.transform.localPosition = this.bayonetPosition + gameObject5.GetComponent<Attachment>().localPosition;
				gameObject5.transform.localRotation = Quaternion.identity;
				this.currentBayonet = gameObject5.GetComponent<WeaponBayonet>();
				Vector3 localScale5 = gameObject5.transform.localScale;
				localScale5.Scale(this.weaponBayonetScale);
				gameObject5.transform.localScale = localScale5;
			}
			// Only a positive bullet id replaces the caliber's default bullet chosen at the top of
			// the method.
			if (this.attachmentStartData.bulletId > 0)
			{
				this.bullet = GameManager.bulletDatabase.GetBulletStruct(this.attachmentStartData.bulletId);
			}
		}
		// A bullet with a projectile count of zero leaves bulletAmount as configured. A
		// multi-pellet weapon switched to a single-projectile bullet loses all spread. Example: 8
		// pellets with a 1-projectile bullet gives accuracy 0 and bulletAmount 1.
		if (this.bullet.projectileAmount != 0)
		{
			if (this.bulletAmount > 1 && this.bullet.projectileAmount == 1)
			{
				this.accuracy = 0f;
				this.vAccuracy = 0f;
				this.hAccuracy = 0f;
			}
			this.bulletAmount = this.bullet.projectileAmount;
		}
		// A nonzero bullet damage replaces the weapon damage entirely, including any barrel
		// multiplier applied above.
		if (this.bullet.damage != 0f)
		{
			this.damage = this.bullet.damage;
		}
	}

	/// <summary>
	/// A null entry is rejected. An entry without a prefab is accepted only when its id is zero or
	/// less. Otherwise the prefab must carry a WeaponSight. Specific-only sights and weapons
	/// limited to specific sights both require the id in allowedSights. The scope size must not
	/// exceed the weapon's, and the era must be listed, or the sight's era must be All, or it must
	/// have no era list.
	/// </summary>
	public bool AllowSight(AttachmentDatabase.AD_Object sight)
	{
		if (sight == null || sight.prefab == null)
		{
			return sight != null && sight.id <= 0;
		}
		WeaponSight component = sight.prefab.GetComponent<WeaponSight>();
		if (component != null && ((!sight.isSpecificOnly || Array.IndexOf<int>(this.allowedSights, sight.id) != -1) && (!this.onlySpecificSights || Array.IndexOf<int>(this.allowedSights, sight.id) != -1) && sight.scopeSize <= this.scopeSize && (component.allowedEras == null || sight.era == Unit.UnitEra.All || Array.IndexOf<Unit.UnitEra>(component.allowedEras, this.era) != -1)))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same null and id rules as AllowSight. A real barrel also needs barrel customization enabled,
	/// a WeaponBarrel component, the weapon's caliber among its allowed calibers when it restricts
	/// them, and an era match as for sights.
	/// </summary>
	public bool AllowBarrel(AttachmentDatabase.AD_Object barrel)
	{
		if (barrel == null || barrel.prefab == null)
		{
			return barrel != null && barrel.id <= 0;
		}
		if (!this.allowBarrelCustomization)
		{
			return false;
		}
		WeaponBarrel component = barrel.prefab.GetComponent<WeaponBarrel>();
		return component != null && (!component.restrictedCalibers || Array.IndexOf<BulletDatabase.Caliber>(component.allowedCalibers, this.realCaliber) != -1) && (component.allowedEras == null || barrel.era == Unit.UnitEra.All || Array.IndexOf<Unit.UnitEra>(component.allowedEras, this.era) != -1);
	}

	/// <summary>
	/// Destroys each spawned attachment object. Unity performs the destruction at the end of the
	/// frame, and the reference fields themselves are left as they are.
	/// </summary>
	internal void ClearAttachments()
	{
		if (this.currentWeaponSight != null)
		{
			UnityEngine.Object.Destroy(this.currentWeaponSight.gameObject);
		}
		if (this.currentWeaponBarrel != null)
		{
			UnityEngine.Object.Destroy(this.currentWeaponBarrel.gameObject);
		}
		if (this.currentWeaponGrip != null)
		{
			UnityEngine.Object.Destroy(this.currentWeaponGrip.gameObject);
		}
		if (this.currentWeaponModification != null)
		{
			UnityEngine.Object.Destroy(this.currentWeaponModification.gameObject);
		}
		if (this.currentBayonet != null)
		{
			UnityEngine.Object.Destroy(this.currentBayonet.gameObject);
		}
	}

	/// <summary>
	/// Sets the count directly, with no capacity check and no sound, unlike ReloadAmount and
	/// AddBullet.
	/// </summary>
	internal void SetMagazineContent(int bulletAmount)
	{
		this.magazineContent = bulletAmount;
	}

	private void Update()
	{
		// shootTimer is the cooldown Shoot sets to rpmAsShootTimer. Firing is blocked until it
		// drops to zero or below.
		if (this.shootTimer > 0f)
		{
			this.shootTimer -= Time.deltaTime;
		}
		// flameThrowerTimer acts as a "trigger held" window for both continuous weapons. Each
		// Shoot call refills it to 1.25 shot intervals, so steady firing keeps effects running.
		// Once it lapses, the flame stops, the sound stops and the ray retracts.
		if (this.isFlameThrower || this.isRayTypeWeapon)
		{
			if (this.isFlameThrower)
			{
				this.flameTransform.position = this.bulletSpawnPoint.position;
				this.flameTransform.LookAt(this.bulletSpawnPoint.position + this.GlobalBulletDirection);
			}
			if (this.flameThrowerTimer > 0f)
			{
				this.flameThrowerTimer -= Time.deltaTime;
				// A single-shot flamethrower drains one round every 10 frames from Update rather
				// than from Shoot. It stops as soon as the magazine is empty, even though Shoot
				// gave it a long timer.
				if (this.singleShotFlamethrower)
				{
					this.flameThrowerMagazineFrame++;
					if (this.flameThrowerMagazineFrame >= 10 && this.magazineContent > 0)
					{
						this.flameThrowerMagazineFrame = 0;
						this.magazineContent--;
					}
					if (this.magazineContent <= 0)
					{
						this.flameThrowerTimer = 0f;
					}
				}
				RaycastHit raycastHit;
				// While a ray weapon is active, the ray is cast along the firing direction up to
				// maxRayRange. A hit shortens the drawn ray to the hit distance and calls Heal on
				// the hit object's root HealthComponent with damage per second scaled by the frame
				// time.
				if (this.isRayTypeWeapon && Physics.Raycast(this.rayRenderer.transform.position, this.GlobalBulletDirection, out raycastHit, this.maxRayRange, this.rayWeaponMask))
				{
					float distance = raycastHit.distance;
					if (distance < this.maxRayRange)
					{
						this.targetRayLength = distance;
					}
					HealthComponent healthComponent;
					if ((healthComponent = raycastHit.transform.root.GetComponent<HealthComponent>()) != null)
					{
						healthComponent.Heal(this.damage * Time.deltaTime);
					}
				}
			}
			else
			{
				if (this.isFlameThrower)
				{
					this.flameEmissionModule.enabled = false;
				}
				// The sound is stopped only when it was started by a continuous-fire Shoot call,
				// which sets the flag. Other one-shot sounds on the same source are not cut off.
				if (this.audioSource.isPlaying && this.flameThrowerSoundFlag)
				{
					this.flameThrowerSoundFlag = false;
					this.audioSource.Stop();
				}
				this.targetRayLength = 0f;
			}
			if (this.isRayTypeWeapon)
			{
				Vector3 position = this.rayRenderer.GetPosition(1);
				// The drawn endpoint eases toward the target each frame at a rate of 15 per
				// second. The 0.01 factor converts the world distance into the renderer's local y.
				// Example: a hit at 20 units aims for y = 0.2.
				position.y = Mathp.Lerp(position.y, this.targetRayLength * 0.01f, Time.deltaTime * 15f);
				this.rayRenderer.SetPosition(1, position);
			}
		}
	}

	/// <summary>
	/// Turns the live magazine into a free physics object with gravity and continuous collision,
	/// detaches it and schedules its destruction after a random delay from DespawnData. Clearing
	/// currentMagazine makes CanFire false for magazine weapons until ReloadMagazine runs.
	/// </summary>
	public void DropMagazine()
	{
		if (this.currentMagazine != null)
		{
			Rigidbody rigidbody = this.currentMagazine.GetComponent<Rigidbody>();
			if (rigidbody == null)
			{
				rigidbody = this.currentMagazine.AddComponent<Rigidbody>();
			}
			rigidbody.isKinematic = false;
			rigidbody.useGravity = true;
			rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
			this.currentMagazine.transform.SetParent(null);
			UnityEngine.Object.Destroy(this.currentMagazine, UnityEngine.Random.Range(DespawnData.minMagazineTime, DespawnData.maxMagazineTime));
			this.currentMagazine = null;
			this.PlayDropMagazineSound();
		}
	}

	/// <summary>
	/// Places the given magazine in the template's slot. A customContent of -1 means a full load;
	/// any other value is used as is, with no capacity check.
	/// </summary>
	public void ReloadMagazine(GameObject magazine, int customContent = -1)
	{
		this.currentMagazine = magazine;
		this.currentMagazine.transform.SetParent(this.magazinePrefab.transform.parent);
		this.currentMagazine.transform.localPosition = this.magazinePrefab.transform.localPosition;
		this.currentMagazine.transform.localRotation = this.magazinePrefab.transform.localRotation;
		this.magazineContent = ((customContent == -1) ? this.magazineCapacity : customContent);
		this.PlayInsertMagazineSound();
	}

	public void ReloadAmount(int amount)
	{
		this.magazineContent = amount;
		this.PlayInsertMagazineSound();
	}

	/// <summary>
	/// Returns null for weapons without a magazine template. Otherwise it returns an active clone
	/// under the template's parent, placed on the fixed layer 27; Start reassigns the layer of the
	/// first clone.
	/// </summary>
	public GameObject GetMagazine()
	{
		if (this.magazinePrefab == null)
		{
			return null;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.magazinePrefab, this.magazinePrefab.transform.localPosition, this.magazinePrefab.transform.localRotation, this.magazinePrefab.transform.parent);
		gameObject.SetActive(true);
		gameObject.layer = 27;
		return gameObject;
	}

	/// <summary>
	/// Returns without effect while the cooldown runs or the ammo count is zero. For ordinary
	/// projectiles, a player shot with a nonzero globalTarget aims from the muzzle at that point.
	/// Otherwise a nonzero globalDirection is used, or failing that the weapon's own
	/// bulletDirection in world space.
	/// </summary>
	public void Shoot(bool isFromPlayer = false, Vector3 globalDirection = default(Vector3), Vector3 globalTarget = default(Vector3))
	{
		if (this.shootTimer > 0f)
		{
			return;
		}
		if (this.MagazineContent <= 0)
		{
			return;
		}
		// Paintball guns pick their projectile pool by owner team and only reload it when the team
		// changes. currentOwnerBulletId starts as None, so the first shot always picks.
		if (this.isPaintballGun && this.currentOwnerBulletId != this.ownerType)
		{
			this.projectileObjectPool = GameManager.GetObjectPool((this.ownerType == Unit.UnitType.Blue) ? this.blueUnitBulletId : this.redUnitBulletId);
			this.currentOwnerBulletId = this.ownerType;
		}
		if (this.isFlameThrower)
		{
			// The window is 1.25 shot intervals, long enough to bridge to the next Shoot call.
			// Example: 600 rpm gives 0.125 s. A single-shot flamethrower instead gets enough time
			// to empty the magazine at one round per 10 frames, for example 0.1 × 50 × 10 = 50 s
			// for 50 rounds.
			this.flameThrowerTimer = this.rpmAsShootTimer * 1.25f;
			if (this.singleShotFlamethrower)
			{
				this.flameThrowerTimer = this.rpmAsShootTimer * this.magazineContent * 10f;
			}
			if (!this.shotParticleSystem.isPlaying)
			{
				this.shotParticleSystem.Play();
			}
			if (!this.audioSource.isPlaying)
			{
				this.audioSource.clip = this.audioData.shotSounds[UnityEngine.Random.Range(0, this.audioData.shotSounds.Length)];
				this.audioSource.Play();
				this.flameThrowerSoundFlag = true;
			}
			this.flameEmissionModule.enabled = true;
			// A normal flamethrower spends one round for every 10 Shoot calls, not for each call,
			// so ammo lasts ten times as many calls as rounds.
			if (!this.singleShotFlamethrower)
			{
				this.flameThrowerMagazineFrame++;
				if (this.flameThrowerMagazineFrame >= 10)
				{
					this.flameThrowerMagazineFrame = 0;
					this.magazineContent--;
				}
			}
			return;
		}
		else
		{
			if (this.isRayTypeWeapon)
			{
				// The ray weapon reuses the flamethrower timer and frame counter. Each call
				// extends the window, spends one round per 10 calls, and tells Update to extend
				// the ray to full range.
				this.flameThrowerTimer = this.rpmAsShootTimer * 1.25f;
				if (!this.audioSource.isPlaying)
				{
					this.audioSource.clip = this.audioData.shotSounds[UnityEngine.Random.Range(0, this.audioData.shotSounds.Length)];
					this.audioSource.Play();
					this.flameThrowerSoundFlag = true;
				}
				this.flameThrowerMagazineFrame++;
				if (this.flameThrowerMagazineFrame >= 10)
				{
					this.flameThrowerMagazineFrame = 0;
					this.magazineContent--;
				}
				this.targetRayLength = this.maxRayRange;
				return;
			}
			// A penetration ray spawns a fresh projectile each shot with no pool and no cooldown
			// set here, and spends one round.
			if (this.isPenetrationRay)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.projectilePrefab, this.bulletSpawnPoint.position, Quaternion.identity);
				gameObject.GetComponent<PenetrationRayProjectile>().owner = base.transform.root;
				gameObject.GetComponent<PenetrationRayProjectile>().Shoot(this.damage, this.GlobalBulletDirection);
				this.magazineContent--;
				this.audioSource.PlayOneShot(this.audioData.shotSounds[0], this.audioData.shotSoundsVolume * Settings.soundEffectVolume);
				return;
			}
			if (this.isBouncyRayWeapon)
			{
				// A bouncy ray sets the cooldown immediately. With charge-up, the charge sound
				// plays and the round is spent now, but the projectile spawns only after
				// chargeTime.
				this.shootTimer = this.rpmAsShootTimer;
				if (this.chargeUp)
				{
					this.audioSource.PlayOneShot(this.audioData.chargeSound, this.audioData.chargeSoundVolume * Settings.soundEffectVolume);
					this.magazineContent--;
					this.SuperInvoke(delegate
					{
						this.SpawnBouncyPenetrationRayProjectile();
					}, this.chargeTime, false);
				}
				else
				{
					this.magazineContent--;
					this.SpawnBouncyPenetrationRayProjectile();
				}
				return;
			}
		}
		// From here on, ordinary projectile firing spends one round per trigger pull regardless of
		// bulletAmount, so all pellets of a shotgun blast share one round.
		this.magazineContent--;
		for (int i = 0; i < this.bulletAmount; i++)
		{
			GameObject gameObject2 = null;
			// An RPG launches its loaded magazine object as the rocket. Clearing currentMagazine
			// means the weapon must be reloaded before CanFire is true again.
			if (this.animType == ModernWeapon.AnimType.RPG)
			{
				gameObject2 = this.currentMagazine;
				this.currentMagazine = null;
				gameObject2.transform.SetParent(null);
				Physics.IgnoreCollision(this.thisCollider, gameObject2.GetComponent<Collider>());
				Rigidbody rigidbody = gameObject2.GetComponent<Rigidbody>();
				if (rigidbody == null)
				{
					rigidbody = gameObject2.AddComponent<Rigidbody>();
				}
				rigidbody.isKinematic = false;
				rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				rigidbody.useGravity = true;
				this.PrepareGrenadeProjectile(gameObject2);
			}
			else if (this.useObjectPool)
			{
				gameObject2 = this.projectileObjectPool.Get(this.bulletSpawnPoint.position);
			}
			else
			{
				gameObject2 = UnityEngine.Object.Instantiate<GameObject>(this.projectilePrefab, this.bulletSpawnPoint.position, Quaternion.identity);
				gameObject2.transform.position = this.bulletSpawnPoint.position;
			}
			// Collision with the weapon's own collider is ignored only for freshly created
			// projectiles, which also covers the RPG rocket.
			if (!this.useObjectPool)
			{
				Physics.IgnoreCollision(this.thisCollider, gameObject2.GetComponent<Collider>());
			}
			if (isFromPlayer && !Mathp.CompareVector3(globalTarget, Vector3.zero))
			{
				// The direction gets random spread and is normalized, so bulletForce alone sets
				// the projectile speed.
				gameObject2.GetComponent<Rigidbody>().velocity = ((this.bulletAmount > 0) ? this.GetShotGunAccuracy(globalTarget - this.bulletSpawnPoint.TransformPoint(Mathp.zeroVector)) : (globalTarget - this.bulletSpawnPoint.TransformPoint(Mathp.zeroVector))).normalized * this.bulletForce;
			}
			else
			{
				gameObject2.GetComponent<Rigidbody>().velocity = ((this.bulletAmount > 0) ? this.GetShotGunAccuracy((!Mathp.CompareVector3(globalDirection, Vector3.zero)) ? globalDirection : this.thisTransform.TransformDirection(this.bulletDirection)) : ((!Mathp.CompareVector3(globalDirection, Vector3.zero)) ? globalDirection : this.thisTransform.TransformDirection(this.bulletDirection))).normalized * this.bulletForce;
			}
			// Arrows and bolts are turned to face their flight direction.
			if (this.animType == ModernWeapon.AnimType.Bow || this.animType == ModernWeapon.AnimType.Crossbow)
			{
				gameObject2.transform.rotation = Quaternion.LookRotation(gameObject2.GetComponent<Rigidbody>().velocity);
			}
			bool flag = false;
			// Grenade-launcher rounds and RPG rockets carry a Grenade component rather than a
			// Projectile, so the projectile setup below is skipped for them.
			if (this.animType == ModernWeapon.AnimType.OneShotGrenadeLauncher)
			{
				this.PrepareGrenadeProjectile(gameObject2);
				flag = true;
			}
			if (this.animType == ModernWeapon.AnimType.RPG)
			{
				flag = true;
			}
			if (!flag)
			{
				Projectile projectile = gameObject2.GetComponent<Projectile>();
				projectile.damage = this.damage;
				projectile.bullet = this.bullet;
				projectile.ownerType = this.ownerType;
				projectile.ignoreRoot = this.lastOwner;
				projectile.ResetTrail();
				// The projectile sets things on fire only when the bullet has a nonzero fire
				// chance, and then uses a fixed flame damage of 20.
				projectile.createFlame = (this.bullet.fireChance != 0f);
				projectile.flameProbability = this.bullet.fireChance;
				projectile.flameDamage = 20f;
				if (this.useObjectPool)
				{
					projectile.SetObjectPool(this.projectileObjectPool);
				}
				projectile.isFromPlayer = isFromPlayer;
				projectile.deactivated = false;
				if (DebugConsole.Enabled)
				{
					BulletPathTracer.Instance.TraceBullet(isFromPlayer, projectile);
				}
			}
			// With several pellets, only the last one spawned is kept.
			if (this.saveLastBullet)
			{
				this.lastBullet = gameObject2;
			}
		}
		if (!this.dontCreateShell)
		{
			this.DropShell();
		}
		this.repeatRifleLoaded = false;
		float time = Time.time;
		// Full-auto weapons play a distinct first-shot clip after a pause longer than one shot
		// interval. Example: a 0.1 s interval and 0.5 s since the last shot picks firstShotSound.
		if (this.audioData.isFullAuto)
		{
			if (time - this.lastShotTime > this.rpmAsShootTimer)
			{
				this.audioSource.clip = this.audioData.firstShotSound;
			}
			else
			{
				this.audioSource.clip = this.audioData.shotSounds[UnityEngine.Random.Range(0, this.audioData.shotSounds.Length)];
			}
		}
		else
		{
			this.audioSource.clip = this.audioData.shotSounds[UnityEngine.Random.Range(0, this.audioData.shotSounds.Length)];
		}
		bool flag2 = false;
		// A silencing barrel swaps in the silenced clips, range and volume, and also suppresses
		// the tail sound below.
		if (this.currentWeaponBarrel != null && this.currentWeaponBarrel.silenceWeapon)
		{
			this.audioSource.clip = this.audioData.silencedShotSounds[UnityEngine.Random.Range(0, this.audioData.silencedShotSounds.Length)];
			this.audioSource.maxDistance = this.audioData.silencedShotSoundRange;
			flag2 = true;
		}
		if (!flag2)
		{
			this.audioSource.maxDistance = this.audioData.shotSoundRange;
		}
		this.audioSource.PlayOneShot(this.audioSource.clip, ((!flag2) ? this.audioData.shotSoundsVolume : this.audioData.silencedShotSoundsVolume) * Settings.soundEffectVolume);
		this.shootTimer = this.rpmAsShootTimer;
		if (this.audioData.createTailSound && !flag2)
		{
			// The dedicated tail source restarts its preset clip with Play. Otherwise the tail
			// plays as a one-shot on the shared source.
			if (this.secondAudioSourceForTrail)
			{
				this.secondaryAudioSource.Play();
			}
			else
			{
				this.secondaryAudioSource.PlayOneShot(this.audioData.shotTailSound, this.audioData.shotTailVolume * Settings.soundEffectVolume);
			}
		}
		this.lastShotTime = time;
		if (this.createShotParticleEffect)
		{
			// Play(false) restarts only this particle system, not its children.
			this.shotParticleSystem.Play(false);
		}
	}

	/// <summary>
	/// Reports half of the configured shot-sound range, or half of the silenced range when a
	/// silencing barrel is fitted, and 0 with no audio data. Example: a 200 range reports 100.
	/// </summary>
	public float ShotSoundRange
	{
		get
		{
			if (this.audioData == null)
			{
				return 0f;
			}
			if (this.currentWeaponBarrel != null && this.currentWeaponBarrel.silenceWeapon)
			{
				return this.audioData.silencedShotSoundRange * 0.5f;
			}
			return this.audioData.shotSoundRange * 0.5f;
		}
	}

	/// <summary>
	/// Gives a launched grenade or rocket its impact damage, explosion sound settings and the owner
	/// root to ignore. Automatic rockets are frozen in place with zero velocity and handed a target
	/// instead. A target unit takes precedence over the stored position.
	/// </summary>
	private void PrepareGrenadeProjectile(GameObject bullet)
	{
		Grenade component = bullet.GetComponent<Grenade>();
		component.deactivated = false;
		component.impactDamage = this.damage;
		component.soundRange = 250f;
		component.soundDuration = 3f;
		component.soundVolume = 1f;
		component.soundClip = this.audioData.explosionSound;
		component.ignoreRoot = base.transform.root;
		if (this.isAutomaticRocket)
		{
			Rigidbody component2 = bullet.GetComponent<Rigidbody>();
			component2.constraints = RigidbodyConstraints.FreezeAll;
			component2.velocity = Mathp.zeroVector;
			if (this.automaticRocketTargetUnit != null)
			{
				bullet.GetComponent<StingerAARocket>().SetTarget(this.automaticRocketTargetUnit);
				return;
			}
			bullet.GetComponent<StingerAARocket>().SetTarget(this.automaticRocketTargetPos);
		}
	}

	/// <summary>
	/// Returns source with random spread. With equal axis accuracies, each component of the unit
	/// direction gets uniform jitter of ±accuracy. Otherwise the side axis is the cross product
	/// with world up, and the vertical axis is perpendicular to the shifted direction and that side
	/// axis. The result is rescaled by the source's length; Shoot normalizes it again.
	/// </summary>
	private Vector3 GetShotGunAccuracy(Vector3 source)
	{
		Vector3 vector = source.normalized;
		if (this.vAccuracy == this.hAccuracy)
		{
			vector.x += UnityEngine.Random.Range(-this.accuracy, this.accuracy);
			vector.y += UnityEngine.Random.Range(-this.accuracy, this.accuracy);
			vector.z += UnityEngine.Random.Range(-this.accuracy, this.accuracy);
		}
		else
		{
			// For a direction straight up or down this cross product is zero, so no horizontal
			// spread is applied.
			Vector3 vector2 = Vector3.Cross(vector, Vector3.up);
			vector += vector2 * UnityEngine.Random.Range(-this.hAccuracy, this.hAccuracy);
			Vector3 vector3 = Vector3.Cross(vector, vector2);
			vector += vector3 * UnityEngine.Random.Range(-this.vAccuracy, this.vAccuracy);
		}
		return vector * source.magnitude;
	}

	public void AddBullet()
	{
		// Adds one round, capped at capacity, and plays the insert sound only when a round was
		// added.
		if (this.MagazineContent < this.magazineCapacity)
		{
			this.magazineContent++;
			this.PlayInsertMagazineSound();
		}
	}

	/// <summary>
	/// Advances to the next supported mode and wraps to the first. Example: [Semi, Auto, GL] at GL
	/// moves to Semi. A current mode missing from the array gives index -1, which becomes 0, the
	/// first mode.
	/// </summary>
	public void NextFireMode()
	{
		if (this.supportedFireModes != null && this.supportedFireModes.Length > 1)
		{
			int num = Array.IndexOf<ModernWeapon.Firemode>(this.supportedFireModes, this.currentFireMode);
			num++;
			if (num > this.supportedFireModes.Length - 1)
			{
				num = 0;
			}
			this.currentFireMode = this.supportedFireModes[num];
		}
	}

	public void DropShell()
	{
		// The shell takes the weapon's rotation turned -90° about its own X axis. It is thrown
		// along shellDirection plus up to ±0.2 random jitter per axis, in the shell spawn point's
		// space, at 0.7 × shellForce (2.1 for the default 3). The shell is told its pool so it can
		// return there.
		GameObject gameObject = this.shellObjectPool.Get();
		gameObject.transform.position = this.bulletShellSpawnPoint.transform.position;
		gameObject.transform.rotation = this.thisTransform.rotation;
		gameObject.transform.Rotate(-90f, 0f, 0f, Space.Self);
		gameObject.GetComponent<Rigidbody>().velocity = this.bulletShellSpawnPoint.TransformDirection(this.shellDirection + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(-0.2f, 0.2f))) * (this.shellForce * 0.7f);
		gameObject.GetComponent<Shell>().SetObjectPool(this.shellObjectPool);
	}

	/// <summary>
	/// Returns false when no underbarrel launcher grip is fitted. Otherwise it returns whatever the
	/// launcher's own Shoot reports.
	/// </summary>
	public bool ShootGL()
	{
		return this.currentWeaponGrip is UnderbarrelGL && ((UnderbarrelGL)this.currentWeaponGrip).Shoot();
	}

	public void PlaySimpleShotSound()
	{
		this.audioSource.PlayOneShot(this.audioData.shotSounds[UnityEngine.Random.Range(0, this.audioData.shotSounds.Length)], this.audioData.shotSoundsVolume * Settings.soundEffectVolume);
	}

	public void PlayEmptyShotSound()
	{
		// Weapons with no empty-shot clips stay silent. CanFire calls this on every read with an
		// empty magazine.
		if (this.audioData == null || this.audioData.emptyShotSounds == null || this.audioData.emptyShotSounds.Length == 0)
		{
			return;
		}
		this.audioSource.PlayOneShot(this.audioData.emptyShotSounds[UnityEngine.Random.Range(0, this.audioData.emptyShotSounds.Length)]);
	}

	public void PlayDropMagazineSound()
	{
		this.audioSource.PlayOneShot(this.audioData.dropMagazineSound, this.audioData.dropMagazineVolume * Settings.soundEffectVolume);
	}

	public void PlayInsertMagazineSound()
	{
		this.audioSource.PlayOneShot(this.audioData.insertMagazineSound, this.audioData.insertMagazineVolume * Settings.soundEffectVolume);
	}

	public void PlayRepeatReloadSound()
	{
		this.audioSource.PlayOneShot(this.audioData.repeatReloadSound, this.audioData.repeatReloadVolume * Settings.soundEffectVolume);
	}

	/// <summary>
	/// Removes any physics body added to the current magazine and returns the bayonet's body to a
	/// kinematic, gravity-free, discrete state before the base reset runs.
	/// </summary>
	public override void ResetWeapon()
	{
		if (this.currentMagazine != null)
		{
			UnityEngine.Object.Destroy(this.currentMagazine.GetComponent<Rigidbody>());
		}
		if (this.currentBayonet != null && this.currentBayonet.Rb != null)
		{
			this.currentBayonet.Rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			this.currentBayonet.Rb.isKinematic = true;
			this.currentBayonet.Rb.useGravity = false;
		}
		base.ResetWeapon();
	}

	/// <summary>
	/// Removes the weapon from the interaction registry that Start added it to.
	/// </summary>
	private void OnDestroy()
	{
		this.Unregister();
	}

	/// <summary>
	/// Stored for PrepareGrenadeProjectile, which uses these when an automatic rocket is fired.
	/// </summary>
	public void SetAutomaticRocketData(Transform targetUnit, Vector3 position)
	{
		this.automaticRocketTargetUnit = targetUnit;
		this.automaticRocketTargetPos = position;
	}

	/// <summary>
	/// Only an unparented weapon, one not held or mounted, can be picked up, and only when pickup
	/// is not forbidden.
	/// </summary>
	public bool CanBeReceived()
	{
		return base.transform.parent == null && !this.forbitPickup;
	}

	public IReceivableObjectType GetReceivableObjectType()
	{
		return IReceivableObjectType.ModernWeapon;
	}

	public Vector3 GetPosition()
	{
		return this.thisTransform.position;
	}

	public GameObject GetGameObject()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so
		// callers get null rather than the gameObject of a destroyed weapon.
		if (this == null)
		{
			return null;
		}
		return base.gameObject;
	}

	public void Register()
	{
		CharacterInteractionManager.allObjects.Add(this);
	}

	public void Unregister()
	{
		CharacterInteractionManager.allObjects.Remove(this);
	}

	/// <summary>
	/// Gives the number of shots per trigger pull for a fire mode; only the burst modes give more
	/// than one. An unknown value prints a warning and gives 0.
	/// </summary>
	public static int FireModeToAmount(ModernWeapon.Firemode mode)
	{
		switch (mode)
		{
		case ModernWeapon.Firemode.Repeating:
			return 1;
		case ModernWeapon.Firemode.Semi:
			return 1;
		case ModernWeapon.Firemode.Burst_x2:
			return 2;
		case ModernWeapon.Firemode.Burst_x3:
			return 3;
		case ModernWeapon.Firemode.Auto:
			return 1;
		case ModernWeapon.Firemode.Burst_x4:
			return 4;
		case ModernWeapon.Firemode.GL:
			return 1;
		default:
			print("Missing switch label!");
			return 0;
		}
	}

	private void CopyAimPosition()
	{
		// The aim position is kept in a static field, so it can be copied from one weapon and
		// pasted into another.
		ModernWeapon.currentAimPosition = this.fpsCameraLocalPosition;
	}

	private void PasteAimPosition()
	{
		this.fpsCameraLocalPosition = ModernWeapon.currentAimPosition;
	}

	public bool CanGetAmmoFrom()
	{
		// Ammo can be taken only from an unplaced weapon holding at least one round that is
		// neither a single-shot flamethrower nor a minigun.
		return !this.singleShotFlamethrower && this.animType != ModernWeapon.AnimType.Minigun && this.magazineContent > 0 && !this.IsPlacedObject;
	}

	public Tuple<BulletDatabase.Caliber, int> GetAmmo()
	{
		// Empties the magazine and returns the caliber with the number of rounds taken. For an RPG
		// the loaded rocket object is the round, so it is destroyed as well.
		int num = this.magazineContent;
		this.magazineContent = 0;
		if (this.animType == ModernWeapon.AnimType.RPG && this.currentMagazine != null)
		{
			UnityEngine.Object.Destroy(this.currentMagazine);
		}
		return new Tuple<BulletDatabase.Caliber, int>(this.realCaliber, num);
	}

	public bool IsRaycastOnly()
	{
		return false;
	}

	/// <summary>
	/// Editor action that captures the current pose of attachments placed as direct children into
	/// the anchor fields AttachmentSetup uses. Each value is kept unchanged when no such child
	/// component exists.
	/// </summary>
	[ContextMenu("Copy Attachment Positions From Child")]
	private void CopyAttachmentPositionsFrom()
	{
		this.weaponSightPosition = ((this.transform.GetComponentInFirstChildRow<WeaponSight>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponSight>().transform.localPosition : this.weaponSightPosition);
		this.weaponSightScale = ((this.transform.GetComponentInFirstChildRow<WeaponSight>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponSight>().transform.localScale : this.weaponSightScale);
		this.weaponBarrelPosition = ((this.transform.GetComponentInFirstChildRow<WeaponBarrel>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponBarrel>().transform.localPosition : this.weaponBarrelPosition);
		this.weaponBarrelScale = ((this.transform.GetComponentInFirstChildRow<WeaponBarrel>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponBarrel>().transform.localScale : this.weaponBarrelScale);
		this.weaponModificationPosition = ((this.transform.GetComponentInFirstChildRow<WeaponModification>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponModification>().transform.localPosition : this.weaponModificationPosition);
		this.weaponModificationRotation = ((this.transform.GetComponentInFirstChildRow<WeaponModification>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponModification>().transform.localRotation.eulerAngles : this.weaponModificationRotation);
		this.weaponModificationScale = ((this.transform.GetComponentInFirstChildRow<WeaponModification>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponModification>().transform.localScale : this.weaponModificationScale);
		this.gripPosition = ((this.transform.GetComponentInFirstChildRow<WeaponGrip>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponGrip>().transform.localPosition : this.gripPosition);
		this.weaponGripScale = ((this.transform.GetComponentInFirstChildRow<WeaponGrip>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponGrip>().transform.localScale : this.weaponGripScale);
		this.bayonetPosition = ((this.transform.GetComponentInFirstChildRow<WeaponBayonet>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponBayonet>().transform.localPosition : this.bayonetPosition);
		this.weaponBayonetScale = ((this.transform.GetComponentInFirstChildRow<WeaponBayonet>() != null) ? this.transform.GetComponentInFirstChildRow<WeaponBayonet>().transform.localScale : this.weaponBayonetScale);
	}

	/// <summary>
	/// Used directly or after the charge-up delay. The firing direction is read at spawn time, so a
	/// charged shot follows where the weapon points when the charge ends.
	/// </summary>
	private void SpawnBouncyPenetrationRayProjectile()
	{
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.projectilePrefab, this.bulletSpawnPoint.position, Quaternion.identity);
		gameObject.GetComponent<BouncyPenetrationRayProjectile>().owner = base.transform.root;
		gameObject.GetComponent<BouncyPenetrationRayProjectile>().Shoot(this.damage, this.GlobalBulletDirection);
		this.audioSource.PlayOneShot(this.audioData.shotSounds[0], this.audioData.shotSoundsVolume * Settings.soundEffectVolume);
	}

	public const float globalWeaponScale = 1.15f;

	public ModernWeapon.PositionType rotType;

	[Header("Transform Settings")]
	public Vector3 magazineInHandRotation;

	[Header("Child Objects")]
	public Transform bulletSpawnPoint;

	public Transform bulletShellSpawnPoint;

	public GameObject magazinePrefab;

	public GameObject ironSight;

	[DrawIfFalse("useObjectPool")]
	public GameObject projectilePrefab;

	[DrawIfTrue("useObjectPool")]
	public ObjectPoolExSettings.ObjectPoolId projectileId;

	[Header("Weapon Settings")]
	public BulletDatabase.Caliber realCaliber;

	public ModernWeapon.Caliber caliber;

	public float rpm;

	/// <summary>
	/// Seconds left before the next shot is allowed; Update counts it down and Shoot refills it.
	/// </summary>
	private float shootTimer;

	/// <summary>
	/// Seconds between shots derived from rpm in Start.
	/// </summary>
	private float rpmAsShootTimer;

	public int magazineCapacity;

	/// <summary>
	/// Rounds currently loaded. Read through MagazineContent, which reports 1 for bows.
	/// </summary>
	private int magazineContent;

	[Header("WeaponStats")]
	public float damage;

	public float accuracy;

	/// <summary>
	/// Vertical and horizontal spread limits used by GetShotGunAccuracy. AttachmentSetup resets
	/// both to accuracy and then applies barrel multipliers.
	/// </summary>
	private float vAccuracy;

	private float hAccuracy;

	private float originalAccuracy;

	[Header("Projectile Prefab")]
	public bool useObjectPool = true;

	/// <summary>
	/// False when the weapon has no magazine template, which lets CanFire allow shots without a
	/// magazine object.
	/// </summary>
	private bool hasMagazine = true;

	/// <summary>
	/// Projectiles spawned per shot. AttachmentSetup may overwrite it from the bullet's projectile
	/// count.
	/// </summary>
	public int bulletAmount = 1;

	/// <summary>
	/// Firing direction in the weapon's local space; GlobalBulletDirection converts it to world
	/// space.
	/// </summary>
	public Vector3 bulletDirection = new Vector3(0f, 1f, 0f);

	public float bulletForce;

	/// <summary>
	/// Applied once to bulletForce in Start; zero is ignored.
	/// </summary>
	public float bulletForceMultiplier = 1f;

	public ModernWeapon.Firemode[] supportedFireModes;

	public ModernWeapon.AnimType animType;

	public bool dontCreateShell;

	public Vector3 shellDirection = new Vector3(1f, 0f, 0f);

	public float shellForce = 3f;

	public ObjectPoolExSettings.ObjectPoolId shellId;

	[Header("Sound Effects")]
	public WeaponAudioData audioData;

	private AudioSource audioSource;

	private bool secondAudioSourceForTrail;

	/// <summary>
	/// Either a dedicated tail source or the same object as audioSource, decided in Start.
	/// </summary>
	private AudioSource secondaryAudioSource;

	[Header("Other")]
	[HideInInspector]
	public float weaponLength;

	public bool noRecoil;

	public bool isFlameThrower;

	[DrawIfTrue("isFlameThrower")]
	public GameObject flameParticleSystem;

	[DrawIfTrue("isFlameThrower")]
	public Vector3 flameRotation;

	[DrawIfTrue("isFlameThrower")]
	public bool singleShotFlamethrower;

	public bool isRayTypeWeapon;

	[DrawIfTrue("isRayTypeWeapon")]
	public float maxRayRange = 25f;

	public bool isPenetrationRay;

	public bool isAutomaticRocket;

	public bool isBouncyRayWeapon;

	public bool chargeUp;

	public float chargeTime;

	private Vector3 automaticRocketTargetPos;

	private Transform automaticRocketTargetUnit;

	public bool isPaintballGun;

	public ObjectPoolExSettings.ObjectPoolId blueUnitBulletId;

	public ObjectPoolExSettings.ObjectPoolId redUnitBulletId;

	/// <summary>
	/// Team whose paintball pool is loaded; None forces a pool pick on the first shot.
	/// </summary>
	private Unit.UnitType currentOwnerBulletId = Unit.UnitType.None;

	[Header("FPS Aim Data")]
	public Vector3 fpsCameraLocalPosition;

	public Transform fpsCameraTransform;

	public float additionalAimDistance;

	[Header("Recoil Settings")]
	public PlayerRecoilAnimation.RecoilSettings recoilSettings = default(PlayerRecoilAnimation.RecoilSettings);

	[Header("AttachmentData")]
	public AttachmentDatabase.ScopeSize scopeSize;

	public Vector3 weaponSightPosition;

	public Vector3 weaponSightScale = new Vector3(1f, 1f, 1f);

	public bool onlySpecificSights;

	public int[] allowedSights;

	public ModernWeapon.SightPositionData[] customSightPositions;

	public bool allowBarrelCustomization;

	public Vector3 weaponBarrelPosition;

	public Vector3 weaponBarrelScale = new Vector3(1f, 1f, 1f);

	public bool allowModificationCustomization;

	public Vector3 weaponModificationPosition;

	public Vector3 weaponModificationRotation;

	public Vector3 weaponModificationScale = new Vector3(1f, 1f, 1f);

	public bool allowGripCustomization;

	public Vector3 gripPosition;

	public Vector3 weaponGripScale = new Vector3(1f, 1f, 1f);

	public bool allowBayonetCustomization;

	public Vector3 bayonetPosition;

	public Vector3 weaponBayonetScale = new Vector3(1f, 1f, 1f);

	public ModernWeapon.SightPositionData[] attachmentPositions;

	[Header("Attachments")]
	public WeaponSight currentWeaponSight;

	public WeaponBarrel currentWeaponBarrel;

	public WeaponModification currentWeaponModification;

	public WeaponGrip currentWeaponGrip;

	public WeaponBayonet currentBayonet;

	/// <summary>
	/// Attachment and bullet ids that AttachmentSetup reads; null means only the default bullet is
	/// set up.
	/// </summary>
	public ModernWeapon.AttachmentStartData attachmentStartData;

	public GameObject shotParticleEffectPrefab;

	[Header("Animation Settings")]
	public string animationName = "Reload";

	public string animationNameNoCock = "ReloadShort";

	[Header("Other")]
	public Unit.UnitEra era;

	public bool needsPrediction;

	[Header("Particle System Settings")]
	public bool createShotParticleEffect = true;

	private ParticleSystem shotParticleSystem;

	/// <summary>
	/// Active bullet data, from the caliber default or the chosen bullet id, copied into each
	/// projectile fired.
	/// </summary>
	private Bullet bullet;

	[HideInInspector]
	public bool repeatRifleLoaded = true;

	private Transform thisTransform;

	private Collider thisCollider;

	private Collider[] thisColliderAsArray;

	private ObjectPoolEx projectileObjectPool;

	private ObjectPoolEx shellObjectPool;

	public static readonly Quaternion defaultRifleRotation = Quaternion.Euler(-9.37f, 0f, 16.968f);

	public static readonly Quaternion defaultPistolRotation = Quaternion.Euler(0f, 0f, 0f);

	private static readonly Quaternion shellRotationOffset = Quaternion.Euler(-90f, 0f, 0f);

	private float lastShotTime;

	/// <summary>
	/// Remaining "trigger held" time shared by flamethrower and ray weapons.
	/// </summary>
	private float flameThrowerTimer;

	private Transform flameTransform;

	private ParticleSystem.EmissionModule flameEmissionModule;

	private bool flameThrowerSoundFlag;

	/// <summary>
	/// Counts calls or frames toward the next round spent by continuous weapons; one round per 10.
	/// </summary>
	private int flameThrowerMagazineFrame;

	private LineRenderer rayRenderer;

	/// <summary>
	/// World distance the drawn ray is easing toward; 0 retracts it.
	/// </summary>
	private float targetRayLength;

	private int rayWeaponMask;

	[HideInInspector]
	public bool saveLastBullet;

	[HideInInspector]
	public GameObject lastBullet;

	/// <summary>
	/// Guard that makes Start run its setup only once.
	/// </summary>
	private bool started;

	private PlayerRecoilAnimation.RecoilSettings baseRecoilSettings;

	private float baseBulletForce;

	/// <summary>
	/// Set once Start has captured base recoil and force, so AttachmentSetup restores them only
	/// after that point.
	/// </summary>
	private bool attachmentBaseStored;

	private static Vector3 currentAimPosition;

	public bool CanFire
	{
		// Reading this has a side effect: with an empty magazine it plays the empty-shot sound. It
		// is true only with ammo, with a magazine object present for magazine weapons, and with
		// the cooldown elapsed.
		get
		{
			if (this.MagazineContent <= 0)
			{
				this.PlayEmptyShotSound();
			}
			return this.MagazineContent > 0 && (this.currentMagazine != null || !this.hasMagazine) && this.shootTimer <= 0f;
		}
	}

	public ModernWeapon.Firemode currentFireMode { get; private set; }

	public GameObject currentMagazine { get; private set; }

	public Rigidbody ConnectedRigidbody { get; private set; }

	public bool AllowCustomization
	{
		get
		{
			// True when any attachment slot can be customized, or when the bullet database lists
			// at least one bullet of this caliber.
			return this.scopeSize != AttachmentDatabase.ScopeSize.None || this.allowBarrelCustomization || this.allowModificationCustomization || this.allowGripCustomization || this.allowBayonetCustomization || (GameManager.bulletDatabase != null && GameManager.bulletDatabase.CountBulletsOfType(this.realCaliber) > 0);
		}
	}

	internal bool IsPlacedObject { get; set; }

	public int MagazineContent
	{
		get
		{
			// Bows always report one arrow, so ammo checks in Shoot, CanFire and AddBullet never
			// stop a bow.
			if (this.animType == ModernWeapon.AnimType.Bow)
			{
				return 1;
			}
			return this.magazineContent;
		}
	}

	public float ShootTimer
	{
		get
		{
			return this.shootTimer;
		}
	}

	public Vector3 GlobalBulletDirection
	{
		get
		{
			return this.thisTransform.TransformDirection(this.bulletDirection);
		}
	}

	public UnderbarrelGL CurrentUnderbarrelGL
	{
		get
		{
			if (!(this.currentWeaponGrip is UnderbarrelGL))
			{
				return null;
			}
			return (UnderbarrelGL)this.currentWeaponGrip;
		}
	}

	public enum AnimType
	{
		Pistol,
		Rifle,
		RepeatRifle,
		Shotgun,
		Bow,
		Crossbow,
		RPG,
		Revolver,
		FlameThrower,
		OneShotGrenadeLauncher,
		Minigun,
		SingleLowerRepeatRifle,
		SMG
	}

	public enum Caliber
	{
		_556mm,
		_762mm,
		_127mm,
		_9mm,
		_Gauge12,
		_BowArrow,
		_CrossbowBolt,
		_Other_Sharp,
		_Other_Blunt,
		_45ACP,
		_460mm,
		_44Magnum,
		_RPG,
		Flame,
		Energy,
		Laser,
		GL20mm,
		_20mm,
		_88mm,
		RepairFluid,
		PaintBall
	}

	public enum Firemode
	{
		Repeating,
		Semi,
		Burst_x2,
		Burst_x3,
		Auto,
		Burst_x4,
		GL
	}

	public enum PositionType
	{
		RifleDefault,
		PistolDefault,
		Custom
	}

	[Serializable]
	public struct SightPositionData
	{
		public int id;

		public Vector3 position;
	}

	[Serializable]
	public class AttachmentStartData
	{
		public bool IsNone
		{
			// True when every id is zero or less, meaning no attachment and the default bullet.
			get
			{
				return this.sightId <= 0 && this.barrelId <= 0 && this.modificationId <= 0 && this.gripId <= 0 && this.bayonetId <= 0 && this.bulletId <= 0;
			}
		}

		public AttachmentStartData(int sightId, int barrelId, int modificationId, int gripId, int bayonetId, int bulletId)
		{
			this.sightId = sightId;
			this.barrelId = barrelId;
			this.modificationId = modificationId;
			this.gripId = gripId;
			this.bayonetId = bayonetId;
			this.bulletId = bulletId;
		}

		public AttachmentStartData()
		{
		}

		public int sightId;

		public int barrelId;

		public int modificationId;

		public int gripId;

		public int bayonetId;

		public int bulletId;
	}
}
