/*
 * Keeps a Toggle, a PlayerPrefs int (0 or 1) and a static bool field of Settings in sync. On first
 * run the toggle's state becomes the stored default. Otherwise the stored value is restored.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class BooleanPlayerPrefsToggle : MonoBehaviour
{

    public string playerPrefsValue, settingsVariableName;

    private void Start()
    {
        gameObject.GetComponent<Toggle>().onValueChanged.AddListener(toggleValueChanged);

        if (!PlayerPrefs.HasKey(playerPrefsValue))
            PlayerPrefs.SetInt(playerPrefsValue, Convert.ToInt32(gameObject.GetComponent<Toggle>().isOn));
        else
        {
            // The listener is already registered, so a restored value that differs from isOn also
            // raises onValueChanged. Any nonzero int reads as true.
            gameObject.GetComponent<Toggle>().isOn = Convert.ToBoolean(PlayerPrefs.GetInt(playerPrefsValue));

            typeof(Settings).GetField(settingsVariableName).SetValue(null, gameObject.GetComponent<Toggle>().isOn);
        }
    }

    private void toggleValueChanged(bool isOn)
    {
        PlayerPrefs.SetInt(playerPrefsValue, Convert.ToInt32(isOn));

        // settingsVariableName must name a public static field of Settings, or GetField returns
        // null.
        typeof(Settings).GetField(settingsVariableName).SetValue(null, gameObject.GetComponent<Toggle>().isOn);
    }
}
