/*
 * Builds the shared menus (file browser, message system, warning panel, pause menu) from bare UI
 * objects, drives them through their buttons and events, and checks the settings files and
 * ObjectPoolEx. Each builder adds its component while the root is inactive and fills in the
 * references before activating it, so the component wakes with its fields set. Tests that touch
 * files first call FreshDataFolder, which points Application.persistentDataPath at a new temporary
 * folder, so saved battles, units, thumbnails and settings never carry over between tests. Scenes
 * are registered by name with SceneManager before anything loads them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static AncientWarfare3.Tests.BattleEditorTests;

namespace AncientWarfare3.Tests
{
	// The menus the game's panels share (file browser, messages, warning, pause menu) built as a scene holds them and
	// driven as their callers do; the settings files and the object pools the game keeps across scenes.
	public class MenusAndSettingsTests
	{
		/// <summary>
		/// A button with a Text child, so code that labels it through
		/// GetComponentInChildren&lt;Text&gt; finds the label.
		/// </summary>
		static Button TextButton(string name, GameObject parent)
		{
			Button button = Ui(name, parent).AddComponent<Button>();
			Ui("Text", button.gameObject).AddComponent<Text>();
			return button;
		}

		static string FreshDataFolder()
		{
			// The engine is reset as well, so callers get an empty scene along with the new
			// folder.
			EngineLoop.Reset();
			// A GUID makes the folder unique per call; the path returned is the one read back from
			// Application.
			string folder = Path.Combine(Path.GetTempPath(), "aw3-menus-" + System.Guid.NewGuid().ToString("N"));
			Application.persistentDataPath = folder;
			return Application.persistentDataPath;
		}

		static MessageSystem Messages()
		{
			GameObject go = Ui("MessageSystem");
			// Kept inactive until both references are set; the message test expects the panel to
			// start hidden once the component wakes.
			go.SetActive(false);
			MessageSystem messages = go.AddComponent<MessageSystem>();
			messages.messagePanel = Ui("MessagePanel", go);
			messages.messageText = Ui("Text", messages.messagePanel).AddComponent<Text>();
			go.SetActive(true);
			return messages;
		}

		static WarningPanel Warning()
		{
			GameObject go = Ui("WarningPanel");
			go.SetActive(false);
			WarningPanel warning = go.AddComponent<WarningPanel>();
			warning.panel = Ui("Panel", go);
			warning.messageText = Ui("Text", warning.panel).AddComponent<Text>();
			// Both buttons carry a label, and the delete test reads the No button's text.
			warning.yesButton = TextButton("Yes", warning.panel);
			warning.noButton = TextButton("No", warning.panel);
			go.SetActive(true);
			return warning;
		}

		// The browser with its list of file items (two to a row), as the editors' canvases hold it.
		static UI_FileBrowser FileBrowser()
		{
			GameObject go = Ui("FileBrowser");
			go.SetActive(false);
			UI_FileBrowser browser = go.AddComponent<UI_FileBrowser>();
			browser.headerText = Ui("Header", go).AddComponent<Text>();

			// The list is a ScrollRect with a 220 by 300 viewport and content of the same width
			// that starts with no height, with the stack panel on the same object.
			GameObject list = Ui("Files", go);
			ScrollRect scrollRect = list.AddComponent<ScrollRect>();
			scrollRect.viewport = Ui("Viewport", list).GetComponent<RectTransform>();
			scrollRect.viewport.sizeDelta = new Vector2(220, 300);
			scrollRect.content = Ui("Content", scrollRect.viewport.gameObject).GetComponent<RectTransform>();
			scrollRect.content.sizeDelta = new Vector2(220, 0);
			browser.stackPanel = list.AddComponent<UI_StackPanel>();

			// The item is a separate root object, not under the list; the stack panel makes copies
			// of it for the files in the scroll content, which is where Listed looks.
			GameObject itemObject = Ui("FileItem");
			UI_FileBrowserItem item = itemObject.AddComponent<UI_FileBrowserItem>();
			item.colorizeImage = itemObject.AddComponent<Image>();
			item.icon = Ui("Icon", itemObject).AddComponent<Image>();
			item.nameText = Ui("Name", itemObject).AddComponent<Text>();
			item.deleteButton = Ui("Delete", itemObject).AddComponent<Button>();
			browser.stackPanel.itemPrefab = item;

			// Name input, confirm and close, plus a second input with its button for loading from
			// a path outside the folder.
			browser.nameInputField = Ui("NameInput", go).AddComponent<InputField>();
			browser.confirmButton = TextButton("Confirm", go);
			browser.closeButton = TextButton("Close", go);
			browser.loadFromOtherPath = TextButton("LoadOther", go);
			browser.otherPathInputField = Ui("OtherPath", go).AddComponent<InputField>();
			go.SetActive(true);
			return browser;
		}

		static UI_FileBrowserItem[] Listed(UI_FileBrowser browser)
		{
			// Only copies under the scroll content are found, so the item prefab itself is never
			// counted.
			return browser.stackPanel.Sr.content.GetComponentsInChildren<UI_FileBrowserItem>();
		}

		// What the editor's save button hands the browser, then how the campaign editor picks that battle.
		[Fact]
		public void FileBrowserSavesUnderTheTypedNameAndLoadsThePickedFile()
		{
			string folder = FreshDataFolder();
			Messages();
			UI_FileBrowser browser = FileBrowser();
			string battles = folder + "/CustomBattles/", thumbnails = battles + "Thumbnails/";
			CustomBattleData battle = new CustomBattleData { name = "Hill fight", playerHealth = 250 };
			var saved = new List<(string path, bool overwrite, object data)>();
			browser.onFileSaved += (path, overwrite, data) => saved.Add((path, overwrite, data));
			object loaded = null;
			string loadedPath = null;
			browser.onFileLoaded += (path, data) => { loadedPath = path; loaded = data; };

			// Save mode: the lambda builds the object to write from the chosen path, and
			// confirming writes it as the typed name plus .xml in the folder, then reports that
			// path, overwrite false and the same object.
			browser.Init(false, battles, thumbnails, path => battle, null);
			Assert.Equal("Save", browser.headerText.text);
			browser.nameInputField.text = "Battle 1";
			browser.confirmButton.onClick.Invoke();
			Assert.Equal((battles + "Battle 1.xml", false, (object)battle), Assert.Single(saved));
			Assert.True(File.Exists(battles + "Battle 1.xml"));
			// The thumbnail is written by hand as a PNG with the battle's name, so the load list
			// has an icon to show.
			Directory.CreateDirectory(thumbnails);
			File.WriteAllBytes(thumbnails + "Battle 1.png", new Texture2D(4, 4).EncodeToPNG());

			// Load mode clears the name field and lists each file by name without its extension;
			// clicking an item copies its name into the field, and confirming reads the XML back
			// into a new CustomBattleData with the saved values.
			browser.Init(true, battles, thumbnails);
			Assert.Equal("Load", browser.headerText.text);
			Assert.Equal("", browser.nameInputField.text);
			UI_FileBrowserItem item = Assert.Single(Listed(browser));
			Assert.Equal("Battle 1", item.nameText.text);
			Assert.NotNull(item.icon.sprite);
			item.OnPointerClick(null);
			Assert.Equal("Battle 1", browser.nameInputField.text);
			browser.confirmButton.onClick.Invoke();
			Assert.Equal(battles + "Battle 1.xml", loadedPath);
			CustomBattleData back = Assert.IsType<CustomBattleData>(loaded);
			Assert.Equal("Hill fight", back.name);
			Assert.Equal(250, back.playerHealth);
		}

		[Fact]
		public void FileBrowserRefusesBadNamesAndFilesAndReportsAnOverwrite()
		{
			string folder = FreshDataFolder();
			MessageSystem messages = Messages();
			UI_FileBrowser browser = FileBrowser();
			string battles = folder + "/CustomBattles/";
			var saved = new List<bool>();
			browser.onFileSaved += (path, overwrite, data) => saved.Add(overwrite);
			int loads = 0;
			browser.onFileLoaded += (path, data) => loads++;

			browser.Init(false, battles, battles, path => new CustomBattleData(), null);
			// A name of only spaces counts as empty: a message is shown, and nothing is reported
			// or written.
			browser.nameInputField.text = "   ";
			browser.confirmButton.onClick.Invoke();
			Assert.Equal("Please enter a name!", messages.messageText.text);
			Assert.True(messages.messagePanel.activeSelf);
			Assert.Empty(saved);
			Assert.Empty(Directory.GetFiles(battles));

			// The field drops the characters it doesn't allow as the text is set, leaving Fort
			// Alamo.
			browser.nameInputField.text = "../Fort: \"Alamo\"*";
			Assert.Equal("Fort Alamo", browser.nameInputField.text);
			// Saving the same name twice keeps one file and reports the second save as an
			// overwrite.
			browser.confirmButton.onClick.Invoke();
			browser.confirmButton.onClick.Invoke();
			Assert.Equal(new[] { false, true }, saved);
			Assert.Equal(new[] { battles + "Fort Alamo.xml" }, Directory.GetFiles(battles));

			// A file that isn't a battle is still listed, but loading it shows the invalid file
			// message and reports nothing.
			File.WriteAllText(battles + "Broken.xml", "not a battle");
			browser.Init(true, battles, battles);
			Assert.Equal(2, Listed(browser).Length);
			browser.nameInputField.text = "Broken";
			browser.confirmButton.onClick.Invoke();
			Assert.Equal("The file was not valid!", messages.messageText.text);
			// Paths from the other-path field have surrounding quotes and spaces removed; a
			// missing file gets its own message, and only the existing file is loaded.
			browser.otherPathInputField.text = "\"" + battles + "Missing.xml\"";
			browser.loadFromOtherPath.onClick.Invoke();
			Assert.Equal("The file does not exist!", messages.messageText.text);
			Assert.Equal(0, loads);
			browser.otherPathInputField.text = " \"" + battles + "Fort Alamo.xml\" ";
			browser.loadFromOtherPath.onClick.Invoke();
			Assert.Equal(1, loads);
		}

		// In the unit creator one browser serves the unit creator and its equipment panel: each reads its own type.
		[Fact]
		public void FileBrowserReadsTheTypeOfThePanelThatOpenedIt()
		{
			string folder = FreshDataFolder();
			Messages();
			UI_FileBrowser browser = FileBrowser();
			// With isCustomUnitCreator set, isEquipmentPanel chooses whether the file is read as
			// equipment data or as unit data.
			browser.isCustomUnitCreator = true;
			string units = folder + "/CustomUnits/", equipments = folder + "/PlayerEquipments/";
			object loaded = null;
			browser.onFileLoaded += (path, data) => loaded = data;

			browser.isEquipmentPanel = true;
			// The saved equipment set comes back as EquipmentPanelData with helmetId 7.
			browser.Init(false, equipments, equipments + "Thumbnails/", path => new EquipmentPanel.EquipmentPanelData { helmetId = 7 });
			browser.nameInputField.text = "Set";
			browser.confirmButton.onClick.Invoke();
			browser.Init(true, equipments, equipments + "Thumbnails/");
			Listed(browser)[0].OnPointerClick(null);
			browser.confirmButton.onClick.Invoke();
			Assert.Equal(7, Assert.IsType<EquipmentPanel.EquipmentPanelData>(loaded).helmetId);
			// After the browser is turned off and on again, with isEquipmentPanel never set back
			// by the test, it reads unit data: the unit saved as Archer loads with that name,
			// which the lambda took from the file's name.
			browser.gameObject.SetActive(false);

			browser.gameObject.SetActive(true);
			browser.Init(false, units, units, path => new CustomUnitCreator.CustomUnitData { name = Path.GetFileNameWithoutExtension(path) });
			browser.nameInputField.text = "Archer";
			browser.confirmButton.onClick.Invoke();
			browser.Init(true, units, units);
			Listed(browser)[0].OnPointerClick(null);
			browser.confirmButton.onClick.Invoke();
			Assert.Equal("Archer", Assert.IsType<CustomUnitCreator.CustomUnitData>(loaded).name);
		}

		// Deleting asks first: "No" keeps the file, "Yes" deletes the file asked about, with its thumbnail.
		[Fact]
		public void FileBrowserDeletesAFileOnlyWhenTheWarningIsAnsweredYes()
		{
			string folder = FreshDataFolder();
			Messages();
			WarningPanel warning = Warning();
			UI_FileBrowser browser = FileBrowser();
			string battles = folder + "/CustomBattles/", thumbnails = battles + "Thumbnails/";
			// Two battles are saved, Keep and Drop, and only Drop is given a thumbnail.
			browser.Init(false, battles, thumbnails, path => new CustomBattleData(), null);
			foreach (string name in new[] { "Keep", "Drop" })
			{
				browser.nameInputField.text = name;
				browser.confirmButton.onClick.Invoke();
			}
			Directory.CreateDirectory(thumbnails);
			File.WriteAllBytes(thumbnails + "Drop.png", new Texture2D(2, 2).EncodeToPNG());
			browser.Init(true, battles, thumbnails);
			UI_FileBrowserItem[] items = Listed(browser);
			// Items are found by name, so the order of the list is not relied on.
			UI_FileBrowserItem keep = System.Array.Find(items, i => i.nameText.text == "Keep");
			UI_FileBrowserItem drop = System.Array.Find(items, i => i.nameText.text == "Drop");

			// The delete button opens the warning with the file's name in quotes; No closes it and
			// keeps the file.
			keep.deleteButton.onClick.Invoke();
			Assert.True(warning.panel.activeSelf);
			Assert.Equal("Do you really want to delete \"Keep\"?", warning.messageText.text);
			Assert.Equal("No", warning.noButton.GetComponentInChildren<Text>().text);
			warning.noButton.onClick.Invoke();
			Assert.False(warning.panel.activeSelf);

			drop.deleteButton.onClick.Invoke();
			// Yes deletes the XML and its thumbnail and refreshes the list; one frame is run
			// before the checks.
			warning.yesButton.onClick.Invoke();
			EngineLoop.RunFrame();
			Assert.False(warning.panel.activeSelf);
			Assert.Equal(new[] { battles + "Keep.xml" }, Directory.GetFiles(battles));
			Assert.False(File.Exists(thumbnails + "Drop.png"));
			Assert.Equal("Keep", Assert.Single(Listed(browser)).nameText.text);
		}

		[Fact]
		public void MessageShowsForItsTimeAndANewMessageRestartsIt()
		{
			EngineLoop.Reset();
			MessageSystem messages = Messages();
			Assert.False(messages.messagePanel.activeSelf);

			// UpdateMessage replaces the text of the message being shown, and Hide closes it at
			// once, whatever time was given.
			messages.ShowMessage("Creating workshop item...", 100f);
			messages.UpdateMessage("Uploading item...");
			Assert.Equal("Uploading item...", messages.messageText.text);
			messages.Hide();
			Assert.False(messages.messagePanel.activeSelf);

			// At 60 frames a second, the first 1-second message is replaced at frame 30 and the
			// second restarts the clock, so it is still shown 45 frames later (75 after the first)
			// and gone 20 frames after that (65 after its start).
			messages.ShowMessage("Saved unit", 1f);
			EngineLoop.Run(30);
			messages.ShowMessage("Equipment set saved!", 1f);
			EngineLoop.Run(45);
			Assert.True(messages.messagePanel.activeSelf);
			Assert.Equal("Equipment set saved!", messages.messageText.text);
			EngineLoop.Run(20);
			Assert.False(messages.messagePanel.activeSelf);
		}

		// The pause menu GameManager keeps, with the TimeController it adds beside it.
		static PauseMenu PauseMenuWithTime()
		{
			// The GameManager object survives scene loads and carries the TimeController that sets
			// the time scale the pause menu gives back.
			GameObject manager = new GameObject("GameManager");
			Object.DontDestroyOnLoad(manager);
			manager.AddComponent<TimeController>();
			GameObject go = Ui("PauseMenu");
			go.SetActive(false);
			PauseMenu menu = go.AddComponent<PauseMenu>();
			menu.panel = Ui("Panel", go);
			menu.buttonParent = Ui("Buttons", menu.panel).transform;
			// The prefab button sits under the same parent as the buttons made from it, which is
			// why MenuButtons filters it out.
			menu.buttonPrefab = TextButton("Button", menu.buttonParent.gameObject);
			go.SetActive(true);
			return menu;
		}

		static Button[] MenuButtons(PauseMenu menu)
		{
			// Includes inactive children, then drops the prefab itself, leaving only the buttons
			// Init created.
			return System.Array.FindAll(menu.buttonParent.GetComponentsInChildren<Button>(true), b => b != menu.buttonPrefab);
		}

		[Fact]
		public void PauseMenuStopsTimeAndItsButtonsRunTheirActionThenClose()
		{
			EngineLoop.Reset();
			PauseMenu menu = PauseMenuWithTime();
			var changes = new List<bool>();
			menu.onChanged += changes.Add;
			int settingsOpened = 0;
			// Init makes one button per entry, labelled with its text, and hides the prefab.
			menu.Init(new[] {
				new Tuple<string, System.Action>("Continue", () => PauseMenu.Instance.ShowHide()),
				new Tuple<string, System.Action>("Settings", () => settingsOpened++)
			});
			Button[] buttons = MenuButtons(menu);
			Assert.Equal(new[] { "Continue", "Settings" }, System.Array.ConvertAll(buttons, b => b.GetComponentInChildren<Text>(true).text));
			Assert.False(menu.buttonPrefab.gameObject.activeSelf);
			// The scale set here is the one that closing the menu restores.
			TimeController.Instance.SetTimeScale(0.5f);

			// Opening sets the time scale to 0; the Continue action closes the menu and restores
			// 0.5.
			menu.ShowHide();
			Assert.True(menu.isActive);
			Assert.True(menu.panel.activeSelf);
			Assert.Equal(0f, Time.timeScale);
			buttons[0].onClick.Invoke();
			Assert.False(menu.isActive);
			Assert.False(menu.panel.activeSelf);
			Assert.Equal(0.5f, Time.timeScale);

			menu.ShowHide();
			// A button whose action doesn't close the menu still closes it after running;
			// onChanged has seen open, close, open, close.
			buttons[1].onClick.Invoke();
			Assert.Equal(1, settingsOpened);
			Assert.False(menu.isActive);
			Assert.Equal(0.5f, Time.timeScale);
			Assert.Equal(new[] { true, false, true, false }, changes);
		}

		[Fact]
		public void PauseMenuLeavesWithTheSceneItsButtonLoadsClosedAndEmpty()
		{
			EngineLoop.Reset();
			// The main menu scene only creates a canvas; the pause menu is expected to outlive the
			// load.
			SceneManager.RegisterScene("MainMenu", () => Ui("MainMenuCanvas"));
			PauseMenu menu = PauseMenuWithTime();
			int oldHudCalls = 0;
			menu.onChanged += active => oldHudCalls++;
			menu.Init(new[] { new Tuple<string, System.Action>("Main Menu", () => SceneManager.LoadScene("MainMenu")) });

			menu.ShowHide();
			MenuButtons(menu)[0].onClick.Invoke();
			// One frame lets the load finish; the menu survives it closed, with its buttons gone
			// and time at 1.
			EngineLoop.RunFrame();
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			Assert.True(menu != null && !menu.isActive && !menu.panel.activeSelf);
			Assert.Empty(MenuButtons(menu));
			Assert.Equal(1f, Time.timeScale);
			// Only the open before the load reached the handler added then; showing the menu
			// afterwards doesn't call it.
			menu.ShowHide();
			Assert.Equal(1, oldHudCalls);
		}

		[Fact]
		public void GraphicSettingsAndControlsAreSavedAndLoadedUnderTheirOwnFiles()
		{
			// GameManager falls back to the defaults when loading throws: nothing saved yet, or a save cut short
			string folder = FreshDataFolder();
			Assert.ThrowsAny<System.Exception>(() => new InputControls().Load());
			// An empty graphics file makes Load throw as well.
			File.WriteAllText(Path.Combine(folder, "graphics.json"), "");
			Assert.ThrowsAny<System.Exception>(() => new GraphicSettings().Load());

			// Defaults with three fields changed; the frame rate and the reload key are not set
			// here and come back as 120 and R.
			GraphicSettings graphics = GraphicSettings.Default;
			graphics.resolution = new GraphicSettings.Resolution(1280, 720);
			graphics.shadowDistance = GraphicSettings.ShadowDistance.Low;
			graphics.vsync = true;
			graphics.Save();
			InputControls controls = InputControls.Default;
			controls.jumpKey = new InputControls.InputKey(KeyCode.U);
			controls.Save();
			// Each kind is saved to its own JSON file in the data folder.
			Assert.True(File.Exists(Path.Combine(folder, "graphics.json")));
			Assert.True(File.Exists(Path.Combine(folder, "controls.json")));

			GraphicSettings graphicsBack = new GraphicSettings().Load();
			// The resolution prints as width x height.
			Assert.Equal("1280x720", graphicsBack.resolution.ToString());
			Assert.Equal(GraphicSettings.ShadowDistance.Low, graphicsBack.shadowDistance);
			Assert.True(graphicsBack.vsync);
			Assert.Equal(120, graphicsBack.targetFrameRate);
			InputControls controlsBack = new InputControls().Load();
			Assert.Equal(KeyCode.U, controlsBack.jumpKey.code);
			Assert.Equal(KeyCode.R, controlsBack.reloadKey.code);
		}

		// A controls file from before the punch, fourth weapon and head device keys existed.
		[Fact]
		public void ControlsFromAnOlderFileGetTheKeysAddedSince()
		{
			string folder = FreshDataFolder();
			// Only attack and jump are in the file, with key codes as numbers; Load keeps those
			// and gives the keys missing from the file Mouse2, Alpha4 and N.
			File.WriteAllText(Path.Combine(folder, "controls.json"),
				"{\"attackKey\":{\"code\":" + (int)KeyCode.Mouse0 + "},\"jumpKey\":{\"code\":" + (int)KeyCode.Space + "}}");
			InputControls controls = new InputControls().Load();
			Assert.Equal(KeyCode.Mouse0, controls.attackKey.code);
			Assert.Equal(KeyCode.Space, controls.jumpKey.code);
			Assert.Equal(KeyCode.Mouse2, controls.weaponPunchKey.code);
			Assert.Equal(KeyCode.Alpha4, controls.weapon4Key.code);
			Assert.Equal(KeyCode.N, controls.headDeviceKey.code);
		}

		// The pool's copies are handed out active and come back inactive, as a shell goes back after its five seconds.
		[Fact]
		public void ObjectPoolHandsOutCopiesAndTakesThemBack()
		{
			EngineLoop.Reset();
			GameObject prefab = new GameObject("Shell");
			prefab.SetActive(false);
			prefab.AddComponent<Shell>();
			// Made with 2 copies; a third Get still returns a new copy, and none of the three is
			// the prefab.
			ObjectPoolEx pool = ObjectPoolEx.Create(prefab, 2, ObjectPoolExSettings.ObjectPoolId.Shell);

			// Get with a position places the copy there, and copies come out active although the
			// prefab is inactive.
			GameObject first = pool.Get(new Vector3(1, 2, 3));
			GameObject second = pool.Get();
			GameObject third = pool.Get();
			Assert.Equal(4, new HashSet<GameObject> { prefab, first, second, third }.Count);
			Assert.True(first.activeSelf && second.activeSelf && third.activeSelf);
			Assert.Equal(new Vector3(1, 2, 3), first.transform.position);

			// Once the shell knows its pool, it deactivates itself after five seconds: still
			// active at 290 frames, inactive by 310, and the next Get hands back that same object.
			first.GetComponent<Shell>().SetObjectPool(pool);
			EngineLoop.Run(290);
			Assert.True(first.activeSelf);
			EngineLoop.Run(20);
			Assert.False(first.activeSelf);
			Assert.Same(first, pool.Get());
		}

		[Fact]
		public void ObjectPoolKeepsACopyOnceSkipsDestroyedOnesAndTakesAllBackForANewScene()
		{
			EngineLoop.Reset();
			SceneManager.RegisterScene("Battle", () => { });
			GameObject prefab = new GameObject("Bullet");
			// Created with no copies up front, so each of the first three Get calls makes one.
			ObjectPoolEx pool = ObjectPoolEx.Create(prefab, 0, ObjectPoolExSettings.ObjectPoolId.Bullet);
			GameObject a = pool.Get(), b = pool.Get(), c = pool.Get();
			GameObject holder = new GameObject("Gun");
			c.transform.SetParent(holder.transform);

			// Adding a twice keeps one entry; b is added and then destroyed, and the frame run
			// completes the destroy, so the pool skips it: Get returns a, then a new copy.
			pool.Add(a);
			pool.Add(a);
			pool.Add(b);
			Object.Destroy(b);
			EngineLoop.RunFrame();
			Assert.Same(a, pool.Get());
			GameObject fresh = pool.Get();
			Assert.True(fresh != null && fresh != a && fresh != c);

			// Add takes the copy out of its parent.
			pool.Add(c);
			Assert.Null(c.transform.parent);
			pool.Get();
			// After a scene load, Clear takes back every copy still alive, handed out or not: all
			// three stay alive, turn inactive, and the next three Get calls return exactly a, c
			// and fresh.
			SceneManager.LoadScene("Battle");
			EngineLoop.RunFrame();
			pool.Clear();
			Assert.True(a != null && c != null && fresh != null);
			Assert.False(a.activeSelf || c.activeSelf || fresh.activeSelf);
			var handedOut = new HashSet<GameObject> { pool.Get(), pool.Get(), pool.Get() };
			Assert.Equal(new HashSet<GameObject> { a, c, fresh }, handedOut);
		}
	}
}
