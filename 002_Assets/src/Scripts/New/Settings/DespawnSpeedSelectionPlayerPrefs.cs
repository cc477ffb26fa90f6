/*
 * Restores the despawn speed from PlayerPrefs into a UI_EnumSelection and pushes it to Settings
 * and DespawnData, then saves every later change. Awake is called first so the selection's values
 * exist before one is shown.
 */
using UnityEngine;

[RequireComponent(typeof(UI_EnumSelection))]
public class DespawnSpeedSelectionPlayerPrefs : MonoBehaviour
{
    private UI_EnumSelection enumSelection;

    private void Start()
    {
        enumSelection = gameObject.GetComponent<UI_EnumSelection>();

        enumSelection.Awake();

        Settings.despawnSpeed = (DespawnData.DespawnSpeed)PlayerPrefs.GetInt("DespawnSpeed", (int)Settings.despawnSpeed);

        enumSelection.SetDisplayValue(Settings.despawnSpeed.ToString(), false);
        DespawnData.SetCurrentDespawnSpeed(enumSelection.GetEnumValue<DespawnData.DespawnSpeed>());

        // Subscribed after the restore, so the initial display does not run this handler.
        enumSelection.Selection.onValueChanged += () => {
            DespawnData.SetCurrentDespawnSpeed(enumSelection.GetEnumValue<DespawnData.DespawnSpeed>());
            Settings.despawnSpeed = enumSelection.GetEnumValue<DespawnData.DespawnSpeed>();
            // The enum is saved as its int value under the same key that DespawnDataDropdown uses.
            PlayerPrefs.SetInt("DespawnSpeed", (int)Settings.despawnSpeed);
        };
    }
}
