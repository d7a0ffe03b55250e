// Stand-in for the Unity engine's math types: vectors, quaternions (Unity's Z-X-Y Euler order),
// colours, Mathf and a seedable Random.
using System;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    public override string ToString() => $"({x:F2}, {y:F2})";
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 down => new(0, -1, 0);
    public static Vector3 right => new(1, 0, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && v == this;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
  }

  public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
      a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
      a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      Vector3 u = new(q.x, q.y, q.z);
      Vector3 t = 2 * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    internal Quaternion Normalized() {
      float m = MathF.Sqrt(x * x + y * y + z * z + w * w);
      return m < 1e-6f ? identity : new(x / m, y / m, z / m, w / m);
    }

    static Quaternion AxisAngle(Vector3 axis, float deg) {
      float h = deg * Mathf.Deg2Rad / 2, s = MathF.Sin(h);
      return new(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
    }

    // Unity applies z, then x, then y.
    public static Quaternion Euler(float x, float y, float z) =>
      AxisAngle(Vector3.up, y) * AxisAngle(Vector3.right, x) * AxisAngle(Vector3.forward, z);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    public Vector3 eulerAngles {
      get {
        Quaternion q = Normalized();
        float sx = 2 * (q.w * q.x - q.y * q.z);
        // At a pitch of ±90 only y and z together are known: the engine puts all of it in y.
        bool gimbal = MathF.Abs(sx) >= 0.999999f;
        float ex = gimbal ? MathF.CopySign(90, sx) : MathF.Asin(sx) * Mathf.Rad2Deg;
        float ey = gimbal ? 2 * MathF.Atan2(q.y, q.w) * Mathf.Rad2Deg : MathF.Atan2(2 * (q.w * q.y + q.x * q.z), 1 - 2 * (q.x * q.x + q.y * q.y)) * Mathf.Rad2Deg;
        float ez = gimbal ? 0 : MathF.Atan2(2 * (q.w * q.z + q.x * q.y), 1 - 2 * (q.x * q.x + q.z * q.z)) * Mathf.Rad2Deg;
        return new(Wrap(ex), Wrap(ey), Wrap(ez));
      }
    }

    static float Wrap(float a) { a %= 360; return a < 0 ? a + 360 : a; }

    public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
      from = from.normalized; to = to.normalized;
      float d = Vector3.Dot(from, to);
      if (d < -0.99999f) {
        Vector3 axis = Vector3.Cross(Vector3.right, from);
        if (axis.magnitude < 1e-3f) axis = Vector3.Cross(Vector3.up, from);
        return AxisAngle(axis.normalized, 180);
      }
      Vector3 c = Vector3.Cross(from, to);
      return new Quaternion(c.x, c.y, c.z, 1 + d).Normalized();
    }

    public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
      Quaternion yaw = FromToRotation(Vector3.forward, forward);
      Vector3 r = Vector3.Cross(up, forward);
      if (r.magnitude < 1e-5f) return yaw;
      Vector3 u = Vector3.Cross(forward, r).normalized;
      Vector3 cur = yaw * Vector3.up;
      float ang = MathF.Atan2(Vector3.Dot(Vector3.Cross(cur, u), forward.normalized), Vector3.Dot(cur, u)) * Mathf.Rad2Deg;
      return AxisAngle(forward.normalized, ang) * yaw;
    }
  }

  public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new(1, 1, 1);
    public static Color black => new(0, 0, 0);
    /// <summary>
    /// Each channel is compared exactly here, while Unity's Color equality is approximate and
    /// treats nearly equal colours as equal.
    /// </summary>
    public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
    public static bool operator !=(Color x, Color y) => !(x == y);
    public override bool Equals(object o) => o is Color c && c == this;
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
  }

  public static class Mathf {
    public const float Rad2Deg = 180 / MathF.PI;
    public const float Deg2Rad = MathF.PI / 180;
    public static float Floor(float f) => MathF.Floor(f);
    public static float Clamp01(float t) => t < 0 ? 0 : t > 1 ? 1 : t;
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
  }

  public static class Random {
    static System.Random rng = new();
    public static void InitState(int seed) => rng = new System.Random(seed);
    public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    /// <summary>
    /// Unlike Unity, where the float Range can return max itself, this stub never returns max,
    /// because NextDouble stays below 1.
    /// </summary>
    public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    public static Vector2 insideUnitCircle {
      get {
        float a = Range(0, 2 * MathF.PI), r = MathF.Sqrt((float)rng.NextDouble());
        return new(MathF.Cos(a) * r, MathF.Sin(a) * r);
      }
    }
  }

  public struct Ray {
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    public Vector3 GetPoint(float d) => origin + direction * d;
  }

  public struct RaycastHit {
    public Vector3 point;
    public float distance;
    public Collider collider;
  }
}
