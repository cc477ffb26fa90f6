/*
 * Shows a skill-level label for a slider's value and keeps the label in step as the slider moves.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillSlider : MonoBehaviour
{
    Slider slider;
    public Text descriptionText;

    private void Awake()
    {
        slider = gameObject.GetComponent<Slider>();
        slider.onValueChanged.AddListener(SliderChanged);
        // Called once by hand so the label matches the starting value before any change.
        SliderChanged(slider.value);
    }

    void SliderChanged(float value)
    {
        // Each band includes its upper bound: 0.2 reads Beginner, 0.5 Default and 1.0 Pro.
        if (value <= 0.2f)
        {
            // Beginner
            descriptionText.text = "Beginner";
        }
        else if (value <= 0.4f)
        {
            // Amateur
            descriptionText.text = "Amateur";
        }
        else if (value <= 0.6f)
        {
            // Default
            descriptionText.text = "Default";
        }
        else if (value <= 0.8f)
        {
            // Expert
            descriptionText.text = "Expert";
        }
        else if (value <= 1.0f)
        {
            // Pro
            descriptionText.text = "Pro";
        }
        else
        {
            // Elite
            descriptionText.text = "Elite";
            // Any value above 1.0 snaps to 1.2. The check ends the re-entry that this assignment
            // causes through the listener.
            if (slider.value != 1.2f) slider.value = 1.2f;
        }
    }
}
