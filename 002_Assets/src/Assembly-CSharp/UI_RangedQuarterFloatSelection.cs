/*
 * Stepper over numbers from range.x to range.y in steps of 0.25, stored as strings formatted in
 * the current culture. Value parses the current label back, and SetIndexFromFloat finds a label by
 * string match.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;

public class UI_RangedQuarterFloatSelection : UI_Selection
{
    #region Public
     
    public Vector2 range;

    #endregion
    #region Data

    protected override void OnAwake ()
    {
        if ( range.x > range.y )
        {
            var x = range.x;
            range.x = range.y;
            range.y = x;
        }

        var list = new List<string>();

        // build list
        var v = range.x;
        // One pass per whole unit: the bound is the whole part of the span times 4, stepped by 4.
        // E.g. range (1, 2.5) runs passes for 1 and 2, adding 1, 1.25, 1.5, 1.75, 2, 2.25 and 2.5;
        // the checks below drop 2.75.
        for(int i = 0; i < (int)Mathp.Abs(range.x - range.y) * 4 + 1; i += 4)
        {
            list.Add(v.ToString());

            if (v + 0.25f <= range.y) { list.Add((v + 0.25f).ToString()); }
            if (v + 0.50f <= range.y) { list.Add((v + 0.50f).ToString()); }
            if (v + 0.75f <= range.y) { list.Add((v + 0.75f).ToString()); }

            v++;
        }

        // replace
        SetData(list.ToArray(), index);
    }

    public void SetRange(float min, float max)
    {
        range = new Vector2(min, max);
        OnAwake();
    }

    #endregion

    #region Values

    public float Value
    {
        get
        {
            // replace here because , and . as decimal separators cause problems
            return float.Parse(displayData[index].Replace(",", "."), CultureInfo.InvariantCulture);
        }
    }

    public void SetIndexFromFloat(float value)
    {
        // Rounds to the nearest quarter, e.g. 1.3 becomes 1.25; Math.Round sends exact halves to
        // even, so 1.125 becomes 1.
        value = (float)Math.Round(value * 4, 0) / 4f;
        // Formatted the same way as the labels, so a plain string match finds it; if nothing
        // matches, the index is kept.
        var s = value.ToString();  
        for(int i = 0; i < displayData.Length; i++)
        {
            if(displayData[i] == s)
            {
                this.index = i;
                break;
            }
        }
        Draw();
    }

    #endregion
}
