using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class EngineTests {
  [Fact]
  public void PlayerBaseWalksSprintsTurnsAndLocksTheCursor() {
    var w = World.Offline();
    w.scene.input.axes["Vertical"] = 1;
    w.Seconds(1);
    Assert.InRange(w.player.transform.position.z, 7.5f, 8.5f);
    w.scene.input.held.Add(KeyCode.LeftShift);
    w.Seconds(1);
    Assert.InRange(w.player.transform.position.z, 22, 24);
    w.scene.input.held.Clear();
    w.scene.input.axes["Vertical"] = 0;
    w.scene.input.axes["Mouse X"] = 90 / w.player.camSpeed;
    w.scene.input.axes["Mouse Y"] = -20;
    w.Frames(1);
    w.scene.input.axes.Clear();
    w.Frames(1);
    var pivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;
    Assert.Equal(90, w.player.transform.eulerAngles.y, 1);
    Assert.Equal(45, pivot.eulerAngles.x, 1);
    w.Tap(0);
    Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    w.Tap(KeyCode.Escape);
    Assert.Equal(CursorLockMode.None, Cursor.lockState);
  }
}
