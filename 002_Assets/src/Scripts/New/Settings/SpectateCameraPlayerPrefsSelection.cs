/*
 * Loads the saved spectate camera choice into Settings, shows it on the sibling enum selection,
 * and saves every later choice back under the same key. The selection's Awake is called by hand
 * first so that it is ready before its value is set.
 */
using UnityEngine;

[RequireComponent(typeof(UI_EnumSelection))]
public class SpectateCameraPlayerPrefsSelection : MonoBehaviour
{
    // The camera used when spectating: SmoothFlyCamera or RTSCamera
    public enum SpectateCameraType
    {
        Free_Camera,
        RTS_Camera
    }

    private UI_EnumSelection enumSelection;

    private void Start()
    {
        enumSelection = gameObject.GetComponent<UI_EnumSelection>();

        enumSelection.Awake();

        // The current setting is the default when nothing is saved.
        Settings.spectateCameraType = (SpectateCameraType)PlayerPrefs.GetInt("SpectateCameraType", (int)Settings.spectateCameraType);

        enumSelection.SetDisplayValue(Settings.spectateCameraType.ToString(), false);

        enumSelection.Selection.onValueChanged += () => {
            Settings.spectateCameraType = enumSelection.GetEnumValue<SpectateCameraType>();
            PlayerPrefs.SetInt("SpectateCameraType", (int)Settings.spectateCameraType);
        };
    }
}
