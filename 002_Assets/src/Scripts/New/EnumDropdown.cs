/*
 * Fills the required Dropdown with the value names of an enum found by its type name, showing
 * underscores as spaces, and maps the selection back to an enum value. Awake builds the options
 * once and preselects startValue. Other components may call Awake early, and the init flag stops
 * the engine's later call from rebuilding the options. GetEnumValue turns the shown text back into
 * a name by replacing spaces with underscores, so "Very_Fast" shows as "Very Fast" and parses back
 * to Very_Fast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Dropdown))]
public class EnumDropdown : MonoBehaviour
{
    [Header("The name of the enum, which should be displayed")]
    public string targetEnum;
    [Header("The name of the start value of the selected enum")]
    public string startValue;

    public Dropdown dropdown;
    bool init = false;

    public Dropdown Dropdown
    {
        get
        {
            if(dropdown == null)
            {
                dropdown = gameObject.GetComponent<Dropdown>();
            }

            return dropdown;
        }
    }

    public void Awake()
    {
        if (init)
            return;

        init = true;

        dropdown = gameObject.GetComponent<Dropdown>();

        Type enumType = getEnumType();

        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        foreach (var value in Enum.GetValues(enumType))
        {
            options.Add(new Dropdown.OptionData(value.ToString().Replace("_", " ")));
        }

        dropdown.options = options;

        setValueFromString(startValue);
    }

    private Type getEnumType()
    {
        // Without an assembly qualifier, Type.GetType only resolves types in the calling assembly
        // or mscorlib; a null result makes Enum.GetValues in Awake throw.
        return Type.GetType(targetEnum);
    }

    private void setValueFromString(string optionName)
    {
        if (!string.IsNullOrEmpty(optionName))
        {
            optionName = optionName.Replace("_", " ");

            for (int i = 0; i < gameObject.GetComponent<Dropdown>().options.Count; i++)
            {
                if (dropdown.options[i].text == optionName)
                {
                    dropdown.value = i;
                    break;
                }
                else if (i == gameObject.GetComponent<Dropdown>().options.Count - 1)
                {
                    Debug.LogWarning("The enum \"" + targetEnum + "\" doesn't contain the value \"" + optionName + "\"");
                }
            }
        }
    }

    public TEnum GetEnumValue<TEnum>()
    {
        string enumString = dropdown.options[gameObject.GetComponent<Dropdown>().value].text.Replace(" ", "_");

        foreach (var value in Enum.GetValues(getEnumType()))
        {
            if (value.ToString() == enumString)
            {
                // The value is parsed by name into TEnum, so TEnum only needs a member with the
                // same name.
                return (TEnum)Enum.Parse(typeof(TEnum), value.ToString());
            }
        }
        // This line is reached only when no name matches, and Enum.Parse then throws unless TEnum
        // has that name.
        return (TEnum)Enum.Parse(typeof(TEnum), enumString);
    }

    public void SetDisplayValue(string optionName)
    {
        setValueFromString(optionName);
    }
}
