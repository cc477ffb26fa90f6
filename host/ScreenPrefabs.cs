using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static AncientWarfare3.Host.PrefabBuilders;

namespace AncientWarfare3.Host
{
	// The screens the game loads by resource path: the tutorial overlay, the spectator and player HUDs, the campaign's
	// prepare panel, the multiplayer stats panel, another player's camera and the tooltip. The campaign's equipment
	// and arsenal inventory panels are in PanelPrefabs. Each is made of the game's components with the fields their
	// scripts read; a list's row template sits in a closed "Templates" holder: hidden itself, its copies come out open.
	public static class ScreenPrefabs
	{
		public static void Register()
		{
			Resources.RegisterPrefab("Prefabs/TutorialSystem", TutorialSystem);
			Resources.RegisterPrefab("Prefabs/SpectateHUD", SpectateHUD);
			Resources.RegisterPrefab("Prefabs/HUD", HUD);
			Resources.RegisterPrefab("Prefabs/CampaignPreparePanel", CampaignPreparePanel);
			Resources.RegisterPrefab("Prefabs/MultiplayerStatsPanel", MultiplayerStatsPanel);
			Resources.RegisterPrefab("Prefabs/Networking/NetworkPlayerCamera", NetworkPlayerCamera);
			Resources.RegisterPrefab("Prefabs/Tooltip", Tooltip);
			Resources.RegisterPrefab("Prefabs/Healthbar", Healthbar);
			Resources.RegisterPrefab("Prefabs/UnitSelectionMarker", () => ObjectPrefabs.Mesh("UnitSelectionMarker"));
			PanelPrefabs.Register();
		}

		// The tutorial overlay: the marker round the control a step points at, the message panel with its continue
		// button, the panel that blocks the screen and the exit button.
		static GameObject TutorialSystem()
		{
			GameObject root = Ui("TutorialSystem", null);
			root.AddComponent<Canvas>();
			TutorialSystem tutorial = root.AddComponent<TutorialSystem>();
			tutorial.screenBlockPanel = Add<Image>("ScreenBlock", root.transform).gameObject;
			tutorial.rectangularMarker = Add<Image>("Marker", root.transform).rectTransform;
			tutorial.messagePanel = Add<Image>("Message", root.transform).gameObject;
			tutorial.messagePanelText = Add<Text>("Text", tutorial.messagePanel.transform);
			tutorial.continueButton = Button("Continue", tutorial.messagePanel.transform);
			tutorial.exitButton = Button("Exit", root.transform);
			return root;
		}

		// The spectator's HUD: in its panel (the first child, removed when a unit is taken over) the time scale
		// (index / 10), the pause button with its icon and tooltip, the unit counts, and the strategy and control-unit
		// controls with their panels.
		static GameObject SpectateHUD()
		{
			GameObject root = Ui("SpectateHUD", null);
			root.AddComponent<Canvas>();
			Transform panel = Ui("Panel", root.transform).transform;
			SpectateHUD hud = root.AddComponent<SpectateHUD>();
			hud.timeSelection = Selection("Time", panel, Enumerable.Range(0, 21).Select(i => "x" + (i / 10f).ToString("0.0")).ToArray());
			hud.timeSelection.SetIndexWithoutEvent(10);
			hud.pauseButton = Button("Pause", panel);
			Add<Image>("Icon", hud.pauseButton.transform);
			hud.pauseButton.gameObject.AddComponent<TextTooltip>().text = "Pause";
			hud.blueUnitsAmountText = Add<Text>("BlueUnits", panel);
			hud.redUnitsAmountText = Add<Text>("RedUnits", panel);
			hud.controlUnitButton = Button("ControlUnit", panel);
			hud.controlUnitPanel = Ui("ControlUnitPanel", panel);
			hud.strategieModeToggle = Add<Toggle>("StrategyMode", panel);
			hud.strategieModeTooltip = hud.strategieModeToggle.gameObject.AddComponent<TextTooltip>();
			hud.strategiePanel = StrategyPanel(panel);
			return root;
		}

		// The player's HUD: crosshairs, the value items (health and the others down the left, ammunition, magazine and
		// grenade down the right), the squad panel, the capture panel, each game mode's HUD, the messages, the quick
		// info it copies and the ship panel.
		static GameObject HUD()
		{
			GameObject root = Ui("HUD", null);
			root.AddComponent<Canvas>();
			HUD hud = root.AddComponent<HUD>();
			hud.crosshair = Add<Image>("Crosshair", root.transform);
			hud.inactiveCrosshair = Add<Image>("InactiveCrosshair", root.transform);
			hud.hitMarker = Add<Image>("HitMarker", root.transform);
			Transform left = Ui("LowerLeft", root.transform).transform;
			hud.healthItem = Value("Health", left);
			hud.swimEnduranceItem = Value("SwimEndurance", left);
			hud.hungerItem = Value("Hunger", left);
			hud.animalHealthItem = Value("AnimalHealth", left);
			hud.vehicleHealthItem = Value("VehicleHealth", left);
			hud.airVehicleHealthItem = Value("AirVehicleHealth", left);
			hud.shipHealthItem = Value("ShipHealth", left);
			hud.lowerRightContainer = Ui("LowerRight", root.transform).GetComponent<RectTransform>();
			hud.ammoItem = Value("Ammo", hud.lowerRightContainer);
			hud.magazineItem = Value("Magazine", hud.lowerRightContainer);
			hud.grenadeItem = Value("Grenade", hud.lowerRightContainer);
			hud.hudPanel = Ui("SquadPanel", root.transform).GetComponent<RectTransform>();
			hud.squadUnitItems = new HUDValueItem[0];
			hud.capturePanel = Ui("CapturePanel", root.transform);
			hud.capturePanelProgress = Add<Image>("Progress", hud.capturePanel.transform);
			ConquestHUD conquest = Add<ConquestHUD>("ConquestHUD", root.transform);
			(conquest.blueProgress, conquest.redProgress, conquest.blueText, conquest.redText) = Sides(conquest.transform);
			conquest.flagIconPrefab = Add<Image>("FlagIcon", conquest.transform);
			hud.conquestHUD = conquest;
			KingOfTHeHillHUD koth = Add<KingOfTHeHillHUD>("KingOfTheHillHUD", root.transform);
			(koth.blueProgress, koth.redProgress, koth.blueText, koth.redText) = Sides(koth.transform);
			hud.kothHUD = koth;
			ZombieModeHUD zombies = Add<ZombieModeHUD>("ZombieModeHUD", root.transform);
			zombies.airdropImage = Add<Image>("Airdrop", zombies.transform);
			zombies.timeLeftProgress = Add<Image>("TimeLeft", zombies.transform);
			zombies.timeLeftText = Add<TextMeshProUGUI>("TimeLeftText", zombies.transform);
			hud.zombieModeHUD = zombies;
			hud.infoMessageText = Add<TextMeshProUGUI>("InfoMessage", root.transform);
			hud.interactText = Add<TextMeshProUGUI>("Interact", root.transform);
			hud.quickInfoPrefab = Ui("QuickInfo", root.transform).GetComponent<RectTransform>();
			hud.quickInfoPrefab.gameObject.AddComponent<Animation>();
			Add<TextMeshProUGUI>("Text", hud.quickInfoPrefab);
			hud.shipPanel = Ui("ShipPanel", root.transform);
			hud.leftCannonProgressBar = Add<Image>("LeftCannon", hud.shipPanel.transform);
			hud.rightCannonProgressBar = Add<Image>("RightCannon", hud.shipPanel.transform);
			hud.leftCannonText = Add<TextMeshProUGUI>("LeftCannonText", hud.shipPanel.transform);
			hud.rightCannonText = Add<TextMeshProUGUI>("RightCannonText", hud.shipPanel.transform);
			return root;
		}

		// A campaign level's prepare panel (opened inside the end panel's canvas): the campaign's and level's texts,
		// the description's scroll view, the equipment button with its label, the health, play (its label in its first
		// child row), reset and close buttons. Its inventory and equipment panels are found or loaded by its Awake.
		static GameObject CampaignPreparePanel()
		{
			GameObject root = Ui("CampaignPreparePanel", null);
			root.AddComponent<CanvasGroup>();
			CampaignPreparePanel panel = root.AddComponent<CampaignPreparePanel>();
			panel.closeButton = Button("Close", root.transform);
			panel.campaignNameText = Add<Text>("CampaignName", root.transform);
			panel.levelNameText = Add<Text>("LevelName", root.transform);
			panel.levelIndexText = Add<Text>("LevelIndex", root.transform);
			panel.descriptionScrollRect = Scroll("Description", root.transform, out panel.descriptionText);
			panel.equipmentButton = Button("Equipment", root.transform);
			panel.equipmentButtonText = Add<Text>("Text", panel.equipmentButton.transform);
			panel.healthBackground = Add<Image>("Health", root.transform);
			panel.healthText = Add<Text>("Label", panel.healthBackground.transform);
			panel.healthAmountText = Add<Text>("Amount", panel.healthBackground.transform);
			panel.playButton = Button("Play", root.transform);
			Add<Text>("Text", panel.playButton.transform).text = "Play";
			panel.resetCampaignButton = Button("Reset", root.transform);
			return root;
		}

		// The multiplayer stats panel (shown while Tab is held): the lobby's players and the connection's stats.
		static GameObject MultiplayerStatsPanel()
		{
			GameObject root = Ui("MultiplayerStatsPanel", null);
			root.AddComponent<Canvas>();
			root.AddComponent<CanvasGroup>();
			Transform templates = Templates(root);
			MultiplayerStatsPanel panel = root.AddComponent<MultiplayerStatsPanel>();
			panel.playerList = List("Players", root.transform, Row<MultiplayerStatsPlayerItem>(templates, 30));
			panel.connectionStatsText = Add<Text>("ConnectionStats", root.transform);
			return root;
		}

		// Another lobby member's camera in the multiplayer editor: its view cone's angle and length, and its name.
		static GameObject NetworkPlayerCamera()
		{
			GameObject root = new GameObject("NetworkPlayerCamera");
			NetworkPlayerCamera camera = root.AddComponent<NetworkPlayerCamera>();
			camera.fov = 60;
			camera.range = 2;
			camera.nameText = new GameObject("Name").AddComponent<TextMeshPro>();
			camera.nameText.transform.SetParent(root.transform, false);
			return root;
		}

		// The tooltip: its background, text and arrow.
		static GameObject Tooltip()
		{
			GameObject root = Ui("Tooltip", null);
			root.AddComponent<Image>();
			Tooltip tooltip = root.AddComponent<Tooltip>();
			tooltip.childText = Add<Text>("Text", root.transform);
			tooltip.arrowImage = Add<Image>("Arrow", root.transform);
			return root;
		}

		internal static T Add<T>(string name, Transform parent) where T : Component => Ui(name, parent).AddComponent<T>();

		internal static Button Button(string name, Transform parent)
		{
			Button button = Add<Button>(name, parent);
			button.image = button.gameObject.AddComponent<Image>();
			return button;
		}

		// A selection (of the given kind): its text and its left and right buttons (each with its image).
		internal static UI_Selection Selection(string name, Transform parent, params string[] values) => Selection(typeof(UI_Selection), name, parent, values);

		internal static UI_Selection Selection(System.Type type, string name, Transform parent, params string[] values)
		{
			UI_Selection selection = (UI_Selection)Ui(name, parent).AddComponent(type);
			selection.displayText = Add<Text>("Text", selection.transform);
			selection.leftButton = Button("Left", selection.transform);
			Add<Image>("Image", selection.leftButton.transform);
			selection.rightButton = Button("Right", selection.transform);
			Add<Image>("Image", selection.rightButton.transform);
			if (values.Length > 0) selection.SetData(values);
			return selection;
		}

		// The closed holder of a prefab's row templates.
		internal static Transform Templates(GameObject root)
		{
			GameObject templates = Ui("Templates", root.transform);
			templates.SetActive(false);
			return templates.transform;
		}

		// A list's row: an Image of the given height with a child for each control the row's class names.
		internal static T Row<T>(Transform templates, float height) where T : Component
		{
			T row = Add<T>(typeof(T).Name, templates);
			row.gameObject.AddComponent<Image>();
			row.GetComponent<RectTransform>().sizeDelta = new Vector2(300, height);
			foreach (FieldInfo f in typeof(T).GetFields())
				if (f.DeclaringType == typeof(T) && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
				{
					GameObject part = Ui(f.Name, row.transform);
					f.SetValue(row, f.FieldType == typeof(RectTransform) ? part.GetComponent<RectTransform>() : part.AddComponent(f.FieldType));
				}
			return row;
		}

		// A list view: the scroll view with a viewport as large as it and the content inside, copying the row.
		internal static UI_ListView List(string name, Transform parent, UI_ListViewItem row)
		{
			ScrollRect scroll = Add<ScrollRect>(name, parent);
			scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 400);
			Viewport(scroll);
			UI_ListView list = scroll.gameObject.AddComponent<UI_ListView>();
			list.itemPrefab = row;
			return list;
		}

		// A scroll view's viewport, as large as the scroll view, with the content inside.
		internal static void Viewport(ScrollRect scroll)
		{
			scroll.viewport = Ui("Viewport", scroll.transform).GetComponent<RectTransform>();
			scroll.viewport.anchorMin = Vector2.zero;
			scroll.viewport.anchorMax = Vector2.one;
			scroll.viewport.sizeDelta = Vector2.zero;
			scroll.content = Ui("Content", scroll.viewport).GetComponent<RectTransform>();
		}

		// A HUD value: its background, progress, removed and added progress images and its value text.
		static HUDValueItem Value(string name, Transform parent)
		{
			HUDValueItem item = Add<HUDValueItem>(name, parent);
			item.progressBackgroundImage = Add<Image>("Background", item.transform);
			item.progressImage = Add<Image>("Progress", item.transform);
			item.removedProgressImage = Add<Image>("Removed", item.transform);
			item.addedProgressImage = Add<Image>("Added", item.transform);
			item.valueText = Add<TextMeshProUGUI>("Value", item.transform);
			return item;
		}

		// A game mode HUD's blue and red progress images and texts.
		static (Image, Image, TextMeshProUGUI, TextMeshProUGUI) Sides(Transform parent) =>
			(Add<Image>("BlueProgress", parent), Add<Image>("RedProgress", parent), Add<TextMeshProUGUI>("BlueText", parent), Add<TextMeshProUGUI>("RedText", parent));

		// The spectator's strategy mode: the toggles for health bars, paths, automatic defending and control of the selected
		// units only and the side it controls (each with its tooltip), the selection frame, the move or attack marker with
		// their sprites, the paths' material, and the health bar and selection marker it puts on units.
		static GameObject StrategyPanel(Transform parent)
		{
			StrategyModePanel strategy = Add<StrategyModePanel>("StrategyPanel", parent);
			Toggle Switch(string name)
			{
				Toggle toggle = Add<Toggle>(name, strategy.transform);
				toggle.gameObject.AddComponent<TextTooltip>();
				return toggle;
			}
			strategy.healthBarToggle = Switch("HealthBars");
			strategy.pathToggle = Switch("Paths");
			strategy.autoDefendingToggle = Switch("AutoDefending");
			strategy.selectedOnlyToggle = Switch("SelectedOnly");
			strategy.factionSelection = Selection("Faction", strategy.transform, "Blue", "Red", "Zombies");
			strategy.factionSelection.gameObject.AddComponent<TextTooltip>();
			strategy.selectionRt = Ui("Selection", strategy.transform).GetComponent<RectTransform>();
			strategy.interactionRt = Add<Image>("Interaction", strategy.transform).rectTransform;
			strategy.attackSprite = Resources.Load<Sprite>("Sprites/UI/Attack");
			strategy.moveSprite = Resources.Load<Sprite>("Sprites/UI/Move");
			strategy.pathRendererMaterial = Resources.Load<Material>("Materials/PathRenderer");
			strategy.healthbarPrefab = Resources.Load<GameObject>("Prefabs/Healthbar");
			strategy.unitSelectionMarkerPrefab = Resources.Load<GameObject>("Prefabs/UnitSelectionMarker");
			return strategy.gameObject;
		}

		// A unit's health bar over its head, filled by its shader.
		static GameObject Healthbar()
		{
			GameObject go = ObjectPrefabs.Mesh("Healthbar");
			go.AddComponent<Healthbar>();
			return go;
		}
	}
}
