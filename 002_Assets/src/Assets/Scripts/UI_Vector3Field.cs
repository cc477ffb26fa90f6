/*
 * Edits a Vector3 through three InputFields. An edit in any field raises onValueChanged with the
 * whole vector, re-parsed from all three texts. Reading Value parses the texts with "." as the
 * decimal point, and setting Value writes them back in the same form.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_Vector3Field : MonoBehaviour
{
    public InputField xInputField;
    public InputField yInputField;
    public InputField zInputField;

    public Vector3 Value
    {
        get
        {
            return GetValue();
        }
        set
        {
            SetValue(value);
        }
    }

    public delegate void ValueChanged(Vector3 newValue);
    public event ValueChanged onValueChanged;
    
    void Awake()
    {
        // The changed string is ignored, since GetValue reads all three fields again.
        xInputField.onValueChanged.AddListener((a) => {InvokeOnValueChanged();});
        yInputField.onValueChanged.AddListener((a) => {InvokeOnValueChanged();});
        zInputField.onValueChanged.AddListener((a) => {InvokeOnValueChanged();});  
    }

    private Vector3 GetValue()
    {
        Vector3 value = new Vector3();

        float xValue = 0;
        float yValue = 0;
        float zValue = 0;

        // Only a leading sign and "." as the decimal point are accepted, so "-2.5" gives -2.5,
        // while "1,5", "1e3", empty or partial text fail and leave the component at 0.
        float.TryParse(xInputField.text,System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, new System.Globalization.NumberFormatInfo(){NumberDecimalSeparator = "."} ,out xValue);
        float.TryParse(yInputField.text,System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, new System.Globalization.NumberFormatInfo(){NumberDecimalSeparator = "."} ,out yValue);
        float.TryParse(zInputField.text,System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, new System.Globalization.NumberFormatInfo(){NumberDecimalSeparator = "."} ,out zValue);

        value.x = xValue;
        value.y = yValue;
        value.z = zValue;

        return value;
    }

    private void SetValue(Vector3 value)
    {
        // ToString follows the current culture, which may write a comma, so "1,5" becomes "1.5"
        // and GetValue can parse it back.
        xInputField.text = value.x.ToString().Replace(",",".");
        yInputField.text = value.y.ToString().Replace(",",".");
        zInputField.text = value.z.ToString().Replace(",",".");
    }

    private void InvokeOnValueChanged()
    {
        if(onValueChanged != null)
            onValueChanged(GetValue());
    }

}
