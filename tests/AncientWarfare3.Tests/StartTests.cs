using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AncientWarfare3.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace AncientWarfare3.Tests
{
	// The start as the host runs it: the first scene, the loading scene with the real GameManager.Init, the main menu.
	public class StartTests
	{
		[Fact]
		public void TheStartReachesTheMainMenuWithTheSavedCustomUnitInTheUnitDatabase()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-start-" + Guid.NewGuid().ToString("N"));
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
				UnitDatabase.UD_Unit custom = Assert.Single(GameManager.unitDatabase.customUnits);
				Assert.Equal("Axeman", custom.name);
				Assert.Equal(10000, custom.id);
				Assert.Equal(150, custom.customUnitData.additionalData.health);
				Assert.NotNull(custom.blueIcon);
				Assert.NotNull(custom.redIcon);
			}
			finally
			{
				EngineLoop.Reset();
				Directory.Delete(data, true);
			}
		}
	}
}
