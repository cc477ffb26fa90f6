/*
 * Centers a texture's visible content. FindOffset counts the fully transparent columns on the left
 * and right and the rows at the bottom and top. CenterContent then shifts pixels to even out
 * opposite margins, clears the vacated strips and uploads with Apply. The offsets are measured
 * once: a horizontal shift keeps each row's content, so the row counts stay valid for the vertical
 * pass. GetPixel and SetPixel need a readable texture.
 */
using UnityEngine;
public static class Texture2DEx
{
    public static void CenterContent(this Texture2D tex)
    {
        int width = tex.width;
        int height = tex.height;
        Color clearColor = new Color(0,0,0,0);
        Tuple<int, int, int, int> offset = FindOffset(tex);
        // Margins that differ by 0 or 1 are left as they are.
        if (Mathp.Abs(offset.item1 - offset.item3) > 1)
        {
            // Example: 10 empty columns on the left and 4 on the right give 6, halved to 3. The
            // content then moves 3 columns left, leaving 7 and 7. Odd values round down, so 7
            // gives 3 and -7 gives -4.
            int offsetX = offset.item1 - offset.item3;
            if (offsetX % 2 == 0)
                offsetX /= 2;
            else
                offsetX = (offsetX - 1) / 2;
            // The margins differ by at least 2, so offsetX is nonzero after halving and gives the
            // divisor here.
            int dir = offsetX / Mathp.Abs(offsetX);
            if (dir < 0)
                for (int i = width - Mathp.Abs(offsetX) - 1; i >= 0; i--)
                {
                    for (int j = 0; j < height; j++)
                        tex.SetPixel(i + Mathp.Abs(offsetX), j, tex.GetPixel(i, j));
                }
            else
                for (int i = Mathp.Abs(offsetX); i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                        tex.SetPixel(i - Mathp.Abs(offsetX), j, tex.GetPixel(i, j));
                }

            if (dir < 0)
            {
                // The new left margin is the old margin plus the shift, and all of it is cleared.
                // The other branch clears the matching right strip.
                for (int i = 0; i < offset.item1 + Mathp.Abs(offsetX); i++)
                {
                    for (int j = 0; j < height; j++)
                        tex.SetPixel(i, j, clearColor);
                }
            }
            else
            {
                for (int i = width - (offset.item3 + Mathp.Abs(offsetX)); i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                        tex.SetPixel(i, j, clearColor);
                }
            }

        }


        // The same steps run on rows. item2 counts from the bottom, since y = 0 is the bottom row
        // of a Unity texture.
        if (Mathp.Abs(offset.item2 - offset.item4) > 1)
        {
            int offsetY = offset.item2 - offset.item4;
            if (offsetY % 2 == 0)
                offsetY /= 2;
            else
                offsetY = (offsetY - 1) / 2;
            int dir = offsetY / Mathp.Abs(offsetY);
            if (dir < 0)
                for (int i = height - Mathp.Abs(offsetY) - 1; i >= 0; i--)
                {
                    for (int j = 0; j < width; j++)
                        tex.SetPixel(j, i + Mathp.Abs(offsetY), tex.GetPixel(j, i));
                }
            else
                for (int i = Mathp.Abs(offsetY); i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                        tex.SetPixel(j, i - Mathp.Abs(offsetY), tex.GetPixel(j, i));
                }

            if (dir < 0)
            {
                for (int i = 0; i < offset.item2 + Mathp.Abs(offsetY); i++)
                {
                    for (int j = 0; j < width; j++)
                        tex.SetPixel(j, i, clearColor);
                }
            }
            else
            {
                for (int i = height - (offset.item4 + Mathp.Abs(offsetY)); i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                        tex.SetPixel(j, i, clearColor);
                }
            }

        }

        tex.Apply();
    }
    
    /// <summary>
    /// For a fully transparent texture, every column counts on both sides and every row counts at
    /// both ends. Both differences are then 0, and CenterContent changes nothing.
    /// </summary>
    static Tuple<int, int, int, int> FindOffset(Texture2D tex)
    {
        Tuple<int, int, int, int> offset = new Tuple<int, int, int, int>();
        int width = tex.width;
        int height = tex.height;

        bool found = false;
        for (int i = 0; i < width && !found; i++)
        {
            for (int j = 0; j < height && !found; j++)
                if (tex.GetPixel(i, j).a != 0)
                    found = true;
            if (!found)
                offset.item1++;
        }

        found = false;
        for (int i = width - 1; i >= 0 && !found; i--)
        {
            for (int j = 0; j < height && !found; j++)
                if (tex.GetPixel(i, j).a != 0)
                    found = true;
            if (!found)
                offset.item3++;
        }

        found = false;
        for (int i = 0; i < height && !found; i++)
        {
            for (int j = 0; j < width && !found; j++)
                if (tex.GetPixel(j, i).a != 0)
                    found = true;
            if (!found)
                offset.item2++;
        }

        found = false;
        for (int i = height - 1; i >= 0 && !found; i--)
        {
            for (int j = 0; j < width && !found; j++)
                if (tex.GetPixel(j, i).a != 0)
                    found = true;
            if (!found)
                offset.item4++;
        }

        return offset;
    }
}
