/*
 * Hides or shows direct children in the Hierarchy window, following the hidden flag, each time an
 * inspector value changes.
 */
using UnityEngine;

public class HideChildGameObjects : MonoBehaviour
{
    public bool hidden = true;

    void OnValidate()
    { HideYoKids(); }

    void HideYoKids()
    {
        if (hidden)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                // The assignment replaces any other hide flags the child had.
                transform.GetChild(i).hideFlags = HideFlags.HideInHierarchy;
            }
        }
        else
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).hideFlags = HideFlags.None;
            }
        }
    }
}
