// Stand-in for the Unity engine's physics, without rotation in shapes: sphere, box and
// character-controller colliders, raycasts (through triggers), trigger messages, a falling
// Rigidbody and CharacterController.Move, both of which stop on the top of a solid collider below.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public enum ForceMode { Impulse }

  public abstract class Collider : Component {
    public bool isTrigger;
    public bool enabled = true;
    public Vector3 center;

    internal Vector3 worldCenter => transform.position + Vector3.Scale(transform.lossyScale, center);
    /// <summary>World bounds; a sphere also reports its radius.</summary>
    internal abstract (Vector3 min, Vector3 max, float radius) Bounds();

    internal bool Contains(Vector3 p) {
      var (min, max, r) = Bounds();
      return r > 0 ? (p - worldCenter).magnitude <= r : p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
    }

    internal (Vector3 min, Vector3 max, float radius) Box(Vector3 size) {
      Vector3 c = worldCenter, s = Vector3.Scale(transform.lossyScale, size) / 2;
      s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
      return (c - s, c + s, 0);
    }
  }

  public class SphereCollider : Collider {
    public float radius = 0.5f;
    internal override (Vector3 min, Vector3 max, float radius) Bounds() {
      Vector3 s = transform.lossyScale;
      float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
      return (worldCenter - Vector3.one * r, worldCenter + Vector3.one * r, r);
    }
  }

  public class BoxCollider : Collider {
    public Vector3 size = Vector3.one;
    internal override (Vector3 min, Vector3 max, float radius) Bounds() => Box(size);
  }

  /// <summary>An upright box of the controller's height and radius.</summary>
  public class CharacterController : Collider {
    public float height = 2, radius = 0.5f;
    public bool isGrounded { get; private set; }
    internal override (Vector3 min, Vector3 max, float radius) Bounds() => Box(new Vector3(radius * 2, height, radius * 2));

    /// <summary>
    /// Unlike Unity, which returns CollisionFlags and slides along colliders to the side, this Move
    /// returns nothing and passes through those colliders.
    /// </summary>
    public void Move(Vector3 motion) {
      float bottom = Bounds().min.y - transform.position.y;
      Vector3 p = transform.position + motion;
      float ground = Physics.Ground(gameObject, p, transform.position.y + bottom, p.y + bottom);
      isGrounded = !float.IsNaN(ground);
      if (isGrounded) p.y = Math.Max(p.y, ground - bottom);
      transform.position = p;
    }
  }

  public class Rigidbody : Component {
    public Vector3 velocity;
    public float mass = 1;
    public bool useGravity = true;
    bool kinematic;
    /// <summary>A body made kinematic loses its velocity.</summary>
    public bool isKinematic { get => kinematic; set { if (value && !kinematic) velocity = Vector3.zero; kinematic = value; } }
    /// <summary>
    /// The velocity changes even while the body is kinematic, so it moves once isKinematic is
    /// cleared, while Unity ignores forces on a kinematic body.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force / mass;
  }

  public static class Physics {
    /// <summary>
    /// Gravity is fixed in this stub, while Unity exposes Physics.gravity as a setting that can be
    /// changed.
    /// </summary>
    static readonly Vector3 gravity = new(0, -9.81f, 0);

    static IEnumerable<Collider> Colliders(Scene scene) =>
      scene.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled).ToArray();

    /// <summary>The highest top of a solid collider under p that lies between the two heights, or NaN.</summary>
    internal static float Ground(GameObject self, Vector3 p, float from, float to) {
      float best = float.NaN;
      foreach (var c in Colliders(self.scene)) {
        if (c.isTrigger || c.gameObject == self) continue;
        var (min, max, _) = c.Bounds();
        if (p.x < min.x || p.x > max.x || p.z < min.z || p.z > max.z) continue;
        if (max.y <= from + 0.01f && max.y >= to - 0.01f && !(max.y < best)) best = max.y;
      }
      return best;
    }

    /// <summary>The nearest solid collider the ray hits (triggers are passed through, as with the
    /// physics setting "Queries Hit Triggers" off); one it starts inside is never hit.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
      hitInfo = default;
      float best = float.MaxValue;
      foreach (var c in Colliders(Scene.current)) {
        if (c.isTrigger || c.Contains(ray.origin)) continue;
        float d = Distance(c, ray);
        if (d >= 0 && d < best) { best = d; hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c }; }
      }
      return hitInfo.collider;
    }

    static float Distance(Collider c, Ray ray) {
      var (min, max, r) = c.Bounds();
      Vector3 o = ray.origin, d = ray.direction;
      if (r > 0) {
        Vector3 m = o - c.worldCenter;
        float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - r * r);
        return disc < 0 ? -1 : -b - MathF.Sqrt(disc);
      }
      float near = float.MinValue, far = float.MaxValue;
      float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
      for (int i = 0; i < 3; i++) {
        if (Math.Abs(ds[i]) < 1e-8f) { if (os[i] < mins[i] || os[i] > maxs[i]) return -1; continue; }
        float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
        near = Math.Max(near, Math.Min(t1, t2));
        far = Math.Min(far, Math.Max(t1, t2));
      }
      return near <= far ? near : -1;
    }

    static bool Overlap(Collider a, Collider b) {
      var (amin, amax, ar) = a.Bounds();
      var (bmin, bmax, br) = b.Bounds();
      if (ar > 0 && br > 0) return (a.worldCenter - b.worldCenter).magnitude <= ar + br;
      if (ar > 0 || br > 0) {
        Vector3 c = ar > 0 ? a.worldCenter : b.worldCenter, min = ar > 0 ? bmin : amin, max = ar > 0 ? bmax : amax;
        Vector3 q = new(Math.Clamp(c.x, min.x, max.x), Math.Clamp(c.y, min.y, max.y), Math.Clamp(c.z, min.z, max.z));
        return (q - c).magnitude <= Math.Max(ar, br);
      }
      return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
    }

    static bool HasBody(Collider c) => c.GetComponent<Rigidbody>() || c.GetComponent<CharacterController>();

    /// <summary>One physics step of the scene: bodies move and fall, then the trigger messages go out.</summary>
    internal static void Simulate(Scene scene) {
      foreach (var body in scene.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Rigidbody>().ToArray()) {
        if (body.isKinematic) continue;
        if (body.useGravity) body.velocity += gravity * Time.deltaTime;
        Transform t = body.transform;
        // A trigger holds nothing up: a body with none but triggers lands on its centre.
        Collider own = body.gameObject.GetComponents<Collider>().FirstOrDefault(c => !c.isTrigger);
        float bottom = own ? own.Bounds().min.y - t.position.y : 0;
        Vector3 p = t.position + body.velocity * Time.deltaTime;
        float ground = body.velocity.y < 0 ? Ground(body.gameObject, p, t.position.y + bottom, p.y + bottom) : float.NaN;
        if (!float.IsNaN(ground)) { p.y = ground - bottom; body.velocity = Vector3.zero; }
        t.position = p;
      }

      var colliders = Colliders(scene).ToArray();
      var now = new HashSet<(Collider, Collider)>();
      for (int i = 0; i < colliders.Length; i++)
        for (int j = i + 1; j < colliders.Length; j++) {
          Collider a = colliders[i], b = colliders[j];
          if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger) || !(HasBody(a) || HasBody(b)) || !Overlap(a, b)) continue;
          var pair = a.id < b.id ? (a, b) : (b, a);
          now.Add(pair);
          Message(pair, scene.touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
        }
      foreach (var pair in scene.touching.Where(p => !now.Contains(p)).ToArray())
        if (pair.Item1 && pair.Item2) Message(pair, "OnTriggerExit");
      scene.touching.Clear();
      scene.touching.UnionWith(now);
    }

    static void Message((Collider a, Collider b) pair, string message) {
      foreach (var m in pair.a.gameObject.GetComponents<MonoBehaviour>()) MonoBehaviour.Call(m, message, pair.b);
      foreach (var m in pair.b.gameObject.GetComponents<MonoBehaviour>()) MonoBehaviour.Call(m, message, pair.a);
    }
  }
}
