/*
 * Sets up a scene for building prefabs out of battle-editor objects. On Start, unless isPassive is
 * set, it reconfigures the shared CustomBattleEditor UI and makes sure the save and thumbnail
 * folders exist. It then lays a translucent floor marker and a ground mesh and sets the lighting.
 * Placement is rejected when the hit point leaves the square footprint given by sizeLimit. Loading
 * reads XML into CustomPrefabData and runs a coroutine that deletes every CustomBattleEditorUnit,
 * loads each object through the editor and then drains the editor's post-load routine. Saving
 * writes the XML, renders a thumbnail with a clone of the main camera, and adds or updates the
 * entry in the prefab database.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class CustomPrefabEditor : MonoBehaviour {
    /// <summary>
    /// Set in Awake; each Awake overwrites it, so with several instances Instance returns whichever
    /// woke last.
    /// </summary>
    private static CustomPrefabEditor instance;

    [Header("References")]
    public RandomEnvironmentGenerator reg;
    public CustomBattleEditor cbe;
    [Header("Visuals")]
    public Material groundMaterial;
    public Sprite boundsSprite;
    public Material boundsMaterial;
    [Header("UI")]
    public UI_StackPanelItem loadSaveItemPrefab;
    [Header("CustomBattleEditorAdjustments")]
    public ToolbarModification[] toolbarModifications;

    /// <summary>
    /// When true, Start returns at once, so no UI tweaks, directories, floor, ground or lighting
    /// are set up and both save path fields stay null.
    /// </summary>
    public bool isPassive;

    [System.Serializable]
    public class ToolbarModification {
        public RectTransform rt;
        public ModificationType type;
        /// <summary>
        /// Meaning depends on type: the offset added to anchoredPosition for Move, the new
        /// sizeDelta for Resize, and unused for Delete.
        /// </summary>
        public Vector2 param1;

        public enum ModificationType {
            Delete,
            Move,
            Resize
        }

        public void Modificate() {
            switch(type) {
                case ModificationType.Delete:
                    // Delete only deactivates the object; it is not destroyed.
                    rt.gameObject.SetActive(false);
                    break;
                case ModificationType.Move:
                    // Move is relative, so each call shifts the element again by param1.
                    this.rt.anchoredPosition += param1;
                    break;
                case ModificationType.Resize:
                    this.rt.sizeDelta = param1;
                    break;
                default:
                    print("Missing switch label!");
                    break;
            }
        }
    }

    public static CustomPrefabEditor Instance {
        get {
            return instance;
        }
    }

    private void Awake() {
        instance = this;
    }

    private void AdjustEditorUI() {
        foreach(ToolbarModification tm in toolbarModifications) {
            tm.Modificate();
        }

        
        cbe.fileBrowser.stackPanel.itemPrefab = loadSaveItemPrefab; //Initalize FileBrowser UI
        cbe.fileBrowser.stackPanel.horizontalMargin = 5;
        cbe.fileBrowser.stackPanel.verticalMargin = 5;
        cbe.fileBrowser.loadFromOtherPath.gameObject.SetActive(false);
        cbe.fileBrowser.iconScale = 1.1f;

        // Hides the third button of the workshop panel's switch, so that array must hold at least
        // three buttons.
        cbe.steamWorkshopPanel.GetComponent<SteamWorkshopPanel>().panelSwitch.buttons[2].gameObject.SetActive(false);
    }

    public const float timeOfDay = 0.35f;

    /// <summary>
    /// Edge lengths of the build volume, whose corner sits at the world origin, so the footprint
    /// spans 0 to 50 on x and z and the centre is (25, 25, 25). Placement checks, icon framing with
    /// limit, the floor sprite and the fake terrain bounds all read it.
    /// </summary>
    static readonly Vector3 sizeLimit = new Vector3(50f, 50f, 50f);

    void Start() {
        if(isPassive) return;
        // The editor is switched to prefab mode before its UI is adjusted, and the save paths are
        // read before the directories are checked.
        cbe.SetPrefabEditor();
        AdjustEditorUI();
        defaultSavePath = CustomPrefabDatabase.DefaultSavePath;
        defaultSaveThumbnailPath = CustomPrefabDatabase.DefaultThumbnailSavePath;
        ValidateSaveDirectories(defaultSavePath, defaultSaveThumbnailPath);
        CreateBounds();
        CreateTerrainPlane();
        reg.SetupLighting(timeOfDay, FogAmount.Light, false);
    }

    private void CreateBounds() {
        // The small lift keeps the floor sprite above the ground mesh at height 0, so the two
        // surfaces don't fight in depth.
        float y = 0.02f;
        for(int i = 0; i < 1; i++) {
            GameObject boundsGO = new GameObject("Bounds");
            // CaptureIcon's camera excludes this layer, so the floor marker never shows up in
            // thumbnails.
            boundsGO.layer = LayerMask.NameToLayer("CustomUnitCreatorHiddenLayer");
            SpriteRenderer boundsSR = boundsGO.AddComponent<SpriteRenderer>();
            boundsSR.sharedMaterial = boundsMaterial;
            boundsSR.sprite = boundsSprite;
            boundsSR.color = new Color(1f, 1f, 1f, 0.3f);
            // The sprite is scaled to the volume and, in case 0, laid flat by a 90° X rotation
            // with its centre at (25, 0.02, 25).
            boundsGO.transform.localScale = new Vector3(sizeLimit.x, sizeLimit.y, sizeLimit.z);
            switch(i) {
                case 0:
                    boundsGO.transform.position = new Vector3(sizeLimit.x * 0.5f, y, sizeLimit.z * 0.5f);
                    boundsGO.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                    break;
                case 1:
                    boundsGO.transform.position = new Vector3(sizeLimit.x * 0.5f, sizeLimit.y + y, sizeLimit.z * 0.5f);
                    boundsGO.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                    break;
                case 2:
                    boundsGO.transform.position = new Vector3(0f, sizeLimit.y * 0.5f + y, sizeLimit.z * 0.5f);
                    boundsGO.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                    break;
                case 3:
                    boundsGO.transform.position = new Vector3(sizeLimit.x, sizeLimit.y * 0.5f + y, sizeLimit.z * 0.5f);
                    boundsGO.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                    break;
                case 4:
                    boundsGO.transform.position = new Vector3(sizeLimit.x * 0.5f, sizeLimit.y * 0.5f + y, 0f);
                    boundsGO.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    break;
                case 5:
                    boundsGO.transform.position = new Vector3(sizeLimit.x * 0.5f, sizeLimit.y * 0.5f + y, sizeLimit.z);
                    boundsGO.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Builds a flat grid of (size+1)² vertices, 101 × 101 = 10201 for size 100, then scales it
    /// three times so it covers 300 world units.
    /// </summary>
    private void CreateTerrainPlane() {
        GameObject go = new GameObject("Ground");
        go.transform.position = Vector3.zero;
        MeshFilter mf = go.AddComponent<MeshFilter>();
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = groundMaterial;
        MeshData md = new MeshData();

        int size = 100;
        for(int x = 0; x <= size; x++) {
            for(int z = 0; z <= size; z++) {
                // Vertices are added x-major, so the vertex at (x, z) has index x*(size+1)+z; for
                // example (2, 3) is 2*101+3 = 205.
                md.vertices.Add(new Vector3(x, 0, z));
                md.normals.Add(Vector3.up);
                // The division binds before the addition, so each UV is the grid coordinate plus
                // 0.01 and the texture repeats once per cell.
                md.uv.Add(new Vector2((float) x + 1f / size, (float) z + 1f / size));
            }
        }

        // Two triangles of three indices each per cell: 100*100*6 = 60000 entries.
        int[] tris = new int[size * size * 6];
        int triIndex = 0;
        int vertIndex = 0;

        for(int x = 0; x < size; x++) {
            for(int z = 0; z < size; z++) {
                // For a cell whose first corner is v, the neighbours are v+1 (next z), v+size+1
                // (next x) and v+size+2. The triangles are (v, v+1, v+101) and (v+101, v+1,
                // v+102).
                tris[triIndex + 0] = vertIndex;
                tris[triIndex + 1] = tris[triIndex + 4] = vertIndex + 1;
                tris[triIndex + 2] = tris[triIndex + 3] = vertIndex + size + 1;
                tris[triIndex + 5] = vertIndex + size + 2;
                triIndex += 6;
                vertIndex++;
            }
            // Skips the last vertex of each column (z = size), which starts no cell; after x = 0,
            // for example, vertIndex is 101, the first vertex of x = 1.
            vertIndex++;
        }

        md.triangles = tris.ToList();
        mf.sharedMesh = md.ToMesh();
        // The collider reuses the mesh and sits on the TerrainPlane layer, which the icon camera
        // culls.
        go.AddComponent<MeshCollider>().sharedMesh = mf.sharedMesh;
        go.layer = LayerMask.NameToLayer("TerrainPlane");

        go.transform.localScale = Vector3.one * 3f;
        go.AddComponent<CustomTerrain>().size = TerrainSize.Default;
        // Hands the environment generator the build volume as its terrain bounds: centre (25, 25,
        // 25), size 50 on each axis.
        reg.SetFakeTerrain(new Bounds(new Vector3(sizeLimit.x * 0.5f, sizeLimit.y * 0.5f, sizeLimit.z * 0.5f), new Vector3(sizeLimit.x, sizeLimit.y, sizeLimit.z)), TerrainSize.Default);
    }

    /// <summary>
    /// Creation failures are only printed and not rethrown, so Start carries on even if a folder is
    /// missing.
    /// </summary>
    private void ValidateSaveDirectories(string defaultSavePath, string defaultSaveThumbnailPath) {
        if(!Directory.Exists(defaultSavePath)) {
            try {
                Directory.CreateDirectory(defaultSavePath);
            } catch(System.Exception e) {
                print("[CustomPrefabEditor]Could not create default save path at " + defaultSavePath + "\n" + e.Message + "\n" + e.StackTrace);
            }
        }
        if(!Directory.Exists(defaultSaveThumbnailPath)) {
            try {
                Directory.CreateDirectory(defaultSaveThumbnailPath);
            } catch(System.Exception e) {
                print("[CustomPrefabEditor]Could not create default save thumbnail path at " + defaultSaveThumbnailPath + "\n" + e.Message + "\n" + e.StackTrace);
            }
        }
    }

    /// <summary>
    /// Only x and z are checked, with the edges inclusive: x = 50 passes and x = 50.01 fails. An
    /// in-bounds hit leaves the result untouched, so verdicts set by earlier checks stand.
    /// </summary>
    public void ValidatePlacement(ref CustomBattleEditor.PlacementTestResult placementTestResult, RaycastHit hit, CustomBattleEditor.PreviewData previewData) {
        if(hit.point.x < 0f || hit.point.z < 0f || hit.point.x > sizeLimit.x || hit.point.z > sizeLimit.z) {
            placementTestResult.allowPlacement = false;
            placementTestResult.errorMessage = "Can't place out of bounds!";
        }
    }

    /// <summary>
    /// A missing file returns silently. If CanDeserialize rejects the XML, cpd stays null and
    /// nothing happens, with no message; only a throwing Deserialize shows one.
    /// </summary>
    internal void LoadFromFile(string path) {
        if(!File.Exists(path)) return;
        CustomPrefabData cpd = null;
        using(XmlReader reader = XmlReader.Create(path)) {
            XmlSerializer serializer = new XmlSerializer(typeof(CustomPrefabData));
            if(serializer.CanDeserialize(reader)) {
                try {
                    cpd = (CustomPrefabData) serializer.Deserialize(reader);
                } catch {
                    MessageSystem.Instance.ShowMessage("The file was not valid!", 3f);
                    return;
                }
            }
        }

        // Loading starts after the reader has been disposed, because the data is already fully in
        // memory.
        if(cpd != null)
            StartCoroutine(LoadPrefabAsync(cpd));
    }

    internal void LoadPrefab(CustomPrefabData data) {
        if(data != null)
            StartCoroutine(LoadPrefabAsync(data));
    }

    [System.Obsolete("Use GetCurrentPrefabData with AsyncFileLoader, SaveIcon and PostSaveDatabaseUpdate")]
    internal void SaveAtPath(string path) {
        // Decided before writing, so it records whether the file existed beforehand; this picks
        // UpdateObject over AddObject below.
        bool updated = false;
        if(File.Exists(path)) updated = true;
        var data = CustomBattleEditor.GetCurrentPrefabData();

        SavePrefabData(path, data);

        // The folder path is joined by plain concatenation, so it must end in a separator; a
        // prefab saved as Castle.xml gets the thumbnail <thumbnail folder>Castle.png.
        string thumbnailPath = defaultSaveThumbnailPath + Path.GetFileNameWithoutExtension(path) + ".png";
        Sprite icon = CaptureIcon(CustomBattleEditorUnit.Instances.ToArray());
        byte[] encodedIcon = icon.texture.EncodeToPNG();
        using(FileStream stream = new FileStream(thumbnailPath, FileMode.Create)) {
            stream.Write(encodedIcon, 0, encodedIcon.Length);
        }
        // Drops any cached image stored under this path so the stale thumbnail isn't reused.
        if(UI_FileBrowser.Instance.thumbnailCache.ContainsKey(thumbnailPath))
            UI_FileBrowser.Instance.thumbnailCache.Remove(thumbnailPath);

        if(updated)
            GameManager.customPrefabDatabase.UpdateObject(path, data);
        else
            GameManager.customPrefabDatabase.AddObject(path, data, icon);
        MessageSystem.Instance.ShowMessage("Prefab saved at " + path.Replace("\\", "/"), 3f);
    }

    internal CustomPrefabData GetCurrentPrefabData() {
        return CustomBattleEditor.GetCurrentPrefabData();
    }

    /// <summary>
    /// Same thumbnail steps as SaveAtPath. FileMode.Create overwrites an existing image, and the
    /// returned sprite is what PostSaveDatabaseUpdate passes to AddObject.
    /// </summary>
    internal Sprite SaveIcon(string path) {
        string thumbnailPath = defaultSaveThumbnailPath + Path.GetFileNameWithoutExtension(path) + ".png";
        Sprite icon = CaptureIcon(CustomBattleEditorUnit.Instances.ToArray());
        byte[] encodedIcon = icon.texture.EncodeToPNG();
        using(FileStream stream = new FileStream(thumbnailPath, FileMode.Create)) {
            stream.Write(encodedIcon, 0, encodedIcon.Length);
        }
        if(UI_FileBrowser.Instance.thumbnailCache.ContainsKey(thumbnailPath))
            UI_FileBrowser.Instance.thumbnailCache.Remove(thumbnailPath);
        return icon;
    }

    /// <summary>
    /// updated must say whether the file existed before the save; the caller works this out.
    /// </summary>
    internal void PostSaveDatabaseUpdate(string path, bool updated, CustomPrefabData data, Sprite icon) {
        if(updated)
            GameManager.customPrefabDatabase.UpdateObject(path, data);
        else
            GameManager.customPrefabDatabase.AddObject(path, data, icon);
    }

    /// <summary>
    /// The render texture and camera are created on the first call and reused afterwards. Each call
    /// leaves the camera inactive and returns a new Texture2D and Sprite.
    /// </summary>
    public Sprite CaptureIcon(CustomBattleEditorUnit[] units) {
        if(iconRt == null) {
            iconRt = Resources.Load<RenderTexture>("BattleThumbnailRenderTexture");
        }

        if(iconCamera == null) {
            // Clones the main camera so it inherits its settings, then removes the components that
            // move it, listen for audio or add screen effects.
            iconCamera = GameObject.Instantiate(Camera.main.gameObject).GetComponent<Camera>();
            iconCamera.name = "IconCamera";
            
            if(iconCamera.GetComponent<AudioListener>() != null)
                Destroy(iconCamera.GetComponent<AudioListener>());

            if(iconCamera.GetComponent<SmoothFlyCamera>() != null)
                Destroy(iconCamera.GetComponent<SmoothFlyCamera>());

            if(iconCamera.GetComponent<Animation>() != null) 
                Destroy(iconCamera.GetComponent<Animation>());

            if(iconCamera.GetComponent<CameraUnderwaterCaustics>() != null)
                Destroy(iconCamera.GetComponent<CameraUnderwaterCaustics>());

            if(iconCamera.GetComponent<FogVolumeRenderer>() != null)
                Destroy(iconCamera.GetComponent<FogVolumeRenderer>());
            
            if(iconCamera.GetComponent<MainMenuCameraAnimation>() != null)
                Destroy(iconCamera.GetComponent<MainMenuCameraAnimation>());
            
            if(iconCamera.GetComponent<FadeImageEffect>() != null)
                Destroy(iconCamera.GetComponent<FadeImageEffect>());
            
            if(iconCamera.GetComponent<VignetteAndChromaticAberration>() != null)
                Destroy(iconCamera.GetComponent<VignetteAndChromaticAberration>());

            // Culls the floor marker, ground, fog and water layers, and clears to fully
            // transparent black, so only the objects themselves show on the icon.
            iconCamera.cullingMask = ~(1 << LayerMask.NameToLayer("CustomUnitCreatorHiddenLayer")
                                     | 1 << LayerMask.NameToLayer("TerrainPlane")
                                     | 1 << LayerMask.NameToLayer("FogVolume")
                                     | 1 << LayerMask.NameToLayer("Water")); 
            iconCamera.backgroundColor = new Color(0, 0, 0, 0);
            iconCamera.clearFlags = CameraClearFlags.SolidColor;
        }

        // The sky dome is hidden for the render and reactivated afterwards only if useSkyDome is
        // set.
        if(RandomEnvironmentGenerator.Instance != null && RandomEnvironmentGenerator.Instance.skyDome != null)
            RandomEnvironmentGenerator.Instance.skyDome.gameObject.SetActive(false);

        iconCamera.gameObject.SetActive(true);
        iconCamera.targetTexture = iconRt;

        (Vector3 pos, Quaternion rot) cameraTransform = GetIconCameraTransform(units, Quaternion.Euler(20f, -45f, 0f), 60f, false);
        // Any exception from setting the position is swallowed, and the camera keeps its previous
        // position.
        try {
            iconCamera.transform.position = cameraTransform.pos;
        } catch { }

        iconCamera.transform.rotation = cameraTransform.rot;

        // ReadPixels copies from RenderTexture.active, so the render texture is made active and
        // rendered before the read and then reset to null.
        Texture2D tex = new Texture2D(iconRt.width, iconRt.height);
        RenderTexture.active = iconRt;
        iconCamera.Render();
        tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        tex.Apply();
        RenderTexture.active = null;

        if(RandomEnvironmentGenerator.Instance != null && RandomEnvironmentGenerator.Instance.skyDome != null
            && RandomEnvironmentGenerator.Instance.useSkyDome) RandomEnvironmentGenerator.Instance.skyDome.gameObject.SetActive(true);

        Sprite spr = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        iconCamera.gameObject.SetActive(false);
        return spr;
    }

    /// <summary>
    /// Crops a square as wide as the shorter side. It is centred horizontally and starts at the
    /// bottom row; for a 256×128 source the rect is x = 64, 128×128.
    /// </summary>
    public static Sprite GetRectIcon(Texture2D source) {
        int length = Mathf.Min(source.width, source.height);
        Rect rect = new Rect((source.width - length) * 0.5f, 0f, length, length);

        return Sprite.Create(source, rect, new Vector2(0.5f, 0.5f));
    }

    [ContextMenu("Test Camera Icon Transform")]
    public static (Vector3 position, Quaternion rotation) GetIconCameraTransform(CustomBattleEditorUnit[] units, Quaternion rotation, float fov = 60f, bool limit = true) {
        (Vector3 position, Quaternion rotation) output;
        Bounds totalBounds = new Bounds();
        // Stays false until the first bounds are found. If none are, totalBounds keeps its default
        // zero size at the origin, maxSize is 0 and the camera lands on the origin.
        bool first = false;
        foreach(CustomBattleEditorUnit cbeu in units) {
            Vector3 unitPos = cbeu.transform.position;
            if(limit && (unitPos.x < 0 || unitPos.y < -5 || unitPos.z < 0 || unitPos.x > sizeLimit.x || unitPos.y > sizeLimit.y || unitPos.z > sizeLimit.z)) continue;
            Renderer[] renderers;
            if(cbeu.GetComponent<CharacterBodyParts>() != null) {
                renderers = new Renderer[] { cbeu.GetComponent<CharacterBodyParts>().combinedRenderer };
            } else {
                renderers = cbeu.GetComponentsInChildren<Renderer>();
            }

            if(renderers != null) {
                for(int i = 0; i < renderers.Length; i++) {
                    if(renderers[i] is ParticleSystemRenderer || renderers[i] is LineRenderer || renderers[i] is TrailRenderer) continue;
                    if(renderers[i].bounds.size != Vector3.zero) {
                        Vector3 rendererPos = renderers[i].bounds.center;
                        if(limit && (rendererPos.x < 0 || rendererPos.y < -5 || rendererPos.z < 0 || rendererPos.x > sizeLimit.x || rendererPos.y > sizeLimit.y || rendererPos.z > sizeLimit.z))
                            continue;

                        if(!first) {
                            totalBounds = renderers[i].bounds;
                            first = true;
                        } else {
                            totalBounds.Encapsulate(renderers[i].bounds);
                        }
                    }
                }
            }
        }
        float centering = 0.75f;
        Vector3 size = totalBounds.max - totalBounds.min;
        float maxSize = Mathf.Max(new float[] { size.x, size.y, size.z });
        // The value is 2·tan(fov/2), the view's height per unit of distance, not an angle; 60°
        // gives about 1.155.
        float theta = 2.0f * Mathf.Tan(Mathf.Deg2Rad * fov * 0.5f); //Angle of view in radians
        // For maxSize 10: 0.75*10/1.155 ≈ 6.49, plus 5 gives about 11.49. The camera is placed
        // that far behind the centre, against the rotation's forward direction.
        float distance = (centering * maxSize) / theta;
        distance += 0.5f * maxSize;
        Vector3 camOffset = distance * (rotation * Vector3.forward);
        output.position = totalBounds.center - camOffset;
        output.rotation = rotation;
        return output;
    }

    /// <summary>
    /// The false argument makes StreamWriter replace any existing file instead of appending.
    /// </summary>
    private void SavePrefabData(string path, CustomPrefabData data) {
        using(StreamWriter writer = new StreamWriter(path, false)) {
            XmlSerializer serializer = new XmlSerializer(typeof(CustomPrefabData));
            serializer.Serialize(writer, data);
        }
    }

    /// <summary>
    /// Both are created on demand by CaptureIcon.
    /// </summary>
    private RenderTexture iconRt;
    private Camera iconCamera;

    /// <summary>
    /// Filled in Start, so it stays null on a passive instance.
    /// </summary>
    private string defaultSavePath;
    public string DefaultSavePath {
        get {
            return defaultSavePath;
        }
    }

    private string defaultSaveThumbnailPath;
    public string DefaultSaveThumbnailPath {
        get {
            return defaultSaveThumbnailPath;
        }
    }

    /// <summary>
    /// Spawns each object at its saved position offset by (1000, 1000, 1000), well outside the
    /// build volume. Each gets a CustomBattleEditorUnit so it can be passed to CaptureIcon. The
    /// caller owns the returned objects.
    /// </summary>
    public List<GameObject> QuickInstantiateForIconGen(CustomPrefabData data) {
        List<GameObject> output = new List<GameObject>();
        if(data == null) return output;
        Vector3 spawnLocation = new Vector3(1000f, 1000f, 1000f);
        for(int i = 0; i < data.objects.Length; i++) {
            GameObject go = CustomBattleEditor.GetPrefabInstance(CustomBattleEditor.PreviewData.FromCustomBattleObject(data.objects[i]), data.objects[i].customData);
            go.transform.position = spawnLocation + (Vector3) data.objects[i].pos;
            go.transform.rotation = Quaternion.Euler((Vector3) data.objects[i].rot);
            go.AddComponent<CustomBattleEditorUnit>();
            output.Add(go);
        }

        return output;
    }

    private IEnumerator LoadPrefabAsync(CustomPrefabData data) {
        int steps = 0;
        // Max with 1 avoids dividing by zero for an empty prefab; with 4 objects each one fills
        // the bar by 0.25.
        float stepSize = 1f / Mathf.Max(data.objects.Length, 1);
        AsyncOperationPanel.Instance.DeactivateFastLoading();
        AsyncOperationPanel.Instance.Show("Deleting old objects");
        yield return null;

        int deleteCount = 0;
        foreach(CustomBattleEditorUnit cbeu in FindObjectsOfType<CustomBattleEditorUnit>()) {
            Destroy(cbeu.gameObject);
            // Yields a frame after every 500 deletions.
            if(++deleteCount % 500 == 0) yield return null;
        }

        // The editor UI and current preview are cleared only after the old units are gone and
        // before any new object loads.
        cbe.ClearUIBeforeLoad();
        cbe.DestroyCurrentPreview(cbe.currentPreviewData, false);
        yield return null;
        AsyncOperationPanel.Instance.Show("Loading prefab");
        yield return null;
        Stopwatch sw = new Stopwatch();
        sw.Start();

        foreach(CustomBattleData.CustomBattleObject obj in data.objects) {
            cbe.LoadObject(obj, Settings.playerType, new EquipmentPanel.EquipmentPanelData());
            cbe.loadingProgressImage.fillAmount = ++steps * stepSize;
            // Time-sliced: once more than 32 ms have passed since the last yield, it yields a
            // frame and restarts the stopwatch.
            if(sw.ElapsedMilliseconds > 32) { yield return null; sw.Restart(); }
        }
        yield return null;

        // Each step yields a message, a current count and a total; a total of −1 shows only the
        // message, and ("Setting up", 3, 10) shows "Setting up(3/10)".
        IEnumerator<(string, int, int)> postLoadingSetup = cbe.PostObjectLoadingRoutine(null);
        while(postLoadingSetup.MoveNext()) {
            AsyncOperationPanel.Instance.Show(postLoadingSetup.Current.Item1 + (postLoadingSetup.Current.Item3 != -1 ? string.Format("({0}/{1})", postLoadingSetup.Current.Item2, postLoadingSetup.Current.Item3) : ""));
            yield return null;
        }

        AsyncOperationPanel.Instance.Hide();
        yield return null;
    }

    public const string prefabWorkshopTag = "Prefab";
}
