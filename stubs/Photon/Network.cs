// Stand-in for Photon PUN and its cloud server: one in-process room that several clients join,
// each client running its own engine scene. What a client sends reaches the other clients' inboxes
// and runs at the start of their next frame, in the order sent; buffered messages are replayed to a
// client that joins later. Leaving a room removes the room's networked objects from the leaving
// client's scene. A scene in no room is offline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ExitGames.Client.Photon {
  public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime {
  public class Player {
    public int ActorNumber { get; internal set; }
    public Hashtable CustomProperties { get; } = new();
    /// <summary>Every client holds the same Player, so every client sees the change.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet) {
      foreach (var p in propertiesToSet) CustomProperties[p.Key] = p.Value;
    }
  }

  public class AppSettings {
    public string AppIdChat;
  }

  public class ServerSettings {
    public AppSettings AppSettings = new();
  }

  public class Room {
    public Dictionary<int, Player> Players { get; } = new();
    internal readonly List<Client> clients = new();
    internal readonly List<(int viewID, Action<Client> message)> buffer = new();
    internal readonly Dictionary<int, int> viewOwners = new();
    internal int nextViewID = 1001;
    int nextActor = 1;

    internal Client master => clients.FirstOrDefault();

    /// <summary>The scene's client joins: it gets the next actor number and the buffered messages.</summary>
    public Player Join(Scene scene) {
      Scene.beforeFrame = Client.Deliver;
      Client c = Client.Of(scene);
      c.room = this;
      c.player = new Player { ActorNumber = nextActor++ };
      Players[c.player.ActorNumber] = c.player;
      clients.Add(c);
      foreach (var (_, message) in buffer) c.inbox.Enqueue(() => message(c));
      return c.player;
    }

    internal void Send(Client from, int viewID, bool buffered, Action<Client> message) {
      foreach (var c in clients) if (c != from) c.inbox.Enqueue(() => message(c));
      if (buffered) buffer.Add((viewID, message));
    }

    /// <summary>Removes the view from every other scene, and its buffered messages.</summary>
    internal void Remove(Client from, int viewID) {
      buffer.RemoveAll(b => b.viewID == viewID);
      viewOwners.Remove(viewID);
      Send(from, viewID, false, c => { var v = PhotonView.In(c.scene, viewID); if (v) UnityEngine.Object.Destroy(v.gameObject); });
    }
  }

  internal class Client {
    internal Scene scene;
    internal Room room;
    internal Player player = new() { ActorNumber = -1 };
    internal readonly Queue<Action> inbox = new();

    internal static Client Of(Scene scene) => (Client)(scene.client ??= new Client { scene = scene });

    internal static void Deliver(Scene scene) {
      var inbox = Of(scene).inbox;
      while (inbox.Count > 0) inbox.Dequeue()();
    }
  }
}

namespace Photon.Pun {
  public enum RpcTarget { All, Others, AllBuffered, OthersBuffered }

  [AttributeUsage(AttributeTargets.Method)]
  public class PunRPC : Attribute { }

  public static class PhotonNetwork {
    /// <summary>The stand-in for the Resources folder: prefabs by name ("player", "Wands/...").</summary>
    public static readonly Dictionary<string, GameObject> prefabs = new();
    public static ServerSettings PhotonServerSettings = new();

    internal static Client Local => Client.Of(SceneManager.GetActiveScene());
    public static bool IsConnected => Local.room != null;
    public static bool IsMasterClient => IsConnected && Local.room.master == Local;
    public static Player LocalPlayer => Local.player;
    public static Room CurrentRoom => Local.room;
    public static double Time => UnityEngine.Time.time;

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation) =>
      Spawn(prefabName, position, rotation, LocalPlayer.ActorNumber);

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation) =>
      Spawn(prefabName, position, rotation, 0);

    /// <summary>Makes the prefab in every client's scene under new view ids (one a view); the owner 0 is the room.</summary>
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner) {
      Client local = Local;
      Room room = local.room;
      GameObject prefab = prefabs[prefabName];
      int id = room.nextViewID, count = prefab.GetComponentsInChildren<PhotonView>().Length;
      room.nextViewID += count;
      for (int i = 0; i < count; i++) room.viewOwners[id + i] = owner;
      Func<Client, GameObject> make = c => UnityEngine.Object.Clone(prefab, c.scene, go => {
        PhotonView[] views = go.GetComponentsInChildren<PhotonView>();
        for (int i = 0; i < views.Length; i++) { views[i].ViewID = id + i; views[i].ownerActor = owner; }
      }, null, t => { t.position = position; t.rotation = rotation; });
      room.Send(local, id, true, c => make(c));
      return make(local);
    }

    public static void Destroy(PhotonView view) {
      Client local = Local;
      if (local.room != null) local.room.Remove(local, view.ViewID);
      UnityEngine.Object.Destroy(view.gameObject);
    }

    /// <summary>Leaves the room: the master role passes on, this client's objects leave the others' scenes,
    /// and every object made through the network in the room leaves this client's scene.</summary>
    public static void LeaveRoom() {
      Client local = Local;
      Room room = local.room;
      foreach (var id in room.viewOwners.Keys) {
        PhotonView v = PhotonView.In(local.scene, id);
        if (v) Scene.DestroyNow(v.gameObject);
      }
      room.clients.Remove(local);
      room.Players.Remove(local.player.ActorNumber);
      foreach (var id in room.viewOwners.Where(v => v.Value == local.player.ActorNumber).Select(v => v.Key).ToArray()) room.Remove(local, id);
      local.inbox.Clear();
      local.room = null;
    }
  }

  public class PhotonView : MonoBehaviour {
    public int ViewID;
    /// <summary>The owner's actor number; 0 for a room object, which the master client owns.</summary>
    internal int ownerActor;

    Client client => Client.Of(gameObject.scene ?? SceneManager.GetActiveScene());
    public int OwnerActorNr => Owner?.ActorNumber ?? 0;
    public Player Owner => client.room == null ? client.player : ownerActor == 0 ? client.room.master.player : client.room.Players.GetValueOrDefault(ownerActor);
    public bool IsMine => client.room == null || Owner == client.player;

    internal static PhotonView In(Scene scene, int viewID) =>
      scene.objects.Select(g => g.GetComponent<PhotonView>()).FirstOrDefault(v => v && v.ViewID == viewID);

    public static PhotonView Find(int viewID) => In(SceneManager.GetActiveScene(), viewID);

    /// <summary>Calls the [PunRPC] method on this view's object in each target client's scene; All runs
    /// here at once. The arguments travel as a wire carries them: an enum as its number.</summary>
    public void RPC(string methodName, RpcTarget target, params object[] parameters) {
      object[] args = parameters.Select(p => p is Enum ? Convert.ToInt32(p) : p is Array a ? a.Clone() : p).ToArray();
      int id = ViewID;
      if (target == RpcTarget.All || target == RpcTarget.AllBuffered) Invoke(gameObject, methodName, args);
      client.room?.Send(client, id, target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered, c => {
        PhotonView v = In(c.scene, id);
        if (v) Invoke(v.gameObject, methodName, args.Select(p => p is Array a ? a.Clone() : p).ToArray());
      });
    }

    static void Invoke(GameObject go, string methodName, object[] args) {
      foreach (var b in go.GetComponents<MonoBehaviour>()) {
        MethodInfo m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m == null || !m.IsDefined(typeof(PunRPC))) continue;
        try { m.Invoke(b, args); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
      }
    }
  }

  public class MonoBehaviourPun : MonoBehaviour {
    public PhotonView photonView => GetComponent<PhotonView>();
  }

  public class MonoBehaviourPunCallbacks : MonoBehaviourPun { }

  /// <summary>On the owner's client, sends its object's position and rotation each frame to the
  /// object's copies on the other clients (not buffered).</summary>
  public class PhotonTransformView : MonoBehaviourPun {
    void LateUpdate() {
      Client client = Client.Of(gameObject.scene);
      if (client.room == null || !photonView.IsMine) return;
      int id = photonView.ViewID;
      (Vector3 position, Quaternion rotation) = (transform.position, transform.rotation);
      client.room.Send(client, id, false, c => {
        PhotonView v = PhotonView.In(c.scene, id);
        if (v) (v.transform.position, v.transform.rotation) = (position, rotation);
      });
    }
  }

  public static class PunExtensions {
    public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
  }
}
