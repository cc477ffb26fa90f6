/*
 * Unity property attribute that stores one field name, set in the constructor and exposed
 * read-only through VariableName.
 */
using UnityEngine;

public class DrawIfFalseAttribute : PropertyAttribute
{
    private string variableName;

    public string VariableName
    {
        get
        {
            return variableName;
        }
    }

    public DrawIfFalseAttribute(string variableName)
    {
        this.variableName = variableName;
    }
}
