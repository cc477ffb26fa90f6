/*
 * Keeps a UI_PercentageSelection, a PlayerPrefs float and a static field of Settings in sync. On
 * first run the current value is stored. Otherwise the stored float is mapped back to an index.
 */
using UnityEngine;

public class FloatPlayerPrefsSelection : MonoBehaviour
{
    public string playerPrefsValue, settingsVariableName;

    UI_PercentageSelection selection;

    private void Start()
    {
        selection = gameObject.GetComponent<UI_PercentageSelection>();
        selection.invokeEventsIfHolding = true;

        selection.onValueChanged += () => 
        {
            PlayerPrefs.SetFloat(playerPrefsValue, selection.Value);

            typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Value);
        };
            

        // The handler is already subscribed, so any change event raised by SetIndexFromFloat also
        // saves and applies.
        if (!PlayerPrefs.HasKey(playerPrefsValue))
            PlayerPrefs.SetFloat(playerPrefsValue, selection.Value);
        else
        {
            // Settings receives selection.Value after the index is set, not the raw stored float.
            selection.SetIndexFromFloat(PlayerPrefs.GetFloat(playerPrefsValue));

            typeof(Settings).GetField(settingsVariableName).SetValue(null, selection.Value);
        }
    }
}
