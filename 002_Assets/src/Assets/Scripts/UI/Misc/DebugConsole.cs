/*
 * Implements an in-game developer console that survives scene loads. Typed text is split into a
 * command word and arguments and matched against a fixed table of Command entries; each entry's
 * validateArgs runs before its execute delegate. Output from commands and from Unity's threaded
 * log callback goes through WriteLine into a lock-protected buffer capped at 50 messages. Update
 * copies that buffer into the visible text only while the console is open. A suggestion list
 * filtered by the current scene flag follows the input field, and an optional overlay shows frame
 * rate, memory and subsystem timings; Awake must run first because it sets the static Instance
 * every command delegate uses.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using System.IO;

/// <summary>
/// Awake overwrites the static Instance, so with a second console object the most recently awakened
/// one would receive every command's output.
/// </summary>
public class DebugConsole : MonoBehaviour
{
    [Header("Components")]
    public Image interactionBlocker;
    public Image background;
    public Button closeButton;
    public ScrollRect consoleRect;
    public Text consoleText;
    public InputField consoleInputField;
    public UI_ListView consoleSuggestionList;
    public CanvasGroup outputOverlay;
    public ScrollRect outputScrollRect;
    public Text outputText;
    public Text fpsText;

    [Header("Settings")]
    public KeyCode activationKey;
    public Color invalidCommandColor;
    public Color defaultColor;
    public Color warningColor;
    public Color errorColor;
    /// <summary>
    /// Seconds the output overlay stays at full alpha after AddTextToOutput before its roughly
    /// half-second fade begins.
    /// </summary>
    public float outputMessageTime = 5;

    [Header("Debug Tool Resources")]
    public Material visiblityMaterial;
    public Sprite visibilityOnSprite;
    public Sprite visibilityOffSprite;

    /// <summary>
    /// The lambdas reach the console through the static Instance because a C# field initializer
    /// cannot use this. TryExecuteCommand always calls validateArgs before execute, so execute may
    /// read args[0] once validation has checked the length.
    /// </summary>
    private Command[] commands = new Command[]
    {
        new Command { cmd = "debug.hideui", arguments = new string[] { "on/off" }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool isHiding = Command.Get01ArgResult(args[0]);

            if (CustomBattleEditor.Instance != null)
            {
                CustomBattleEditor.Instance.gameObject.SetActive(!isHiding);
            }

            if (SpectateHUD.Instance != null)
            {
                SpectateHUD.Instance.gameObject.SetActive(!isHiding);
            }

            if (HUD.Instance != null)
            {
                HUD.Instance.gameObject.SetActive(!isHiding);
            }

            Instance.WriteLine("UI is now " + (isHiding ? "deactivated" : "enabled") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.stopandspectate", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            // Stopping is refused without a player, but resuming is still allowed after the player
            // is gone. The on/off argument is validated, yet the state simply flips from its
            // current value.
            if (CharacterMovementController.Instance == null && !Instance.isStoppedAndSpectate)
            {
                Instance.WriteLine("Cant use this command without a player!", Instance.invalidCommandColor);
                return;
            }

            Instance.isStoppedAndSpectate = !Instance.isStoppedAndSpectate;

            // Time scale 0 freezes gameplay, and the interaction blocker is shown only while
            // stopped.
            TimeController.Instance.SetTimeScale(Instance.isStoppedAndSpectate ? 0 : 1);
            Instance.interactionBlocker.gameObject.SetActive(Instance.isStoppedAndSpectate);

            if (CharacterMovementController.Instance != null)
            {
                CharacterMovementController.Instance.enabled = !Instance.isStoppedAndSpectate;

                // Any fly camera already on the main camera is removed first, so the add below
                // leaves only a single one when stopping.
                if (Camera.main.GetComponent<SmoothFlyCamera>() != null)
                {
                    Destroy(Camera.main.GetComponent<SmoothFlyCamera>());
                }

                if (CharacterMovementController.Instance.GetComponent<CharacterWeaponAnimationHelper>() != null)
                {
                    CharacterMovementController.Instance.GetComponent<CharacterWeaponAnimationHelper>().enabled = !Instance.isStoppedAndSpectate;
                }
            }

            if (CameraTarget.Instance != null)
            {
                CameraTarget.Instance.enabled = !Instance.isStoppedAndSpectate;
            }

            if (HUD.Instance != null)
            {
                HUD.Instance.gameObject.SetActive(!Instance.isStoppedAndSpectate);
            }

            if (Instance.isStoppedAndSpectate)
            {
                Camera.main.gameObject.AddComponent<SmoothFlyCamera>();
            }

            // Commands only run while the console is open, so this toggle closes it.
            Instance.ToggleVisibility();
            
            Instance.WriteLine("You can now spectate in pause mode, use the command again to play!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.suddendeath", arguments = new string[]{ }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return true; }, execute = (string[] args) => {
            // Passes each component's current health minus one as damage, e.g. a component at 80
            // health is dealt 79.
            foreach (var component in HealthComponent.components)
            {
                component.AddDamage(component.Health - 1);
            }
            Instance.WriteLine("Sudden death is now enabled!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.bulletpaths.all", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool show = Command.Get01ArgResult(args[0]);
            
            // The .all and .player variants differ only in the flag given to SetTraceMode: true
            // here, false in the player variant.
            BulletPathTracer.Instance.Activate(show);
            BulletPathTracer.Instance.SetTraceMode(true);

            Instance.WriteLine("Bullet paths are now " + (show ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.bulletpaths.player", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool show = Command.Get01ArgResult(args[0]);
            
            BulletPathTracer.Instance.Activate(show);
            BulletPathTracer.Instance.SetTraceMode(false);

            Instance.WriteLine("Bullet paths are now " + (show ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.hitdetector.all", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool show = Command.Get01ArgResult(args[0]);

            // As with bullet paths, the .all and .player variants differ only in the flag given to
            // SetDetectionMode.
            HitDetector.Instance.Activate(show);
            HitDetector.Instance.SetDetectionMode(true);

            Instance.WriteLine("Hit detector is now " + (show ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.hitdetector.player", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool show = Command.Get01ArgResult(args[0]);

            HitDetector.Instance.Activate(show);
            HitDetector.Instance.SetDetectionMode(false);

            Instance.WriteLine("Player hit detector is now " + (show ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.ai.paths", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool show = Command.Get01ArgResult(args[0]);
            
            PathDrawer.Instance.Activate(show);

            Instance.WriteLine("AI paths are now " + (show ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.ai.targets", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool show = Command.Get01ArgResult(args[0]);
            
            TargetDrawer.Instance.Activate(show);

            Instance.WriteLine("AI targets are now " + (show ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.ai.visiblity", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool show = Command.Get01ArgResult(args[0]);
            
            VisiblityDrawer.Instance.Activate(show);

            Instance.WriteLine("AI visiblity is now " + (show ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.ai.navgrid", arguments = new string[]{ "mode" }, allowedScene = GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValidIntArg(args[0]) : false; }, execute = (string[] args) => {
            int mode = Command.GetIntArgResult(args[0]);

            // Modes 1 to 5 switch the grid on with that mode, e.g. 3 activates mode 3; 0,
            // negatives and values above 5 switch it off.
            if (mode > 0 && mode <= 5)
            {
                NavigationGridDrawer.Instance.Activate(true);
                NavigationGridDrawer.Instance.mode = mode;
            }
            else
            {
                NavigationGridDrawer.Instance.Activate(false);
            }

            Instance.WriteLine("Navigation grid is now " + (mode > 0 ? "visible" : "hidden") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.performance.unlimitedfps", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool unlimited = Command.Get01ArgResult(args[0]);

            // -1 is Unity's value for the platform default rate, which is uncapped on desktop.
            // Switching off restores the rate from the current graphics settings.
            Application.targetFrameRate = unlimited ? -1 : GraphicSettings.Current.targetFrameRate;

            Instance.WriteLine("FPS are now " + (unlimited ? "unlimited" : "limited") + "!", Instance.defaultColor);
        } },
        new Command { cmd = "debug.fps", arguments = new string[]{ "0/1/2" }, allowedScene = GameScene.None | GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValidIntArg(args[0]) : false; }, execute = (string[] args) => {
            int mode = Command.GetIntArgResult(args[0]);

            // 0 hides the counter, 1 shows only the rounded frame rate, and 2 adds update time,
            // memory, render thread mode and subsystem timings. Larger values are refused before
            // anything changes.
            if (mode > 2)
            {
                Instance.WriteLine("FPS mode " + mode + " does not exist!", Instance.invalidCommandColor);
                return;
            }

            Instance.fpsText.gameObject.SetActive(mode > 0);
            Instance.fpsMode = mode;
        } },
        new Command { cmd = "info.systemspecs", arguments = new string[]{ }, allowedScene = GameScene.None | GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return true; }, execute = (string[] args) => {
            string systemSpecs = "";
            systemSpecs += "OS: " + SystemInfo.operatingSystem;
            systemSpecs += "\n";
           
            systemSpecs += "CPU: " + SystemInfo.processorType + " (" + SystemInfo.processorCount + " cores, " + SystemInfo.processorFrequency + "MHz)";
            systemSpecs += "\n";

            systemSpecs += "RAM: " + SystemInfo.systemMemorySize + "MB";
            systemSpecs += "\n";

            systemSpecs += "GPU: " + SystemInfo.graphicsDeviceName + " (" + SystemInfo.graphicsMemorySize + "MB)";
            systemSpecs += "\n";

            systemSpecs += "API: " + SystemInfo.graphicsDeviceVersion;
            systemSpecs += "\n";

            Instance.WriteLine("System specs:\n" + systemSpecs, Instance.defaultColor);
        } },
        new Command { cmd = "info.copylog", arguments = new string[]{ }, allowedScene = GameScene.None | GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return true; }, execute = (string[] args) => {
            // Prefers the Player.log file under persistentDataPath. Without it, the in-memory
            // console buffer is copied instead, which holds at most the last 50 messages with
            // their color tags.
            var filePath = Application.persistentDataPath + "/Player.log";

            if (File.Exists(filePath))
            {
                GUIUtility.systemCopyBuffer = File.ReadAllText(filePath);
            }
            else
            {
                GUIUtility.systemCopyBuffer = Instance.consoleContent.ToString();
            }
            
            Instance.WriteLine("Copied log to clipboard!", Instance.defaultColor);
        } },
        new Command { cmd = "experimental.useSMC", arguments = new string[]{ "on/off" }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool useSMC = Command.Get01ArgResult(args[0]);
            CharacterBodyParts.useSMC = useSMC;

            Instance.WriteLine("SMC is now " + (useSMC ? "enabled" : "deactivated") + "! Newly spawned units will use the selected system!", Instance.defaultColor);
        } },
        new Command { cmd = "experimental.deactivatehitreg", arguments = new string[]{ }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return true; }, execute = (string[] args) => {
            // FindObjectsOfType returns only active objects, so body parts on inactive units keep
            // their colliders.
            CharacterBodyParts[] all = FindObjectsOfType<CharacterBodyParts>();
            for (int u = 0; u < all.Length; u++)
            {
                for (int i = 0; i < all[u].bodyParts.Length; i++)
                {
                    if (all[u].bodyParts[i].OwnCollider != null)
                    {
                        all[u].bodyParts[i].OwnCollider.enabled = false;
                    }
                }
            }

            Instance.WriteLine("All active hit reg colliders got deactivated!", Instance.defaultColor);
        } },
        new Command { cmd = "experimental.simplifyhitreg", arguments = new string[]{ }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return true; }, execute = (string[] args) => {
            CharacterBodyParts[] all = FindObjectsOfType<CharacterBodyParts>();
            for (int u = 0; u < all.Length; u++)
            {
                for (int i = 0; i < all[u].bodyParts.Length; i++)
                {
                    if (all[u].bodyParts[i].OwnCollider != null)
                    {
                        // Requires each OwnCollider to be a BoxCollider, because the cast throws
                        // for any other collider type.
                        BoxCollider box = (BoxCollider)all[u].bodyParts[i].OwnCollider;
                        CapsuleCollider capsule = all[u].bodyParts[i].gameObject.AddComponent<CapsuleCollider>();

                        //Get the longest direction
                        Vector3 dims = box.size;
                        // Picks the axis with the largest size. For (0.2, 0.6, 0.3), dims[1] beats
                        // both others, so dir is 1. For (0.2, 0.6, 0.6), the y/z tie gives 2, and
                        // (0.5, 0.5, 0.2) keeps 0.
                        int dir = 0;
                        if (dims[1] > dims[0])
                        {
                            dir = dims[1] > dims[2] ? 1 : 2;
                        }
                        else if (dims[2] > dims[0])
                        {
                            dir = 2;
                        }
                        // Capsule direction uses the same 0 = X, 1 = Y, 2 = Z convention as the
                        // size indices, so the capsule's length lies along the box's longest side.
                        capsule.direction = dir;
                        capsule.height = dims[dir];

                        //The radius is determined by the remaining components
                        float radius = 0;
                        // The radius is a quarter of the sum of the two other sides, i.e. half
                        // their average. With (0.2, 0.6, 0.3) it is (0.2 + 0.3) * 0.25 = 0.125.
                        for (int j = 0; j < 3; j++)
                        {
                            if (j != dir)
                            {
                                radius += dims[j];
                            }
                        }
                        capsule.radius = radius * 0.5f * 0.5f;
                        capsule.center = box.center;

                        //Destroy original
                        Destroy(box);
                    }
                }
            }

            Instance.WriteLine("All active hit reg colliders got simplified!", Instance.defaultColor);
        } },
        new Command { cmd = "legacy.transformautosync", arguments = new string[]{ "on/off(default)" }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool autoSync = Command.Get01ArgResult(args[0]);

            // While off, transform changes reach physics only at the next simulation step or
            // through an explicit Physics.SyncTransforms.
            Physics.autoSyncTransforms = autoSync;
            Instance.WriteLine((autoSync ? "Enabled" : "Deactivated") + " transform auto sync!", Instance.defaultColor);
        } },
        new Command { cmd = "experimental.manualphysicsupdate", arguments = new string[]{ "on/off(default)" }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValid01Arg(args[0]) : false; }, execute = (string[] args) => {
            bool enable = Command.Get01ArgResult(args[0]);

            // The updater object is created at most once, on first use with either argument, and
            // stays when manual update is switched off. Setting autoSimulation to false stops
            // Unity from stepping physics on its own.
            if (ExperimentalPhysicsUpdater.Instance == null)
                new GameObject("ExperimentalPhysicsUpdater").AddComponent<ExperimentalPhysicsUpdater>();

            Physics.autoSimulation = !enable;

            Instance.WriteLine((enable ? "Enabled" : "Deactivated") + " manual physics update!", Instance.defaultColor);
        } },
        new Command { cmd = "experimental.setphysicstickrate", arguments = new string[]{ "ticks per second" }, allowedScene = GameScene.CustomBattleEditor | GameScene.CustomBattleRuntime, validateArgs = (string[] args) => { return args.Length >= 1 ? Command.IsValidIntArg(args[0]) : false; }, execute = (string[] args) => {
            int tickRate = Command.GetIntArgResult(args[0]);

            // Converts ticks per second into the fixed step length, e.g. 50 gives 0.02 s and 120
            // about 0.0083 s.
            Time.fixedDeltaTime = 1f / tickRate;
            Instance.WriteLine("Set physics tick rate to " + tickRate + " fps!", Instance.defaultColor);
        } }
    };

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Rich-text log of the last 50 messages. WriteLine may run on any thread, so WriteLine and the
    /// refresh in Update both hold consoleContentLock while touching it.
    /// </summary>
    private StringBuilder consoleContent;
    private object consoleContentLock = new object();
    /// <summary>
    /// Set by WriteLine and cleared by Update, so the UI text is rebuilt at most once per frame
    /// however many lines arrive.
    /// </summary>
    private bool requiredContentUpdate = false;
    private const int consoleMessageLimit = 50;
    /// <summary>
    /// Ring of per-message character counts parallel to the lines in consoleContent. Once the ring
    /// is full, messageLengthIndex points at the oldest message's slot.
    /// </summary>
    private int[] messageLength = new int[consoleMessageLimit];
    private int messageLengthIndex = 0;
    /// <summary>
    /// Counts every message ever written. It matters only for telling when trimming of old lines
    /// must start.
    /// </summary>
    private int totalMessageCount = 0;
    private int fpsMode = 0;
    /// <summary>
    /// Armed when the input field is clicked. Update then waits for focus to leave the field before
    /// hiding the suggestions.
    /// </summary>
    private bool waitForInputDeselect = false;
    /// <summary>
    /// The timer counts down the full-visibility time. After it expires, outputOverlayFade runs
    /// from 0 upward as the lerp factor for the overlay alpha.
    /// </summary>
    private float outputMessageTimer = 0;
    private float outputOverlayFade = 1;
    private bool isStoppedAndSpectate = false;

    /// <summary>
    /// Stopped and sampled in LateUpdate. Its elapsed milliseconds appear as UPDATE in the detailed
    /// frame counter.
    /// </summary>
    public Stopwatch UpdateStopwatch { get; private set; } = new Stopwatch();

    /// <summary>
    /// Holds the debug tool components created in Awake; each one is reset on every scene change.
    /// </summary>
    private List<DebugToolBehaviour> tools = new List<DebugToolBehaviour>();
    private Profiler pathSimplificationProfiler;

    public static bool Enabled
    {
        get
        {
            return true;
        }
    }

    public static DebugConsole Instance { get; private set; }

    //Enums
    [FlagsAttribute]
    public enum GameScene
    {
        /// <summary>
        /// None is a real bit rather than 0, so HasFlag(None) is true only for commands whose mask
        /// lists None. A zero value would make HasFlag match every command.
        /// </summary>
        None = 1 << 0,
        CustomBattleEditor = 1 << 1,
        CustomBattleRuntime = 1 << 2,
    }
    /// <summary>
    /// Derived from the new scene's name on each active-scene change, and stays None until the
    /// first change.
    /// </summary>
    private GameScene currentScene = GameScene.None;
    
    [Serializable]
    public class Command
    {
        //Static
        static readonly string[] valid01Args = new string[] { "0", "1", "off", "on", "no", "yes" };
        public static bool IsValid01Arg(string arg)
        {
            return Array.IndexOf(valid01Args, arg) != -1;
        }
        public static bool Get01ArgResult(string arg)
        {
            // An odd index means true: "1", "on" and "yes" give true, while "0", "off" and "no"
            // give false. An unknown word gives -1, and -1 % 2 is -1 in C#, which also reads as
            // true, so check with IsValid01Arg first.
            return Array.IndexOf(valid01Args, arg) % 2 != 0;
        }
        public static bool IsValidIntArg(string arg)
        {
            return int.TryParse(arg, out _);
        }
        /// <summary>
        /// Returns 0 for text that does not parse; every command here validates with IsValidIntArg
        /// first, so the fallback only matters for direct calls.
        /// </summary>
        public static int GetIntArgResult(string arg)
        {
            if (int.TryParse(arg, out int result))
            {
                return result;
            }
            else
            {
                return 0;
            }
        }


        //Non static
        public string cmd;
        public string[] arguments;
        /// <summary>
        /// Bit mask of GameScene values; UpdateCommandSuggestions offers the command only when the
        /// mask includes the current scene.
        /// </summary>
        public GameScene allowedScene;
        /// <summary>
        /// Receives the words after the command name. Returning false prints "Invalid command
        /// arguments!" instead of running execute.
        /// </summary>
        public Func<string[], bool> validateArgs;
        public Action<string[]> execute;
    }

    public class ConsoleSuggestionItemData : UI_ListView.UI_ListViewItemData
    {
        public string command;
        public string arguments;

        /// <summary>
        /// The list view must supply ConsoleSuggestionItem instances, since the cast throws
        /// otherwise. arguments already carries rich-text italic tags.
        /// </summary>
        public override void DrawItem(UI_ListViewItem item, bool isSelected, int index)
        {
            var consoleItem = (ConsoleSuggestionItem)item;
            consoleItem.text.text = command + " " + arguments;
        }
    }

    void Awake()
    {
        Instance = this;

        // Starts with room for 16384 characters, and the builder still grows if 50 long messages
        // such as stack traces exceed it.
        consoleContent = new StringBuilder(16384);

        // The console starts with the blocker off and the overlay transparent. The
        // ToggleVisibility call that follows flips the background from its saved state, so a panel
        // saved as active starts closed.
        interactionBlocker.gameObject.SetActive(false);
        outputOverlay.alpha = 0;

        //Register to the Close button
        ToggleVisibility();
        closeButton.onClick.AddListener(() => {
            ToggleVisibility();
        });

        //Register to the InputField
        consoleInputField.GetComponent<ConsoleInputField>().onClicked.AddListener(() => {
            // Clicking the field opens suggestions for the current text and arms the deselect
            // watch in Update.
            consoleSuggestionList.gameObject.SetActive(true);
            UpdateCommandSuggestions();
            waitForInputDeselect = true;
        });
        consoleInputField.onValueChanged.AddListener((string a) => {
            // Typing reopens the list if Enter or a deselect had closed it, then filters it again.
            if (!consoleSuggestionList.gameObject.activeInHierarchy)
            {
                consoleSuggestionList.gameObject.SetActive(true);
            }
            UpdateCommandSuggestions();
        });
        // Picking a suggestion puts only the command name into the field, without the argument
        // placeholders, and returns focus to the field.
        consoleSuggestionList.onItemSelected += (item) => {

            //Set input field text
            ConsoleSuggestionItemData itemData = (ConsoleSuggestionItemData)consoleSuggestionList.SelectedItemData;

            consoleInputField.text = itemData.command;
            consoleInputField.Select();

            this.SuperInvoke(() => { consoleInputField.MoveTextEnd(false); }, 1);
        };
        consoleSuggestionList.gameObject.SetActive(false);

        //FPS
        fpsText.gameObject.SetActive(false);

        //Some initializations
        consoleText.color = Color.white;

        // Any scene other than the two custom battle scenes maps to None, which limits suggestions
        // to commands that list None.
        SceneManager.activeSceneChanged += (current, next) => {

            currentScene = GameScene.None;
            if (next.name == "CustomBattleEditor")
            {
                currentScene = GameScene.CustomBattleEditor;
            }
            else if (next.name == "CustomBattleRuntime")
            {
                currentScene = GameScene.CustomBattleRuntime;
            }

            //Reset tools
            for (int i = 0; i < tools.Count; i++)
            {
                // The null check skips tools whose objects were destroyed and types that supplied
                // no DebugToolBehaviour component.
                if (tools[i] != null)
                {
                    tools[i].ResetTool();
                }
            }

            outputText.text = "";
        };

        //Register to Unity error messages
        Application.logMessageReceivedThreaded += LogMessageReceived;

        // The console object and its tool objects survive scene loads, so the scene and log
        // handlers registered above stay attached for the whole session.
        DontDestroyOnLoad(gameObject);
        CreateDebugToolInstances();
    }

    void Update()
    {
        //Activation key
        if (!GameManager.IsLoadingScene && Input.GetKeyDown(activationKey))
        {
            // The activation key is ignored while GameManager reports a scene load.
            ToggleVisibility();
        }

        //Try to use input as command
        if (IsOpen && Input.GetKeyDown(KeyCode.Return) && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == consoleInputField.gameObject && !String.IsNullOrEmpty(consoleInputField.text))
        {
            // Enter runs the text only while the console is open and the input field holds focus,
            // so Enter pressed elsewhere does nothing here.
            TryExecuteCommand(consoleInputField.text);
            consoleInputField.text = "";
            consoleSuggestionList.gameObject.SetActive(false);
        }

        //If the console input gets deselected close the command suggestions
        if (waitForInputDeselect && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != consoleInputField.gameObject)
        {
            // Hiding is delayed by two input-action intervals, e.g. 0.2 s at 10 actions per
            // second, and the selection is checked again then, so focus that has returned to the
            // field keeps the list open. The active input module must be a StandaloneInputModule
            // for the cast.
            waitForInputDeselect = false;
            this.SuperInvoke(() => {
                
                if (EventSystem.current.currentSelectedGameObject != consoleInputField.gameObject)
                {
                    consoleSuggestionList.gameObject.SetActive(false);
                }

            }, 1.0f / ((StandaloneInputModule)EventSystem.current.currentInputModule).inputActionsPerSecond * 2);
        }

        //Output overlay fade
        if (outputMessageTimer > 0)
        {
            // While the timer runs, the overlay keeps full alpha. Afterwards the fade factor grows
            // by twice deltaTime, reaching 1 after about half a second.
            outputMessageTimer -= Time.deltaTime;
        }
        else
        {
            outputOverlay.alpha = Mathp.Lerp(1, 0, outputOverlayFade);
            outputOverlayFade += Time.deltaTime * 2.0f;
        }

        //If we need to update
        if (fpsMode > 0)
        {
            // The counter text is rebuilt every frame while any mode above 0 is set; the frame
            // rate inside it changes only twice per second.
            UpdateFpsText();
        }

        // The text is rebuilt only while the console is open; lines written while closed appear
        // through the UpdateConsoleText call in ToggleVisibility on opening. The lock stops
        // WriteLine on another thread from changing the builder mid-copy.
        if (requiredContentUpdate && IsOpen)
        {
            lock (consoleContentLock)
            {
                requiredContentUpdate = false;
                UpdateConsoleText();
            }
        }
    }

    private void LateUpdate()
    {
        // lu_time is refreshed at most twice per second, and the overshoot is kept in lu_dt, so
        // the shown UPDATE value changes about every half second.
        UpdateStopwatch.Stop();

        lu_frameCount++;
        lu_dt += Time.deltaTime;

        if (lu_dt > 1f / lu_updateRate)
        {
            lu_time = (float)UpdateStopwatch.Elapsed.TotalMilliseconds;
            lu_frameCount = 0;
            lu_dt -= 1f / lu_updateRate;
        }
    }

    void UpdateCommandSuggestions()
    {
        string input = consoleInputField.text;
        List<UI_ListView.UI_ListViewItemData> suggestions = new List<UI_ListView.UI_ListViewItemData>();

        for (int i = 0; i < commands.Length; i++)
        {
            //Is the command allowed to be used in this scene
            if (commands[i].allowedScene.HasFlag(currentScene))
            {
                // Matching is case-insensitive in both directions. "fps" matches debug.fps and
                // debug.performance.unlimitedfps, "debug.fps 2" still matches debug.fps, and empty
                // input lists every command allowed here.
                if (commands[i].cmd.ToLower().Contains(input.ToLower()) || input.ToLower().StartsWith(commands[i].cmd.ToLower()))
                {
                    string arguments = "";

                    if (commands[i].arguments != null)
                    {
                        for (int args = 0; args < commands[i].arguments.Length; args++)
                        {
                            // Builds placeholders such as "<i>[on/off]</i>", separated by single
                            // spaces with none trailing.
                            arguments += "<i>[" + commands[i].arguments[args] + "]</i>" + (args < commands[i].arguments.Length - 1 ? " " : "");
                        }
                    }

                    suggestions.Add(new ConsoleSuggestionItemData { command = commands[i].cmd, arguments = arguments });
                }
            }
        }

        //Update suggestion rect
        RectTransform rect = consoleSuggestionList.GetComponent<RectTransform>();
        // Each suggestion takes 40 px, capped at 720, i.e. 18 rows. Three matches give height 120
        // and an anchored y of 80 + 60 = 140.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, Mathf.Clamp(suggestions.Count * 40, 0, 720));
        rect.anchoredPosition = new Vector2(25 + rect.sizeDelta.x * 0.5f, 80 + rect.sizeDelta.y * 0.5f);

        // SetData replaces the whole list on every refilter, so no stale entries remain.
        consoleSuggestionList.SetData(suggestions);
    }

    void LogMessageReceived(string condition, string stackTrace, LogType type)
    {
        // Errors, asserts and exceptions use errorColor, warnings use warningColor, and plain logs
        // use the default. The stack trace follows on its own line.
        Color color = defaultColor;

        switch (type)
        {
            case LogType.Error:
                color = errorColor;
                break;
            case LogType.Assert:
                color = errorColor;
                break;
            case LogType.Warning:
                color = warningColor;
                break;
            case LogType.Log:
                color = defaultColor;
                break;
            case LogType.Exception:
                color = errorColor;
                break;
        }

        WriteLine("<b>[" + type + "]</b> " + condition + "\n" + stackTrace, color);
    }

    void TryExecuteCommand(string input)
    {
        // Splits on single spaces, so doubled spaces produce empty arguments: "debug.fps  2"
        // yields args ["", "2"] and fails validation. The command name must match exactly,
        // including case.
        string[] innerCmd = input.Split(' ');

        string cmd = "";

        if (innerCmd.Length > 0)
        {
            cmd = innerCmd[0];
        }

        // Input starting with a space gives an empty first word and falls through to "Unknown
        // command!".
        if (cmd != "")
        {
            for (int i = 0; i < commands.Length; i++)
            {
                if (commands[i].cmd == cmd)
                {
                    string[] args = innerCmd.Skip(1).ToArray();

                    if (commands[i].validateArgs(args))
                    {
                        //Execute
                        commands[i].execute(args);
                    }
                    else
                    {
                        WriteLine("Invalid command arguments!", invalidCommandColor);
                    }

                    // Returns after the first name match so that an invalid-arguments message is
                    // not followed by "Unknown command!".
                    return;
                }
            }
        }

        WriteLine("Unknown command!", invalidCommandColor);
    }

    void CreateDebugToolInstances()
    {
        CreateDebugToolInstance<BulletPathTracer>();
        CreateDebugToolInstance<HitDetector>();
        CreateDebugToolInstance<PathDrawer>();
        CreateDebugToolInstance<TargetDrawer>();
        CreateDebugToolInstance<VisiblityDrawer>();
        CreateDebugToolInstance<NavigationGridDrawer>();
    }

    /// <summary>
    /// Creates one persistent GameObject named after the type. AddComponent(Type) needs a Component
    /// type, and types without a DebugToolBehaviour add null to tools.
    /// </summary>
    void CreateDebugToolInstance<T>()
    {
        GameObject gameObject = new GameObject(typeof(T).Name);
        gameObject.AddComponent(typeof(T));
        DontDestroyOnLoad(gameObject);
        tools.Add(gameObject.GetComponent<DebugToolBehaviour>());
    }

    /// <summary>
    /// Flips the background and derives IsOpen from activeInHierarchy, which stays false while a
    /// parent is inactive. Opening refreshes the text so lines written while closed appear.
    /// </summary>
    void ToggleVisibility()
    {
        background.gameObject.SetActive(!background.gameObject.activeInHierarchy);
        IsOpen = background.gameObject.activeInHierarchy;

        if (IsOpen)
        {
            UpdateConsoleText();
        }
    }

    public void WriteLine(string line, Color color)
    {
        lock (consoleContentLock)
        {
            // The line is wrapped in a rich-text color tag via ToHex, so the recorded length
            // includes the tags.
            line = "<color=" + color.ToHex() + ">" + line + "</color>";

            consoleContent.AppendLine(line);
            requiredContentUpdate = true;

            // Once 50 messages exist, the slot about to be reused holds the oldest message's
            // length, and that many characters plus one are cut from the front before the slot is
            // overwritten. E.g. the 51st message reuses slot 0 and removes the first message.
            if (totalMessageCount >= consoleMessageLimit)
            {
                int clearIndex = messageLengthIndex;
                consoleContent.Remove(0, messageLength[clearIndex] + 1);
            }

            messageLength[messageLengthIndex] = line.Length + 1;
            messageLengthIndex++;
            // Wraps from 49 back to 0, so the index cycles through the 50 slots.
            if (messageLengthIndex >= consoleMessageLimit)
            {
                messageLengthIndex = 0;
            }
            totalMessageCount++;
        }
    }

    void UpdateConsoleText()
    {
        //This seems to be the only (correct) way to get the current text height and by that we can scroll down to the correct bounds
        consoleText.text = consoleContent.ToString();
        Vector2 rectContentSize = consoleRect.content.sizeDelta;
        // The content height only grows here. Normalized position 0 then scrolls to the bottom,
        // where the newest line is.
        rectContentSize.y = Mathf.Max(rectContentSize.y, consoleText.preferredHeight);
        consoleRect.content.sizeDelta = rectContentSize;

        consoleRect.verticalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Each call restarts the full-visibility timer and resets the fade, then appends a line. It
    /// resizes the text and scroll content to the new preferred height and scrolls to the newest
    /// line. Text accumulates until the next scene change clears it.
    /// </summary>
    public void AddTextToOutput(string text)
    {
        outputMessageTimer = outputMessageTime;
        outputOverlayFade = 0;
        outputOverlay.alpha = 1;

        outputText.text += text + "\n";

        Vector2 textSize = outputText.rectTransform.sizeDelta;
        textSize.y = outputText.preferredHeight;
        outputText.rectTransform.sizeDelta = textSize;

        outputText.rectTransform.anchoredPosition = new Vector2(0, -outputText.preferredHeight * 0.5f);

        Vector2 rectContentSize = outputScrollRect.content.sizeDelta;
        rectContentSize.y = outputText.preferredHeight;
        outputScrollRect.content.sizeDelta = rectContentSize;
        outputScrollRect.verticalNormalizedPosition = 0f;
    }

    //  FPS stuff  ///////////////////////////////////////////////////////

    StringBuilder fpsSb = new StringBuilder(1024);
    /// <summary>
    /// The frame rate is averaged over windows of at least 1 / updateRate = 0.5 s.
    /// </summary>
    float updateRate = 2.0f;
    int frameCount = 0;
    float dt = 0.0f;
    float fps = 0.0f;

    float lu_updateRate = 2.0f;
    int lu_frameCount = 0;
    float lu_dt = 0.0f;
    float lu_time = 0.0f;

    void UpdateFpsText()
    {
        fpsSb.Clear();

        //Calc time per frame
        frameCount++;
        dt += Time.deltaTime;
        // E.g. 31 frames over 0.52 s give 59.6, shown as 60. The 0.02 s beyond the window stays in
        // dt for the next one.
        if (dt > 1.0 / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            dt -= 1.0f / updateRate;
        }

        // Mode 1 prints the bare number; mode 2 labels it and adds the sections below.
        fpsSb.AppendLine((fpsMode > 1 ? "FPS: " : "") + Mathf.Round(fps));

        if (fpsMode > 1)
        {
            //Update-Time
            fpsSb.AppendLine("UPDATE: " + System.Math.Round(lu_time, 1).ToString() + "ms");

            //Memory
            fpsSb.AppendLine();
            fpsSb.AppendLine("MEMORY");
            // Byte counts are divided by 1024 * 1024 and rounded to whole MB.
            // GC.GetTotalMemory(false) reads the managed heap without forcing a collection.
            fpsSb.AppendLine("RAM: " + Mathf.Round((float)UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() / (1024 * 1024)) + "MB");
            fpsSb.AppendLine("ALLOC: " + Mathf.Round((float)UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / (1024 * 1024)) + "MB");
            fpsSb.AppendLine("MONO: " + Mathf.Round((float)GC.GetTotalMemory(false) / (1024 * 1024)) + "MB");

            //Rendering
            fpsSb.AppendLine();
            fpsSb.AppendLine("RENDERING");

            string threadMode;
            switch (SystemInfo.renderingThreadingMode)
            {
                case RenderingThreadingMode.Direct:
                    threadMode = "D"; //Direct
                    break;
                case RenderingThreadingMode.SingleThreaded:
                    threadMode = "ST"; //(deferred) Single Threaded
                    break;
                case RenderingThreadingMode.MultiThreaded:
                    threadMode = "MT"; //(deferred) Multi Threaded
                    break;
                case RenderingThreadingMode.Jobified:
                    threadMode = "J"; //(deferred) Jobified
                    break;
                case RenderingThreadingMode.NativeGraphicsJobs:
                    threadMode = "NJ"; //(deferred) Jobified + Native Jobs
                    break;
                case RenderingThreadingMode.NativeGraphicsJobsWithoutRenderThread:
                    threadMode = "NJ w/o RT"; //(deferred) Jobified + Native Jobs without Render Thread
                    break;
                default:
                    threadMode = "";
                    break;
            }
            fpsSb.AppendLine("THREAD MODE: " + threadMode);

            //Systems
            fpsSb.AppendLine();
            fpsSb.AppendLine("SYSTEMS");
            // A subsystem with no instance in the current scene shows "-" instead of a time.
            fpsSb.AppendLine("UNITS: " + (UnitManagerV2.Instance != null ? (System.Math.Round(UnitManagerV2.Instance.ThreadTime, 2).ToString() + "ms") : "-"));
            fpsSb.AppendLine("PATHS: " + (LandMovementSystemManager.Instance != null ? (System.Math.Round(LandMovementSystemManager.Instance.LastRequestTime, 2).ToString() + "ms") : "-"));
            fpsSb.AppendLine("FOLIAGE: " + (FoliageManager.Instance != null ? (System.Math.Round(FoliageManager.Instance.ThreadTime, 2).ToString() + "ms") : "-"));
        }

        fpsText.text = fpsSb.ToString();
    }

    private void OnDestroy()
    {
        // Disposes the profiler only if one was assigned, and clears the field afterwards.
        if (pathSimplificationProfiler != null)
        {
            pathSimplificationProfiler.Dispose();
            pathSimplificationProfiler = null;
        }
    }
}
