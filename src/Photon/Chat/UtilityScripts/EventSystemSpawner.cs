/*
 * At start, creates an EventSystem object with a standalone input module when the scene has none,
 * so UI elements can receive pointer and click events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Photon.Chat.UtilityScripts {
  public class EventSystemSpawner : MonoBehaviour {
    void Start() {
      EventSystem esObj = FindObjectOfType<EventSystem>();

      if (esObj == null) {
        GameObject eventSystem = new("EventSystem");
        eventSystem.AddComponent<EventSystem>();
        eventSystem.AddComponent<StandaloneInputModule>();
      }
    }
  }
}
