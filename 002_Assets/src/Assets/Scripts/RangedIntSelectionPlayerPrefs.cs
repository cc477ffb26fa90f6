/*
 * Keeps a UI_RangedIntSelection, a PlayerPrefs int key and a public static int field of Settings,
 * found by name through reflection, in step. A missing key is first seeded from the Settings
 * field. After that the selection loads from the key, and each change is written to both the key
 * and the field.
 */
using UnityEngine;

public class RangedIntSelectionPlayerPrefs : MonoBehaviour {

    private UI_RangedIntSelection selection;
    public string playerPrefsValue;
    public string settingsVariableName;

    // Use this for initialization
    void Start () {
        selection = gameObject.GetComponent<UI_RangedIntSelection>();
        if(!PlayerPrefs.HasKey(playerPrefsValue))
        {
            PlayerPrefs.SetInt(playerPrefsValue, (int)typeof(Settings).GetField(settingsVariableName).GetValue(null));
        }
        {
            selection.SetIndexFromInt(PlayerPrefs.GetInt(playerPrefsValue));
        }
        selection.onValueChanged += () =>
        {
            PlayerPrefs.SetInt(playerPrefsValue, selection.Value);
            typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Value);
        };
        typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Value);
    }
}
