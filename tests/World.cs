// What the tests share: the example's prefabs and scenes, with a local player placed as
// StartMatch places it, and rooms of clients.
using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class World {
  public static readonly Prefabs P = Prefabs.Build();
  public Scene scene;
  public PlayerBase player;

  /// <summary>An offline game scene whose match start is held back, with the local player standing
  /// on the ground at the given point.</summary>
  public static World Offline(float x = 0, float z = 0) {
    var w = new World { scene = Scenes.Game(P) };
    Object.FindObjectOfType<StartMatch>().enabled = false;
    w.player = Object.Instantiate(P.player, new Vector3(x, 1, z), Quaternion.identity).GetComponent<PlayerBase>();
    w.Frames(2);
    return w;
  }

  /// <summary>Clients joined to one room, each with its game scene and its own player spawned
  /// through the network, 10 apart along z.</summary>
  public static World[] Room(int clients) {
    var room = new Room();
    var worlds = Enumerable.Range(0, clients).Select(_ => new World { scene = Scenes.Game(P) }).ToArray();
    foreach (var w in worlds) {
      w.Find<StartMatch>().enabled = false;
      room.Join(w.scene);
    }
    for (int i = 0; i < clients; i++)
      worlds[i].player = In(worlds[i].scene, () => PhotonNetwork.Instantiate("player", new Vector3(0, 1, 10 * i), Quaternion.identity)).GetComponent<PlayerBase>();
    Play.Frames(2, worlds.Select(w => w.scene).ToArray());
    return worlds;
  }

  public static T In<T>(Scene scene, Func<T> read) {
    SceneManager.SetActiveScene(scene);
    return read();
  }

  public T In<T>(Func<T> read) => In(scene, read);
  public T Find<T>() where T : Object => In(Object.FindObjectOfType<T>);
  public void Frames(int count) => Play.Frames(count, scene);
  public void Seconds(float seconds) => Play.Seconds(seconds, scene);
  public void Tap(object key) => Play.Tap(scene, key);

  /// <summary>A wand of the example's (0 orb, 1 beam, 2 scatter, 3 burst) lying at the point.</summary>
  public WandScript Wand(int index, float x = 0, float z = 0) =>
    In(() => Object.Instantiate(P.wands[index], new Vector3(x, 0, z), Quaternion.identity)).GetComponent<WandScript>();

  /// <summary>Puts a wand at the player's feet and picks it up with R, in the physics step after the press.</summary>
  public WandScript PickUp(int index) {
    var wand = Wand(index, player.transform.position.x, player.transform.position.z);
    Frames(1);
    Tap(KeyCode.R);
    Frames(1);
    return wand;
  }
}
