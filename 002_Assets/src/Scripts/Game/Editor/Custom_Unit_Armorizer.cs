/*
 * Equips a unit GameObject from its equipment data. ArmorizeUnit may first strip existing gear,
 * then instantiates the weapon (plus a left-hand copy for dual wield), shield, six armor slots,
 * clothing, face gear, a mount and a siege weapon, and attaches each to a bone found by exact name
 * through GetBone. It then chooses an animator controller from the weapon's animation type and the
 * unit mode, and applies armor and clothing perks. Armor pieces pass through TryColorizeArmor,
 * which settles colors with GetArmorColors and bakes them into vertex data, reusing meshes from
 * the game's armor mesh pool outside the custom unit creator. Clothing is recolored either through
 * vertex colors or through a pooled texture-replacement material.
 */
using System;
using System.Collections.Generic;
using AncientWarfare3.AW3AI;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnitType = Unit.UnitType;
using WeaponAnimationType = Weapon.WeaponAnimationType;

/// <summary>
/// Static helper with no per-unit state; its only field is the healer weapon id list that
/// ArmorizeUnit checks near its end.
/// </summary>
public static class UnitArmorizer
{
	/// <summary>
	/// Works in a fixed order: optional strip, weapons and shield, armor, help-system wiring,
	/// animator, clothing, mount, siege weapon, armor perks, AI overrides. Later animator
	/// assignments overwrite earlier ones, so the thrower, unarmed, grenade and zombie branches win
	/// over the weapon-type choice. ApplyArmorPerks must run after the armor is created because it
	/// counts Armor children. Apart from UnitEquipment, the code reads Animator, Unit and
	/// CharacterHelpComponent without null checks whenever a weapon, shield or animation path needs
	/// them.
	/// </summary>
	public static void ArmorizeUnit(GameObject unit)
	{
		// May be null for ordinary units; every later use of customUnit checks it first.
		var customUnit = unit.GetComponent<CustomUnit>();
		// Stays None unless custom data supplies a mode; it only selects the skeleton variants of
		// some animator controllers and the zombie overrides further down.
		CustomUnitCreator.CustomUnitData.UnitMode unitMode = CustomUnitCreator.CustomUnitData.UnitMode.None;

		UnitEquipment unitEquipment = unit.GetComponent<UnitEquipment>();
		// Without UnitEquipment there is no data to read, so the unit is returned untouched and
		// nothing is stripped.
		if (unitEquipment == null)
		{
			return;
		}

		// A Grenade_AI turns the weapon entry into the grenade prefab: the weapon is not
		// instantiated in the hand, and the grenade block below hands the prefab to this
		// component.
		Grenade_AI grenade = unit.GetComponent<Grenade_AI>();
		Thrower_AI thrower = unit.GetComponent<Thrower_AI>();


		// Custom unit data replaces the equipment data object, so every slot id, color and flag
		// read below comes from the custom unit's choices.
		if (customUnit != null && customUnit.data != null)
		{
			unitEquipment.data = customUnit.data.data;
			unitMode = customUnit.data.zombieMode;
		}

		// Existing gear is removed unless this is a custom unit in a zombie mode outside the
		// custom unit creator; inside the creator the strip always runs. Object.Destroy defers
		// removal to the end of the frame, so these objects still exist as children for the rest
		// of this call.
		if (customUnit == null || customUnit.data == null || customUnit.data.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.None || GameManager.IsCustomUnitCreator)
		{
			// Each category is removed by destroying the whole GameObject that carries the
			// component, including any children attached to it.
			foreach (var weapon in unit.GetComponentsInChildren<Weapon>())
			{
				Object.Destroy(weapon.gameObject);
			}

			foreach (Shield s in unit.GetComponentsInChildren<Shield>())
			{
				Object.Destroy(s.gameObject);
			}

			foreach (Armor armor in unit.GetComponentsInChildren<Armor>())
			{
				Object.Destroy(armor.gameObject);
			}

			foreach (Clothing clothing in unit.GetComponentsInChildren<Clothing>())
			{
				Object.Destroy(clothing.gameObject);
			}

			// Siege weapons and animals are stripped too because the siege weapon and mount
			// sections below create fresh ones from the data flags and parent them under the unit.
			foreach (SiegeWeapon siegeWeapon in unit.GetComponentsInChildren<SiegeWeapon>())
			{
				Object.Destroy(siegeWeapon.gameObject);
			}

			foreach (Animal animal in unit.GetComponentsInChildren<Animal>())
			{
				Object.Destroy(animal.gameObject);
			}
		}


		#region Weapons and Shields

		// All eight slots are resolved by id up front; each result is checked for both null data
		// and a null prefab before it is used, so an unknown or empty id simply leaves that slot
		// empty.
		var weaponData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.weaponId);
		var shieldData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.shieldId);

		var helmetData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.helmetId);
		var chestPlateData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.chestPlateId);
		var armPlateData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.armPlateId);
		var lowerArmPlateData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.lowerArmPlateId);
		var legPlateData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.legPlateId);
		var lowerLegPlateData = GameManager.equipmentDatabase.GetEquipment(unitEquipment.data.lowerLegPlateId);

		Weapon mainWeapon = null;
		Shield shield = null;

		// Starts true so a unit with no weapon, or a grenade unit, can still carry a shield; the
		// main weapon and dual wielding can turn it off.
		bool allowShield = true;
		// Grenade units skip the hand weapon entirely, including the dual-wield copy nested inside
		// this block.
		if (weaponData != null && weaponData.prefab != null && grenade == null)
		{
			GameObject weapon = Object.Instantiate(weaponData.prefab);

			// A prefab without a Weapon component is only logged; mainWeapon stays null, so the
			// attachment data and help-system wiring below are skipped for it.
			if (weapon.GetComponent<Weapon>() == null)
			{
				Debug.Log("Critical Error[UnitArmorizer]->The weapon prefab doesn't have the script \"Weapon\" attacked!");
			}
			else
			{
				// Parents first and then sets local position and rotation, so the weapon's
				// defaultPosition and defaultRotation are offsets relative to the RightHand_end
				// bone.
				weapon.transform.SetParent(GetBone(unit, "RightHand_end"));
				weapon.transform.localPosition = weapon.GetComponent<Weapon>().defaultPosition;
				weapon.transform.localRotation = Quaternion.Euler(weapon.GetComponent<Weapon>().defaultRotation);
				// A ModernWeapon whose rotType is a preset replaces the Euler defaultRotation with
				// the shared rifle or pistol rotation; its position still comes from
				// defaultPosition.
				if (weapon.GetComponent<Weapon>() is ModernWeapon && ((ModernWeapon)weapon.GetComponent<Weapon>()).rotType != ModernWeapon.PositionType.Custom)
				{
					switch (((ModernWeapon)weapon.GetComponent<Weapon>()).rotType)
					{
						case ModernWeapon.PositionType.Custom: break;
						case ModernWeapon.PositionType.RifleDefault:
							weapon.GetComponent<Weapon>().transform.localRotation = ModernWeapon.defaultRifleRotation;
							break;
						case ModernWeapon.PositionType.PistolDefault:
							weapon.GetComponent<Weapon>().transform.localRotation = ModernWeapon.defaultPistolRotation;
							break;
						default:
							Debug.Log("Missing switch label!");
							break;
					}
				}


				mainWeapon = weapon.GetComponent<Weapon>();
				// The weapon decides whether the shield section may run, for example blocking a
				// shield beside a two-handed weapon if its allowShield is false.
				allowShield = mainWeapon.allowShield;
				#region mainWeapon char type specify

				Unit mainWeaponCarrier = unit.GetComponent<Unit>();
				if (mainWeaponCarrier != null)
				{
					// ownerType copies the carrier's faction from its Unit component; without a
					// Unit the weapon keeps its prefab value.
					mainWeapon.ownerType = mainWeaponCarrier.unitType;
				}

				#endregion

				#region Mainweapon destroyer

				// The weapon records this unit's transform as its last owner as soon as it is
				// equipped.
				mainWeapon.lastOwner = unit.transform;

				#endregion

				// Only a ModernWeapon on a custom unit with primaryAttachmentData receives
				// attachment start data, built from the six stored items in order item1 to item6.
				if (mainWeapon != null && customUnit != null && customUnit.data != null && mainWeapon.GetComponent<ModernWeapon>() != null && customUnit.data.primaryAttachmentData != null)
				{
					((ModernWeapon)mainWeapon).attachmentStartData = new ModernWeapon.AttachmentStartData(
						customUnit.data.primaryAttachmentData.item1, customUnit.data.primaryAttachmentData.item2, customUnit.data.primaryAttachmentData.item3, customUnit.data.primaryAttachmentData.item4, customUnit.data.primaryAttachmentData.item5, customUnit.data.primaryAttachmentData.item6);
				}
			}


			// Dual wield requires the dw flag and a prefab whose Weapon type is
			// OneHandMeleeWeapon; the check reads the prefab, not the instance. A second copy goes
			// into the left hand, and allowShield is forced false so the shield section is
			// skipped.
			if (unitEquipment.data.dw && weaponData.prefab != null && weaponData.prefab.GetComponent<Weapon>() != null && weaponData.prefab.GetComponent<Weapon>().type == WeaponAnimationType.OneHandMeleeWeapon)
			{
				allowShield = false;
				weapon = Object.Instantiate(weaponData.prefab);
				if (weapon.GetComponent<Weapon>() == null)
				{
					Debug.Log("Critical Error[UnitArmorizer]->The weapon prefab doesn't have the script \"Weapon\" attacked!");
				}
				else
				{
					// Same placement steps as the main weapon, but against the LeftHand_end bone,
					// using the same default position and rotation values.
					weapon.transform.SetParent(GetBone(unit, "LeftHand_end"));
					weapon.transform.localPosition = weapon.GetComponent<Weapon>().defaultPosition;
					weapon.transform.localRotation = Quaternion.Euler(weapon.GetComponent<Weapon>().defaultRotation);
					if (weapon.GetComponent<Weapon>() is ModernWeapon && ((ModernWeapon)weapon.GetComponent<Weapon>()).rotType != ModernWeapon.PositionType.Custom)
					{
						switch (((ModernWeapon)weapon.GetComponent<Weapon>()).rotType)
						{
							case ModernWeapon.PositionType.Custom: break;
							case ModernWeapon.PositionType.RifleDefault:
								weapon.GetComponent<Weapon>().transform.localRotation = ModernWeapon.defaultRifleRotation;
								break;
							case ModernWeapon.PositionType.PistolDefault:
								weapon.GetComponent<Weapon>().transform.localRotation = ModernWeapon.defaultPistolRotation;
								break;
							default:
								Debug.Log("Missing switch label!");
								break;
						}
					}


					// The off-hand weapon is kept only in this local; it is not stored in
					// mainWeapon or registered with the help component, so the help system sees
					// only the right-hand weapon.
					var subWeapon = weapon.GetComponent<Weapon>();
					#region subWeapon char type specify

					Unit subWeaponCarrier = unit.GetComponent<Unit>();
					if (subWeaponCarrier != null)
					{
						subWeapon.ownerType = subWeaponCarrier.unitType;
					}



					#endregion
					#region subWeapon destroyer

					subWeapon.lastOwner = unit.transform;
					HealthComponent hc = unit.GetComponent<HealthComponent>();
					// Only during a custom battle, the off-hand weapon is reset when the unit's
					// HealthComponent reports a kill event; the lambda captures its own local
					// reference to the weapon.
					if (hc != null && GameManager.IsCustomBattleRuntime)
					{
						Weapon weaponToDestroy = subWeapon;
						hc.onKill += () =>
						{
							// The null check uses Unity's overloaded comparison, so a weapon
							// already destroyed before the kill event is skipped instead of being
							// reset.
							if (weaponToDestroy != null)
							{
								weaponToDestroy.ResetWeapon();
							}
						};
					}

					#endregion
				}
			}
		}


		// A shield needs both valid data and allowShield; with dual wield or a weapon that forbids
		// shields the shield id is ignored without any message.
		if (shieldData != null && shieldData.prefab != null)
		{
			if (allowShield)
			{
				GameObject s = Object.Instantiate(shieldData.prefab);
				s.transform.SetParent(GetBone(unit, "LeftHand_end"));
				// The shield prefab must carry a Shield component; its default position and
				// rotation are offsets relative to the LeftHand_end bone.
				s.transform.localPosition = s.GetComponent<Shield>().defaultPosition;
				s.transform.localRotation = Quaternion.Euler(s.GetComponent<Shield>().defaultRotation);
				shield = s.GetComponent<Shield>();
				// The shield takes the unit's faction, so the unit must have a Unit component
				// whenever a shield is equipped.
				shield.SetFaction(unit.GetComponent<Unit>().unitType);
				// The lap flag nudges the shield 0.0003 units along its local x axis after
				// placement, for example from a local x of 0.01 to 0.0103.
				if (unitEquipment.data.lap)
				{
					s.transform.localPosition += Vector3.right * 0.0003f;
				}
			}
		}

		#endregion

		#region Armor

		// Collects the renderer of every armor piece created below; each Create method appends to
		// it when it is not null.
		var armorRenderer = new List<Renderer>();
		if (helmetData != null && helmetData.prefab != null)
		{
			// A null or badly sized color array is allowed here; GetArmorColors later falls back
			// to the piece's default colors.
			CreateHelmet(unit, helmetData, unitEquipment.data != null ? unitEquipment.data.helmetColors : null, armorRenderer);
		}

		if (chestPlateData != null && chestPlateData.prefab != null)
		{
			CreateChestPlate(unit, chestPlateData, unitEquipment.data != null ? unitEquipment.data.chestPlateColors : null, armorRenderer);
		}

		if (armPlateData != null && armPlateData.prefab != null)
		{
			CreateArmPlates(unit, armPlateData, unitEquipment.data != null ? unitEquipment.data.armPlateColors : null, armorRenderer);
		}

		if (lowerArmPlateData != null && lowerArmPlateData.prefab != null)
		{
			CreateLowerArmPlates(unit, lowerArmPlateData, unitEquipment.data != null ? unitEquipment.data.lowerArmPlateColors : null, armorRenderer);
		}

		if (legPlateData != null && legPlateData.prefab != null)
		{
			CreateLegPlates(unit, legPlateData, unitEquipment.data != null ? unitEquipment.data.legPlateColors : null, armorRenderer);
		}

		if (lowerLegPlateData != null && lowerLegPlateData.prefab != null)
		{
			CreateLowerLegPlates(unit, lowerLegPlateData, unitEquipment.data != null ? unitEquipment.data.lowerLegPlateColors : null, armorRenderer);
		}

		#endregion

		#region Help System construct

		// Registers the main weapon with CharacterHelpComponent under its family: the
		// isAncientWeapon and isAdvancedWeapon flags choose the cast, and a weapon with neither
		// flag is cast to ModernWeapon, so such prefabs must be of that type.
		if (mainWeapon != null)
		{
			if (mainWeapon.isAncientWeapon)
			{
				unit.GetComponent<CharacterHelpComponent>().currentAncientWeapon = (AncientWeapon)mainWeapon;

				// Ancient weapons also take the unit AI's Nc value when the unit has an AI
				// component; advanced and modern weapons do not.
				var mainAnciWeaponAI = unit.GetComponent<AI>();
				if (mainAnciWeaponAI != null)
				{
					((AncientWeapon)mainWeapon).nc = mainAnciWeaponAI.Nc;
				}
			}
			else if (mainWeapon.isAdvancedWeapon)
			{
				unit.GetComponent<CharacterHelpComponent>().currentAdvancedWeapon = (AdvancedWeapon)mainWeapon;
			}
			else
			{
				unit.GetComponent<CharacterHelpComponent>().currentModernWeapon = (ModernWeapon)mainWeapon;
			}
		}

		if (shield != null)
		{
			// Only the shield becomes the left-hand item; an off-hand weapon from dual wielding is
			// not registered here.
			unit.GetComponent<CharacterHelpComponent>().leftHandItem = shield.gameObject;
		}

		#endregion

		#region Animations

		// With ignoreAnimationController set, the weapon, thrower and unarmed controller choices
		// are skipped, but the grenade and zombie blocks below still run because they sit outside
		// this check.
		if (!unitEquipment.data.ignoreAnimationController)
		{
			if (weaponData != null && weaponData.prefab != null && grenade == null)
			{
				// The animation type is read from the prefab's Weapon component, so it applies
				// even if the in-hand instance failed to attach.
				var weaponType = weaponData.prefab.GetComponent<Weapon>().type;
				// Melee-style types (one-hand, two-hand, spear, chainsaw, hoplite) also add
				// CharacterAnimationHelper, while ranged types only swap the controller. One-hand,
				// two-hand, spear, bow and crossbow have skeleton variants loaded from the Animals
				// folder when unitMode is Skeleton.
				switch (weaponType)
				{
					case WeaponAnimationType.OneHandMeleeWeapon:
						string animName = unitMode != CustomUnitCreator.CustomUnitData.UnitMode.Skeleton ? "Character/Character_OneHandMeleeWeapon_AnimationController" : "Animals/Skeleton_OneHandMeleeWeapon_AnimationController";
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(animName);
						unit.AddComponent<CharacterAnimationHelper>();
						break;
					case WeaponAnimationType.TwoHandMeleeWeapon:
						string anim2Name = unitMode != CustomUnitCreator.CustomUnitData.UnitMode.Skeleton ? "Character/Character_TwoHandMeleeWeapon_AnimationController" : "Animals/Skeleton_TwoHandMeleeWeapon_AnimationController";
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(anim2Name);
						unit.AddComponent<CharacterAnimationHelper>();
						break;
					case WeaponAnimationType.SpearMeleeWeapon:
						string anim3Name = unitMode != CustomUnitCreator.CustomUnitData.UnitMode.Skeleton ? "Character/Character_SpearMeleeWeapon_AnimationController" : "Animals/Skeleton_Spear_AnimationController";
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(anim3Name);
						unit.AddComponent<CharacterAnimationHelper>();
						break;
					case WeaponAnimationType.Pistol:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Pistol_AnimationController");
						break;
					case WeaponAnimationType.Rifle:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Rifle_AnimationController");
						break;
					case WeaponAnimationType.Bow:
						string anim6Name = unitMode != CustomUnitCreator.CustomUnitData.UnitMode.Skeleton ? "Character/Character_Bow_AnimationController" : "Animals/Skeleton_Bow_AnimationController";
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(anim6Name);
						break;
					case WeaponAnimationType.Crossbow:
						string anim7Name = unitMode != CustomUnitCreator.CustomUnitData.UnitMode.Skeleton ? "Character/Character_Crossbow_AnimationController" : "Animals/Skeleton_Crossbow_AnimationController";
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(anim7Name);
						break;
					case WeaponAnimationType.Blowpipe:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Blowpipe_AnimationController");
						break;
					case WeaponAnimationType.Sling:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Sling_AnimationController");
						break;
					case WeaponAnimationType.RPG:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_RPG_AnimationController");
						break;
					case WeaponAnimationType.Minigun:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Minigun_AnimationController");
						break;
					case WeaponAnimationType.HealStick:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_HealStick_AnimationController");
						break;
					case WeaponAnimationType.Chainsaw:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Chainsaw_AnimationController");
						unit.AddComponent<CharacterAnimationHelper>();
						break;
					case WeaponAnimationType.FlagBearer:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_FlagBearer_AnimationController");
						break;
					case WeaponAnimationType.Hoplite:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Hoplite_AnimationController");
						unit.AddComponent<CharacterAnimationHelper>();
						break;
					default:
						Debug.Log("Missing switch label!");
						break;
				}
			}
			else
			{
				// Reached when there is no usable weapon prefab or the unit throws grenades; the
				// one-hand melee controller serves as the default, and the grenade block can still
				// replace it later.
				unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_OneHandMeleeWeapon_AnimationController");
				unit.AddComponent<CharacterAnimationHelper>();
			}

			// Throwers override whatever controller the weapon chose, using axe or spear throwing
			// animations depending on animType.
			if (thrower != null)
			{
				switch (thrower.animType)
				{
					case UnitAsset.ThrowerAISettings.ThrowerAnimType.Axe:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_AxeThrower_AnimationController");
						break;
					case UnitAsset.ThrowerAISettings.ThrowerAnimType.Spear:
						unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_SpearThrower_AnimationController");
						break;
					default:
						Debug.Log("Missing switch label!");
						break;
				}
			}

			// Only custom units with no weapon data at all get fists; a weapon entry that exists
			// but has a null prefab does not reach this branch.
			if (customUnit != null && weaponData == null)
			{
				string anim6Name = unitMode != CustomUnitCreator.CustomUnitData.UnitMode.Skeleton ? "Character/Character_Unarmed_AnimationController" : "Animals/Skeleton_OneHandMeleeWeapon_AnimationController";
				unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(anim6Name);

				// Builds a fist weapon: a small box collider 0.0035 units on each side, hung
				// 0.00074 units below RightHand_end with identity rotation and unit scale.
				GameObject rightHandAttack = new GameObject("HandWeapon");
				BoxCollider boxCollider = rightHandAttack.AddComponent<BoxCollider>();
				boxCollider.size = new Vector3(0.0035f, 0.0035f, 0.0035f);
				rightHandAttack.transform.SetParent(GetBone(unit, "RightHand_end"));
				rightHandAttack.transform.localPosition = new Vector3(0, -0.00074f, 0);
				rightHandAttack.transform.localRotation = Quaternion.identity;
				rightHandAttack.transform.localScale = new Vector3(1,1,1);
				// FreezeAll keeps the physics body from moving on its own so it simply follows the
				// hand, and ContinuousDynamic collision detection reduces missed hits from a fast
				// swing.
				Rigidbody rigidbody = rightHandAttack.AddComponent<Rigidbody>();
				rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				rigidbody.constraints = RigidbodyConstraints.FreezeAll;
				AncientWeapon ancientWeapon = rightHandAttack.AddComponent<AncientWeapon>();
				// The fist cannot be picked up, deals 50 damage and plays non-metal sounds, and
				// becomes the unit's current ancient weapon, with the AI's Nc value when an AI
				// exists.
				ancientWeapon.forbitPickup = true;
				ancientWeapon.damage = 50;
				ancientWeapon.soundType = AncientWeapon.AudioData.SoundType.NonMetal;
				unit.GetComponent<CharacterHelpComponent>().currentAncientWeapon = ancientWeapon;

				var ancientWeaponAI = unit.GetComponent<AI>();
				if (ancientWeaponAI != null)
				{
					ancientWeapon.nc = ancientWeaponAI.Nc;
				}
			}
		}


		// Grenade units always get the grenade controller, even with ignoreAnimationController;
		// the weapon prefab becomes the grenade prefab and RespawnGrenade is called so the new
		// prefab takes effect.
		if (grenade != null)
		{
			unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Grenade_AnimationController");
			if (weaponData != null && weaponData.prefab != null)
			{
				grenade.grenadePrefab = weaponData.prefab;
				grenade.RespawnGrenade();
			}
		}


		// Zombie modes are decided last and override every earlier controller choice; each mode
		// has a melee variant that adds CharacterAnimationHelper when a weapon prefab exists, and
		// an unarmed variant otherwise.
		if (customUnit != null && customUnit.data != null && customUnit.data.zombieMode != CustomUnitCreator.CustomUnitData.UnitMode.None)
		{
			if (customUnit.data.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Default)
			{
				if (weaponData != null && weaponData.prefab != null)
				{
					unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Zombie_MeleeWeapon_AnimationController");
					unit.AddComponent<CharacterAnimationHelper>();
				}
				else
				{
					unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Zombie_AnimationController");
				}
			}
			else if (customUnit.data.zombieMode == CustomUnitCreator.CustomUnitData.UnitMode.Feral)
			{
				if (weaponData != null && weaponData.prefab != null)
				{
					unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Zombie_Feral_MeleeWeapon_AnimationController");
					unit.AddComponent<CharacterAnimationHelper>();
				}
				else
				{
					unit.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Character/Character_Zombie_Feral_AnimationController");
				}
			}
		}

		#endregion

		#region Clothing

		// For custom units the custom color arrays are always used, even when null; otherwise a
		// slot's equipment colors are used only when its customXColor flag is set and null is
		// passed in all other cases. CreateClothing replaces null, empty or wrongly sized arrays
		// with the set's defaults.
		var clothRenderer = new List<Renderer>();
		CreateClothing(unit, unitEquipment.data.bodyClothingId, unitEquipment.data.legClothingId, unitEquipment.data.feetClothingId,
			unitEquipment.data.gloveClothingId, unitEquipment.data.backpackClothingId,
			customUnit == null || customUnit.data == null ? (unitEquipment.data.customBodyClothingColor ? unitEquipment.data.bcColors : null) : customUnit.data.bcColors,
			customUnit == null || customUnit.data == null ? (unitEquipment.data.customLegClothingColor ? unitEquipment.data.lcColors : null) : customUnit.data.lcColors,
			customUnit == null || customUnit.data == null ? (unitEquipment.data.customFeetClothingColor ? unitEquipment.data.fcColors : null) : customUnit.data.fcColors,
			customUnit == null || customUnit.data == null ? (unitEquipment.data.customGloveClothingColor ? unitEquipment.data.gcColors : null) : customUnit.data.gcColors,
			customUnit == null || customUnit.data == null ? (unitEquipment.data.customBackpackClothingColor ? unitEquipment.data.bpColors : null) : customUnit.data.bpColors,
			clothRenderer);

		// Face equipment is handled separately because it can attach to the head bone and
		// tolerates failures per item.
		CreateFaceEquipment(unit, unitEquipment.data.faceEquipments);

		#endregion

		#region Animal

		GameObject animalToSpawn = null;

		// Horse takes precedence: if both flags are set only the horse is spawned.
		if (unitEquipment.data.useHorse)
		{
			animalToSpawn = Object.Instantiate(GameManager.HorsePrefab);
		}
		else if (unitEquipment.data.useElephant)
		{
			animalToSpawn = Object.Instantiate(GameManager.ElephantPrefab);
		}

		if (animalToSpawn != null)
		{
			// Aligns the mount in three steps: place it at the unit, match the unit's yaw while
			// keeping its own pitch and roll, then shift it so its riderPos point lands on the
			// unit. If riderPos maps to world point P + (0, 1.2, 0.3) while the animal stands at
			// P, the animal moves to P - (0, 1.2, 0.3) and riderPos ends exactly at P.
			animalToSpawn.transform.position = unit.transform.position;
			// SetRider is called before the final position shift, so it runs while the animal
			// still stands at the unit's position.
			animalToSpawn.GetComponent<Animal>().SetRider(unit.GetComponent<Unit>());
			animalToSpawn.transform.rotation = Quaternion.Euler(animalToSpawn.transform.eulerAngles.x, unit.transform.rotation.eulerAngles.y, animalToSpawn.transform.eulerAngles.z);
			animalToSpawn.transform.position =
				unit.transform.position + (animalToSpawn.transform.position - animalToSpawn.GetComponent<Animal>().riderPos.TransformPoint(Mathp.zeroVector));
			// Parenting after alignment keeps the computed world pose and makes the mount move
			// with the unit from then on.
			animalToSpawn.transform.SetParent(unit.transform);

			#region Animal Unit Type

			// The mount's Unit, if present, takes the rider's faction so it fights on the same
			// side.
			if (animalToSpawn.GetComponent<Unit>() != null && unit.GetComponent<Unit>() != null)
			{
				animalToSpawn.GetComponent<Unit>().unitType = unit.GetComponent<Unit>().unitType;
			}

			#endregion
		}

		#endregion

		#region Siege Weapon

		// siegeWeaponPrefab is a numeric id; zero or a negative value means the unit has no siege
		// weapon.
		if (unitEquipment.data.siegeWeaponPrefab > 0)
		{
			GameObject siegeWeaponPrefab = EquipmentPanel.GetSiegeWeapon(unitEquipment.data.siegeWeaponPrefab);

			if (siegeWeaponPrefab != null)
			{
				GameObject siegeWeapon = Object.Instantiate(siegeWeaponPrefab);
				siegeWeapon.transform.position = unit.transform.position;
				siegeWeapon.GetComponent<SiegeWeapon>().SetControlUnit(unit.GetComponent<Unit>());
				siegeWeapon.transform.rotation = Quaternion.Euler(siegeWeapon.transform.eulerAngles.x, unit.transform.rotation.eulerAngles.y, siegeWeapon.transform.eulerAngles.z);
				// Uses the same alignment as the mount, shifting the machine so its unitSpawnPos
				// point coincides with the unit's position.
				siegeWeapon.transform.position = unit.transform.position +
				                                 (siegeWeapon.transform.position - siegeWeapon.GetComponent<SiegeWeapon>().unitSpawnPos.TransformPoint(Mathp.zeroVector));
				siegeWeapon.transform.SetParent(unit.transform);

				// The siege weapon's priority queue, when one exists, replaces the unit AI's queue
				// so the AI acts around the machine.
				PriorityQueue priorityQueueOfSiegeWeap = EquipmentPanel.GetSiegeWeaponPriorityQueue(unitEquipment.data.siegeWeaponPrefab);

				if (priorityQueueOfSiegeWeap != null)
				{
					AI unitAI = unit.GetComponent<AI>();

					if (unitAI != null)
					{
						unitAI.priorityQueue = priorityQueueOfSiegeWeap;
					}
				}
			}
		}

		#endregion

		// Runs after all armor is attached; because it multiplies strength, calling ArmorizeUnit
		// again on the same unit multiplies again.
		ApplyArmorPerks(unit);

		#region Special Priority Zone

		// Custom units whose weapon id appears in healerWeaponIds get the healer priority queue
		// loaded from Resources, replacing any queue a siege weapon set above.
		if (customUnit != null && unitEquipment.data != null && Array.IndexOf(healerWeaponIds, unitEquipment.data.weaponId) != -1)
		{
			AI healerAI = unit.GetComponent<AI>();
			if (healerAI != null)
			{
				healerAI.priorityQueue = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Healer_PriorityQueue");
			}
		}

		// Weapon id 281, which also appears in healerWeaponIds, sets both Modern_AI shoot
		// intervals to zero for any unit, custom or not.
		if (unitEquipment.data != null && unitEquipment.data.weaponId == 281)
		{
			Modern_AI modern_Ai = unit.GetComponent<Modern_AI>();
			if (modern_Ai != null)
			{
				modern_Ai.minShootInterval = 0f;
				modern_Ai.maxShootInterval = 0f;
			}
		}
		#endregion
	}


	/// <summary>
	/// The colors parameter is passed by reference so the resolved array is written back to the
	/// caller; the Create methods rely on this, so the colors settled for the left plate are reused
	/// for the right one.
	/// </summary>
	public static void TryColorizeArmor(GameObject o, ref SerializableColor[] colors)
	{
		Armor a = o.GetComponent<Armor>();
		if (a == null)
		{
			Debug.Log("ERROR No Armor Attached To Armor Object!");
			return;
		}

		// Pieces marked ignoreMaterial keep their original mesh and materials, and the caller's
		// colors stay unchanged.
		if (a.ignoreMaterial)
		{
			return;
		}

		colors = GetArmorColors(a, colors);
		ColorizeArmor(a, colors);
	}

	/// <summary>
	/// Custom colors survive only when the piece allows color changes and the array matches the
	/// default color count; otherwise defaults are returned. With three default colors and a
	/// two-entry custom array, the result is the three defaults.
	/// </summary>
	public static SerializableColor[] GetArmorColors(Armor a, SerializableColor[] customColors)
	{
		if (a.canChangeColor)
		{
			if (customColors == null || customColors.Length != a.defaultColors.Length)
			{
				customColors = SerializableColor.ArrayFromArmor(a.defaultColors);
			}
		}
		else
		{
			customColors = SerializableColor.ArrayFromArmor(a.defaultColors);
		}

		return customColors;
	}

	/// <summary>
	/// Turns per-submesh colors into per-vertex data on a single-submesh mesh, either taken from
	/// the armor mesh pool or built here and then registered with it.
	/// </summary>
	private static void ColorizeArmor(Armor a, SerializableColor[] colors)
	{
		MeshFilter mf = a.GetComponent<MeshFilter>();
		MeshRenderer mr = a.GetComponent<MeshRenderer>();

		// Without both a MeshFilter and a MeshRenderer the piece is left uncolored.
		if (mf == null || mr == null)
		{
			Debug.Log("ERROR Using Armor Without Renderer");
			return;
		}

		// One MaterialProp per default color: the custom color paired with the default metallic
		// and smoothness, or the whole default entry when colors is shorter. With three defaults
		// and two colors, entries 0 and 1 take custom colors and entry 2 stays default.
		Armor.MaterialProp[] materialProps = new Armor.MaterialProp[a.defaultColors.Length];
		for (int i = 0; i < materialProps.Length; i++)
		{
			if (i >= colors.Length)
			{
				materialProps[i] = a.defaultColors[i];
			}
			else
			{
				materialProps[i] = new Armor.MaterialProp
				{
					color = (Color)colors[i],
					metallic = a.defaultColors[i].metallic,
					smoothness = a.defaultColors[i].smoothness,
				};
			}
		}

		// The pool is keyed by the original shared mesh plus the props and is skipped inside the
		// custom unit creator, so every piece there builds its own mesh.
		var originalMesh = mf.sharedMesh;
		Mesh poolMesh = null;
		if (!GameManager.IsCustomUnitCreator)
		{
			poolMesh = GameManager.Instance.ArmorMeshPool.GetMesh(originalMesh, materialProps);
		}

		Mesh finalMesh;
		if (poolMesh != null)
		{
			finalMesh = poolMesh;
		}
		else
		{
			// MeshFilter.mesh hands back a copy owned by this filter, so recoloring does not touch
			// the shared asset that other pieces use.
			finalMesh = mf.mesh;
			// If there are fewer colors or default entries than submeshes, the method stops here
			// and leaves the copied mesh and the materials unchanged.
			if (colors.Length < finalMesh.subMeshCount) return;
			if (a.defaultColors.Length < finalMesh.subMeshCount) return;
			// Color carries the tint and uv2 carries smoothness in x and metallic in y; a vertex
			// used by several submeshes keeps the values of the last submesh that touches it.
			Color[] meshColor = new Color[finalMesh.vertexCount];
			Vector2[] uv2Color = new Vector2[finalMesh.vertexCount];
			for (int subMeshIndex = 0; subMeshIndex < finalMesh.subMeshCount; subMeshIndex++)
			{
				int[] triangles = finalMesh.GetTriangles(subMeshIndex);
				for (int i = 0; i < triangles.Length; i++)
				{
					meshColor[triangles[i]] = (Color)colors[subMeshIndex];
					uv2Color[triangles[i]].x = a.defaultColors[subMeshIndex].smoothness;
					uv2Color[triangles[i]].y = a.defaultColors[subMeshIndex].metallic;
				}
			}

			// Merges all triangles into submesh 0 and reduces the count to one, since color,
			// smoothness and metallic now live in vertex data and one material can cover the whole
			// piece.
			finalMesh.SetTriangles(finalMesh.triangles, 0);
			finalMesh.subMeshCount = 1;
			finalMesh.colors = meshColor;
			finalMesh.uv2 = uv2Color;
			// A random suffix keeps generated meshes apart by name in the hierarchy and profiler.
			finalMesh.name += "_" + Random.Range(-1000000, 1000000);

			if (!GameManager.IsCustomUnitCreator)
			{
				// Registering lets the next piece with the same source mesh and props reuse this
				// mesh instead of rebuilding it.
				GameManager.Instance.ArmorMeshPool.RegisterModifiedMesh(originalMesh, finalMesh, materialProps);
			}
		}

		// The material array is cut down to the first shared material to match the single merged
		// submesh.
		mr.sharedMaterials = new Material[]
		{
			mr.sharedMaterial
		};
		// The result is assigned through sharedMesh, so a pooled mesh stays shared among all
		// pieces that use it.
		mf.sharedMesh = finalMesh;
	}

	/// <summary>
	/// Helmets attach to Head_end and take their offsets from the prefab's Armor component, which
	/// must be present or the placement throws.
	/// </summary>
	public static void CreateHelmet(GameObject unit, EquipmentDatabase.ED_Object helmetObject, SerializableColor[] colors, List<Renderer> armorRenderer = null)
	{
		GameObject helmetObj = Object.Instantiate(helmetObject.prefab);
		helmetObj.transform.SetParent(GetBone(unit, "Head_end"));
		helmetObj.transform.localPosition = helmetObj.GetComponent<Armor>().defaultPosition;
		helmetObj.transform.localRotation = Quaternion.Euler(helmetObj.GetComponent<Armor>().defaultRotation);
		if (armorRenderer != null)
		{
			armorRenderer.Add(helmetObj.GetComponent<Renderer>());
		}

		TryColorizeArmor(helmetObj, ref colors);
	}

	/// <summary>
	/// Chest plates attach to the Middle bone with the Armor default position and rotation.
	/// </summary>
	public static void CreateChestPlate(GameObject unit, EquipmentDatabase.ED_Object chestPlateObject, SerializableColor[] colors, List<Renderer> armorRenderer = null)
	{
		GameObject chestPlateObj = Object.Instantiate(chestPlateObject.prefab);
		chestPlateObj.transform.SetParent(GetBone(unit, "Middle"));
		chestPlateObj.transform.localPosition = chestPlateObj.GetComponent<Armor>().defaultPosition;
		chestPlateObj.transform.localRotation = Quaternion.Euler(chestPlateObj.GetComponent<Armor>().defaultRotation);
		if (armorRenderer != null)
		{
			armorRenderer.Add(chestPlateObj.GetComponent<Renderer>());
		}

		TryColorizeArmor(chestPlateObj, ref colors);
	}

	/// <summary>
	/// One prefab is instantiated twice: the left copy uses the default pose, while the right copy
	/// uses rightArmPosition and rightArmRotation, is flagged isRightPlate, and may swap to
	/// alternativeRightMesh for both rendering and collision.
	/// </summary>
	public static void CreateArmPlates(GameObject unit, EquipmentDatabase.ED_Object armPlateObject, SerializableColor[] colors, List<Renderer> armorRenderer = null)
	{
		GameObject leftArmPlateObj = Object.Instantiate(armPlateObject.prefab);
		leftArmPlateObj.transform.SetParent(GetBone(unit, "LeftArm"));
		leftArmPlateObj.transform.localPosition = leftArmPlateObj.GetComponent<Armor>().defaultPosition;
		leftArmPlateObj.transform.localRotation = Quaternion.Euler(leftArmPlateObj.GetComponent<Armor>().defaultRotation);
		armorRenderer?.Add(leftArmPlateObj.GetComponent<Renderer>());

		GameObject rightArmPlateObj = Object.Instantiate(armPlateObject.prefab);
		rightArmPlateObj.transform.SetParent(GetBone(unit, "RightArm"));
		rightArmPlateObj.transform.localPosition = rightArmPlateObj.GetComponent<Armor>().rightArmPosition;
		rightArmPlateObj.transform.localRotation = Quaternion.Euler(rightArmPlateObj.GetComponent<Armor>().rightArmRotation);
		rightArmPlateObj.GetComponent<Armor>().isRightPlate = true;
		armorRenderer?.Add(rightArmPlateObj.GetComponent<Renderer>());

		if (rightArmPlateObj.GetComponent<Armor>().alternativeRightMesh != null)
		{
			if (rightArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				rightArmPlateObj.GetComponent<MeshFilter>().sharedMesh = rightArmPlateObj.GetComponent<Armor>().alternativeRightMesh;
			}

			if (rightArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				rightArmPlateObj.GetComponent<MeshCollider>().sharedMesh = rightArmPlateObj.GetComponent<Armor>().alternativeRightMesh;
			}
		}

		// The left plate is colorized first so the colors it settles, through the ref parameter,
		// are reused unchanged for the right plate.
		TryColorizeArmor(leftArmPlateObj, ref colors);
		TryColorizeArmor(rightArmPlateObj, ref colors);
	}

	/// <summary>
	/// Lower arm plates hang below the hand bones: the instance's stored position is lowered by
	/// 0.000475 times lowerDistanceMultiplier before use, so a multiplier of 2 lowers it by 0.00095
	/// units along local y.
	/// </summary>
	public static void CreateLowerArmPlates(GameObject unit, EquipmentDatabase.ED_Object lowerArmPlateObject, SerializableColor[] colors, List<Renderer> armorRenderer = null)
	{
		GameObject leftLowerArmPlateObj = Object.Instantiate(lowerArmPlateObject.prefab);
		// The offset is written into this instance's Armor field, not the prefab, so each new
		// plate starts again from the prefab value.
		leftLowerArmPlateObj.GetComponent<Armor>().defaultPosition -= Vector3.up * 0.000475f * leftLowerArmPlateObj.GetComponent<Armor>().lowerDistanceMultiplier;
		leftLowerArmPlateObj.transform.SetParent(GetBone(unit, "LeftHand"));
		leftLowerArmPlateObj.transform.localPosition = leftLowerArmPlateObj.GetComponent<Armor>().defaultPosition;
		leftLowerArmPlateObj.transform.localRotation = Quaternion.Euler(leftLowerArmPlateObj.GetComponent<Armor>().defaultRotation);

		// An alternativeLowerMesh replaces both the rendered mesh and the collider mesh, each only
		// when that component exists.
		if (leftLowerArmPlateObj.GetComponent<Armor>().alternativeLowerMesh != null)
		{
			if (leftLowerArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				leftLowerArmPlateObj.GetComponent<MeshFilter>().sharedMesh = leftLowerArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}

			if (leftLowerArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				leftLowerArmPlateObj.GetComponent<MeshCollider>().sharedMesh = leftLowerArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}
		}

		armorRenderer?.Add(leftLowerArmPlateObj.GetComponent<Renderer>());

		GameObject rightLowerArmPlateObj = Object.Instantiate(lowerArmPlateObject.prefab);
		// The right plate reads its multiplier from the left copy; both come from the same prefab,
		// so the same value is used for both sides.
		rightLowerArmPlateObj.GetComponent<Armor>().rightArmPosition -= Vector3.up * 0.000475f * leftLowerArmPlateObj.GetComponent<Armor>().lowerDistanceMultiplier;
		rightLowerArmPlateObj.transform.SetParent(GetBone(unit, "RightHand"));
		rightLowerArmPlateObj.transform.localPosition = rightLowerArmPlateObj.GetComponent<Armor>().rightArmPosition;
		rightLowerArmPlateObj.transform.localRotation = Quaternion.Euler(rightLowerArmPlateObj.GetComponent<Armor>().rightArmRotation);
		rightLowerArmPlateObj.GetComponent<Armor>().isRightPlate = true;

		// The right plate prefers alternativeRightLowerMesh and falls back to
		// alternativeLowerMesh; with neither set it keeps the prefab mesh.
		if (rightLowerArmPlateObj.GetComponent<Armor>().alternativeRightLowerMesh != null)
		{
			if (rightLowerArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				rightLowerArmPlateObj.GetComponent<MeshFilter>().sharedMesh = rightLowerArmPlateObj.GetComponent<Armor>().alternativeRightLowerMesh;
			}

			if (rightLowerArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				rightLowerArmPlateObj.GetComponent<MeshCollider>().sharedMesh = rightLowerArmPlateObj.GetComponent<Armor>().alternativeRightLowerMesh;
			}
		}
		else if (rightLowerArmPlateObj.GetComponent<Armor>().alternativeLowerMesh != null)
		{
			if (rightLowerArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				rightLowerArmPlateObj.GetComponent<MeshFilter>().sharedMesh = rightLowerArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}

			if (rightLowerArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				rightLowerArmPlateObj.GetComponent<MeshCollider>().sharedMesh = rightLowerArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}
		}

		armorRenderer?.Add(rightLowerArmPlateObj.GetComponent<Renderer>());

		TryColorizeArmor(leftLowerArmPlateObj, ref colors);
		TryColorizeArmor(rightLowerArmPlateObj, ref colors);
	}

	/// <summary>
	/// Upper leg plates follow the arm plate pattern on the LegLeft 1 and LegRight 1 bones, reusing
	/// the right-arm pose fields for the right side.
	/// </summary>
	public static void CreateLegPlates(GameObject unit, EquipmentDatabase.ED_Object legPlateObject, SerializableColor[] colors, List<Renderer> armorRenderer = null)
	{
		GameObject leftLegArmPlateObj = Object.Instantiate(legPlateObject.prefab);
		leftLegArmPlateObj.transform.SetParent(GetBone(unit, "LegLeft 1"));
		leftLegArmPlateObj.transform.localPosition = leftLegArmPlateObj.GetComponent<Armor>().defaultPosition;
		leftLegArmPlateObj.transform.localRotation = Quaternion.Euler(leftLegArmPlateObj.GetComponent<Armor>().defaultRotation);
		armorRenderer?.Add(leftLegArmPlateObj.GetComponent<Renderer>());

		GameObject rightLegArmPlateObj = Object.Instantiate(legPlateObject.prefab);
		rightLegArmPlateObj.transform.SetParent(GetBone(unit, "LegRight 1"));
		rightLegArmPlateObj.transform.localPosition = rightLegArmPlateObj.GetComponent<Armor>().rightArmPosition;
		rightLegArmPlateObj.transform.localRotation = Quaternion.Euler(rightLegArmPlateObj.GetComponent<Armor>().rightArmRotation);
		rightLegArmPlateObj.GetComponent<Armor>().isRightPlate = true;
		armorRenderer?.Add(rightLegArmPlateObj.GetComponent<Renderer>());

		if (rightLegArmPlateObj.GetComponent<Armor>().alternativeRightMesh != null)
		{
			if (rightLegArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				rightLegArmPlateObj.GetComponent<MeshFilter>().sharedMesh = rightLegArmPlateObj.GetComponent<Armor>().alternativeRightMesh;
			}

			if (rightLegArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				rightLegArmPlateObj.GetComponent<MeshCollider>().sharedMesh = rightLegArmPlateObj.GetComponent<Armor>().alternativeRightMesh;
			}
		}

		TryColorizeArmor(leftLegArmPlateObj, ref colors);
		TryColorizeArmor(rightLegArmPlateObj, ref colors);
	}

	/// <summary>
	/// Lower leg plates are lowered by different amounts per side: 0.00077 times the multiplier on
	/// the left and 0.00082 times it on the right, so a multiplier of 1 gives 0.00077 and 0.00082
	/// units. Setting the parent before or after this change has no effect, because the local
	/// position is assigned afterwards.
	/// </summary>
	public static void CreateLowerLegPlates(GameObject unit, EquipmentDatabase.ED_Object lowerLegPlateObject, SerializableColor[] colors, List<Renderer> armorRenderer = null)
	{
		GameObject leftLowerLegArmPlateObj = Object.Instantiate(lowerLegPlateObject.prefab);
		leftLowerLegArmPlateObj.transform.SetParent(GetBone(unit, "Leg2Left 1"));
		leftLowerLegArmPlateObj.GetComponent<Armor>().defaultPosition -= Vector3.up * 0.00077f * leftLowerLegArmPlateObj.GetComponent<Armor>().lowerDistanceMultiplier;
		leftLowerLegArmPlateObj.transform.localPosition = leftLowerLegArmPlateObj.GetComponent<Armor>().defaultPosition;
		leftLowerLegArmPlateObj.transform.localRotation = Quaternion.Euler(leftLowerLegArmPlateObj.GetComponent<Armor>().defaultRotation);

		if (leftLowerLegArmPlateObj.GetComponent<Armor>().alternativeLowerMesh != null)
		{
			if (leftLowerLegArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				leftLowerLegArmPlateObj.GetComponent<MeshFilter>().sharedMesh = leftLowerLegArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}

			if (leftLowerLegArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				leftLowerLegArmPlateObj.GetComponent<MeshCollider>().sharedMesh = leftLowerLegArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}
		}

		armorRenderer?.Add(leftLowerLegArmPlateObj.GetComponent<Renderer>());

		GameObject rightLowerLegArmPlateObj = Object.Instantiate(lowerLegPlateObject.prefab);
		rightLowerLegArmPlateObj.transform.SetParent(GetBone(unit, "Leg2Right 1"));
		rightLowerLegArmPlateObj.GetComponent<Armor>().rightArmPosition -= Vector3.up * 0.00082f * leftLowerLegArmPlateObj.GetComponent<Armor>().lowerDistanceMultiplier;
		rightLowerLegArmPlateObj.transform.localPosition = rightLowerLegArmPlateObj.GetComponent<Armor>().rightArmPosition;
		rightLowerLegArmPlateObj.transform.localRotation = Quaternion.Euler(rightLowerLegArmPlateObj.GetComponent<Armor>().rightArmRotation);
		rightLowerLegArmPlateObj.GetComponent<Armor>().isRightPlate = true;

		if (rightLowerLegArmPlateObj.GetComponent<Armor>().alternativeRightLowerMesh != null)
		{
			if (rightLowerLegArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				rightLowerLegArmPlateObj.GetComponent<MeshFilter>().sharedMesh = rightLowerLegArmPlateObj.GetComponent<Armor>().alternativeRightLowerMesh;
			}

			if (rightLowerLegArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				rightLowerLegArmPlateObj.GetComponent<MeshCollider>().sharedMesh = rightLowerLegArmPlateObj.GetComponent<Armor>().alternativeRightLowerMesh;
			}
		}
		else if (rightLowerLegArmPlateObj.GetComponent<Armor>().alternativeLowerMesh != null)
		{
			if (rightLowerLegArmPlateObj.GetComponent<MeshFilter>() != null)
			{
				rightLowerLegArmPlateObj.GetComponent<MeshFilter>().sharedMesh = rightLowerLegArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}

			if (rightLowerLegArmPlateObj.GetComponent<MeshCollider>() != null)
			{
				rightLowerLegArmPlateObj.GetComponent<MeshCollider>().sharedMesh = rightLowerLegArmPlateObj.GetComponent<Armor>().alternativeLowerMesh;
			}
		}

		armorRenderer?.Add(rightLowerLegArmPlateObj.GetComponent<Renderer>());

		TryColorizeArmor(leftLowerLegArmPlateObj, ref colors);
		TryColorizeArmor(rightLowerLegArmPlateObj, ref colors);
	}

	/// <summary>
	/// Searches every active transform under the unit's Armature child, including Armature itself,
	/// and returns the first exact name match in hierarchy order. It returns null when nothing
	/// matches, and SetParent(null) then leaves the item at the scene root. A unit without an
	/// Armature child makes the search throw.
	/// </summary>
	public static Transform GetBone(GameObject unit, string name)
	{
		var armature = unit.transform.Find("Armature");
		Transform[] bones = armature.GetComponentsInChildren<Transform>();
		foreach (var bone in bones)
		{
			if (bone.name == name)
			{
				return bone;
			}
		}

		return null;
	}

	/// <summary>
	/// Handles five slots in a fixed order selected by the loop index: 0 body, 1 legs, 2 feet, 3
	/// gloves, 4 backpack. Each slot's prefab carries a ClothingSet whose clothes are instantiated,
	/// attached to bones, recolored and given their perks.
	/// </summary>
	public static void CreateClothing(GameObject unit,
		int bodyClothingId, int legClothingId, int feetClothingId,
		int gloveClothingId,
		int backpackClothingId,
		SerializableColor[] bodyClothingColors,
		SerializableColor[] legClothingColors,
		SerializableColor[] feetClothingColors,
		SerializableColor[] gloveClothingColors,
		SerializableColor[] backpackClothingColors,
		List<Renderer> clothRenderer = null)
	{
		bool isClothRenderRequired = clothRenderer != null;
		for (int i = 0; i < 5; i++)
		{
			// Maps the loop index to a slot id; an id with no prefab yields null and the slot is
			// skipped entirely.
			var clothingObject = GameManager.equipmentDatabase.GetPrefab(i == 4 ? backpackClothingId : i == 3 ? gloveClothingId : i == 2 ? feetClothingId : i == 1 ? legClothingId : bodyClothingId);
			// Each slot's colors fall back to the ClothingSet defaults when null, empty or of a
			// different length. The prefab must carry a ClothingSet here, since this check reads
			// it before the set is null-checked below.
			if (i == 0 && clothingObject != null)
			{
				if (bodyClothingColors == null || bodyClothingColors.Length == 0 || bodyClothingColors.Length != clothingObject.GetComponent<ClothingSet>().defaultColors.Length)
				{
					bodyClothingColors = SerializableColor.CreateArrayFromColor(clothingObject.GetComponent<ClothingSet>().defaultColors);
				}
			}

			if (i == 1 && clothingObject != null)
			{
				if (legClothingColors == null || legClothingColors.Length == 0 || legClothingColors.Length != clothingObject.GetComponent<ClothingSet>().defaultColors.Length)
				{
					legClothingColors = SerializableColor.CreateArrayFromColor(clothingObject.GetComponent<ClothingSet>().defaultColors);
				}
			}

			if (i == 2 && clothingObject != null)
			{
				if (feetClothingColors == null || feetClothingColors.Length == 0 || feetClothingColors.Length != clothingObject.GetComponent<ClothingSet>().defaultColors.Length)
				{
					feetClothingColors = SerializableColor.CreateArrayFromColor(clothingObject.GetComponent<ClothingSet>().defaultColors);
				}
			}

			if (i == 3 && clothingObject != null)
			{
				if (gloveClothingColors == null || gloveClothingColors.Length == 0 || gloveClothingColors.Length != clothingObject.GetComponent<ClothingSet>().defaultColors.Length)
				{
					gloveClothingColors = SerializableColor.CreateArrayFromColor(clothingObject.GetComponent<ClothingSet>().defaultColors);
				}
			}

			if (i == 4 && clothingObject != null)
			{
				if (backpackClothingColors == null || backpackClothingColors.Length == 0 || backpackClothingColors.Length != clothingObject.GetComponent<ClothingSet>().defaultColors.Length)
				{
					backpackClothingColors = SerializableColor.CreateArrayFromColor(clothingObject.GetComponent<ClothingSet>().defaultColors);
				}
			}

			if (clothingObject != null)
			{
				ClothingSet set = clothingObject.GetComponent<ClothingSet>();
				if (set != null)
				{
					// Null entries in the set's clothes array are skipped; every other piece gets
					// its own instance.
					for (int index = 0; index < set.clothes.Length; index++)
					{
						if (set.clothes[index] != null)
						{
							GameObject clothObj = Object.Instantiate(set.clothes[index].gameObject);

							// Each clothingBone value maps to one named bone; an unknown value is
							// logged and the piece stays unparented.
							switch (set.clothes[index].clothingBone)
							{
								case Clothing.ClothingBone.Middle:
									clothObj.transform.SetParent(GetBone(unit, "Middle"));
									break;
								case Clothing.ClothingBone.RightArm:
									clothObj.transform.SetParent(GetBone(unit, "RightArm"));
									break;
								case Clothing.ClothingBone.LeftArm:
									clothObj.transform.SetParent(GetBone(unit, "LeftArm"));
									break;
								case Clothing.ClothingBone.RightHand:
									clothObj.transform.SetParent(GetBone(unit, "RightHand"));
									break;
								case Clothing.ClothingBone.LeftHand:
									clothObj.transform.SetParent(GetBone(unit, "LeftHand"));
									break;
								case Clothing.ClothingBone.RightLeg_1:
									clothObj.transform.SetParent(GetBone(unit, "LegRight 1"));
									break;
								case Clothing.ClothingBone.LeftLeg_1:
									clothObj.transform.SetParent(GetBone(unit, "LegLeft 1"));
									break;
								case Clothing.ClothingBone.RightLeg_2:
									clothObj.transform.SetParent(GetBone(unit, "Leg2Right 1"));
									break;
								case Clothing.ClothingBone.LeftLeg_2:
									clothObj.transform.SetParent(GetBone(unit, "Leg2Left 1"));
									break;
								case Clothing.ClothingBone.RightFoot:
									clothObj.transform.SetParent(GetBone(unit, "FootRight 1"));
									break;
								case Clothing.ClothingBone.LeftFoot:
									clothObj.transform.SetParent(GetBone(unit, "FootLeft 1"));
									break;
								default:
									Debug.Log("Missing switch label!");
									break;
							}

							Mesh mesh = null;
							MeshFilter meshFilter = null;
							SkinnedMeshRenderer skinnedMeshRenderer = null;

							var r = clothObj.GetComponent<Renderer>();
							var skin = clothObj.GetComponent<ClothSkin>();
							// Skinned clothes are moved under the unit root and bound to the
							// combined body renderer's bones; this only happens when the piece has
							// a ClothSkin and the unit has CharacterBodyParts with a combined
							// renderer.
							if (set.clothes[index].isSkinned)
							{
								if (skin != null)
								{
									skin.transform.SetParent(unit.transform);

									var bodyParts = unit.GetComponent<CharacterBodyParts>();
									if (bodyParts != null && bodyParts.combinedRenderer != null)
									{
										skin.Map(bodyParts.combinedRenderer.bones);

										// Body clothing cuts both elbow joints and leg clothing
										// cuts both knee joints on the character's body parts.
										switch (set.clothes[index].skinnedArea)
										{
											case Clothing.SkinnedClothingArea.Body:
												bodyParts.CutJoint(CharacterBodyParts.CharacterJoint.LeftElbow);
												bodyParts.CutJoint(CharacterBodyParts.CharacterJoint.RightElbow);
												break;
											case Clothing.SkinnedClothingArea.Legs:
												bodyParts.CutJoint(CharacterBodyParts.CharacterJoint.LeftKnee);
												bodyParts.CutJoint(CharacterBodyParts.CharacterJoint.RightKnee);
												break;
											default:
												Debug.Log("Missing switch label!");
												break;
										}

										bodyParts.skinnedCloth.Add(skin);

										skinnedMeshRenderer = skin.GetComponent<SkinnedMeshRenderer>();
										if (skinnedMeshRenderer != null)
										{
											// The skinned mesh is cloned so recoloring never
											// changes the shared mesh asset.
											mesh = Object.Instantiate(skinnedMeshRenderer.sharedMesh);
										}
									}
								}
							}
							else
							{
								// Rigid clothes take MeshFilter.mesh, which gives this object its
								// own copy; the piece must therefore have a MeshFilter.
								mesh = clothObj.GetComponent<MeshFilter>().mesh;
							}

							// When no mesh was obtained, as with a skinned piece lacking ClothSkin
							// or body parts, the piece gets no color, no position fix, no perks
							// and no renderer entry.
							if (mesh != null)
							{
								// Selects this slot's color array with the same index mapping used
								// for the ids.
								SerializableColor[] colors = i == 4 ? backpackClothingColors : i == 3 ? gloveClothingColors : i == 2 ? feetClothingColors : i == 1 ? legClothingColors : bodyClothingColors;

								// Vertex-color mode uses colorIndices to map each submesh to a
								// color slot. With colorIndices {1, 0} and colors {red, blue},
								// submesh 0 becomes blue and submesh 1 red.
								if (!set.useTextureColors)
								{
									Color[] meshColor = new Color[mesh.vertexCount];
									for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
									{
										int[] triangles = mesh.GetTriangles(subMeshIndex);
										for (int j = 0; j < triangles.Length; j++)
										{
											meshColor[triangles[j]] = (Color)colors[set.clothes[index].colorIndices[subMeshIndex]];
										}
									}

									mesh.colors = meshColor;

									// Outside the creator the submeshes merge into one with a
									// single material, matching the armor path; inside the creator
									// they stay separate.
									if (!GameManager.IsCustomUnitCreator)
									{
										mesh.SetTriangles(mesh.triangles, 0);
										mesh.subMeshCount = 1;
										if (r != null)
										{
											r.sharedMaterials = new Material[]
											{
												r.sharedMaterial
											};
										}
									}

									if (meshFilter != null)
									{
										meshFilter.sharedMesh = mesh;
									}
									else if (skinnedMeshRenderer != null)
									{
										// The skinned renderer receives the recolored clone, after
										// which PrepareDestruction is called on the skin.
										skinnedMeshRenderer.sharedMesh = mesh;

										if (skin != null)
										{
											skin.PrepareDestruction();
										}
									}
								}
								else
								{
									//create clothing texture material
									Material m = null;
									if (!GameManager.IsCustomUnitCreator)
									{
										m = GameManager.Instance.ClothingTextureMaterialPool.GetMaterial(set.textureColors, colors);
									}

									if (m == null && r != null)
									{
										// Fallback builds a copy of the renderer's material with a
										// random name suffix, the set's texture and texture
										// offset.
										m = Object.Instantiate(r.sharedMaterial);
										m.name = "ClothingMaterial_" + Random.Range(-1000000, 1000000);
										m.mainTexture = set.textureColors;
										m.mainTextureOffset = set.textureOffset;
										// Replacement colors are set only when the color count
										// equals targetColors; otherwise the mismatch is logged
										// and the material keeps its existing values.
										if (colors.Length != set.targetColors.Length)
										{
											Debug.Log("[CreateClothingTextureMaterial] colors.Length != set.targetColors.Length");
										}
										else
										{
											for (int colIndex = 0; colIndex < set.targetColors.Length; colIndex++)
											{
												// Shader properties are numbered from 1: with two
												// target colors the pairs are _TargetColor1 with
												// _ReplacementColor1 and _TargetColor2 with
												// _ReplacementColor2.
												m.SetColor("_TargetColor" + (colIndex + 1), set.targetColors[colIndex]);
												m.SetColor("_ReplacementColor" + (colIndex + 1), (Color)colors[colIndex]);
											}
										}

										if (!GameManager.IsCustomUnitCreator)
										{
											// A newly built material is registered so later units
											// with the same texture and colors share it.
											GameManager.Instance.ClothingTextureMaterialPool.RegisterModifiedMaterial(set.textureColors, m, colors);
										}
									}

									if (r != null)
									{
										r.sharedMaterial = m;
									}
								}


								// Position and rotation are set after parenting, and perks are
								// applied per piece, so a set with several pieces may apply the
								// same perk more than once.
								var clothScript = clothObj.GetComponent<Clothing>();
								if (clothScript != null)
								{
									clothScript.SetPosRot();
									ApplyClothingPerks(unit, clothScript);
								}


								// The renderer list is filled only when the caller supplied one.
								if (isClothRenderRequired)
								{
									if (r != null)
									{
										clothRenderer.Add(r);
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Follows the clothing pattern for any number of items, adds a Head bone option, and wraps
	/// recoloring and team materials in try blocks so one failing item does not stop the others.
	/// </summary>
	public static void CreateFaceEquipment(GameObject unit,
		UnitEquipment.UnitEquipmentData.FaceEquipment[] faceEquipment)
	{
		if (faceEquipment == null) return;
		for (int i = 0; i < faceEquipment.Length; i++)
		{
			var clothingObject = GameManager.equipmentDatabase.GetPrefab(faceEquipment[i].id);
			SerializableColor[] colors = faceEquipment[i].colors;

			if (clothingObject != null)
			{
				// Unlike body clothing, colors are replaced only when null or empty; a wrongly
				// sized array is kept as given.
				if (faceEquipment[i].colors == null || faceEquipment[i].colors.Length == 0)
				{
					colors = SerializableColor.CreateArrayFromColor(clothingObject.GetComponent<ClothingSet>().defaultColors);
				}
			}

			if (clothingObject != null)
			{
				ClothingSet set = clothingObject.GetComponent<ClothingSet>();
				if (set != null)
				{
					for (int index = 0; index < set.clothes.Length; index++)
					{
						if (set.clothes[index] != null)
						{
							GameObject clothObj = Object.Instantiate(set.clothes[index].gameObject);

							switch (set.clothes[index].clothingBone)
							{
								case Clothing.ClothingBone.Middle:
									clothObj.transform.SetParent(GetBone(unit, "Middle"));
									break;
								case Clothing.ClothingBone.RightArm:
									clothObj.transform.SetParent(GetBone(unit, "RightArm"));
									break;
								case Clothing.ClothingBone.LeftArm:
									clothObj.transform.SetParent(GetBone(unit, "LeftArm"));
									break;
								case Clothing.ClothingBone.RightHand:
									clothObj.transform.SetParent(GetBone(unit, "RightHand"));
									break;
								case Clothing.ClothingBone.LeftHand:
									clothObj.transform.SetParent(GetBone(unit, "LeftHand"));
									break;
								case Clothing.ClothingBone.RightLeg_1:
									clothObj.transform.SetParent(GetBone(unit, "LegRight 1"));
									break;
								case Clothing.ClothingBone.LeftLeg_1:
									clothObj.transform.SetParent(GetBone(unit, "LegLeft 1"));
									break;
								case Clothing.ClothingBone.RightLeg_2:
									clothObj.transform.SetParent(GetBone(unit, "Leg2Right 1"));
									break;
								case Clothing.ClothingBone.LeftLeg_2:
									clothObj.transform.SetParent(GetBone(unit, "Leg2Left 1"));
									break;
								case Clothing.ClothingBone.RightFoot:
									clothObj.transform.SetParent(GetBone(unit, "FootRight 1"));
									break;
								case Clothing.ClothingBone.LeftFoot:
									clothObj.transform.SetParent(GetBone(unit, "FootLeft 1"));
									break;
								case Clothing.ClothingBone.Head:
									clothObj.transform.SetParent(GetBone(unit, "Head 1"));
									break;
								default:
									Debug.Log("Missing switch label!");
									break;
							}

							var c = clothObj.GetComponent<Clothing>();
							if (c != null)
							{
								// Any failure here, such as a missing MeshFilter or a color index
								// outside the colors array, is swallowed and leaves that item's
								// mesh as it was at that point.
								try
								{
									Mesh mesh = clothObj.GetComponent<MeshFilter>().mesh;
									Color[] meshColor = new Color[mesh.vertexCount];
									// Submeshes beyond colorIndices are skipped, and their
									// vertices keep the zero Color value the array starts with.
									for (int subMeshIndex = 0; subMeshIndex < mesh.subMeshCount; subMeshIndex++)
									{
										if (subMeshIndex < set.clothes[index].colorIndices.Length)
										{
											int[] triangles = mesh.GetTriangles(subMeshIndex);
											for (int j = 0; j < triangles.Length; j++)
											{
												meshColor[triangles[j]] = (Color)colors[set.clothes[index].colorIndices[subMeshIndex]];
											}
										}
									}

									mesh.colors = meshColor;

									if (!GameManager.IsCustomUnitCreator)
									{
										mesh.SetTriangles(mesh.triangles, 0);
										mesh.subMeshCount = 1;
									}


									clothObj.GetComponent<MeshFilter>().mesh = mesh;


									if (!GameManager.IsCustomUnitCreator)
									{
										var r = clothObj.GetComponent<Renderer>();
										if (r != null)
										{
											r.sharedMaterials = new Material[]
											{
												r.sharedMaterial
											};
										}
									}
								}
								catch (Exception)
								{
									// ign
								}

								try
								{
									// Team-based items pick the blue, red or none material from
									// the faction of the Unit on the hierarchy root, defaulting to
									// blue when the root has no Unit.
									if (c.changeMaterialBasedOnUnit)
									{
										UnitType unitType = UnitType.Blue;

										var unitFromRoot = c.transform.root.GetComponent<Unit>();
										if (unitFromRoot != null)
										{
											unitType = unitFromRoot.unitType;
										}

										switch (unitType)
										{
											case UnitType.Blue:
												clothObj.GetComponent<Renderer>().sharedMaterial = c.blueMaterial;
												break;
											case UnitType.Red:
												clothObj.GetComponent<Renderer>().sharedMaterial = c.redMaterial;
												break;
											case UnitType.None:
												clothObj.GetComponent<Renderer>().sharedMaterial = c.noneMaterial;
												break;
										}
									}
								}
								catch (Exception)
								{
									// ign
								}
							}

							// Position and perks are applied even when recoloring or the material
							// swap failed above.
							if (c != null)
							{
								c.SetPosRot();
								ApplyClothingPerks(unit, c);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Exceptions from any perk, such as a missing main camera, are swallowed so clothing creation
	/// continues.
	/// </summary>
	private static void ApplyClothingPerks(GameObject unit, Clothing clothing)
	{
		try
		{
			if (clothing.perks != Clothing.Perks.None)
			{
				switch (clothing.perks)
				{
					case Clothing.Perks.GasResistance:
						// Gas resistance clears canBePoisoned on the HealthComponent of the
						// clothing's root, which after parenting is the unit's root.
						var healthComponent = clothing.transform.root.GetComponent<HealthComponent>();
						if (healthComponent != null)
						{
							healthComponent.canBePoisoned = false;
						}

						break;
					case Clothing.Perks.NightVision:
						// Night vision affects only the unit tagged ControlledPlayer and needs
						// CameraImageEffects on the main camera; the movement controller flag is
						// set only when that effect could be enabled.
						if (unit.tag == "ControlledPlayer")
						{
							if (Camera.main.TryGetComponent(out CameraImageEffects cameraImageEffects))
							{
								cameraImageEffects.EnableNightVision = true;
								if (unit.TryGetComponent(out CharacterMovementController characterMovementController))
								{
									characterMovementController.hasNightVisionDevice = true;
								}
							}
						}

						break;
					case Clothing.Perks.None: break;
					default:
						Debug.Log("Missing switch label!");
						break;
				}
			}
		}
		catch
		{
			// ign
		}
	}

	/// <summary>
	/// Adds 0.1 for each _10Strength piece and 0.2 for each _20Strength piece on top of a base of
	/// 1.0; a helmet with _10Strength and a chest plate with _20Strength give 1.3. A StrengthData
	/// component is added when missing, and MultiplyStrength is called even when the result is 1.0.
	/// </summary>
	public static void ApplyArmorPerks(GameObject unit)
	{
		Armor[] armors = unit.GetComponentsInChildren<Armor>();
		float strengthMultiplier = 1.0f;
		foreach (var armor in armors)
		{
			if (armor != null && armor.perks != Clothing.Perks.None)
			{
				if (armor.perks == Clothing.Perks._10Strength)
				{
					strengthMultiplier += 0.1f;
				}
				else if (armor.perks == Clothing.Perks._20Strength)
				{
					strengthMultiplier += 0.2f;
				}
			}
		}

		var strengthData = unit.GetComponent<StrengthData>();
		if (strengthData == null)
		{
			strengthData = unit.AddComponent<StrengthData>();
		}

		strengthData.MultiplyStrength(strengthMultiplier);
	}

	/// <summary>
	/// Weapon ids that switch a custom unit's AI to the healer priority queue in ArmorizeUnit.
	/// </summary>
	private static int[] healerWeaponIds = new int[]
	{
		281
	};
}
