/*
 * Tests combat and the round: spell hits and kill counts, defeat and spectating, the last player
 * winning and everyone returning to the launcher, and the storm circle's countdown, shrinks and
 * damage, offline and across clients. The helpers step all scenes together, fire from the first
 * client until the second is down, walk a player by holding the vertical axis, and build game
 * scenes with match start disabled, optional storm times and an optional room. Spawn instantiates
 * a player through the network when connected and locally otherwise.
 */
using System;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class RoundTests {
  static Scene[] S(World[] w) => w.Select(x => x.scene).ToArray();

  /// <summary>
  /// Stops at 1500 frames even if done is still false, so callers check the outcome afterwards.
  /// </summary>
  static void Until(Func<bool> done, params Scene[] s) {
    for (int i = 0; i < 1500 && !done(); i++) Play.Frames(1, s);
  }

  /// <summary>A casts at B until B is down.</summary>
  static void DefeatB(World[] w) {
    // At most 60 shots, one per frame while B's health is above 0; the two extra frames let the
    // defeat reach every client.
    for (int i = 0; i < 60 && w[1].player.playerHealth > 0; i++) {
      Play.Tap(w[0].scene, "Fire1", S(w));
      Play.Frames(1, S(w));
    }
    Play.Frames(2, S(w));
  }

  /// <summary>The player walks forward the given distance.</summary>
  static void Walk(World[] w, World x, float distance) {
    Vector3 start = x.player.transform.position;
    // Vertical is held at 1 until the player has covered the distance; clearing the axes stops it,
    // and one frame passes afterwards.
    x.scene.input.axes["Vertical"] = 1;
    Until(() => (x.player.transform.position - start).magnitude >= distance, S(w));
    x.scene.input.axes.Clear();
    Play.Frames(1, S(w));
  }

  /// <summary>
  /// Concatenates a display's gameplay and spectator texts, so "11" means both show 1.
  /// </summary>
  static string Texts(World w, Func<(TMPro.TMP_Text, TMPro.TMP_Text)> texts) => w.In(() => texts().Item1.text + texts().Item2.text);

  /// <summary>A game scene with its match start held back and the given storm times, in the room if any.</summary>
  static World Game(Room room, params int[] times) {
    var w = new World { scene = Scenes.Game(World.P) };
    w.In(() => Object.FindObjectOfType<StartMatch>().enabled = false);
    // Storm times are replaced only when some are given.
    if (times.Length > 0) w.Find<CircleScript>().stormTimes = times.ToList();
    room?.Join(w.scene);
    return w;
  }

  /// <summary>
  /// Also stores the new player in w.player, so later helpers use it.
  /// </summary>
  static PlayerBase Spawn(World w, float x, float z = 0) => w.player = w.In(() => PhotonNetwork.IsConnected
    ? PhotonNetwork.Instantiate("player", new Vector3(x, 1, z), Quaternion.identity)
    : Object.Instantiate(World.P.player, new Vector3(x, 1, z), Quaternion.identity)).GetComponent<PlayerBase>();

  [Fact]
  public void ProjectilesHitTheVictimOnItsClientAndTheKillCountsForTheCaster() {
    var w = World.Room(3);
    var wand = w[0].PickUp(0);
    Play.Tap(w[0].scene, "Fire1", S(w));
    Play.Frames(15, S(w));
    // A at z 0 fires toward B at z 10, and after 15 frames B has lost the wand's damage exactly
    // once.
    Assert.Equal(100 - wand.wand.damage, w[1].player.playerHealth);
    Assert.All(w, x => Assert.Empty(x.In(() => GameObject.FindGameObjectsWithTag("Projectile"))));
    DefeatB(w);
    // Only A's client shows 1 in both texts and the others show 0, so the kill counts for the
    // caster alone.
    Assert.Equal(new[] { "11", "00", "00" }, w.Select(x => Texts(x, () => {
      var d = Object.FindObjectOfType<DefeatedCounterDisplay>();
      return (d.defeatedPlayersCountGameplayText, d.defeatedPlayersCountSpectatorText);
    })));
  }

  [Fact]
  public void DefeatedPlayerDropsHisItemsAndSpectatesWhoHitHim() {
    var w = World.Room(3);
    // The wand is spawned at z 10, at B's feet, so B's R picks it up.
    var held = w[1].In(() => PhotonNetwork.InstantiateSceneObject("Wands/Burst Wand", new Vector3(0, 0, 10), Quaternion.identity)).GetComponent<WandScript>();
    w[1].Frames(1);
    w[1].Tap(KeyCode.R);
    w[1].Frames(1);
    w[0].PickUp(0);
    Walk(w, w[1], 5);
    DefeatB(w);
    Assert.False(held.pickedUp);
    Assert.Null(held.transform.parent);
    // B's "remaining" custom property turns false on defeat.
    Assert.False((bool)w[1].In(() => PhotonNetwork.LocalPlayer.CustomProperties["remaining"]));
    Assert.True(w[1].player.GetComponent<Animator>().GetBool("Defeat"));
    Play.Seconds(3.2f, S(w));
    var spots = w.Select(x => x.In(() => PhotonView.Find(held.photonView.ViewID).transform.position)).ToArray();
    // Every client has the dropped wand within 1 of where B's client has it.
    Assert.All(spots, s => Assert.InRange((s - spots[1]).magnitude, 0, 1));
    var canvases = w[1].Find<CanvasHandler>();
    Assert.True(canvases.spectatorCanvas.activeSelf && !canvases.gameplayCanvas.activeSelf);
    // A's player, found on B's client by owner actor number 1.
    var a = w[1].In(() => Object.FindObjectsOfType<PlayerBase>().Single(p => p.photonView.OwnerActorNr == 1)).transform;
    var pivot = w[1].In(() => GameObject.FindGameObjectWithTag("Camera Pivot")).transform;
    Assert.Equal(a.position + Vector3.up, pivot.position);
    var cam = pivot.GetChild(0);
    // B's camera sits on a pivot 1 above A and looks straight at A.
    Assert.Equal((a.position - cam.position).normalized, cam.forward);
    // Each client now has two players left.
    Assert.All(w, x => Assert.Equal(2, x.In(Object.FindObjectsOfType<PlayerBase>).Length));
    // A turns and walks on: the others' copies of A follow, and B's camera with them.
    w[0].scene.input.axes["Mouse X"] = 20;
    Play.Frames(1, S(w));
    Walk(w, w[0], 50);
    Transform mine = w[0].player.transform;
    foreach (var x in w.Skip(1)) {
      var copy = x.In(() => PhotonView.Find(w[0].player.photonView.ViewID)).transform;
      // Each copy of A must stay within 1 of A's position and match its facing to 0.01.
      Assert.InRange((copy.position - mine.position).magnitude, 0, 1);
      Assert.InRange((copy.forward - mine.forward).magnitude, 0, 0.01f);
    }
    Assert.Equal(a.position + Vector3.up, pivot.position);
  }

  [Fact]
  public void LastOneStandingWinsAndEveryoneReturnsToTheLauncher() {
    var all = World.Room(3);
    // c is the master client, w the two others.
    var (c, w) = (all[0], all[1..]);
    string Remaining(World x) => Texts(x, () => {
      var d = Object.FindObjectOfType<PlayersRemainingDisplay>();
      return (d.playersRemainingGameplayText, d.playersRemainingSpectatorText);
    });
    // "33": three players remain, shown in both texts.
    Assert.All(all, x => Assert.Equal("33", Remaining(x)));
    // The master leaves between frames, as its button would: the room's objects leave its scene at once.
    c.Find<GameLogicManager>().ReturnToLobby();
    Assert.Empty(c.In(Object.FindObjectsOfType<PlayerBase>));
    Play.Frames(1, S(all));
    Assert.Equal("Launcher", c.scene.name);
    // The master role passes to w[0].
    Assert.True(w[0].In(() => PhotonNetwork.IsMasterClient));
    Assert.All(w, x => Assert.Equal(2, x.In(Object.FindObjectsOfType<PlayerBase>).Length));
    Assert.All(w, x => Assert.Equal("22", Remaining(x)));
    foreach (var x in w) x.Tap(0);
    w[0].PickUp(0);
    DefeatB(w);
    Assert.All(w, x => Assert.Equal("11", Remaining(x)));
    // With B down, one player remains and each client reports the round over.
    Assert.All(w, x => Assert.True(x.Find<RoundOverDisplay>().IsRoundOver()));
    Play.Seconds(3.1f, S(w));
    Assert.All(w, x => {
      Assert.True(x.Find<CanvasHandler>().gameoverCanvas.activeSelf);
      Assert.True(x.In(() => Cursor.visible && Cursor.lockState == CursorLockMode.None));
    });
    Assert.StartsWith("#1", w[0].Find<RoundOverDisplay>().resultText.text);
    Assert.StartsWith("Sorry you lost", w[1].Find<RoundOverDisplay>().resultText.text);
    var a = w[0].player;
    // A's DoDamage after the round returns false and leaves health at 100, both before and after
    // 30 s.
    for (int i = 0; i < 2; i++) {
      Assert.False(w[0].In(() => a.DoDamage(200)));
      Assert.Equal(100, a.playerHealth);
      if (i == 0) Play.Seconds(30, S(w));
    }
    // After those 30 s every client, the master that left included, is disconnected in the
    // launcher.
    Assert.All(all, x => {
      Assert.Equal("Launcher", x.scene.name);
      Assert.False(x.In(() => PhotonNetwork.IsConnected));
      Assert.NotNull(x.Find<LobbyPanelHandler>());
    });
  }

  [Fact]
  public void StormCountsDownThenShrinksThreeTimesEachInsideTheLast() {
    // With times 65, 5, 1, 1 the timer shows 1:04 after 3 frames and 0:04 after 60 s more.
    var w = Game(null, 65, 5, 1, 1);
    var d = w.Find<CircleTimeDisplay>();
    var circle = w.Find<CircleScript>().transform.parent;
    w.Frames(3);
    Assert.Equal("1:04", d.circleTimerGameplayText.text);
    w.Seconds(60);
    Assert.Equal("0:04", d.circleTimerSpectatorText.text);
    Vector3 c = circle.position;
    // Sizes go 900, 450, 225; the last two offset bounds are half the size drop, e.g. (900 - 450)
    // / 2 = 225, so each new circle stays inside the last.
    foreach (var (size, offset) in new[] { (900f, 281.8f), (450f, 225f), (225f, 112.5f) }) {
      // Waiting for the active color and then the waiting color spans one whole shrink.
      Until(() => d.backgroundColor.color == d.activeColor, w.scene);
      Until(() => d.backgroundColor.color == d.waitingColor, w.scene);
      Assert.Equal(new Vector3(size, 100, size), circle.localScale);
      Assert.Equal(-150, circle.position.y);
      Assert.InRange((circle.position - c).magnitude, 0, offset + 0.01f);
      c = circle.position;
    }
    // Five seconds after the third shrink the size is still 225.
    w.Seconds(5);
    Assert.Equal(225, circle.localScale.x);
  }

  [Fact]
  public void StormHurtsTheLocalPlayerOutsideTheCircleEachSecondOneMoreAfterEachShrink() {
    var w = Game(null, 5, 60, 1);
    var d = w.Find<CircleTimeDisplay>();
    var circle = w.Find<CircleScript>().transform.parent;
    var smog = w.Find<CircleScript>().smog;
    var p = Spawn(w, 0, 700);
    float Drop() {
      float h = p.playerHealth;
      Until(() => p.playerHealth != h, w.scene);
      return h - p.playerHealth;
    }
    w.Seconds(1.5f);
    Assert.Equal(100, p.playerHealth);
    p.transform.position = new Vector3(600, 1, 600);
    w.Frames(1);
    Assert.True(p.inStorm);
    // Entering the storm: no damage after 0.4 s, 1 by 0.6 s, then 1 more each second.
    w.Seconds(0.4f);
    Assert.Equal(100, p.playerHealth);
    w.Seconds(0.2f);
    Assert.Equal(99, p.playerHealth);
    w.Seconds(1);
    Assert.Equal(98, p.playerHealth);
    Assert.True(smog.activeSelf);
    // Off the ground, away from where the circle heads, so always outside.
    Until(() => d.backgroundColor.color == d.activeColor, w.scene);
    p.transform.position = new Vector3(-600 * MathF.Sign(circle.position.x), 1, -600 * MathF.Sign(circle.position.z));
    Until(() => d.backgroundColor.color == d.waitingColor, w.scene);
    // The first drop only aligns the measurement; the next whole tick takes 2, one more than
    // before the shrink.
    Drop();
    Assert.Equal(2, Drop());
    p.transform.position = new Vector3(circle.position.x, 1, circle.position.z);
    w.Seconds(1);
    float health = p.playerHealth;
    w.Seconds(2);
    // At the circle's centre health is unchanged for 2 s and the smog is off.
    Assert.Equal(health, p.playerHealth);
    Assert.False(smog.activeSelf);
  }

  [Fact]
  public void OtherClientShowsTheMastersCountdownAndShrinksToItsCentre() {
    var room = new Room();
    // Both clients use times 5, 5, 300, so a mismatch would show as different circles.
    var w = new[] { Game(room, 5, 5, 300), Game(room, 5, 5, 300) };
    var s = S(w);
    Play.Frames(3, s);
    Assert.All(w, x => Assert.Equal("0:04", x.Find<CircleTimeDisplay>().circleTimerGameplayText.text));
    var circles = w.Select(x => x.Find<CircleScript>().transform.parent).ToArray();
    // Waits until the master's circle has moved off centre.
    Until(() => circles[0].position.x != 0, s);
    // B spawns 480 out on the side opposite the circle's shift along x.
    var b = Spawn(w[1], -480 * MathF.Sign(circles[0].position.x));
    Play.Seconds(61, s);
    Assert.True((circles[0].position - circles[1].position).magnitude < 0.01f);
    Assert.Equal(900, circles[1].localScale.x);
    Assert.True(b.inStorm && b.playerHealth < 100);
    // The master's own player is not in the storm.
    Assert.False(w[0].In(() => Object.FindObjectOfType<PlayerBase>()).inStorm);
    // A client joining after two shrinks replays them one after the other.
    Until(() => circles[0].localScale.x == 450, s);
    var late = Game(room, 5, 5, 300);
    var lateCircle = late.Find<CircleScript>().transform.parent;
    // The late client joins after two shrinks and, 121 s later, matches the master's size and
    // centre.
    Play.Seconds(121, w[0].scene, w[1].scene, late.scene);
    Assert.Equal(450, lateCircle.localScale.x);
    Assert.True((circles[0].position - lateCircle.position).magnitude < 0.01f);
  }
}
