/*
 * Component that runs in edit mode but declares no members of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelEdgeGuard : MonoBehaviour
{
    
}
