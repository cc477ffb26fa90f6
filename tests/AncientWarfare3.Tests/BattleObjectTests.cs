using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AncientWarfare3.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using CBO = CustomBattleData.CustomBattleObject;

namespace AncientWarfare3.Tests
{
	// The shipped battle objects: each object, environment object and game-mode object placed in the editor, saved,
	// loaded back, and the battle runtime loading that battle with them.
	public class BattleObjectTests
	{
		// The runtime's scene: its canvas with the loading and error panels and the start button, the terrain generator,
		// the end game panel, the unit manager, squad controller and zombie mode, and the camera.
		static void RuntimeScene()
		{
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			new GameObject("UnitManager").AddComponent<UnitManagerV2>();
			new GameObject("SquadController").AddComponent<SquadController>();
			new GameObject("ZombieMode").AddComponent<ZombieMode>();
			GameObject canvas = BattleEditorTests.Ui("Canvas");
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			BattleEditorTests.Make(typeof(AsyncOperationPanel), "Loading", canvas, 1);
			RandomEnvironmentGenerator generator = new GameObject("RandomEnvironmentGenerator").AddComponent<RandomEnvironmentGenerator>();
			generator.environments = Enum.GetValues(typeof(TerrainType)).Cast<TerrainType>().Select(t => new RandomEnvironmentData()).ToArray();
			generator.cloudPrefabs = new[] { new GameObject("Cloud") };
			generator.sun = new GameObject("Sun").AddComponent<Light>();
			generator.skyDome = new GameObject("SkyDome").transform;
			GameObject startPanel = BattleEditorTests.Ui("StartPanel", canvas);
			startPanel.AddComponent<UnscaledAnimation>();
			CustomBattleRuntime runtime = BattleEditorTests.Ui("Runtime", canvas).AddComponent<CustomBattleRuntime>();
			runtime.environmentGenerator = generator;
			runtime.startButton = BattleEditorTests.Ui("Start", startPanel).AddComponent<Button>();
			BattleEditorTests.Fill(runtime, 1);
			EndGamePanel panel = runtime.endGamePanel;
			panel.endMenuButtons = new Button[0];
			canvas.SetActive(true);
		}

		static CustomBattleEditorUnit Place(CustomBattleEditor.PreviewData item, Vector3 position)
		{
			GameObject go = CustomBattleEditor.GetPrefabInstance(item);
			CustomBattleEditor.PreparePreviewUnit(go, item);
			go.transform.position = position;
			return go.GetComponent<CustomBattleEditorUnit>();
		}

		// A game-mode object's button, then the preview put down as a click does.
		static CustomBattleEditorUnit PlaceSpecial(CustomBattleEditor editor, Button button, Vector3 position)
		{
			button.onClick.Invoke();
			FieldInfo current = typeof(CustomBattleEditor).GetField("currentPreviewData", BindingFlags.Instance | BindingFlags.NonPublic);
			CustomBattleEditor.PreviewData preview = (CustomBattleEditor.PreviewData)current.GetValue(editor);
			GameObject go = preview.preview[0];
			go.transform.position = position;
			preview.preview = null;
			return go.GetComponent<CustomBattleEditorUnit>();
		}

		static void NoErrors(IEnumerable<string> errors) => Assert.True(!errors.Any(), string.Join("\n", errors.Take(2)));

		[Fact]
		public void EachObjectPlacedInTheEditorIsSavedLoadedBackAndLoadedByTheBattleRuntime()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-objects-" + Guid.NewGuid().ToString("N"));
			List<string> errors = BattleEditorTests.Errors();
			try
			{
				Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "40" }));
				SceneManager.RegisterScene("CustomBattleEditor", () => BattleEditorTests.EditorScene());
				SceneManager.RegisterScene("CustomBattleRuntime", RuntimeScene);
				// the spectator's HUD (issue 25 ships it; until then a bare one)
				if (Resources.Load<GameObject>("Prefabs/SpectateHUD") == null)
					Resources.RegisterPrefab("Prefabs/SpectateHUD", () => new GameObject("SpectateHUD"));
				SceneManager.LoadScene("CustomBattleEditor");
				EngineLoop.Run(2);
				CustomBattleEditor editor = CustomBattleEditor.Instance;

				// one of each object (a row of them 20 m apart) and environment object
				ObjectDatabase.OD_Object[] objects = GameManager.objectDatabase.objects;
				Assert.Equal(Enum.GetValues(typeof(ObjectDatabase.OD_Object.ObjectFilterCategory)).Length - 1, objects.Select(n => n.category).Distinct().Count());
				var placed = objects.ToDictionary(n => n.name, n => Place(new CustomBattleEditor.PreviewData(null, n.id, Unit.UnitType.None, true), new Vector3(40 + n.id * 20, 0, 100)));
				foreach (EnvironmentDatabase.ED_Object e in GameManager.environmentDatabase.objects)
					Place(new CustomBattleEditor.PreviewData(null, e.id, Unit.UnitType.None, false, false, false, true), new Vector3(40 + e.id * 20, 0, 150));
				placed["Jeep"].vehicleColorSettings = new CBO.VehicleColorSettings { materialIndex = 2 };
				placed["Sign"].signSettings = new CBO.SignSettings { textData = "Welcome" };
				placed["Tent"].objectColorSettings = new CBO.ObjectColorSettings(1);
				placed["Fighter"].warPlaneData = new CBO.WarPlaneData();
				placed["Transport Plane"].dropPlaneData = new CBO.DropPlaneData { dropPosition = new Vector3(200, 0, 200) };
				placed["Truck"].transportVehicleData = new CBO.TransportVehicleData { dropPosition = new Vector3(300, 0, 300) };
				// the game-mode objects
				var special = new[] { editor.placeFlagButton, editor.placeBlueSpawnButton, editor.placeRedSpawnButton, editor.placeTargetButton, editor.placeHostageButton, editor.placeEvacZoneButton }
					.Select((b, i) => PlaceSpecial(editor, b, new Vector3(60 + i * 20, 0, 60))).ToArray();
				editor.gameModeSelection.Index = 2;
				editor.airdropEnumSelection.SetDisplayValue(CustomBattleData.AirdropInterval._30s.ToString(), false);
				EngineLoop.Run(2);

				editor.saveButton.onClick.Invoke();
				editor.fileBrowser.nameInputField.text = "Objects";
				editor.fileBrowser.confirmButton.onClick.Invoke();
				EngineLoop.Run(3);
				foreach (CustomBattleEditorUnit unit in CustomBattleEditorUnit.Instances.ToArray()) UnityEngine.Object.Destroy(unit.gameObject);
				EngineLoop.RunFrame();
				errors.Clear();
				editor.loadButton.onClick.Invoke();
				editor.fileBrowser.nameInputField.text = "Objects";
				editor.fileBrowser.confirmButton.onClick.Invoke();
				for (int i = 0; i < 20 && AsyncOperationPanel.Instance.IsActive; i++) EngineLoop.RunFrame();
				EngineLoop.RunFrame();

				NoErrors(errors.Where(n => !n.Contains("Panel.Update") && !n.Contains("FindButtons")));
				CustomBattleEditorUnit[] loaded = CustomBattleEditorUnit.Instances.ToArray();
				Assert.Equal(objects.Select(n => n.id), loaded.Where(n => n.isObject).Select(n => n.id).OrderBy(n => n));
				Assert.Equal(new[] { 1, 2, 3 }, loaded.Where(n => n.isEnvironment).Select(n => n.id).OrderBy(n => n));
				Assert.Equal(new[] { -7, -6, -5, -4, -3, -2 }, loaded.Where(n => n.id < 0).Select(n => n.id).OrderBy(n => n));
				CustomBattleEditorUnit jeep = loaded.Single(n => n.isObject && n.id == 5);
				Assert.Equal("GroundVehicle_Snow", jeep.GetComponent<MeshRenderer>().sharedMaterial.name);

				// Play: the runtime loads the battle
				errors.Clear();
				editor.playButton.onClick.Invoke();
				EngineLoop.RunFrame();
				for (int i = 0; i < 600 && !CustomBattleRuntime.BattlePrepared; i++) EngineLoop.RunFrame();
				NoErrors(errors);
				Assert.True(CustomBattleRuntime.BattlePrepared);
			}
			finally
			{
				EngineLoop.Reset();
				Directory.Delete(data, true);
			}
		}
	}
}
