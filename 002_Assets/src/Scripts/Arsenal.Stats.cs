/*
 * Builds the stat rows of the arsenal object panel at run time from name and value pairs, each
 * placed from the panel's top-left corner. DrawStats destroys the previous rows, then lays out
 * labels, bars and tag chips through StatText and StatImage. Both helpers record what they create
 * in statObjects, so the next call can remove it. The panel's original height is measured once,
 * and rows stack below it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class Arsenal
{
    const float statRowHeight = 30f;
    const float statLabelWidth = 110f;
    const float statBarWidth = 200f;

    readonly List<GameObject> statObjects = new List<GameObject>();
    /// <summary>
    /// -1 means not yet measured; DrawStats reads the panel height on first use.
    /// </summary>
    float statsTop = -1f;

    // Lists stats below the name and description, one row each: a Vector2 (value, max) as a progress bar,
    // a string[] as tags; the panel grows to fit them.
    void DrawStats(params Tuple<string, object>[] stats) {
        for (int i = 0; i < statObjects.Count; i++) {
            Destroy(statObjects[i]);
        }
        statObjects.Clear();

        if (statsTop < 0f) {
            // Measured only once, so later calls start from the original height rather than the
            // grown one.
            statsTop = objectPanel.GetComponent<RectTransform>().sizeDelta.y;
        }
        float y = statsTop;
        foreach (Tuple<string, object> stat in stats) {
            StatText(stat.item1, objectPanel, 10f, y, statLabelWidth);
            float x = 20f + statLabelWidth;
            if (stat.item2 is Vector2 v) {
                StatImage(progressBackgroundColor, x, y, statBarWidth);
                // The fill is value over max, clamped to 0..1, and a max of zero or less gives an
                // empty bar; (3, 4) fills 150 of 200 units.
                StatImage(progressFillColor, x, y, statBarWidth * Mathf.Clamp01(v.y > 0f ? v.x / v.y : 0f));
                StatText(v.x.ToString("0.##"), objectPanel, x + statBarWidth + 10f, y, 80f);
            }
            else if (stat.item2 is string[] tags) {
                foreach (string tag in tags) {
                    // A five-letter tag is 20 + 45 = 65 wide, and the next tag starts 5 further
                    // on.
                    float width = 20f + tag.Length * 9f;
                    // The text is parented to its tag image, so (0, 0) places it on the image.
                    StatText(tag, StatImage(tagColor, x, y, width).transform, 0f, 0f, width);
                    x += width + 5f;
                }
            }
            y += statRowHeight;
        }
        // The panel is given the height where the last row ends.
        targetHeight = y;
    }

    static void PlaceStat(RectTransform rt, float x, float y, float width) {
        // The top-left anchor and pivot, with y negated, make y count downward from the top edge;
        // each row is 4 units shorter than the row spacing, leaving a gap.
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = new Vector2(x, -y);
        rt.sizeDelta = new Vector2(width, statRowHeight - 4f);
    }

    Image StatImage(Color color, float x, float y, float width) {
        var go = new GameObject("Stat", typeof(RectTransform));
        go.transform.SetParent(objectPanel, false);
        PlaceStat(go.GetComponent<RectTransform>(), x, y, width);
        Image image = go.AddComponent<Image>();
        image.color = color;
        statObjects.Add(go);
        return image;
    }

    // Copies the name text to keep its font and style
    void StatText(string text, Transform parent, float x, float y, float width) {
        Text t = Instantiate(nameText, parent);
        t.text = text;
        PlaceStat(t.rectTransform, x, y, width);
        statObjects.Add(t.gameObject);
    }
}
