// The prefabs the engine would load from the project's asset files, built in code. Art is blank
// placeholders: plain materials and textures.
using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the template objects that Build makes once. Scenes.Game copies their references into each
/// game scene's StartMatch and Generator, so every scene spawns from the same templates.
/// </summary>
public class Prefabs {
  public GameObject player, wandModel, orb, beam, scatter, burst;
  public GameObject[] wands, hairStyles;
  public Texture[] skins, builderTextures;
  public Material[] hairColors;

  /// <summary>Makes an object, under a parent if given, with the components of the given types.</summary>
  public static GameObject Make(string name, Transform parent, params Type[] components) {
    var go = new GameObject(name, components);
    // Passing false keeps the child's local transform as set, so any localPosition assigned after
    // Make is an offset from the parent.
    if (parent) go.transform.SetParent(parent, false);
    return go;
  }

  /// <summary>
  /// Each call returns a new material on the Standard shader, so no two objects given a Plain
  /// material share one.
  /// </summary>
  public static Material Plain(string name) => new(Shader.Find("Standard")) { name = name };

  /// <summary>Builds every prefab outside any scene and registers the networked ones by their
  /// resource names ("player", "Wands/...").</summary>
  public static Prefabs Build() {
    Scene active = SceneManager.GetActiveScene();
    // No scene is active while the templates are made, so they sit outside the game scenes and
    // searches such as FindObjectsOfType in Program do not count them. The saved scene is made
    // active again before returning.
    SceneManager.SetActiveScene(null);
    var p = new Prefabs {
      skins = new[] { new Texture { name = "skin 1" }, new Texture { name = "skin 2" }, new Texture { name = "skin 3" } },
      builderTextures = new[] { new Texture { name = "build wand 1" }, new Texture { name = "build wand 2" } },
      hairColors = new[] { Plain("black hair"), Plain("red hair"), Plain("blond hair") },
    };
    // The long style keeps its renderer on a child and the short one keeps it on its root, so the
    // two styles differ in layout.
    var hairA = Make("Hair Long", null);
    Make("Strands", hairA.transform, typeof(SkinnedMeshRenderer));
    p.hairStyles = new[] { hairA, Make("Hair Short", null, typeof(MeshRenderer)) };
    p.orb = Spell("Orb", typeof(OrbProjectile));
    p.beam = Spell("Beam", typeof(BeamProjectile));
    p.scatter = Spell("Scatter", typeof(ScatterProjectile));
    p.burst = Spell("Burst", typeof(BurstProjectile));
    // wandModel is set before the wands are built because Wand copies it into each WandScript.
    p.wandModel = Make("Wand Model", null, typeof(MeshRenderer));
    p.wands = new[] {
      p.Wand("Orb Wand", WandType.Orb, Rarity.Super), p.Wand("Beam Wand", WandType.Beam, Rarity.Unique),
      p.Wand("Scatter Wand", WandType.Scatter, Rarity.Common), p.Wand("Burst Wand", WandType.Burst, Rarity.Normal),
    };
    // Player reads orb, beam, scatter and burst, so it has to run after the spells above.
    p.player = p.Player();
    // Spawn looks prefabs up by these keys, so a wand spawns as, for example, "Wands/Orb Wand". A
    // name that is not registered here throws when it is looked up.
    PhotonNetwork.prefabs["player"] = p.player;
    foreach (var wand in p.wands) PhotonNetwork.prefabs["Wands/" + wand.name] = wand;
    SceneManager.SetActiveScene(active);
    return p;
  }

  static GameObject Spell(string name, Type projectile) {
    var spell = Make(name, null, typeof(Rigidbody), typeof(SphereCollider), projectile);
    // Program counts this tag with FindGameObjectsWithTag to report cast projectiles. With gravity
    // off and a trigger collider, the projectile neither falls nor bounces off what it touches.
    spell.tag = "Projectile";
    spell.GetComponent<Rigidbody>().useGravity = false;
    spell.GetComponent<SphereCollider>().isTrigger = true;
    spell.GetComponent<SphereCollider>().radius = 0.3f;
    return spell;
  }

  GameObject Wand(string name, WandType type, Rarity rarity) {
    // Every wand gets its own material named after it, plus three aura particle systems placed 0.5
    // forward on local z.
    var wand = Make(name, null, typeof(MeshRenderer), typeof(SphereCollider), typeof(Rigidbody), typeof(PhotonView), typeof(WandScript));
    wand.GetComponent<MeshRenderer>().material = Plain(name);
    wand.GetComponent<SphereCollider>().isTrigger = true;
    wand.GetComponent<SphereCollider>().radius = 1.5f;
    wand.GetComponent<Rigidbody>().mass = 50;
    for (int i = 1; i <= 3; i++) Make("Aura " + i, wand.transform, typeof(ParticleSystem)).transform.localPosition = new Vector3(0, 0, 0.5f);
    var script = wand.GetComponent<WandScript>();
    script.wandPrefab = wandModel;
    // Type, rarity and colour are set before the OnValidate message below, so that message runs
    // with them in place.
    script.wand.type = type;
    script.wand.rarity = rarity;
    script.wand.aura1Color = new Color(1, 0.5f, 0);
    // As the editor does when the inspector changes.
    wand.SendMessage("OnValidate");
    return wand;
  }

  GameObject Player() {
    var go = Make("player", null, typeof(CharacterController), typeof(Animator), typeof(PhotonView), typeof(PhotonTransformView), typeof(PlayerBase), typeof(PlayerRandomizer));
    // ItemScript.DropItem finds players through the "Player" tag and then matches them by actor
    // number.
    go.tag = "Player";
    // The player controller's animation events.
    go.GetComponent<Animator>().events = new() { ["LeftClick"] = "AnimCast", ["Charged"] = "AnimCast", ["Drain"] = "StopDrain" };
    Transform t = go.transform;
    Make("Body", t, typeof(SkinnedMeshRenderer));
    var head = Make("Head", t).transform;
    head.localPosition = new Vector3(0, 0.8f, 0);
    var neck = Make("Neck", t);
    var right = Make("Right Hand", t).transform;
    right.localPosition = new Vector3(0.4f, 0.2f, 0.3f);
    var left = Make("Left Hand", t).transform;
    left.localPosition = new Vector3(-0.4f, 0.2f, 0.3f);
    // The build wand hangs from the left hand, so it follows that hand's offset of -0.4 on x.
    var buildWand = Make("Build Wand", left, typeof(MeshRenderer), typeof(PhotonView), typeof(BuildWandRandomizer));
    var beamLine = Make("Energy Beam", t, typeof(LineRenderer));
    // The last child is the owner's own view, switched off on other clients' copies.
    Make("Local View", t);
    var pb = go.GetComponent<PlayerBase>();
    (pb.neckPivot, pb.rightHand, pb.leftHand, pb.energyBeam) = (neck, right, left, beamLine.GetComponent<LineRenderer>());
    (pb.orb, pb.beam, pb.scatter, pb.burst) = (orb, beam, scatter, burst);
    (pb.manaRegenVal, pb.refreshRate) = (10, 3);
    go.GetComponent<PlayerRandomizer>().playerHead = head;
    return go;
  }
}
