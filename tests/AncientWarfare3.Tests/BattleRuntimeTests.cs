using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AncientWarfare3.Host;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AncientWarfare3.Tests.BattleEditorTests;
using static AncientWarfare3.Tests.UnitAITests;

namespace AncientWarfare3.Tests
{
	// The battle runtime with the shipped units: the start's data and prefabs, a battle handed over as the editor's
	// Play hands it, loaded by CustomBattleRuntime in its scene (built here with the objects its scripts reference).
	public class BattleRuntimeTests
	{
		static readonly CustomUnitCreator.CustomUnitData axeman = new CustomUnitCreator.CustomUnitData
		{
			name = "Axeman",
			data = new UnitEquipment.UnitEquipmentData { weaponId = 1 },
			additionalData = new CustomUnitCreator.CustomUnitData.AdditionalData(30, 2, 150, 1, true, 1, false, 1)
		};

		// The start as the host runs it to the main menu, with a custom unit saved as the unit creator saves it.
		static string Start()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-runtime-" + Guid.NewGuid().ToString("N"));
			string units = Path.Combine(data, "CustomUnits") + "/";
			Directory.CreateDirectory(units);
			using (var writer = new StreamWriter(units + "Axeman.xml"))
				new XmlSerializer(typeof(CustomUnitCreator.CustomUnitData)).Serialize(writer, axeman);
			File.WriteAllBytes(units + "Axeman[Blue].png", new Texture2D(8, 8).EncodeToPNG());
			File.WriteAllBytes(units + "Axeman[Red].png", new Texture2D(8, 8).EncodeToPNG());
			Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "40" }));
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			SceneManager.RegisterScene("CustomBattleRuntime", RuntimeScene);
			// as a fresh start leaves the game: no battle prepared, no campaign level or tutorial running
			foreach (string flag in new[] { "battlePrepared", "battleStarted" })
				typeof(CustomBattleRuntime).GetField(flag, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
			CurrentCustomBattleData.currentCampaign = null;
			CurrentCustomBattleData.currentCampaignSave = null;
			CurrentCustomBattleData.tutorialIndex = -1;
			return data;
		}

		// The runtime scene: camera, loading panel, environment generator, unit manager, squad controller, zombie mode,
		// end game panel and the runtime with its start panel, loading and error texts and the HUD it copies.
		internal static void RuntimeScene()
		{
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			GameObject canvas = Ui("Canvas");
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			Make(typeof(AsyncOperationPanel), "Loading", canvas, 1);
			RandomEnvironmentGenerator environment = new GameObject("RandomEnvironmentGenerator").AddComponent<RandomEnvironmentGenerator>();
			environment.environments = Enum.GetValues(typeof(TerrainType)).Cast<TerrainType>().Select(t => new RandomEnvironmentData()).ToArray();
			environment.cloudPrefabs = new GameObject[0];
			environment.sun = new GameObject("Sun").AddComponent<Light>();
			environment.skyDome = new GameObject("SkyDome").transform;
			new GameObject("UnitManager").AddComponent<UnitManagerV2>();
			new GameObject("SquadController").AddComponent<SquadController>();
			new GameObject("ZombieMode").AddComponent<ZombieMode>().zombiePrefabs = new[] { Resources.Load<GameObject>("Character/Zombie") };

			EndGamePanel end = CampaignTests.EndPanel(Ui("EndGamePanel", canvas));

			CustomBattleRuntime runtime = Ui("CustomBattleRuntime", canvas).AddComponent<CustomBattleRuntime>();
			runtime.environmentGenerator = environment;
			runtime.endGamePanel = end;
			runtime.navMeshGenerator = new GameObject("NavMeshGenerator").AddComponent<NavMeshGenerator>();
			GameObject startPanel = Ui("StartPanel", runtime.gameObject);
			startPanel.AddComponent<UnscaledAnimation>().clips = new AnimationClip[2];
			runtime.startButton = Ui("StartButton", startPanel).AddComponent<Button>();
			runtime.mapNameText = Ui("MapName", runtime.gameObject).AddComponent<TextMeshProUGUI>();
			runtime.loadingPanel = Ui("LoadingPanel", runtime.gameObject);
			runtime.progressImage = Ui("Progress", runtime.loadingPanel).AddComponent<Image>();
			runtime.loadingMessageText = Ui("Message", runtime.loadingPanel).AddComponent<Text>();
			runtime.progressText = Ui("ProgressText", runtime.loadingPanel).AddComponent<Text>();
			runtime.errorPanel = Ui("ErrorPanel", runtime.gameObject);
			runtime.errorText = Ui("ErrorText", runtime.errorPanel).AddComponent<Text>();
			runtime.copyErrorButton = Ui("Copy", runtime.errorPanel).AddComponent<Button>();
			runtime.hudPrefab = Resources.Load<GameObject>("Prefabs/HUD");
			canvas.SetActive(true);
		}

		static CustomBattleData.CustomBattleObject Placed(int id, Unit.UnitType side, Vector3 position, CustomUnitCreator.CustomUnitData custom = null, bool isObject = false) =>
			new CustomBattleData.CustomBattleObject(id, side, isObject, false, false, position, new Vector3(0, side == Unit.UnitType.Blue ? 0 : 180, 0),
				new CustomBattleData.CustomBattleObject.UnitBehaviour(), custom != null, custom);

		static CustomBattleData Battle(int gameMode, params CustomBattleData.CustomBattleObject[] objects) =>
			new CustomBattleData("Field", DateTime.Now, "0", false, gameMode, objects,
				new CustomBattleData.CustomTerrainData(TerrainType.Plains, TerrainHeightType.Flat, TerrainSize.Default, CloudAmount.Middle, WaterAmount.None, FogAmount.Light, DayNightCycleSetting.Off, 7, 0.5f, false, false, false, false),
				new Vector3(150, 30, 100), Quaternion.identity, Unit.UnitType.Blue)
			{ equipmentData = new EquipmentPanel.EquipmentPanelData(3, 4, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, false, false, -1, -1,
				new global::Tuple<int, int, int, int, int, int>(), new global::Tuple<int, int, int, int, int, int>()) };

		// The editor's Play: the battle in CurrentCustomBattleData, the runtime scene loaded; frames until the runtime
		// shows its start button, without errors.
		static CustomBattleRuntime Load(CustomBattleData battle, List<string> errors)
		{
			CurrentCustomBattleData.data = battle;
			SceneManager.LoadScene("CustomBattleRuntime");
			EngineLoop.RunFrame();
			CustomBattleRuntime runtime = UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>();
			bool prepared = RunUntil(() => runtime.startButton.transform.parent.gameObject.activeSelf, 5000);
			Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
			Assert.True(prepared && CustomBattleRuntime.BattlePrepared);
			EngineLoop.Run(2);
			Assert.False(runtime.errorPanel.activeSelf, runtime.errorText.text);
			return runtime;
		}


		// A thrown axe hitting the unit's body part.
		static void Throw(GameObject unit, string bodyPart) => Hit(UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Equipment/ThrowingAxe")), unit, bodyPart);

		// The projectile hitting the unit's body part, as the physics engine hands the projectile its collision.
		static void Hit(GameObject projectile, GameObject unit, string bodyPart)
		{
			Collider other = UnitArmorizer.GetBone(unit, bodyPart).GetComponent<Collider>();
			object contact = new ContactPoint();
			contact.GetType().GetProperty("otherCollider").SetValue(contact, other);
			Collision collision = (Collision)Activator.CreateInstance(typeof(Collision), true);
			collision.GetType().GetProperty("collider").SetValue(collision, other);
			collision.GetType().GetProperty("contacts").SetValue(collision, new[] { (ContactPoint)contact });
			projectile.SendMessage("OnCollisionEnter", collision);
		}

		static void Stop(string folder)
		{
			SceneManager.LoadScene("MainMenu");
			EngineLoop.Reset();
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ABattleOfEveryUnitTypeTheCustomUnitAndThePlayerSpawnsFightsAndEndsWithTheWinner()
		{
			string folder = Start();
			List<string> errors = Errors();
			try
			{
				var objects = new List<CustomBattleData.CustomBattleObject> { Placed(-1, Unit.UnitType.Blue, new Vector3(150, 0, 90)) };
				int[] ids = GameManager.unitDatabase.units.Where(u => u.equipmentData != null).Select(u => u.id).ToArray(); //the soldiers (not the aircraft)
				for (int i = 0; i < ids.Length; i++)
					for (int k = 0; k < 2; k++)
					{
						objects.Add(Placed(ids[i], Unit.UnitType.Blue, new Vector3(100 + i * 6 + k * 3, 0, 120)));
						objects.Add(Placed(ids[i], Unit.UnitType.Red, new Vector3(100 + i * 6 + k * 3, 0, 150)));
					}
				UnitDatabase.UD_Unit custom = Assert.Single(GameManager.unitDatabase.customUnits);
				objects.Add(Placed(custom.id, Unit.UnitType.Blue, new Vector3(160, 0, 120), custom.customUnitData));
				objects.Add(Placed(custom.id, Unit.UnitType.Red, new Vector3(160, 0, 150), custom.customUnitData));
				CustomBattleRuntime runtime = Load(Battle(0, objects.ToArray()), errors);

				// Every one at its place, of its side, with its weapon (and the swordsman's shield) in hand
				Unit[] spawned = UnityEngine.Object.FindObjectsOfType<Unit>();
				Assert.Equal(objects.Count, spawned.Length);
				foreach (CustomBattleData.CustomBattleObject placed in objects)
				{
					Unit unit = Assert.Single(spawned, u => u.transform.position == (Vector3)placed.pos);
					Assert.Equal(placed.type, unit.unitType);
					int weaponId = placed.id == -1 ? 3 : placed.isCustomUnit ? 1 : GameManager.unitDatabase.GetUnit(placed.id).equipmentData.weaponId;
					string weapon = GameManager.equipmentDatabase.GetEquipment(weaponId)?.prefab.name;
					string[] held = UnitArmorizer.GetBone(unit.gameObject, "RightHand_end").Cast<Transform>().Select(t => t.name).ToArray();
					Assert.True(weapon == null || held.Contains(weapon + "(Clone)"), unit.name + " holds no " + weapon);
				}
				Assert.NotNull(UnitArmorizer.GetBone(spawned.First(u => u.name.StartsWith("Swordsman")).gameObject, "LeftHand_end").GetComponentInChildren<Shield>());
				Unit player = Assert.Single(spawned, u => u.isPlayer);
				Assert.Equal(300f, player.GetComponent<HealthComponent>().Health);

				// Started: each AI takes a target of the other side, the healers (wounded, side by side) a wounded one of their
				// own; they close in or fire
				runtime.startButton.onClick.Invoke();
				Assert.True(CustomBattleRuntime.BattleStarted);
				AI[] ais = UnityEngine.Object.FindObjectsOfType<AI>();
				Assert.Equal(objects.Count - 1, ais.Length);
				var start = ais.ToDictionary(ai => ai, ai => ai.transform.position);
				Assert.True(RunUntil(() => ais.All(ai => ai is Healer_AI || ai.Target != null && ai.Target.unitType != ai.Unit.unitType)));
				Assert.True(RunUntil(() => ais.All(ai => ai is Healer_AI || Vector3.Distance(start[ai], ai.transform.position) > 1f
					|| ai.GetComponent<CharacterHelpComponent>().currentModernWeapon?.MagazineContent < ai.GetComponent<CharacterHelpComponent>().currentModernWeapon?.magazineCapacity)));
				foreach (Healer_AI healer in ais.OfType<Healer_AI>())
					Throw(healer.gameObject, "Middle");
				var healing = new HashSet<AI>();
				Assert.True(RunUntil(() => ais.All(ai => !(ai is Healer_AI) || healing.Contains(ai) || ai.Target != null && ai.Target.unitType == ai.Unit.unitType && healing.Add(ai))));
				// with their heal sticks: the projectile a healer throws from its pool heals the one it lands on
				HealStickProjectile shot = null;
				Assert.True(RunUntil(() => (shot = UnityEngine.Object.FindObjectOfType<HealStickProjectile>()) != null));
				Healer_AI thrower = ais.OfType<Healer_AI>().OrderBy(h => Vector3.Distance(h.transform.position, shot.transform.position)).First();
				HealthComponent wounded = thrower.Target.GetComponent<HealthComponent>();
				float health = wounded.Health;
				Hit(shot.gameObject, wounded.gameObject, "Middle");
				Assert.Equal(health + 25f, wounded.Health);
				Assert.False(shot.gameObject.activeSelf); //back in its pool

				// Red falls to thrown axes, hits on the head as the physics engine delivers them: Blue wins
				while (UnityEngine.Object.FindObjectsOfType<Unit>().FirstOrDefault(u => u.unitType == Unit.UnitType.Red && u.GetComponent<HealthComponent>().Health > 0) is Unit red)
					Throw(red.gameObject, "Head_end");
				Assert.True(RunUntil(() => EndGamePanel.Instance.Ended));
				Assert.Equal("Blue Victory!", runtime.endGamePanel.backgroundText.text);
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
			}
			finally
			{
				Stop(folder);
			}
		}

		// Zombie survival ends with "Game Over!" once neither blue nor red units are left: the player counts as blue.
		[Fact]
		public void InZombieSurvivalThePlayerCountsAsABlueUnit()
		{
			string folder = Start();
			List<string> errors = Errors();
			try
			{
				CustomBattleRuntime runtime = Load(Battle(4, Placed(-1, Unit.UnitType.Blue, new Vector3(150, 0, 150))), errors);
				runtime.startButton.onClick.Invoke();
				Assert.True(RunUntil(() => UnitManagerV2.Instance.NoneAmount >= 10));
				EngineLoop.Run(30);
				Assert.Equal((1, 0), (UnitManagerV2.Instance.BlueAmount, UnitManagerV2.Instance.RedAmount));
				Assert.False(runtime.endGamePanel.Ended, runtime.endGamePanel.backgroundText.text);
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
			}
			finally
			{
				Stop(folder);
			}
		}

		// Units the game modes spawn with a siege weapon (EquipmentPanel.GetSiegeWeapon, each of the 17) or a mount
		// control it in the running battle; the object database's crewed catapult loads and throws its stone, a ladder
		// carrier sets his ladder at the castle gate, and the spectator's strategy mode opens over the battle.
		[Fact]
		public void EachSiegeWeaponAndMountGoesIntoBattleWithItsUnit()
		{
			string folder = Start();
			List<string> errors = Errors();
			try
			{
				Load(Battle(0, Placed(1, Unit.UnitType.Blue, new Vector3(100, 0, 100)), Placed(1, Unit.UnitType.Red, new Vector3(100, 0, 200)),
					Placed(4, Unit.UnitType.Blue, new Vector3(150, 0, 80), isObject: true), Placed(3, Unit.UnitType.Red, new Vector3(250, 0, 220), isObject: true),
					Placed(5, Unit.UnitType.Red, new Vector3(250, 0, 240))), errors).startButton.onClick.Invoke();
				Catapult catapult = UnityEngine.Object.FindObjectsOfType<Catapult>().Single();
				CatapultProjectile stone = catapult.projectileSpawnPoint.GetComponentInChildren<CatapultProjectile>(); //loaded
				Assert.True(stone.deactivated);
				for (int i = 1; i <= 19; i++)
				{
					GameObject unit = GameManager.unitDatabase.GetPrefabInstance(1, i % 2 == 0 ? Unit.UnitType.Blue : Unit.UnitType.Red);
					unit.transform.position = new Vector3(50 + i * 10, 0, 150);
					UnitEquipment.UnitEquipmentData equipment = unit.GetComponent<UnitEquipment>().data;
					(equipment.siegeWeaponPrefab, equipment.useHorse, equipment.useElephant) = (i <= 17 ? i : 0, i == 18, i == 19);
					UnitArmorizer.ArmorizeUnit(unit);
					UnitManagerV2.Instance.AddUnit(unit.GetComponent<Unit>());
					AI ai = unit.GetComponent<AI>();
					Assert.True(i <= 17 ? ai.isSiegeControlUnit && unit.GetComponentInChildren<SiegeWeapon>() != null : ai.isRider, "siege weapon or mount " + i);
				}
				EngineLoop.Run(300);
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));

				// The ladder carrier's ladder stands at the gate's attach point
				Transform attachPoint = UnityEngine.Object.FindObjectOfType<LadderAttachPoint>().transform;
				Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<Ladder>().Any(l => l.transform.position == attachPoint.position)));

				// The catapult sees its crew's target (the sighting the physics engine's ray reports): its arm swings, and the
				// arm animation's event lets the stone fly at the target; it reloads
				typeof(SiegeWeapon).GetField("lastVisibilityResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(catapult, true);
				typeof(SiegeWeapon).GetField("visibilityTestTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(catapult, float.MaxValue);
				Assert.True(RunUntil(() => catapult.timer > 2f)); //the shot's cooldown: the arm's animation plays
				Unit target = catapult.controlUnit.GetComponent<AI>().Target;
				catapult.mechanics.GetComponent<CatapultMechanics>().AnimEvent();
				Vector3 velocity = stone.GetComponent<Rigidbody>().velocity;
				Assert.Null(stone.transform.parent);
				Assert.False(stone.deactivated);
				Vector3 aim = target.transform.position - stone.transform.position;
				Assert.True(Vector3.Angle(new Vector3(velocity.x, 0, velocity.z), new Vector3(aim.x, 0, aim.z)) < 10f);
				EngineLoop.Run(200);
				Assert.NotSame(stone, catapult.projectileSpawnPoint.GetComponentInChildren<CatapultProjectile>());

				// Strategy mode: its panel opens and puts a health bar over each soldier
				SpectateHUD.Instance.strategieModeToggle.isOn = true;
				EngineLoop.RunFrame();
				Assert.True(StrategyModePanel.Instance.gameObject.activeInHierarchy);
				Assert.All(UnityEngine.Object.FindObjectsOfType<AI>().Where(ai => ai.GetComponent<CharacterBodyParts>() != null), ai => Assert.NotNull(ai.GetComponentInChildren<Healthbar>()));
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
			}
			finally
			{
				Stop(folder);
			}
		}

		// The editor puts down each shipped unit and the custom unit as its preview makes them: the database's instance
		// (the unit's template, the custom unit's character, or the aircraft) made an editor unit with its equipment.
		[Fact]
		public void TheEditorPlacesEachShippedUnit()
		{
			string folder = Start();
			List<string> errors = Errors();
			try
			{
				SceneManager.RegisterScene("CustomBattleEditor", () => EditorScene());
				SceneManager.LoadScene("CustomBattleEditor");
				EngineLoop.Run(2);
				errors.Clear();
				foreach (UnitDatabase.UD_Unit unit in GameManager.unitDatabase.units.Concat(GameManager.unitDatabase.customUnits))
				{
					var item = new CustomBattleEditor.PreviewData(null, unit.id, Unit.UnitType.Red, customUnitData: unit.customUnitData);
					GameObject go = CustomBattleEditor.GetPrefabInstance(item, unit.customUnitData);
					CustomBattleEditor.PreparePreviewUnit(go, item);
					CustomBattleEditorUnit placed = go.GetComponent<CustomBattleEditorUnit>();
					Assert.Equal((unit.id, Unit.UnitType.Red), (placed.id, placed.unitType));
					string weapon = GameManager.equipmentDatabase.GetEquipment(unit.isCustomUnit ? unit.customUnitData.data.weaponId : unit.equipmentData?.weaponId ?? 0)?.prefab.name;
					Assert.True(weapon == null || UnitArmorizer.GetBone(go, "RightHand_end").Find(weapon + "(Clone)") != null, unit.name + " holds no " + weapon);
				}
				EngineLoop.Run(2);
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
			}
			finally
			{
				Stop(folder);
			}
		}

		// The main menu's random battle panel: its game mode and era toggles, the closed equipment panel, at most 40 units of one era.
		static RandomBattlePanel RandomBattlePanel()
		{
			GameObject canvas = Ui("Canvas");
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			RandomBattlePanel panel = Ui("RandomBattlePanel", canvas).AddComponent<RandomBattlePanel>();
			UI_ToggleButton Toggle(string name) => (UI_ToggleButton)Make(typeof(UI_ToggleButton), name, panel.gameObject, 1);
			panel.gameModeToggles = new[] { "Deathmatch", "ReachPoint", "ZombieSurvival" }.Select((n, i) => new RandomBattlePanel.Tuple_Int_ToggleButton { item1 = i, item2 = Toggle(n) }).ToArray();
			panel.unitEraToggles = new[] { Unit.UnitEra.Medieval, Unit.UnitEra.Modern, Unit.UnitEra.WWII }.Select(e => new RandomBattlePanel.Tuple_UnitEra_ToggleButton { item1 = e, item2 = Toggle(e.ToString()) }).ToArray();
			foreach (var era in panel.unitEraToggles) Ui("Label", era.item2.gameObject).AddComponent<Text>();
			panel.equipmentPanel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/EquipmentPanel"), canvas.transform).GetComponent<EquipmentPanel>();
			panel.equipmentPanel.gameObject.SetActive(false);
			Fill(panel, 1);
			panel.maxUnitAmountSelection.SetIndexFromInt(40);
			panel.maxDifferentErasSelection.SetIndexFromInt(1);
			canvas.SetActive(true);
			EngineLoop.RunFrame();
			return panel;
		}

		// The main menu's random battle panel greys out the eras without a unit to fight with; Play generates a battle
		// of the eras left on and the runtime loads it.
		[Fact]
		public void TheRandomBattlePanelsPlayLoadsABattleOfTheAllowedEras()
		{
			string folder = Start();
			List<string> errors = Errors();
			try
			{
				RandomBattlePanel panel = RandomBattlePanel();
				Assert.Equal(new[] { true, true, false }, panel.unitEraToggles.Select(t => t.item2.interactable));

				// the player's equipment panel opened, its filter reset to its start: all eras
				var warnings = new List<string>();
				Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
				panel.choosePlayerEquipmentButton.onClick.Invoke();
				EngineLoop.RunFrame();
				panel.equipmentPanel.resetFilterButton.onClick.Invoke();
				Assert.Equal("All", panel.equipmentPanel.eraEnumSelection.selection.displayText.text);
				Assert.DoesNotContain(warnings, w => w.Contains("UnitEra"));

				panel.gameModeToggles[0].item2.IsOn = true;
				panel.unitEraToggles[0].item2.IsOn = true;
				panel.playButton.onClick.Invoke();
				CustomBattleData battle = CurrentCustomBattleData.data;
				Assert.Equal(0, battle.gameModeIndex);
				Assert.NotEmpty(battle.objects);
				CustomBattleData.CustomBattleObject[] objects = battle.objects;
				Assert.All(battle.objects.Where(o => !o.isObject), o => Assert.Equal(Unit.UnitEra.Medieval, GameManager.unitDatabase.GetUnit(o.id).area));
				EngineLoop.RunFrame();
				CustomBattleRuntime runtime = UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>();
				Assert.True(RunUntil(() => runtime.startButton.transform.parent.gameObject.activeSelf, 5000));
				Assert.Equal(battle.objects.Count(o => !o.isObject), UnityEngine.Object.FindObjectsOfType<AI>().Length);
				// the runtime shuffles and plays a clone: the chosen battle keeps its own objects
				Assert.Same(objects, battle.objects);
				// (a unit the generator puts in the river finds no walkable ground: an error the game logs, not an exception)
				Assert.True(!errors.Any(e => e.Contains("Exception")), string.Join("\n", errors.Take(3)));
			}
			finally
			{
				Stop(folder);
			}
		}

		// Quick play puts the player in the place of a random unit of his side, with that unit's equipment: in a rifleman's
		// place the battle loads, starts, and the player holds the rifle.
		[Fact]
		public void QuickPlayInARiflemansPlaceStartsWithThePlayerHoldingTheRifle()
		{
			string folder = Start();
			List<string> errors = Errors();
			try
			{
				RandomBattlePanel panel = RandomBattlePanel();
				int rifle = GameManager.unitDatabase.units.Single(n => n.name == "Rifleman").equipmentData.weaponId;
				int tries = 0;
				do panel.quickPlayButton.onClick.Invoke();
				while (CurrentCustomBattleData.data.equipmentData.primaryWeaponId != rifle && ++tries < 200);
				Assert.Equal(rifle, CurrentCustomBattleData.data.equipmentData.primaryWeaponId);
				EngineLoop.RunFrame();
				CustomBattleRuntime runtime = UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>();
				Assert.True(RunUntil(() => runtime.startButton.transform.parent.gameObject.activeSelf, 5000));
				runtime.startButton.onClick.Invoke();
				EngineLoop.Run(2);
				Assert.True(!errors.Any(e => e.Contains("Exception")), string.Join("\n", errors.Take(3)));
				CharacterHelpComponent player = UnityEngine.Object.FindObjectsOfType<CharacterHelpComponent>().Single(n => n.isPlayer);
				Assert.Equal(GameManager.equipmentDatabase.GetPrefab(rifle).name + "(Clone)", player.currentModernWeapon.name);
			}
			finally
			{
				Stop(folder);
			}
		}
	}
}
