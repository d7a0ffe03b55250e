/*
 * Tests wand pickup, slot switching, dropping and the five HUD slots, both in offline game scenes
 * from World.Offline and in rooms of clients from World.Room. Each test drives the game with
 * simulated key taps, synthesized pointer clicks and frame steps, then checks the player's hand,
 * its inventory array and the slot images. The helpers step every client's scene together, find a
 * client's copy of a networked object by view ID, and spawn scene-owned networked wands, so one
 * test can compare what the acting client and a watching client each see.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class InventoryTests {
  /// <summary>
  /// Steps all clients together: the optional key is tapped in the first client's scene with every
  /// scene passed along, then one frame runs in all scenes.
  /// </summary>
  static void Step(World[] ws, object key = null) {
    var scenes = ws.Select(w => w.scene).ToArray();
    if (key != null) Play.Tap(scenes[0], key, scenes);
    Play.Frames(1, scenes);
  }

  /// <summary>
  /// Reads c's view ID, then runs PhotonView.Find with w's scene active, so the same network object
  /// resolves to w's own instance of it.
  /// </summary>
  static T On<T>(World w, Component c) where T : Component =>
    w.In(() => PhotonView.Find(c.GetComponent<PhotonView>().ViewID).GetComponent<T>());

  /// <summary>
  /// Spawns example wand i as a networked scene object from client w at (0, 0, z); with z 0 it
  /// lands under client 0's player, which World.Room places at z 0.
  /// </summary>
  static WandScript NetWand(World w, int i, float z = 0) =>
    w.In(() => PhotonNetwork.InstantiateSceneObject("Wands/" + World.P.wands[i].name, new Vector3(0, 0, z), Quaternion.identity)).GetComponent<WandScript>();

  /// <summary>
  /// One frame after each key lets every press be handled before the next, so two Q taps move the
  /// selection two slots.
  /// </summary>
  static void Taps(World w, params KeyCode[] keys) {
    foreach (var k in keys) { w.Tap(k); w.Frames(1); }
  }

  /// <summary>
  /// Slot i is checked against the i-th wand given: a wand means its icon color and one child icon,
  /// while null or a position past the list means white with no child, so (a, null, c) expects
  /// slots 0 and 2 filled.
  /// </summary>
  static void AssertSlots(ItemDisplays hud, params WandScript[] wands) {
    for (int i = 0; i < 5; i++) {
      Assert.Equal(wands.ElementAtOrDefault(i)?.wand.iconColor ?? Color.white, hud.slots[i].color);
      Assert.Equal(wands.ElementAtOrDefault(i) ? 1 : 0, hud.slots[i].transform.childCount);
    }
  }

  [Fact]
  public void RPutsTheWandInHandSlotAndHudAndDropsTheOneHeld() {
    var w = World.Offline();
    var p = w.player;
    var a = w.PickUp(0);
    var icon = w.Find<ItemDisplays>().slots[0].transform.GetChild(0);
    Assert.Equal(p.rightHand, a.transform.parent);
    Assert.Equal(Vector3.zero, a.transform.localPosition);
    Assert.Equal(new Vector3(270, 0, 0), a.transform.localEulerAngles);
    // One pickup makes the wand the active item, the active wand object and inventory slot 0 at
    // once.
    Assert.Equal(new[] { a.gameObject, a.gameObject, a.gameObject }, new[] { p.activeItem, p.activeWandObj, p.inventory[0] });
    Assert.Equal(a.transform.GetChild(0), p.spawnPoint);
    Assert.All(Enumerable.Range(0, 3), i => Assert.True(a.transform.GetChild(i).gameObject.activeSelf));
    AssertSlots(w.Find<ItemDisplays>(), a);
    Assert.Equal(World.P.wandModel.name, icon.name);
    // Assert.Same requires the icon to use the wand's own material object rather than an equal
    // copy.
    Assert.Same(a.GetComponent<MeshRenderer>().material, icon.GetComponent<MeshRenderer>().material);
    // R with a wand held swaps: a leaves the hand and b takes slot 0, so the inventory still holds
    // one wand.
    var b = w.PickUp(1);
    Assert.Null(a.transform.parent);
    // The dropped wand stays active in the world, is no longer marked picked up, and its first
    // child is switched off.
    Assert.True(a.gameObject.activeSelf && !a.pickedUp && !a.transform.GetChild(0).gameObject.activeSelf);
    Assert.Equal(new GameObject[] { b.gameObject, null, null, null, null }, p.inventory);
    AssertSlots(w.Find<ItemDisplays>(), b);
  }

  [Fact]
  public void AnotherClientSeesThePickupTheDropAndTheSwitch() {
    var ws = World.Room(2);
    var (a, b) = (ws[0], ws[1]);
    var first = NetWand(a, 0);
    // One step lets the spawned wand reach both clients, the next taps R on a, and the third lets
    // b receive the pickup.
    Step(ws);
    Step(ws, KeyCode.R);
    Step(ws);
    // copy is b's instance of a's player; asserts on it show what b sees.
    var copy = On<PlayerBase>(b, a.player);
    var seen = On<WandScript>(b, first);
    Assert.Equal(copy.rightHand, seen.transform.parent);
    Assert.Equal(seen.gameObject, copy.activeItem);
    AssertSlots(a.Find<ItemDisplays>(), first);
    // b's HUD stays empty, since only the owner's HUD lists the pickup.
    AssertSlots(b.Find<ItemDisplays>());
    var second = NetWand(a, 1);
    Step(ws);
    Step(ws, KeyCode.R);
    Step(ws);
    Assert.Equal(On<WandScript>(b, second).gameObject, copy.activeItem);
    Assert.Null(seen.transform.parent);
    Assert.DoesNotContain(seen.gameObject, copy.inventory);
    // After two seconds on b, the dropped wand must be at rest with height between 0 and 4.
    b.Seconds(2);
    Assert.Equal(Vector3.zero, seen.GetComponent<Rigidbody>().velocity);
    Assert.InRange(seen.transform.position.y, 0, 4);
    // E selects an empty slot, so nothing is held; Q then returns to the slot holding second.
    Step(ws, KeyCode.E);
    Assert.Null(copy.activeItem);
    Step(ws, KeyCode.Q);
    Assert.Equal(On<WandScript>(b, second).gameObject, copy.activeItem);
    // B's pickup shows in B's HUD alone.
    var own = NetWand(b, 2, 10);
    Step(ws);
    // The R tap goes to b's scene only, while both scenes are stepped.
    Play.Tap(b.scene, KeyCode.R, a.scene, b.scene);
    Step(ws);
    AssertSlots(b.Find<ItemDisplays>(), own);
    AssertSlots(a.Find<ItemDisplays>(), second);
    // A right click on A's HUD slot drops A's wand on every client.
    var hud = a.Find<ItemDisplays>();
    // The click is built directly with the slot as pointerEnter and handed to a's HUD.
    hud.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right, pointerEnter = hud.slots[0].gameObject });
    Step(ws);
    Assert.Null(second.transform.parent);
    Assert.Null(On<WandScript>(b, second).transform.parent);
    Assert.Null(copy.activeItem);
    // A late client opening its drop map leaves A's locked cursor locked.
    Step(ws, 0);
    var late = Scenes.Game(World.P);
    // The late scene joins the room a is in, read while a's scene is active.
    a.In(() => PhotonNetwork.CurrentRoom).Join(late);
    Play.Frames(2, a.scene, b.scene, late);
    // toggleMap is static, so it is read with the late scene active.
    Assert.True(World.In(late, () => MapScript.toggleMap));
    Assert.Equal(CursorLockMode.Locked, a.In(() => Cursor.lockState));
  }

  [Fact]
  public void QAndEMoveTheBorderAndSwitchAndFDropsTheHeldWand() {
    var w = World.Offline();
    var p = w.player;
    var border = (RectTransform)GameObject.FindGameObjectWithTag("Selection Border").transform;
    var a = w.PickUp(0);
    // Slots lie 50 apart from x -240 at slot 0; E moves to slot 1 at -190, which is empty, so a is
    // hidden and nothing is held.
    w.Tap(KeyCode.E);
    Assert.Equal(new Vector2(-190, 40), border.anchoredPosition);
    Assert.Null(p.activeItem);
    Assert.Null(p.activeWandObj);
    Assert.False(a.gameObject.activeSelf);
    // From slot 1, two Q taps reach slot 0 and then wrap to slot 4 at -240 + 4 × 50 = -40.
    Taps(w, KeyCode.Q, KeyCode.Q);
    Assert.Equal(new Vector2(-40, 40), border.anchoredPosition);
    // E wraps from slot 4 back to slot 0, where a is shown again in the hand.
    Taps(w, KeyCode.E);
    Assert.Equal(new Vector2(-240, 40), border.anchoredPosition);
    Assert.Equal(a.gameObject, p.activeItem);
    Assert.True(a.gameObject.activeSelf);
    Assert.Equal(Vector3.zero, a.transform.localPosition);
    w.Tap(KeyCode.F);
    Assert.Null(p.activeItem);
    Assert.Null(p.inventory[0]);
    w.Seconds(2);
    Assert.Equal(Vector3.zero, a.GetComponent<Rigidbody>().velocity);
    Assert.InRange(a.transform.position.y, 0, 4);
    // R picks a up again where it landed, and it returns to slot 0.
    Taps(w, KeyCode.R);
    Assert.Equal(a.gameObject, p.inventory[0]);
  }

  [Fact]
  public void HudSlotsClearOnDropRightClickAndDefeat() {
    var w = World.Offline();
    var p = w.player;
    var hud = w.Find<ItemDisplays>();
    var a = w.PickUp(0);
    // Two E taps select slot 2, so c fills slot 2 and slot 1 stays empty: a pickup goes to the
    // selected slot.
    Taps(w, KeyCode.E, KeyCode.E);
    var c = w.PickUp(2);
    AssertSlots(hud, a, null, c);
    w.Tap(KeyCode.E);
    var d = w.PickUp(3);
    w.Tap(KeyCode.E);
    var b = w.PickUp(1);
    // Two Q taps from slot 4 select slot 2, so F drops c.
    Taps(w, KeyCode.Q, KeyCode.Q);
    w.Tap(KeyCode.F);
    AssertSlots(hud, a, null, null, d, b);
    // E selects slot 3, making d the held wand.
    Taps(w, KeyCode.E);
    var click = new PointerEventData { button = PointerEventData.InputButton.Left, pointerEnter = hud.slots[0].gameObject };
    // A left click on a slot leaves the inventory unchanged.
    hud.OnPointerClick(click);
    Assert.Equal(a.gameObject, p.inventory[0]);
    click.button = PointerEventData.InputButton.Right;
    hud.OnPointerClick(click);
    // The right-click drop shows only after a frame.
    w.Frames(1);
    Assert.Null(p.inventory[0]);
    Assert.Null(a.transform.parent);
    // Dropping a from an unselected slot keeps d in hand.
    Assert.Equal(d.gameObject, p.activeItem);
    AssertSlots(hud, null, null, null, d, b);
    w.Tap(KeyCode.F);
    Assert.Null(d.transform.parent);
    AssertSlots(hud, null, null, null, null, b);
    // 100 damage from full health defeats the player, which empties every slot.
    p.DoDamage(100);
    w.Frames(1);
    AssertSlots(hud);
    Assert.All(p.inventory, Assert.Null);
    w.Seconds(1);
    // A second later b lies unparented, more than 5 from the player.
    Assert.True(!b.transform.parent && (b.transform.position - p.transform.position).magnitude > 5);
  }
}
