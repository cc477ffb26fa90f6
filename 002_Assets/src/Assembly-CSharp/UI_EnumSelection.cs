/*
 * Awake runs only once, guarded by init, and every other method calls it first, so they work
 * before Unity's own Awake. It finds the enum by name and shows its names with underscores as
 * spaces. It starts on startValue, or on the first value if that name is missing. A selection
 * index maps back to the raw name, and Enum.Parse turns that name into the value.
 */
using System;
using UnityEngine;

// Fills the UI_Selection on the same object with the values of an enum and reads the selected value back.
[RequireComponent(typeof(UI_Selection))]
public class UI_EnumSelection : MonoBehaviour
{
    [Header("The name of the enum, which should be displayed")]
    public string targetEnum;
    [Header("The name of the start value of the selected enum")]
    public string startValue;

    public UI_Selection selection;

    private string[] names;
    private bool init;

    public UI_Selection Selection
    {
        get
        {
            if (selection == null)
                selection = gameObject.GetComponent<UI_Selection>();
            return selection;
        }
    }

    public void Awake()
    {
        if (init)
            return;
        init = true;

        // Type.GetType with a name that is not assembly-qualified only searches the calling
        // assembly and the core library.
        names = Enum.GetNames(Type.GetType(targetEnum));
        string[] displayNames = new string[names.Length];
        for (int i = 0; i < names.Length; i++)
            displayNames[i] = names[i].Replace("_", " ");
        Selection.SetData(displayNames, Math.Max(0, Array.IndexOf(names, startValue)));
    }

    public TEnum GetEnumValue<TEnum>()
    {
        Awake();
        return (TEnum)Enum.Parse(typeof(TEnum), names[Selection.Index]);
    }

    public void SetDisplayValue(string valueName, bool invokeEvent)
    {
        Awake();
        int index = Array.IndexOf(names, valueName);
        if (index == -1)
        {
            Debug.LogWarning("The enum \"" + targetEnum + "\" doesn't contain the value \"" + valueName + "\"");
            return;
        }
        // invokeEvent chooses whether changing the index raises the selection's change event.
        if (invokeEvent)
            Selection.Index = index;
        else
            Selection.SetIndexWithoutEvent(index);
    }
}
