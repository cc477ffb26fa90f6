/*
 * When this sits on the selected button, ToggleButtonSwitch paints highlightedColor instead of its
 * own selectedColor.
 */
using UnityEngine;

public class ToggleButtonColor : MonoBehaviour
{
    public Color highlightedColor = Color.white;
};
