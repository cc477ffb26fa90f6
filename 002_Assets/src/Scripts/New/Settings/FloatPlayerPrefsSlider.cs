/*
 * Keeps a Slider, a PlayerPrefs float and a static field of Settings in sync. On first run the
 * slider's value is stored. Otherwise the stored value is restored.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class FloatPlayerPrefsSlider : MonoBehaviour
{
    public string playerPrefsValue, settingsVariableName;

    private void Start()
    {
        gameObject.GetComponent<Slider>().onValueChanged.AddListener(sliderValueChanged);

        if (!PlayerPrefs.HasKey(playerPrefsValue))
            PlayerPrefs.SetFloat(playerPrefsValue, gameObject.GetComponent<Slider>().value);
        else
        {
            // Slider clamps to its range and raises onValueChanged when the value changes. A
            // stored 1.5 with max 1 becomes 1, and the listener then saves 1.
            gameObject.GetComponent<Slider>().value = PlayerPrefs.GetFloat(playerPrefsValue);

            typeof(Settings).GetField(settingsVariableName).SetValue(null, gameObject.GetComponent<Slider>().value);
        }
    }

    private void sliderValueChanged(float value)
    {
        PlayerPrefs.SetFloat(playerPrefsValue, value);

        // The value is read back from the slider, which matches the argument it passes.
        typeof(Settings).GetField(settingsVariableName).SetValue(null, gameObject.GetComponent<Slider>().value);
    }
}
