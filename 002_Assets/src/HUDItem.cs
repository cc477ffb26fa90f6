/*
 * Holds an icon image and a text label for a HUD entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDItem : MonoBehaviour
{
    public Image iconImage;

    public Text text;
}
