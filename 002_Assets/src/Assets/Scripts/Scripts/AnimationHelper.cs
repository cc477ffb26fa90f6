/*
 * Drives a character's gun handling from both game code and animation events. Shoot, Reload,
 * DropCurrentWeapon and PickupWeapon start actions, and methods such as GrabMagazine,
 * InsertMagazine, ShootArrow and ReloadCrossbow run from animation clips to finish them. All of
 * them act on the weapon in CharacterHelpComponent.currentModernWeapon. For players, Reload or
 * Shoot first stores the matching ammunition entry in ammoData, and the later event methods deduct
 * from that same entry, so the lookup must come before the events fire. isReloading, hasShot and
 * the shotgun coroutine tie reloading to shooting, so firing can interrupt a round-by-round
 * reload.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

//This helper class only handles the gun
public class AnimationHelper : MonoBehaviour {
	//Helper
	CharacterHelpComponent helper;

	public Transform rightHand_end;
	/// <summary>
	/// Anchor that GrabMagazine parents the magazine to, with a zero local position and the
	/// weapon's in-hand rotation.
	/// </summary>
	public Transform leftHand_end;

	[HideInInspector]
	public CharacterWeaponTracker weaponTracker;

	Animator an;

	//Recoil animation
	[HideInInspector]
	public PlayerRecoilAnimation recoilAnimation;

	const string glReloadAnimName = "GLReload";

	/// <summary>
	/// Holds the magazine object between GrabMagazine and InsertMagazine. The player path clears it
	/// after insertion, and when it is null, ammo is added by count instead of by object.
	/// </summary>
	[SerializeField] [Readonly] GameObject magazine;
	/// <summary>
	/// Player ammunition entry found by caliber: item1 is matched against the caliber, and item2 is
	/// the round count, which the reload and bow code decrement in place.
	/// </summary>
	Tuple<BulletDatabase.Caliber, int, int> ammoData;

	/// <summary>
	/// Handle of the running ShotGunReload, so CancelShotgunReload can stop it.
	/// </summary>
	Coroutine shotgunCoroutine;
	/// <summary>
	/// Set by each shot and by CancelShotgunReload. ShotGunReload checks it on each cycle and
	/// stops, and Reload clears it first so that an earlier shot does not end a new reload at once.
	/// </summary>
	bool hasShot;
	/// <summary>
	/// Aim direction saved when a bow draw starts. ShootArrow uses it later, because the arrow is
	/// released from an animation event that takes no arguments.
	/// </summary>
	Vector3 lastGlobalDirection;

	void Awake () {
		//Get components
		helper = gameObject.GetComponent<CharacterHelpComponent>();
		weaponTracker = gameObject.GetComponent<CharacterWeaponTracker>();
		an = gameObject.GetComponent<Animator>();
		recoilAnimation = gameObject.GetComponent<PlayerRecoilAnimation>();
	}

	#region Animation Event Methods
	void DropMagazine () {
		helper.currentModernWeapon.DropMagazine();
	}

	void GrabMagazine () {
		// Weapons loaded round by round and weapons without a magazine prefab skip this, so
		// magazine is not set and InsertMagazine adds ammo by count.
		if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.Shotgun || helper.currentModernWeapon.animType == ModernWeapon.AnimType.OneShotGrenadeLauncher
			|| helper.currentModernWeapon.magazinePrefab == null) {
			return;
		}
		magazine = helper.currentModernWeapon.GetMagazine();
		magazine.transform.SetParent(leftHand_end);
		// While leftHandItem is set, Reload returns 0 and a player's DropCurrentWeapon returns
		// early, so reloading again or swapping is blocked until InsertMagazine clears it.
		helper.leftHandItem = magazine;
		magazine.transform.localPosition = Vector3.zero;
		magazine.transform.localRotation = Quaternion.Euler(helper.currentModernWeapon.magazineInHandRotation);
	}

	/// <summary>
	/// Animation event that loads the ammo. Shotgun-style weapons and the one-shot grenade launcher
	/// gain one round per call, and for players one round also leaves ammoData. Magazine weapons
	/// are refilled at once.
	/// </summary>
	void InsertMagazine () {
		if (helper.isPlayer) {
			isReloading = false;
		}
		if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.Shotgun || helper.currentModernWeapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle) {
			helper.currentModernWeapon.AddBullet();
			if (helper.isPlayer && ammoData != null) {
				ammoData.item2--;
			}
		}
		else if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.OneShotGrenadeLauncher) {
			helper.currentModernWeapon.AddBullet();
			if (helper.isPlayer && ammoData != null) {
				ammoData.item2--;
			}
		}
		else {
			//Normal magazine logic
			helper.leftHandItem = null;
			// NPCs are refilled to full capacity without touching any ammo stock.
			if (!helper.isPlayer) {
				if (magazine == null) {
					//NPC does not use prefab magazine
					helper.currentModernWeapon.ReloadAmount(helper.currentModernWeapon.magazineCapacity);
				}
				else {
					helper.currentModernWeapon.ReloadMagazine(magazine, -1);
				}
			}
			else {
				// Example for the weapon branch below: capacity 30, content 12 and 10 spare rounds
				// give reloadAmount 18, clamped to 10. The new content passed on is 22, and
				// ammoData drops to 0. The launcher branch clamps the same way.
				if (helper.currentModernWeapon.currentFireMode == ModernWeapon.Firemode.GL && helper.currentModernWeapon.CurrentUnderbarrelGL != null) {
					//Add to GL
					int reloadAmount = helper.currentModernWeapon.CurrentUnderbarrelGL.magazineCapacity - helper.currentModernWeapon.CurrentUnderbarrelGL.MagazineContent;
					if (ammoData.item2 < reloadAmount) {
						reloadAmount = ammoData.item2;
					}
					helper.currentModernWeapon.CurrentUnderbarrelGL.Reload(reloadAmount);
					ammoData.item2 -= reloadAmount;
				}
				else {
					//Add to weapon
					int reloadAmount = helper.currentModernWeapon.magazineCapacity - helper.currentModernWeapon.MagazineContent;
					if (ammoData.item2 < reloadAmount) {
						reloadAmount = ammoData.item2;
					}
					if (magazine == null) {
						helper.currentModernWeapon.ReloadAmount(helper.currentModernWeapon.MagazineContent + reloadAmount);
					}
					else {
						helper.currentModernWeapon.ReloadMagazine(magazine, helper.currentModernWeapon.MagazineContent + reloadAmount);
					}
					ammoData.item2 -= reloadAmount;
				}
			}
		}
		// Ends the reload, forgets the magazine object and refreshes the HUD with the new counts.
		if (helper.isPlayer) {
			isReloading = false;
			magazine = null;
			helper.UpdateHud(helper.currentModernWeapon, weaponTracker.support);
		}
	}
	#endregion

	public void ForceRecoilAnimation () {
		recoilAnimation.Play(helper.currentModernWeapon.recoilSettings, helper.currentModernWeapon);
	}

	/// <summary>
	/// Stops any playing recoil first, because DropCurrentWeapon returns early for a player while
	/// recoil plays.
	/// </summary>
	public void PickupWeapon (ModernWeapon weapon) {
		if (helper.isPlayer && recoilAnimation != null) {
			if (recoilAnimation.IsPlaying) {
				recoilAnimation.ForceStop();
			}
		}

		DropCurrentWeapon();
	}

	/// <summary>
	/// Unequips the current weapon. It clears the primary or secondary slot holding it, resets and
	/// forgets the modern and ancient weapon, and lets go of whatever the left hand holds.
	/// </summary>
	public void DropCurrentWeapon () {
		if (helper.isPlayer) {
			//Check if player is holding shield
			if (helper.leftHandItem != null) {
				return;
			}
			//Check animation
			if (recoilAnimation.IsPlaying) {
				return;
			}
		}



		//Reset weapon tracker
		if (weaponTracker != null) {
			if (helper.GetCurrentWeapon() == weaponTracker.primaryWeapon) {
				weaponTracker.primaryWeapon = null;
			}
			if (helper.GetCurrentWeapon() == weaponTracker.secondaryWeapon) {
				weaponTracker.secondaryWeapon = null;
			}
		}

		if (helper.currentModernWeapon != null) {
			if (helper.isPlayer) {
				helper.UpdateHud(null, weaponTracker.support);
			}
			helper.currentModernWeapon.ResetWeapon();
			helper.currentModernWeapon = null;
		}
		if (helper.currentAncientWeapon != null) {
			helper.currentAncientWeapon.ResetWeapon();
			helper.currentAncientWeapon = null;
		}
		if (helper.leftHandItem != null) {
			//Drop item
			//Check if it has rigidbody
			if (helper.leftHandItem.GetComponent<Rigidbody>() != null) {
				//Handle it
				dropCurrentWeaponTempShield = helper.leftHandItem.GetComponent<Shield>();
				if (dropCurrentWeaponTempShield != null) {
					dropCurrentWeaponTempShield.ResetShield();
					helper.leftHandItem.transform.SetParent(null);
				}
				else {
					var rb = helper.leftHandItem.GetComponent<Rigidbody>();
					rb.constraints = RigidbodyConstraints.None;
					rb.isKinematic = false;
					rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
					rb.useGravity = true;
				}
			}
			else {
				//No rigidbody, just destroy
				Destroy(helper.leftHandItem);
			}

		}
	}

	/// <summary>
	/// Reused holder for the Shield lookup in DropCurrentWeapon.
	/// </summary>
	Shield dropCurrentWeaponTempShield;

	[HideInInspector] public bool isReloading;

	/// <summary>
	/// Starts a reload on the given animator layer and returns how long the caller should treat the
	/// character as busy. Example: a reload length of 2 gives 2 × 1.05 + 1 = 3.1 seconds, or 2.1
	/// when the cock is skipped. Shotgun-style weapons, bows, miniguns and the single-shot
	/// flamethrower return 0; the shotgun loop runs on its own in a coroutine.
	/// </summary>
	public float Reload (int layer = 1) {
		float timeForReload = 0f;

		if (helper.leftHandItem != null) {
			//No reload animation since weapon is not equipped
			return 0f;
		}

		bool wasRecoilingOnReload = false;
		bool justSkipCock = false;

		if (helper.isPlayer) {
			//Check ammo database
			ammoData = weaponTracker.ammunition.bullets.FirstOrDefault(n => n.item1 == helper.currentModernWeapon.realCaliber);
			// Unless an underbarrel launcher is in use, a player without rounds of the weapon's
			// caliber cannot reload. Launcher ammo is checked later against the launcher's own
			// caliber.
			if ((helper.currentModernWeapon.currentFireMode != ModernWeapon.Firemode.GL || helper.currentModernWeapon.CurrentUnderbarrelGL == null) && (ammoData == null || ammoData.item2 <= 0)) {
				return 0f;
			}
			if (helper.currentModernWeapon.currentFireMode != ModernWeapon.Firemode.GL || helper.currentModernWeapon.CurrentUnderbarrelGL == null) {
				//Check if fire amount is full
				if (helper.currentModernWeapon.MagazineContent >= helper.currentModernWeapon.magazineCapacity) {
					return 0f;
				}
			}
			if (recoilAnimation.IsPlaying) {
				//If the player has interrupted the shooting animation, skip it and start reloading
				wasRecoilingOnReload = true;
				recoilAnimation.ForceStop();
			}
			isReloading = true;
		}

		if (helper.currentModernWeapon.singleShotFlamethrower) {
			return 0f;
		}

		if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.Shotgun || helper.currentModernWeapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle) {
			hasShot = false;
			shotgunCoroutine = StartCoroutine(ShotGunReload(layer, helper.currentModernWeapon));
		}
		else if (helper.currentModernWeapon.animType != ModernWeapon.AnimType.Bow && helper.currentModernWeapon.animType != ModernWeapon.AnimType.Minigun) {
			string reloadAnimName = helper.currentModernWeapon.animationName;
			if (helper.currentModernWeapon.currentFireMode == ModernWeapon.Firemode.GL && helper.currentModernWeapon.CurrentUnderbarrelGL != null) {
				if (helper.isPlayer) {
					// ammoData is replaced by the launcher's caliber entry, so InsertMagazine
					// deducts launcher rounds rather than rifle rounds.
					ammoData = weaponTracker.ammunition.bullets.FirstOrDefault(n => n.item1 == helper.currentModernWeapon.CurrentUnderbarrelGL.caliber);
					if (ammoData == null || ammoData.item2 <= 0) {
						// isReloading was set above, so it is cleared before bailing out.
						isReloading = false;
						return 0f;
					}
				}
				justSkipCock = false;
				reloadAnimName = glReloadAnimName;
			}
			if (helper.currentModernWeapon.currentFireMode != ModernWeapon.Firemode.GL) {
				if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.Rifle || helper.currentModernWeapon.animType == ModernWeapon.AnimType.SMG) {
					//If rifle has magazine in it, skip cock
					if (helper.currentModernWeapon.MagazineContent > 0) {
						justSkipCock = true;
					}
				}
			}
			// Crossfading over 0.3 s blends out of the interrupted recoil pose instead of snapping
			// into the reload clip.
			if (wasRecoilingOnReload) {
				an.CrossFade((justSkipCock) ? helper.currentModernWeapon.animationNameNoCock : reloadAnimName, 0.3f, layer);
			}
			else  {
				an.Play((justSkipCock) ? helper.currentModernWeapon.animationNameNoCock : reloadAnimName, layer);
			}
			timeForReload = helper.GetReloadLength() * 1.05f + ((!justSkipCock) ? 1f : 0);
			if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.RepeatRifle) {
				// Bolt-action rifles chamber a round with the repeat-reload clip once the reload
				// clip has ended.
				Invoke(nameof(PlayRepeatReload), helper.GetReloadLength() * 1.05f);
			}
		}
		if (helper.isPlayer) {
			// The HUD shows reloading for every player reload that gets this far, including
			// round-by-round ones.
			HUD.Instance.ShowReloading(helper.GetReloadLength());
		}
		return timeForReload;
	}
	
	/// <summary>
	/// Plays the reload clip once per round until the weapon is full, while InsertMagazine adds the
	/// round itself. The loop ends early when the player is out of ammo, a shot sets hasShot, or no
	/// weapon is held. SingleLowerRepeatRifle cycles take half the reload length. They finish with
	/// the lower bolt clip only when the loop ends by filling up.
	/// </summary>
	IEnumerator ShotGunReload (int layer, ModernWeapon weapon) {
		//weapon is referenced because player might spawn a new weapon.
		while (weapon != null && weapon.MagazineContent < weapon.magazineCapacity) {
			//Check ammo database
			if (helper.isPlayer) {
				if (ammoData == null || ammoData.item2 <= 0) {
					yield break;
				}
			}

			if (hasShot) {
				hasShot = false;
				yield break;
			}

			isReloading = true;

			if (helper.currentModernWeapon == null) {
				yield break;
			}
			an.Play(helper.currentModernWeapon.animationName, layer);
			yield return new WaitForSeconds(helper.GetReloadLength() * ((weapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle) ? 0.5f : 1f));
		}

		if (helper.currentModernWeapon != null && helper.currentModernWeapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle) {
			PlayRepeatReload();
		}
	}
	/// <summary>
	/// Stops a round-by-round reload and returns the body to the idle aim state. Setting hasShot
	/// also makes a still-running loop exit on its next check.
	/// </summary>
	public void CancelShotgunReload () {
		hasShot = true;
		isReloading = false;
		if (shotgunCoroutine != null) {
			StopCoroutine(shotgunCoroutine);
		}
		an.Play("Body_Rifle_Aim[Idle]");
	}

	/// <summary>
	/// Layer of the last shot, reused by PlayRepeatReload, which runs through Invoke and cannot
	/// take arguments.
	/// </summary>
	private int lastLayer = 1;


	//Gun
	public void Shoot (int layer = 1, Vector3 globalDirection = default, Vector3 globalTarget = default) {
		// If a player presses fire during a reload clip, the press only cancels a shotgun reload
		// and the shot is dropped.
		if (helper.isPlayer) {
			//Dodge cancel and reload system check
			if (an.GetCurrentAnimatorStateInfo(layer).IsTag("Reload")) {
				if (shotgunCoroutine != null) {
					//Shotgun reload system
					CancelShotgunReload();
				}
				return;
			}
		}


		if (helper.currentModernWeapon != null) {
			lastLayer = layer;
			// Bows deduct the arrow and play the draw now. The arrow leaves later in ShootArrow,
			// along the direction saved here.
			if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.Bow) {
				if (helper.currentModernWeapon.ShootTimer <= 0f) {
					//Check ammo database
					if (helper.isPlayer) {
						ammoData = weaponTracker.ammunition.bullets.FirstOrDefault(n => n.item1 == helper.currentModernWeapon.realCaliber);
						if (ammoData == null || ammoData.item2 <= 0) {
							return;
						}
						ammoData.item2--;
					}
					//Shoot Arrow
					an.Play("Shoot", layer);
					hasShot = true;
					lastGlobalDirection = globalDirection;
					if (helper.isPlayer) {
						helper.UpdateHud(helper.currentModernWeapon, weaponTracker.support);
					}
					
				}
			}
			else if (helper.currentModernWeapon.CanFire) {
				if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.RepeatRifle || helper.currentModernWeapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle) {
					//Check if rifle is not loaded
					if (!helper.currentModernWeapon.repeatRifleLoaded) {
						//Play reloading sound
						CancelInvoke(nameof(PlayRepeatReload));
						PlayRepeatReload();
						return;
					}
				}

				// NPCs get a short Shoot crossfade unless the weapon has no recoil. Players get
				// the recoil animation component instead.
				if (!helper.isPlayer) {
					if (!helper.currentModernWeapon.noRecoil) {
						an.CrossFade("Shoot", 0.1f);
					}
				}
				else {
					recoilAnimation.Play(helper.currentModernWeapon.recoilSettings, helper.currentModernWeapon);
				}

				helper.currentModernWeapon.Shoot(helper.isPlayer, globalDirection, globalTarget);
				hasShot = true;

				if (helper.isPlayer) {
					helper.UpdateHud(helper.currentModernWeapon, weaponTracker.support);


					if (CameraTarget.Instance != null && CameraTarget.Instance.IsAiming) {
						CameraTarget.Instance.PlayRecoil(0.5f);
					}

				}
				// After a shot with rounds left, the bolt clip is scheduled 0.4 s later.
				if (helper.currentModernWeapon.animType == ModernWeapon.AnimType.RepeatRifle || helper.currentModernWeapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle) {
					//Check if rifle is not empty
					if (helper.currentModernWeapon.MagazineContent > 0) {
						//Play repeat rifle sound
						Invoke(nameof(PlayRepeatReload), 0.4f);
					}
				}
			}
		}
	}

	public void StopShooting () {
		//Stop animation (player only)
		if (!helper.isPlayer) {
			return;
		}
		if (helper.currentModernWeapon != null) {
			recoilAnimation.Stop();
		}
	}

	/// <summary>
	/// Uses the lower bolt clip for SingleLowerRepeatRifle and the standard one otherwise, always
	/// on lastLayer.
	/// </summary>
	void PlayRepeatReload () {
		if (helper.currentModernWeapon != null && helper.currentModernWeapon.animType == ModernWeapon.AnimType.SingleLowerRepeatRifle) {
			an.Play("RepeatReloadLower", lastLayer);
		}
		else {
			an.Play("RepeatReload", lastLayer);
		}
	}

	void ShootArrow () {
		if (helper.currentModernWeapon != null && helper.currentModernWeapon.animType == ModernWeapon.AnimType.Bow) {
			helper.currentModernWeapon.Shoot(helper.isPlayer, lastGlobalDirection);
		}
	}

	/// <summary>
	/// Animation event that loads one bolt. For players it also takes one round from ammoData and
	/// ends the reload.
	/// </summary>
	void ReloadCrossbow () {
		if (helper.currentModernWeapon != null) {
			helper.currentModernWeapon.AddBullet();
			if (helper.isPlayer && ammoData != null) {
				ammoData.item2--;
			}
		}

		if (helper.isPlayer) {
			isReloading = false;
			helper.UpdateHud(helper.currentModernWeapon, weaponTracker.support);
		}
	}

	/// <summary>
	/// Plays the bolt sound now and marks the rifle loaded 0.3 s later in DoReloadRepeatRifle,
	/// which also ejects the shell. Until then, Shoot treats the rifle as unloaded.
	/// </summary>
	public void ReloadRepeatRifle () {
		//Drop bolt handle
		if (helper.currentModernWeapon != null) {
			helper.currentModernWeapon.PlayRepeatReloadSound();
			Invoke(nameof(DoReloadRepeatRifle), 0.3f);
		}
	}
	void DoReloadRepeatRifle () {
		//Drop bolt handle
		if (helper.currentModernWeapon != null) {
			helper.currentModernWeapon.repeatRifleLoaded = true;
			helper.currentModernWeapon.DropShell();
		}
	}
	void CockWeapon () {
		if (helper.currentModernWeapon != null) {
			//Make noise
			helper.currentModernWeapon.PlayRepeatReloadSound();
		}
	}
}
