using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static AncientWarfare3.Host.ScreenPrefabs;

namespace AncientWarfare3.Host
{
	// The main menu scene: the MainMenu script with the workshop loaders it starts (each with the text showing how many items
	// are left), the sun, the camera, the random environment generator (plain environment data per terrain type) with the
	// creator of the background terrain, the settings panel it holds, and the event system with its input module.
	public static class MainMenuSceneBuilder
	{
		public static void Build()
		{
			Light sun = new GameObject("Directional Light").AddComponent<Light>();
			sun.type = LightType.Directional;
			GameObject camera = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/CameraSettings/Main Camera"));
			camera.transform.position = new Vector3(0f, 60f, -60f);
			camera.AddComponent<CameraImageEffects>();
			camera.AddComponent<MainMenuCameraAnimation>();
			RandomEnvironmentGenerator environment = new GameObject("RandomEnvironmentGenerator").AddComponent<RandomEnvironmentGenerator>();
			environment.sun = sun;
			environment.environments = Array.ConvertAll((TerrainType[])Enum.GetValues(typeof(TerrainType)), t => new RandomEnvironmentData { waterIsIce = t == TerrainType.IceOcean });
			new GameObject("MainMenuEnvironmentCreator").AddComponent<MainMenuEnvironmentCreator>();

			new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
			GameObject canvas = PrefabBuilders.Ui("MenuCanvas", null);
			canvas.AddComponent<Canvas>();
			MainMenu menu = new GameObject("MainMenu").AddComponent<MainMenu>();
			menu.settingsPanel = SettingsPanel(canvas.transform);
			menu.customUnitWorkshopLoader = Loader<CustomUnitWorkshopLoader>(out Text unitsLeft);
			menu.customUnitWorkshopLoader.leftAmountText = unitsLeft;
			menu.customPrefabWorkshopLoader = Loader<CustomPrefabWorkshopLoader>(out Text prefabsLeft);
			menu.customPrefabWorkshopLoader.leftPrefabAmount = prefabsLeft;
		}

		static T Loader<T>(out Text leftAmount) where T : Component
		{
			GameObject loader = new GameObject(typeof(T).Name, typeof(RectTransform));
			loader.SetActive(false);
			leftAmount = new GameObject("LeftAmount", typeof(RectTransform)).AddComponent<Text>();
			leftAmount.transform.SetParent(loader.transform, false);
			return loader.AddComponent<T>();
		}

		// The settings panel with its manager: the game panel with a control keeping each Settings field in PlayerPrefs and the
		// graphics panel. As in the Unity scene it is open when the scene loads, so that the controls' Awake and Start apply the
		// saved settings, and closed right after.
		static GameObject SettingsPanel(Transform canvas)
		{
			GameObject root = PrefabBuilders.Ui("SettingsPanel", canvas);
			root.SetActive(false);
			SettingsPanel panel = root.AddComponent<SettingsPanel>();
			GameObject game = PrefabBuilders.Ui("GamePanel", root.transform), graphics = PrefabBuilders.Ui("GraphicsPanel", root.transform);
			panel.panels = new[] { game, graphics };
			panel.categorySwitch = PrefabBuilders.Ui("Categories", root.transform).AddComponent<ToggleButtonSwitch>();
			panel.categorySwitch.buttons = new[] { Button("Game", panel.categorySwitch.transform), Button("Graphics", panel.categorySwitch.transform) };
			panel.closeButton = Button("Close", root.transform);
			panel.playerTypeSelection = Selection<UI_Selection>("PlayerType", game.transform);

			Keep<IntSelectionPlayerPrefs>(Selection<UI_Selection>("crosshairColor", game.transform, Enum.GetNames(typeof(Crosshair.CrosshairColor))));
			UI_RangedIntSelection crosshairs = Selection<UI_RangedIntSelection>("crosshairType", game.transform);
			crosshairs.range = new Vector2Int(0, Mathf.Max(0, (GameManager.ResourceReferences?.crosshairs?.Length ?? 0) - 1));
			Keep<RangedIntSelectionPlayerPrefs>(crosshairs);
			foreach (FieldInfo f in typeof(Settings).GetFields())
			{
				object value = f.GetValue(null);
				if (value is bool on)
					Keep<BooleanPlayerPrefsSelection>(Selection<UI_Selection>(f.Name, game.transform, "Off", "On")).GetComponent<UI_Selection>().SetIndexWithoutEvent(on ? 1 : 0);
				else if (value is float volume && volume <= 1f)
					Keep<FloatPlayerPrefsSelection>(Selection<UI_PercentageSelection>(f.Name, game.transform)).GetComponent<UI_PercentageSelection>().SetIndexFromFloat(volume);
				else if (value is float amount)
				{
					Slider slider = PrefabBuilders.Ui(f.Name, game.transform).AddComponent<Slider>();
					slider.maxValue = amount * 2f;
					slider.value = amount;
					Keep<FloatPlayerPrefsSlider>(slider);
				}
			}
			EnumSelection<DespawnSpeedSelectionPlayerPrefs>(typeof(DespawnData.DespawnSpeed), game.transform);
			EnumSelection<SpectateCameraPlayerPrefsSelection>(typeof(SpectateCameraPlayerPrefsSelection.SpectateCameraType), game.transform);

			GraphicsSettingsPanel graphicsPanel = graphics.AddComponent<GraphicsSettingsPanel>();
			foreach (FieldInfo f in typeof(GraphicsSettingsPanel).GetFields())
				if (typeof(UI_Selection).IsAssignableFrom(f.FieldType))
					f.SetValue(graphicsPanel, ScreenPrefabs.Selection(f.FieldType, f.Name, graphics.transform));

			SettingsPanelManager manager = canvas.gameObject.AddComponent<SettingsPanelManager>();
			manager.settingsPanel = root;
			root.SetActive(true);
			manager.Invoke(nameof(SettingsPanelManager.HidePanel), 0.1f);
			return root;
		}

		// The PlayerPrefs control on a settings control, keeping the Settings field named as the control under that name.
		static Component Keep<T>(Component control) where T : Component
		{
			T keeper = control.gameObject.AddComponent<T>();
			typeof(T).GetField("playerPrefsValue").SetValue(keeper, control.name);
			typeof(T).GetField("settingsVariableName").SetValue(keeper, control.name);
			return keeper;
		}

		// A selection of the values of an enum, with the control keeping it in PlayerPrefs.
		static void EnumSelection<T>(Type values, Transform parent) where T : Component
		{
			GameObject go = Selection<UI_Selection>(values.Name, parent).gameObject;
			go.AddComponent<UI_EnumSelection>().targetEnum = values.FullName;
			go.AddComponent<T>();
		}

		// A selection control: its text and its left and right buttons (each with its arrow image), the values it shows.
		static T Selection<T>(string name, Transform parent, params string[] values) where T : UI_Selection
		{
			return (T)ScreenPrefabs.Selection(typeof(T), name, parent, values);
		}
	}
}
