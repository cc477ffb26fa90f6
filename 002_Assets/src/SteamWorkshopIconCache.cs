/*
 * Saves and loads workshop item icons as PNG files, named by item id plus an optional suffix, in a
 * folder under the persistent data path. The constructor creates the folder if it is missing and
 * ignores failures, so later writes can still throw.
 */
using System.IO;
using UnityEngine;

public class SteamWorkshopIconCache
{
    public static string DefaultSavePath
    {
        get { return Application.persistentDataPath + "/WorkshopIconCache/"; }
    }

    public SteamWorkshopIconCache()
    {
        if (!Directory.Exists(DefaultSavePath))
        {
            try
            {
                Directory.CreateDirectory(DefaultSavePath);
            }
            catch { }
        }
    }

    public void StoreIcon(ulong itemId, Texture2D icon, string appendix = "")
    {
        var data = icon.EncodeToPNG();
        // File name is id, then appendix, then .png; for example, 42 with "_big" gives 42_big.png.
        File.WriteAllBytes(DefaultSavePath + itemId + appendix + ".png", data);
    }

    public Texture2D LoadIcon(ulong itemId, string appendix = "")
    {
        if (File.Exists(DefaultSavePath + itemId + appendix + ".png"))
        {
            Texture2D icon = new Texture2D(2, 2);
            icon.LoadImage(File.ReadAllBytes(DefaultSavePath + itemId + appendix + ".png"));
            return icon;
        }
        else
            return null;
    }
}
