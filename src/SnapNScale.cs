/*
 * Edits an object's transform through inspector fields that step by fixed amounts. OnDrawGizmos
 * copies the current position, rotation and scale into the fields on each gizmo pass. OnValidate
 * writes the fields back to the transform when one changes in the inspector, so the two stay in
 * step both ways. The hidden arrays are the step lists that the Incrementor attributes name.
 */
using UnityEngine;

public class SnapNScale : MonoBehaviour {
  [HideInInspector] public float[] unitFloats = { 0.1f, 0.25f, 0.5f, 1, 2, 5, 10 };
  [Header("Position Snap Values")]
  [Incrementor("unitFloats", "X Position")] public float xPos;
  [Incrementor("unitFloats", "Y Position")] public float yPos;
  [Incrementor("unitFloats", "Z Position")] public float zPos;


  [HideInInspector] public float[] rotFloats = { 5, 15, 30, 45, 90, 180 };
  [Header("Rotation Snap Values")]
  [Incrementor("rotFloats", "X Rotation", true)] public float xRot;
  [Incrementor("rotFloats", "Y Rotation", true)] public float yRot;
  [Incrementor("rotFloats", "Z Rotation", true)] public float zRot;

  [Incrementor("unitFloats", "Uniform Scale")] public float uniformScale = 1;


  [Header("Scale Snap Values")]
  [Incrementor("unitFloats", "X Scale")] public float xScale = 1;
  [Incrementor("unitFloats", "Y Scale")] public float yScale = 1;
  [Incrementor("unitFloats", "Z Scale")] public float zScale = 1;

  [Header("Uniform Scale Values")]
  public bool scaleWholeObject;

  void OnDrawGizmos() {
    xPos = this.transform.position.x;
    yPos = this.transform.position.y;
    zPos = this.transform.position.z;

    xRot = this.transform.eulerAngles.x;
    yRot = this.transform.eulerAngles.y;
    zRot = this.transform.eulerAngles.z;

    xScale = this.transform.localScale.x;
    yScale = this.transform.localScale.y;
    zScale = this.transform.localScale.z;

    // The uniform field shows the average of the three axes; scales of 1, 2 and 3 give 2.
    uniformScale = (transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3.0f;
  }

  void OnValidate() {
    this.transform.position = new Vector3(xPos, yPos, zPos);
    this.transform.eulerAngles = new Vector3(xRot, yRot, zRot);

    // With scaleWholeObject set, the single uniform value overwrites all three axes; otherwise the
    // per-axis fields are used.
    if (scaleWholeObject) {
      this.transform.localScale = new Vector3(uniformScale, uniformScale, uniformScale);
    } else {
      this.transform.localScale = new Vector3(xScale, yScale, zScale);
    }
  }
}
