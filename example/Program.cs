// The start: plays a short offline match and then a two-client room match on scripted input,
// printing what the project's classes do on the stand-ins.
using System;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// A fixed seed gives UnityEngine.Random the same sequence on each run, so the positions and counts
// printed below repeat.
Random.InitState(7);
var prefabs = Prefabs.Build();
Offline(prefabs);
RoomMatch(prefabs);

// The scene is made active before reading because object searches and PhotonNetwork's local client
// both go by the active scene. The scene stays active afterwards.
static T In<T>(Scene scene, Func<T> read) {
  SceneManager.SetActiveScene(scene);
  return read();
}

// Offline, every view counts as mine, so this returns the first player found. It is null before
// any player has spawned.
static PlayerBase Mine(Scene scene) => In(scene, () => Object.FindObjectsOfType<PlayerBase>().FirstOrDefault(p => p.photonView.IsMine));

static string StormTime(Scene scene) => In(scene, () => Object.FindObjectOfType<CircleTimeDisplay>().circleTimerGameplayText.text);

// All given scenes step together one frame at a time, so the other client keeps running while this
// player falls.
static void Land(PlayerBase player, params Scene[] scenes) {
  while (!player.GetComponent<CharacterController>().isGrounded) Play.Frames(1, scenes);
  Console.WriteLine($"{player.name} {player.photonView.ViewID} landed at {player.transform.position}");
}

static void Offline(Prefabs prefabs) {
  Console.WriteLine("== Offline match");
  Scene game = Scenes.Game(prefabs);
  // 20 frames of 0.05 seconds make one second of play.
  Play.Frames(20, game);
  var wands = Object.FindObjectsOfType<WandScript>();
  Console.WriteLine($"{wands.Length} wands scattered; map open: {MapScript.toggleMap}");
  var map = Object.FindObjectOfType<MapScript>();
  // Tap holds mouse button 0 for one frame while the mouse is over the first wand's spot on the
  // map, and that click places the pin there.
  game.input.mouse = Play.MapPoint(wands[0].transform.position);
  Play.Tap(game, 0);
  Console.WriteLine($"pin placed at {map.GetWorldPositionOfPin()}");
  // Seconds rounds up, so 10 / 0.05 gives 200 frames.
  Play.Seconds(10, game);
  var player = Mine(game);
  Console.WriteLine($"player spawned at {player.transform.position}; map open: {MapScript.toggleMap}; storm {StormTime(game)}");
  Land(player, game);
  Play.Frames(1, game);

  // The key is held for exactly one frame, then one more frame runs with it released before the
  // state is printed.
  Play.Tap(game, KeyCode.R);
  Play.Frames(1, game);
  Console.WriteLine($"picked up {player.activeItem.name} into slot {player.activeItemNum}, damage {player.activeItem.GetComponent<WandScript>().wand.damage}");
  Play.Tap(game, "Fire1");
  Play.Frames(1, game);
  Console.WriteLine($"cast {GameObject.FindGameObjectsWithTag("Projectile").Length} projectile(s); mana {player.wandMana:F1}");

  var rock = Object.FindObjectsOfType<MaterialDrainValue>().OrderBy(r => (r.transform.position - player.transform.position).magnitude).First();
  Vector3 to = rock.transform.position - player.transform.position;
  // The rock's bearing from +z in degrees (a rock due +x gives 90) is divided by camSpeed, put on
  // Mouse X for one frame, then cleared.
  game.input.axes["Mouse X"] = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg / player.camSpeed;
  Play.Frames(1, game);
  game.input.axes["Mouse X"] = 0;
  game.input.axes["Vertical"] = 1;
  game.input.held.Add(KeyCode.LeftShift);
  while ((rock.transform.position - player.transform.position).magnitude > 20) Play.Frames(1, game);
  game.input.axes["Vertical"] = 0;
  game.input.held.Remove(KeyCode.LeftShift);
  Play.Frames(1, game);
  Console.WriteLine($"walked to {player.transform.position}, 20 from the {rock.name}; storm {StormTime(game)}");
  game.input.held.Add("Fire2");
  // Fire2 is held for 20 frames, then released for three frames before the energy is read.
  Play.Seconds(1, game);
  Console.WriteLine($"draining the {rock.name}: grey {rock.gScale:F2}");
  game.input.held.Remove("Fire2");
  Play.Frames(3, game);
  Console.WriteLine($"drain over: build energy {player.buildEnergy:F2}; health {player.playerHealth}; storm {StormTime(game)}");
}

static void RoomMatch(Prefabs prefabs) {
  Console.WriteLine("== Room match");
  // Each client gets its own copy of the game scene. A joins first, so A's client is the master
  // and gets actor 1, while B gets actor 2.
  Scene a = Scenes.Game(prefabs), b = Scenes.Game(prefabs);
  var room = new Room();
  room.Join(a);
  room.Join(b);
  Play.Frames(20, a, b);
  Vector3 wand = In(a, () => Object.FindObjectsOfType<WandScript>()[0].transform.position);
  Console.WriteLine($"wands in A's scene: {In(a, () => Object.FindObjectsOfType<WandScript>().Length)}, in B's: {In(b, () => Object.FindObjectsOfType<WandScript>().Length)}");
  a.input.mouse = Play.MapPoint(wand);
  // B's pin is 10 units further along z than A's, so the two players come down at different spots.
  b.input.mouse = Play.MapPoint(wand + new Vector3(0, 0, 10));
  a.input.held.Add(0);
  b.input.held.Add(0);
  Play.Frames(1, a, b);
  a.input.held.Clear();
  b.input.held.Clear();
  Play.Seconds(10, a, b);
  PlayerBase playerA = Mine(a), playerB = Mine(b);
  Console.WriteLine($"A spawned {playerA.photonView.ViewID}, B spawned {playerB.photonView.ViewID}; players in each scene: {In(a, () => Object.FindObjectsOfType<PlayerBase>().Length)}, {In(b, () => Object.FindObjectsOfType<PlayerBase>().Length)}");
  Land(playerA, a, b);
  Land(playerB, a, b);
  Play.Frames(1, a, b);
  Console.WriteLine($"players remaining: {In(a, () => Object.FindObjectOfType<PlayersRemainingDisplay>().GetRemainingPlayers())}");

  // R is held in A's scene only, while both scenes step.
  Play.Tap(a, KeyCode.R, a, b);
  Play.Frames(1, a, b);
  var copyOfA = In(b, () => Object.FindObjectsOfType<PlayerBase>().First(p => !p.photonView.IsMine));
  Console.WriteLine($"A picked up {playerA.activeItem.name}; B's scene shows A holding {copyOfA.activeItem?.name}");
  float health = playerB.playerHealth;
  // A keeps firing until B's player object is destroyed or its health reaches zero. Health is
  // printed only when it changes.
  while (playerB && playerB.playerHealth > 0) {
    Play.Tap(a, "Fire1", a, b);
    Play.Frames(3, a, b);
    if (playerB.playerHealth != health) Console.WriteLine($"B hit: health {health = playerB.playerHealth}");
  }
  Play.Frames(1, a, b);
  Console.WriteLine($"B defeated; A's defeated counter: {In(a, () => Object.FindObjectOfType<DefeatedCounterDisplay>().GetDefeatedPlayersCount())}");
  Play.Seconds(4, a, b);
  foreach (var (label, scene) in new[] { ("A", a), ("B", b) })
    Console.WriteLine($"{label}: {In(scene, () => Object.FindObjectOfType<RoundOverDisplay>().resultText.text.Replace("\n", " "))}; players left {In(scene, () => Object.FindObjectsOfType<PlayerBase>().Length)}");
  // After 30 more seconds, the scene names show whether either client has moved to "Launcher", and
  // the room's player count shows who is left.
  Play.Seconds(30, a, b);
  Console.WriteLine($"A's scene: {a.name}, B's scene: {b.name}; in the room: {room.Players.Count}");
}
