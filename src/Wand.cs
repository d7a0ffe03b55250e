/*
 * Serializable data for one wand: look, type, rarity, aura colors and transforms, damage range,
 * and casting costs and rates. WandScript fills baseDamage, maxDamage, spellNum, iconColor and the
 * aura transforms itself when validated in the editor, and keeps damage between the floor and the
 * ceiling.
 */
using UnityEngine;

[System.Serializable]
public class Wand {
  public Color iconColor;
  public WandType type;
  public WandSubType subType;
  public Rarity rarity;

  public int range;
  public int spellNum;


  public Color aura1Color;
  public Color aura2Color;
  public Color aura3Color;
  public Color spellColor;

  [HideInInspector]
  public Transform aura1;
  [HideInInspector]
  public Transform aura2;
  [HideInInspector]
  public Transform aura3;

  public float baseDamage;
  public float damage;
  public float maxDamage;


  public float castCost;
  public float castRate;
  public float chargeCost;
  public float chargeRate;
}

public enum WandType { Beam, Scatter, Orb, Burst }

public enum WandSubType { Manual, Auto, Charged }

public enum Rarity { Common, Normal, Unique, Super }
