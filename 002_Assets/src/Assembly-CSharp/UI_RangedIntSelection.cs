/*
 * Stepper over the integers of range, shown as strings; Value parses the current label back to an
 * int.
 */
using UnityEngine;

public class UI_RangedIntSelection : UI_Selection
{
    #region Public

    public Vector2Int range;

    #endregion
    #region Mono

    protected override void OnAwake ()
    {
        // Swapping lets the range be set in either order.
        if(range.x > range.y)
        {
            var x = range.x;
            range.x = range.y;
            range.y = x;
        }

        // One entry per integer, e.g. range (3, 7) gives "3" to "7", five entries.
        var arr = new string[Mathp.Abs(range.x - range.y) + 1];

        for ( int i = 0; i < arr.Length; i++ )
        {
            arr[i] = (range.x + i).ToString();
        }

        SetData(arr, index);
    }

    public void SetRange(int min, int max)
    {
        range = new Vector2Int(min, max);
        // Rebuilds the labels; SetData keeps the current index, clamped to the new last entry.
        OnAwake();
    }

    #endregion

    #region Values

    public int Value
    {
        get
        {
            return int.Parse(displayData[index]);
        }
    }

    public void SetIndexFromInt(int value)
    {
        int index = 0;
        // A value outside the range leaves index unchanged but still redraws.
        for (int i = range.x; i <= range.y; i++)
        {
            if(value == i)
            {
                this.index = index;
                break;
            }
            index++;
        }
        Draw();
    }

    #endregion
}
