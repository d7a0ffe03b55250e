// Stand-in for the Unity engine's scenes and frame loop, and for the per-scene services the
// scripts read: Time, Input, Cursor, Screen, Debug. The host builds scenes, sets input and runs
// frames; several scenes can run side by side (one per network client). Each scene keeps its own
// values of the game scripts' static fields (the writable static fields of MonoBehaviour classes
// outside the stand-ins), put in place whenever it becomes the running one, as if each client ran
// in its own process; a new scene starts from the fields' initial values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement {
  public class Scene {
    public string name;
    static Scene running, holder;
    static readonly Dictionary<FieldInfo, object> initial = new();
    static int assemblies;
    readonly Dictionary<FieldInfo, object> statics = new();
    static readonly Dictionary<string, Action> builders = new();
    /// <summary>Runs at the start of each scene's frame: the network stand-in delivers messages here.</summary>
    internal static Action<Scene> beforeFrame;

    internal readonly List<GameObject> objects = new();
    internal readonly List<Coroutine> coroutines = new();
    internal readonly List<Object> destroyQueue = new();
    internal readonly HashSet<(Collider, Collider)> touching = new();
    internal int frameCount;
    internal object client;
    bool loading;
    string pendingLoad;

    public readonly Input input = new();
    public bool cursorVisible = true;
    public CursorLockMode cursorLockState;

    public Scene(string name) { this.name = name; }

    /// <summary>The running scene; setting it puts its values of the game scripts' statics in place.</summary>
    internal static Scene current {
      get => running;
      set {
        running = value;
        if (value == null || value == holder) return;
        FindStatics();
        foreach (var f in initial.Keys) {
          if (holder != null) holder.statics[f] = f.GetValue(null);
          f.SetValue(null, value.statics.TryGetValue(f, out var v) ? v : initial[f]);
        }
        holder = value;
      }
    }

    /// <summary>Notes, with their initial values, the game scripts' static fields in newly loaded assemblies.</summary>
    static void FindStatics() {
      Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
      if (loaded.Length == assemblies) return;
      assemblies = loaded.Length;
      string stubs = typeof(MonoBehaviour).Assembly.GetName().Name;
      foreach (var t in loaded.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs)).SelectMany(a => a.GetTypes()))
        if (t.IsSubclassOf(typeof(MonoBehaviour)) && !t.ContainsGenericParameters)
          foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            if (!f.IsInitOnly && !f.IsLiteral && !initial.ContainsKey(f)) initial[f] = f.GetValue(null);
    }

    /// <summary>Registers how the scene of that name is built, for SceneManager.LoadScene.</summary>
    public static void Register(string name, Action build) => builders[name] = build;

    /// <summary>Builds the scene as the engine loads it: all objects first, then Awake and OnEnable.</summary>
    public void Build(Action build) {
      current = this;
      loading = true;
      build();
      loading = false;
      foreach (var go in objects.Where(g => !g.transform.parent).ToArray()) Awaken(go, false);
    }

    /// <summary>Advances the shared clock by dt and runs one frame of each scene.</summary>
    public static void Step(float dt, params Scene[] scenes) {
      Time.deltaTime = dt;
      Time.time += dt;
      foreach (var s in scenes) s.Frame();
    }

    void Frame() {
      current = this;
      frameCount++;
      // Start comes before the network dispatch (as in the engine), and again for what the messages made.
      StartNew();
      beforeFrame?.Invoke(this);
      StartNew();
      // One physics step a frame: FixedUpdate, then the simulation and its trigger messages.
      Send("FixedUpdate");
      Physics.Simulate(this);
      Send("Update");
      foreach (var a in objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Animator>().ToArray()) a.Fire(frameCount);
      foreach (var c in coroutines.ToArray()) c.Step(frameCount);
      coroutines.RemoveAll(c => c.done);
      Send("LateUpdate");
      foreach (var o in destroyQueue.ToArray()) DestroyNow(o);
      destroyQueue.Clear();
      if (pendingLoad != null) Load();
      input.EndFrame();
    }

    void StartNew() {
      foreach (var b in Behaviours()) if (!b.started) { b.started = true; MonoBehaviour.Call(b, "Start"); }
    }

    MonoBehaviour[] Behaviours() =>
      objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToArray();

    void Send(string message) {
      foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) MonoBehaviour.Call(b, message);
    }

    internal void LoadScene(string sceneName) => pendingLoad = sceneName;

    void Load() {
      foreach (var go in objects.Where(g => !g.transform.parent).ToArray()) DestroyNow(go);
      coroutines.Clear();
      touching.Clear();
      name = pendingLoad;
      pendingLoad = null;
      Build(builders[name]);
    }

    /// <summary>Awake and OnEnable for what has just become active; a reactivation also re-enables.</summary>
    internal void Awaken(GameObject go, bool reactivate) {
      if (loading || !go.activeInHierarchy) return;
      foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) {
        if (!b.awoken) {
          b.awoken = true;
          MonoBehaviour.Call(b, "Awake");
          if (b.enabled) MonoBehaviour.Call(b, "OnEnable");
        } else if (reactivate && b.enabled) MonoBehaviour.Call(b, "OnEnable");
      }
      foreach (var child in go.transform.children.ToArray()) Awaken(child.gameObject, reactivate);
    }

    internal void Disable(GameObject go) {
      foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) if (b.awoken && b.enabled) MonoBehaviour.Call(b, "OnDisable");
      foreach (var child in go.transform.children.ToArray()) if (child.gameObject.active) Disable(child.gameObject);
    }

    internal static void DestroyNow(Object obj) {
      if (!obj) return;
      if (obj is Component c) {
        c.destroyed = true;
        c.gameObject.components.Remove(c);
        return;
      }
      var go = (GameObject)obj;
      if (go.scene != null && go.activeInHierarchy) go.scene.Disable(go);
      go.transform.parent?.children.Remove(go.transform);
      Destroy(go);
    }

    static void Destroy(GameObject go) {
      foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
      go.destroyed = true;
      foreach (var c in go.components) c.destroyed = true;
      go.scene?.objects.Remove(go);
    }
  }

  public static class SceneManager {
    public static Scene GetActiveScene() => Scene.current;
    public static void SetActiveScene(Scene scene) => Scene.current = scene;
    /// <summary>Loads the scene at the end of the frame, through the builder the host registered.</summary>
    public static void LoadScene(string sceneName) => Scene.current.LoadScene(sceneName);
  }
}

namespace UnityEngine {
  using UnityEngine.SceneManagement;

  public static class Time {
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static float unscaledTime => time;
  }

  public enum KeyCode { E, F, Q, R, Escape, LeftShift }

  /// <summary>Input of the running scene; the host sets what is held, the axes and the mouse.</summary>
  public class Input {
    public readonly Dictionary<string, float> axes = new();
    /// <summary>Held keys (KeyCode), buttons (their names) and mouse buttons (their numbers).</summary>
    public readonly HashSet<object> held = new();
    public Vector3 mouse;
    readonly HashSet<object> before = new();

    internal void EndFrame() { before.Clear(); before.UnionWith(held); }

    static Input In => Scene.current.input;
    static bool Down(object k) => In.held.Contains(k) && !In.before.Contains(k);
    static bool Up(object k) => !In.held.Contains(k) && In.before.Contains(k);

    public static float GetAxis(string axisName) => In.axes.TryGetValue(axisName, out var v) ? v : 0;
    public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    public static bool GetKey(KeyCode key) => In.held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Down(key);
    public static bool GetButton(string buttonName) => In.held.Contains(buttonName);
    public static bool GetButtonDown(string buttonName) => Down(buttonName);
    public static bool GetButtonUp(string buttonName) => Up(buttonName);
    public static bool GetMouseButtonDown(int button) => Down(button);
    public static Vector3 mousePosition => In.mouse;
  }

  public enum CursorLockMode { None, Locked }

  public static class Cursor {
    public static bool visible { get => Scene.current.cursorVisible; set => Scene.current.cursorVisible = value; }
    public static CursorLockMode lockState { get => Scene.current.cursorLockState; set => Scene.current.cursorLockState = value; }
  }

  public static class Screen {
    public static int width = 1920, height = 1080;
    public static bool lockCursor {
      get => Cursor.lockState == CursorLockMode.Locked;
      set => Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None;
    }
  }

  public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
  }
}
