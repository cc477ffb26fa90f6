using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using AncientWarfare3.Host;
using static AncientWarfare3.Tests.BattleEditorTests;

namespace AncientWarfare3.Tests
{
	// Campaigns: made of saved battles in the create panel, published to the workshop, found, subscribed and played
	// level after level from the campaigns panel, the progress kept in the campaign's save.
	public class CampaignTests
	{
		static ToggleButtonSwitch Switch(string name, GameObject parent)
		{
			ToggleButtonSwitch s = Ui(name, parent).AddComponent<ToggleButtonSwitch>();
			// Two buttons, each with an Image: index 0 is On and index 1 is Off.
			s.buttons = new[] { "On", "Off" }.Select(n => { GameObject b = Ui(n, s.gameObject); b.AddComponent<Image>(); return b.AddComponent<Button>(); }).ToArray();
			return s;
		}

		static ArsenalInventoryPanel Inventory(GameObject parent)
		{
			ArsenalInventoryPanel inventory = Ui("ArsenalInventoryPanel", parent).AddComponent<ArsenalInventoryPanel>();
			inventory.categorySwitch = Switch("Categories", inventory.gameObject);
			inventory.categoryPanels = new GameObject[0];
			inventory.categoryPanelTexts = Enumerable.Range(0, 6).Select(i => Ui("Empty", inventory.gameObject)).ToArray();
			Fill(inventory, 1);
			// Every UI_ListView field of the inventory gets an item prefab to copy.
			foreach (System.Reflection.FieldInfo f in typeof(ArsenalInventoryPanel).GetFields())
				if (f.GetValue(inventory) is UI_ListView list)
					list.itemPrefab = (ArsenalInventoryPanelItem)Make(typeof(ArsenalInventoryPanelItem), "InventoryItem", null, 1);
			return inventory;
		}

		// The prepare panel with its texts and buttons, the play button's label in its first child row, and the closed
		// inventory and equipment panels it opens (its own when not given).
		static CampaignPreparePanel Prepare(GameObject parent, ArsenalInventoryPanel inventory, EquipmentPanel equipment)
		{
			CampaignPreparePanel prepare = Ui("CampaignPreparePanel", parent).AddComponent<CampaignPreparePanel>();
			prepare.gameObject.AddComponent<CanvasGroup>();
			prepare.aip = inventory;
			prepare.ep = equipment;
			Fill(prepare, 1);
			prepare.aip.gameObject.SetActive(false);
			prepare.ep.gameObject.SetActive(false);
			// The label under the play button is the one the final level's "Main Menu" text is
			// read from.
			Ui("Label", prepare.playButton.gameObject).AddComponent<Text>();
			return prepare;
		}

		// Back to the main menu, as the game leaves a battle (its scene flags off), and the world cleared.
		static void Leave()
		{
			SceneManager.LoadScene("MainMenu");
			EngineLoop.Reset();
		}

		static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "aw3-campaign-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		// The main menu's campaign panels after the start (its data and prefabs, Steam signed in): the campaigns list, the
		// create panel with its level bar ("<", 10 levels, ">"), the prepare panel, and the panels they open, all closed
		// but the campaigns list.
		static CampaignsPanel Menu(string folder)
		{
			EngineLoop.Reset();
			// Starts from the given folder, so a second call finds the saves the first one wrote.
			Assert.Equal(0, Program.Main(new[] { "--data", folder, "--frames", "40" }));
			// The campaign statics outlive a test and are cleared.
			CurrentCustomBattleData.currentCampaign = null;
			CurrentCustomBattleData.currentCampaignSave = null;

			GameObject canvas = Ui("Canvas", null);
			canvas.SetActive(false);
			canvas.AddComponent<Canvas>();
			Make(typeof(MessageSystem), "Messages", canvas, 1);
			ArsenalInventoryPanel inventory = Inventory(canvas);
			inventory.gameObject.SetActive(false);

			CampaignsPanel campaigns = Ui("CampaignsPanel", canvas).AddComponent<CampaignsPanel>();
			campaigns.gameObject.AddComponent<CanvasGroup>();
			CreateCampaignPanel create = Ui("CreateCampaignPanel", canvas).AddComponent<CreateCampaignPanel>();
			create.gameObject.AddComponent<CanvasGroup>();
			create.campaignsPanel = campaigns;
			create.inventoryPanel = inventory;
			create.playerArsenalSwitch = Switch("Arsenal", create.gameObject);
			create.playerKeepHealthSwitch = Switch("KeepHealth", create.gameObject);
			// Twelve buttons: "<", 10 levels, ">".
			create.levelSelectionBarButtons = Enumerable.Range(0, 12).Select(i =>
			{
				GameObject b = Ui("Level", create.gameObject);
				Ui("Text", b).AddComponent<Text>();
				Button button = b.AddComponent<Button>();
				button.image = b.AddComponent<Image>();
				return button;
			}).ToArray();
			create.allowedEquipmentTypeToggleButtons = Enumerable.Range(0, 7).Select(i => (UI_ToggleButton)Make(typeof(UI_ToggleButton), "Allowed", create.gameObject, 1)).ToArray();
			// No era toggles.
			create.allowedEraToggleButtons = new RandomBattlePanel.Tuple_UnitEra_ToggleButton[0];
			Fill(create, 2);
			create.fileBrowser.stackPanel.itemPrefab = (UI_FileBrowserItem)Make(typeof(UI_FileBrowserItem), "FileItem", null, 1);
			create.loadCampaignPanel.listView.itemPrefab = (LoadCampaignItem)Make(typeof(LoadCampaignItem), "LoadCampaignItem", null, 1);
			// All closed; the buttons under test open them.
			foreach (MonoBehaviour panel in new MonoBehaviour[] { create, create.fileBrowser, create.equipmentPanel, create.loadCampaignPanel })
				panel.gameObject.SetActive(false);

			campaigns.ccp = create;
			campaigns.campaignPreparePanel = Prepare(canvas, inventory, create.equipmentPanel);
			campaigns.campaignPreparePanel.gameObject.SetActive(false);
			Fill(campaigns, 1);
			campaigns.listView.itemPrefab = (CampaignItem)Make(typeof(CampaignItem), "CampaignItem", null, 1);
			// The list asks for page 1.
			campaigns.pageInput.InputField.text = "1";

			canvas.SetActive(true);
			EngineLoop.RunFrame();
			return campaigns;
		}

		// A battle as the battle editor saves it into the folder the create panel browses.
		static void SaveBattle(string folder, string name, int gameMode)
		{
			// Only the name and game mode are set; the create panel checks just that a battle file
			// is chosen.
			Directory.CreateDirectory(Path.Combine(folder, "CustomBattles"));
			using (StreamWriter writer = new StreamWriter(Path.Combine(folder, "CustomBattles", name + ".xml")))
				new XmlSerializer(typeof(CustomBattleData)).Serialize(writer, new CustomBattleData { name = name, gameModeIndex = gameMode });
		}

		static string Message() => MessageSystem.Instance.messageText.text;

		// The player fills in the page of the level the bar shows, picking its battle through the file browser.
		static void FillLevel(CreateCampaignPanel create, string name, string description, string battle)
		{
			create.nameInputField.text = name;
			create.descriptionInputField.text = description;
			// Without a battle the level has no battle file, which submitting then refuses.
			if (battle == null) return;
			create.battleFileButton.onClick.Invoke();
			// The battle is picked by typing its name and confirming.
			create.fileBrowser.nameInputField.text = battle;
			create.fileBrowser.confirmButton.onClick.Invoke();
		}

		static CampaignItem[] Items(CampaignsPanel campaigns)
		{
			// Frames are run so an update's results reach the list before it is read.
			EngineLoop.Run(70);
			return campaigns.listView.GetComponentsInChildren<CampaignItem>();
		}

		[Fact]
		public async Task CampaignMadeInTheCreatePanelIsPublishedFoundSubscribedAndStartsAtItsFirstLevel()
		{
			string folder = NewFolder();
			CampaignsPanel campaigns = Menu(folder);
			List<string> errors = Errors();
			SaveBattle(folder, "Gergovia", 0);
			SaveBattle(folder, "Alesia", 1);
			// Nothing is published at the start.
			Assert.Empty(campaigns.listView.data);

			campaigns.createCampaignButton.onClick.Invoke();
			CreateCampaignPanel create = campaigns.ccp;
			Assert.True(create.gameObject.activeSelf);
			create.campaignNameInputField.text = "Gallic War";
			create.campaignDescriptionInputField.text = "Caesar against Vercingetorix";
			FillLevel(create, "Gergovia", "The hill town holds", "Gergovia");
			Assert.False(create.fileBrowser.gameObject.activeSelf);
			Assert.Equal("Gergovia", create.battleFileInputField.text);
			create.submitButton.onClick.Invoke();
			// A single level is refused.
			Assert.Equal("Campaigns must contain at least 2 levels!", Message());

			// "+" after level 1 adds the second level and shows its empty page.
			Assert.Equal(new[] { "<", "1", "+", ">" }, create.levelSelectionBarButtons.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>().text));
			// Button 2 is "+".
			create.levelSelectionBarButtons[2].onClick.Invoke();
			Assert.Equal("- Level 2 -", create.headerText.text);
			Assert.Equal("", create.nameInputField.text);
			FillLevel(create, "Alesia", "The siege", null);
			create.submitButton.onClick.Invoke();
			Assert.Equal("1 levels have no battle file!", Message());
			// The refused submits published nothing.
			Assert.Empty((await campaigns.Workshop.RequestItems(1, SteamWorkshopOrder.RankedByPublicationDate, "")).Value.Entries);

			FillLevel(create, "Alesia", "The siege", "Alesia");
			// Button 1 is level 1. Its page shows Gergovia again, so level 2 was kept separately.
			create.levelSelectionBarButtons[1].onClick.Invoke();
			Assert.Equal("Gergovia", create.nameInputField.text);
			create.submitButton.onClick.Invoke();
			Assert.StartsWith("Uploaded campaign!", Message());
			// After upload the form is cleared.
			Assert.Equal("", create.campaignNameInputField.text);

			// Back in the list, the update finds the published campaign; its button subscribes, then plays.
			create.gameObject.SetActive(false);
			campaigns.updateButton.onClick.Invoke();
			CampaignItem item = Assert.Single(Items(campaigns));
			Assert.Equal(("Gallic War", "Caesar against Vercingetorix", "Subscribe"), (item.nameText.text, item.descriptionText.text, item.playButtonText.text));
			// The first click subscribes.
			item.playButton.onClick.Invoke();
			campaigns.typeSelection.Index = 1;
			item = Assert.Single(Items(campaigns));
			Assert.Equal("Play", item.playButtonText.text);
			Assert.True(item.unsubscribeButton.gameObject.activeSelf);

			bool runtimeLoaded = false;
			// The runtime scene only records that it was loaded.
			SceneManager.RegisterScene("CustomBattleRuntime", () => runtimeLoaded = true);
			item.playButton.onClick.Invoke();
			CampaignPreparePanel prepare = campaigns.campaignPreparePanel;
			Assert.True(prepare.gameObject.activeSelf);
			// A first visit starts at level 1 of 2 with 300 health.
			Assert.Equal(("Gallic War", "Gergovia", "(1 / 2)", "300"), (prepare.campaignNameText.text, prepare.levelNameText.text, prepare.levelIndexText.text, prepare.healthAmountText.text));
			// Opening the prepare panel writes the campaign's save, named by the published item's
			// id.
			Assert.True(File.Exists(Path.Combine(folder, "Campaign_Saves", "CS_" + ((CampaignsPanel.CampaignItemData)campaigns.listView.data[0]).id + ".xml")));

			prepare.playButton.onClick.Invoke();
			EngineLoop.RunFrame();
			Assert.True(runtimeLoaded);
			Assert.Equal(new[] { "Gergovia", "Alesia" }, CurrentCustomBattleData.currentCampaign.levels.Select(l => l.name));
			Assert.Equal(("Gergovia", 0), (CurrentCustomBattleData.data.name, CurrentCustomBattleData.data.gameModeIndex));
			// The second level keeps its own game mode, 1.
			Assert.Equal(1, CurrentCustomBattleData.currentCampaign.levels[1].levelData.gameModeIndex);
			Assert.Empty(errors);
			Leave();
		}

		// The end game panel as the scenes hold it: its background with its text and the end menu.
		internal static EndGamePanel EndPanel(GameObject canvas)
		{
			canvas.AddComponent<Canvas>();
			EndGamePanel panel = canvas.AddComponent<EndGamePanel>();
			panel.background = Ui("Background", canvas);
			panel.background.AddComponent<Image>();
			panel.backgroundText = Ui("Text", canvas).AddComponent<Text>();
			panel.endMenu = Ui("EndMenu", canvas);
			panel.endMenuButtons = new Button[0];
			return panel;
		}

		// The battle runtime's end of a checkpoint level (game mode 1) as CustomBattleRuntime sets it up: the camera, the
		// player, the target marker, and the end game panel; the prepare panel it opens after a campaign level won is the
		// shipped prefab, which loads the shipped arsenal inventory and equipment panel.
		static (HealthComponent player, GameObject target) Checkpoint()
		{
			new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			GameObject target = new GameObject("TargetMarker");
			target.transform.position = new Vector3(40, 0, 0);
			GameObject soldier = new GameObject("Player");
			Unit player = soldier.AddComponent<Unit>();
			player.unitType = Unit.UnitType.Blue;
			EndGamePanel panel = EndPanel(Ui("EndGamePanel", null));
			panel.Init(player, true, 1, target, null, false, null, null, null, new global::Tuple<string, Sprite, Action, bool>[0]);
			panel.StartWork();
			// The health component is added after the panel is set up and returned as the
			// player's.
			return (soldier.AddComponent<HealthComponent>(), target);
		}

		static void RegisterRuntime(Action<HealthComponent, GameObject> loaded)
		{
			// Every load of the runtime scene builds a new checkpoint and hands back its player
			// and target.
			SceneManager.RegisterScene("CustomBattleRuntime", () => { var (player, target) = Checkpoint(); loaded(player, target); });
		}

		// The campaigns list's button on the one campaign found: subscribe if need be, then play, which opens the prepare panel.
		static CampaignPreparePanel Open(CampaignsPanel campaigns)
		{
			campaigns.updateButton.onClick.Invoke();
			CampaignItem item = Assert.Single(Items(campaigns));
			// Not yet subscribed: the first click subscribes and the list is read again.
			if (item.playButtonText.text == "Subscribe")
			{
				item.playButton.onClick.Invoke();
				item = Assert.Single(Items(campaigns));
			}
			item.playButton.onClick.Invoke();
			return campaigns.campaignPreparePanel;
		}

		static Campaign.CampaignLevel Level(string name) =>
			new Campaign.CampaignLevel { name = name, description = "Win " + name, levelData = new CustomBattleData { name = name, gameModeIndex = 1 } };

		[Fact]
		public async Task WinningALevelSavesTheProgressTheNextVisitStartsThereAndWinningTheLastEndsTheCampaign()
		{
			string folder = NewFolder();
			CampaignsPanel campaigns = Menu(folder);
			List<string> errors = Errors();
			Campaign war = new Campaign { name = "Gallic War", description = "Caesar", levels = new[] { Level("Gergovia"), Level("Alesia") } };
			TWorkshopItemData itemData = new TWorkshopItemData(war.name, war.description, TWorkshopItemData.WorkshopVisibility.Public);
			// Published straight to the workshop, not through the create panel.
			Assert.Equal(Steamworks.Result.OK, (await campaigns.Workshop.CreateItem(itemData, war)).Result);
			HealthComponent player = null;
			GameObject target = null;
			RegisterRuntime((p, t) => (player, target) = (p, t));
			Open(campaigns).playButton.onClick.Invoke();
			EngineLoop.RunFrame();
			CampaignSave save = CurrentCustomBattleData.currentCampaignSave;
			Assert.Equal("Gergovia", CurrentCustomBattleData.data.name);

			// Lost: the player falls; nothing advances and no prepare panel opens.
			UnityEngine.Object.Destroy(player.gameObject);
			EngineLoop.Run(3);
			Assert.True(EndGamePanel.Instance.Ended);
			Assert.Equal((0, 0), (save.levelIndex, save.unlockedIndex));
			Assert.Null(UnityEngine.Object.FindObjectOfType<CampaignPreparePanel>());

			// Played again and won at the target, wounded: the next level opens, and the save keeps it and the health.
			SceneManager.LoadScene("CustomBattleRuntime");
			EngineLoop.RunFrame();
			// 40 damage out of 300 leaves 60, which the save keeps for the next level.
			player.AddDamage(40);
			// Reaching the target wins the level.
			player.transform.position = target.transform.position;
			EngineLoop.Run(3);
			Assert.Equal((1, 1, 60f), (save.levelIndex, save.unlockedIndex, save.hp));
			CampaignPreparePanel prepare = CampaignPreparePanel.Instance;
			// The prepare panel opens under the end game panel.
			Assert.Same(EndGamePanel.Instance.transform, prepare.transform.parent);
			Assert.Equal(("Alesia", "(2 / 2)", "60"), (prepare.levelNameText.text, prepare.levelIndexText.text, prepare.healthAmountText.text));
			prepare.closeButton.onClick.Invoke();
			// After a won level, its close button leaves it open.
			Assert.True(prepare.gameObject.activeSelf);

			// Back in the menu another day, the campaign starts at the level reached.
			campaigns = Menu(folder);
			RegisterRuntime((p, t) => (player, target) = (p, t));
			prepare = Open(campaigns);
			Assert.Equal(("Alesia", "(2 / 2)", "60"), (prepare.levelNameText.text, prepare.levelIndexText.text, prepare.healthAmountText.text));
			prepare.playButton.onClick.Invoke();
			EngineLoop.RunFrame();
			Assert.Equal("Alesia", CurrentCustomBattleData.data.name);
			player.transform.position = target.transform.position;
			EngineLoop.Run(3);
			prepare = CampaignPreparePanel.Instance;
			Assert.Equal(("Gallic War", "Thanks for playing!", "Main Menu"), (prepare.campaignNameText.text, prepare.levelNameText.text, prepare.playButton.GetComponentInChildren<Text>().text));
			// Winning the last level (index 1) unlocks index 2, past the end.
			Assert.Equal(2, CurrentCustomBattleData.currentCampaignSave.unlockedIndex);
			Assert.Empty(errors);
			Leave();
		}

		// An Elimination level (game mode 5) lost: the runtime's unit manager (it counts each side alive until its worker
		// runs), the player and the blue target he must keep alive; the target falls while red stands, so nothing advances.
		[Fact]
		public async Task LosingAnEliminationLevelUnlocksNothing()
		{
			string folder = NewFolder();
			CampaignsPanel campaigns = Menu(folder);
			List<string> errors = Errors();
			Campaign war = new Campaign { name = "Gallic War", description = "Caesar", levels = new[] { Level("Gergovia"), Level("Alesia") } };
			foreach (Campaign.CampaignLevel level in war.levels) level.levelData.gameModeIndex = 5;
			await campaigns.Workshop.CreateItem(new TWorkshopItemData(war.name, war.description, TWorkshopItemData.WorkshopVisibility.Public), war);
			Unit target = null;
			SceneManager.RegisterScene("CustomBattleRuntime", () =>
			{
				new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
				new GameObject("UnitManager").AddComponent<UnitManagerV2>();
				Unit player = new GameObject("Player").AddComponent<Unit>();
				target = new GameObject("Vercingetorix").AddComponent<Unit>();
				// Player and target are both blue; no red unit is made.
				player.unitType = target.unitType = Unit.UnitType.Blue;
				EndGamePanel panel = EndPanel(Ui("EndGamePanel", null));
				panel.Init(player, true, 5, null, null, false, target, null, null, new global::Tuple<string, Sprite, Action, bool>[0]);
				panel.StartWork();
			});
			Open(campaigns).playButton.onClick.Invoke();
			EngineLoop.RunFrame();
			CampaignSave save = CurrentCustomBattleData.currentCampaignSave;

			UnityEngine.Object.Destroy(target.gameObject);
			EngineLoop.Run(3);
			// The target's fall is a red victory.
			Assert.Equal("Red Victory!", EndGamePanel.Instance.backgroundText.text);
			Assert.Equal((0, 0), (save.levelIndex, save.unlockedIndex));
			Assert.Null(UnityEngine.Object.FindObjectOfType<CampaignPreparePanel>());
			Assert.Empty(errors);
			Leave();
		}

		[Fact]
		public async Task OwnCampaignLoadedBackIntoTheCreatePanelKeepsItsLevelsInOrderAndItsUpdateReplacesThePublishedOne()
		{
			string folder = NewFolder();
			CampaignsPanel campaigns = Menu(folder);
			List<string> errors = Errors();
			// No arsenal: the switch shows index 1 and the prepare panel blocks choosing
			// equipment.
			Campaign war = new Campaign { name = "Gallic War", description = "Caesar", playerHasArsenal = false, levels = new[] { Level("Bibracte"), Level("Gergovia"), Level("Alesia") } };
			// The first level hands the player a set: a rifle with its attachments, as the equipment panel keeps them.
			war.levels[0].forcePlayerEquipment = true;
			war.levels[0].forcedEquipment.primaryWeaponId = 7;
			war.levels[0].forcedEquipment.primaryAttachmentData = new TupleInt6 { item1 = 3, item2 = 4 };
			await campaigns.Workshop.CreateItem(new TWorkshopItemData(war.name, war.description, TWorkshopItemData.WorkshopVisibility.Public), war);

			campaigns.createCampaignButton.onClick.Invoke();
			CreateCampaignPanel create = campaigns.ccp;
			create.loadCampaignButton.onClick.Invoke();
			Assert.True(create.loadCampaignPanel.gameObject.activeSelf);
			// The published item is listed, so no "no items" text is shown.
			Assert.False(create.loadCampaignPanel.noItemsText.enabled);
			// Chosen, it downloads first, then loads.
			create.loadCampaignPanel.listView.ItemClicked(0);
			// Two frames for the download and then the load.
			EngineLoop.Run(2);
			Assert.False(create.loadCampaignPanel.gameObject.activeSelf);
			Assert.Equal(("Gallic War", "Caesar", 1, "Bibracte"), (create.campaignNameInputField.text, create.campaignDescriptionInputField.text, create.playerArsenalSwitch.SelectedIndex, create.nameInputField.text));
			// Three levels, so button 3 is level 3.
			Assert.Equal(new[] { "<", "1", "2", "3", "+", ">" }, create.levelSelectionBarButtons.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>().text));
			create.levelSelectionBarButtons[3].onClick.Invoke();
			Assert.Equal(("- Level 3 -", "Alesia", "Alesia"), (create.headerText.text, create.nameInputField.text, create.battleFileInputField.text));
			// A campaign loaded back is sent as an update.
			Assert.Equal("Update", create.submitButtonText.text);

			// The second level deleted, the campaign renamed and sent: the one published item now holds two levels.
			create.levelSelectionBarButtons[2].onClick.Invoke();
			// Deleting level 2 shows level 1's page.
			create.deleteButton.onClick.Invoke();
			Assert.Equal("Bibracte", create.nameInputField.text);
			create.campaignNameInputField.text = "Gallic War II";
			create.submitButton.onClick.Invoke();
			Assert.StartsWith("Uploaded campaign!", Message());
			create.gameObject.SetActive(false);
			CampaignPreparePanel prepare = Open(campaigns);
			Assert.Equal(("Gallic War II", "Bibracte", "(1 / 2)"), (prepare.campaignNameText.text, prepare.levelNameText.text, prepare.levelIndexText.text));
			Assert.Equal(("Can't choose equipment", false), (prepare.equipmentButtonText.text, prepare.equipmentButton.interactable));
			// The runtime scene is left empty; only the handed-over data is checked.
			SceneManager.RegisterScene("CustomBattleRuntime", () => { });
			prepare.playButton.onClick.Invoke();
			Assert.Equal(new[] { "Bibracte", "Alesia" }, CurrentCustomBattleData.currentCampaign.levels.Select(l => l.name));
			EquipmentPanel.EquipmentPanelData equipment = CurrentCustomBattleData.data.equipmentData;
			// The first level's forced set reaches the battle: weapon 7 with attachments 3 and 4.
			Assert.Equal((7, 3, 4), (equipment.primaryWeaponId, equipment.primaryAttachmentData.item1, equipment.primaryAttachmentData.item2));
			// Still one published item, now renamed: the update replaced it.
			Assert.Equal("Gallic War II", ((CampaignsPanel.CampaignItemData)Assert.Single(campaigns.listView.data)).name);
			Assert.Empty(errors);
			Leave();
		}
	}
}
