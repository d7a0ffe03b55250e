/*
 * Attribute naming another variable plus a bool or int value to compare it against, picked by
 * which constructor builds it.
 */
using UnityEngine;


public class VariableToggle : PropertyAttribute
{
    // The name of the bool variable to check
    public readonly string variableName;

    public readonly bool hideByBool;
    public readonly bool hideByInt;

    public readonly bool hideBool;
    public readonly int hideInt;

    public VariableToggle(string varName, bool state)
    {
        variableName = varName;
        hideBool = state;
        // Only one of hideByBool and hideByInt is true per instance.
        hideByBool = true;
    }

    public VariableToggle(string varName, int val)
    {
        variableName = varName;
        hideInt = val;
        hideByInt = true;
    }
}
