/*
 * Marker attribute with no data; its presence on a field is the whole signal.
 */
using UnityEngine;

public class ReadOnly : PropertyAttribute
{ }
