/*
 * Holds a material and an energy amount that AddEnergy increases.
 */
using UnityEngine;

[System.Serializable]
public class Energy {
	public Material material;
	public float amount;

	public Energy (Material mat, float val) {
		material = mat;
		amount = val;
	}

	public void AddEnergy (float val) {
		amount = amount + val;
	}
}
