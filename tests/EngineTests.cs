/*
 * Tests of engine-facing game scripts, each driven through scene frames and input. They cover
 * player walking, sprinting, turning, jumping and cursor locking, and CharacterMotion in a
 * hand-built box scene. They also cover canvas and lobby panel switching, the chat helper UI in
 * the launcher scene, text button hover colours, the SnapNScale and HideChildGameObjects editor
 * helpers, and WandScript.OnValidate over each rarity and wand type.
 */
using System;
using System.Linq;
using Photon.Chat.UtilityScripts;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class EngineTests {
  [Fact]
  public void PlayerBaseWalksSprintsJumpsTurnsAndLocksTheCursor() {
    var w = World.Offline();
    w.scene.input.axes["Vertical"] = 1;
    w.Seconds(1);
    // Walking covers about 8 units a second. Holding LeftShift adds 14–16 more in the next second,
    // roughly double.
    Assert.InRange(w.player.transform.position.z, 7.5f, 8.5f);
    w.scene.input.held.Add(KeyCode.LeftShift);
    w.Seconds(1);
    Assert.InRange(w.player.transform.position.z, 22, 24);
    w.scene.input.held.Clear();
    w.scene.input.axes["Vertical"] = 0;
    // The turn per frame is the axis value times camSpeed, so this input is chosen to give exactly
    // 90 degrees in one frame.
    w.scene.input.axes["Mouse X"] = 90 / w.player.camSpeed;
    w.scene.input.axes["Mouse Y"] = -20;
    w.Frames(1);
    w.scene.input.axes.Clear();
    w.Frames(1);
    var pivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;
    Assert.Equal(90, w.player.transform.eulerAngles.y, 1);
    Assert.Equal(45, pivot.eulerAngles.x, 1);
    // The camera pivot sits one unit above the player.
    Assert.Equal(w.player.transform.position + Vector3.up, pivot.position);
    w.Tap("Jump");
    Assert.True(w.player.inAir && w.player.GetComponent<Animator>().GetBool("Jump"));
    w.Seconds(1.5f);
    Assert.False(w.player.inAir);
    Assert.Equal(1, w.player.transform.position.y, 3);
    // Mouse button 0 locks the cursor and Escape frees it. With the drop map open, the cursor
    // stays free even after a click.
    w.Tap(0);
    Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    w.Tap(KeyCode.Escape);
    Assert.Equal(CursorLockMode.None, Cursor.lockState);
    w.Tap(0);
    w.Find<MapScript>().OpenMapForPlayerToChooseLocationForDrop();
    w.Frames(1);
    Assert.Equal(CursorLockMode.None, Cursor.lockState);
    w.Find<MapScript>().CloseMapForPlayerToChooseLocationForDrop();
  }

  [Fact]
  public void CharacterMotionWalksJumpsAndLands() {
    var s = new Scene("Box");
    GameObject p = null;
    s.Build(() => {
      // The box spans ±10 on x and z with its top at y 0.5, so the player starting at y 1.5 stands
      // on it.
      new GameObject("Box", typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(20, 1, 20);
      p = new GameObject("Player", typeof(CharacterController), typeof(Animator), typeof(CharacterMotion));
      p.transform.position = new Vector3(0, 1.5f, 0);
      var m = p.GetComponent<CharacterMotion>();
      (m.camPivot, m.neckPivot) = (new GameObject("Pivot").transform, new GameObject("Neck"));
    });
    s.input.axes["Vertical"] = 1;
    Play.Seconds(1, s);
    s.input.axes.Clear();
    var (t, anim) = (p.transform, p.GetComponent<Animator>());
    Assert.InRange(t.position.z, 7.5f, 8.5f);
    Play.Tap(s, "Jump");
    Play.Frames(4, s);
    // Four frames after the jump, the player is above 2.5, no longer Grounded, and the Jump bool
    // is set. It lands back at 1.5 and Grounded turns true again.
    Assert.True(t.position.y > 2.5f && !anim.GetBool("Grounded") && anim.GetBool("Jump"));
    Play.Seconds(1.5f, s);
    Assert.Equal(1.5f, t.position.y, 3);
    Assert.True(anim.GetBool("Grounded"));
    // Walking off the box's edge at z 10 after standing there, the fall starts from rest.
    s.input.axes["Vertical"] = 1;
    Play.Seconds(0.5f, s);
    // Half a second of walking from about z 8 crosses the edge. The player then drops below its
    // standing height of 1.5 but not below 0.5.
    Assert.InRange(t.position.y, 0.5f, 1.4f);
  }

  [Fact]
  public void CanvasHandlerShowsOneCanvasAndLobbyPanelSwitches() {
    var h = World.Offline().Find<CanvasHandler>();
    bool[] Shown() => new[] { h.gameplayCanvas, h.spectatorCanvas, h.gameoverCanvas }.Select(c => c.activeSelf).ToArray();
    // Only one of the three canvases is active at a time, starting with gameplay.
    Assert.Equal(new[] { true, false, false }, Shown());
    h.SetCanvasAsActive(CanvasHandler.CanvasType.GameOver);
    Assert.Equal(new[] { false, false, true }, Shown());
    h.SetCanvasAsActive(CanvasHandler.CanvasType.Spectator);
    Assert.Equal(new[] { false, true, false }, Shown());
    Scenes.Launcher();
    var l = Object.FindObjectOfType<LobbyPanelHandler>();
    l.SetInLobbyPanelActive();
    // The lobby panel hides the join panel and shows the gameplay and lobby holders.
    Assert.Equal((false, true, true), (l.joinPanelHolder.activeSelf, l.gameplayHolder.activeSelf, l.lobbyHolder.activeSelf));
  }

  [Fact]
  public void ChatHelpersLabelShowWarnSpawnAndDelete() {
    var s = Scenes.Launcher();
    var note = Object.FindObjectOfType<OnStartDelete>().gameObject;
    var sel = Object.FindObjectOfType<ChannelSelector>();
    Play.Frames(1, s);
    // The OnStartDelete object is gone after one frame.
    Assert.True(note == null);
    Assert.NotNull(Assert.Single(Object.FindObjectsOfType<EventSystem>()).GetComponent<StandaloneInputModule>());
    new GameObject("Spawner", typeof(EventSystemSpawner));
    var d = Object.FindObjectOfType<ChatAppIdCheckerUI>().Description;
    // With no chat app id set, the checker shows a red warning, and the channel selectors are
    // labelled general and team.
    Assert.StartsWith("<Color=Red>WARNING:</Color>", d.text);
    Assert.Equal(new[] { "general", "team" }, Object.FindObjectsOfType<ChannelSelector>().Select(c => c.GetComponentInChildren<Text>().text));
    sel.OnPointerClick(new PointerEventData());
    // Clicking the first selector makes general the chat's current channel.
    Assert.Equal("general", Object.FindObjectOfType<ChatGui>().CurrentChannelText.text);
    var app = PhotonNetwork.PhotonServerSettings.AppSettings;
    app.AppIdChat = "chat";
    // PhotonServerSettings is shared, static state, so the app id is reset in finally even when an
    // assert fails; otherwise other tests would see it.
    try {
      Play.Frames(1, s);
      // Once an app id is set, the next frame clears the warning, and the spawner added earlier
      // has not made a second EventSystem.
      Assert.Equal("", d.text);
      Assert.Single(Object.FindObjectsOfType<EventSystem>());
    } finally { app.AppIdChat = null; }
  }

  [Fact]
  public void TextButtonHoversOnlyWhileInteractable() {
    var s = Scenes.Launcher();
    Play.Frames(1, s);
    var t = Object.FindObjectOfType<TextButtonTransition>();
    var (text, e) = (t.GetComponent<Text>(), new PointerEventData());
    t.OnPointerEnter(e);
    Assert.Equal(t.HoverColor, text.color);
    t.Selectable.interactable = false;
    t.OnPointerExit(e);
    // Exiting while not interactable keeps the hover colour; disabling the component restores the
    // normal colour.
    Assert.Equal(t.HoverColor, text.color);
    t.enabled = false;
    Assert.Equal(t.NormalColor, text.color);
    t.OnPointerEnter(e);
    // Entering while disabled changes nothing.
    Assert.Equal(t.NormalColor, text.color);
    (t.Selectable, t.NormalColor) = (null, Color.black);
    t.enabled = true;
    // With no Selectable, enabling applies the new normal colour (black), and entering then
    // hovers, so a missing Selectable counts as interactable.
    Assert.Equal(Color.black, text.color);
    t.OnPointerEnter(e);
    Assert.Equal(t.HoverColor, text.color);
  }

  [Fact]
  public void SnapNScaleAndHideChildrenFollowTheInspector() {
    new Scene("Edit").Build(() => { });
    var go = new GameObject("O", typeof(SnapNScale), typeof(HideChildGameObjects));
    var (t, c, s) = (go.transform, new GameObject("C").transform, go.GetComponent<SnapNScale>());
    c.SetParent(t, false);
    (t.position, t.eulerAngles, t.localScale) = (new Vector3(1, 2, 3), new Vector3(10, 20, 30), new Vector3(1, 2, 3));
    go.SendMessage("OnDrawGizmos");
    // OnDrawGizmos copies position, rotation and scale into the fields; uniformScale reads 2 for
    // scale (1, 2, 3). Values are rounded to 3 decimals to absorb Euler round-trip error.
    Assert.Equal(new[] { 1f, 2, 3, 10, 20, 30, 1, 2, 3, 2 }, new[] { s.xPos, s.yPos, s.zPos, s.xRot, s.yRot, s.zRot, s.xScale, s.yScale, s.zScale, s.uniformScale }.Select(v => MathF.Round(v, 3)));
    (s.xPos, s.yRot, s.zScale) = (5, 90, 6);
    go.SendMessage("OnValidate");
    // OnValidate writes the edited fields back to the transform, and the hidden child gets
    // HideInHierarchy.
    Assert.Equal((new Vector3(5, 2, 3), new Vector3(1, 2, 6), HideFlags.HideInHierarchy), (t.position, t.localScale, c.hideFlags));
    Assert.Equal(90, t.eulerAngles.y, 3);
    (s.scaleWholeObject, s.uniformScale, go.GetComponent<HideChildGameObjects>().hidden) = (true, 4, false);
    go.SendMessage("OnValidate");
    // With scaleWholeObject, uniformScale 4 sets all three axes. Clearing hidden shows the child
    // again.
    Assert.Equal((Vector3.one * 4, HideFlags.None), (t.localScale, c.hideFlags));
  }

  [Theory]
  [InlineData(Rarity.Common, WandType.Scatter, .541f, .565f, .58f, 15)]
  [InlineData(Rarity.Normal, WandType.Burst, .314f, .62f, .008f, 3)]
  [InlineData(Rarity.Unique, WandType.Beam, 0, .576f, .725f, 1)]
  [InlineData(Rarity.Super, WandType.Orb, .675f, .306f, .831f, 1)]
  public void WandValidateSetsRarityTypeClampAndAuras(Rarity r, WandType type, float red, float green, float blue, int spells) {
    SceneManager.SetActiveScene(null);
    var w = Object.Instantiate(World.P.wands[0]).GetComponent<WandScript>();
    var a = Enumerable.Range(0, 3).Select(i => w.transform.GetChild(i)).ToArray();
    Assert.All(a, c => Assert.Equal(HideFlags.HideInHierarchy, c.hideFlags));
    (w.wand.rarity, w.wand.type, w.wand.damage, w.wand.aura2Color, w.wand.aura3Color, w.hideChildren) = (r, type, 0, Color.black, Color.black, false);
    w.gameObject.SendMessage("OnValidate");
    float n = (int)r + 1;
    Assert.Equal((new Color(red, green, blue), n, 20 * n, n, spells), (w.wand.iconColor, w.wand.baseDamage, w.wand.maxDamage, w.wand.damage, w.wand.spellNum));
    // The first aura's particles take aura1Color; the other two take the black aura2 and aura3
    // colours set above.
    Assert.Equal(new[] { w.wand.aura1Color, Color.black, Color.black }, a.Select(c => c.GetComponent<ParticleSystem>().main.startColor));
    Assert.All(a, c => Assert.Equal(HideFlags.None, c.hideFlags));
    w.wand.damage = 999;
    w.gameObject.SendMessage("OnValidate");
    Assert.Equal(20 * n, w.wand.damage);
  }
}
