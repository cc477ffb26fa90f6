using UnityEngine;
using UnityEngine.UI;

namespace AncientWarfare3.Host
{
	// The prefabs GameManager.Init loads by resource path (and the impact effects its data files name), made of the
	// game's components with the fields their Awake and Start read.
	public static class PrefabBuilders
	{
		public static readonly string[] BulletImpacts = { "Metal", "Stone", "Wood", "Sand", "Dirt", "PaintballRed", "PaintballBlue" };

		public static void Register()
		{
			Resources.RegisterPrefab("Prefabs/PauseMenu", PauseMenu);
			Resources.RegisterPrefab("Prefabs/DebugConsole", DebugConsole);
			ScreenPrefabs.Register();
			UnitPrefabs.Register();
			foreach (string kind in BulletImpacts)
				Resources.RegisterPrefab("Prefabs/BulletImpacts/" + kind + "Impact", BulletImpact);
			CameraPrefabs.Register();
			EquipmentPrefabs.Register();
			ObjectPrefabs.Register();
		}

		// The pause menu: its panel (closed), the button it copies for each entry, and where the copies go.
		static GameObject PauseMenu()
		{
			GameObject root = Ui("PauseMenu", null);
			root.AddComponent<Canvas>();
			GameObject panel = Ui("Panel", root.transform);
			Button button = Ui("Button", panel.transform).AddComponent<Button>();
			Ui("Text", button.transform).AddComponent<Text>();
			PauseMenu menu = root.AddComponent<PauseMenu>();
			menu.panel = panel;
			menu.buttonPrefab = button;
			menu.buttonParent = panel.transform;
			return root;
		}

		// The debug console (opened with F1): its console window (open in the prefab, Awake closes it), input with its
		// suggestion list (a viewport as large as the list; the row it copies, 40 high, kept in a closed holder), the
		// output overlay and the fps text.
		static GameObject DebugConsole()
		{
			GameObject root = Ui("DebugConsole", null);
			root.AddComponent<Canvas>();
			DebugConsole console = root.AddComponent<DebugConsole>();
			console.activationKey = KeyCode.F1;
			console.interactionBlocker = Ui("InteractionBlocker", root.transform).AddComponent<Image>();
			console.background = Ui("Background", root.transform).AddComponent<Image>();
			console.closeButton = Ui("CloseButton", console.background.transform).AddComponent<Button>();
			console.consoleRect = Scroll("Console", console.background.transform, out console.consoleText);
			console.consoleInputField = Ui("Input", console.background.transform).AddComponent<InputField>();
			console.consoleInputField.gameObject.AddComponent<ConsoleInputField>();
			ScrollRect suggestions = Ui("Suggestions", console.background.transform).AddComponent<ScrollRect>();
			suggestions.viewport = Ui("Viewport", suggestions.transform).GetComponent<RectTransform>();
			suggestions.viewport.anchorMin = Vector2.zero;
			suggestions.viewport.anchorMax = Vector2.one;
			suggestions.viewport.sizeDelta = Vector2.zero;
			suggestions.content = Ui("Content", suggestions.viewport).GetComponent<RectTransform>();
			GameObject templates = Ui("Templates", root.transform);
			templates.SetActive(false);
			ConsoleSuggestionItem item = Ui("SuggestionItem", templates.transform).AddComponent<ConsoleSuggestionItem>();
			item.gameObject.AddComponent<Image>();
			item.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 40);
			item.text = Ui("Text", item.transform).AddComponent<Text>();
			console.consoleSuggestionList = suggestions.gameObject.AddComponent<UI_ListView>();
			console.consoleSuggestionList.itemPrefab = item;
			console.outputOverlay = Ui("Output", root.transform).AddComponent<CanvasGroup>();
			console.outputScrollRect = Scroll("OutputScroll", console.outputOverlay.transform, out console.outputText);
			console.fpsText = Ui("Fps", root.transform).AddComponent<Text>();
			console.defaultColor = new Color(1, 1, 1, 200f / 255f);
			console.warningColor = Color.yellow;
			console.errorColor = Color.red;
			console.invalidCommandColor = Color.red;
			return root;
		}

		// A bullet impact: its particle system and the decal the pool shows and hides.
		static GameObject BulletImpact()
		{
			GameObject root = new GameObject("BulletImpact");
			root.AddComponent<ParticleSystem>();
			GameObject decal = new GameObject("Decal");
			decal.transform.SetParent(root.transform, false);
			decal.AddComponent<MeshRenderer>();
			decal.AddComponent<ImpactDecal>();
			return root;
		}

		// A scroll view: the ScrollRect with its content holding a text.
		internal static ScrollRect Scroll(string name, Transform parent, out Text text)
		{
			ScrollRect scroll = Ui(name, parent).AddComponent<ScrollRect>();
			scroll.content = Ui("Content", scroll.transform).GetComponent<RectTransform>();
			text = Ui("Text", scroll.content).AddComponent<Text>();
			return scroll;
		}

		internal static GameObject Ui(string name, Transform parent)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}
	}
}
