/*
 * A projectile that damages the first player it touches other than its owner. Each shot gets a
 * numeric id, stored as its object name, so it can be found again by that id. Damage is applied
 * only on the client that owns the hit player, which then sends a buffered ProjectileHit RPC with
 * the projectile id, the victim, the owner and whether the hit killed. Damage, id and owner are
 * set through the setters after spawning; until then damage is 0.
 */
using Photon.Pun;
using UnityEngine;

public class Projectile : MonoBehaviour {
  float damage = 0;
  int OwnerViewID;
  int projectileID;

  void Start() {

  }

  void OnTriggerEnter(Collider collider) {
    GameObject collision = collider.gameObject;
    if (collision.tag == "Player") {
      PhotonView playerView = collision.GetComponent<PhotonView>();

      //doesnt hit self
      if (!playerView) return;

      // Its own caster is never hit.
      if (playerView.ViewID == this.OwnerViewID) return;


      //no need to do anything if the player is not mine
      if (playerView && !playerView.IsMine) return;

      PlayerBase pb = collision.GetComponent<PlayerBase>();
      PhotonView ownerView = PhotonView.Find(OwnerViewID);
      bool killed = pb.DoDamage(damage, ownerView ? ownerView.GetComponent<PlayerBase>() : null);

      pb.photonView.RPC("ProjectileHit", RpcTarget.AllBuffered, this.projectileID, playerView.ViewID,OwnerViewID, killed);

    }
  }

  public void SetDamage(float _damage) {
    damage = _damage;
  }

  public void SetProjectileID(int _projectileID) {
    projectileID = _projectileID;
    // The object name doubles as the key that GetProjectile and the id allocator search by.
    gameObject.name = projectileID.ToString();
  }

  public void SetOwnerViewID(int _ownerViewID) {
    this.OwnerViewID = _ownerViewID;
  }

  /// <summary>
  /// Scans every object tagged "Projectile" by name and returns null when no live projectile has
  /// that id.
  /// </summary>
  public static Projectile GetProjectile(int projectileID) {
    GameObject[] projectiles = GameObject.FindGameObjectsWithTag("Projectile");

    for (int i = 0; i < projectiles.Length; i++) {
      if (projectiles[i].name == projectileID.ToString()) {
        return projectiles[i].GetComponent<Projectile>();
      }
    }
    return null;
  }

  /**
  * IDs are 500 per user
  */
  public static int GetNextAvailableProjectileID() {
    // Each actor number owns its own block of ids, so clients do not pick the same one; for actor
    // 2 the scan runs from 501 to 999 and takes the lowest id no live projectile is named.
    int basePlayerActorNumber = PhotonNetwork.LocalPlayer.ActorNumber;
    if(!PhotonNetwork.IsConnected){
      // Offline play always uses id 1.
      return 1;
    }
    GameObject[] projectiles = GameObject.FindGameObjectsWithTag("Projectile");

    for (int i = ((basePlayerActorNumber - 1) * 500 + 1); i < ((basePlayerActorNumber - 1) * 500 + 500); i++) {
      bool isUsed = false;
      for (int y = 0; y < projectiles.Length; y++) {
        if (projectiles[y].name == i.ToString()) {
          isUsed = true;
          break;
        }
      }
      if (!isUsed) {
        return i;
      }
    }

    Debug.LogError("Ran Out of Projectile IDs for this player");
    // -1 tells the caller that no free id was found.
    return -1;

  }
}
