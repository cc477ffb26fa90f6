using System;
using AncientWarfare3.AW3AI;
using UnityEngine;

namespace AncientWarfare3.Host
{
	// The characters the game spawns: the unit templates (ResourceReferences' ut_* fields), the unit creator's characters,
	// the player, the zombie survival's zombie and the banner, axe and ladder the flag bearer, Thrower and ladder carrier
	// carry. Each is one character body (the game's unit components, the armature with the bones the armorizer and the
	// AIs look up) with the AI of its kind. The banner, axe and ladder are the units' own: their equipment entries are
	// hidden from the equipment panels, the editor and airdrops.
	public static class UnitPrefabs
	{
		public static void Register()
		{
			Template("Ancient", go => go.AddComponent<Ancient_AI>());
			Template("Modern", go => go.AddComponent<Modern_AI>());
			Template("Grenade", go => go.AddComponent<Grenade_AI>());
			Template("Healer", go => go.AddComponent<Healer_AI>());
			Template("Ladder", go => go.AddComponent<Ladder_AI>());
			Template("Thrower", go => go.AddComponent<Thrower_AI>());
			Template("Skeleton", go => { Skeleton(go); go.AddComponent<Ancient_AI>(); });
			Template("Advanced", go => go.AddComponent<Advanced_AI>());
			Template("PassiveUnit", go => { go.AddComponent<PassiveUnitController>(); go.AddComponent<AI>(); });

			Custom("AncientAI", go => go.AddComponent<Ancient_AI>());
			Custom("ModernAI", go => go.AddComponent<Modern_AI>());
			Custom("Skeleton_AncientAI", go => { Skeleton(go); go.AddComponent<Ancient_AI>(); });
			Custom("Skeleton_ModernAI", go => { Skeleton(go); go.AddComponent<Modern_AI>(); });
			Custom("ZombieAI", Zombie);
			Custom("ZombieAI_Feral", Zombie);
			Resources.RegisterPrefab("Character/CustomUnits/Character_CustomUnit_ForIconGeneration", () => Character("Character_CustomUnit_ForIconGeneration"));
			Resources.RegisterPrefab("Character/CharacterPrefab", Player);
			Resources.RegisterPrefab("Character/Zombie", () => { GameObject go = Character("Zombie"); Zombie(go); return go; });

			SiegeWeaponPrefabs.Register();
			Resources.RegisterPrefab("Equipment/FlagBearerFlag", Banner);
			Resources.RegisterPrefab("Equipment/ThrowingAxe", ThrowingAxe);
			Resources.RegisterPrefab("Equipment/Ladder", Ladder);
		}

		static void Template(string type, Action<GameObject> ai) =>
			Resources.RegisterPrefab("Character/UnitTemplates/ut_" + type, () => { GameObject go = Character("ut_" + type); ai(go); return go; });

		static void Custom(string kind, Action<GameObject> ai) =>
			Resources.RegisterPrefab("Character/CustomUnits/Character_CustomUnit_" + kind, () =>
			{
				GameObject go = Character("Character_CustomUnit_" + kind);
				go.AddComponent<CustomUnit>();
				ai(go);
				AI unit = go.GetComponent<AI>();
				if (unit.priorityQueue == null)
					unit.priorityQueue = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/Infantry_PriorityQueue");
				return go;
			});

		// A skeleton: its body takes its side's unit material (the unit creator's skeleton mode colours it).
		static void Skeleton(GameObject go)
		{
			JsonUtility.FromJsonOverwrite("{\"isSkeleton\":true}", go.GetComponent<Unit>());
			MaterialChanger colors = go.AddComponent<MaterialChanger>();
			colors.renderers = new Renderer[] { go.GetComponent<CharacterBodyParts>().combinedRenderer };
			colors.blueMaterial = Resources.Load<Material>("Materials/Units/BlueUnit");
			colors.redMaterial = Resources.Load<Material>("Materials/Units/RedUnit");
		}

		// A zombie: of no faction, biting with its mouth when it holds no weapon. Character/Zombie is the one the zombie
		// survival scene's ZombieMode spawns.
		static void Zombie(GameObject go)
		{
			go.GetComponent<Unit>().unitType = Unit.UnitType.None;
			Zombie_AI ai = go.AddComponent<Zombie_AI>();
			Transform head = UnitArmorizer.GetBone(go, "Head_end");
			GameObject mouth = new GameObject("Bite");
			mouth.transform.SetParent(head, false);
			mouth.AddComponent<SphereCollider>().isTrigger = true;
			ai.biteWeapon = mouth.AddComponent<ZombieBiteWeapon>();
			ai.biteWeapon.damage = 25;
			ai.attackDistance = 2;
			ai.priorityQueue = Resources.Load<PriorityQueue>("CustomAssets/PriorityQueues/DefaultZombie_PriorityQueue");
		}

		// The player: the character with the movement controller, the rest places of its carried weapons, what it picks
		// up in reach, the camera's target and its targeting entry for the unit manager, which counts it on its side.
		static GameObject Player()
		{
			GameObject go = Character("CharacterPrefab", true);
			go.GetComponent<Unit>().isPlayer = true;
			go.GetComponent<CharacterHelpComponent>().isPlayer = true;
			go.AddComponent<CharacterController>();
			// The recoil moves the arms (the armour bones) and the hands
			PlayerRecoilAnimation recoil = go.AddComponent<PlayerRecoilAnimation>();
			recoil.leftHand = UnitArmorizer.GetBone(go, "LeftHand");
			recoil.rightHand = UnitArmorizer.GetBone(go, "RightHand");
			go.AddComponent<CharacterInteractionManager>();
			// The fists it strikes with while it holds no weapon
			CharacterUnarmedController unarmed = go.AddComponent<CharacterUnarmedController>();
			unarmed.unarmedWeaponObject = Bone("Fists", UnitArmorizer.GetBone(go, "RightHand_end")).gameObject;
			unarmed.unarmedWeaponObject.AddComponent<BoxCollider>();
			unarmed.unarmedWeaponObject.AddComponent<Rigidbody>();
			unarmed.unarmedWeapon = unarmed.unarmedWeaponObject.AddComponent<AncientWeapon>();
			PlayerHelpComponent rest = go.AddComponent<PlayerHelpComponent>();
			Transform middle = UnitArmorizer.GetBone(go, "Middle");
			rest.primaryWeaponRestTransform = Bone("PrimaryRest", middle);
			rest.secondaryWeaponRestTransform = Bone("SecondaryRest", middle);
			rest.supportRestTransform = Bone("SupportRest", middle);
			rest.shieldRestTransform = Bone("ShieldRest", middle);
			go.AddComponent<CharacterMovementController>();
			Bone("Head", go.transform).gameObject.AddComponent<MeshRenderer>();
			go.AddComponent<CameraTarget>();
			go.AddComponent<PlayerTargeting>();
			return go;
		}

		// The character body: the unit with its movement collider, animator, health, helpers and equipment; the armature
		// (Middle with the head and both arms down to the hands' ends, the legs down to the feet) and the chest and head as body parts;
		// one combined renderer for the body. The computer's units carry the equipment the armorizer gives them; the
		// player's comes from its equipment panel.
		internal static GameObject Character(string name, bool player = false)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<Unit>();
			go.AddComponent<CapsuleCollider>();
			go.AddComponent<Animator>();
			Transform armature = Bone("Armature", go.transform);
			Transform middle = Bone("Middle", armature, 1.2f);
			Transform head = Bone("Head_end", Bone("Head 1", middle, 0.5f), 0.1f);
			Transform leftArm = Bone("LeftArm", middle, 0.4f, -0.3f), rightArm = Bone("RightArm", middle, 0.4f, 0.3f);
			Transform leftHand = Bone("LeftHand_end", Bone("LeftHand", leftArm, -0.3f), -0.3f);
			Transform rightHand = Bone("RightHand_end", Bone("RightHand", rightArm, -0.3f), -0.3f);
			Transform leftLeg = Bone("LegLeft 1", armature, 0.9f, -0.15f), rightLeg = Bone("LegRight 1", armature, 0.9f, 0.15f);
			Bone("FootLeft 1", Bone("Leg2Left 1", leftLeg, -0.45f), -0.4f);
			Bone("FootRight 1", Bone("Leg2Right 1", rightLeg, -0.45f), -0.4f);

			CharacterBodyParts body = go.AddComponent<CharacterBodyParts>();
			middle.gameObject.AddComponent<BoxCollider>();
			head.gameObject.AddComponent<SphereCollider>();
			body.bodyParts = new[] { middle.gameObject.AddComponent<BodyPart>(), head.gameObject.AddComponent<BodyPart>() };
			body.bodyParts[1].damageMultiplier = 2.5f;
			body.middleBone = middle;
			body.combinedRenderer = Bone("Body", go.transform).gameObject.AddComponent<SkinnedMeshRenderer>();
			body.singlePartRenderer = new SkinnedMeshRenderer[0];

			go.AddComponent<HealthComponent>();
			go.AddComponent<CharacterHelpComponent>();
			AnimationHelper hands = go.AddComponent<AnimationHelper>();
			hands.rightHand_end = rightHand;
			hands.leftHand_end = leftHand;
			go.AddComponent<CharacterAnimationHelper>();
			go.AddComponent<CharacterWeaponTracker>();
			CharacterArmorBones bones = go.AddComponent<CharacterArmorBones>();
			bones.head_end = head;
			bones.middle = middle;
			bones.leftArm = leftArm;
			bones.rightArm = rightArm;
			bones.leftLeg = leftLeg;
			bones.rightLeg = rightLeg;
			if (!player)
				go.AddComponent<UnitEquipment>().data = new UnitEquipment.UnitEquipmentData();
			return go;
		}

		static Transform Bone(string name, Transform parent, float up = 0f, float right = 0f) => ObjectPrefabs.Child(name, parent, new Vector3(right, up, 0f));

		// The flag bearer's banner (equipment id 20; a model the arsenal viewer frames): heals the bearer's side around it.
		static GameObject Banner()
		{
			GameObject go = new GameObject("FlagBearerFlag", typeof(MeshFilter), typeof(MeshRenderer));
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			FlagBearerFlag flag = go.AddComponent<FlagBearerFlag>();
			flag.type = Weapon.WeaponAnimationType.FlagBearer;
			flag.radius = 5f;
			flag.hps = 2f;
			return go;
		}

		// The Thrower's axe (equipment id 21): a projectile thrown from the right hand.
		static GameObject ThrowingAxe()
		{
			GameObject go = new GameObject("ThrowingAxe", typeof(MeshFilter), typeof(MeshRenderer));
			go.AddComponent<Rigidbody>();
			go.AddComponent<BoxCollider>();
			Projectile axe = go.AddComponent<Projectile>();
			axe.damage = 40;
			Impacts(axe);
			return go;
		}

		// The ladder carrier's ladder (equipment id 22): the player climbs it where it touches.
		static GameObject Ladder()
		{
			GameObject go = new GameObject("Ladder", typeof(MeshFilter), typeof(MeshRenderer));
			go.AddComponent<BoxCollider>().isTrigger = true;
			go.AddComponent<Ladder>();
			return go;
		}

		// The sounds a projectile plays on what it hits (blank).
		internal static void Impacts(Projectile projectile) =>
			projectile.bodyImpactEffects = projectile.defaultImpactEffects = projectile.metalImpactEffects = projectile.shieldImpactEffects = projectile.softArmorImpactEffects = new AudioEffectCollection { effects = new AudioClip[1] };
	}
}
