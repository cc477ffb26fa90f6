using System;
using System.Collections.Generic;
using System.Threading;
using AncientWarfare3.AW3AI;
using UnityEngine;
using Xunit;

namespace AncientWarfare3.Tests
{
	// The least battle: flat ground with its land navigation, the unit manager and melee units built as their prefabs hold
	// them (unit, health, body parts, animator, help and animation helpers, Ancient_AI, a sword in hand). The player loop
	// runs; the manager's worker thread chooses the targets.
	public class UnitAITests
	{
		/// <summary>
		/// A (cells+1)² grid of vertices 1 m apart at height 0.
		/// </summary>
		static void FlatGround(int cells)
		{
			var verts = new List<Vector3>();
			for (int x = 0; x <= cells; x++)
				for (int z = 0; z <= cells; z++)
					verts.Add(new Vector3(x, 0, z));
			// The manager comes first: the steps below reach it through its Instance.
			new GameObject("LandMovementSystemManager").AddComponent<LandMovementSystemManager>();
			var generation = LandMovementSystemGenerator.GenerateNavigationData(LandMovementSystemLayer.Unit, 1f, new TerrainHeightmap(verts, cells), cells * 3);
			// Generation is an iterator, run here to its end. Its last Current holds the finished
			// data.
			while (generation.MoveNext()) { }
			LandMovementSystemManager.Instance.AddData(LandMovementSystemLayer.Unit, generation.Current.data);
			// Areas are made after the data has been added.
			LandMovementSystemManager.Instance.CreateAreas(LandMovementSystemLayer.Unit);
		}

		/// <summary>
		/// Units are built in their prefabs' order. All soldiers share the sword, ranges and
		/// priorities.
		/// </summary>
		static Ancient_AI Soldier(Unit.UnitType side, Vector3 position, float yaw, AI.UnitBehaviour behaviour = AI.UnitBehaviour.Default)
		{
			GameObject go = new GameObject(side.ToString());
			go.transform.position = position;
			go.transform.rotation = Quaternion.Euler(0, yaw, 0);
			go.AddComponent<Unit>().unitType = side;
			go.AddComponent<CapsuleCollider>();
			go.AddComponent<Animator>();
			CharacterHelpComponent help = go.AddComponent<CharacterHelpComponent>();
			go.AddComponent<AnimationHelper>();
			go.AddComponent<CharacterBodyParts>();
			go.AddComponent<HealthComponent>();
			go.AddComponent<CharacterAnimationHelper>();

			GameObject sword = new GameObject("Sword");
			sword.transform.SetParent(go.transform, false);
			sword.AddComponent<Rigidbody>();
			sword.AddComponent<BoxCollider>();
			AncientWeapon weapon = sword.AddComponent<AncientWeapon>();
			// 60 damage a stroke. The test below expects health 40 after one hit and at most 0
			// after two.
			weapon.damage = 60;
			weapon.ownerType = side;
			weapon.lastOwner = go.transform;
			help.currentAncientWeapon = weapon;

			Ancient_AI ai = go.AddComponent<Ancient_AI>();
			ai.behaviour = behaviour;
			// Each soldier gets its own queue instance, so changing one unit's priorities leaves
			// the others alone.
			ai.priorityQueue = ScriptableObject.CreateInstance<PriorityQueue>();
			// By default a soldier looks only for units on the ground within its follow range.
			ai.priorityQueue.priorities = new[] { TClassification.Units_On_Ground_In_Follow_Range };
			ai.followDistance = 30;
			ai.attackDistance = 2;
			return ai;
		}

		// As CustomBattleRuntime starts a battle: the units are added, then the manager's worker starts.
		static UnitManagerV2 Battle(params AI[] units)
		{
			// The weapon sound table is static. Each battle sets five fresh entries.
			GameManager.ancientWeaponSoundData = new GameManager.AncientWeaponSoundData[5];
			for (int i = 0; i < 5; i++) GameManager.ancientWeaponSoundData[i] = new GameManager.AncientWeaponSoundData();
			UnitManagerV2 manager = new GameObject("UnitManager").AddComponent<UnitManagerV2>();
			// All units are added before the worker starts, the order the runtime uses.
			foreach (AI ai in units) manager.AddUnit(ai.GetComponent<Unit>());
			manager.StartWork();
			return manager;
		}

		// Frames until the condition holds, giving the manager's worker thread real time between frames.
		internal static bool RunUntil(Func<bool> condition, int maxFrames = 3000)
		{
			// The condition is checked before each frame and once more after the last. 3000 frames
			// is 50 s at 60 a second.
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				EngineLoop.RunFrame();
				// The pause lets the manager's worker thread choose targets between frames.
				Thread.Sleep(1);
			}
			return condition();
		}

		// Frames during which the condition never holds.
		static bool Never(Func<bool> condition, int frames)
		{
			// The condition is checked only after each frame, never before the first.
			for (int i = 0; i < frames; i++)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(1);
				if (condition()) return false;
			}
			return true;
		}

		static AncientWeapon Sword(AI ai) => ai.GetComponent<CharacterHelpComponent>().currentAncientWeapon;

		// Stands in for the physics engine: the swinging blade touches the other unit's body.
		internal static void Contact(AncientWeapon weapon, AI other)
		{
			// ContactPoint is a struct. Boxing it lets reflection set its properties on one copy,
			// which is then unboxed into the array.
			object contact = new ContactPoint();
			SetProperty(contact, "thisCollider", weapon.GetComponent<Collider>());
			SetProperty(contact, "otherCollider", other.GetComponent<Collider>());
			// Collision has no public constructor, so it is created through reflection with
			// nonPublic set.
			Collision collision = (Collision)Activator.CreateInstance(typeof(Collision), true);
			SetProperty(collision, "collider", other.GetComponent<Collider>());
			SetProperty(collision, "contacts", new[] { (ContactPoint)contact });
			// SendMessage reaches OnCollisionEnter on every component of the sword's object.
			weapon.SendMessage("OnCollisionEnter", collision);
		}

		static void SetProperty(object target, string name, object value) =>
			target.GetType().GetProperty(name).SetValue(target, value);

		[Fact]
		public void TwoSoldiersFindEachOtherCloseInAndFightUntilOneFalls()
		{
			EngineLoop.Reset();
			FlatGround(10);
			Ancient_AI blue = Soldier(Unit.UnitType.Blue, new Vector3(10, 0, 5), 0);
			// The two soldiers are 15 m apart, within the 30 m follow range and beyond the 2 m
			// attack range.
			Ancient_AI red = Soldier(Unit.UnitType.Red, new Vector3(10, 0, 20), 180);
			HealthComponent redHealth = red.GetComponent<HealthComponent>();
			Transform redBody = red.transform;
			AncientWeapon blueSword = Sword(blue), redSword = Sword(red);
			Battle(blue, red);

			Assert.True(RunUntil(() => blue.Target == red.Unit && red.Target == blue.Unit));
			Assert.True(RunUntil(() => blueSword.allowDamage));
			float distance = Vector3.Distance(blue.transform.position, red.transform.position);
			Assert.True(distance <= blue.attackDistance, "attacked from " + distance);
			// Both moved toward each other: blue from z 5, red from z 20.
			Assert.True(blue.transform.position.z > 6 && red.transform.position.z < 19, "both walked");

			Contact(blueSword, red);
			// One 60-damage stroke leaves 40.
			Assert.Equal(40, redHealth.Health);
			// The next stroke, not the same one again.
			Assert.True(RunUntil(() => !blueSword.allowDamage));
			Assert.True(RunUntil(() => blueSword.allowDamage && !blueSword.deactivated));
			Contact(blueSword, red);
			Assert.True(redHealth.Health <= 0);

			// The fallen one neither walks nor strikes; the winner lets go of it and stops striking.
			Vector3 fallen = redBody.position;
			Assert.True(RunUntil(() => blue.Target == null));
			// Another 50 frames before checking that no stroke begins over the next 180 frames (3
			// s).
			EngineLoop.Run(50);
			Assert.True(Never(() => blueSword.allowDamage || redSword.allowDamage, 180));
			Assert.Equal(fallen, redBody.position);
		}

		// Guard (the battle's "stay at their position, attack units in the attack range"): it takes the enemy in its
		// follow range as its target but only turns on it, striking once the enemy has come within reach.
		[Fact]
		public void GuardHoldsItsGroundAndStrikesOnlyWhatComesWithinReach()
		{
			EngineLoop.Reset();
			FlatGround(10);
			Ancient_AI guard = Soldier(Unit.UnitType.Blue, new Vector3(10, 0, 5), 0, AI.UnitBehaviour.Guard);
			Ancient_AI red = Soldier(Unit.UnitType.Red, new Vector3(10, 0, 20), 180);
			Vector3 post = guard.transform.position;
			Battle(guard, red);

			Assert.True(RunUntil(() => guard.Target == red.Unit));
			Assert.True(RunUntil(() => Sword(guard).allowDamage));
			Assert.True(Vector3.Distance(post, red.transform.position) <= guard.attackDistance);
			// The guard has not moved from its post.
			Assert.Equal(post, guard.transform.position);
		}

		// Patrol: with no enemy in its follow range the unit walks its waypoints there and back; neither it nor a guard
		// goes after an enemy beyond the follow range, though their priority queues search far range too.
		[Fact]
		public void PatrolWalksItsWaypointsAndLeavesEnemiesBeyondItsFollowRangeAlone()
		{
			EngineLoop.Reset();
			FlatGround(10);
			Ancient_AI patrol = Soldier(Unit.UnitType.Blue, new Vector3(5, 0, 5), 0, AI.UnitBehaviour.Patrol);
			patrol.waypoints = new[] { new Vector3(5, 0, 5), new Vector3(5, 0, 15) };
			// The guard starts about 28 m from the patrol's start and about 22 m from its far
			// waypoint. Both are beyond the 10 m follow range set below.
			Ancient_AI guard = Soldier(Unit.UnitType.Red, new Vector3(25, 0, 25), 180, AI.UnitBehaviour.Guard);
			foreach (AI ai in new AI[] { patrol, guard })
			{
				ai.followDistance = 10;
				ai.priorityQueue.priorities = new[] { TClassification.Units_On_Ground_In_Follow_Range, TClassification.Units_On_Ground_In_Far_Range };
			}
			Vector3 post = guard.transform.position;
			Battle(patrol, guard);

			// Within 2 m of the far waypoint and then of the first one: there and back.
			Assert.True(RunUntil(() => Vector3.Distance(patrol.transform.position, patrol.waypoints[1]) < 2f));
			Assert.True(RunUntil(() => Vector3.Distance(patrol.transform.position, patrol.waypoints[0]) < 2f));
			Assert.Null(patrol.Target);
			Assert.Null(guard.Target);
			Assert.Equal(post, guard.transform.position);
		}

		// A rider on the shipped horse (seated as the armorizer seats him): the horse carries him at his target and swerves
		// for the ride-by once close; when the target gets away before the strike, the horse takes up the chase again.
		[Fact]
		public void HorseFollowsItsRiderAgainWhenTheTargetGetsAwayBeforeTheRideBy()
		{
			EngineLoop.Reset();
			// Registers the shipped assets, the horse prefab among them.
			AncientWarfare3.Host.Program.Register(); //the shipped horse
			// Larger ground, room for the horse's ride-by.
			FlatGround(40);
			Ancient_AI rider = Soldier(Unit.UnitType.Blue, new Vector3(20, 0, 5), 0);
			Horse horse = UnityEngine.Object.Instantiate(GameManager.HorsePrefab).GetComponent<Horse>();
			horse.transform.position = rider.transform.position;
			horse.SetRider(rider.Unit);
			Ancient_AI red = Soldier(Unit.UnitType.Red, new Vector3(20, 0, 20), 180, AI.UnitBehaviour.Guard);
			Battle(rider, red);

			Assert.True(RunUntil(() => rider.Target == red.Unit && Vector3.Distance(horse.transform.position, red.transform.position) < 5f));
			// The guard is moved 15 m further away. The horse must close in on it again.
			red.GetComponent<LandMovementAgent>().Warp(new Vector3(20, 0, 35));
			Assert.True(RunUntil(() => Vector3.Distance(horse.transform.position, red.transform.position) < horse.attackModeDistance));
		}
	}
}
