/*
 * Builds soldiers, flags, spawners and an end game panel by hand, advances the engine a set number
 * of frames with EngineLoop.Run, and checks health, burning and poison, square formation
 * placement, and how Conquest, King of the Hill and an evacuation battle end. Each test that runs
 * frames starts from EngineLoop.Reset, either directly or through Setup. For a game mode, Battle
 * runs Setup, places the flags and builds the panel through EndPanel. The module is then made,
 * registered on UnitManagerV2.Instance and initialised, and the panel's StartWork comes only after
 * CustomBattleRuntime.SimulateLoaded. The frame counts treat 60 frames as one second, as the King
 * of the Hill timings show.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AncientWarfare3.Tests
{
	// Health as the weapons, GameManager and the game modes use it; the editor's square formations; Conquest and
	// King of the Hill set up as CustomBattleRuntime sets them up, with EndGamePanel deciding the winner.
	public class HealthAndGameModeTests
	{
		/// <summary>
		/// Gives a new object at the given place a Unit of the given side and a HealthComponent;
		/// the tests read the side from the Unit and the health from the returned component.
		/// </summary>
		static HealthComponent Soldier(Unit.UnitType type, Vector3 position)
		{
			GameObject go = new GameObject("Soldier");
			go.transform.position = position;
			go.AddComponent<Unit>().unitType = type;
			return go.AddComponent<HealthComponent>();
		}

		/// <summary>
		/// A one-slot clip array, so the impact effect collections are not empty; the slot itself
		/// is left unset.
		/// </summary>
		static AudioEffectCollection Sounds() => new AudioEffectCollection { effects = new AudioClip[1] };

		[Fact]
		public void HitsScaledByTheBodyPartReachTheHealthDeathIsRaisedOnceAndHealingStopsAtTheMaximum()
		{
			EngineLoop.Reset();
			HealthComponent health = Soldier(Unit.UnitType.Red, Vector3.zero);
			// The head is tagged BodyPart and parented to the soldier, so a hit on its collider
			// counts against that soldier, scaled by its multiplier.
			GameObject head = new GameObject("Head") { tag = "BodyPart" };
			head.transform.SetParent(health.transform, false);
			Collider headCollider = head.AddComponent<SphereCollider>();
			head.AddComponent<BodyPart>().damageMultiplier = 2.5f;
			Collider bodyCollider = health.gameObject.AddComponent<CapsuleCollider>();
			int kills = 0;
			health.onKill += () => kills++;

			CatapultProjectile stone = new GameObject("Stone").AddComponent<CatapultProjectile>();
			stone.damage = 20f;
			stone.bodyImpactEffects = stone.defaultImpactEffects = Sounds();
			// Head hit: 20 damage times 2.5 is 50, so 100 leaves 50; the body collider has no
			// BodyPart and takes the plain 20, leaving 30.
			stone.SendMessage("OnTriggerEnter", headCollider);
			Assert.Equal(50f, health.Health);
			stone.SendMessage("OnTriggerEnter", bodyCollider);
			Assert.Equal(30f, health.Health);

			// Healing stops at the maximum: 30 plus 500 ends at 100.
			health.Heal(500f);
			Assert.Equal(100f, health.Health);

			// AddDamage returns false for the killing blow; later damage, a head hit on the dead
			// soldier, ForceKill and healing neither raise onKill again nor bring the health back
			// above zero.
			Assert.False(health.AddDamage(100f));
			Assert.Equal(1, kills);
			Assert.False(health.AddDamage(10f));
			stone.SendMessage("OnTriggerEnter", headCollider);
			health.ForceKill();
			health.Heal(500f);
			Assert.Equal(1, kills);
			Assert.True(health.Health <= 0f);
		}

		[Fact]
		public void GameManagerBurnsAndPoisonsEveryLivingUnitEachFrame()
		{
			EngineLoop.Reset();
			// A GameManager in the scene applies fire and poison to each living HealthComponent
			// every frame.
			new GameObject("GameManager").AddComponent<GameManager>().debugShowCursor = true;
			HealthComponent poisoned = Soldier(Unit.UnitType.Blue, Vector3.zero);
			poisoned.Poison = 10f;
			// Two flames, 3 and then 1; after one second (60 frames) all of the flame is gone.
			poisoned.AddFlame(3f);
			poisoned.AddFlame(1f);
			HealthComponent burning = Soldier(Unit.UnitType.Red, Vector3.zero);
			// With 2 health left, the burn and poison kill it within the second; onKill fires once
			// and both effects are cleared to zero on death.
			burning.AddDamage(98f);
			burning.Poison = 5f;
			burning.AddFlame(10f);
			int kills = 0;
			burning.onKill += () => kills++;

			EngineLoop.Run(60);
			Assert.True(poisoned.Flame <= 0f);
			// The poison of 10 wears down to between 7 and 8 in one second.
			Assert.InRange(poisoned.Poison, 7f, 8f);
			// Everything the poison and fire lost went into damage; the fire burns 5 per second
			Assert.InRange(100f - poisoned.Health - (10f - poisoned.Poison), 3f, 3.1f);

			Assert.Equal(1, kills);
			Assert.Equal(0f, burning.Flame);
			Assert.Equal(0f, burning.Poison);
		}

		[Fact]
		public void SquareFormationsGiveTheEditorOneSeparatePlacePerUnit()
		{
			Vector3 right = Quaternion.Euler(0f, 30f, 0f) * Vector3.right;
			Vector3 forward = Quaternion.Euler(0f, 30f, 0f) * Vector3.forward;
			foreach (IFormation formation in new IFormation[] { new Formation_Square_Filled(), new Formation_Square_Empty() })
			{
				// Every amount from 1 to 50 is tried in both shapes, with the last flag switched
				// on for even amounts, and the grid turned 30 degrees about the vertical axis.
				for (int amount = 1; amount <= 50; amount++)
				{
					Vector3[] positions = formation.GetPositions(new Vector3(10f, 2f, 5f), right, forward, amount, 1.5f, amount % 2 == 0, out Vector3[] rotations);
					Assert.Equal(amount, positions.Length);
					Assert.Equal(amount, rotations.Length);
					for (int i = 0; i < amount; i++)
					{
						// Units stay at the centre's height of 2, and no two are closer than the
						// 1.5 spacing passed in.
						Assert.Equal(2f, positions[i].y, 3);
						for (int j = 0; j < i; j++)
							Assert.True(Vector3.Distance(positions[i], positions[j]) >= 1.5f, formation.GetType().Name + " places units " + i + " and " + j + " of " + amount + " together");
					}
				}
			}
		}

		// The scene objects CustomBattleRuntime holds for a game mode: the unit manager, the end game panel, the flags
		// from the "Prefabs/Flag" prefab, and the unit database that GamemodeModule spawns from.
		static EndGamePanel Battle(int gameMode, bool captureAllToWin, List<GameObject> flags, params (Vector3 position, Unit.UnitType start)[] flagSettings)
		{
			// Setup comes first because the flag prefab, the unit manager and the loaded databases
			// are used by the flags and by the module made afterwards.
			Setup();
			foreach (var settings in flagSettings)
			{
				GameObject flag = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Flag"));
				flag.transform.position = settings.position;
				flag.GetComponent<Flag>().owner = settings.start;
				// The starting state matches the owner: 1 for Blue, -1 for Red and 0 for no owner,
				// the same scale the capture moves along.
				flag.GetComponent<Flag>().captureState = settings.start == Unit.UnitType.Blue ? 1 : settings.start == Unit.UnitType.Red ? -1 : 0;
				flags.Add(flag);
			}
			return EndPanel(gameMode, captureAllToWin, flags);
		}

		static void Setup()
		{
			// Reset comes before anything is made, and the shipped content is registered before
			// the databases are loaded from Resources.
			EngineLoop.Reset();
			GameManager.SimulateCustomBattleRuntime();
			AncientWarfare3.Host.Program.Register(); //the shipped flag and units
			GameManager.unitDatabase = Resources.Load<UnitDatabase>("CustomAssets/UnitDatabase");
			GameManager.equipmentDatabase = Resources.Load<EquipmentDatabase>("CustomAssets/EquipmentDatabase");
			new GameObject("UnitManager").AddComponent<UnitManagerV2>();
			// GameManager's Steam object, not signed in: EndGamePanel keeps the stats through it
			GameObject steam = new GameObject("SteamManager");
			steam.AddComponent<SteamManager>();
			steam.AddComponent<SteamAchievements>();
		}

		static EndGamePanel EndPanel(int gameMode, bool captureAllToWin, List<GameObject> flags, Unit player = null, List<Unit> hostages = null)
		{
			// Every reference the panel fills in at the end (background, its text, the end menu,
			// an empty button list) is set before Init, which takes the game mode, flags, capture
			// rule, player and hostages.
			GameObject canvas = new GameObject("EndGamePanel");
			canvas.AddComponent<Canvas>();
			EndGamePanel panel = canvas.AddComponent<EndGamePanel>();
			panel.background = new GameObject("Background");
			panel.background.AddComponent<Image>();
			panel.backgroundText = new GameObject("Text").AddComponent<Text>();
			panel.endMenu = new GameObject("EndMenu");
			panel.endMenuButtons = new Button[0];
			panel.Init(player, false, gameMode, null, flags, captureAllToWin, null, hostages, null, new global::Tuple<string, Sprite, System.Action, bool>[0]);
			return panel;
		}

		static ConquestModule Conquest(List<GameObject> flags, int tickets, int blue, int red)
		{
			// Each entry asks for the given number of units of one side; the blue and red counts
			// are the only difference between the two entries.
			var units = new List<global::Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>>
			{
				new global::Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>(1, Unit.UnitType.Blue, blue, null),
				new global::Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>(1, Unit.UnitType.Red, red, null)
			};
			// The red unit is expected at the first point passed, (0, 0, 300); both sides start
			// with the same ticket count, and the module watches the flags passed in.
			ConquestModule module = new ConquestModule(units, 7, new[] { new Vector3(0f, 0f, 300f) }, new[] { new Vector3(0f, 0f, -300f) }, null, null, tickets, flags.Select(f => f.GetComponent<Flag>()).ToList());
			UnitManagerV2.Instance.ConquestModule = module;
			UnitManagerV2.Instance.gameType = UnitManagerV2.GameType.Conquest;
			module.Init(new EquipmentPanel.EquipmentPanelData(-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false, -1, -1));
			CustomBattleRuntime.SimulateLoaded();
			EndGamePanel.Instance.StartWork();
			return module;
		}

		/// <summary>
		/// Finds every Unit of the side in the scene and returns their HealthComponents in the
		/// order FindObjectsOfType gives.
		/// </summary>
		static HealthComponent[] Side(Unit.UnitType type) =>
			Object.FindObjectsOfType<Unit>().Where(u => u.unitType == type).Select(u => u.GetComponent<HealthComponent>()).ToArray();

		[Fact]
		public void ConquestRespawnsCostTicketsAndTheSideOutOfTicketsLoses()
		{
			List<GameObject> flags = new List<GameObject>();
			EndGamePanel panel = Battle(2, false, flags, (new Vector3(0f, 0f, 0f), Unit.UnitType.None));
			ConquestModule module = Conquest(flags, 2, 1, 1);
			Assert.Single(Side(Unit.UnitType.Blue));
			Assert.Equal(new Vector3(0f, 0f, 300f), Side(Unit.UnitType.Red)[0].transform.position);
			// No deaths yet, so ten frames cost no tickets.
			EngineLoop.Run(10);
			Assert.Equal(2, module.BlueTickets);
			Assert.Equal(2, module.RedTickets);

			Object.Destroy(Side(Unit.UnitType.Red)[0].gameObject);
			// The destroyed red unit is respawned only after more than 300 frames and within 430,
			// costing Red one ticket; Blue's tickets are untouched.
			EngineLoop.Run(300);
			Assert.Equal(2, module.RedTickets);
			EngineLoop.Run(130);
			Assert.Equal(1, module.RedTickets);
			Assert.Equal(2, module.BlueTickets);
			Assert.Single(Side(Unit.UnitType.Red));
			Assert.False(panel.Ended);

			Object.Destroy(Side(Unit.UnitType.Red)[0].gameObject);
			// The second respawn spends Red's last ticket, and at zero the panel ends the game for
			// Blue.
			EngineLoop.Run(430);
			Assert.Equal(0, module.RedTickets);
			Assert.True(panel.Ended);
			Assert.Equal("Blue Victory!", panel.backgroundText.text);
		}

		[Fact]
		public void FlagsGoToTheSideWithMoreLivingUnitsInRangeAndCapturingAllWins()
		{
			List<GameObject> flags = new List<GameObject>();
			EndGamePanel panel = Battle(2, true, flags, (new Vector3(0f, 0f, 0f), Unit.UnitType.None), (new Vector3(100f, 0f, 0f), Unit.UnitType.Red));
			ConquestModule module = Conquest(flags, 10, 2, 2);
			Flag a = flags[0].GetComponent<Flag>(), b = flags[1].GetComponent<Flag>();
			HealthComponent[] blue = Side(Unit.UnitType.Blue), red = Side(Unit.UnitType.Red);

			// The units walk to the targets the module gives them: the nearest flag their side does not own
			Vector3 target = module.GetTargetPoint(Unit.UnitType.Blue, 0, blue[0].transform.position);
			Assert.Equal(a.transform.position, target);
			// Both blue units stand just right of flag a; 150 frames take its state from 0 to
			// about 0.5, still short of capture.
			foreach (HealthComponent unit in blue) unit.transform.position = target + Vector3.right;
			EngineLoop.Run(150);
			Assert.InRange(a.captureState, 0.45f, 0.55f);
			Assert.Equal(Unit.UnitType.None, a.owner);

			// Contested: as many red as blue in range, the state stays
			foreach (HealthComponent unit in red) unit.transform.position = a.transform.position + Vector3.forward * 10f;
			// With two red against two blue in range, the state holds to four decimals for 120
			// frames.
			float contested = a.captureState;
			EngineLoop.Run(120);
			Assert.Equal(contested, a.captureState, 4);

			// The red units fall back to their own flag and the blue ones finish taking the first
			foreach (HealthComponent unit in red) unit.transform.position = b.transform.position;
			// Alone again, the blue units carry a to Blue; with b still Red the game goes on, and
			// Blue's next target becomes b.
			EngineLoop.Run(160);
			Assert.Equal(Unit.UnitType.Blue, a.owner);
			Assert.Equal(Unit.UnitType.Red, b.owner);
			Assert.False(panel.Ended);
			Assert.Equal(b.transform.position, module.GetTargetPoint(Unit.UnitType.Blue, 0, a.transform.position));

			// Dead units hold nothing: one blue unit takes the red flag from two fallen red ones, which is neutral
			// once the state passes zero, and Blue wins holding every flag
			foreach (HealthComponent unit in red) unit.AddDamage(1000f);
			blue[0].transform.position = b.transform.position;
			// One blue unit against the dead red units moves b from -1 past zero in 610 frames,
			// making it neutral, and up to Blue in 610 more; with both flags Blue's and
			// captureAllToWin set, the panel ends.
			EngineLoop.Run(610);
			Assert.Equal(Unit.UnitType.None, b.owner);
			Assert.False(panel.Ended);
			EngineLoop.Run(610);
			Assert.Equal(Unit.UnitType.Blue, b.owner);
			Assert.True(panel.Ended);
			Assert.Equal("Blue Victory!", panel.backgroundText.text);
		}

		[Fact]
		public void KingOfTheHillCountsDownTheTimeOfTheSideHoldingTheFlag()
		{
			List<GameObject> flags = new List<GameObject>();
			EndGamePanel panel = Battle(3, false, flags, (new Vector3(0f, 0f, 0f), Unit.UnitType.Red));
			// No units and no spawn points; each side has 2 seconds of hold time, and the single
			// flag starts as Red's.
			KingOfTheHillModule module = new KingOfTheHillModule(new List<global::Tuple<int, Unit.UnitType, int, CustomUnitCreator.CustomUnitData>>(), 7, new Vector3[0], new Vector3[0], null, null, 2f, flags[0].GetComponent<Flag>());
			UnitManagerV2.Instance.KingOfTheHillModule = module;
			UnitManagerV2.Instance.gameType = UnitManagerV2.GameType.KingOfTheHill;
			module.Init(new EquipmentPanel.EquipmentPanelData(-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false, -1, -1));
			CustomBattleRuntime.SimulateLoaded();
			panel.StartWork();
			// the player's HUD, as the runtime adds it: its King of the Hill part shows both sides' time
			HUD hud = Object.Instantiate(Resources.Load<GameObject>("Prefabs/HUD")).GetComponent<HUD>();

			// 60 frames held by Red take its time from 2 to about 1; Blue's stays at 2, and the
			// HUD shows both in whole seconds.
			EngineLoop.Run(60);
			Assert.InRange(module.RedTimeLeft, 0.95f, 1.05f);
			Assert.Equal(2f, module.BlueTimeLeft);
			Assert.Equal(("2s", "1s"), (hud.kothHUD.blueText.text, hud.kothHUD.redText.text));
			Assert.False(panel.Ended);
			// 70 more frames run Red's time out, and the side holding the flag wins.
			EngineLoop.Run(70);
			Assert.True(panel.Ended);
			Assert.Equal("Red Victory!", panel.backgroundText.text);
		}

		// An evacuation battle with the player and two hostages as CustomBattleRuntime sets them up (from "Prefabs/HostageUnit",
		// in their clothes): it goes on while one lives and is lost once both are killed.
		[Fact]
		public void KillingBothHostagesEndsTheEvacuationBattle()
		{
			Setup();
			// The player only needs to be a Unit here.
			Unit player = new GameObject("Player").AddComponent<Unit>();
			List<Unit> hostages = new List<Unit>();
			for (int i = 0; i < 2; i++)
			{
				GameObject hostage = (GameObject)Object.Instantiate(Resources.Load("Prefabs/HostageUnit"));
				hostage.transform.position = new Vector3(i * 3f, 0f, 20f);
				hostage.GetComponent<Hostage>().ChangeVisuals(CustomBattleData.CustomBattleObject.HostageData.HostageType.Naked);
				hostages.Add(hostage.GetComponent<Unit>());
			}
			// Game mode 6 with no flags; the panel gets the player and both hostages.
			EndGamePanel panel = EndPanel(6, false, null, player, hostages);
			CustomBattleRuntime.SimulateLoaded();
			panel.StartWork();

			// One dead hostage of two leaves the battle running after 30 frames; the second death
			// ends it with the failure message.
			hostages[0].GetComponent<HealthComponent>().AddDamage(1000f);
			EngineLoop.Run(30);
			Assert.False(panel.Ended);
			hostages[1].GetComponent<HealthComponent>().AddDamage(1000f);
			EngineLoop.Run(30);
			Assert.True(panel.Ended);
			Assert.Equal("You failed! All hostages got killed!", panel.backgroundText.text);
		}
	}
}
