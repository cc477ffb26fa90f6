using System.IO;
using UnityEngine;

// Settings kept as JSON in the persistent data folder, one file per FileName ("graphics", "controls").
[System.Serializable]
public abstract class BaseSettings {

    protected abstract string FileName { get; }

    private string FilePath => Path.Combine (Application.persistentDataPath, FileName + ".json");

    // Throws when nothing was saved yet or the file holds nothing; the callers then use the defaults and save them
    protected T Load<T> () where T : BaseSettings {
        T settings = JsonUtility.FromJson<T> (File.ReadAllText (FilePath));
        if (settings == null)
            throw new InvalidDataException (FilePath + " holds no settings");
        return settings;
    }

    protected void Save<T> (T settings) where T : BaseSettings {
        Directory.CreateDirectory (Application.persistentDataPath);
        File.WriteAllText (settings.FilePath, JsonUtility.ToJson (settings, true));
    }
}
