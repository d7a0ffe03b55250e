/*
 * Destroys its own object the first time Start runs, removing that object from the scene.
 */
using UnityEngine;

namespace Photon.Chat.UtilityScripts {
  public class OnStartDelete : MonoBehaviour {
    void Start() {
      Destroy(this.gameObject);
    }
  }
}
