using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AncientWarfare3.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AncientWarfare3.Tests
{
	// Screens the game loads by path (the host's prefabs, the shipped tutorial battles and built-in maps), opened as the game opens them.
	public class ScreensTests
	{
		static string Start()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-screens-" + Guid.NewGuid().ToString("N"));
			Program.UseDataFolder(data);
			Program.Register();
			new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
			return data;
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

		[Fact]
		public void TheEditorTutorialStartsFromItsButtonAndItsFirstStepsRun()
		{
			Start();
			SceneManager.LoadScene(Program.FirstScene);
			for (int i = 0; i < 300 && MainMenu.Instance == null; i++) EngineLoop.RunFrame();
			CurrentCustomBattleData.EDITOR_LOAD_AT_START = false;
			// The editor scene with the tutorial's data object and the two buttons it names
			CustomBattleEditor editor = null;
			Button placementButton = null, closeEnvironmentButton = null;
			SceneManager.RegisterScene("CustomBattleEditor", () =>
			{
				editor = BattleEditorTests.EditorScene();
				placementButton = Add<Button>("Placement", editor.gameObject);
				closeEnvironmentButton = Add<Button>("Close", editor.environmentSettingsPanel);
				CustomBattleEditorTutorialSystemData data = new GameObject("TutorialData").AddComponent<CustomBattleEditorTutorialSystemData>();
				data.placementPanelButton = placementButton;
				data.closeEnvironmentSettingsButton = closeEnvironmentButton;
			});
			List<string> errors = BattleEditorTests.Errors();
			// The main menu's button of the editor chapter
			Button button = new GameObject("TutorialButton").AddComponent<Button>();
			button.gameObject.AddComponent<TutorialButton>().chapter = 0;
			button.onClick.Invoke();
			EngineLoop.Run(3);

			TutorialSystem tutorial = TutorialSystem.Instance;
			Assert.Equal("CustomBattleEditor", SceneManager.GetActiveScene().name);
			Assert.True(tutorial.messagePanel.activeSelf);
			Assert.StartsWith("You can move the camera", tutorial.messagePanelText.text);
			Assert.True(tutorial.LockScreen);
			Assert.True(tutorial.continueButton.gameObject.activeSelf);

			tutorial.continueButton.onClick.Invoke();
			EngineLoop.Run(2);
			Assert.Equal("Click the marked button to edit the environment settings.", tutorial.messagePanelText.text);
			Assert.False(tutorial.LockScreen);
			Assert.True(tutorial.rectangularMarker.gameObject.activeSelf);
			Assert.Equal(editor.environmentSettingsButton.transform.position, tutorial.rectangularMarker.position);
			Assert.True(editor.environmentSettingsButton.interactable);
			Assert.False(editor.playButton.interactable);
			Assert.False(placementButton.interactable);
			Assert.DoesNotContain(errors, n => n.Contains("Tutorial"));
			EngineLoop.Reset();
		}

		[Fact]
		public void TheZombieSurvivalPanelShowsItsBuiltInMapAndStartsABattleOnIt()
		{
			Start();
			bool runtimeLoaded = false;
			SceneManager.RegisterScene("CustomBattleRuntime", () => runtimeLoaded = true);
			// The main menu's zombie survival panel with its map list, markers, tags and the closed equipment panel
			GameObject canvas = Ui("Canvas", null);
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			ZombieModePreparePanel panel = Add<ZombieModePreparePanel>("ZombieModePreparePanel", canvas);
			GameObject map = Ui("Map", panel.gameObject);
			panel.mapSourceImage = map.AddComponent<Image>();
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
			Assert.Equal(2, map.GetComponentsInChildren<RectTransform>().Count(n => n.name == "ZombieSpawn(Clone)"));
			Assert.Single(map.GetComponentsInChildren<RectTransform>(), n => n.name == "PlayerSpawn(Clone)");
			Assert.Equal(new[] { "Author: Ancient Warfare 3", "Size: Default", "Era: All" },
				panel.tagContainer.GetComponentsInChildren<Text>().Where(n => n.transform.parent.name == "Tag(Clone)").Select(n => n.text));

			panel.hungerThirstToggle.isOn = true;
			panel.playButton.onClick.Invoke();
			EngineLoop.RunFrame();
			Assert.True(runtimeLoaded);
			CustomBattleData battle = CurrentCustomBattleData.data;
			Assert.Equal(("Farm", 4, true, true, true), (battle.name, battle.gameModeIndex, battle.fromMainMenu, battle.gameOverOnPlayerDeath, battle.zombieSurvivalHungerThirst));
			Assert.Equal(new[] { -8, -8, -1 }, battle.objects.Where(n => n.id < 0).Select(n => n.id).OrderBy(n => n));
			Assert.Equal(-1, battle.equipmentData.primaryWeaponId);
			EngineLoop.Reset();
		}

		[Fact]
		public void AConsoleCommandTypedWithItsSuggestionClickedRunsAndPrintsItsOutput()
		{
			Start();
			// As GameManager.Init makes the console
			DebugConsole console = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/DebugConsole")).GetComponent<DebugConsole>();
			EngineLoop.RunFrame();
			Assert.False(console.IsOpen);
			Input.PressKey(console.activationKey);
			EngineLoop.RunFrame();
			Assert.True(console.IsOpen);

			InputField input = console.consoleInputField;
			input.Select();
			input.GetComponent<ConsoleInputField>().OnPointerClick(null);
			input.text = "info.sys";
			EngineLoop.RunFrame();
			ConsoleSuggestionItem suggestion = Assert.Single(console.consoleSuggestionList.GetComponentsInChildren<ConsoleSuggestionItem>());
			Assert.StartsWith("info.systemspecs", suggestion.text.text);
			suggestion.OnPointerClick(null);
			Assert.Equal("info.systemspecs", input.text);

			Input.PressKey(KeyCode.Return);
			EngineLoop.RunFrame();
			Assert.Contains("System specs:", console.consoleText.text);
			Assert.Equal("", input.text);
			EngineLoop.Reset();
		}
	}
}
