/*
 * The scene's pool of looks that PlayerRandomizer and BuildWandRandomizer pick from: skin textures,
 * hair styles and hair colours for players, and textures for build wands.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameGenerator : MonoBehaviour {
  public Generator generator;
}

[System.Serializable]
public class Generator {
  public List<Texture> playerTextures;
  public List<GameObject> hairStyles;
  public List<Material> hairColors;
  public List<Texture> builderWandTextures;
}
