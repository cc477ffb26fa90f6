/*
 * Restores the despawn speed from PlayerPrefs into an EnumDropdown and pushes it to Settings and
 * DespawnData. It then saves every later selection. Awake is called on the EnumDropdown here so
 * its options exist before a value is shown.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(EnumDropdown))]
public class DespawnDataDropdown : MonoBehaviour
{
    private EnumDropdown enumDropdown;

    private void Awake()
    {
        enumDropdown = gameObject.GetComponent<EnumDropdown>();
        enumDropdown.Awake();

        // Reads an int cast to the enum, falling back to the current Settings value when no key is
        // stored.
        Settings.despawnSpeed = (DespawnData.DespawnSpeed)PlayerPrefs.GetInt("DespawnSpeed", (int)Settings.despawnSpeed);
        enumDropdown.SetDisplayValue(Settings.despawnSpeed.ToString());
        // DespawnData gets what the dropdown shows after the lookup, so a stored name that is not
        // in the list leaves the dropdown's previous selection in effect.
        DespawnData.SetCurrentDespawnSpeed(enumDropdown.GetEnumValue<DespawnData.DespawnSpeed>());

        enumDropdown.Dropdown.onValueChanged.AddListener((int a) => 
        {
            DespawnData.SetCurrentDespawnSpeed(enumDropdown.GetEnumValue<DespawnData.DespawnSpeed>());
            Settings.despawnSpeed = enumDropdown.GetEnumValue<DespawnData.DespawnSpeed>();
            PlayerPrefs.SetInt("DespawnSpeed", (int)Settings.despawnSpeed);
        });
    }
}
