// Stand-in for the Unity engine's cameras, render data (materials, shaders, textures, renderers,
// lines, particles) and the Animator, whose animation events the host binds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  /// <summary>
  /// In this stub, a perspective ray off the centre has a direction that is not normalized and
  /// starts at the camera position. Unity gives a unit direction that starts on the near clip
  /// plane.
  /// </summary>
  public class Camera : Behaviour {
    public bool orthographic;
    public float orthographicSize = 5, fieldOfView = 60;

    /// <summary>The enabled camera tagged "MainCamera" in the running scene.</summary>
    public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);

    public Ray ViewportPointToRay(Vector3 p) {
      Transform t = transform;
      float aspect = (float)Screen.width / Screen.height, dx = (p.x - 0.5f) * 2, dy = (p.y - 0.5f) * 2;
      if (orthographic)
        return new Ray(t.position + t.right * (dx * orthographicSize * aspect) + t.up * (dy * orthographicSize), t.forward);
      float h = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
      return new Ray(t.position, t.forward + t.right * (dx * h * aspect) + t.up * (dy * h));
    }

    public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(new Vector3(p.x / Screen.width, p.y / Screen.height));
  }

  public class Shader : Object {
    /// <summary>
    /// Any name gives a new shader here. Unity's Shader.Find returns null when no shader of that
    /// name exists.
    /// </summary>
    public static Shader Find(string name) => new() { name = name };
  }

  public class Texture : Object { }

  public class Material : Object {
    public Shader shader;
    public Texture mainTexture;
    readonly Dictionary<string, float> floats = new();
    public Material(Shader shader) { this.shader = shader; }
    /// <summary>
    /// True here only for floats set through SetFloat. Unity checks the properties the material's
    /// shader declares.
    /// </summary>
    public bool HasProperty(string property) => floats.ContainsKey(property);
    public float GetFloat(string property) => floats.TryGetValue(property, out var v) ? v : 0;
    public void SetFloat(string property, float value) => floats[property] = value;
  }

  public class Renderer : Component {
    public Material[] materials = new Material[1];
    public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
  }

  public class MeshRenderer : Renderer { }
  public class SkinnedMeshRenderer : Renderer { }

  public class LineRenderer : Renderer {
    public Vector3[] positions = new Vector3[2];
    public void SetPosition(int index, Vector3 position) => positions[index] = position;
    public Vector3 GetPosition(int index) => positions[index];
  }

  public class ParticleSystem : Component {
    [SerializeField] Color color = Color.white;
    public MainModule main => new(this);

    public struct MainModule {
      readonly ParticleSystem system;
      internal MainModule(ParticleSystem system) { this.system = system; }
      public Color startColor { get => system.color; set => system.color = value; }
    }
  }

  /// <summary>Keeps the parameters and layer weights for the host to read. Animation events are
  /// bound by the host: the message of a trigger, or of a bool turning false, goes to the
  /// animator's object on the next frame.</summary>
  public class Animator : Behaviour {
    public Dictionary<string, string> events = new();
    readonly Dictionary<string, object> parameters = new();
    readonly Dictionary<int, float> layers = new();
    readonly List<(int frame, string message)> pending = new();

    void Queue(string name) {
      if (events.TryGetValue(name, out var message)) pending.Add((gameObject.scene?.frameCount ?? 0, message));
    }

    public void SetFloat(string name, float value) => parameters[name] = value;
    public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0;
    public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
    public void SetTrigger(string name) { parameters[name] = true; Queue(name); }
    public void SetBool(string name, bool value) {
      if (!value && GetBool(name)) Queue(name);
      parameters[name] = value;
    }
    public void SetLayerWeight(int layer, float weight) => layers[layer] = weight;
    public float GetLayerWeight(int layer) => layers.TryGetValue(layer, out var w) ? w : 0;

    internal void Fire(int frame) {
      var due = pending.Where(p => p.frame < frame).ToArray();
      pending.RemoveAll(p => p.frame < frame);
      foreach (var p in due) gameObject.SendMessage(p.message);
    }
  }
}
