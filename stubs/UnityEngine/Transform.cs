// Stand-in for the Unity engine's transform hierarchy (no shear), and RectTransform for UI objects.
using System.Collections.Generic;

namespace UnityEngine {
  public class Transform : Component {
    Vector3 localPos, localScl = Vector3.one;
    Quaternion localRot = Quaternion.identity;
    Transform parentTransform;
    internal readonly List<Transform> children = new();

    public Vector3 localPosition { get => localPos; set => localPos = value; }
    public Quaternion localRotation { get => localRot; set => localRot = value.Normalized(); }
    public Vector3 localScale { get => localScl; set => localScl = value; }
    public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }
    public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScl) : localScl;

    public Vector3 position {
      get => parent ? parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPos) : localPos;
      set {
        if (!parent) { localPos = value; return; }
        Vector3 p = Quaternion.Inverse(parent.rotation) * (value - parent.position), s = parent.lossyScale;
        localPos = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
      }
    }

    public Quaternion rotation {
      get => parent ? parent.rotation * localRot : localRot;
      set => localRot = parent ? (Quaternion.Inverse(parent.rotation) * value.Normalized()).Normalized() : value.Normalized();
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    /// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
    public Transform parent { get => parentTransform; set => SetParent(value, true); }

    public void SetParent(Transform p, bool worldPositionStays) {
      Vector3 pos = position, scl = lossyScale;
      Quaternion rot = rotation;
      parentTransform?.children.Remove(this);
      parentTransform = p;
      p?.children.Add(this);
      if (!worldPositionStays) return;
      position = pos;
      rotation = rot;
      Vector3 ps = p ? p.lossyScale : Vector3.one;
      localScl = new Vector3(scl.x / ps.x, scl.y / ps.y, scl.z / ps.z);
    }

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public bool IsChildOf(Transform t) => this == t || (parent && parent.IsChildOf(t));
    public void Rotate(Vector3 eulers) => localRotation = localRot * Quaternion.Euler(eulers);
    public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);
  }

  /// <summary>
  /// In this stub, sizeDelta and anchoredPosition are plain fields that move or size nothing. In
  /// Unity they are properties that drive the rect's layout.
  /// </summary>
  public class RectTransform : Transform {
    public Vector2 sizeDelta;
    public Vector2 anchoredPosition;
  }
}
