/*
 * Base for switchable attachments. isOn starts true, and SwitchOnoff calls the virtual TurnOn or
 * TurnOff, so subclass overrides run whenever the state is toggled.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponModification : Attachment {

    public bool IsOn
    {
        get 
        { 
            return isOn; 
        }
    }

    protected bool isOn = true;

    public virtual void TurnOn()
    {
        isOn = true;

    }

    public virtual void TurnOff()
    {
        isOn = false;
    }

    /// <summary>
    /// Toggles from the stored state without checking whether the subclass's light or effect
    /// already matches it.
    /// </summary>
    public void SwitchOnoff()
    {
        if (isOn)
        {
            TurnOff();
        }
        else if(!isOn)
        {
            TurnOn();
        }
    }
}
