// The host's side of the frame loop: runs frames on scripted input.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Play {
  public const float Dt = 0.05f;

  public static void Frames(int count, params Scene[] scenes) {
    for (int i = 0; i < count; i++) Scene.Step(Dt, scenes);
  }

  public static void Seconds(float seconds, params Scene[] scenes) => Frames((int)System.Math.Ceiling(seconds / Dt), scenes);

  /// <summary>Holds a key, button or mouse button in one scene for one frame of all of them.</summary>
  public static void Tap(Scene scene, object key, params Scene[] scenes) {
    scene.input.held.Add(key);
    Frames(1, scenes.Length > 0 ? scenes : new[] { scene });
    scene.input.held.Remove(key);
  }

  /// <summary>The screen point of a ground position on the map camera.</summary>
  public static Vector3 MapPoint(Vector3 world) {
    float aspect = (float)Screen.width / Screen.height;
    return new Vector3((0.5f + world.x / (2 * Scenes.MapSize * aspect)) * Screen.width, (0.5f + world.z / (2 * Scenes.MapSize)) * Screen.height, 0);
  }
}
