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
			// The canvas stays inactive while its components are added and filled. Components on
			// an inactive object do not get Awake or OnEnable until it is switched on at the end.
			// So the runtime starts with its generator, start button and panels already set.
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			BattleEditorTests.Make(typeof(AsyncOperationPanel), "Loading", canvas, 1);
			RandomEnvironmentGenerator generator = new GameObject("RandomEnvironmentGenerator").AddComponent<RandomEnvironmentGenerator>();
			// There is one empty environment for each TerrainType value. The second test indexes
			// this array by (int)TerrainType.Plains, which holds while the enum's values run 0, 1,
			// 2 and so on.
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
			Select(editor, tab, name);
			return PutDown(editor, position);
		}

		static void Select(CustomBattleEditor editor, CustomBattleEditor.PlacementItemType tab, string name)
		{
			// The tab is switched first, because the list's data changes with the tab and is
			// searched afterwards.
			editor.placementTypeSwitch.SelectedIndex = (int)tab;
			// A name the tab does not list gives FindIndex -1.
			editor.placementListView.ItemClicked(editor.placementListView.data.FindIndex(n => ((CustomBattleEditor.PlacementItemData)n).name == name));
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
			// The object is taken out of the preview, so it stays where it was put.
			preview.preview = null;
			return go.GetComponent<CustomBattleEditorUnit>();
		}

		// The click that puts the preview down, as the editor's preview update does it: the mouse ray's hit on the collider at
		// the point (the physics engine's part) adjusts the preview's position, passes the placement test and places it.
		static CustomBattleEditorUnit Click(CustomBattleEditor editor, Collider collider, Vector3 point)
		{
			object hit = new RaycastHit { point = point, normal = Vector3.up };
			// The hit is boxed into an object first, because RaycastHit is a struct. Setting its
			// private collider field through reflection on a plain local would change a copy. On
			// the box, the change reaches the calls below.
			typeof(RaycastHit).GetField("m_Collider", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hit, collider);
			object Call(string method, params object[] args) => typeof(CustomBattleEditor).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, args);
			object Field(string name) => typeof(CustomBattleEditor).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
			CustomBattleEditor.PreviewData preview = (CustomBattleEditor.PreviewData)Field("currentPreviewData");
			GameObject go = preview.preview[0];
			// The editor's methods get the arguments in this array, and the later calls read the
			// hit back from adjust[2]. If a method takes the hit by ref, Invoke writes the changed
			// value back into the array, so every step sees it.
			object[] adjust = { preview, go, hit };
			go.transform.position = (Vector3)Call("PreviewAdjustPosition", adjust);
			// The placement test runs against the TerrainPlane layer only. It has to allow the
			// placement, or PlacePreview would be handed a result the editor refused.
			var result = (CustomBattleEditor.PlacementTestResult)Call("PreviewPlacementTest", go, adjust[2], false, (LayerMask)LayerMask.GetMask("TerrainPlane"), false);
			Assert.True(result.allowPlacement, result.errorMessage);
			Call("PlacePreview", go, adjust[2], result, true, preview, Field("currentReferenceData"), false);
			return go.GetComponent<CustomBattleEditorUnit>();
		}

		/// <summary>
		/// Height is dropped, so distances to ground points compare aircraft flying 30 to 80 m up
		/// by x and z only.
		/// </summary>
		static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

		// From a fresh start in a new data folder (as it leaves them: no tutorial or campaign running) to the editor's scene,
		// the runtime's scene registered for Play; the errors logged from then on.
		static CustomBattleEditor OpenEditor(out string data, out List<string> errors)
		{
			EngineLoop.Reset();
			// A new folder for each test, so no test sees another's saves or settings.
			data = Path.Combine(Path.GetTempPath(), "aw3-objects-" + Guid.NewGuid().ToString("N"));
			// Static state another test may have left is reset before the game starts.
			CurrentCustomBattleData.tutorialIndex = -1;
			CurrentCustomBattleData.currentCampaign = null;
			errors = BattleEditorTests.Errors();
			// The game runs for 60 frames and has to end with code 0 in the main menu.
			Assert.Equal(0, Program.Main(new[] { "--data", data, "--frames", "60" }));
			Assert.True(GameManager.IsMainMenu);
			SceneManager.RegisterScene("CustomBattleEditor", () => BattleEditorTests.EditorScene());
			SceneManager.RegisterScene("CustomBattleRuntime", RuntimeScene);
			SceneManager.LoadScene("CustomBattleEditor");
			EngineLoop.Run(2);
			return CustomBattleEditor.Instance;
		}

		// The battle saved through the file browser, everything placed deleted, the battle loaded back.
		static void SaveAndLoadBack(CustomBattleEditor editor, string name, List<string> errors)
		{
			editor.saveButton.onClick.Invoke();
			editor.fileBrowser.nameInputField.text = name;
			editor.fileBrowser.confirmButton.onClick.Invoke();
			EngineLoop.Run(3);
			// The instances are copied before destroying, because the set may change while it is
			// walked. Destroy only takes effect at the end of a frame, so the next frame has to
			// run before the load. Otherwise the loaded units would sit beside the old ones.
			foreach (CustomBattleEditorUnit unit in CustomBattleEditorUnit.Instances.ToArray()) UnityEngine.Object.Destroy(unit.gameObject);
			EngineLoop.RunFrame();
			// The errors are cleared here, so the check after this call sees only what loading
			// logs. Anything logged while saving is dropped.
			errors.Clear();
			editor.loadButton.onClick.Invoke();
			editor.fileBrowser.nameInputField.text = name;
			editor.fileBrowser.confirmButton.onClick.Invoke();
			// This waits at most 20 frames for the loading panel to hide, then runs one more
			// frame.
			for (int i = 0; i < 20 && AsyncOperationPanel.Instance.IsActive; i++) EngineLoop.RunFrame();
			EngineLoop.RunFrame();
		}

		// Play: the runtime loads the battle, without an error, up to its start button.
		static CustomBattleRuntime Play(CustomBattleEditor editor, List<string> errors)
		{
			errors.Clear();
			editor.playButton.onClick.Invoke();
			EngineLoop.RunFrame();
			CustomBattleRuntime runtime = UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>();
			GameObject startPanel = runtime.startButton.transform.parent.gameObject; //shown once the battle is prepared
			// This waits at most 600 frames for the start panel.
			for (int i = 0; i < 600 && !startPanel.activeSelf; i++) EngineLoop.RunFrame();
			EngineLoop.Run(2);
			NoErrors(errors);
			Assert.True(CustomBattleRuntime.BattlePrepared);
			Assert.True(!runtime.errorPanel.activeSelf, runtime.errorText.text);
			return runtime;
		}

		// Back to the main menu, as the game leaves a battle (its scene flags off), the world cleared and the data folder deleted.
		static void Close(string data)
		{
			// The folder is deleted last, after the scene has been left and the world cleared.
			SceneManager.LoadScene("MainMenu");
			EngineLoop.Reset();
			Directory.Delete(data, true);
		}

		/// <summary>
		/// Only the first two errors go into the message.
		/// </summary>
		static void NoErrors(IEnumerable<string> errors) => Assert.True(!errors.Any(), string.Join("\n", errors.Take(2)));

		[Fact]
		public void EachObjectPlacedInTheEditorIsSavedLoadedBackAndLoadedByTheBattleRuntime()
		{
			CustomBattleEditor editor = OpenEditor(out string data, out List<string> errors);
			try
			{

				// the object tab lists something in each filter category; one object of each kind and each environment object put down in rows (14 objects a row)
				ObjectDatabase.OD_Object[] objects = GameManager.objectDatabase.objects;
				editor.placementTypeSwitch.SelectedIndex = (int)CustomBattleEditor.PlacementItemType.Object;
				foreach (ObjectDatabase.OD_Object.ObjectFilterCategory category in Enum.GetValues(typeof(ObjectDatabase.OD_Object.ObjectFilterCategory)))
				{
					editor.objectFilterSelection.SetDisplayValue(category.ToString(), true);
					// All lists every object; each other category lists just its own.
					Assert.Equal(objects.Count(n => n.category == category || category == ObjectDatabase.OD_Object.ObjectFilterCategory.All), editor.placementListView.data.Count);
					Assert.NotEmpty(editor.placementListView.data);
				}
				// Objects go down in rows of 14, 18 m apart along x and 25 m apart along z. Id 1
				// stands at (38, 0, 100), id 14 at (272, 0, 100) and id 15 at (38, 0, 125).
				var placed = objects.ToDictionary(n => n.name, n => Place(editor, CustomBattleEditor.PlacementItemType.Object, n.name, new Vector3(38 + (n.id - 1) % 14 * 18, 0, 100 + (n.id - 1) / 14 * 25)));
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
				// This is checked before the game-mode buttons are used, since the spawn areas are
				// shown only while there are no home flags.
				Assert.Equal(new[] { "SpawnArea_Blue(Clone)", "SpawnArea_Red(Clone)" }, UnityEngine.Object.FindObjectsOfType<Transform>().Where(n => n.name.StartsWith("SpawnArea")).Select(n => n.name).OrderBy(n => n));
				var special = new[] { editor.placeFlagButton, editor.placeBlueSpawnButton, editor.placeRedSpawnButton, editor.placeTargetButton, editor.placeHostageButton, editor.placeEvacZoneButton }
					.Select((b, i) => Place(editor, b, new Vector3(60 + i * 20, 0, 60))).ToArray();
				placed["Unit Spawner"].transform.position = new Vector3(60, 0, 70); //by the flag
				editor.unitSettingsPanel.ticketSelection.SetIndexFromInt(50);
				editor.waterAmountEnumSelection.SetDisplayValue(WaterAmount.Beach.ToString(), false);
				placed["Galleon"].shipBehaviour = new CBO.ShipBehaviour { type = CBO.ShipBehaviour.ShipBehaviourType.Landing };
				editor.airdropEnumSelection.SetDisplayValue(CustomBattleData.AirdropInterval._30s.ToString(), false);
				EngineLoop.Run(2);

				SaveAndLoadBack(editor, "Objects", errors);

				NoErrors(errors);
				CustomBattleEditorUnit[] loaded = CustomBattleEditorUnit.Instances.ToArray();
				Assert.Equal(objects.Select(n => n.id), loaded.Where(n => n.isObject).Select(n => n.id).OrderBy(n => n));
				Assert.Equal(GameManager.environmentDatabase.objects.Select(n => n.id), loaded.Where(n => n.isEnvironment).Select(n => n.id).OrderBy(n => n));
				// The six game-mode objects load back with the ids -7 to -2, one each.
				Assert.Equal(new[] { -7, -6, -5, -4, -3, -2 }, loaded.Where(n => n.id < 0).Select(n => n.id).OrderBy(n => n));
				// The jeep's colour index, set before saving, comes back as this material.
				CustomBattleEditorUnit jeep = loaded.Single(n => n.isObject && n.id == 5);
				Assert.Equal("GroundVehicle_Snow", jeep.GetComponent<MeshRenderer>().sharedMaterial.name);

				// Play: the runtime loads the battle
				CustomBattleRuntime runtime = Play(editor, errors);

				// Start: the battle runs
				runtime.startButton.onClick.Invoke();
				// Matches by name prefix and takes the first. A name asked for here must not also
				// begin another object of the same type.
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
				// The loop runs for at most 60 × 25 frames and stops once the airdrop package
				// exists. The aircraft pass over their targets and fly on, so the nearest distance
				// each one reached is kept rather than its last one.
				for (int i = 0; i < 60 * 25 && package == null; i++)
				{
					EngineLoop.RunFrame();
					System.Threading.Thread.Sleep(1); //the unit manager's worker thread, which gives the pilot his target, its time
					if (pilot.Target != null) fighterClosest = Mathf.Min(fighterClosest, Vector3.Distance(Flat(fighter.transform.position), Flat(pilot.Target.transform.position)));
					if (truck.CurrentPath != null && truck.CurrentPath.Count > 0) truckPathEnd = truck.CurrentPath.Last();
					helicopterClosest = Mathf.Min(helicopterClosest, Vector3.Distance(Flat(helicopter.transform.position), new Vector3(180, 0, 200)));
					// The check lets the loop go on if the drop plane object is destroyed on its
					// way.
					if (dropPlane != null) dropPlaneClosest = Mathf.Min(dropPlaneClosest, Vector3.Distance(Flat(dropPlane.transform.position), new Vector3(240, 0, 200)));
					// Once found, the AC130 is kept by ??, which does not use Unity's
					// destroyed-object check. Its drop position can still be read after the plane
					// has gone.
					ac130 = ac130 ?? UnityEngine.Object.FindObjectOfType<AC130>();
					package = UnityEngine.Object.FindObjectOfType<AirdropPackage>();
				}
				Assert.True(ship.HasCoastTarget); //the ship target manager takes one ship a frame
				Assert.True(fighterClosest < 15f, "fighter " + fighterClosest); //over the enemy its pilot picked, as near as it drops its bombs
				Assert.True(dropPlaneClosest < 15f, "drop plane " + dropPlaneClosest);
				Assert.NotNull(package);
				// The package stands 5 m below the AC130's drop position.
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
				Close(data);
			}
		}

		// What the editor and the runtime tell apart: the unit database's tank, MLRS and ground drone; the zeppelin, the towers
		// with a dog cage and a horse stable, two castle wall pieces (the second snapped to the first's attachment point), a
		// bridge over the river, a barricade (an obstacle) with a lantern hung on it, a trench and ruins (an environment obstacle)
		// placed in the editor, saved, loaded back and played on a flat plain with a river along x at z 38..81 (seed 777).
		// Physics queries hit nothing here: the test gives the editor the hits of its mouse ray where a placement needs them and,
		// in the battle, the dependency the ray under the lantern finds; the grid's nodes under the barricade, found by an
		// overlap test, cannot be left out.
		[Fact]
		public void VehiclesTowersAndBuildingPartsPlacedInTheEditorDoTheirPartInTheBattle()
		{
			CustomBattleEditor editor = OpenEditor(out string data, out List<string> errors);
			try
			{
				//the battle's scene grows trees of the plains
				SceneManager.RegisterScene("CustomBattleRuntime", () =>
				{
					RuntimeScene();
					RandomEnvironmentData plains = UnityEngine.Object.FindObjectOfType<RandomEnvironmentGenerator>().environments[(int)TerrainType.Plains];
					plains.treeAmount = 400;
					plains.treeObjects = new[] { new RandomEnvironmentData.EnvironmentObject { prefab = TerrainGenerationTests.Quad("Tree") } };
				});
				editor.terrainBiomeSelection.SetDisplayValue(TerrainType.Plains.ToString(), false);
				editor.terrainTopologyEnumSelection.SetDisplayValue(TerrainHeightType.Flat.ToString(), false);
				editor.waterAmountEnumSelection.SetDisplayValue(WaterAmount.River.ToString(), false);
				editor.placeTreesToggle.SetIsOnWithoutEvent(true);
				editor.seedInputField.text = "777";
				editor.EditTerrainPanelRebuild();
				EngineLoop.Run(70);
				// At seed 777 the river's bed lies more than 1 m under (150, 44), where the bridge
				// is put.
				Assert.True(RandomEnvironmentGenerator.CurrentHeightmap.GetExactHeight(150, 44) < -1f);

				var blue = new[] { "Tank", "MLRS", "Ground Drone" }.Select((n, i) => Place(editor, CustomBattleEditor.PlacementItemType.BlueUnit, n, new Vector3(60 + i * 40, 0, 120))).ToArray();
				for (int i = 0; i < 3; i++)
					Place(editor, CustomBattleEditor.PlacementItemType.RedUnit, "Rifleman", new Vector3(60 + i * 40, 0, i == 1 ? 200 : 160));
				Place(editor, CustomBattleEditor.PlacementItemType.RedUnit, "Rifleman", new Vector3(240, 0, 230)); //by the dog cage
				editor.objectFilterSelection.SetDisplayValue("All", true);
				editor.environmentFilterSelection.SetDisplayValue("All", true);
				CustomBattleEditorUnit Put(string name, Vector3 position) => Place(editor, CustomBattleEditor.PlacementItemType.Object, name, position);
				Put("Zeppelin", new Vector3(200, 40, 120));
				Put("Dog Cage Tower", new Vector3(240, 0, 200));
				Put("Horse Stable", new Vector3(30, 0, 250));
				Put("Bridge", new Vector3(150, 0, 44.5f)); //level with the banks its ends stand on
				Put("Barricade", new Vector3(100, 0, 260));
				Put("Lantern", new Vector3(100, 1.5f, 260)); //on the barricade
				Place(editor, CustomBattleEditor.PlacementItemType.Environment, "Ruins", new Vector3(150, 0, 220));
				//the trench clicked on the ground stands on it and cuts the editor's terrain under it by its depth
				Select(editor, CustomBattleEditor.PlacementItemType.Object, "Trench");
				Collider terrain = CustomTerrain.Instance.GetComponent<MeshCollider>();
				TerrainHole trench = Click(editor, terrain, new Vector3(270, 0, 250)).GetComponent<TerrainHole>();
				Assert.Equal(0f, trench.transform.position.y);
				// The terrain mesh's vertices are compared at three times their stored values. A
				// cut vertex stored at y -0.5 therefore stands at -1.5, the trench's depth.
				Vector3[] cut = CustomTerrain.Instance.GetComponent<MeshFilter>().sharedMesh.vertices.Where(v => trench.AreaContainsPoint(v * 3f)).ToArray();
				Assert.NotEmpty(cut);
				Assert.All(cut, v => Assert.Equal(-1.5f, v.y * 3f, 3));
				//the first wall piece clicked on the ground; the editor then shows the next one at its attachment points, one clicked
				Select(editor, CustomBattleEditor.PlacementItemType.Object, "Castle Wall");
				CustomBattleEditorUnit wall = Click(editor, terrain, new Vector3(200, 0, 260));
				Collider next = wall.GetComponent<ModularBuilding>().AttachmentPoints.First(n => n.transform.localPosition.z > 0).GetComponentInChildren<MeshCollider>();
				Assert.True(next.gameObject.activeInHierarchy);
				CustomBattleEditorUnit snapped = Click(editor, next, new Vector3(200.7f, 0, 263.2f));
				// The snapped piece stands at the attachment point, 4 m past the first along z,
				// not at the clicked point.
				Assert.Equal(new Vector3(200, 0, 264), snapped.transform.position);
				EngineLoop.Run(2);

				SaveAndLoadBack(editor, "Kinds", errors);
				NoErrors(errors);
				CustomBattleEditorUnit[] loaded = CustomBattleEditorUnit.Instances.ToArray();
				Assert.Equal(blue.Select(n => n.id), loaded.Where(n => n.unitType == Unit.UnitType.Blue && !n.isObject).Select(n => n.id).OrderBy(n => n));
				string[] names = { "Zeppelin", "Dog Cage Tower", "Horse Stable", "Castle Wall", "Castle Wall", "Bridge", "Barricade", "Lantern", "Trench" };
				Assert.Equal(names.OrderBy(n => n), loaded.Where(n => n.isObject).Select(n => GameManager.objectDatabase.objects[n.id - 1].name).OrderBy(n => n));
				Assert.Contains(loaded, n => n.GetComponent<CastleBuildingPart>() != null && n.transform.position == new Vector3(200, 0, 264));

				CustomBattleRuntime runtime = Play(editor, errors);
				T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(n => n.name.StartsWith(name));
				// The trench cut 1.5 m into the ground, the trees keep away from the ruins
				TerrainHeightmap map = RandomEnvironmentGenerator.CurrentHeightmap;
				// (270, 249) lies inside the trench and (270, 240) outside it.
				Assert.Equal((-1.5f, 0f), (map.GetExactHeight(270, 249), map.GetExactHeight(270, 240)));
				Vector3[] trees = CustomTerrain.Instance.GetComponentsInChildren<MeshFilter>().Where(n => n.name == "Tree").SelectMany(n => n.sharedMesh.vertices).ToArray();
				Assert.NotEmpty(trees);
				// No tree vertex lies within 15 m of the ruins, measured flat.
				Assert.DoesNotContain(trees, v => Vector3.Distance(Flat(v), new Vector3(150, 0, 220)) < 15f);
				// The navigation grid holds the bridge's deck over the river, joined to the ground at its ends; its walkable
				// object and the barricade's obstacle are gone once the grid is calculated
				LandMovementSystemData grid = LandMovementSystemManager.Instance.GetData(LandMovementSystemLayer.Unit);
				LandMovementSurfaceObject deck = Find<LandMovementSurfaceObject>("Bridge");
				LandMovementSystemNode[] deckNodes = deck.providedNodeIndices.Select(i => grid.nodes[i]).ToArray();
				// The deck provides 93 nodes, all walkable and 0.5 m up.
				Assert.Equal(93, deckNodes.Length);
				Assert.All(deckNodes, n => Assert.True(n.Walkable && n.worldPos.y == 0.5f));
				Assert.Contains(deckNodes, n => n.worldPos == new Vector3(150, 0.5f, 44.5f) && map.GetExactHeight(150, 44.5f) < -1f);
				// An index below 300 × 300 = 90000 counts here as a ground node. A deck node with
				// one as a neighbour joins the deck to the ground.
				Assert.Contains(deckNodes[0].neighbours, i => i < 300 * 300 && grid.nodes[i].Walkable);
				Assert.Null(deck.GetComponentInChildren<WalkableObject>());
				Assert.False(Find<Transform>("Barricade").Find("Blocker").gameObject.activeSelf);
				// The castle wall pieces joined at their ends
				CastleBuildingPart[] walls = UnityEngine.Object.FindObjectsOfType<CastleBuildingPart>().OrderBy(n => n.transform.position.z).ToArray();
				// With the pieces ordered by z, each one's only attached part is the other.
				Assert.Equal(new[] { walls[1], walls[0] }, walls.Select(n => n.attachmentPoints.Select(a => a.attachedPart).Single(a => a != null)));
				Assert.Equal(walls[1].GetComponent<ModularBuilding>(), walls[0].GetComponent<ModularBuilding>().AttachmentPoints.Single(n => n.attachedPart != null).attachedPart);
				// The wolf waits out of its cage, the horses out of their stable, of the side holding it
				Wolf_AI wolf = UnityEngine.Object.FindObjectOfType<Wolf_AI>();
				Assert.Null(wolf.transform.parent);
				Tower stable = Find<Tower>("HorseStable");
				Horse[] horses = UnityEngine.Object.FindObjectsOfType<Horse>();
				Assert.Equal(2, horses.Length);
				// Owner must not be None, or every horse could match it without being assigned a
				// side.
				Assert.All(horses, n => Assert.True(n.transform.parent == null && n.GetComponent<Unit>().unitType == stable.Owner && stable.Owner != Unit.UnitType.None));

				// The battle: the tank and the MLRS fire at red units, the drone takes one as its target, the zeppelin flies to
				// its crew's, the wolf goes for one and its cage breaks open
				runtime.startButton.onClick.Invoke();
				Tank tank = Find<Tank>("Tank"), mlrs = Find<Tank>("MLRS");
				GroundDrone drone = UnityEngine.Object.FindObjectOfType<GroundDrone>();
				WarPlane zeppelin = Find<WarPlane>("Zeppelin");
				Vector3 zeppelinStart = zeppelin.transform.position;
				DogCage cage = UnityEngine.Object.FindObjectOfType<DogCage>();
				bool Red(AI ai) => ai.Target != null && ai.Target.unitType == Unit.UnitType.Red;
				bool tankFired = false;
				Assert.True(UnitAITests.RunUntil(() =>
				{
					// The tank's shot is latched once seen, since its projectile may be gone by
					// the time the other conditions hold. It counts as the tank's when it carries
					// 150 damage, belongs to Blue and flies within 10° of the tank's target.
					tankFired |= Red(tank) && UnityEngine.Object.FindObjectsOfType<Projectile>().Any(n => n.damage == 150f && n.ownerType == Unit.UnitType.Blue
						&& Vector3.Angle(n.GetComponent<Rigidbody>().velocity, tank.Target.transform.position - n.transform.position) < 10f);
					return tankFired && Red(mlrs) && UnityEngine.Object.FindObjectsOfType<MLRS_Rocket>().Any(n => n.transform.parent == null) && Red(drone)
						&& Vector3.Distance(zeppelin.transform.position, zeppelinStart) > 10f && Red(wolf) && cage == null;
				}, 60 * 30), $"tank {tankFired}, MLRS {Red(mlrs)}, drone {Red(drone)}, zeppelin {zeppelin.transform.position}, wolf {Red(wolf)}, cage {cage != null}");
				// Once its cage breaks, the dog cage tower loses its Tower component.
				Assert.Null(Find<Transform>("DogCageTower").GetComponent<Tower>());

				// The lantern hangs on the barricade (the dependency the runtime's ray under it finds): it falls when that goes
				GameObject barricade = Find<Transform>("Barricade").gameObject, lantern = Find<Transform>("Lantern").gameObject;
				// The dependency is set by hand, since the runtime's ray under the lantern hits
				// nothing here.
				lantern.GetComponent<RuntimeDependencyObject>().SetDependsOn(barricade, false, 1.5f);
				barricade.GetComponent<RuntimeDependencyObject>().AddPlacedOn(lantern);
				barricade.GetComponent<HealthComponent>().ForceKill();
				// The lantern falls: its Rigidbody is no longer kinematic once the barricade is
				// killed.
				Assert.False(lantern.GetComponent<Rigidbody>().isKinematic);
				NoErrors(errors);
			}
			finally
			{
				Close(data);
			}
		}

		// A red unit spawner left with an empty queue and a blue soldier in a Normal battle: the spawner finishes without an
		// error and, red having nobody, blue wins.
		[Fact]
		public void AUnitSpawnerWithAnEmptyQueueFinishesAndTheBattleEnds()
		{
			CustomBattleEditor editor = OpenEditor(out string data, out List<string> errors);
			try
			{
				//the end game panel on the canvas beside the runtime's panel, which hides once the battle starts
				SceneManager.RegisterScene("CustomBattleRuntime", () =>
				{
					RuntimeScene();
					UnityEngine.Object.FindObjectOfType<CustomBattleRuntime>().endGamePanel = CampaignTests.EndPanel(BattleEditorTests.Ui("EndGamePanel"));
				});
				Place(editor, CustomBattleEditor.PlacementItemType.BlueUnit, "Rifleman", new Vector3(60, 0, 120));
				editor.objectFilterSelection.SetDisplayValue("All", true);
				Place(editor, CustomBattleEditor.PlacementItemType.Object, "Unit Spawner", new Vector3(60, 0, 200)).GetComponent<UnitSpawner>()
					.SetQueue(new UnitSpawner.SpawningQueue(Unit.UnitType.Red, new List<UnitSpawner.SpawningQueue.SpawningQueueEntry>(), 1));
				EngineLoop.Run(2);
				CustomBattleRuntime runtime = Play(editor, errors);
				runtime.startButton.onClick.Invoke();
				Assert.True(UnitAITests.RunUntil(() => runtime.endGamePanel.Ended, 60 * 10), "not ended");
				Assert.Equal("Blue Victory!", runtime.endGamePanel.backgroundText.text);
				NoErrors(errors);
			}
			finally
			{
				Close(data);
			}
		}

		// The object database's red and blue vehicles, aircraft and galleons (clicked onto the sea) placed in the editor, saved,
		// loaded back and played: the ships fire at each other, the red jeep's crew takes a blue target, the helicopter's rockets
		// and gunner fire, the fighter lets its two bombs go and the red one fires its gun.
		[Fact]
		public void RedAndBlueVehiclesAircraftAndShipsFireAtEachOther()
		{
			CustomBattleEditor editor = OpenEditor(out string data, out List<string> errors);
			try
			{
				editor.waterAmountEnumSelection.SetDisplayValue(WaterAmount.Beach.ToString(), false);

				// the galleons clicked onto the sea 60 m apart, to fight; the jeeps 40 m apart on land
				editor.objectFilterSelection.SetDisplayValue("All", true);
				Collider sea = new GameObject("Sea").AddComponent<BoxCollider>();
				// The sea collider only carries the click. The galleons stand 60 m apart, at x 150
				// and x 210 along z 270.
				CustomBattleEditorUnit[] galleons = new[] { ("Galleon", 150), ("Galleon (Red)", 210) }.Select(g =>
				{
					Select(editor, CustomBattleEditor.PlacementItemType.Object, g.Item1);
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
				// The red fighter starts at z 600, turned to face back toward the others.
				redFighter.transform.rotation = Quaternion.Euler(0, 180, 0);
				redFighter.warPlaneData = new CBO.WarPlaneData { warPlaneTargetMode = CBO.WarPlaneData.WarPlaneTargetMode.Air };
				EngineLoop.Run(2);
				SaveAndLoadBack(editor, "Vehicles", errors);
				NoErrors(errors);

				CustomBattleRuntime runtime = Play(editor, errors);
				runtime.startButton.onClick.Invoke();
				T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(n => n.name.StartsWith(name));
				Ship blueShip = Find<Ship>("Galleon"), redShip = Find<Ship>("RedGalleon");
				AI redCrew = Find<Vehicle>("RedJeep").places[0].currentAI;
				Helicopter helicopter = Find<Helicopter>("Helicopter");
				WarPlane fighter = Find<WarPlane>("Fighter");
				ModernWeapon machineGun = helicopter.weapons[1].weapon, fighterGun = Find<WarPlane>("RedFighter").modernWeapons[0];
				bool blueShipFired = false, redShipFired = false, rocketAtRed = false;
				// The loop runs at most 60 × 25 frames and stops early once every weapon has been
				// seen firing.
				for (int i = 0; i < 60 * 25 && !(blueShipFired && redShipFired && rocketAtRed && fighter.bombDropJobs.Count == 0
					&& machineGun.MagazineContent < machineGun.magazineCapacity && fighterGun.MagazineContent < fighterGun.magazineCapacity); i++)
				{
					EngineLoop.RunFrame();
					System.Threading.Thread.Sleep(1); //the unit manager's worker thread hands out the targets
					// A cooldown above zero means that ship has fired. It is latched, since the
					// cooldown runs back down.
					blueShipFired |= blueShip.cooldown.Any(n => n > 0);
					redShipFired |= redShip.cooldown.Any(n => n > 0);
					AI pilot = helicopter.places[helicopter.requiredIndex].unitAI;
					// Fewer than two rockets left, while the pilot's target is red, counts as a
					// rocket fired at red.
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
				Close(data);
			}
		}
	}
}
