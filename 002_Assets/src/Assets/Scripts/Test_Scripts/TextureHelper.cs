/*
 * Resamples a Texture2D in place or copies it. Rescale sizes by a factor and blends the four
 * nearest source pixels itself; FastRescale sizes to exact dimensions through GetPixelBilinear.
 * Both gather every new pixel before Resize, then upload with SetPixels and Apply. Clone copies
 * into a new texture of equal size.
 */
using UnityEngine;

public static class TextureHelper
{
    /// <summary>
    /// also resizes texture;
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="scale"></param>
    public static void Rescale(Texture2D tex, float scale)
    {
        Color[] pixels = tex.GetPixels();
        Vector2Int oldResolution = new Vector2Int(tex.width, tex.height);
        // The size is rounded, e.g. 100 × 0.25 gives 25.
        float newWidth = Mathp.RoundToInt(oldResolution.x * scale);
        float newHeight = Mathp.RoundToInt(oldResolution.y * scale);
        Color[] newPixels = new Color[(int)newWidth * (int)newHeight];
        Vector2 point = new Vector2();
        for (int i = 0; i < newPixels.Length; i++)
        {
            float x_ = i % newWidth;
            float y_ = Mathp.Floor(i / newWidth);

            // Each target pixel maps back to a source position. Upscaling 2×2 by 2, i = 1 gives
            // point.x = 0.5, a half-and-half blend of columns 0 and 1. i = 3 gives 1.5, whose
            // right neighbour Mathf.Min clamps to column 1.
            point.x = (x_ / newWidth) * oldResolution.x;
            point.y = (y_ / newHeight) * oldResolution.y;

            float x_dif = point.x - Mathp.Floor(point.x);
            float y_dif = point.y - Mathp.Floor(point.y);

            // Indices are row × width + column, matching the row-major order of GetPixels.
            int pX0Y0 = (int)(Mathp.Floor(point.y) * oldResolution.x + Mathp.Floor(point.x));
            int pX1Y0 = (int)(Mathp.Floor(point.y) * oldResolution.x + Mathf.Min(Mathp.Floor(point.x) + 1, oldResolution.x - 1));
            int pX0Y1 = (int)(Mathf.Min(Mathp.Floor(point.y) + 1, oldResolution.y - 1) * oldResolution.x + Mathp.Floor(point.x));
            int pX1Y1 = (int)(Mathf.Min(Mathp.Floor(point.y) + 1, oldResolution.y - 1) * oldResolution.x + Mathf.Min(Mathp.Floor(point.x) + 1, oldResolution.x - 1));
            newPixels[i] = Color.Lerp(
                Color.Lerp(
                    pixels[pX0Y0],
                    pixels[pX1Y0],
                    x_dif
                ),
                Color.Lerp(
                    pixels[pX0Y1],
                    pixels[pX1Y1],
                    x_dif
                ),
                y_dif
            );
        }
        tex.Resize((int)newWidth, (int)newHeight);
        tex.SetPixels(newPixels);
        tex.Apply();
    }

    /// <summary>
    /// also resizes texture;
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="targetWidth"></param>
    /// <param name="targetHeight"></param>
    public static void FastRescale(this Texture2D tex, int targetWidth, int targetHeight)
    {
        Color[] newPixels = new Color[(int)targetWidth * (int)targetHeight];

        float x_ratio = 1.0f / (float)(targetWidth);
        float y_ratio = 1.0f / (float)(targetHeight);

        for (int i = 0; i < newPixels.Length; i++)
        {
            // Coordinates are normalized: with targetWidth 4, u takes 0, 0.25, 0.5 and 0.75.
            float posX = x_ratio * ((float)i % (float)(targetWidth));
            float posY = y_ratio * Mathp.Floor((float)i / (float)(targetWidth));
            newPixels[i] = tex.GetPixelBilinear(posX, posY);
        }

        tex.Resize(targetWidth, targetHeight);
        tex.SetPixels(newPixels);
        tex.Apply();
    }

    public static Texture2D Clone(Texture2D source)
    {
        // Only mip 0 of element 0 is copied, into a texture with this constructor's default
        // format.
        Texture2D clone = new Texture2D(source.width, source.height);
        Graphics.CopyTexture(source, 0, 0, clone, 0, 0);
        return clone;
    }
}
