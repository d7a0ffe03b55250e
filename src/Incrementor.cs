/*
 * Field attribute carrying the names of two other members plus a rotation flag, for an inspector
 * drawer to read.
 */
using UnityEngine;


[System.AttributeUsage(System.AttributeTargets.Field)]
public class Incrementor : PropertyAttribute
{
    // The name of the bool variable to check
    public readonly string variableName;
    public readonly string floatName;

    public readonly bool isRotation;

    /// <summary>
    /// Not readonly, so it can change after construction.
    /// </summary>
    public int mySelection = 0;

    // Constructor
    public Incrementor(string varName, string floatName, bool isRotation = false)
    {
        variableName = varName;
        this.floatName = floatName;
        this.isRotation = isRotation;
    }
}
