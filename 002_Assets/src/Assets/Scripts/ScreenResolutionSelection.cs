/*
 * Fills the UI_Selection on this object with the screen's supported resolutions as "WIDTHxHEIGHT
 * RATEhz" labels, and applies the chosen one whenever the selection changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UI_Selection))]
public class ScreenResolutionSelection : MonoBehaviour
{
    private UI_Selection selection;

    private void Awake()
    {
        selection = gameObject.GetComponent<UI_Selection>();

        List<string> res = new List<string>();

        var resolutions = Screen.resolutions;

        for (int i = 0; i < resolutions.Length; i++)
        {
            res.Add(resolutions[i].width + "x" + resolutions[i].height + " " + resolutions[i].refreshRate + "hz");
        }

        // The starting index is where the current resolution appears in the list, found by value;
        // Array.IndexOf gives -1 when it is not there.
        selection.SetData(res.ToArray(), System.Array.IndexOf(resolutions, Screen.currentResolution));

        // The handler captures the array read in Awake, and keeps the present full-screen setting
        // while changing size and refresh rate.
        selection.onValueChanged += () =>
        {
            Screen.SetResolution(resolutions[selection.Index].width, resolutions[selection.Index].height, Screen.fullScreen, resolutions[selection.Index].refreshRate);
        };
    }
}
