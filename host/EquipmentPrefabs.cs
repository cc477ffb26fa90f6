/*
 * Registers a builder method for each equipment, attachment, bomb and projectile path with
 * Resources.RegisterPrefab. Every builder makes its object from Body, Mesh and Part: Body gives a
 * mesh and renderer, plus a box collider and rigidbody when the object is physical. Firearm sets
 * up a ModernWeapon with its muzzle and shell-port children and the pool ids for bullets and
 * shells, and each weapon then adjusts that. Rocket adds the exploding Grenade component that the
 * RPG's rocket, the hand grenade and the bomb share. The bow's builder loads the Arrow path
 * itself, so that path has to be registered before a bow is built.
 */
using UnityEngine;

namespace AncientWarfare3.Host
{
	// The equipment the equipment database names (Equipment/<name>), the attachments, the bomb, and the projectiles and
	// shells of the object pools: the game's components with the fields their scripts read. Models are empty meshes.
	public static class EquipmentPrefabs
	{
		/// <summary>
		/// The prefix joined to "WeaponAudioData", "Explosion", "GetBullets" and "BulletImpact"
		/// when sounds are loaded.
		/// </summary>
		const string Sounds = "Sounds/Weapons/";

		public static void Register()
		{
			Resources.RegisterPrefab("Equipment/Sword", Sword);
			Resources.RegisterPrefab("Equipment/Bow", Bow);
			Resources.RegisterPrefab("Equipment/Rifle", Rifle);
			Resources.RegisterPrefab("Equipment/Pistol", Pistol);
			Resources.RegisterPrefab("Equipment/Shield", Shield);
			Resources.RegisterPrefab("Equipment/Grenade", Grenade);
			Resources.RegisterPrefab("Equipment/Medikit", Medikit);
			Resources.RegisterPrefab("Equipment/Ammokit", Ammokit);
			Resources.RegisterPrefab("Equipment/RPG", Rpg);
			// Each lambda fixes the argument, so one Armor builder serves four paths.
			Resources.RegisterPrefab("Equipment/Helmet", () => Armor(IReceivableObjectType.Helmet));
			Resources.RegisterPrefab("Equipment/ChestPlate", () => Armor(IReceivableObjectType.ChestPlate));
			Resources.RegisterPrefab("Equipment/ArmPlate", () => Armor(IReceivableObjectType.ArmPlate));
			Resources.RegisterPrefab("Equipment/LegPlate", () => Armor(IReceivableObjectType.LegPlate));
			// The arguments are the set's name, the body slot it fills and the bone its one piece
			// follows.
			Resources.RegisterPrefab("Equipment/Shirt", () => Clothes("Shirt", ClothingSet.ClothingSetPosition.UpperBody, Clothing.ClothingBone.Middle));
			Resources.RegisterPrefab("Equipment/Trousers", () => Clothes("Trousers", ClothingSet.ClothingSetPosition.Trowsers, Clothing.ClothingBone.LeftLeg_1));
			Resources.RegisterPrefab("Equipment/Shoes", () => Clothes("Shoes", ClothingSet.ClothingSetPosition.Shoes, Clothing.ClothingBone.LeftFoot));
			Resources.RegisterPrefab("Equipment/FacePaint", () => Clothes("FacePaint", ClothingSet.ClothingSetPosition.FaceEquipment, Clothing.ClothingBone.Head));
			Resources.RegisterPrefab("Equipment/Gloves", () => Clothes("Gloves", ClothingSet.ClothingSetPosition.Gloves, Clothing.ClothingBone.LeftHand));
			Resources.RegisterPrefab("Equipment/Backpack", Backpack);

			// Attachment adds the component T, and the optional callback then sets its fields. The
			// suppressor, for example, is silenced and given a length of 0.15.
			Resources.RegisterPrefab("Attachments/RedDotSight", () => Attachment<WeaponSight>("RedDotSight"));
			Resources.RegisterPrefab("Attachments/Suppressor", () => Attachment<WeaponBarrel>("Suppressor", b => { b.silenceWeapon = true; b.length = 0.15f; }));
			Resources.RegisterPrefab("Attachments/Flashlight", Flashlight);
			Resources.RegisterPrefab("Attachments/VerticalGrip", () => Attachment<WeaponGrip>("VerticalGrip", g => g.verticalRecoilMultiplier = 0.8f));
			Resources.RegisterPrefab("Attachments/Bayonet", () => Attachment<WeaponBayonet>("Bayonet"));

			Resources.RegisterPrefab("Bombs/Bomb", Bomb);
			// Bullet and Arrow share the Projectile builder; only the name decides whether the
			// round sticks to what it hits.
			Resources.RegisterPrefab("Prefabs/Projectiles/Bullet", () => Projectile("Bullet"));
			Resources.RegisterPrefab("Prefabs/Projectiles/Arrow", () => Projectile("Arrow"));
			Resources.RegisterPrefab("Prefabs/Projectiles/Shell", Shell);
			Resources.RegisterPrefab("Equipment/HealStick", HealStick);
			Resources.RegisterPrefab("Prefabs/Projectiles/HealStickProjectile", HealStickProjectile);
		}

		static GameObject Sword()
		{
			GameObject go = Body("Sword", true);
			AncientWeapon sword = go.AddComponent<AncientWeapon>();
			sword.displayName = "Sword";
			sword.type = Weapon.WeaponAnimationType.OneHandMeleeWeapon;
			sword.allowShield = true;
			sword.damage = 50f;
			sword.cutBodyParts = true;
			sword.soundType = AncientWeapon.AudioData.SoundType.Sword;
			return go;
		}

		static GameObject Bow()
		{
			// Traced through Firearm's parameters: 30 rpm, 1 round in the magazine, damage 60,
			// bullet force 60, medieval era.
			ModernWeapon bow = Firearm("Bow", Weapon.WeaponAnimationType.Bow, ModernWeapon.AnimType.Bow, BulletDatabase.Caliber._Arrow, ModernWeapon.Caliber._BowArrow, 30f, 1, 60f, 60f, Unit.UnitEra.Medieval);
			bow.useObjectPool = false;
			// This resolves the Arrow path registered in Register.
			bow.projectilePrefab = Resources.Load<GameObject>("Prefabs/Projectiles/Arrow");
			bow.dontCreateShell = true;
			return bow.gameObject;
		}

		// An automatic rifle of the modern era: a magazine, bullets and shells from the pools, a small sight.
		static GameObject Rifle()
		{
			// 600 rpm, 30 rounds, damage 30, bullet force 300. Both fire modes replace Firearm's
			// semi-only default.
			ModernWeapon rifle = Firearm("Rifle", Weapon.WeaponAnimationType.Rifle, ModernWeapon.AnimType.Rifle, BulletDatabase.Caliber._5_56x45mm, ModernWeapon.Caliber._556mm, 600f, 30, 30f, 300f, Unit.UnitEra.Modern);
			Magazine(rifle);
			rifle.rotType = ModernWeapon.PositionType.RifleDefault;
			rifle.supportedFireModes = new[] { ModernWeapon.Firemode.Auto, ModernWeapon.Firemode.Semi };
			rifle.accuracy = 0.01f;
			rifle.scopeSize = AttachmentDatabase.ScopeSize.Small;
			// The chained assignment sets all four customization flags to true.
			rifle.allowBarrelCustomization = rifle.allowModificationCustomization = rifle.allowGripCustomization = rifle.allowBayonetCustomization = true;
			rifle.ironSight = Part("IronSight", rifle.transform, new Vector3(0f, 0.3f, 0.05f));
			// Both recoil factors are set to 1; the recoil speed of 10 comes from Firearm.
			rifle.recoilSettings.wvr = 1f;
			rifle.recoilSettings.wsr = 1f;
			return rifle.gameObject;
		}

		static GameObject Pistol()
		{
			// 400 rpm, 15 rounds, damage 20, bullet force 250, with the semi-only mode kept from
			// Firearm.
			ModernWeapon pistol = Firearm("Pistol", Weapon.WeaponAnimationType.Pistol, ModernWeapon.AnimType.Pistol, BulletDatabase.Caliber._9x19mm, ModernWeapon.Caliber._9mm, 400f, 15, 20f, 250f, Unit.UnitEra.Modern);
			Magazine(pistol);
			pistol.rotType = ModernWeapon.PositionType.PistolDefault;
			// As with the sword, this lets the pistol be carried together with a shield.
			pistol.allowShield = true;
			pistol.accuracy = 0.02f;
			return pistol.gameObject;
		}

		// The rocket launcher fires its magazine: the rocket, a grenade that explodes on impact.
		static GameObject Rpg()
		{
			// 60 rpm, a single round, damage 300, bullet force 80.
			ModernWeapon rpg = Firearm("RPG", Weapon.WeaponAnimationType.RPG, ModernWeapon.AnimType.RPG, BulletDatabase.Caliber._RPG, ModernWeapon.Caliber._RPG, 60f, 1, 300f, 80f, Unit.UnitEra.Modern);
			rpg.dontCreateShell = true;
			// Magazine returns the child it made as magazinePrefab, so the collider and the
			// Grenade component go onto the magazine itself, which then is the rocket.
			GameObject rocket = Magazine(rpg);
			rocket.AddComponent<CapsuleCollider>();
			Rocket(rocket, 300f);
			return rpg.gameObject;
		}

		// A ModernWeapon with its muzzle and shell port, taking bullets and shells from the pools.
		internal static ModernWeapon Firearm(string name, Weapon.WeaponAnimationType type, ModernWeapon.AnimType animType, BulletDatabase.Caliber caliber, ModernWeapon.Caliber caliberName,
			float rpm, int magazine, float damage, float bulletForce, Unit.UnitEra era)
		{
			GameObject go = Body(name, true);
			ModernWeapon weapon = go.AddComponent<ModernWeapon>();
			weapon.displayName = name;
			weapon.type = type;
			weapon.animType = animType;
			weapon.realCaliber = caliber;
			weapon.caliber = caliberName;
			weapon.rpm = rpm;
			weapon.magazineCapacity = magazine;
			weapon.damage = damage;
			weapon.bulletForce = bulletForce;
			weapon.era = era;
			weapon.supportedFireModes = new[] { ModernWeapon.Firemode.Semi };
			weapon.projectileId = ObjectPoolExSettings.ObjectPoolId.Bullet;
			weapon.shellId = ObjectPoolExSettings.ObjectPoolId.Shell;
			weapon.createShotParticleEffect = false;
			weapon.recoilSettings.speed = 10f;
			weapon.audioData = Resources.Load<WeaponAudioData>(Sounds + "WeaponAudioData");
			// The muzzle sits 0.6 up the local y axis; the shell port sits lower and slightly to
			// the side.
			weapon.bulletSpawnPoint = Part("BulletSpawnPoint", go.transform, new Vector3(0f, 0.6f, 0f)).transform;
			weapon.bulletShellSpawnPoint = Part("ShellSpawnPoint", go.transform, new Vector3(0.03f, 0.2f, 0f)).transform;
			return weapon;
		}

		// The magazine the weapon shows, drops and takes a copy of on reloading.
		static GameObject Magazine(ModernWeapon weapon)
		{
			// The magazine is a child of the weapon at this local offset; Mesh gives it a filter
			// and renderer only, with no physics.
			weapon.magazinePrefab = Part("Magazine", weapon.transform, new Vector3(0f, 0.1f, -0.05f));
			Mesh(weapon.magazinePrefab);
			return weapon.magazinePrefab;
		}

		internal static void Rocket(GameObject go, float damage)
		{
			// Callers such as Grenade and Bomb later fetch this component with GetComponent to
			// change its delay or range, so Rocket must run before they do.
			Grenade rocket = go.AddComponent<Grenade>();
			rocket.impactDamage = damage;
			rocket.impactDamageRange = 5f;
			// An empty array rather than null, so the rocket has no particle effects to spawn.
			rocket.particleSystemPrefabs = new Grenade.ParticleSystemPrefab[0];
			rocket.soundClip = Resources.Load<AudioClip>(Sounds + "Explosion");
			rocket.soundRange = 250f;
			rocket.soundVolume = 1f;
		}

		static GameObject Shield()
		{
			GameObject go = Body("Shield", true);
			// A single material slot, left null.
			go.GetComponent<MeshRenderer>().sharedMaterials = new Material[1];
			go.AddComponent<Shield>();
			return go;
		}

		// A hand grenade: support equipment the unit throws, exploding 3 s after it lands.
		static GameObject Grenade()
		{
			GameObject go = Body("Grenade", true);
			// An impact damage of 100 within Rocket's 5 m range, which the 3 s delay then holds
			// back.
			Rocket(go, 100f);
			go.GetComponent<Grenade>().delay = 3f;
			// The same object is both the exploding Grenade and the throwable support equipment.
			go.AddComponent<SupportEquipment>().type = SupportEquipment.SupportType.Grenade;
			return go;
		}

		static GameObject Medikit()
		{
			GameObject go = Body("Medikit", true);
			go.AddComponent<SupportEquipment>().type = SupportEquipment.SupportType.Kit;
			return go;
		}

		static GameObject Ammokit()
		{
			GameObject go = Body("Ammokit", true);
			Ammokit kit = go.AddComponent<Ammokit>();
			kit.type = SupportEquipment.SupportType.Kit;
			// The ammo kit starts with no items in its content.
			kit.content = new AmmoPile.Item[0];
			kit.getBulletsSounds = new[] { Resources.Load<AudioClip>(Sounds + "GetBullets") };
			return go;
		}

		// Armour with one colour; plates are worn on both limbs (rightArmPosition for the right one).
		static GameObject Armor(IReceivableObjectType type)
		{
			GameObject go = Body(type.ToString(), true);
			Armor armor = go.AddComponent<Armor>();
			armor.canChangeColor = true;
			armor.defaultColors = new[] { new Armor.MaterialProp { color = new Color(0.6f, 0.6f, 0.65f), metallic = 0.8f, smoothness = 0.5f } };
			// Only arm and leg plates take the limb flag; helmets and chest plates do not.
			armor.isArmPlate = type == IReceivableObjectType.ArmPlate || type == IReceivableObjectType.LegPlate;
			// Written as global:: because a bare Armor here would name this class's Armor method,
			// not the type.
			armor.armorClass = global::Armor.ArmorClass.Class3;
			armor.armorHp = 100f;
			armor.type = type;
			return go;
		}

		// A clothing set with one piece worn at its bone, in one colour.
		static GameObject Clothes(string name, ClothingSet.ClothingSetPosition position, Clothing.ClothingBone bone)
		{
			GameObject go = Body(name, false);
			ClothingSet set = go.AddComponent<ClothingSet>();
			set.position = position;
			set.defaultColors = new[] { new Color(0.4f, 0.35f, 0.3f) };
			// The piece sits at the set's origin. Its colour index 0 points at defaultColors[0].
			GameObject piece = Part(name + "Piece", go.transform, Vector3.zero);
			Mesh(piece);
			Clothing clothing = piece.AddComponent<Clothing>();
			clothing.clothingBone = bone;
			clothing.colorIndices = new[] { 0 };
			set.clothes = new[] { clothing };
			return go;
		}

		// A backpack: its piece holds a slot for another weapon and one for the shield.
		static GameObject Backpack()
		{
			GameObject go = Clothes("Backpack", ClothingSet.ClothingSetPosition.Backpack, Clothing.ClothingBone.Middle);
			// clothes[0] is the piece that Clothes created; the backpack component and both slots
			// go on that piece, not on the root.
			Transform piece = go.GetComponent<ClothingSet>().clothes[0].transform;
			Backpack backpack = piece.gameObject.AddComponent<Backpack>();
			backpack.weaponSlots = new[] { Part("WeaponSlot", piece, Vector3.zero).transform };
			backpack.shieldSlot = Part("ShieldSlot", piece, Vector3.zero).transform;
			backpack.ammoSlots = new Backpack.AmmoSlot[0];
			return go;
		}

		static GameObject Attachment<T>(string name, System.Action<T> set = null) where T : Attachment
		{
			GameObject go = Body(name, false);
			T attachment = go.AddComponent<T>();
			set?.Invoke(attachment);
			return go;
		}

		static GameObject Flashlight()
		{
			GameObject go = Attachment<WeaponFlashlight>("Flashlight");
			// The light sits on its own child at the attachment's origin.
			go.GetComponent<WeaponFlashlight>().lightSource = Part("Light", go.transform, Vector3.zero).AddComponent<Light>();
			return go;
		}

		static GameObject Bomb()
		{
			GameObject go = Body("Bomb", true);
			// After Rocket sets 500 damage, the range is widened from 5 m to 15 m.
			Rocket(go, 500f);
			go.GetComponent<Grenade>().impactDamageRange = 15f;
			return go;
		}

		// A round the weapons fire: the projectile the pool hands out (or the bow spawns), flying with its rigidbody, and the
		// sounds of its impacts.
		static GameObject Projectile(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<Rigidbody>();
			go.AddComponent<SphereCollider>();
			go.layer = LayerMask.NameToLayer("Projectile_Collider");
			// The global:: qualifier is needed because a bare Projectile inside this class names
			// the builder method.
			global::Projectile projectile = go.AddComponent<global::Projectile>();
			projectile.stickToHitObject = name == "Arrow";
			AudioEffectCollection impact = new AudioEffectCollection { effects = new[] { Resources.Load<AudioClip>(Sounds + "BulletImpact") } };
			// One collection is shared by all seven impact surface slots, so every surface plays
			// the same impact sound.
			projectile.bodyImpactEffects = projectile.defaultImpactEffects = projectile.metalImpactEffects = projectile.shieldImpactEffects = impact;
			projectile.softArmorImpactEffects = projectile.stoneImpactEffects = projectile.woodImpactEffects = impact;
			return go;
		}

		static GameObject Shell()
		{
			GameObject go = Body("Shell", true);
			go.AddComponent<Shell>();
			return go;
		}

		// A model: mesh and renderer, with a collider and rigidbody where it lies in the world on its own.
		static GameObject Body(string name, bool physical)
		{
			GameObject go = new GameObject(name);
			Mesh(go);
			// Attachments and clothing pass false and get no collider or rigidbody.
			if (physical)
			{
				go.AddComponent<BoxCollider>();
				go.AddComponent<Rigidbody>();
			}
			return go;
		}

		static void Mesh(GameObject go)
		{
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
		}

		/// <summary>
		/// ObjectPrefabs.Child parents the new transform without keeping its world position and
		/// then sets its local position. This wrapper returns the child's GameObject.
		/// </summary>
		static GameObject Part(string name, Transform parent, Vector3 localPosition) => ObjectPrefabs.Child(name, parent, localPosition).gameObject;

		// The healer's heal stick (equipment id 23): an advanced weapon throwing the healing projectile of its pool.
		static GameObject HealStick()
		{
			GameObject go = Body("HealStick", true);
			HealStickWeapon stick = go.AddComponent<HealStickWeapon>();
			stick.displayName = "Heal Stick";
			stick.type = Weapon.WeaponAnimationType.HealStick;
			// The heal stick takes its projectile from the pool rather than from a prefab field.
			stick.projectileId = ObjectPoolExSettings.ObjectPoolId.HealStickProjectile;
			stick.projectileSpawnPos = Part("ProjectileSpawnPoint", go.transform, new Vector3(0f, 0.8f, 0f)).transform;
			stick.effectSoundVolume = 1f;
			stick.effectSoundRange = 30f;
			return go;
		}

		// The heal stick's projectile: flies with its rigidbody and heals what it lands on.
		static GameObject HealStickProjectile()
		{
			// Built without Body, so it gets a collider but no mesh or renderer.
			GameObject go = new GameObject("HealStickProjectile");
			go.AddComponent<Rigidbody>();
			go.AddComponent<SphereCollider>();
			go.AddComponent<HealStickProjectile>();
			return go;
		}
	}
}
