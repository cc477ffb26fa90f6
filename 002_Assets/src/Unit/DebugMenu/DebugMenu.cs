/*
 * Builds an in-game debug panel from a fixed table of button and toggle entries, creates the debug
 * tool objects those entries drive, and shows a fading text output overlay. Awake sets the static
 * Instance, spawns one GameObject per tool, hides the panel, lays out the UI from the entries and
 * hooks scene changes, and the object then survives scene loads. On each active-scene change,
 * entries are made interactable by their allowed scene flags, toggles return to their defaults,
 * every tool is reset and the output text is cleared. Entry callbacks reach the menu through the
 * static Instance, so Awake must run before any entry fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DebugMenu : MonoBehaviour
{
	[Header("Components")]
	public Image interactionBlocker;
	/// <summary>
	/// The panel itself. ToggleVisibility flips its active state, and IsOpen mirrors that state.
	/// </summary>
	public Image background;
	public Button closeButton;
	public RectTransform container;
	/// <summary>
	/// Templates cloned once per entry. The button prefab's width also sets the column step in
	/// CreateUI.
	/// </summary>
	public Button buttonPrefab;
	public Toggle togglePrefab;
	public CanvasGroup outputOverlay;
	public ScrollRect outputScrollRect;
	public Text outputText;

	[Header("Settings")]
	public KeyCode activationKey;
	public Font textFont;
	/// <summary>
	/// Seconds the output overlay stays fully opaque after a message before it starts to fade.
	/// </summary>
	public float outputMessageTime = 5f;

	[Header("Debug Tool Resources")]
	public Sprite dtr_coverPointSprite;
	public Material dtr_coverPointMaterial;

	/// <summary>
	/// Set in Awake. The entry delegates in the field initializer cannot use this, so they reach
	/// the menu through this property.
	/// </summary>
	public static DebugMenu Instance { get; private set; }
	public static bool Enabled { get { return true; } }
	public bool IsOpen { get; private set; }
	/// <summary>
	/// Counts down the seconds of full visibility. outputOverlayFade then climbs from 0, and 1
	/// means fully faded; it starts at 1 so nothing is shown at startup.
	/// </summary>
	float outputMessageTimer;
	float outputOverlayFade = 1f;

	/// <summary>
	/// Tool components created in Awake and reset together on every scene change.
	/// </summary>
	List<DebugToolBehaviour> tools = new List<DebugToolBehaviour>();

	private void Awake()
	{
		Instance = this;

		// create debug tools
		CreateDebugToolInstance<BulletPathTracer>();
		// Each tool's own Awake runs on AddComponent and sets its static Instance, which the entry
		// callbacks call.
		CreateDebugToolInstance<HitDetector>();
		CreateDebugToolInstance<PathDrawer>();
		CreateDebugToolInstance<TargetDrawer>();

		// hide
		interactionBlocker.gameObject.SetActive(false);
		outputOverlay.alpha = 0f;
		// Flips the panel's active state, so a background that starts active leaves the menu
		// closed.
		ToggleVisibility();

		// assign close button
		closeButton.onClick.AddListener(delegate { ToggleVisibility(); });

		// create content
		CreateUI(entries);

		// on scene change
		SceneManager.activeSceneChanged += delegate (Scene current, Scene next)
		{
			// Only these two scene names map to a flag; any other scene gives None.
			GameScene currentScene = GameScene.None;
			if (next.name == "CustomBattleEditor")
			{
				currentScene = GameScene.CustomBattleEditor;
			}
			else if (next.name == "CustomBattleRuntime")
			{
				currentScene = GameScene.CustomBattleRuntime;
			}
			UpdateAvailableCommands(currentScene);

			// reset all debug tools
			for (int i = 0; i < tools.Count; i++)
			{
				// Unity's overloaded null check also catches tool objects that have been
				// destroyed.
				if (tools[i] != null)
				{
					tools[i].ResetTool();
				}
			}

			outputText.text = "";
		};

		// The scene-change handler above is added once and stays in place for the life of this
		// persistent object.
		DontDestroyOnLoad(gameObject);
	}



	void Update()
	{
		if (Input.GetKeyDown(activationKey))
		{
			ToggleVisibility();
		}

		// Once the timer runs out, the fade value rises by 2 per second, so the alpha goes from 1
		// toward 0 over about half a second.
		if (outputMessageTimer > 0f)
		{
			outputMessageTimer -= Time.deltaTime;
		}
		else
		{
			outputOverlay.alpha = Mathp.Lerp(1f, 0f, outputOverlayFade);
			outputOverlayFade += Time.deltaTime * 2f;
		}
	}

	/// <summary>
	/// T is expected to derive from DebugToolBehaviour. Otherwise GetComponent yields null, a null
	/// lands in tools, and the reset loop skips it.
	/// </summary>
	void CreateDebugToolInstance<T>()
	{
		GameObject newGO = new GameObject(typeof(T).Name);
		newGO.AddComponent(typeof(T));
		DontDestroyOnLoad(newGO);
		tools.Add(newGO.GetComponent<DebugToolBehaviour>());
	}



	/// ENTRIES & UI

	void CreateUI(DebugMenuEntry[] entries)
	{
		if (entries == null || entries.Length == 0)
		{
			return;
		}

		// Only the local parameter is reassigned, so the entries field keeps its table order for
		// UpdateAvailableCommands. OrderBy is stable, so entries keep their table order within a
		// category.
		entries = entries.OrderBy(n => n.category).ToArray();

		string category = "";
		Dictionary<int, ToggleGroup> toggleGroups = new Dictionary<int, ToggleGroup>();

		// Layout cursor measured from the container's top-left. Each header or entry moves it down
		// 45 units.
		var pos = Vector2.zero;
		foreach (var entry in entries)
		{
			// add category header
			if (category != entry.category)
			{
				category = entry.category;

				var headerGO = new GameObject("Category Header");
				var headerRT = headerGO.AddComponent<RectTransform>();
				headerRT.transform.SetParent(container);
				headerRT.sizeDelta = new Vector2(350f, 40f);
				headerRT.anchorMin = new Vector2(0f, 1f);
				headerRT.anchorMax = new Vector2(0f, 1f);
				var headerText = headerGO.AddComponent<Text>();
				headerText.font = textFont;
				headerText.fontSize = 21;
				headerText.text = category;
				// Centres the 350x40 header on the cursor's corner: the offset is (175, -20).
				headerRT.anchoredPosition = pos + new Vector2(headerRT.sizeDelta.x, -headerRT.sizeDelta.y) * 0.5f;
				pos.y -= 45;
			}

			// add entry
			GameObject prefab = null;
			if (entry is DebugButtonEntry)
			{
				prefab = buttonPrefab.gameObject;
			}
			else if (entry is DebugToggleEntry)
			{
				prefab = togglePrefab.gameObject;
			}
			else
			{
				// Entries of any other type get no UI, and their uiRepresentation stays null.
				continue;
			}

			// The clone is activated explicitly, so an inactive template still yields visible
			// entries.
			var go = Instantiate(prefab);
			var rt = go.GetComponent<RectTransform>();
			rt.SetParent(container);
			rt.anchoredPosition = pos + new Vector2(rt.sizeDelta.x, -rt.sizeDelta.y) * 0.5f;
			pos.y -= 45;
			go.SetActive(true);

			var txt = go.GetComponentInChildren<Text>();
			if (txt != null)
			{
				txt.text = entry.displayName;
			}

			if (entry is DebugButtonEntry)
			{
				// The foreach variable is captured fresh on each iteration, so each button calls
				// its own entry.
				go.GetComponent<Button>().onClick.AddListener(delegate
				{
					((DebugButtonEntry)entry).buttonClicked();
				});

				entry.uiRepresentation = go.GetComponent<Button>();
			}
			else if (entry is DebugToggleEntry)
			{
				var toggle = go.GetComponent<Toggle>();
				// The default is set before the listener is added, so building the UI does not
				// fire toggleChanged.
				toggle.isOn = ((DebugToggleEntry)entry).defaultValue;
				toggle.onValueChanged.AddListener(delegate (bool isOn)
				{
					((DebugToggleEntry)entry).toggleChanged(isOn);
				});

				entry.uiRepresentation = toggle;

				// handle toggle group
				if (((DebugToggleEntry)entry).group != -1)
				{
					if (!toggleGroups.ContainsKey(((DebugToggleEntry)entry).group))
					{
						GameObject tG = new GameObject("ToggleGroup");
						tG.transform.SetParent(container);
						ToggleGroup group = tG.AddComponent<ToggleGroup>();
						group.allowSwitchOff = true;
						toggleGroups.Add(((DebugToggleEntry)entry).group, group);
					}

					toggle.group = toggleGroups[((DebugToggleEntry)entry).group];
				}
			}

			// check if we need a new column
			if (Mathf.Abs(pos.y) > container.rect.height)
			{
				pos.y = 0f;
				pos.x += buttonPrefab.GetComponent<RectTransform>().sizeDelta.x + 50f;
			}
		}
	}

	void UpdateAvailableCommands(GameScene currentScene)
	{
		for (int i = 0; i < entries.Length; i++)
		{
			if (entries[i].uiRepresentation != null)
			{
				// For example, Hide UI allows Editor|Runtime and so works in both scenes, while
				// Stop & Spectate works only in CustomBattleRuntime.
				entries[i].uiRepresentation.interactable = entries[i].allowedScene.HasFlag(currentScene);

				if (entries[i] is DebugToggleEntry)
				{
					var toggle = (Toggle)entries[i].uiRepresentation;
					// Setting isOn fires onValueChanged when the value changes. A toggle left on
					// therefore gets its callback with the default value; Hide UI turned on is set
					// back to false, and the UI is shown again.
					toggle.isOn = ((DebugToggleEntry)entries[i]).defaultValue;
				}
			}
		}
	}

	/// <summary>
	/// Matches on displayName, which stays the original label after relabelling, so callers always
	/// pass the original name. Every entry with that name is updated.
	/// </summary>
	void UpdateEntryText(string displayName, string entryText)
	{
		for (int i = 0; i < entries.Length; i++)
		{
			if (entries[i].displayName == displayName)
			{
				var txt = entries[i].uiRepresentation.GetComponentInChildren<Text>();
				if (txt != null)
				{
					txt.text = entryText;
				}
			}
		}
	}

	void ToggleVisibility()
	{
		background.gameObject.SetActive(!background.gameObject.activeInHierarchy);
		// Reads the state back after the change rather than assuming the flip took effect.
		IsOpen = background.gameObject.activeInHierarchy;
	}



	/// CONSOLE OUTPUT

	public void AddTextToOutput(string text)
	{
		// Each message restarts the full-visibility timer and the fade. Text builds up until the
		// next scene change clears it.
		outputMessageTimer = outputMessageTime;
		outputOverlayFade = 0f;
		outputOverlay.alpha = 1f;



		outputText.text += text + "\n";

		// Resizes the text and the scroll content to the text's preferred height, then scrolls to
		// the bottom; a normalized position of 0 is the bottom edge.
		var rt = outputText.rectTransform;
		var pos = rt.sizeDelta;
		pos.y = outputText.preferredHeight;
		rt.sizeDelta = pos;
		rt.anchoredPosition = new Vector2(0f, -outputText.preferredHeight * 0.5f);

		var c = outputScrollRect.content;
		var cp = c.sizeDelta;
		cp.y = outputText.preferredHeight;
		c.sizeDelta = cp;

		outputScrollRect.verticalNormalizedPosition = 0f;
	}



	[Serializable]
	public class DebugMenuEntry
	{
		/// <summary>
		/// Also the lookup key for UpdateEntryText.
		/// </summary>
		public string displayName;
		public string category;
		public GameScene allowedScene;

		/// <summary>
		/// Set by CreateUI. It stays null for entries that get no UI.
		/// </summary>
		public Selectable uiRepresentation;
	}

	[Serializable]
	public class DebugToggleEntry : DebugMenuEntry
	{
		public bool defaultValue;
		public Action<bool> toggleChanged;
		public int group = -1;
	}

	[Serializable]
	public class DebugButtonEntry : DebugMenuEntry
	{
		public Action buttonClicked;
	}

	/// <summary>
	/// Bit values, so an entry can allow several scenes. None is 0.
	/// </summary>
	[Flags]
	public enum GameScene
	{
		None,
		CustomBattleEditor = 1,
		CustomBattleRuntime = 2
	}


	/// <summary>
	/// Table order here drives UpdateAvailableCommands, while CreateUI lays the entries out sorted
	/// by category.
	/// </summary>
	DebugMenuEntry[] entries = new DebugMenuEntry[]
	{
		new DebugButtonEntry() {
			displayName = "Stop & Spectate",
			category = "Game",
			allowedScene = GameScene.CustomBattleRuntime,
			buttonClicked = delegate {

				// stop & spectate
				if(CharacterMovementController.Instance == null && Instance.isStoppedAndSpectate == false)
				{
					// skip when they were not creating custom battle
					return;
				}

				// The guard above lets this button stop play only while a
				// CharacterMovementController exists, but it can always resume. Time scale
				// switches between 0 and 1.
				Instance.isStoppedAndSpectate = !Instance.isStoppedAndSpectate;
				TimeController.Instance.SetTimeScale(Instance.isStoppedAndSpectate ? 0f : 1f);

				Instance.interactionBlocker.gameObject.SetActive(Instance.isStoppedAndSpectate);

				if(CharacterMovementController.Instance != null)
				{
					CharacterMovementController.Instance.enabled = Instance.isStoppedAndSpectate ? false : true;

					if(Camera.main.GetComponent<SmoothFlyCamera>() != null)
						Destroy(Camera.main.GetComponent<SmoothFlyCamera>());

					if(CharacterMovementController.Instance.GetComponent<CharacterWeaponAnimationHelper>() != null)
						CharacterMovementController.Instance.GetComponent<CharacterWeaponAnimationHelper>().enabled = Instance.isStoppedAndSpectate ? false : true;
				}

				if(CameraTarget.Instance != null)
					CameraTarget.Instance.enabled = Instance.isStoppedAndSpectate ? false : true;

				if(HUD.Instance != null)
					HUD.Instance.gameObject.SetActive(Instance.isStoppedAndSpectate ? false : true);

				// Free-fly camera control is added only while stopped.
				if(Instance.isStoppedAndSpectate)
					Camera.main.gameObject.AddComponent<SmoothFlyCamera>();

				// Flips the menu's visibility, which closes it after the click.
				Instance.ToggleVisibility();

				// The button label alternates between Continue and Stop & Spectate.
				Instance.UpdateEntryText("Stop & Spectate", Instance.isStoppedAndSpectate ? "Continue" : "Stop & Spectate");
			}
		},
		new DebugToggleEntry() {
			displayName = "Hide UI",
			category = "Game",
			allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime,
			defaultValue = false,
			toggleChanged = delegate (bool isOn)
			{
				// Each UI root is checked for null because which ones exist depends on the scene.
				if(CustomBattleEditor.Instance != null)
					CustomBattleEditor.Instance.gameObject.SetActive(!isOn);
				if(SpectateHUD.Instance != null)
					SpectateHUD.Instance.gameObject.SetActive(!isOn);
				if(HUD.Instance != null)
					HUD.Instance.gameObject.SetActive(!isOn);
				}
		},
		new DebugButtonEntry() {
			displayName = "Sudden Death",
			category = "Game",
			allowedScene = GameScene.CustomBattleRuntime,
			buttonClicked = delegate {
				// Deals each component its current health minus one; for example, 80 health
				// receives 79 damage.
				foreach (HealthComponent item in HealthComponent.components)
				{
					item.AddDamage(item.Health - 1f);
				}
			}
		},
		new DebugToggleEntry() {
			displayName = "Draw bullet paths [all]",
			category = "Weapons",
			allowedScene = GameScene.CustomBattleRuntime,
			defaultValue = false,
			group = 1,
			toggleChanged = delegate (bool isOn)
			{
				// Shares group 1 with the [player] entry, so at most one tracing mode is on.
				BulletPathTracer.Instance.Activate(isOn);
				BulletPathTracer.Instance.SetTraceMode(true);
			}
		},
		new DebugToggleEntry() {
			displayName = "Draw bullet paths [player]",
			category = "Weapons",
			allowedScene = GameScene.CustomBattleRuntime,
			defaultValue = false,
			group = 1,
			toggleChanged = delegate (bool isOn)
			{
				BulletPathTracer.Instance.Activate(isOn);
				BulletPathTracer.Instance.SetTraceMode(false);
			}
		},
		new DebugToggleEntry() {
			displayName = "Hit detector [all]",
			category = "Weapons",
			allowedScene = GameScene.CustomBattleRuntime,
			defaultValue = false,
			group = 2,
			toggleChanged = delegate (bool isOn)
			{
				HitDetector.Instance.Activate(isOn);
				HitDetector.Instance.SetDetectionMode(true);
			}
		},
		new DebugToggleEntry() {
			displayName = "Hit detector [player]",
			category = "Weapons",
			allowedScene = GameScene.CustomBattleRuntime,
			defaultValue = false,
			group = 2,
			toggleChanged = delegate (bool isOn)
			{
				HitDetector.Instance.Activate(isOn);
				HitDetector.Instance.SetDetectionMode(false);
			}
		},
		new DebugToggleEntry() {
			displayName = "Show unit paths",
			category = "AI",
			allowedScene = GameScene.CustomBattleRuntime,
			defaultValue = false,
			toggleChanged = delegate (bool isOn)
			{
				PathDrawer.Instance.Activate(isOn);
			}
		},
		new DebugToggleEntry() {
			displayName = "Show unit targets",
			category = "AI",
			allowedScene = GameScene.CustomBattleRuntime,
			defaultValue = false,
			toggleChanged = delegate (bool isOn)
			{
				TargetDrawer.Instance.Activate(isOn);
			}
		},
		new DebugButtonEntry(){
			displayName = "Deactivate FPS Limit",
			category = "Performance",
			allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime,
			buttonClicked = delegate
			{
				// -1 asks Unity for the platform's default frame rate.
				Application.targetFrameRate = -1;
			}
		}
	};

	/// <summary>
	/// Current Stop &amp; Spectate state, flipped by its button.
	/// </summary>
	bool isStoppedAndSpectate;
	Profiler pathSimplificationProfiler;

	void OnDestroy()
	{
		if (pathSimplificationProfiler != null)
		{
			pathSimplificationProfiler.Dispose();
			pathSimplificationProfiler = null;
		}
	}
}
