/*
 * Keeps a two-option UI_Selection, a PlayerPrefs int and a static bool field of Settings in sync,
 * with index 1 meaning true. On first run the current index is stored as the default. Otherwise
 * the stored index is restored and written into Settings by reflection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UI_Selection))]
public class BooleanPlayerPrefsSelection : MonoBehaviour
{
    public string playerPrefsValue, settingsVariableName;

    UI_Selection selection;

    private void Start()
    {
        selection = gameObject.GetComponent<UI_Selection>();

        selection.onValueChanged += SelectionValueChanged;

        if (!PlayerPrefs.HasKey(playerPrefsValue))
            PlayerPrefs.SetInt(playerPrefsValue, Convert.ToInt32(selection.Index == 1));
        else
        {
            selection.Index = PlayerPrefs.GetInt(playerPrefsValue);

            // GetField returns null unless settingsVariableName names a public static field of
            // Settings, and SetValue would then throw.
            typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Index == 1);
        }
    }

    private void SelectionValueChanged()
    {
        // Any index other than 1 is stored as 0 and read as false.
        PlayerPrefs.SetInt(playerPrefsValue, Convert.ToInt32(selection.Index == 1));

        typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Index == 1);
    }
}
