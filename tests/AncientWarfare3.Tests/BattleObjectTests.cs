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
			startPanel.AddComponent<UnscaledAnimation>().clips = new AnimationClip[2]; //opening and closing
			CustomBattleRuntime runtime = BattleEditorTests.Ui("Runtime", canvas).AddComponent<CustomBattleRuntime>();
			runtime.environmentGenerator = generator;
			runtime.startButton = BattleEditorTests.Ui("Start", startPanel).AddComponent<Button>();
			BattleEditorTests.Fill(runtime, 1);
			canvas.SetActive(true);
		}

		// The item of that name clicked in the placement list's tab, then its preview put down as a click does.
		static CustomBattleEditorUnit Place(CustomBattleEditor editor, CustomBattleEditor.PlacementItemType tab, string name, Vector3 position)
		{
			editor.placementTypeSwitch.SelectedIndex = (int)tab;
			editor.placementListView.ItemClicked(editor.placementListView.data.FindIndex(n => ((CustomBattleEditor.PlacementItemData)n).name == name));
			return PutDown(editor, position);
		}

		// A game-mode object's button, then its preview put down.
		static CustomBattleEditorUnit Place(CustomBattleEditor editor, Button button, Vector3 position)
		{
			button.onClick.Invoke();
			return PutDown(editor, position);
		}

		static CustomBattleEditorUnit PutDown(CustomBattleEditor editor, Vector3 position)
		{
			FieldInfo current = typeof(CustomBattleEditor).GetField("currentPreviewData", BindingFlags.Instance | BindingFlags.NonPublic);
			CustomBattleEditor.PreviewData preview = (CustomBattleEditor.PreviewData)current.GetValue(editor);
			GameObject go = preview.preview[0];
			go.transform.position = position;
			preview.preview = null;
			return go.GetComponent<CustomBattleEditorUnit>();
		}

		// A click on the surface at that point: the hit the engine's raycast gives there, then the editor's placement test of
		// its preview and the placement, as its Update makes them on a click.
		static CustomBattleEditorUnit Click(CustomBattleEditor editor, Collider surface, Vector3 point)
		{
			BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			CustomBattleEditor.PreviewData preview = (CustomBattleEditor.PreviewData)typeof(CustomBattleEditor).GetField("currentPreviewData", flags).GetValue(editor);
			GameObject go = preview.preview[0];
			go.transform.position = point;
			object hit = new RaycastHit { point = point, normal = Vector3.up };
			typeof(RaycastHit).GetField("m_Collider", flags).SetValue(hit, surface);
			object result = typeof(CustomBattleEditor).GetMethod("PreviewPlacementTest", flags).Invoke(editor, new[] { go, hit, true, new LayerMask(), false });
			Assert.True(((CustomBattleEditor.PlacementTestResult)result).allowPlacement, ((CustomBattleEditor.PlacementTestResult)result).errorMessage);
			object references = typeof(CustomBattleEditor).GetField("currentReferenceData", flags).GetValue(editor);
			typeof(CustomBattleEditor).GetMethod("PlacePreview", flags).Invoke(editor, new[] { go, hit, result, true, preview, references, false });
			return go.GetComponent<CustomBattleEditorUnit>();
		}

		static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

		static void NoErrors(IEnumerable<string> errors) => Assert.True(!errors.Any(), string.Join("\n", errors.Take(2)));

		[Fact]
		public void EachObjectPlacedInTheEditorIsSavedLoadedBackAndLoadedByTheBattleRuntime()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-objects-" + Guid.NewGuid().ToString("N"));
			//as a fresh start leaves them: no tutorial or campaign running
			CurrentCustomBattleData.tutorialIndex = -1;
			CurrentCustomBattleData.currentCampaign = null;
			List<string> errors = BattleEditorTests.Errors();
			try
			{
				Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "60" }));
				Assert.True(GameManager.IsMainMenu);
				SceneManager.RegisterScene("CustomBattleEditor", () => BattleEditorTests.EditorScene());
				SceneManager.RegisterScene("CustomBattleRuntime", RuntimeScene);
				SceneManager.LoadScene("CustomBattleEditor");
				EngineLoop.Run(2);
				CustomBattleEditor editor = CustomBattleEditor.Instance;

				// the object tab lists something in each filter category; one object of each kind and each environment object put down in rows (14 objects a row)
				ObjectDatabase.OD_Object[] objects = GameManager.objectDatabase.objects;
				editor.placementTypeSwitch.SelectedIndex = (int)CustomBattleEditor.PlacementItemType.Object;
				foreach (ObjectDatabase.OD_Object.ObjectFilterCategory category in Enum.GetValues(typeof(ObjectDatabase.OD_Object.ObjectFilterCategory)))
				{
					editor.objectFilterSelection.SetDisplayValue(category.ToString(), true);
					Assert.Equal(objects.Count(n => n.category == category || category == ObjectDatabase.OD_Object.ObjectFilterCategory.All), editor.placementListView.data.Count);
					Assert.NotEmpty(editor.placementListView.data);
				}
				var placed = objects.ToDictionary(n => n.name, n => Place(editor, CustomBattleEditor.PlacementItemType.Object, n.name, new Vector3(20 + ((n.id - 1) % 14 + 1) * 18, 0, 100 + (n.id - 1) / 14 * 25)));
				editor.environmentFilterSelection.SetDisplayValue("All", true);
				foreach (EnvironmentDatabase.ED_Object e in GameManager.environmentDatabase.objects)
					Place(editor, CustomBattleEditor.PlacementItemType.Environment, e.name, new Vector3(20 + e.id * 18, 0, 150));
				//the air vehicles at the height the editor puts them (their controller's default height), the ship at sea
				placed["Fighter"].transform.position = new Vector3(560, 35, 270);
				placed["Fighter"].transform.rotation = Quaternion.Euler(0, -90, 0); //EnableForRuntime sends it 500 m ahead: 200 m past the red spawner
				placed["Transport Plane"].transform.position = new Vector3(240, 80, 20);
				placed["Helicopter"].transform.position = new Vector3(180, 30, 100);
				placed["Galleon"].transform.position = new Vector3(150, 0, 270);
				placed["Jeep"].vehicleColorSettings = new CBO.VehicleColorSettings { materialIndex = 2 };
				placed["Sign"].signSettings = new CBO.SignSettings { textData = "Welcome" };
				placed["Tent"].objectColorSettings = new CBO.ObjectColorSettings(1);
				placed["Helicopter"].helicopterData = new CBO.HelicopterData { movementType = 1, wayPoints = new SerializableVector3[] { new Vector3(180, 0, 200), new Vector3(100, 0, 200) } };
				//red units from the spawner: two soldiers, one every second
				placed["Unit Spawner"].GetComponent<UnitSpawner>().SetQueue(new UnitSpawner.SpawningQueue(Unit.UnitType.Red, new List<UnitSpawner.SpawningQueue.SpawningQueueEntry> { new UnitSpawner.SpawningQueue.SpawningQueueEntry(1, 1f, null) }, 2));
				placed["Fighter"].warPlaneData = new CBO.WarPlaneData();
				placed["Transport Plane"].dropPlaneData = new CBO.DropPlaneData { dropPosition = new Vector3(240, 0, 200), dropPlaneUnitData = new List<CBO.DropPlaneData.DropPlaneUnitData> { new CBO.DropPlaneData.DropPlaneUnitData(2, 2, null) } };
				placed["Truck"].transportVehicleData = new CBO.TransportVehicleData { dropPosition = new Vector3(160, 0, 200), unitPlaceData = new List<CBO.TransportVehicleData.TransportVehicleUnitData> { new CBO.TransportVehicleData.TransportVehicleUnitData(2, 2, null) } };
				// Conquest: without home flags the editor shows each side's spawn area; then the game-mode objects
				editor.gameModeSelection.Index = 2;
				Assert.Equal(new[] { "SpawnArea_Blue(Clone)", "SpawnArea_Red(Clone)" }, UnityEngine.Object.FindObjectsOfType<Transform>().Where(n => n.name.StartsWith("SpawnArea")).Select(n => n.name).OrderBy(n => n));
				var special = new[] { editor.placeFlagButton, editor.placeBlueSpawnButton, editor.placeRedSpawnButton, editor.placeTargetButton, editor.placeHostageButton, editor.placeEvacZoneButton }
					.Select((b, i) => Place(editor, b, new Vector3(60 + i * 20, 0, 60))).ToArray();
				placed["Unit Spawner"].transform.position = new Vector3(60, 0, 70); //by the flag
				editor.unitSettingsPanel.ticketSelection.SetIndexFromInt(50);
				editor.waterAmountEnumSelection.SetDisplayValue(WaterAmount.Beach.ToString(), false);
				placed["Galleon"].shipBehaviour = new CBO.ShipBehaviour { type = CBO.ShipBehaviour.ShipBehaviourType.Landing };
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

				NoErrors(errors);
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
				CustomBattleRuntime runtime = UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>();
				GameObject startPanel = runtime.startButton.transform.parent.gameObject; //shown once the battle is prepared
				for (int i = 0; i < 600 && !startPanel.activeSelf; i++) EngineLoop.RunFrame();
				EngineLoop.Run(2);
				NoErrors(errors);
				Assert.True(CustomBattleRuntime.BattlePrepared);
				Assert.True(!runtime.errorPanel.activeSelf, runtime.errorText.text);

				// Start: the battle runs
				runtime.startButton.onClick.Invoke();
				T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(n => n.name.StartsWith(name));
				Assert.Equal("GroundVehicle_Snow", Find<ColorChangeableVehicle>("Jeep").renderers[0].sharedMaterial.name);
				Assert.Equal("Welcome", Find<TextSign>("Sign").text.text);
				Assert.Equal("Tent_Red", Find<ColorAdjustableObject>("Tent").GetComponent<MeshRenderer>().sharedMaterial.name);
				Assert.Null(Find<Tower>("Gate").transform.parent); //the gate stands on its own
				Assert.NotNull(Find<FXV.FXVShield>("ShieldFieldDome"));
				Ship ship = Find<Ship>("Galleon");
				Vehicle truck = Find<Vehicle>("Truck");
				Assert.Equal(new[] { "Seat1", "Seat2" }, truck.GetComponentsInChildren<AI>().Where(n => n != truck).Select(n => n.transform.parent.name));
				Helicopter helicopter = Find<Helicopter>("Helicopter");
				Flag flag = UnityEngine.Object.FindObjectOfType<Flag>();
				WarPlane fighter = Find<WarPlane>("Fighter");
				AI pilot = fighter.places[fighter.requiredUnitIndex].unitAI;
				DropPlane dropPlane = Find<DropPlane>("TransportPlane");
				float fighterClosest = float.MaxValue, dropPlaneClosest = float.MaxValue, helicopterClosest = float.MaxValue;
				Vector3? truckPathEnd = null;
				AC130 ac130 = null;
				AirdropPackage package = null;
				for (int i = 0; i < 60 * 25 && package == null; i++)
				{
					EngineLoop.RunFrame();
					System.Threading.Thread.Sleep(1); //the unit manager's worker thread, which gives the pilot his target, its time
					if (pilot.Target != null) fighterClosest = Mathf.Min(fighterClosest, Vector3.Distance(Flat(fighter.transform.position), Flat(pilot.Target.transform.position)));
					if (truck.CurrentPath != null && truck.CurrentPath.Count > 0) truckPathEnd = truck.CurrentPath.Last();
					helicopterClosest = Mathf.Min(helicopterClosest, Vector3.Distance(Flat(helicopter.transform.position), new Vector3(180, 0, 200)));
					if (dropPlane != null) dropPlaneClosest = Mathf.Min(dropPlaneClosest, Vector3.Distance(Flat(dropPlane.transform.position), new Vector3(240, 0, 200)));
					ac130 = ac130 ?? UnityEngine.Object.FindObjectOfType<AC130>();
					package = UnityEngine.Object.FindObjectOfType<AirdropPackage>();
				}
				Assert.True(ship.HasCoastTarget); //the ship target manager takes one ship a frame
				Assert.True(fighterClosest < 15f, "fighter " + fighterClosest); //over the enemy its pilot picked, as near as it drops its bombs
				Assert.True(dropPlaneClosest < 15f, "drop plane " + dropPlaneClosest);
				Assert.NotNull(package);
				Assert.True(Vector3.Distance(ac130.dropPosition - Vector3.up * 5f, package.transform.position) < 0.01f);
				Assert.True(helicopterClosest < 25f, "helicopter " + helicopterClosest); //within the 25 m it takes a waypoint as reached
				//the transport found its path to its drop position (driving it takes the wheels' physics, which the stand-in leaves out)
				Assert.True(truckPathEnd.HasValue && Vector3.Distance(Flat(truckPathEnd.Value), new Vector3(160, 0, 200)) < 5f, "truck path " + truckPathEnd);
				Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Parachute>().Count(n => n.transform.parent != null && n.transform.parent.name == "Rifleman"));
				Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Unit>().Count(n => n.name.StartsWith("Swordsman") && n.unitType == Unit.UnitType.Red && n.gameObject.activeInHierarchy));
				//the spawned soldiers have taken the flag
				Assert.Equal(Unit.UnitType.Red, flag.owner);
				NoErrors(errors);
			}
			finally
			{
				EngineLoop.Reset();
				Directory.Delete(data, true);
			}
		}

		[Fact]
		public void RedAndBlueVehiclesAircraftAndShipsFireAtEachOther()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-vehicles-" + Guid.NewGuid().ToString("N"));
			CurrentCustomBattleData.tutorialIndex = -1;
			CurrentCustomBattleData.currentCampaign = null;
			List<string> errors = BattleEditorTests.Errors();
			try
			{
				Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "60" }));
				SceneManager.RegisterScene("CustomBattleEditor", () => BattleEditorTests.EditorScene());
				SceneManager.RegisterScene("CustomBattleRuntime", RuntimeScene);
				SceneManager.LoadScene("CustomBattleEditor");
				EngineLoop.Run(2);
				CustomBattleEditor editor = CustomBattleEditor.Instance;
				editor.waterAmountEnumSelection.SetDisplayValue(WaterAmount.Beach.ToString(), false);

				// the galleons clicked onto the sea 60 m apart, to fight; the jeeps 40 m apart on land
				editor.placementTypeSwitch.SelectedIndex = (int)CustomBattleEditor.PlacementItemType.Object;
				editor.objectFilterSelection.SetDisplayValue("All", true);
				Collider sea = new GameObject("Sea").AddComponent<BoxCollider>();
				CustomBattleEditorUnit[] galleons = new[] { ("Galleon", 150), ("Galleon (Red)", 210) }.Select(g =>
				{
					editor.placementListView.ItemClicked(editor.placementListView.data.FindIndex(n => ((CustomBattleEditor.PlacementItemData)n).name == g.Item1));
					return Click(editor, sea, new Vector3(g.Item2, 0, 270));
				}).ToArray();
				Assert.Equal(new[] { Unit.UnitType.Blue, Unit.UnitType.Red }, galleons.Select(n => n.unitType));
				foreach (CustomBattleEditorUnit galleon in galleons) galleon.shipBehaviour = new CBO.ShipBehaviour { type = CBO.ShipBehaviour.ShipBehaviourType.Attack };
				Place(editor, CustomBattleEditor.PlacementItemType.Object, "Jeep (Red)", new Vector3(150, 0, 150));
				Place(editor, CustomBattleEditor.PlacementItemType.Object, "Jeep", new Vector3(150, 0, 190));
				// the helicopter set to rockets; the blue fighter with two bombs for ground targets, the red one after air targets
				Place(editor, CustomBattleEditor.PlacementItemType.Object, "Helicopter", new Vector3(150, 30, 40)).helicopterData = new CBO.HelicopterData { useMissles = true };
				Place(editor, CustomBattleEditor.PlacementItemType.Object, "Fighter", new Vector3(150, 35, -200)).warPlaneData =
					new CBO.WarPlaneData { bombList = new List<CBO.WarPlaneData.WarPlaneBombEntry> { new CBO.WarPlaneData.WarPlaneBombEntry(1, 2) } };
				CustomBattleEditorUnit redFighter = Place(editor, CustomBattleEditor.PlacementItemType.Object, "Fighter (Red)", new Vector3(150, 35, 600));
				redFighter.transform.rotation = Quaternion.Euler(0, 180, 0);
				redFighter.warPlaneData = new CBO.WarPlaneData { warPlaneTargetMode = CBO.WarPlaneData.WarPlaneTargetMode.Air };
				EngineLoop.Run(2);
				editor.saveButton.onClick.Invoke();
				editor.fileBrowser.nameInputField.text = "Vehicles";
				editor.fileBrowser.confirmButton.onClick.Invoke();
				EngineLoop.Run(3);

				errors.Clear();
				editor.playButton.onClick.Invoke();
				EngineLoop.RunFrame();
				CustomBattleRuntime runtime = UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>();
				GameObject startPanel = runtime.startButton.transform.parent.gameObject;
				for (int i = 0; i < 600 && !startPanel.activeSelf; i++) EngineLoop.RunFrame();
				Assert.True(!runtime.errorPanel.activeSelf, runtime.errorText.text);
				runtime.startButton.onClick.Invoke();
				T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(n => n.name.StartsWith(name));
				Ship blueShip = Find<Ship>("Galleon"), redShip = Find<Ship>("RedGalleon");
				AI redCrew = Find<Vehicle>("RedJeep").places[0].currentAI;
				Helicopter helicopter = Find<Helicopter>("Helicopter");
				WarPlane fighter = Find<WarPlane>("Fighter");
				ModernWeapon machineGun = helicopter.weapons[1].weapon, fighterGun = Find<WarPlane>("RedFighter").modernWeapons[0];
				bool blueShipFired = false, redShipFired = false, rocketAtRed = false;
				for (int i = 0; i < 60 * 25 && !(blueShipFired && redShipFired && rocketAtRed && fighter.bombDropJobs.Count == 0
					&& machineGun.MagazineContent < machineGun.magazineCapacity && fighterGun.MagazineContent < fighterGun.magazineCapacity); i++)
				{
					EngineLoop.RunFrame();
					System.Threading.Thread.Sleep(1); //the unit manager's worker thread hands out the targets
					blueShipFired |= blueShip.cooldown.Any(n => n > 0);
					redShipFired |= redShip.cooldown.Any(n => n > 0);
					AI pilot = helicopter.places[helicopter.requiredIndex].unitAI;
					rocketAtRed |= helicopter.weapons[0].rockets.Count < 2 && pilot.Target != null && pilot.Target.GetComponent<Unit>().unitType == Unit.UnitType.Red;
				}
				EngineLoop.Run(30); //the bombs arm a quarter of a second after they are let go
				Assert.True(blueShipFired && redShipFired, "ships " + blueShipFired + " " + redShipFired);
				Assert.Equal(Unit.UnitType.Blue, redCrew.Target.GetComponent<Unit>().unitType);
				Assert.True(rocketAtRed, "rockets " + helicopter.weapons[0].rockets.Count);
				Assert.True(machineGun.MagazineContent < machineGun.magazineCapacity, "the helicopter's gunner");
				//the fighter's bomb under it and the one from its bay, let go and armed
				Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Grenade>().Count(n => n.name.StartsWith("Bomb") && n.transform.parent == null && !n.deactivated));
				Assert.Empty(fighter.bombDropJobs);
				Assert.True(fighterGun.MagazineContent < fighterGun.magazineCapacity, "the red fighter's gun");
				NoErrors(errors);
			}
			finally
			{
				EngineLoop.Reset();
				Directory.Delete(data, true);
			}
		}
	}
}
