/*
 * Declares a component whose Start and Update methods are both empty.
 */
using UnityEngine;

public class CamController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
