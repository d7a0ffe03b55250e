/*
 * On the main camera. Once ChangeCameraTarget has given it a target, it keeps the camera turned
 * toward that target.
 */
using UnityEngine;

public class BasicCameraBehaviour : MonoBehaviour {
  private Transform target;

  public void ChangeCameraTarget(Transform target) {
    this.target = target;
  }

  void LateUpdate() {
    if (target) transform.LookAt(target);
  }
}
