/*
 * Button group with a single selection. Start routes each button's onClick to OnSelectionChanged,
 * which records the index, fires onValueChanged if the index changed, and restores each Image's
 * color captured in Awake. It then highlights the selected button. With allowTurnOff, clicking the
 * selected button clears the selection to -1. Otherwise Start selects the first button unless
 * dontAutoSet is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Button group with toggle functionality.
/// </summary>
public class ToggleButtonSwitch : MonoBehaviour
{
    public delegate void ValueChanged();

    public bool allowTurnOff;
    public Color selectedColor;
    public Button[] buttons;
    private bool interactable;
    private Color[] defaultColor;

    [Space]
    public bool dontAutoSet;

    private bool init;

    /// <summary>
    /// The getter reports only the last value set, starting false, and never reads the buttons' own
    /// state.
    /// </summary>
    public bool Interactable
    {
        get { return interactable; }
        set
        {
            interactable = value;
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (interactable)
                    {
                        buttons[i].interactable = true;
                    }
                    else
                    {
                        buttons[i].interactable = false;
                    }
                }
            }
        }
    }

    private int selectedIndex = -1;
    private int lastIndex = -1;

    public int SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
        set
        {
            // Out-of-range values are ignored. Valid ones take the click path, so with
            // allowTurnOff, setting the current index deselects it.
            if (value >= 0 && value < buttons.Length)
            {
                OnSelectionChanged(buttons[value]);
            }
        }
    }

    public int LastIndex
    {
        get { return lastIndex; }
    }

    public event ValueChanged onValueChanged;

    public Button SelectedButton
    {
        get
        {
            if (selectedIndex == -1)
            {
                return null;
            }
            return buttons[selectedIndex];
        }
    }

    private void Awake()
    {
        if (init)
        {
            return;
        }
        init = true;
        if (buttons == null)
        {
            return;
        }
        defaultColor = new Color[buttons.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            // Colors are captured once, under the init guard, so repaints can restore them. Every
            // button needs an Image.
            defaultColor[i] = buttons[i].GetComponent<Image>().color;
        }
    }

    private void Start()
    {
        if (buttons == null)
        {
            return;
        }
        for (int i = 0; i < buttons.Length; i++)
        {
            var button = buttons[i];
            // Copying the button into a local gives each listener its own button instead of the
            // shared loop index.
            buttons[i].onClick.AddListener(() => OnSelectionChanged(button));
        }
        if (!dontAutoSet && !allowTurnOff)
        {
            OnSelectionChanged(buttons[0]);
        }
    }

    /// <summary>
    /// Changes the currently selected item.
    /// </summary>
    private void OnSelectionChanged(Button clicked)
    {
        if (defaultColor == null)
        {
            // Covers selection requested before Awake has run, for example through SelectedIndex.
            Awake();
        }

        int oldIndex = selectedIndex;

        // A button outside the array yields -1, which clears the selection.
        selectedIndex = Array.IndexOf(buttons, clicked);

        if (allowTurnOff && oldIndex == selectedIndex)
        {
            selectedIndex = -1;
        }

        // Listeners run before the repaint and the lastIndex update, so LastIndex still holds the
        // older value during the event. Selecting 2 and then 0 leaves LastIndex at 2 afterward.
        if (selectedIndex != oldIndex && onValueChanged != null)
        {
            onValueChanged();
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].GetComponent<Image>().color = defaultColor[i];
        }
        if (selectedIndex != -1)
        {
            if (buttons[selectedIndex].GetComponent<ToggleButtonColor>() != null)
                buttons[selectedIndex].GetComponent<Image>().color = buttons[selectedIndex].GetComponent<ToggleButtonColor>().highlightedColor;
            else
                buttons[selectedIndex].GetComponent<Image>().color = selectedColor;
        }

        if (oldIndex != selectedIndex)
        {
            lastIndex = oldIndex;
        }
    }

    //Makes all buttons interactable again, then disables the buttons at the given indices (index 0 is never disabled).
    public void deactivateButtons(int[] index)
    {
        activateAllButtons();

        for (int i = 0; i < index.Length; i++)
        {
            // If a listed index is currently selected, the selection moves to 0 through
            // SelectedIndex, which fires onValueChanged.
            if ((index[i] != 0) && (selectedIndex == index[i]))
                SelectedIndex = 0;

            // Index 0, negative and out-of-range entries stay enabled.
            if (index[i] > 0 && index[i] < buttons.Length)
                buttons[index[i]].interactable = false;
        }
    }

    public void activateAllButtons()
    {
        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].interactable = true;
        }

    }


    public void RemoveAllOnValueChangedListeners()
    {
        if (onValueChanged != null)
        {
            // GetInvocationList returns a snapshot, so removing handlers during the loop does not
            // affect the iteration.
            foreach (Delegate d in onValueChanged.GetInvocationList())
            {
                onValueChanged -= (ValueChanged)d;
            }
        }
    }
}
