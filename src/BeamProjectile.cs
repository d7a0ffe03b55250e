/*
 * A Projectile that spins about its own forward axis at 180 degrees per second, every frame.
 */
using UnityEngine;

public class BeamProjectile : Projectile
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.forward * Time.deltaTime * 180);
    }
}
