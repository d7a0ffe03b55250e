/*
 * Tests the match start in game scenes where StartMatch stays enabled: wands scattered on the
 * ground, the map opening for a drop point, the player appearing 150 above the pin or above a
 * random ground point, and, in a room, the master scattering wands for all clients while each
 * client spawns its own player. A last test checks that the random player and build-wand looks
 * agree on every client, late joiners included.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class MatchTests {
  /// <summary>
  /// Unlike World.Offline, StartMatch is left enabled, with its wand count range set to 3..4.
  /// </summary>
  static World Game() {
    var w = new World { scene = Scenes.Game(World.P) };
    var s = w.Find<StartMatch>();
    (s.minWands, s.maxWands) = (3, 4);
    return w;
  }

  /// <summary>
  /// Sorting by view ID makes lists from different clients line up entry by entry.
  /// </summary>
  static PlayerBase[] Players(Scene s) => World.In(s, Object.FindObjectsOfType<PlayerBase>).OrderBy(p => p.photonView.ViewID).ToArray();

  static void Near(Vector3 a, Vector3 b, float d) => Assert.InRange((a - b).magnitude, 0, d);

  /// <summary>
  /// Joins the four random picks (skin texture, hair object name, hair material and build-wand
  /// texture) into one string, so equal strings mean equal looks; the head must hold exactly one
  /// hair child.
  /// </summary>
  static string Look(PlayerBase p) {
    var head = p.GetComponent<PlayerRandomizer>().playerHead;
    Assert.Equal(1, head.childCount);
    var hair = head.GetChild(0).gameObject;
    return string.Join(" ", p.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material.mainTexture.name, hair.name,
      hair.GetComponentInChildren<Renderer>().material.name, p.GetComponentInChildren<BuildWandRandomizer>().GetComponent<MeshRenderer>().material.mainTexture.name);
  }

  [Fact]
  public void MatchStartScattersWandsOpensTheMapAndDropsThePlayerAboveThePin() {
    var w = Game();
    w.Frames(1);
    var wands = w.In(Object.FindObjectsOfType<WandScript>);
    Assert.Equal(4, wands.Length);
    Assert.All(wands, x => Assert.InRange(x.transform.position.y, 2.05f, 2.1f));
    var map = w.Find<MapScript>();
    Assert.True(MapScript.toggleMap && map.mapCamera.enabled);
    // A first click at (-300, 0, 100) and a second at (100, 0, -200) leave the pin at the second
    // point, so a later click moves the pin.
    w.scene.input.mouse = Play.MapPoint(new Vector3(-300, 0, 100));
    w.Tap(0);
    w.Frames(1);
    w.scene.input.mouse = Play.MapPoint(new Vector3(100, 0, -200));
    w.Tap(0);
    Near(new Vector3(100, 0, -200), map.pin.position, 0.01f);
    // After 195 frames there is still no player and the map is open; 3 frames later the player is
    // 150 above the pin and the map camera is off.
    w.Frames(195);
    Assert.Null(w.Find<PlayerBase>());
    Assert.True(MapScript.toggleMap);
    w.Frames(3);
    Near(new Vector3(100, 150, -200), w.Find<PlayerBase>().transform.position, 0.3f);
    Assert.False(MapScript.toggleMap || map.mapCamera.enabled);
  }

  [Fact]
  public void WithoutAPinOnTheGroundThePlayerDropsAboveARandomGroundPoint() {
    var w = Game();
    w.Frames(1);
    // x 700 lies outside the -500..500 ground square the test expects, so no pin is placed.
    w.scene.input.mouse = Play.MapPoint(new Vector3(700, 0, 0));
    w.Tap(0);
    Assert.False(w.Find<MapScript>().HasPinBeenPlaced());
    // After about 10 s the player appears at height 150 over a random point of that square.
    w.Seconds(10.05f);
    var p = w.Find<PlayerBase>().transform.position;
    Assert.Equal(150, p.y, 0);
    Assert.True(p.x >= -500 && p.x < 500 && p.z >= -500 && p.z < 500);
  }

  [Fact]
  public void InARoomTheMasterScattersWandsAndEachClientSpawnsItsPlayer() {
    var room = new Photon.Realtime.Room();
    var ws = new[] { Game(), Game() };
    foreach (var w in ws) room.Join(w.scene);
    Scene a = ws[0].scene, b = ws[1].scene;
    Play.Frames(1, a, b);
    var ids = ws.Select(w => w.In(Object.FindObjectsOfType<WandScript>).Select(x => x.photonView.ViewID).OrderBy(i => i).ToArray()).ToArray();
    Assert.Equal(4, ids[0].Length);
    // Both clients hold the same four view IDs, so the wands were spawned once and shared.
    Assert.Equal(ids[0], ids[1]);
    // A client joining 5 s later keeps its own map open after the others close theirs.
    Play.Seconds(5, a, b);
    var late = Game();
    room.Join(late.scene);
    Scene[] all = { a, b, late.scene };
    late.scene.input.mouse = Play.MapPoint(new Vector3(-300, 0, 100));
    Play.Tap(late.scene, 0, all);
    Play.Seconds(5.1f, all);
    late.scene.input.mouse = Play.MapPoint(new Vector3(100, 0, -200));
    Play.Tap(late.scene, 0, all);
    Play.Frames(1, all);
    PlayerBase[] pa = Players(a), pb = Players(b);
    Assert.Equal(pa.Select(p => p.photonView.ViewID), pb.Select(p => p.photonView.ViewID));
    // Each client owns exactly one of the two players: a the lower view ID, b the higher.
    Assert.Equal(new[] { true, false }, pa.Select(p => p.photonView.IsMine));
    Assert.Equal(new[] { false, true }, pb.Select(p => p.photonView.IsMine));
    Assert.All(ws, w => Assert.Equal(2, w.Find<PlayersRemainingDisplay>().GetRemainingPlayers()));
    // The late client's map stays open after the others have closed theirs.
    Assert.True(World.In(late.scene, () => MapScript.toggleMap));
    Play.Seconds(5, all);
    var own = Players(late.scene).Single(p => p.photonView.IsMine).transform.position;
    // Five seconds on, the late player is over its pin, somewhere between heights 100 and 150.
    Near(new Vector3(100, own.y, -200), own, 0.01f);
    Assert.InRange(own.y, 100, 150);
  }

  [Fact]
  public void PlayersAndBuildWandsLookTheSameOnEveryClientIncludingLateJoiners() {
    var solo = World.Offline();
    Look(solo.player);
    var skin = solo.player.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material.mainTexture;
    var hair = solo.player.GetComponent<PlayerRandomizer>().playerHead.GetChild(0).gameObject;
    Assert.Contains(skin, World.P.skins);
    Assert.Contains(World.P.hairStyles, h => h.name == hair.name);
    Assert.Contains(hair.GetComponentInChildren<Renderer>().material, World.P.hairColors);
    Assert.Contains(solo.player.GetComponentInChildren<BuildWandRandomizer>().GetComponent<MeshRenderer>().material.mainTexture, World.P.builderTextures);
    // Hair keeps its place on a head that faces another way.
    var turned = solo.In(() => Object.Instantiate(World.P.player, Vector3.zero, Quaternion.Euler(0, 90, 0))).GetComponent<PlayerRandomizer>();
    Assert.Equal(90, turned.playerHead.GetChild(0).eulerAngles.y, 3);

    var ws = World.Room(2);
    var late = Scenes.Game(World.P);
    Object.FindObjectOfType<StartMatch>().enabled = false;
    World.In(ws[0].scene, () => PhotonNetwork.CurrentRoom).Join(late);
    Play.Frames(2, ws[0].scene, ws[1].scene, late);
    var own = ws.Select(w => Look(w.player)).ToArray();
    // Every client, the late one included, must show the same looks in the same view ID order.
    foreach (var s in new[] { ws[0].scene, ws[1].scene, late })
      Assert.Equal(own, Players(s).Select(Look));
  }
}
