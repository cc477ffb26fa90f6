/*
 * Stepper over the 101 labels "0%" to "100%", where the index is the percentage and Value maps it
 * to 0 to 1.
 */
using UnityEngine;

public class UI_PercentageSelection : UI_Selection
{
    #region Mono

    protected override void OnAwake ()
    {
        // build array
        string[] arr = new string[101];

        for ( int i = 0; i <= 100; i++ )
        {
            arr[i] = i + "%";
        }

        SetData(arr, index);
    }

    #endregion

    #region Values

    public float Value
    {
        get
        {
            return index / 100f;
        }
    }

    public void SetIndexFromFloat(float value)
    {
        // E.g. 0.456 gives index 46.
        index = Mathp.RoundToInt(value * 100f);
        Draw();
    }

    #endregion
}
