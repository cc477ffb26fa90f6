/*
 * A persistent MonoBehaviour that loads the game's databases, pools and settings through the
 * stepwise Init iterator, then tracks which scene is active. Init yields progress tuples, and its
 * caller must keep calling MoveNext until it finishes. Partway through, Init waits for a separate
 * coroutine that runs unitDatabase.Init. Each scene load runs SceneChanged, which resets the
 * static mode flags from the scene name and clears pools and per-scene state. Update applies
 * poison and flame damage to every registered HealthComponent and manages cursor locking. Most
 * static material and prefab getters load lazily, either from a cloned ResourceReferences asset or
 * from Resources.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.IO;
using Steamworks;

public class GameManager : MonoBehaviour
{
    public readonly static Color BlueColor = new Color(47.0f/255.0f, 134.0f/255.0f, 236.0f/255.0f, 1);
    public readonly static Color RedColor = new Color(249.0f/255.0f, 44.0f/255.0f, 44.0f/255.0f, 1);

    public readonly static Color DefaultUIColor = new Color(0.23529412f, 0.23529412f, 0.23529412f, 200f / 255f);
    public readonly static Color GreenUIColor = new Color(0.21176471f, 0.8980392f, 0.38431373f, 200f / 255f);
    public readonly static Color BlueUIColor = new Color(0.18431373f, 0.5254902f, 0.9254902f, 200f / 255f);
    public readonly static Color RedUIColor = new Color(0.9764706f, 0.17254902f, 0.17254902f, 200f / 255f);

    public const float unitToWorldScale = 1.9444445f;

    /// <summary>
    /// Assigned only on the second MoveNext of Init, after the first yield, so Instance is null
    /// until then.
    /// </summary>
    static GameManager instance;
    public static GameManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Init divides its step counter by the length of this array, and yields an index into it as
    /// the third tuple element.
    /// </summary>
    internal static string[] loadingSteps = new [] {
        "Loading Core",
        "Loading equipment",
        "Loading units",
        "Loading custom objects",
        "Loading objects",
        "Loading environment",
        "Loading prefabs",
        "Loading attachments",
        "Loading sound",
        "Loading bullets",
        "Loading object pools",
        "Loading UI",
        "Preparing units",
        "Loading menu"
    };

    /// <summary>
    /// Set true when Init starts and by SceneChanged for the scene named LoadingScene. While it is
    /// true, Update does nothing.
    /// </summary>
    static bool isLoadingScene;

    public static bool IsLoadingScene
    {
        get { return isLoadingScene; }
    }

    /// <summary>
    /// SceneChanged clears all of these and then sets at most one by scene name. The exception is
    /// CustomPrefabEditor, which sets both isCustomBattleEditor and isCustomPrefabEditor.
    /// </summary>
    static bool isMainMenu;
    static bool isCustomBattleEditor;
    static bool isCustomBattleRuntime;
    static bool isTestRange;
    static bool isZombieMode;
    static bool isArsenal;
    static bool isGladiatorArena;
    static bool isCustomUnitCreator;
    static bool isCustomPrefabEditor;

    public static bool IsMainMenu
    {
        get { return isMainMenu; }
    }

    public static bool IsCustomBattleEditor
    {
        get { return isCustomBattleEditor; }
    }

    public static bool IsCustomBattleRuntime
    {
        get { return isCustomBattleRuntime; }
    }

    public static bool IsTestRange
    {
        get { return isTestRange; }
    }

    public static bool IsZombieMode
    {
        get { return isZombieMode; }
    }

    public static bool IsArsenal
    {
        get { return isArsenal; }
    }

    public static bool IsGladiatorArena
    {
        get { return isGladiatorArena; }
    }

    public static bool IsCustomUnitCreator
    {
        get { return isCustomUnitCreator; }
    }

    public static bool IsCustomPrefabEditor
    {
        get { return isCustomPrefabEditor; }
    }

    public static UnitDatabase unitDatabase;
    public static ObjectDatabase objectDatabase;
    public static EquipmentDatabase equipmentDatabase;
    public static EnvironmentDatabase environmentDatabase;
    public static AttachmentDatabase attachmentDatabase;
    public static BombDatabase bombDatabase;
    public static BulletImpactEffectPool bulletImpactEffectPool;
    public static CustomPrefabDatabase customPrefabDatabase;
    public static BulletDatabase bulletDatabase;

    /// <summary>
    /// Cached on the first read. The getter fetches again whenever the cached reference compares
    /// equal to null, which includes a destroyed Unity object.
    /// </summary>
    static Material redUnitMaterial;
    public static Material RedUnitMaterial
    {
        get
        {
            if (redUnitMaterial == null)
            {
                redUnitMaterial = ResourceReferences.redUnitMaterial;
            }
            return redUnitMaterial;
        }
    }
    static Material blueUnitMaterial;
    public static Material BlueUnitMaterial
    {
        get
        {
            if (blueUnitMaterial == null)
            {
                blueUnitMaterial = ResourceReferences.blueUnitMaterial;
            }
            return blueUnitMaterial;
        }
    }
    static Material zombieUnitMaterial;
    public static Material ZombieUnitMaterial
    {
        get
        {
            if (zombieUnitMaterial == null)
            {
                zombieUnitMaterial = ResourceReferences.zombieUnitMaterial;
            }
            return zombieUnitMaterial;
        }
    }
    static Material whiteUnitMaterial;
    public static Material WhiteUnitMaterial
    {
        get
        {
            if (whiteUnitMaterial == null)
            {
                whiteUnitMaterial = ResourceReferences.whiteUnitMaterial;
            }
            return whiteUnitMaterial;
        }
    }
    static Material redShieldMaterial;
    public static Material RedShieldMaterial
    {
        get
        {
            if (redShieldMaterial == null)
            {
                redShieldMaterial = ResourceReferences.redShieldMaterial;
            }
            return redShieldMaterial;
        }
    }
    static Material blueShieldMaterial;
    public static Material BlueShieldMaterial
    {
        get
        {
            if (blueShieldMaterial == null)
            {
                blueShieldMaterial = ResourceReferences.blueShieldMaterial;
            }
            return blueShieldMaterial;
        }
    }
    static Material noneShieldMaterial;
    public static Material NoneShieldMaterial
    {
        get
        {
            if (noneShieldMaterial == null)
            {
                noneShieldMaterial = ResourceReferences.noneShieldMaterial;
            }
            return noneShieldMaterial;
        }
    }
    /// <summary>
    /// Resources.Load is retried on every read until it returns a non-null prefab.
    /// </summary>
    static GameObject horsePrefab;
    public static GameObject HorsePrefab
    {
        get
        {
            if (horsePrefab == null)
            {
                horsePrefab = Resources.Load<GameObject>("Animals/HorsePrefab");
            }
            return horsePrefab;
        }
    }
    static GameObject elephantPrefab;
    public static GameObject ElephantPrefab
    {
        get
        {
            if (elephantPrefab == null)
            {
                elephantPrefab = Resources.Load<GameObject>("Animals/ElephantPrefab");
            }
            return elephantPrefab;
        }
    }
    /// <summary>
    /// Holds an Instantiate clone of the loaded asset, created on first access, so the lazy getters
    /// read the clone.
    /// </summary>
    static ResourceReferences resourceReferences;
    public static ResourceReferences ResourceReferences
    {
        get
        {
            if (resourceReferences == null)
            {
                resourceReferences = Instantiate(Resources.Load<ResourceReferences>("CustomAssets/ResourceReferences"));
            }
            return resourceReferences;
        }
    }

    /// <summary>
    /// Reset to false by every SceneChanged.
    /// </summary>
    public static bool ForceDespawn { get; set; } = false;
    /// <summary>
    /// Both pools are constructed with 128 and emptied on every scene change.
    /// </summary>
    public MeshPool<Armor.MaterialProp> ArmorMeshPool { get; private set; } = new MeshPool<Armor.MaterialProp>(128);
    public ClothingTextureMaterialPool<SerializableColor> ClothingTextureMaterialPool { get; private set; } = new ClothingTextureMaterialPool<SerializableColor>(128);

    /// <summary>
    /// Stays null until Init reaches the object-pool step. GetObjectPool indexes this array without
    /// a null check, so it needs Init to have run that far.
    /// </summary>
    static ObjectPoolEx[] objectPools;
    public static ObjectPoolEx[] ObjectPools
    {
        get { return objectPools; }
    }

    public AsyncSceneLoader SceneLoader { get; private set; }

    /// <summary>
    /// Checks run in order: an active tutorial always blocks the pause menu; the battle editor
    /// defers to its own instance; runtime allows it while the cursor is locked and the end panel
    /// background is hidden; otherwise only the gladiator arena, or the arsenal with a locked
    /// cursor, allows it.
    /// </summary>
    public static bool AllowPauseMenu
    {
        get
        {
            if (TutorialSystem.Instance != null) return false;
            if (isCustomBattleEditor)
            {
                if (CustomBattleEditor.Instance != null && CustomBattleEditor.Instance.AllowPauseMenu) return true;
                return false;
            }
            if (isCustomBattleRuntime && CustomBattleRuntime.LockCursor && !(EndGamePanel.Instance != null && EndGamePanel.Instance.background.activeInHierarchy)) return true;
            return (isGladiatorArena || (isArsenal && NewArsenal.Instance != null && NewArsenal.Instance.LockCursor));
        }
    }

    public AdvancedCoroutine AC_LOADING;
    /// <summary>
    /// Set by AC_LOADING_OPERATION once the unit database finishes. Init keeps yielding the same
    /// progress until this becomes true.
    /// </summary>
    public bool AC_ALLOW_ACTIVATION;

    /// <summary>
    /// Makes a second Init a no-op, so the scene hook and loading run once per instance.
    /// </summary>
    bool init = false;

    public bool debugShowCursor = false;

    public delegate void UnitKilled(Unit.UnitType type);
    public event UnitKilled onUnitKilled;

    [System.Serializable]
    public class AncientWeaponSoundData
    {
        public AncientWeapon.AudioData.SoundType type;
        public AncientWeapon.AudioData swingData;
        public AncientWeapon.AudioData metalHitData;
        public AncientWeapon.AudioData bodyHitData;
        public AncientWeapon.AudioData softHitData;
        public AncientWeapon.AudioData lightMetalHitData;
    }

    [System.Serializable]
    public class SimpleSoundData
    {
        public AudioClip clip;
        public float volume;
    }

    /// <summary>
    /// Filled in Init, sorted ascending by the integer value of each entry's type.
    /// </summary>
    public static AncientWeaponSoundData[] ancientWeaponSoundData;
    
    public void Awake()
	{
        print("Game version = " + Version.version);
        OptimizeSettings();
    }

    /// <summary>
    /// Each yield gives (s / steps, label, label index, substep), with steps equal to 14. Yields
    /// written with s++ advance the counter, and yields written with s repeat the current value.
    /// The loops over nested loaders pass the nested enumerator's Current as the substep.
    /// </summary>
    public IEnumerator<(float percentage, string loadingStr, int loadingStringIndex, float substep)> Init()
	{
		if (init) yield break;
        init = true;
        
        float s = 0;
        float steps = loadingSteps.Length;

        isLoadingScene = true;

        // This first yield happens before DontDestroyOnLoad and before instance is set.
        yield return (s++ / steps, loadingSteps[0], 0, 0);

        DontDestroyOnLoad(gameObject);
		instance = this;

        // The lambda cannot be unsubscribed, and the init flag keeps it from being added twice.
        // The active scene is passed in directly because it is already loaded.
        SceneManager.sceneLoaded += (scene, mode) => { SceneChanged(scene); };
        SceneChanged(SceneManager.GetActiveScene());

        SceneLoader = gameObject.AddComponent<AsyncSceneLoader>();

        yield return (s++ / steps, loadingSteps[0], 0, 0);

        // A failure to create the directory is only printed, and loading continues.
        customUnitSavePath = Application.persistentDataPath + "/CustomUnits/";
        if (!Directory.Exists(customUnitSavePath))
        {
            try
            {
                Directory.CreateDirectory(customUnitSavePath);
            }
            catch (System.Exception ex)
            {
                MonoBehaviour.print("Error while creating a directory");
                MonoBehaviour.print(ex.Message + ex.StackTrace);
            }
        }
        try
        {
            // The culture is cloned to get a writable copy whose decimal separator is set to ".".
            // Numbers on this thread then format as "1.5" rather than "1,5".
            var customCulture = (System.Globalization.CultureInfo) System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
        }
        catch { }

        yield return (s++ / steps, loadingSteps[1], 1, 0);

        // Databases are Instantiate clones of the referenced assets. GenerateDescriptions runs on
        // the clone.
        equipmentDatabase = Instantiate(ResourceReferences.equipmentDatabase);
        equipmentDatabase.GenerateDescriptions();

        yield return (s++ / steps, loadingSteps[2], 2, 0);

        unitDatabase = Instantiate(ResourceReferences.unitDatabase);
        
        yield return (s / steps, loadingSteps[2], 2, 0);

        // The key is written before the migration runs, so the migration is attempted only once
        // even if it is interrupted.
        if (!PlayerPrefs.HasKey("NewCUFormat"))
        {
            PlayerPrefs.SetInt("NewCUFormat", 1);
            
            var customUnitUpdating = CustomUnitCreator.UpdateCustomUnitFormat();

            while (customUnitUpdating.MoveNext())
            {
                yield return (s++ / steps, loadingSteps[3], 3, customUnitUpdating.Current);
            }
            yield return (s++ / steps, loadingSteps[3], 3, 1);
        }

        // Each MoveNext of the custom-unit loader advances s and passes its Current through as the
        // substep.
        var customUnitLoading = unitDatabase.LoadCustomUnits();

        while (customUnitLoading.MoveNext())
            yield return (s++ / steps, loadingSteps[3], 3, customUnitLoading.Current);
        yield return (s++ / steps, loadingSteps[3], 3, 1);

        objectDatabase = Instantiate(ResourceReferences.objectDatabase);

        yield return (s++ / steps, loadingSteps[4], 4, 0);

        environmentDatabase = Instantiate(ResourceReferences.environmentDatabase);

        yield return (s++ / steps, loadingSteps[5], 5, 0);

        customPrefabDatabase = new CustomPrefabDatabase();
        // During this loop s is not incremented, so the percentage holds still while only the
        // substep changes.
        var cpdLoading = customPrefabDatabase.LoadOwnUnits();
        while (cpdLoading.MoveNext())
            yield return (s / steps, loadingSteps[6], 6, cpdLoading.Current);
        yield return (s++ / steps, loadingSteps[6], 6, 0);

        attachmentDatabase = Instantiate(ResourceReferences.attachmentDatabase);
        
        yield return (s++ / steps, loadingSteps[7], 7, 0);

        var ancientWeaponSoundDataAsset = Resources.Load<AncientWeaponSoundDataAsset>("CustomAssets/SoundData/AncientWeaponSoundData");

        yield return (s / steps, loadingSteps[7], 7, 0);

        // Sort by enum value
        ancientWeaponSoundDataAsset.data = ancientWeaponSoundDataAsset.data.OrderBy(n => (int) n.type).ToArray();
        ancientWeaponSoundData = ancientWeaponSoundDataAsset.data;

        yield return (s / steps, loadingSteps[7], 7, 0);

        // Used as loaded from Resources, without an Instantiate clone.
        bombDatabase = Resources.Load<BombDatabase>("CustomAssets/BombDatabase");

        yield return (s++ / steps, loadingSteps[8], 8, 0);

        
        bulletImpactEffectPool = Instantiate(ResourceReferences.bulletImpactEffectPool);
        // Init is called on the clone before anything else can read the static reference.
        bulletImpactEffectPool.Init();
        
        bulletDatabase = Instantiate(ResourceReferences.bulletDatabase);

        yield return (s++ / steps, loadingSteps[9], 9, 0);

        var opSettings = Resources.Load<ObjectPoolExSettings>("CustomAssets/ObjectPoolSettings");

        yield return (s / steps, loadingSteps[9], 9, 0);

        // One pool is created per settings entry, in settings order, each pregenerating its
        // configured amount.
        objectPools = new ObjectPoolEx[opSettings.objectPools.Length];
        for (int i = 0; i < opSettings.objectPools.Length; i++)
            objectPools[i] = ObjectPoolEx.Create(opSettings.objectPools[i].prefab, opSettings.objectPools[i].amountToPregenerate, opSettings.objectPools[i].id);

        yield return (s++ / steps, loadingSteps[10], 10, 0);

        gameObject.AddComponent<TimeController>();

        Instantiate(Resources.Load<PauseMenu>("Prefabs/PauseMenu"));
        
        try
        {
            // If loading throws, the defaults are used and a save is attempted; a failed save is
            // ignored. Graphic settings below follow the same pattern.
            InputControls.Current = new InputControls().Load();
        }
        catch
        {
            print("Could not load input controls!");
            InputControls.Current = InputControls.Default;
            try
            {
                InputControls.Current.Save();
            }
            catch { }
        }

        try
        {
            GraphicSettings.Current = new GraphicSettings().Load();
        }
        catch
        {
            print("Could not load graphic setting!");
            GraphicSettings.Current = GraphicSettings.Default;
            try
            {
                GraphicSettings.Current.Save();
            }
            catch { }
        }

        // A separate GameObject that is also kept across scene loads.
        var aem = new GameObject("AudioEffectManager");
        GameObject.DontDestroyOnLoad(aem);
        aem.AddComponent<AudioEffectManager>();
        DespawnData.SetCurrentDespawnSpeed(Settings.despawnSpeed);

        yield return (s++ / steps, loadingSteps[11], 11, 0);

        
        // The operation runs as its own coroutine on this component. This iterator polls its flag
        // instead of driving the operation itself.
        AC_LOADING = new AdvancedCoroutine(this, AC_LOADING_OPERATION());
        while (!AC_ALLOW_ACTIVATION)
        {
            yield return (s / steps, loadingSteps[11], 11, 0);
        }

        yield return (s++ / steps, loadingSteps[12], 12, 0);



        // ****** STEAM ******

        SteamManager.Instance.gameObject.AddComponent<SteamAchievements>();

        // ******************

        yield return (s / steps, "", 13, 0);

        // The console is instantiated only if the prefab exists. The Steam status line is written
        // only when both the Steam manager and the console instance exist.
        var debugConsolePrefab = Resources.Load<GameObject>("Prefabs/DebugConsole");
        if (debugConsolePrefab != null)
        {
            Instantiate(debugConsolePrefab);
        }

        if (SteamManager.Instance != null)
        {
            if (DebugConsole.Instance != null)
            {
                try
                {
                    DebugConsole.Instance.WriteLine(SteamManager.Instance.LoggedIn ? ("Logged into Steam with username " + SteamClient.Name) : "Steam login failed!", new Color(1, 1, 1, 200f / 255f));
                }
                catch { }
            }
        }

        // The final tuple reports exactly 1 for both percentage and substep, marking completion.
        yield return (1, "", 14, 1);
    }

    /// <summary>
    /// Polls the inner coroutine's result cast to float, re-yielding it until it reaches 1. It then
    /// sets AC_ALLOW_ACTIVATION, which releases Init.
    /// </summary>
    IEnumerator AC_LOADING_OPERATION()
    {
        AdvancedCoroutine ac = new AdvancedCoroutine(this, unitDatabase.Init());
        while ((float) ac.result < 1) yield return (float) ac.result;
        AC_ALLOW_ACTIVATION = true;

        yield return 1f;
    }

    /// <summary>
    /// Does nothing if a SteamManager already exists, so repeated calls create only one.
    /// </summary>
    internal static void CreateSteamInstance()
    {
        if (SteamManager.Instance != null) return;

        var gameObject = new GameObject("SteamManager");
        gameObject.AddComponent<SteamManager>();
        SteamManager.Instance.Init();

        DontDestroyOnLoad(gameObject);
    }

    void OptimizeSettings()
    {
        // Within Function Sphere-casts / Ray-casts and other custom physics implementations call Physics.SyncTransforms() all the time
        // This basically synchronizes the physics transforms to the game's transforms
        // This is very time-consuming and most of this is actually not even necessary,
        // because the game is using its own physics system and only NavMeshes might actually need the transforms
        Physics.autoSyncTransforms = false;
    }

    /// <summary>
    /// Skipped entirely while a loading scene is active, including the poison, flame and
    /// multiplayer updates.
    /// </summary>
    void Update()
    {
        if (isLoadingScene) return;

        if (DebugConsole.Instance != null)
        {
            DebugConsole.Instance.UpdateStopwatch.Restart();
        }

        UpdateCursor();

        // Update poison and burning
        var deltaTime = Time.deltaTime;
        for (int i = 0; i < HealthComponent.components.Count; i++)
        {
            if (HealthComponent.components[i].Poison > 0)
            {
                // Poison drains in proportion to its amount, capped at 0.3 per frame. For example,
                // with Poison 10 and deltaTime 0.02 the amount is 0.06, but with Poison 100 it
                // would be 0.6, so 0.3 is used. The same amount is applied as damage.
                var pAmount = Mathp.Min(deltaTime * (HealthComponent.components[i].Poison * 0.3f), 0.3f);
                HealthComponent.components[i].Poison -= pAmount;
                HealthComponent.components[i].AddDamage(pAmount);
            }
            if (HealthComponent.components[i].Flame > 0)
            {
                // Flame drains at a flat 5 per second, for example 0.1 at deltaTime 0.02, and
                // deals that much damage.
                var flameAmount = 5 * Time.deltaTime;
                HealthComponent.components[i].Flame -= flameAmount;
                HealthComponent.components[i].AddDamage(flameAmount);
            }
        }

        ScalableImageManager.Update();

        if (MP.IsActive)
        {
            MP.Update();
        }
        
        MTDispatcher.Update();
    }

    bool ignoreCursorUpdate = false;

    void UpdateCursor()
    {
        if (ignoreCursorUpdate) return;
        // The cursor is shown and confined if any listed condition holds, unless SmoothFlyCamera
        // reports it wants the cursor locked. In every other case the cursor is locked and hidden.
        if (
            (
                debugShowCursor ||
                isLoadingScene || 
                PauseMenu.Instance.isActive ||
                IsCustomBattleEditor ||
                IsMainMenu ||
                (IsArsenal && NewArsenal.Instance != null && !NewArsenal.Instance.LockCursor) ||
                (IsCustomBattleRuntime && !CustomBattleRuntime.LockCursor)||
                (SpectateHUD.Instance != null && !Input.GetKey(KeyCode.Mouse1)) ||
                (EndGamePanel.Instance != null && EndGamePanel.Instance.Ended) ||
                (RespawnCanvas.Instance != null && RespawnCanvas.Instance.ShowCursor) ||
                (TutorialSystem.Instance != null && TutorialSystem.Instance.UnlockCursor) ||
                (DebugConsole.Enabled && DebugConsole.Instance != null && DebugConsole.Instance.IsOpen)
            ) 
            && (SmoothFlyCamera.Instance == null || !SmoothFlyCamera.Instance.LockCursor())
        )
        {
            // Writes happen only on a state change, so visibility is not reassigned every frame.
            if (Cursor.lockState != CursorLockMode.Confined)
            {
                Cursor.lockState = CursorLockMode.Confined;
                Cursor.visible = true;
            }
        }
        else
        {
            if (Cursor.lockState != CursorLockMode.Locked)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
    }

    /// <summary>
    /// Linear search by id that returns the first match, or null if no pool has that id.
    /// </summary>
    public static ObjectPoolEx GetObjectPool(ObjectPoolExSettings.ObjectPoolId id)
    {
        for (int i = 0; i < objectPools.Length; i++)
        {
            if (objectPools[i].id == id)
                return objectPools[i];
        }
        return null;
    }

    void SceneChanged(Scene scene)
    {
        // All flags are cleared first, so the name checks below start from a known state.
        ForceDespawn = false;
        isLoadingScene = false;
        isMainMenu = false;
        isCustomBattleEditor = false;
        isCustomBattleRuntime = false;
        isTestRange = false;
        isZombieMode = false;
        isArsenal = false;
        isGladiatorArena = false;
        isCustomUnitCreator = false;
        isCustomPrefabEditor = false;

        if (scene.name == "LoadingScene")
            isLoadingScene = true;
        if (scene.name == "MainMenu")
            isMainMenu = true;
        else if (scene.name == "CustomBattleEditor" || scene.name == "CustomPrefabEditor")
        {
            isCustomBattleEditor = true;
            if (scene.name == "CustomPrefabEditor")
            {
                isCustomPrefabEditor = true;
            }
        }
        else if (scene.name == "CustomBattleRuntime")
            isCustomBattleRuntime = true;
        else if (scene.name == "TestRange")
            isTestRange = true;
        else if (scene.name == "ZombieMode")
            isZombieMode = true;
        else if (scene.name == "Arsenal")
            isArsenal = true;
        else if (scene.name == "GladiatorArena")
            isGladiatorArena = true;
        else if (scene.name == "UnitCreator")
            isCustomUnitCreator = true;

        // EDITOR_LOAD_AT_START survives only while moving into an editor scene.
        if (!isCustomBattleEditor)
            CurrentCustomBattleData.EDITOR_LOAD_AT_START = false;

        // Clear all pools
        if (objectPools != null)
            for (int i = 0; i < objectPools.Length; i++)
                objectPools[i].Clear();

        // Reset object pools
        if (bulletImpactEffectPool != null)
            bulletImpactEffectPool.ResetAll();

        // Reset settings
        FriendlyFire = true;

        // Reset unit IDs
        AI._nextId = 0;

        // Clear static instances
        CombineObject.ClearInstances();

        // Clear managed blood decals
        BloodManager.Clear();

        // Clear splash blood decals
        BloodSplashManager.SceneChanged();

        // These are instance pools, cleared here because the scene hook runs on this object.
        ArmorMeshPool.Clear();
        ClothingTextureMaterialPool.Clear();

        // The cursor is freed here, and the next Update outside a loading scene sets confined or
        // locked again through UpdateCursor.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    /// <summary>
    /// Sets the flag without clearing the others. The next SceneChanged clears it.
    /// </summary>
    public static void SimulateCustomBattleEditor()
    {
        isCustomBattleEditor = true;
    }

    public static void SimulateCustomBattleRuntime()
    {
        isCustomBattleRuntime = true;
    }

    public void OnUnitWasKilled(Unit.UnitType type)
    {
        // A null check is needed because invoking an event with no subscribers would throw.
        if (onUnitKilled != null)
            onUnitKilled(type);
    }

    /// <summary>
    /// Reset to true by every SceneChanged.
    /// </summary>
    public static bool FriendlyFire
    {
        get;
        set;
    }

    /// <summary>
    /// Null until Init sets it to persistentDataPath followed by "/CustomUnits/".
    /// </summary>
    static string customUnitSavePath;
    public static string CustomUnitSavePath
    {
        get
        {
            return customUnitSavePath;
        }
    }

    /// <summary>
    /// The road materials use the same lazy, null-rechecked caching from ResourceReferences as the
    /// unit materials.
    /// </summary>
    static Material roadDirtMaterial;
    public static Material RoadDirtMaterial
    {
        get
        {
            if (roadDirtMaterial == null)
            {
                roadDirtMaterial = ResourceReferences.roadDirtMaterial;
            }
            return roadDirtMaterial;
        }
    }

    static Material roadAsphaltMaterial;
    public static Material RoadAsphaltMaterial
    {
        get
        {
            if (roadAsphaltMaterial == null)
            {
                roadAsphaltMaterial = ResourceReferences.roadAsphaltMaterial;
            }
            return roadAsphaltMaterial;
        }
    }

    static Material roadRailMetalMaterial;
    public static Material RoadRailMetalMaterial
    {
        get
        {
            if (roadRailMetalMaterial == null)
            {
                roadRailMetalMaterial = ResourceReferences.roadRailMetalMaterial;
            }
            return roadRailMetalMaterial;
        }
    }

    static Material roadRailWoodMaterial;
    public static Material RoadRailWoodMaterial
    {
        get
        {
            if (roadRailWoodMaterial == null)
            {
                roadRailWoodMaterial = ResourceReferences.roadRailWoodMaterial;
            }
            return roadRailWoodMaterial;
        }
    }
    /// <summary>
    /// Loaded from Resources on first access and reloaded while the load result is null.
    /// </summary>
    static GameObject unitFireParticleSystemPrefab;
    public static GameObject UnitFireParticleSystemPrefab
    {
        get
        {
            if (unitFireParticleSystemPrefab == null)
            {
                unitFireParticleSystemPrefab = Resources.Load<GameObject>("Prefabs/ParticleSystems/UnitFire");
            }
            return unitFireParticleSystemPrefab;
        }
    }
}
