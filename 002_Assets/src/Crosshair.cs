/*
 * Turns the crosshair settings into a sprite from the shared resource references and into a Unity
 * colour.
 */
using UnityEngine;

// The crosshair sprites and colours chosen in the settings (Settings.crosshairType, Settings.crosshairColor).
public static class Crosshair
{
    public enum CrosshairColor
    {
        White,
        Black,
        Red,
        Green,
        Blue,
        Yellow,
        Cyan
    }

    /// <summary>
    /// Ordered like CrosshairColor, so the enum's int value indexes it directly.
    /// </summary>
    private static readonly Color[] colors = { Color.white, Color.black, Color.red, Color.green, Color.blue, Color.yellow, Color.cyan };

    public static Sprite TypeToCrosshair(int type)
    {
        Sprite[] crosshairs = GameManager.ResourceReferences.crosshairs;
        if (crosshairs == null || crosshairs.Length == 0)
            return null;
        // Out-of-range types fall back to the first or last sprite; type 9 with four sprites gives
        // index 3.
        return crosshairs[Mathf.Clamp(type, 0, crosshairs.Length - 1)];
    }

    public static Color GetColor(CrosshairColor color)
    {
        return colors[Mathf.Clamp((int)color, 0, colors.Length - 1)];
    }
}
