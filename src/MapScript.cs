/*
 * The drop map, on the object tagged "Map Cam" with the top-down map camera. toggleMap is true
 * while the map is shown. While it is open, a left click places the pin, and moves its marker, on
 * the ground under the mouse; another click moves it.
 */
using UnityEngine;

public class MapScript : MonoBehaviour {
  public static bool toggleMap;

  public Camera mapCamera;
  public Transform pin;

  private bool pinPlaced;
  private Vector3 pinPosition;

  void Update() {
    if (!toggleMap || !Input.GetMouseButtonDown(0)) return;
    Ray ray = mapCamera.ScreenPointToRay(Input.mousePosition);
    if (Physics.Raycast(ray, out RaycastHit hit)) {
      pinPlaced = true;
      pinPosition = hit.point;
      if (pin) {
        pin.gameObject.SetActive(true);
        pin.position = hit.point;
      }
    }
  }

  public void OpenMapForPlayerToChooseLocationForDrop() {
    toggleMap = true;
    mapCamera.enabled = true;
    pinPlaced = false;
    if (pin) pin.gameObject.SetActive(false);
  }

  public void CloseMapForPlayerToChooseLocationForDrop() {
    toggleMap = false;
    mapCamera.enabled = false;
  }

  public bool HasPinBeenPlaced() {
    return pinPlaced;
  }

  public Vector3 GetWorldPositionOfPin() {
    return pinPosition;
  }
}
