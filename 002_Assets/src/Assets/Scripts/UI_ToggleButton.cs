/*
 * Turns a Button into an on/off toggle. Each click flips the state, raises onValueChanged and
 * recolors the Image, and it can rewrite a TextTooltip to name the action a click would take.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;

[RequireComponent(typeof(Button))]
public class UI_ToggleButton : MonoBehaviour
{
    public Color defaultColor;
    public Color selectedColor;

    [SerializeField]
    private bool isOn;

    public bool IsOn 
    {
        get => isOn;
        // The event fires only on a real change, but the colors are redrawn on every set.
        set
        {
            bool changed = isOn != value;
            isOn = value;
            if (changed)
                onValueChanged?.Invoke();
            Draw();
        }
    }

    public bool interactable
    {
        get 
        {
            return button.interactable;
        }
        set 
        {
            button.interactable = value;
        }
    }

    public UnityEvent onValueChanged = new UnityEvent();

    public bool changeTextTooltip;
    [DrawIfTrue("changeTextTooltip")]
    [Tooltip("Enable/Disable \"tooltipText\"")]
    public string tooltipText;

    Button button;
    Image image;
    TextTooltip textTooltip;
    bool init;

    /// <summary>
    /// Draw calls Awake, so this guard makes setup run once even when IsOn is set before Unity has
    /// called Awake.
    /// </summary>
    void Awake() 
    {
        if(init)
        {
            return;
        }
        init = true;
        button = gameObject.GetComponent<Button>();
        image = gameObject.GetComponent<Image>();
        textTooltip = gameObject.GetComponent<TextTooltip>();

        // A click always flips the state, so the event fires on every click.
        button.onClick.AddListener(() => 
        {
            isOn = !isOn;
            onValueChanged?.Invoke();
            Draw();
        });
        Draw();
    }

    private void Draw()
    {
        Awake();
        if(IsOn)
        {
            image.color = selectedColor;
        }else
        {
            image.color = defaultColor;
        }
        if(changeTextTooltip && textTooltip != null)
        {
            // Off shows "Enable " plus tooltipText and on shows "Disable ", describing what the
            // next click does.
            textTooltip.text = (!IsOn ? "Enable " : "Disable ") + tooltipText;
        }
    }
    
    /// <summary>
    /// Updates state and looks without raising onValueChanged.
    /// </summary>
    public void SetIsOnWithoutEvent(bool value)
    {
        isOn = value;
        Draw();
    }
}
