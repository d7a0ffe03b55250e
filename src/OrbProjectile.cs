/*
 * Tumbles the orb each frame by random whole-degree turns, 0 to 359, per axis.
 */
using UnityEngine;

public class OrbProjectile : Projectile {

	void Update () {
		float rX = Random.Range(0, 360);
		float rY = Random.Range(0, 360);
		float rZ = Random.Range(0, 360);
		transform.Rotate(new Vector3(rX, rY, rZ));
	}
}
