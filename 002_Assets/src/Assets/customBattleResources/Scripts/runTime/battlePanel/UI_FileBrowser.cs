/*
 * One shared instance serves several screens. Each caller runs Init with the mode, the folders and
 * its own save and load callbacks, and sets the type flags before loading. The confirm button
 * joins the folder and the typed name into a path, then either reads that file as the XML type the
 * flags select or writes what gatherSaveData returns. Thumbnails are PNGs named after each file,
 * read once and cached. Deleting asks first, removes the file and its thumbnail, and redraws the
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

// Lists the .xml files of a folder with their thumbnails, newest first. Loading reads the chosen file (XML of the
// caller's data type) and raises onFileLoaded; saving writes the caller's data under the typed name and raises onFileSaved.
public class UI_FileBrowser : MonoBehaviour
{
    /// <summary>
    /// Characters a typed file name may contain; any other character is dropped while typing.
    /// </summary>
    public static readonly char[] allowedFileSystemChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 _-()".ToCharArray();
    public static readonly char[] allowedSteamWorkshopChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 _-()[].,:;!?'&+#".ToCharArray();

    /// <summary>
    /// Set by Awake to the last browser that woke.
    /// </summary>
    public static UI_FileBrowser Instance { get; private set; }

    public Text headerText;
    public UI_StackPanel stackPanel;
    public InputField nameInputField;
    public Button confirmButton;
    public Button closeButton;
    // Loads the file at the full path typed in otherPathInputField
    public Button loadFromOtherPath;
    public InputField otherPathInputField;

    // Which caller the browser serves: it decides the type a file is read as (else CustomBattleData)
    [NonSerialized] public bool isCustomUnitCreator, isEquipmentPanel, isCustomPrefabEditor;
    // Added to a file's name to find its thumbnail, e.g. "[Blue]"
    public string thumbnailAddition = "";
    // Scale of a thumbnail under the mouse
    public float iconScale = 1.5f;
    /// <summary>
    /// Keyed by thumbnail path; a missing thumbnail is stored as null so its file is not checked
    /// again.
    /// </summary>
    public Dictionary<string, Sprite> thumbnailCache = new Dictionary<string, Sprite>();

    public event Action<string, object> onFileLoaded;
    public event Action<string, bool, object> onFileSaved;

    private bool isLoad;
    private string basePath, thumbnailBasePath;
    private Func<string, object> gatherSaveData, loadData;
    private static XmlSerializer equipmentSerializer;

    private void Awake()
    {
        Instance = this;
        // Returning '\0' makes the input field discard the typed character.
        nameInputField.onValidateInput += (text, index, c) => Array.IndexOf(allowedFileSystemChars, c) != -1 ? c : '\0';
        // Picking a file puts its name in the field, so confirming then loads or overwrites that
        // file.
        stackPanel.onItemSelected += item => nameInputField.text = Path.GetFileNameWithoutExtension(((FileItemData)item).path);
        confirmButton.onClick.AddListener(() =>
        {
            // Only a blank name is refused; otherwise the name is used as typed, surrounding
            // spaces included.
            if (nameInputField.text.Trim().Length == 0)
                MessageSystem.Instance.ShowMessage("Please enter a name!", 3f);
            else if (isLoad)
                Load(basePath + nameInputField.text + ".xml");
            else
                Save(basePath + nameInputField.text + ".xml");
        });
        closeButton.onClick.AddListener(() => gameObject.SetActive(false));
        // Strips quotes around the path, such as those left by copying a path from a file manager.
        loadFromOtherPath.onClick.AddListener(() => Load(otherPathInputField.text.Trim().Trim('"')));
    }

    private void OnDisable()
    {
        // Only this flag is reset on hiding; the other type flags keep their values.
        isEquipmentPanel = false;
    }

    // gatherSaveData gives the data to save at a path; loadData, if given, reads a file instead of the XML reader
    public void Init(bool isLoad, string basePath, string thumbnailBasePath, Func<string, object> gatherSaveData = null, Func<string, object> loadData = null)
    {
        this.isLoad = isLoad;
        this.basePath = basePath;
        this.thumbnailBasePath = thumbnailBasePath;
        this.gatherSaveData = gatherSaveData;
        this.loadData = loadData;
        // Creates the folder so listing it works on first use; basePath must end with a separator,
        // because paths are built by joining strings.
        Directory.CreateDirectory(basePath);
        headerText.text = isLoad ? "Load" : "Save";
        nameInputField.text = "";
        DrawFiles();
    }

    private void DrawFiles()
    {
        // Sorted newest first by last write time, so a file saved just now heads the list.
        stackPanel.SetData(Directory.GetFiles(basePath, "*.xml").OrderByDescending(File.GetLastWriteTimeUtc)
            .Select(n => (UI_StackPanel.UI_StackPanelItemData)new FileItemData { browser = this, path = n }).ToList());
    }

    private void Load(string path)
    {
        if (!File.Exists(path))
        {
            MessageSystem.Instance.ShowMessage("The file does not exist!", 3f);
            return;
        }
        object data;
        try
        {
            // Any exception from either reader is caught below and reported, and onFileLoaded is
            // then not raised.
            data = loadData != null ? loadData(path) : Read(path);
        }
        catch (Exception e)
        {
            Debug.LogError("[UI_FileBrowser]Could not read " + path + "\n" + e.Message);
            MessageSystem.Instance.ShowMessage("The file was not valid!", 3f);
            return;
        }
        if (onFileLoaded != null)
            onFileLoaded(path, data);
    }

    private object Read(string path)
    {
        // The flags are checked in this order, so the equipment flag wins when several are set.
        Type type = isEquipmentPanel ? typeof(EquipmentPanel.EquipmentPanelData)
            : isCustomUnitCreator ? typeof(CustomUnitCreator.CustomUnitData)
            : isCustomPrefabEditor ? typeof(CustomPrefabData)
            : typeof(CustomBattleData);
        using (StreamReader reader = new StreamReader(path))
            return Serializer(type).Deserialize(reader);
    }

    private void Save(string path)
    {
        // Checked before writing, so subscribers can tell a new file from an overwritten one.
        bool overwrite = File.Exists(path);
        // Saving needs the gatherSaveData given to Init.
        object data = gatherSaveData(path);
        // Passing false truncates any existing file instead of appending to it.
        using (StreamWriter writer = new StreamWriter(path, false))
            Serializer(data.GetType()).Serialize(writer, data);
        if (onFileSaved != null)
            onFileSaved(path, overwrite, data);
    }

    // An equipment set's attachment data are TupleInt6 (AttachmentPanel) in fields of the plain Tuple type
    private static XmlSerializer Serializer(Type type)
    {
        if (type != typeof(EquipmentPanel.EquipmentPanelData))
            return new XmlSerializer(type);
        // Built once and kept in a static field shared by every browser.
        return equipmentSerializer ?? (equipmentSerializer = new XmlSerializer(type, new[] { typeof(TupleInt6) }));
    }

    private void Delete(string path)
    {
        // Nothing happens unless the user confirms.
        WarningPanel.Instance.Show("Do you really want to delete \"" + Path.GetFileNameWithoutExtension(path) + "\"?", "Yes", "No", () =>
        {
            string thumbnailPath = ThumbnailPath(path);
            // A custom unit also goes from the unit list, with both its icons
            if (isCustomUnitCreator && !isEquipmentPanel && CustomUnitCreator.Instance != null)
                CustomUnitCreator.Instance.DeleteUnit(Path.GetFileNameWithoutExtension(path));
            File.Delete(path);
            if (File.Exists(thumbnailPath))
                File.Delete(thumbnailPath);
            // Dropping the cache entry lets a later file of the same name show its new thumbnail.
            thumbnailCache.Remove(thumbnailPath);
            DrawFiles();
        }, null);
    }

    private string ThumbnailPath(string path)
    {
        // With thumbnailAddition "[Blue]", Knight.xml maps to Knight[Blue].png in the thumbnail
        // folder.
        return thumbnailBasePath + Path.GetFileNameWithoutExtension(path) + thumbnailAddition + ".png";
    }

    private Sprite GetThumbnail(string path)
    {
        string thumbnailPath = ThumbnailPath(path);
        Sprite sprite;
        if (!thumbnailCache.TryGetValue(thumbnailPath, out sprite))
        {
            if (File.Exists(thumbnailPath))
            {
                // LoadImage resizes this placeholder texture to the PNG's own size.
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(thumbnailPath));
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            thumbnailCache[thumbnailPath] = sprite;
        }
        return sprite;
    }

    private class FileItemData : UI_StackPanel.UI_StackPanelItemData
    {
        public UI_FileBrowser browser;
        public string path;

        public override void DrawItem(UI_StackPanelItem item, bool isSelected, int index)
        {
            UI_FileBrowserItem fileItem = (UI_FileBrowserItem)item;
            fileItem.nameText.text = Path.GetFileNameWithoutExtension(path);
            fileItem.icon.sprite = browser.GetThumbnail(path);
            if (fileItem.iconScale != null)
                fileItem.iconScale.expandedScale = browser.iconScale;
            if (fileItem.tooltip != null)
                fileItem.tooltip.text = path;
            // List items are reused for other files, so old delete handlers are removed first;
            // otherwise one click would delete several files.
            fileItem.deleteButton.onClick.RemoveAllListeners();
            fileItem.deleteButton.onClick.AddListener(() => browser.Delete(path));
        }
    }
}
