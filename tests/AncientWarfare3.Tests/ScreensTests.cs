using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AncientWarfare3.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AncientWarfare3.Tests
{
	// Screens the game loads by path (the host's prefabs, the shipped tutorial battles and built-in maps), opened as the
	// game opens them.
	public class ScreensTests
	{
		static string Folder() => Path.Combine(Path.GetTempPath(), "aw3-screens-" + Guid.NewGuid().ToString("N"));

		// The start's prefabs registered and a scene with its event system.
		static void Start()
		{
			EngineLoop.Reset();
			Program.UseDataFolder(Folder());
			Program.Register();
			new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
		}

		static GameObject Ui(string name, GameObject parent) => BattleEditorTests.Ui(name, parent);

		static T Add<T>(string name, GameObject parent) where T : Component => Ui(name, parent).AddComponent<T>();

		// A selection as the scenes hold it: its text, and left and right buttons each with its image.
		static T Selection<T>(string name, GameObject parent) where T : UI_Selection
		{
			T selection = Add<T>(name, parent);
			selection.displayText = Add<Text>("Text", selection.gameObject);
			foreach (string side in new[] { "Left", "Right" })
			{
				Button button = Add<Button>(side, selection.gameObject);
				Add<Image>("Image", button.gameObject);
				if (side == "Left") selection.leftButton = button; else selection.rightButton = button;
			}
			return selection;
		}

		// The start run to the main menu, then the main menu's button of that tutorial chapter; the battle it loads
		// prepared and started.
		static List<string> TutorialFromItsButton(int chapter, string data)
		{
			EngineLoop.Reset();
			// Forty frames take the start to the main menu. Main returns 0 when it got there.
			Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "40" }));
			// as a fresh start leaves the game: no campaign level running
			CurrentCustomBattleData.currentCampaign = null;
			CurrentCustomBattleData.currentCampaignSave = null;
			// The battle runtime's scene (its HUD the shipped one)
			SceneManager.RegisterScene("CustomBattleRuntime", BattleRuntimeTests.RuntimeScene);
			// Errors logged from here on are collected and asserted empty at the end.
			List<string> errors = BattleEditorTests.Errors();
			Button button = new GameObject("TutorialButton").AddComponent<Button>();
			button.gameObject.AddComponent<TutorialButton>().chapter = chapter;
			button.onClick.Invoke();
			EngineLoop.RunFrame();
			CustomBattleRuntime runtime = UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>();
			// The battle prepares over many frames. Its start button's parent shows when it is
			// ready, within about 3000 frames.
			for (int i = 0; i < 3000 && !runtime.startButton.transform.parent.gameObject.activeSelf; i++)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(1);
			}
			runtime.startButton.onClick.Invoke();
			EngineLoop.Run(3);
			return errors;
		}

		static void Leave(string data)
		{
			// The scene goes back to the main menu before the reset, and the data folder is
			// deleted last.
			SceneManager.LoadScene("MainMenu");
			EngineLoop.Reset();
			Directory.Delete(data, true);
		}

		// The user's key press in the next frame.
		static void Press(KeyCode key)
		{
			// A pressed key is seen in the next frame, so every press runs one.
			Input.PressKey(key);
			EngineLoop.RunFrame();
		}

		static void Continue(TutorialSystem tutorial)
		{
			tutorial.continueButton.onClick.Invoke();
			// Two frames let the next message replace the current one.
			EngineLoop.Run(2);
		}

		// The chapter's steps by the player's keys: the view, the melee lesson with the sword it starts with, then the
		// rifle and the grenade by the water tower, picked up, the rifle fired and reloaded, the grenade thrown.
		[Fact]
		public void TheFirstBattleTutorialStartsFromItsButtonOnItsShippedBattleAndThePlayerFightsPicksUpShootsAndThrowsByItsKeys()
		{
			string data = Folder();
			List<string> errors = TutorialFromItsButton(1, data);

			TutorialSystem tutorial = TutorialSystem.Instance;
			InputControls keys = InputControls.Current;
			Assert.Equal("Tutorial 1", CurrentCustomBattleData.data.name);
			Assert.Equal("This level will teach you the basic character controls.", tutorial.messagePanelText.text);
			Assert.True(tutorial.continueButton.gameObject.activeSelf);
			// The player starts with 300 health.
			Assert.Equal("300", HUD.Instance.healthItem.valueText.text);
			Continue(tutorial);
			Assert.Equal("You can change the view by pressing \"C\". Change the view twice to continue.", tutorial.messagePanelText.text);
			// The view lesson locks movement and hides Continue until the view is changed twice.
			Assert.True(tutorial.LockMovement);
			Assert.False(tutorial.continueButton.gameObject.activeSelf);
			Press(keys.changeViewKey.code);
			Press(keys.changeViewKey.code);
			Assert.StartsWith("You can move the character", tutorial.messagePanelText.text);
			Continue(tutorial);
			// These two Continues pass the movement messages.
			Continue(tutorial);
			Assert.Equal("To continue kill the unit in front of you.", tutorial.messagePanelText.text);

			// Each stroke of the attack key swings the sword; the engine's part: its blade meets the unit in front.
			CharacterMovementController player = CharacterMovementController.Instance;
			CharacterHelpComponent hands = player.GetComponent<CharacterHelpComponent>();
			AncientWeapon sword = hands.currentAncientWeapon;
			Assert.Equal("Sword(Clone)", sword.name);
			AI enemy = UnityEngine.Object.FindObjectsOfType<AI>().OrderBy(ai => Vector3.Distance(ai.transform.position, player.transform.position)).First();
			HealthComponent enemyHealth = enemy.GetComponent<HealthComponent>();
			float health = enemyHealth.Health;
			// The blade deals no damage until a swing starts.
			Assert.False(sword.allowDamage);
			// At most 10 strokes, and every one must lower the unit's health until it dies.
			for (int stroke = 0; stroke < 10 && enemyHealth.Health > 0; stroke++)
			{
				// A new stroke needs the sword ready again after the last swing.
				Assert.True(UnitAITests.RunUntil(() => !sword.deactivated));
				Press(keys.attackKey.code);
				Assert.True(sword.allowDamage);
				UnitAITests.Contact(sword, enemy);
				Assert.True(enemyHealth.Health < health);
				health = enemyHealth.Health;
			}
			EngineLoop.Run(2);
			Assert.Equal("Your character can pick up 2 weapons, 1 shield and a grenade or healthpack.", tutorial.messagePanelText.text);
			Continue(tutorial);
			Assert.StartsWith("To continue, walk to the water tower", tutorial.messagePanelText.text);

			// Beside each in turn (the user walks there), the interaction key takes it: the rifle in hand, the grenade
			// at its rest place.
			ModernWeapon rifle = UnityEngine.Object.FindObjectsOfType<ModernWeapon>().Single(weapon => weapon.transform.parent == null);
			Grenade grenade = UnityEngine.Object.FindObjectsOfType<Grenade>().Single(weapon => weapon.transform.parent == null);
			foreach (Transform item in new[] { rifle.transform, grenade.transform })
			{
				// One unit to the side of the weapon puts the player beside it. Five frames let
				// that register before the key.
				player.transform.position = item.position + Vector3.right;
				EngineLoop.Run(5);
				Press(keys.interactKey.code);
				Assert.NotNull(item.parent);
			}
			Assert.Same(rifle, hands.currentModernWeapon);
			Assert.Same(grenade.GetComponent<SupportEquipment>(), player.GetComponent<CharacterWeaponTracker>().support);
			EngineLoop.Run(2);
			Assert.StartsWith("You can change your weapon by pressing", tutorial.messagePanelText.text);

			// The attack key fires a bullet from its pool; the arms recoil and come back.
			Assert.Equal(30, rifle.MagazineContent);
			Press(keys.attackKey.code);
			Assert.Equal(29, rifle.MagazineContent);
			// The pooled bullet lives in the DontDestroyOnLoad scene, not the battle's.
			Projectile bullet = Assert.Single(UnityEngine.Object.FindObjectsOfType<Projectile>(), projectile => projectile.isFromPlayer);
			Assert.Equal("DontDestroyOnLoad", bullet.gameObject.scene.name);
			PlayerRecoilAnimation recoil = player.GetComponent<PlayerRecoilAnimation>();
			Assert.True(recoil.IsPlaying);
			Assert.True(UnitAITests.RunUntil(() => !recoil.IsPlaying, 60));

			// The reload key starts the reload; the engine's part: its animation's events.
			Press(keys.reloadKey.code);
			Assert.True(player.GetComponent<AnimationHelper>().isReloading);
			// The reload's events in their animation order refill the magazine to 30.
			foreach (string animationEvent in new[] { "DropMagazine", "GrabMagazine", "InsertMagazine" })
				player.SendMessage(animationEvent);
			Assert.Equal(30, rifle.MagazineContent);

			// The throw key throws the grenade; the engine's part: the animation's events take it in hand and let it go.
			Press(keys.throwKey.code);
			foreach (string animationEvent in new[] { "GrabSupport", "ThrowSupport" })
				player.SendMessage(animationEvent);
			Assert.Null(grenade.transform.parent);
			// A thrown grenade is free of the hand, under physics and moving.
			Assert.False(grenade.GetComponent<Rigidbody>().isKinematic);
			Assert.NotEqual(Vector3.zero, grenade.GetComponent<Rigidbody>().velocity);
			Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
			Leave(data);
		}

		// Chapters 2 and 3: the player sits in the unit database's war plane and helicopter, in the pilot's place. Through
		// the steps to the flight through the markers, where the aircraft's attack is held back, then to the attack: the
		// plane's guns fire while the attack key is held and the throw key drops a bomb; it fires the helicopter's rockets.
		[Fact]
		public void TheFlightTutorialsStartFromTheirButtonsWithThePlayerAtThePlanesAndHelicoptersControls()
		{
			// Each chapter runs from a fresh data folder.
			foreach (int chapter in new[] { 2, 3 })
			{
				string data = Folder();
				List<string> errors = TutorialFromItsButton(chapter, data);

				InputControls keys = InputControls.Current;
				TutorialSystem tutorial = TutorialSystem.Instance;
				CharacterMovementController player = CharacterMovementController.Instance;
				Assert.Equal("Tutorial " + chapter, CurrentCustomBattleData.data.name);
				Assert.Equal(chapter == 2 ? "Welcome to your first flight lesson." : "Flying helicopters is way easier than planes!", tutorial.messagePanelText.text);
				if (chapter == 2)
					Assert.Same(player.GetComponent<Unit>(), player.CurrentWarPlane.places[player.CurrentWarPlane.requiredUnitIndex].unit);
				else
					Assert.Same(player.GetComponent<Unit>(), player.CurrentHelicopter.places[player.CurrentHelicopter.requiredIndex].unit);
				Continue(tutorial);
				Assert.StartsWith("You can change the view by pressing C.", tutorial.messagePanelText.text);
				Press(keys.changeViewKey.code);
				Press(keys.changeViewKey.code);
				// Steps 3 to 6 take four Continues.
				for (int step = 3; step <= 6; step++) Continue(tutorial);
				Assert.Equal("Learn to fly by hitting all the red marked areas in the sky.", tutorial.messagePanelText.text);
				Continue(tutorial);

				ModernWeapon gun = chapter == 2 ? player.CurrentWarPlane.modernWeapons[0] : null;
				List<HelicopterRocket> rockets = chapter == 3 ? player.CurrentHelicopter.weapons[0].rockets : null;
				int rocketCount = rockets?.Count ?? 0;
				Assert.True(tutorial.LockVehicleAttack);
				Press(keys.attackKey.code);
				Press(keys.throwKey.code);
				// While the attack is locked, the plane's magazine stays full and its 18 bomb jobs
				// stay queued. The helicopter keeps all its rockets.
				Assert.True(chapter == 2 ? gun.MagazineContent == gun.magazineCapacity && player.CurrentWarPlane.bombDropJobs.Count == 18 : rockets.Count == rocketCount);
				// the engine's part: the aircraft flies through each marker
				foreach (Transform marker in UnityEngine.Object.FindObjectsOfType<Transform>().Where(n => n.name.StartsWith("PlaneTargetTutorialMarker")))
					UnityEngine.Object.Destroy(marker.gameObject);
				EngineLoop.Run(2);
				Continue(tutorial);
				Continue(tutorial);
				Assert.False(tutorial.LockVehicleAttack);

				if (chapter == 2)
				{
					Press(keys.attackKey.code);
					Assert.True(gun.MagazineContent < gun.magazineCapacity);
					Press(keys.throwKey.code);
					// One throw drops one bomb: 18 jobs become 17.
					Assert.Equal(17, player.CurrentWarPlane.bombDropJobs.Count);
					GameObject bomb = UnityEngine.Object.FindObjectsOfType<Grenade>().Single(n => n.name.StartsWith("Bomb")).gameObject;
					Assert.Null(bomb.transform.parent);
					Assert.False(bomb.GetComponent<Rigidbody>().isKinematic);
				}
				else
				{
					// The first rocket is kept before firing, since the fired one leaves the list.
					HelicopterRocket rocket = rockets[0];
					Press(keys.throwKey.code);
					Assert.Equal(rocketCount - 1, rockets.Count);
					Vector3 start = rocket.transform.position;
					EngineLoop.Run(5);
					Assert.Null(rocket.transform.parent);
					// Five frames after launch the rocket has left its rack and moved more than 1
					// unit.
					Assert.True(Vector3.Distance(start, rocket.transform.position) > 1f);
				}
				Assert.True(errors.Count == 0, string.Join("\n", errors.Take(3)));
				Leave(data);
			}
		}

		[Fact]
		public void TheZombieSurvivalPanelShowsItsBuiltInMapAndStartsABattleOnIt()
		{
			Start();
			bool runtimeLoaded = false;
			SceneManager.RegisterScene("CustomBattleRuntime", () => runtimeLoaded = true);
			// The main menu's zombie survival panel with its map list, markers, tags and the closed equipment panel
			GameObject canvas = Ui("Canvas", null);
			// The canvas stays inactive while it is built, so the panel starts only once every
			// field is set.
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			ZombieModePreparePanel panel = Add<ZombieModePreparePanel>("ZombieModePreparePanel", canvas);
			GameObject map = Ui("Map", panel.gameObject);
			panel.mapSourceImage = map.AddComponent<Image>();
			// The spawn and tag templates are hidden once built, so only their clones count in the
			// checks below.
			panel.playerSpawnPrefab = Ui("PlayerSpawn", map);
			panel.zombieSpawnPrefab = Ui("ZombieSpawn", map);
			panel.tagContainer = Ui("Tags", panel.gameObject).GetComponent<RectTransform>();
			panel.tagPrefab = Ui("Tag", panel.tagContainer.gameObject);
			Add<Text>("Text", panel.tagPrefab);
			foreach (GameObject template in new[] { panel.playerSpawnPrefab, panel.zombieSpawnPrefab, panel.tagPrefab })
				template.SetActive(false);
			panel.mapSelection = Selection<UI_Selection>("MapSelection", panel.gameObject);
			panel.timeLimitSelection = Selection<UI_RangedIntSelection>("TimeLimit", panel.gameObject);
			panel.timeLimitToggle = Add<Toggle>("TimeLimitToggle", panel.gameObject);
			panel.hungerThirstToggle = Add<Toggle>("HungerThirst", panel.gameObject);
			panel.equipmentButton = Add<Button>("Equipment", panel.gameObject);
			panel.playButton = Add<Button>("Play", panel.gameObject);
			panel.equipmentPanel = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/EquipmentPanel"), canvas.transform).GetComponent<EquipmentPanel>();
			panel.equipmentPanel.gameObject.SetActive(false);
			panel.zombieSurvivalMaps = new[] { Resources.Load<InGameMap>("Maps/ZombieSurvival/Farm") };
			List<string> errors = BattleEditorTests.Errors();
			canvas.SetActive(true);
			EngineLoop.RunFrame();

			Assert.Empty(errors);
			Assert.Equal("Farm", panel.mapSelection.displayText.text);
			// The Farm map shows two zombie spawns and one player spawn.
			Assert.Equal(2, map.GetComponentsInChildren<RectTransform>().Count(n => n.name == "ZombieSpawn(Clone)"));
			Assert.Single(map.GetComponentsInChildren<RectTransform>(), n => n.name == "PlayerSpawn(Clone)");
			Assert.Equal(new[] { "Author: Ancient Warfare 3", "Size: Default", "Era: All" },
				panel.tagContainer.GetComponentsInChildren<Text>().Where(n => n.transform.parent.name == "Tag(Clone)").Select(n => n.text));

			panel.hungerThirstToggle.isOn = true;
			panel.playButton.onClick.Invoke();
			EngineLoop.RunFrame();
			Assert.True(runtimeLoaded);
			CustomBattleData battle = CurrentCustomBattleData.data;
			// Game mode 4, started from the main menu, game over on the player's death, with
			// hunger and thirst as toggled.
			Assert.Equal(("Farm", 4, true, true, true), (battle.name, battle.gameModeIndex, battle.fromMainMenu, battle.gameOverOnPlayerDeath, battle.zombieSurvivalHungerThirst));
			// The map's objects with negative ids come through: -8 twice and -1 once.
			Assert.Equal(new[] { -8, -8, -1 }, battle.objects.Where(n => n.id < 0).Select(n => n.id).OrderBy(n => n));
			Assert.Equal(-1, battle.equipmentData.primaryWeaponId);
			// There is no Leave here, so the engine is reset directly.
			EngineLoop.Reset();
		}

		// At the main menu the start reaches (its event system keeps the selection), F1 opens the console GameManager.Init made.
		[Fact]
		public void AConsoleCommandTypedWithItsSuggestionClickedRunsAndPrintsItsOutput()
		{
			EngineLoop.Reset();
			string data = Folder();
			Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "40" }));
			Assert.True(GameManager.IsMainMenu);
			DebugConsole console = DebugConsole.Instance;
			Assert.False(console.IsOpen);
			Input.PressKey(console.activationKey);
			EngineLoop.RunFrame();
			Assert.True(console.IsOpen);

			InputField input = console.consoleInputField;
			// The field is selected and clicked so it takes the typed text as the user's input.
			input.Select();
			input.GetComponent<ConsoleInputField>().OnPointerClick(null);
			input.text = "info.sys";
			// Suggestions update on the next frame.
			EngineLoop.RunFrame();
			ConsoleSuggestionItem suggestion = Assert.Single(console.consoleSuggestionList.GetComponentsInChildren<ConsoleSuggestionItem>());
			Assert.StartsWith("info.systemspecs", suggestion.text.text);
			// A clicked suggestion replaces the typed part with the full command.
			suggestion.OnPointerClick(null);
			Assert.Equal("info.systemspecs", input.text);

			Input.PressKey(KeyCode.Return);
			EngineLoop.RunFrame();
			Assert.Contains("System specs:", console.consoleText.text);
			// Running a command clears the input.
			Assert.Equal("", input.text);
			Leave(data);
		}
	}
}
