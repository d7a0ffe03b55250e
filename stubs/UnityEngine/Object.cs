// Stand-in for the Unity engine's object model: objects, game objects, components, behaviours,
// coroutines, Instantiate (a deep copy, as the serializer makes it) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public enum HideFlags { None = 0, HideInHierarchy = 1 }

  public class Object {
    public virtual string name { get; set; }
    public HideFlags hideFlags;
    internal bool destroyed;
    static int count;
    internal readonly int id = ++count;

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;
    public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object =>
      Instantiate(original, parent, t => { t.position = position; t.rotation = rotation; });

    static T Instantiate<T>(T original, Transform parent, Action<Transform> place) where T : Object {
      GameObject source = original as GameObject ?? (original as Component).gameObject;
      // Unity names the copied root "name(Clone)", but this stub gives every copy, the root
      // included, the source's name unchanged.
      GameObject copy = Clone(source, parent ? parent.gameObject.scene : Scene.current, null, parent, place);
      return original is GameObject ? copy as T : copy.GetComponent(original.GetType()) as T;
    }

    /// <summary>Copies a hierarchy into a scene; references inside it point at the copies. beforeAwake
    /// runs on the copy before its Awake (the network stand-in sets its view there).</summary>
    internal static GameObject Clone(GameObject source, Scene scene, Action<GameObject> beforeAwake, Transform parent = null, Action<Transform> place = null) {
      var map = new Dictionary<Object, Object>();
      GameObject root = CopyTree(source, scene, map);
      foreach (var pair in map)
        if (pair.Key is Component from && from is not Transform)
          CopyFields(from, pair.Value, map);
      if (parent) root.transform.SetParent(parent, false);
      place?.Invoke(root.transform);
      beforeAwake?.Invoke(root);
      scene?.Awaken(root, false);
      return root;
    }

    static GameObject CopyTree(GameObject source, Scene scene, Dictionary<Object, Object> map) {
      var go = new GameObject(source.name, scene, source.transform is RectTransform) { tag = source.tag, active = source.active, hideFlags = source.hideFlags };
      map[source] = go;
      Transform from = source.transform, to = go.transform;
      map[from] = to;
      to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
      to.hideFlags = from.hideFlags;
      if (from is RectTransform rf) { ((RectTransform)to).sizeDelta = rf.sizeDelta; ((RectTransform)to).anchoredPosition = rf.anchoredPosition; }
      foreach (Component c in source.components)
        if (c is not Transform) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType()));
      foreach (Transform child in from.children)
        CopyTree(child.gameObject, scene, map).transform.SetParent(to, false);
      return go;
    }

    static IEnumerable<FieldInfo> SerializedFields(Type t) {
      for (; t != null && t != typeof(Object); t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized) yield return f;
    }

    static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
      foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
    }

    static object CopyValue(object v, Dictionary<Object, Object> map) {
      switch (v) {
        case null: return null;
        case Object o: return map.TryGetValue(o, out var m) ? m : o;
        case Array a:
          var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
          for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
          return arr;
        case IList l when v.GetType().IsGenericType:
          var list = (IList)Activator.CreateInstance(v.GetType());
          foreach (var e in l) list.Add(CopyValue(e, map));
          return list;
      }
      if (!IsSerializableClass(v.GetType())) return v;
      object copy = RuntimeHelpers.GetUninitializedObject(v.GetType());
      CopyFields(v, copy, map);
      return copy;
    }

    static bool IsSerializableClass(Type t) => t.IsClass && t.IsSerializable && t.Assembly != typeof(object).Assembly;

    /// <summary>As the serializer does: null public lists, arrays and serializable classes become empty ones.</summary>
    internal static void FillSerialized(object o) {
      foreach (var f in SerializedFields(o.GetType())) {
        if (f.GetValue(o) != null) continue;
        Type t = f.FieldType;
        if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
        else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
        else if (IsSerializableClass(t) && !typeof(Object).IsAssignableFrom(t)) { var s = RuntimeHelpers.GetUninitializedObject(t); FillSerialized(s); f.SetValue(o, s); }
      }
    }

    public static void Destroy(Object obj) {
      Scene scene = obj is GameObject g ? g.scene : (obj as Component)?.gameObject.scene;
      if (scene != null) scene.destroyQueue.Add(obj);
      else Scene.DestroyNow(obj);
    }

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object =>
      Scene.current?.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray() ?? new T[0];
  }

  public sealed class GameObject : Object {
    public string tag = "Untagged";
    internal bool active = true;
    internal Scene scene;
    internal readonly List<Component> components = new();
    public Transform transform { get; private set; }

    public GameObject(string name = "New Game Object") : this(name, Scene.current, false) { }
    public GameObject(string name, params Type[] types) : this(name, Scene.current, types.Contains(typeof(RectTransform))) {
      foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    internal GameObject(string name, Scene scene, bool rect) {
      this.name = name;
      this.scene = scene;
      transform = (Transform)Attach(rect ? new RectTransform() : new Transform());
      scene?.objects.Add(this);
    }

    internal Component Attach(Component c) { c.gameObject = this; components.Add(c); return c; }

    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) {
      if (value == active) return;
      bool was = activeInHierarchy;
      active = value;
      if (scene != null && was != activeInHierarchy) {
        if (value) scene.Awaken(this, true);
        else scene.Disable(this);
      }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type t) {
      Component c = Attach((Component)Activator.CreateInstance(t));
      FillSerialized(c);
      if (scene != null && activeInHierarchy) scene.Awaken(this, false);
      return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() =>
      components.OfType<T>().Concat(transform.children.Where(c => c.gameObject.activeInHierarchy).SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

    public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    /// <summary>
    /// Any string works as a tag here, and one that matches no object gives an empty array, while
    /// Unity throws for a tag not defined in the project.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag) =>
      Scene.current?.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray() ?? new GameObject[0];

    /// <summary>Calls the method of that name on every behaviour of this object.</summary>
    public void SendMessage(string methodName) {
      // This stub does nothing when no behaviour has the method, while Unity's SendMessage by
      // default logs an error when no receiver is found.
      foreach (var b in components.OfType<MonoBehaviour>().ToArray()) MonoBehaviour.Call(b, methodName);
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    /// <summary>
    /// The tag here can only be read, while Unity's Component.tag can also be set, and setting it
    /// changes the game object's tag.
    /// </summary>
    public string tag => gameObject.tag;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
  }

  public class Behaviour : Component {
    [SerializeField] bool isEnabled = true;
    public bool enabled {
      get => isEnabled;
      set {
        if (value == isEnabled) return;
        isEnabled = value;
        if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy) MonoBehaviour.Call(m, value ? "OnEnable" : "OnDisable");
      }
    }
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy && !destroyed;
  }

  public class MonoBehaviour : Behaviour {
    internal bool awoken, started;
    static readonly Dictionary<(Type, string, int), MethodInfo> methods = new();

    public Coroutine StartCoroutine(IEnumerator routine) {
      // The coroutine is started even when the game object is inactive, while Unity refuses to
      // start a coroutine on an inactive object and logs an error.
      var co = new Coroutine(this, routine);
      co.Advance();
      if (!co.done) gameObject.scene?.coroutines.Add(co);
      return co;
    }

    public void StopCoroutine(Coroutine routine) => routine.done = true;

    /// <summary>Calls a message method the engine would call, whatever its visibility; an exception is
    /// logged and the frame goes on, as in the engine.</summary>
    internal static bool Call(MonoBehaviour b, string name, params object[] args) {
      var key = (b.GetType(), name, args.Length);
      if (!methods.TryGetValue(key, out var m)) {
        for (Type t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
          m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
        methods[key] = m;
      }
      if (m == null) return false;
      try { m.Invoke(b, args); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
      return true;
    }
  }

  public class Coroutine {
    readonly MonoBehaviour owner;
    readonly IEnumerator routine;
    internal bool done;
    int frame;
    float until;
    Coroutine waitFor;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

    internal void Advance() {
      frame = owner.gameObject.scene?.frameCount ?? 0;
      waitFor = null;
      until = 0;
      try {
        if (!routine.MoveNext()) { done = true; return; }
      } catch (Exception e) { done = true; Debug.LogException(e); return; }
      // Anything else that is yielded, an IEnumerator included, only waits one frame here, while
      // Unity runs a yielded IEnumerator as a nested coroutine and waits for it to finish.
      switch (routine.Current) {
        case WaitForSeconds w: until = Time.time + w.seconds; break;
        case WaitForSecondsRealtime w: until = Time.unscaledTime + w.seconds; break;
        case Coroutine c: waitFor = c; break;
      }
    }

    /// <summary>Resumes the coroutine if what it waits for is over; it runs at most once a frame.</summary>
    internal void Step(int frameCount) {
      if (done || !owner || !owner.gameObject.activeInHierarchy) { done = true; return; }
      if (frame < frameCount && Time.time >= until && (waitFor == null || waitFor.done)) Advance();
    }
  }

  public class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public class WaitForSecondsRealtime {
    internal readonly float seconds;
    public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
  }

  public class PropertyAttribute : Attribute { }
  public class HideInInspector : Attribute { }
  public class SerializeField : Attribute { }
  public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
  public class ExecuteInEditMode : Attribute { }
  /// <summary>
  /// The type is ignored, so AddComponent adds no required component here, while Unity adds the
  /// required component automatically.
  /// </summary>
  public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
