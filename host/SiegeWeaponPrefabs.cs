using System;
using UnityEngine;

namespace AncientWarfare3.Host
{
	// The siege weapons the equipment panel and the unit equipment deploy (EquipmentPanel.GetSiegeWeapon: a weapon
	// with the place its control unit stands at, its health and the parts its script turns and loads) and the horse
	// and elephant a unit rides (GameManager.HorsePrefab, ElephantPrefab).
	public static class SiegeWeaponPrefabs
	{
		public static void Register()
		{
			Resources.RegisterPrefab("SiegeWeapons/Projectiles/Stone", Stone);
			Resources.RegisterPrefab("SiegeWeapons/Projectiles/FireArrow", FireArrow);
			Siege<Catapult>("CatapultPrefab", Catapult);
			Siege<Ballista>("BallistaPrefab", Ballista);
			Siege<Ballista>("MovingBallistaPrefab", Ballista);
			Siege<Hwacha>("HwachaPrefab", s => { s.projectile = Resources.Load<GameObject>("SiegeWeapons/Projectiles/FireArrow"); s.bulletSpawnPoints = new[] { Part("Spawn1", s), Part("Spawn2", s) }; s.mainCollider = s.GetComponent<Collider>(); });
			foreach (string mortar in new[] { "MortarPrefab", "BallSiegeWeaponPrefab", "ModernMortarPrefab", "ModernFlameMortarPrefab" })
				Siege<Mortar>(mortar, s => { s.projectilePrefab = StoneShot; s.projectileSpawnPoint = Part("ProjectileSpawnPoint", s); });
			foreach (string cannon in new[] { "SiegeCannonPrefab", "SiegeCannonScatterPrefab" })
				Siege<SiegeCannon>(cannon, s => { s.projectilePrefab = StoneShot; s.projectileScatters = new GameObject[0]; s.projectileSpawnPoint = Part("ProjectileSpawnPoint", s); });
			foreach (string shield in new[] { "SiegeShieldPrefab", "BatteringRamPrefab" })
				Siege<SiegeShield>(shield, s => { Transform board = Part("Board", s); board.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh(); board.gameObject.AddComponent<MeshRenderer>(); board.gameObject.AddComponent<Rigidbody>(); s._parts = new[] { board.gameObject }; });
			foreach (string gun in new[] { "StaticHMGPrefab", "StaticHMG_NoShield_Prefab", "GatlingGunPrefab", "FutureHMGPrefab" })
				Siege<GatlingGun>(gun, s => { s.horizontalMechanic = Part("Horizontal", s); s.verticalMechanic = Part("Vertical", s); s.modernWeapon = Gun(s.verticalMechanic); });
			Siege<FlakCannon>("Flak88mmPrefab", s => { s.hTransform = Part("Horizontal", s); s.vTransform = Part("Vertical", s); s.weapon = Gun(s.vTransform); s.cannonAnimation = s.gameObject.AddComponent<Animation>(); });

			Resources.RegisterPrefab("Animals/HorsePrefab", () => Animal<Horse>("Horse"));
			Resources.RegisterPrefab("Animals/ElephantPrefab", () => Animal<Elephant>("Elephant"));
		}

		static void Siege<T>(string name, Action<T> parts) where T : SiegeWeapon =>
			Resources.RegisterPrefab("SiegeWeapons/" + name, () =>
			{
				GameObject go = new GameObject(name);
				go.AddComponent<CapsuleCollider>();
				go.AddComponent<HealthComponent>();
				T siege = go.AddComponent<T>();
				siege.unitSpawnPos = Part("UnitSpawnPos", siege);
				siege.unitSpawnPos.localPosition = new Vector3(0, 0, -1.5f);
				siege.unitRotationTransform = go.transform;
				siege.timerRange = new Vector2(4, 6);
				siege.parts = new Collider[0];
				parts(siege);
				return go;
			});

		static void Ballista(Ballista s)
		{
			s.horizontalMechanic = Part("Horizontal", s);
			s.projectile = Resources.Load<GameObject>("Prefabs/Projectiles/Arrow");
			s.projectileSpawnPoint = Part("ProjectileSpawnPoint", s.horizontalMechanic);
			s.mainCollider = s.GetComponent<Collider>();
		}

		static Transform Part(string name, Component parent) => ObjectPrefabs.Child(name, parent.transform, Vector3.zero);

		// The gun a machine gun or flak cannon fires: the shipped rifle.
		internal static ModernWeapon Gun(Transform mount) => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Equipment/Rifle"), mount).GetComponent<ModernWeapon>();

		static GameObject StoneShot => Resources.Load<GameObject>("SiegeWeapons/Projectiles/Stone");

		// A stone, ball or shell: flies with its rigidbody and hurts what it lands on.
		static GameObject Stone()
		{
			GameObject go = new GameObject("Stone");
			go.AddComponent<Rigidbody>();
			go.AddComponent<SphereCollider>();
			CatapultProjectile stone = go.AddComponent<CatapultProjectile>();
			stone.damage = 100;
			stone.bodyImpactEffects = stone.defaultImpactEffects = new AudioEffectCollection { effects = new AudioClip[1] };
			return go;
		}

		// The Hwacha's fire arrow: a projectile turned along its flight.
		static GameObject FireArrow()
		{
			GameObject go = new GameObject("FireArrow");
			go.AddComponent<Rigidbody>();
			go.AddComponent<CapsuleCollider>();
			Projectile arrow = go.AddComponent<Projectile>();
			arrow.damage = 60;
			UnitPrefabs.Impacts(arrow);
			go.AddComponent<LookAtVelocity>();
			return go;
		}

		// A mount: its saddle where the rider sits, health and the renderer coloured by the rider's side.
		static GameObject Animal<T>(string name) where T : Animal
		{
			GameObject go = new GameObject(name) { tag = "Animal" };
			go.AddComponent<Unit>().unitType = Unit.UnitType.None;
			go.AddComponent<CapsuleCollider>();
			go.AddComponent<Animator>();
			go.AddComponent<HealthComponent>();
			T animal = go.AddComponent<T>();
			animal.riderPos = new GameObject("RiderPos").transform;
			animal.riderPos.SetParent(go.transform, false);
			animal.riderPos.localPosition = new Vector3(0, 1.6f, 0);
			animal.factionRenderers = new Renderer[] { go.AddComponent<MeshRenderer>() };
			return go;
		}

		// The catapult: its arm, whose throwing animation's event (CatapultMechanics) lets the stone in its bucket go.
		static void Catapult(Catapult s)
		{
			s.projectile = StoneShot;
			s.mechanics = Part("Mechanics", s);
			s.mechanics.gameObject.AddComponent<Animation>();
			s.mechanics.gameObject.AddComponent<CatapultMechanics>();
			s.projectileSpawnPoint = Part("ProjectileSpawnPoint", s.mechanics);
			s.mainCollider = s.GetComponent<Collider>();
		}
	}
}
