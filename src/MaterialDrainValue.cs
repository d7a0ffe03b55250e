/*
 * Makes an object drainable. gScale runs from 0 (full colour) to 1 (drained) and is written to the
 * "_Grayscale" float of each of its materials. DrainColor drains one frame's worth into the
 * player's gainedEnergy; GetEnergy hands that over to the player's build energy.
 */
using UnityEngine;

public class MaterialDrainValue : MonoBehaviour {
  public float gScale;

  public bool DrainColor(PlayerBase player) {
    // The drain speeds up the longer it runs, as in MagicPowers.
    player.drainSpeed += 0.5f * Time.deltaTime;
    float before = gScale;
    gScale = Mathf.Min(gScale + player.drainSpeed * Time.deltaTime, 1);
    player.gainedEnergy += gScale - before;
    foreach (Material material in GetComponent<MeshRenderer>().materials) material.SetFloat("_Grayscale", gScale);
    return gScale < 1;
  }

  public void GetEnergy(PlayerBase player) {
    float gained = player.gainedEnergy;
    player.buildEnergy += gained;
    Material material = GetComponent<MeshRenderer>().material;
    Energy energy = player.buildEnergies.Find(e => e.material == material);
    if (energy != null) energy.AddEnergy(gained);
    else player.buildEnergies.Add(new Energy(material, gained));
    player.gainedEnergy = 0;
  }
}
