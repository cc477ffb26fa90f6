/*
 * Drives the custom battle editor end to end, from a fresh scene through its save, load, play and
 * preview buttons. Editor resets the engine loop, points the game's and Steam's data folders at a
 * new temporary folder and loads the shipped databases into GameManager. EditorScene then builds
 * the editor's canvas, using Make and Fill to create, by reflection, every serialized reference
 * the editor and its panels read. Tests put units down with Place, work the file browser through
 * Browse and advance time with EngineLoop. Logged errors come from Errors, and file contents are
 * checked on disk. Static state (GameManager databases, CurrentCustomBattleData,
 * MessageSystem.Instance, AsyncOperationPanel.Instance, CustomBattleEditorUnit.Instances) carries
 * between calls, so each test starts with Editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AncientWarfare3.Tests
{
	// The custom battle editor: placed units and objects saved through the file browser, loaded back, handed to the runtime.
	public class BattleEditorTests
	{
		/// <summary>
		/// Empty subclasses that Make substitutes when a field is typed UI_ListViewItem or
		/// UI_StackPanelItem, so the component it adds is of a type declared here.
		/// </summary>
		class Row : UI_ListViewItem { }
		class Cell : UI_StackPanelItem { }

		/// <summary>
		/// Maps the field name an enum selection is made for to the type name its targetEnum is
		/// given; '+' joins a nested type to its outer type, as reflection names them. Names not
		/// listed fall back to "Unit+UnitEra" in Make.
		/// </summary>
		static readonly Dictionary<string, string> enums = new Dictionary<string, string>
		{
			["terrainBiomeSelection"] = "TerrainType", ["terrainTopologyEnumSelection"] = "TerrainHeightType", ["terrainSizeEnumSelection"] = "TerrainSize",
			["cloudAmountEnumSelection"] = "CloudAmount", ["waterAmountEnumSelection"] = "WaterAmount", ["fogAmountEnumSelection"] = "FogAmount",
			["dayNightCycleSelection"] = "DayNightCycleSetting", ["airdropEnumSelection"] = "CustomBattleData+AirdropInterval",
			["unitEraSelection"] = "Unit+UnitEra", ["unitFilterSelection"] = "CustomBattleEditor+PlacementFilter", ["bookmarkFilterSelection"] = "CustomBattleEditor+PlacementItemType",
			["objectFilterSelection"] = "ObjectDatabase+OD_Object+ObjectFilterCategory", ["environmentFilterSelection"] = "EnvironmentDatabase+ED_Object+EnvironmentObjectType",
		};

		/// <summary>
		/// Passing false to SetParent keeps the new object's local position, rotation and scale
		/// instead of adjusting them to keep its world pose.
		/// </summary>
		internal static GameObject Ui(string name, GameObject parent = null)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent.transform, false);
			return go;
		}

		// A scene object for a serialized field of the given type, its own fields filled the same way down to the depth.
		internal static object Make(Type t, string name, GameObject parent, int depth)
		{
			// A GameObject field gets a bare UI object, and a Material field gets a new
			// Standard-shader material; neither is filled further.
			if (t == typeof(GameObject)) return Ui(name, parent);
			if (t == typeof(Material)) return new Material(Shader.Find("Standard"));
			if (t == typeof(UI_ListViewItem)) t = typeof(Row);
			if (t == typeof(UI_StackPanelItem)) t = typeof(Cell);
			// Non-component and abstract types give null, which Fill takes as "leave the field
			// unset".
			if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) return null;
			GameObject go = Ui(name, parent);
			// Selections get a Text child for their display and two buttons offset 50 left and
			// right of centre.
			if (typeof(UI_Selection).IsAssignableFrom(t) || t == typeof(UI_EnumSelection))
			{
				Ui("Text", go).AddComponent<Text>();
				Ui("Left", go).AddComponent<Button>().GetComponent<RectTransform>().anchoredPosition = new Vector2(-50, 0);
				Ui("Right", go).AddComponent<Button>().GetComponent<RectTransform>().anchoredPosition = new Vector2(50, 0);
			}
			// List views and stack panels get a ScrollRect whose 200 by 100 viewport holds a
			// Content child, where their items go.
			if (t == typeof(UI_ListView) || t == typeof(UI_StackPanel))
			{
				ScrollRect sr = go.AddComponent<ScrollRect>();
				sr.viewport = Ui("Viewport", go).GetComponent<RectTransform>();
				sr.viewport.sizeDelta = new Vector2(200, 100);
				sr.content = Ui("Content", sr.viewport.gameObject).GetComponent<RectTransform>();
			}
			// Toggle buttons and list or stack items get an Image and a 50 by 20 size.
			if (t == typeof(UI_ToggleButton) || typeof(UI_ListViewItem).IsAssignableFrom(t) || typeof(UI_StackPanelItem).IsAssignableFrom(t))
			{
				go.AddComponent<Image>();
				go.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 20);
			}
			// A GameObject always has a transform, so RectTransform and Transform fields take the
			// object's own; any other type reuses a component already added above (such as the
			// ScrollRect) before adding a new one.
			Component c = t == typeof(RectTransform) || t == typeof(Transform) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
			// The lookup uses the field name, because Fill names each made object after the field
			// it fills.
			if (c is UI_EnumSelection e) e.targetEnum = enums.TryGetValue(name, out string en) ? en : "Unit+UnitEra";
			// A ranged int selection gets the range 0 to 100 and no data list. Other selections
			// get the seven entries "0" to "6" (indexes 0 to 6), but only when a Text child was
			// found to show them.
			if (c is UI_RangedIntSelection r) r.range = new Vector2Int(0, 100);
			else if (c is UI_Selection s && (s.displayText = go.GetComponentInChildren<Text>()) != null) s.SetData(new[] { "0", "1", "2", "3", "4", "5", "6" });
			// Depth counts the levels still to fill. Fill(editor, 3) makes the editor's fields at
			// depth 3, and those fill their own fields at depth 2, then 1, then 0, where filling
			// stops.
			if (depth > 0) Fill(c, depth - 1);
			return c;
		}

		/// <summary>
		/// Fills only public instance fields typed as a UnityEngine.Object that would be serialized
		/// and are still null, so references set earlier are kept. Each new object is parented
		/// under the component's own GameObject.
		/// </summary>
		internal static void Fill(Component c, int depth)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector)) || !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || (UnityEngine.Object)f.GetValue(c) != null)
					continue;
				object v = Make(f.FieldType, f.Name, c.gameObject, depth);
				if (v != null) f.SetValue(c, v);
			}
		}

		// The editor's scene with the shipped databases.
		static CustomBattleEditor Editor(out string folder)
		{
			EngineLoop.Reset();
			// Each call gets its own folder, so files saved by one test never meet another's; the
			// file assertions look under this folder.
			folder = Path.Combine(Path.GetTempPath(), "aw3-editor-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Application.persistentDataPath = folder;
			Steamworks.SteamClient.DataFolder = folder;
			// Clearing these keeps a battle left by an earlier test from being loaded into this
			// editor.
			CurrentCustomBattleData.data = null;
			CurrentCustomBattleData.EDITOR_LOAD_AT_START = false;

			AncientWarfare3.Host.Program.Register();
			// The editor reads the databases from these static GameManager fields.
			GameManager.unitDatabase = Resources.Load<UnitDatabase>("CustomAssets/UnitDatabase");
			GameManager.objectDatabase = Resources.Load<ObjectDatabase>("CustomAssets/ObjectDatabase");
			GameManager.equipmentDatabase = Resources.Load<EquipmentDatabase>("CustomAssets/EquipmentDatabase");
			GameManager.environmentDatabase = Resources.Load<EnvironmentDatabase>("CustomAssets/EnvironmentDatabase");

			return EditorScene();
		}

		// The editor's scene: its canvas (with the canvas group the editor fades) with every panel it holds, the loading panel, a camera and the sun.
		internal static CustomBattleEditor EditorScene()
		{
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			new GameObject("Sun").AddComponent<Light>().type = LightType.Directional;
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			GameObject canvas = Ui("Canvas", null);
			// The canvas stays inactive while it is built, so its components' Awake and OnEnable
			// run at activation, after every reference has been filled.
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			canvas.AddComponent<CanvasGroup>();
			// The loading and message panels are made before the editor; tests later reach them as
			// AsyncOperationPanel.Instance and MessageSystem.Instance.
			Make(typeof(AsyncOperationPanel), "Loading", canvas, 1);
			Make(typeof(MessageSystem), "Messages", canvas, 1);
			CustomBattleEditor editor = canvas.AddComponent<CustomBattleEditor>();
			Fill(editor, 3);
			editor.fileBrowser.stackPanel.itemPrefab = (UI_FileBrowserItem)Make(typeof(UI_FileBrowserItem), "FileItem", canvas, 1);
			Make(typeof(UI_ListView), "List", editor.unitSettingsPanel.gameObject, 1);
			PlacementItem item = (PlacementItem)Make(typeof(PlacementItem), "PlacementItem", canvas, 1);
			// Make gave this plain ScrollRect no content and this Button no Image, since neither
			// type takes those branches, so both are added here.
			item.nameScrollRect.content = Ui("Content", item.nameScrollRect.gameObject).GetComponent<RectTransform>();
			item.variantsButton.image = item.variantsButton.gameObject.AddComponent<Image>();
			editor.placementListView.itemPrefab = item;
			editor.controlsPanelItemPrefab = ((Component)Make(typeof(ControlsPanelItem), "ControlsItem", canvas, 1)).gameObject; //the controls a preview shows
			// Each list view on the equipment panel gets its own item prefab.
			foreach (FieldInfo f in typeof(EquipmentPanel).GetFields())
				if (f.GetValue(editor.equipmentPanel) is UI_ListView list)
					list.itemPrefab = (EquipmentPanelItem)Make(typeof(EquipmentPanelItem), "EquipmentItem", canvas, 1);
			editor.objectsToActivateOneFrame = new[] { editor.unitSettingsPanel.gameObject };
			//the placement list's tabs, one for each kind of item
			editor.placementTypeSwitch.buttons = Enum.GetNames(typeof(CustomBattleEditor.PlacementItemType)).Select(n => Ui(n, editor.placementTypeSwitch.gameObject).AddComponent<Image>().gameObject.AddComponent<Button>()).ToArray();
			//the panels open when asked for, as in the scene
			foreach (FieldInfo f in typeof(CustomBattleEditor).GetFields())
				if (f.GetValue(editor) is MonoBehaviour panel && (f.FieldType.Name.EndsWith("Panel") || panel is UI_FileBrowser))
					panel.gameObject.SetActive(false);
			// Activation runs Awake and OnEnable with all references set; panels switched off
			// above stay inactive until opened.
			canvas.SetActive(true);
			EngineLoop.RunFrame();
			return editor;
		}

		// A unit or object placed as the editor's preview makes it: the database's instance made an editor unit, then put down.
		static CustomBattleEditorUnit Place(CustomBattleEditor.PreviewData item, Vector3 position, float yaw)
		{
			// The same two steps the editor takes for a preview. The result is positioned and
			// rotated about y only, so yaw 90 faces +x.
			GameObject go = CustomBattleEditor.GetPrefabInstance(item);
			CustomBattleEditor.PreparePreviewUnit(go, item);
			go.transform.position = position;
			go.transform.rotation = Quaternion.Euler(0, yaw, 0);
			return go.GetComponent<CustomBattleEditorUnit>();
		}

		/// <summary>
		/// The browser confirms whatever action the opening button asked for: the save button
		/// writes CustomBattles/&lt;name&gt;.xml, and the load button reads it.
		/// </summary>
		static void Browse(CustomBattleEditor editor, Button open, string name)
		{
			open.onClick.Invoke();
			editor.fileBrowser.nameInputField.text = name;
			editor.fileBrowser.confirmButton.onClick.Invoke();
		}

		/// <summary>
		/// Collects errors and exceptions, each with its stack, from the moment of the call;
		/// callers clear the list before a step to check only what that step logs.
		/// </summary>
		internal static List<string> Errors()
		{
			List<string> errors = new List<string>();
			Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(text + stack); };
			return errors;
		}

		[Fact]
		public void SavedBattleLoadsBackWithItsPlacedUnitsAndObjectAndPlayHandsItToTheRuntime()
		{
			CustomBattleEditor editor = Editor(out string folder);
			List<string> errors = Errors();
			// Blue goes at x 10, the crate at x 15 and red at x 50; these x values set the order
			// asserted after loading.
			CustomBattleEditorUnit blue = Place(new CustomBattleEditor.PreviewData(null, 1, Unit.UnitType.Blue), new Vector3(10, 0, 20), 90);
			blue.behaviour = new CustomBattleData.CustomBattleObject.UnitBehaviour(CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol,
				CustomBattleData.CustomBattleObject.UnitBehaviour.AttackRange._2x, new SerializableVector3[] { new Vector3(30, 0, 40) }, true, 0.8f);
			CustomBattleEditorUnit red = Place(new CustomBattleEditor.PreviewData(null, 1, Unit.UnitType.Red), new Vector3(50, 2, 60), 180);
			CustomBattleEditorUnit crate = Place(new CustomBattleEditor.PreviewData(null, 1, Unit.UnitType.None, true), new Vector3(15, 0, 25), 45);
			crate.buildingBehaviour = new CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour { buildingFaction = CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Red, allowDestruction = false };
			crate.objectColorSettings = new CustomBattleData.CustomBattleObject.ObjectColorSettings(3);
			editor.gameModeSelection.Index = 5;

			Browse(editor, editor.saveButton, "Siege");
			EngineLoop.Run(3);
			string file = Path.Combine(folder, "CustomBattles", "Siege.xml");
			Assert.True(File.Exists(file));
			Assert.False(editor.fileBrowser.gameObject.activeSelf);

			// Resetting the mode and removing the blue unit makes the load prove it restores both.
			editor.gameModeSelection.Index = 0;
			Destroy(blue.gameObject);
			errors.Clear();
			Browse(editor, editor.loadButton, "Siege");
			// Loading runs behind the loading panel, so this waits up to 20 frames while it shows,
			// then one more frame.
			for (int i = 0; i < 20 && AsyncOperationPanel.Instance.IsActive; i++) EngineLoop.RunFrame();
			EngineLoop.RunFrame();

			// Messages containing Panel.Update or FindButtons are left out. At most two are
			// joined, which keeps the failure text short.
			Assert.Equal("", string.Join("\n", errors.Where(n => !n.Contains("Panel.Update") && !n.Contains("FindButtons")).Take(2)));
			// Sorted by x (10, 15, 50), the loaded units are blue, crate, red, the order of the
			// tuples below.
			CustomBattleEditorUnit[] units = CustomBattleEditorUnit.Instances.OrderBy(n => n.transform.position.x).ToArray();
			Assert.Equal(3, units.Length);
			// The red unit placed before the save is gone, so the load replaced every placed unit
			// with new instances.
			Assert.DoesNotContain(red, units);
			Assert.Equal(new[] { (1, Unit.UnitType.Blue, false), (1, Unit.UnitType.None, true), (1, Unit.UnitType.Red, false) }, units.Select(n => (n.id, n.unitType, n.isObject)));
			Assert.Equal(new[] { new Vector3(10, 0, 20), new Vector3(15, 0, 25), new Vector3(50, 2, 60) }, units.Select(n => n.transform.position));
			// The angles are rounded because eulerAngles is read back from a quaternion with small
			// float errors, such as 89.99998 for 90.
			Assert.Equal(new[] { 90f, 45f, 180f }, units.Select(n => Mathf.Round(n.transform.eulerAngles.y)));
			Assert.Equal(CustomBattleData.CustomBattleObject.UnitBehaviour.BehaviourType.Patrol, units[0].behaviour.behaviourType);
			Assert.Equal(0.8f, units[0].behaviour.skill);
			Assert.Equal(new Vector3(30, 0, 40), (Vector3)units[0].behaviour.wayPoints[0]);
			Assert.False(units[1].buildingBehaviour.allowDestruction);
			Assert.Equal(CustomBattleData.CustomBattleObject.BuildingDestructionBehaviour.BuildingFaction.Red, units[1].buildingBehaviour.buildingFaction);
			Assert.Equal(3, units[1].objectColorSettings.colorIndex);
			Assert.Equal(5, editor.gameModeSelection.Index);

			// Play copies the loaded battle, named after its file, into CurrentCustomBattleData
			// for the runtime.
			editor.playButton.onClick.Invoke();
			Assert.Equal("Siege", CurrentCustomBattleData.data.name);
			Assert.Equal(3, CurrentCustomBattleData.data.objects.Length);
			Assert.Equal(5, CurrentCustomBattleData.data.gameModeIndex);
		}

		// The navigation preview's button: each step after an await goes on in a later frame on the main thread; the grid
		// of the terrain's navigation data is shown in its panel, and the panel's close button takes it away.
		[Fact]
		public void NavigationPreviewShowsTheNavigationGridAndClosesIt()
		{
			CustomBattleEditor editor = Editor(out string folder);
			List<string> errors = Errors();
			editor.previewNavigationButton.onClick.Invoke();
			// Up to 600 frames are allowed for the awaited steps to open the panel.
			for (int i = 0; i < 600 && !editor.navPreviewPanel.gameObject.activeSelf; i++) EngineLoop.RunFrame();
			Assert.Equal("", string.Join("\n", errors.Take(1)));
			Assert.True(editor.navPreviewPanel.gameObject.activeSelf);
			Assert.NotEmpty(GameObject.Find("NavGrid").GetComponent<MeshFilter>().sharedMesh.triangles);

			editor.navPreviewPanel.closeButton.onClick.Invoke();
			EngineLoop.RunFrame();
			Assert.Null(GameObject.Find("NavGrid"));
			Assert.False(editor.navPreviewPanel.gameObject.activeSelf);
		}

		[Fact]
		public void LoadingAMissingOrBrokenFileTellsSoAndKeepsTheBattle()
		{
			CustomBattleEditor editor = Editor(out string folder);
			CustomBattleEditorUnit unit = Place(new CustomBattleEditor.PreviewData(null, 1, Unit.UnitType.Blue), new Vector3(10, 0, 20), 0);
			// No file of that name exists in the data folder, so the message system shows the
			// missing-file text.
			Browse(editor, editor.loadButton, "Nothing");
			Assert.Equal("The file does not exist!", MessageSystem.Instance.messageText.text);

			// A truncated document in the CustomBattles folder; WriteAllText creates no folders,
			// so this relies on that folder already existing.
			File.WriteAllText(Path.Combine(folder, "CustomBattles", "Broken.xml"), "<CustomBattleData><objects><CustomBattleObject><id>x</id>");
			Browse(editor, editor.loadButton, "Broken");
			Assert.Equal("The file was not valid!", MessageSystem.Instance.messageText.text);
			// After a failed load the browser stays open and the placed unit is untouched.
			Assert.True(editor.fileBrowser.gameObject.activeSelf);
			EngineLoop.Run(3);
			Assert.Equal(new[] { unit }, CustomBattleEditorUnit.Instances);
			// XmlSerializer reports malformed XML as an InvalidOperationException, which reaches
			// the caller here.
			Assert.Throws<InvalidOperationException>(() => CustomBattleEditor.GetBattleFromFile(new TextAsset("<CustomBattleData><name>")));
		}

		[Fact]
		public void PrefabEditorSavesThroughTheBrowserToThePrefabFolderAndDatabaseAndLoadsItBack()
		{
			CustomBattleEditor editor = Editor(out string folder);
			List<string> errors = Errors();
			// A fresh, empty prefab database, so the single-entry checks below count only this
			// test's saves.
			GameManager.customPrefabDatabase = new CustomPrefabDatabase();
			//the prefab editor's scene: the editor, its closed workshop panel (whose third tab it hides) and the environment
			editor.steamWorkshopPanel.SetActive(false);
			ToggleButtonSwitch tabs = Ui("Tabs", editor.steamWorkshopPanel).AddComponent<ToggleButtonSwitch>();
			tabs.buttons = Enumerable.Range(0, 3).Select(i => Ui("Tab", tabs.gameObject).AddComponent<Button>()).ToArray();
			editor.steamWorkshopPanel.AddComponent<SteamWorkshopPanel>().panelSwitch = tabs;
			// With a prefab editor linked to the battle editor, saving goes to the CustomPrefabs
			// folder and the prefab database.
			CustomPrefabEditor prefabEditor = new GameObject("PrefabEditor").AddComponent<CustomPrefabEditor>();
			prefabEditor.cbe = editor;
			prefabEditor.reg = new GameObject("Environment").AddComponent<RandomEnvironmentGenerator>();
			prefabEditor.toolbarModifications = new CustomPrefabEditor.ToolbarModification[0];
			prefabEditor.loadSaveItemPrefab = editor.fileBrowser.stackPanel.itemPrefab;
			EngineLoop.RunFrame();
			CustomBattleEditorUnit soldier = Place(new CustomBattleEditor.PreviewData(null, 1, Unit.UnitType.Blue), new Vector3(10, 0, 20), 90);
			Place(new CustomBattleEditor.PreviewData(null, 1, Unit.UnitType.None, true), new Vector3(15, 0, 25), 45);

			Browse(editor, editor.saveButton, "Gate");
			EngineLoop.Run(3);
			Assert.True(File.Exists(Path.Combine(folder, "CustomPrefabs", "Gate.xml")));
			Assert.True(File.Exists(Path.Combine(folder, "CustomPrefabs", "Thumbnails", "Gate.png")));
			Assert.False(File.Exists(Path.Combine(folder, "CustomBattles", "Gate.xml")));
			CustomPrefabDatabase.CP_Object saved = Assert.Single(GameManager.customPrefabDatabase.objects);
			// Both placed items, the soldier and the object, went into the saved entry.
			Assert.Equal(("Gate", 2), (saved.name, saved.data.objects.Length));
			Assert.False(editor.fileBrowser.gameObject.activeSelf);

			Destroy(soldier.gameObject);
			Browse(editor, editor.loadButton, "Gate");
			for (int i = 0; i < 20 && AsyncOperationPanel.Instance.IsActive; i++) EngineLoop.RunFrame();
			EngineLoop.RunFrame();
			Assert.Equal("", string.Join("\n", errors.Where(n => !n.Contains("Panel.Update") && !n.Contains("FindButtons")).Take(2)));
			Assert.False(editor.fileBrowser.gameObject.activeSelf);
			CustomBattleEditorUnit[] units = CustomBattleEditorUnit.Instances.OrderBy(n => n.transform.position.x).ToArray();
			Assert.DoesNotContain(soldier, units);
			Assert.Equal(new[] { (1, false, new Vector3(10, 0, 20), 90f), (1, true, new Vector3(15, 0, 25), 45f) },
				units.Select(n => (n.id, n.isObject, n.transform.position, Mathf.Round(n.transform.eulerAngles.y))));

			// Destroying one unit leaves one item, so the overwrite below must leave a single
			// entry holding one object.
			Destroy(units[0].gameObject);
			EngineLoop.RunFrame();
			Browse(editor, editor.saveButton, "Gate"); //overwritten: its database entry is updated, not added again
			EngineLoop.Run(3);
			Assert.Single(Assert.Single(GameManager.customPrefabDatabase.objects).data.objects);
		}

		[Fact]
		public void EquipmentSetSavedThroughTheEditorsBrowserIsTheEquipmentPanelsAlone()
		{
			CustomBattleEditor editor = Editor(out string folder);
			editor.equipmentPanel.fileBrowser = editor.fileBrowser; //one browser in the scene, shared
			// Opening the equipment panel first makes its save button the one that opens the
			// shared browser.
			editor.equipmentPanelButton.onClick.Invoke();
			EngineLoop.RunFrame();

			Browse(editor, editor.equipmentPanel.saveButton, "Kit");
			EngineLoop.Run(3);
			Assert.True(File.Exists(Path.Combine(folder, "PlayerEquipments", "Kit.xml")));
			Assert.Equal("Equipment set saved!", MessageSystem.Instance.messageText.text);
			Assert.False(editor.fileBrowser.gameObject.activeSelf);
			// An equipment save writes no battle thumbnail.
			Assert.Empty(Directory.GetFiles(Path.Combine(folder, "CustomBattles", "Thumbnails")));
			// The battle's default name is unchanged, so the equipment save did not touch the
			// battle data.
			editor.playButton.onClick.Invoke();
			Assert.Equal("New Battle", CurrentCustomBattleData.data.name);
		}

		/// <summary>
		/// Unity's Destroy takes effect at the end of the current frame, so the object still exists
		/// until a frame runs.
		/// </summary>
		static void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
	}
}
