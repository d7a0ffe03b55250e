/*
 * Base of the items a player can hold. The item's Rigidbody is kinematic while it is picked up, so
 * a held item rides in the hand and a dropped one takes the drop force. The DropItem RPC makes the
 * player with the given actor number drop the item with the given view id on this client.
 */
using Photon.Pun;
using UnityEngine;

public class ItemScript : MonoBehaviourPun {
  public bool pickedUp;
  public bool isActive;
  public GameObject myOwner;

  private Rigidbody body;

  protected void Start() {
    body = GetComponent<Rigidbody>();
  }

  protected void Update() {
    if (body) body.isKinematic = pickedUp;
  }

  [PunRPC]
  public void DropItem(int ownerActorNumber, int itemViewID, float forceMagnitude, Vector3 direction) {
    // The item is found by its id: WandScript sends this on the new wand's view for the one it replaces.
    PhotonView item = PhotonView.Find(itemViewID);
    if (!item) return;
    foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player")) {
      PlayerBase playerBase = player.GetComponent<PlayerBase>();
      if (playerBase && playerBase.photonView.Owner.ActorNumber == ownerActorNumber) {
        playerBase.DropItem(item.gameObject, forceMagnitude, direction);
      }
    }
  }
}
