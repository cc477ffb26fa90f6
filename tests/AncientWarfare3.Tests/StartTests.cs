/*
 * Runs Program.Main end to end on a temporary data folder and checks the static game state the
 * start leaves. The first test seeds the folder first: Subscribe publishes items as another user
 * and subscribes to them as the default local user, and a custom unit is written as XML beside its
 * two PNG icons. After Main, it reads the unit and prefab databases. The second test runs Main
 * twice on one folder, changing settings through the menu in between. Before the second run it
 * resets the static settings, so only what the first run persisted can restore the choices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AncientWarfare3.Host;
using Steamworks;
using Steamworks.Ugc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace AncientWarfare3.Tests
{
	// The start as the host runs it: the first scene, the loading scene with the real GameManager.Init, the main menu.
	public class StartTests
	{
		[Fact]
		public void TheStartReachesTheMainMenuWithTheSavedCustomUnitAndTheSubscribedItemsInTheirDatabases()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-start-" + Guid.NewGuid().ToString("N"));
			Subscribe(data);
			// The trailing slash is needed because file names are joined to this path by string
			// concatenation.
			string units = Path.Combine(data, "CustomUnits") + "/";
			Directory.CreateDirectory(units);

			// A custom unit saved as the unit creator saves it: its data as XML and its two icons beside it.
			var unit = new CustomUnitCreator.CustomUnitData
			{
				name = "Axeman",
				description = "Saved before the start",
				data = new UnitEquipment.UnitEquipmentData { weaponId = 1 },
				additionalData = new CustomUnitCreator.CustomUnitData.AdditionalData(30, 2, 150, 1, true, 1, false, 1)
			};
			using (var writer = new StreamWriter(units + "Axeman.xml"))
				new XmlSerializer(typeof(CustomUnitCreator.CustomUnitData)).Serialize(writer, unit);
			File.WriteAllBytes(units + "Axeman[Blue].png", new Texture2D(8, 8).EncodeToPNG());
			File.WriteAllBytes(units + "Axeman[Red].png", new Texture2D(8, 8).EncodeToPNG());

			var exceptions = new List<string>();
			Application.logMessageReceived += (condition, stackTrace, type) =>
			{
				// Only entries logged as exceptions are kept; errors and warnings do not fail the
				// test.
				if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace);
			};

			try
			{
				Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "60" }));

				Assert.Empty(exceptions);
				Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
				Assert.True(GameManager.IsMainMenu);
				Assert.NotNull(MainMenu.Instance);
				Assert.Equal(1, GameManager.unitDatabase.units[0].equipmentData.weaponId);
				// The locally saved Axeman comes first, followed by the two subscribed units in
				// the order they were published.
				Assert.Equal(new[] { "Axeman", "Archer", "Pikeman" }, Array.ConvertAll(GameManager.unitDatabase.customUnits, u => u.name));
				Assert.All(GameManager.unitDatabase.customUnits, u => Assert.NotNull(u.redIcon));
				UnitDatabase.UD_Unit custom = GameManager.unitDatabase.customUnits[0];
				Assert.Equal(10000, custom.id);
				// 150 is the third argument given to AdditionalData above.
				Assert.Equal(150, custom.customUnitData.additionalData.health);
				Assert.NotNull(custom.blueIcon);
				Assert.NotNull(custom.redIcon);
				CustomPrefabDatabase.CP_Object prefab = Assert.Single(GameManager.customPrefabDatabase.objects);
				Assert.Equal("Stone wall", prefab.name);
				Assert.NotNull(prefab.rectIcon);
				Assert.NotNull(CustomTerrain.Instance);
			}
			finally
			{
				EngineLoop.Reset();
				Directory.Delete(data, true);
			}
		}

		[Fact]
		public void SettingsChangedOnTheFirstStartAreInEffectAtTheNextStart()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-start-" + Guid.NewGuid().ToString("N"));
			try
			{
				// The first start: the player opens the settings, picks another crosshair and colour and a shorter shadow distance
				Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "60" }));
				GameObject panel = MainMenu.Instance.settingsPanel;
				Assert.False(panel.activeSelf);
				SettingsPanelManager.Instance.ShowPanel();
				UI_Selection crosshairColor = Array.Find(panel.GetComponentsInChildren<IntSelectionPlayerPrefs>(), p => p.settingsVariableName == "crosshairColor").GetComponent<UI_Selection>();
				crosshairColor.rightButton.onClick.Invoke();
				UI_Selection crosshair = Array.Find(panel.GetComponentsInChildren<RangedIntSelectionPlayerPrefs>(), p => p.settingsVariableName == "crosshairType").GetComponent<UI_Selection>();
				crosshair.rightButton.onClick.Invoke();
				SettingsPanel settings = panel.GetComponent<SettingsPanel>();
				settings.categorySwitch.buttons[1].onClick.Invoke();
				panel.GetComponentInChildren<GraphicsSettingsPanel>().shadowDistanceSelection.leftButton.onClick.Invoke();
				settings.closeButton.onClick.Invoke();
				Assert.False(panel.activeSelf);

				// The next start, the game's settings as a new process has them, before the settings are opened
				Settings.crosshairColor = Settings.crosshairType = 0;
				QualitySettings.shadowDistance = 150f;
				EngineLoop.Reset();
				Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "60" }));
				Assert.False(MainMenu.Instance.settingsPanel.activeSelf);
				Assert.Equal((int)Crosshair.CrosshairColor.Black, Settings.crosshairColor);
				// One right click on each selection gives these values.
				Assert.Equal(1, Settings.crosshairType);
				Assert.Equal(GraphicSettings.ShadowDistance.High.ToFloat(), QualitySettings.shadowDistance);
			}
			finally
			{
				// Resetting here keeps the chosen crosshair settings from carrying into other
				// tests.
				Settings.crosshairColor = Settings.crosshairType = 0;
				EngineLoop.Reset();
				Directory.Delete(data, true);
			}
		}

		// Two units and a prefab published by another player and subscribed to by the local one, as the workshop panels do.
		static void Subscribe(string data)
		{
			Program.UseDataFolder(data);
			new GameObject("SteamManager").AddComponent<SteamManager>().Init();
			// Both reload flags are set so the workshop loaders read the subscriptions during the
			// start.
			CustomUnitWorkshopLoader.requireUnitReload = CustomPrefabWorkshopLoader.requiredPrefabReload = true;
			var published = new List<ulong>();
			// The items are published as a different user, so they are not the local player's own.
			SteamClient.SetLocalUserForTest(76561198000000003UL, "Creator");
			var units = new TSteamWorkshopV2<CustomUnitCreator.CustomUnitData>("/CustomUnit_SteamWorkshop/", new[] { "Customunit" }, new[] { "Prefab", "Campaign" });
			foreach (string name in new[] { "Archer", "Pikeman" })
				published.Add(units.CreateItem(new TWorkshopItemData(name, "A unit", TWorkshopItemData.WorkshopVisibility.Public), new CustomUnitCreator.CustomUnitData { name = name, data = new UnitEquipment.UnitEquipmentData() }).Result.FileId);
			var prefabs = new TSteamWorkshopV2<CustomPrefabData>("/Prefab_Workshop/", new[] { "Prefab" }, new[] { "Customunit", "Campaign" });
			published.Add(prefabs.CreateItem(new TWorkshopItemData("Stone wall", "A prefab", TWorkshopItemData.WorkshopVisibility.Public), new CustomPrefabData(new SerializableVector3(0, 0, 0), new CustomBattleData.CustomBattleObject[0]) { name = "Stone wall" }).Result.FileId);
			SteamClient.SetLocalUserForTest(76561198000000001UL, "LocalPlayer");
			foreach (ulong id in published)
				Assert.True(Item.GetAsync(id).Result.Value.Subscribe().Result);
			EngineLoop.Reset();
		}
	}
}
