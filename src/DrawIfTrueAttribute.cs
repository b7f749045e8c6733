/*
 * Carries the name of another member, stored as given, for a property drawer to read; the
 * attribute draws nothing itself.
 */
using UnityEngine;

public class DrawIfTrueAttribute : PropertyAttribute
{
    string variableName;

    public DrawIfTrueAttribute(string variableName)
    {
        this.variableName = variableName;
    }

    public string VariableName
    {
        get { return variableName; }
    }
}
