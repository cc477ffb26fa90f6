/*
 * Holds the metadata for a workshop upload, namely title, description, visibility, tags, icon and
 * paths, in a form XmlSerializer can write, with the icon texture left out. SaveIcon encodes the
 * icon as PNG, shrinks it with ResizeTexture when the encoding is too large, writes Icon.png under
 * the given folder and records that file in iconPath. ResizeTexture rescales a texture in place by
 * sampling source pixels.
 */
using System.IO;
using System.Xml.Serialization;
using Steamworks.Data;
using UnityEngine;

[System.Serializable]
public class WorkshopItemData
{
    public enum Visibility
    {
        Public,
        Friends,
        Private
    }

    public string title;
    public string description;
    public bool visibility; // public, private
    public Visibility visibilityType;
    public string[] tags;
    /// <summary>
    /// XmlIgnore keeps the texture out of XML; iconPath points to the saved PNG instead.
    /// </summary>
    [XmlIgnore] public Texture2D icon;
    public string iconPath;

    public ulong id;
    public string contentPath;
    public string ownPath;

    public WorkshopItemData(string title, string description, Visibility visibilityType, string[] tags, Texture2D icon)
    {
        this.title = title;
        this.description = description;
        this.visibilityType = visibilityType;
        this.tags = tags;
        this.icon = icon;
    }
    public WorkshopItemData(string title, string description, Visibility visibilityType, string[] tags)
    {
        this.title = title;
        this.description = description;
        this.visibilityType = visibilityType;
        this.tags = tags;
    }

    /// <summary>
    /// Parameterless constructor that XmlSerializer needs for deserialization.
    /// </summary>
    public WorkshopItemData() { }

    public void SaveIcon(string path)
    {
        iconPath = path;
        var bytes = icon.EncodeToPNG();
        // Up to two shrinks of 0.9 per side when the PNG exceeds 950000 bytes: 1000x500 becomes
        // 900x450, then 810x405; the result is written even if it is still over the limit.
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

        // path is joined without a separator, so it needs a trailing slash: "Maps/" gives
        // "Maps/Icon.png".
        iconPath = path + "Icon.png";
        using (FileStream stream = new FileStream(iconPath, FileMode.Create))
            stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Resizes a texture.
    /// </summary>
    /// <param name="source">Source texture</param>
    /// <param name="scale">The scale of the texture relative to source texture.</param>
    public static void ResizeTexture(Texture2D source, float scale)
    {
        // Colors
        Color[] oldData = source.GetPixels();
        Color[] newData;

        // Sizes
        Vector2Int oldRes = new Vector2Int(source.width, source.height);
        // Each side is rounded: 333 * 0.9 = 299.7 gives 300.
        int w = Mathp.RoundToInt(oldRes.x * scale);
        int h = Mathp.RoundToInt(oldRes.y * scale);

        // New Data
        newData = new Color[w * h];

        // For each pixel in the new image...
        Vector2 v = new Vector2();
        for (int i = 0; i < newData.Length; ++i)
        {
            // Destination index i is row-major: with w = 900, i = 1801 gives y = 2, x = 1.
            float y = Mathp.Floor((float)i / w);
            float x = i % w;

            v.x = (x / w) * oldRes.x;
            v.y = (y / h) * oldRes.y;

            float ix = v.x - Mathp.Floor(v.x);
            float iy = v.y - Mathp.Floor(v.y);

            // Row-major index of the source pixel at the floored source coordinates.
            int w0 = (int)(Mathp.Floor(v.y) * oldRes.x + Mathp.Floor(v.x));
            int w1 = (int)(Mathp.Floor(v.y) * oldRes.x + Mathp.Floor(v.x));
            int w2 = (int)(Mathp.Floor(v.y) * oldRes.x + Mathp.Floor(v.x));
            int w3 = (int)(Mathp.Floor(v.y) * oldRes.x + Mathp.Floor(v.x));

            newData[i] = Color.Lerp(Color.Lerp(oldData[w0], oldData[w1], ix), Color.Lerp(oldData[w2], oldData[w3], ix), iy);
        }

        // Apply
        source.Resize(w, h);
        // SetPixels must come after Resize, which sets the size to w x h without keeping the old
        // contents; this is why the source pixels were read first.
        source.SetPixels(newData);
        source.Apply();
    }
}
