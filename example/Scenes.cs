// The scenes the engine would load: the game scene and the "Launcher" scene, built in code.
using System;
using Photon.Chat.UtilityScripts;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Prefabs;

public static class Scenes {
  /// <summary>The map camera's height and half-height of view, for pointing at the map.</summary>
  public const float MapHeight = 300, MapSize = 500;

  public static Scene Game(Prefabs p) {
    // The "Launcher" builder is registered by name so that a later load of that scene, such as
    // ReturnToLobby's, has something to build.
    Scene.Register("Launcher", BuildLauncher);
    var scene = new Scene("Game");
    // BuildGame runs through the new scene's Build, so the objects it makes belong to this scene.
    scene.Build(() => BuildGame(p));
    return scene;
  }

  public static Scene Launcher() {
    var scene = new Scene("Launcher");
    scene.Build(BuildLauncher);
    return scene;
  }

  static T Add<T>(GameObject go, Action<T> set = null) where T : Component {
    T c = go.AddComponent<T>();
    set?.Invoke(c);
    return c;
  }

  static TMP_Text Label(string name, Transform parent) => Add<TMP_Text>(Make(name, parent, typeof(RectTransform)));

  static void BuildGame(Prefabs p) {
    // A 1000 by 1 by 1000 box centred 0.5 down has its top face at y 0 and spans -500 to 500 on x
    // and z, the same span as MapSize.
    Add<BoxCollider>(Make("Ground", null), b => { b.size = new Vector3(1000, 1, 1000); b.center = new Vector3(0, -0.5f, 0); });
    for (int x = -1; x <= 1; x++)
      for (int z = -1; z <= 1; z++) {
        var rock = Make("Rock", null, typeof(MeshRenderer), typeof(MaterialDrainValue));
        // The rocks form a 3 by 3 grid: x is -300, 0 or 300 and z is -150, 150 or 450. Placed at y
        // 3, a box 6 high stands from the ground up to y 6.
        rock.transform.position = new Vector3(x * 300, 3, z * 300 + 150);
        Add<BoxCollider>(rock, b => b.size = new Vector3(4, 6, 4));
        var material = Plain("rock");
        // Starting the value at 0 matches MaterialDrainValue's starting gScale of 0, which is full
        // colour.
        material.SetFloat("_Grayscale", 0);
        // Each rock gets its own material, so draining one greys only that rock.
        rock.GetComponent<MeshRenderer>().material = material;
      }

    var pivot = Make("Camera Pivot", null);
    pivot.tag = "Camera Pivot";
    var camera = Make("Main Camera", pivot.transform, typeof(Camera), typeof(BasicCameraBehaviour), typeof(SphereCollider), typeof(Rigidbody));
    camera.tag = "MainCamera";
    camera.transform.localPosition = new Vector3(0, 1, -4);
    camera.GetComponent<SphereCollider>().isTrigger = true;
    // A trigger collider on a kinematic body lets the camera receive trigger events without
    // physics moving it.
    camera.GetComponent<Rigidbody>().isKinematic = true;

    var map = Make("Map Cam", null, typeof(Camera), typeof(MapScript));
    map.tag = "Map Cam";
    map.transform.position = new Vector3(0, MapHeight, 0);
    // Turned 90 degrees about x, the map camera looks straight down. It stays disabled until
    // MapScript opens the map.
    map.transform.eulerAngles = new Vector3(90, 0, 0);
    var mapCamera = map.GetComponent<Camera>();
    (mapCamera.orthographic, mapCamera.orthographicSize, mapCamera.enabled) = (true, MapSize, false);
    var pin = Make("Pin", map.transform);
    pin.SetActive(false);
    (map.GetComponent<MapScript>().mapCamera, map.GetComponent<MapScript>().pin) = (mapCamera, pin.transform);

    var manager = Make("Game Manager", null);
    manager.tag = "Game Manager";
    // The displays and GameLogicManager share this object because GameLogicManager's Start finds
    // the remaining-players and round-over displays with GetComponent on its own object.
    var canvases = Add<CanvasHandler>(manager);
    var gameplay = Make("Gameplay Canvas", null, typeof(RectTransform));
    var spectator = Make("Spectator Canvas", null, typeof(RectTransform));
    var gameOver = Make("Game Over Canvas", null, typeof(RectTransform));
    (canvases.gameplayCanvas, canvases.spectatorCanvas, canvases.gameoverCanvas) = (gameplay, spectator, gameOver);
    Add<RoundOverDisplay>(manager, r => (r.canvasHandler, r.resultText) = (canvases, Label("Result", gameOver.transform)));
    Add<DefeatedCounterDisplay>(manager, d => (d.defeatedPlayersCountGameplayText, d.defeatedPlayersCountSpectatorText) = (Label("Defeated", gameplay.transform), Label("Defeated", spectator.transform)));
    Add<PlayersRemainingDisplay>(manager, d => (d.playersRemainingGameplayText, d.playersRemainingSpectatorText) = (Label("Remaining", gameplay.transform), Label("Remaining", spectator.transform)));
    Add<CircleTimeDisplay>(manager, d => {
      (d.circleTimerGameplayText, d.circleTimerSpectatorText) = (Label("Storm Time", gameplay.transform), Label("Storm Time", spectator.transform));
      d.backgroundColor = Add<Image>(Make("Storm Background", gameplay.transform, typeof(RectTransform)));
      (d.waitingColor, d.activeColor) = (new Color(0.2f, 0.4f, 1), new Color(0.6f, 0.1f, 0.8f));
    });
    Add<GameLogicManager>(manager);

    var border = Make("Selection Border", gameplay.transform, typeof(RectTransform));
    border.tag = "Selection Border";
    ((RectTransform)border.transform).anchoredPosition = new Vector2(-240, 40);
    foreach (var bar in new[] { "Health Bar", "Mana Bar" }) {
      var go = Make(bar, gameplay.transform, typeof(RectTransform), typeof(Image));
      go.tag = bar;
      ((RectTransform)go.transform).sizeDelta = new Vector2(250, 20);
    }
    var inventory = Make("Inventory", gameplay.transform, typeof(RectTransform));
    var slots = new Image[5];
    // There are exactly five slots, matching the five icon entries ItemDisplays keeps. Slot i sits
    // at x -240 + 50 i, so slot 0 lies under the Selection Border and slot 4 is at -40.
    for (int i = 0; i < 5; i++) {
      slots[i] = Add<Image>(Make("Slot " + i, inventory.transform, typeof(RectTransform)));
      ((RectTransform)slots[i].transform).anchoredPosition = new Vector2(-240 + 50 * i, 40);
    }
    Add<ItemDisplays>(inventory).slots = slots;

    var circle = Make("Storm Circle", null);
    circle.transform.position = new Vector3(0, -150, 0);
    circle.transform.localScale = new Vector3(1500, 100, 1500);
    // A round zone: its sphere takes the scale's x and z, its centre raised to the ground.
    var zone = Make("Storm Zone", circle.transform, typeof(SphereCollider), typeof(PhotonView), typeof(CircleScript));
    (zone.GetComponent<SphereCollider>().isTrigger, zone.GetComponent<SphereCollider>().center) = (true, new Vector3(0, 1.5f, 0));
    // With a fixed view id, the zone in every scene answers to the same RPCs. Spawn hands out ids
    // from 1001 upward, so they cannot clash with it.
    zone.GetComponent<PhotonView>().ViewID = 1;
    var smog = Make("Smog", null);
    smog.SetActive(false);
    (zone.GetComponent<CircleScript>().stormTimes, zone.GetComponent<CircleScript>().smog) = (new() { 125, 90, 60 }, smog);

    Add<GameGenerator>(Make("Game Generator", null)).generator = new Generator {
      playerTextures = new(p.skins), hairStyles = new(p.hairStyles), hairColors = new(p.hairColors), builderWandTextures = new(p.builderTextures),
    };
    // StartMatch gets the player and wand templates that Build registered for the network, with
    // its wand bounds set to 30 and 40.
    Add<StartMatch>(Make("Start Match", null), s => (s.playerPrefab, s.wandPrefabs, s.minWands, s.maxWands) = (p.player, p.wands, 30, 40));
  }

  static void BuildLauncher() {
    var lobby = Make("Lobby", null, typeof(RectTransform));
    Add<LobbyPanelHandler>(lobby, l => {
      l.joinPanelHolder = Make("Join Panel", lobby.transform, typeof(RectTransform));
      l.gameplayHolder = Make("Gameplay Holder", lobby.transform, typeof(RectTransform));
      l.lobbyHolder = Make("Lobby Holder", lobby.transform, typeof(RectTransform));
      // Only the join panel is left showing when the launcher starts.
      l.gameplayHolder.SetActive(false);
      l.lobbyHolder.SetActive(false);
    });
    var chat = Make("Chat", null, typeof(RectTransform), typeof(ChatGui));
    chat.GetComponent<ChatGui>().CurrentChannelText = Add<Text>(Make("Current Channel", chat.transform, typeof(RectTransform)));
    foreach (var channel in new[] { "general", "team" }) {
      // There is one selector button per channel, and each has a text label whose transition
      // follows that button.
      var button = Make("Channel", chat.transform, typeof(RectTransform), typeof(Selectable), typeof(ChannelSelector));
      var label = Make("Label", button.transform, typeof(RectTransform), typeof(Text), typeof(TextButtonTransition));
      label.GetComponent<TextButtonTransition>().Selectable = button.GetComponent<Selectable>();
      button.GetComponent<ChannelSelector>().SetChannel(channel);
    }
    Add<ChatAppIdCheckerUI>(Make("App Id Checker", null), c => c.Description = Add<Text>(Make("Description", null, typeof(RectTransform))));
    Add<EventSystemSpawner>(Make("Event System Spawner", null));
    Add<OnStartDelete>(Make("Editor Note", null));
  }
}
