/*
 * Describes one workshop item as an XML-serializable record holding its id, title, description,
 * visibility and the paths of its content, icon and folder. The icon texture is kept out of the
 * XML. SaveIcon writes the icon as a PNG into a given folder, and when the encoded file is too
 * large it first shrinks the texture in place through ResizeTexture.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class TWorkshopItemData
{
    public ulong id;

    public string title;
    public string description;

    public WorkshopVisibility visibility;

    [System.Xml.Serialization.XmlIgnore]
    public Texture2D icon;

    public string iconPath;
    public string contentPath;
    public string ownPath;

    public TWorkshopItemData(string title, string description, WorkshopVisibility visibility, Texture2D icon)
    {
        this.title = title;
        this.description = description;
        this.visibility = visibility;
        this.icon = icon;
    }

    public TWorkshopItemData(string title, string description, WorkshopVisibility visibility)
    {
        this.title = title;
        this.description = description;
        this.visibility = visibility;
    }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to rebuild records when they are read
    /// back.
    /// </summary>
    public TWorkshopItemData()
    {

    }

    /// <summary>
    /// path is a folder prefix and must end in a separator, since Icon.png is appended directly. Up
    /// to two 90% shrinks are tried: a 1000x1000 icon becomes 900x900 and then 810x810, and the
    /// result is written at whatever size it reaches.
    /// </summary>
    public void SaveIcon(string path)
    {
        iconPath = path;
        byte[] bytes = icon.EncodeToPNG();
        if (bytes.Length > 950000)
        {
            Debug.Log("Reducing battle icon size");
            ResizeTexture(icon, 0.9f);
            bytes = icon.EncodeToPNG();
            if (bytes.Length > 950000)
            {
                Debug.Log("Reducing battle icon size");
                ResizeTexture(icon, 0.9f);
                bytes = icon.EncodeToPNG();
            }
        }
        iconPath = path + "Icon.png";
        // FileStream will create the new file
        // FileMode.Create will create a new file or overwrite the existing one if it exists
        using (FileStream fs = new FileStream(iconPath, FileMode.Create))
        {
            fs.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// Rescales the texture in place by splitting each destination index into a column and row and
    /// mapping them back onto the source. For example, a 1000-pixel-wide source at scale 0.9 gives
    /// width 900, and index 901 is column 1, row 1, which maps to source x of about 1.11.
    /// </summary>
    public static void ResizeTexture(Texture2D source, float scale)
    {
        Color[] srcCol = source.GetPixels();
        Vector2Int sizeSrc = new Vector2Int(source.width, source.height);
        float width = Mathp.RoundToInt(sizeSrc.x * scale);
        float height = Mathp.RoundToInt(sizeSrc.y * scale);
        Color[] pixels = new Color[(int)width * (int)height];

        Vector2 ratio = new Vector2((float)sizeSrc.x / width, (float)sizeSrc.y /height);
        Vector2 point = new Vector2();
        for (int i = 0; i < pixels.Length; i++)
        {
            float modW = i % width;
            float divX = Mathp.Floor(i / width);

            point.x = (modW / width) * sizeSrc.x;
            point.y = (divX / height) * sizeSrc.y;

            float intPartX = point.x - Mathp.Floor(point.x);
            float intPartY = point.y - Mathp.Floor(point.y);
            int startPos = (int)(Mathp.Floor(point.y) * sizeSrc.x + Mathp.Floor(point.x));
            int endPos = (int)(Mathp.Floor(point.y) * sizeSrc.x + Mathp.Floor(point.x));
            int startPos2 = (int)(Mathp.Floor(point.y) * sizeSrc.x + Mathp.Floor(point.x));
            int endPos2 = (int)(Mathp.Floor(point.y) * sizeSrc.x + Mathp.Floor(point.x));
            pixels[i] = Color.Lerp(Color.Lerp(srcCol[startPos], srcCol[endPos], intPartX), Color.Lerp(srcCol[startPos2], srcCol[endPos2], intPartX), intPartY);
        }

        // Resizing before SetPixels makes the texture's pixel count match the new array, and Apply
        // then uploads the changes.
        source.Resize((int)width, (int)height);
        source.SetPixels(pixels);
        source.Apply();
    }

    public enum WorkshopVisibility { Public = 0, Friends = 1, Private = 2 };
}
