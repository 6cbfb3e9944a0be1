// Stand-in for the Unity engine (which can't be had here): vectors, quaternions and other math types.
using System;

namespace UnityEngine;

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public static Vector2 zero => new Vector2(0, 0);
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public float sqrMagnitude => x * x + y * y;
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public override bool Equals(object o) => o is Vector2 v && x == v.x && y == v.y;
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2})");
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public Vector3(float x, float y) : this(x, y, 0) { }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    /// <summary>
    /// Unity throws IndexOutOfRangeException for an index other than 0, 1 or 2, but here any other
    /// index reads and writes z.
    /// </summary>
    public float this[int i] { get => i == 0 ? x : i == 1 ? y : z; set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; } }
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public float sqrMagnitude => Dot(this, this);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) => Dot(n, n) < 1e-12f ? v : v - n * (Dot(v, n) / Dot(n, n));
    public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
    public static Vector3 operator -(Vector3 a) => a * -1;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

public struct Vector4(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;
    public static Vector4 zero => new Vector4(0, 0, 0, 0);
}

public struct Quaternion(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new Vector3(q.x, q.y, q.z);
        Vector3 t = 2f * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        float h = angle * Mathf.Deg2Rad * 0.5f;
        Vector3 v = axis.normalized * MathF.Sin(h);
        return new Quaternion(v.x, v.y, v.z, MathF.Cos(h));
    }

    // Unity order: Z, then X, then Y (q = Ry * Rx * Rz).
    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    // Pitch and yaw from the forward axis (straight up or down: yaw from the right axis), then the roll that is left.
    public Vector3 eulerAngles
    {
        get
        {
            Vector3 f = this * Vector3.forward, r = this * Vector3.right;
            if (MathF.Abs(f.y) >= 0.99999f) f = new Vector3(-r.z, MathF.Sign(f.y), r.x);
            Vector3 e = Aim(f);
            r = Inverse(Euler(e)) * r;
            return new Vector3(Wrap(e.x), Wrap(e.y), Wrap(MathF.Atan2(r.y, r.x) * Mathf.Rad2Deg));
        }
    }
    static float Wrap(float a) { if (a < 0) a += 360f; return a >= 360f ? 0 : a; }
    static Vector3 Aim(Vector3 f) => new Vector3(-MathF.Asin(Mathf.Clamp(f.y, -1, 1)) * Mathf.Rad2Deg, MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);

    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        Vector3 f = forward.normalized;
        if (f == Vector3.zero) return identity;
        Quaternion q = Euler(Aim(f));
        Vector3 u0 = q * Vector3.up, u = Vector3.ProjectOnPlane(up, f).normalized;
        return u == Vector3.zero ? q : AngleAxis(MathF.Atan2(Vector3.Dot(f, Vector3.Cross(u0, u)), Vector3.Dot(u0, u)) * Mathf.Rad2Deg, f) * q;
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    Quaternion Normalized() { float m = MathF.Sqrt(Dot(this, this)); return new Quaternion(x / m, y / m, z / m, w / m); }

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        if (Dot(a, b) < 0) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
        return new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t).Normalized();
    }
}

public static class Mathf
{
    public const float PI = MathF.PI;
    public const float Deg2Rad = MathF.PI / 180f;
    public const float Rad2Deg = 180f / MathF.PI;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Abs(float v) => MathF.Abs(v);
    public static float Sqrt(float v) => MathF.Sqrt(v);
    public static float Sin(float v) => MathF.Sin(v);
    public static float Cos(float v) => MathF.Cos(v);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
}

public struct Color(float r, float g, float b, float a)
{
    public float r = r, g = g, b = b, a = a;
    public static Color white => new Color(1, 1, 1, 1);
    public static Color red => new Color(1, 0, 0, 1);
    public static Color green => new Color(0, 1, 0, 1);
}

public struct Bounds
{
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    public Vector3 size { get => extents * 2; set => extents = value * 0.5f; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
    public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
    public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
}

public struct Ray
{
    public Vector3 origin { get; }
    public Vector3 direction { get; }
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    public Vector3 GetPoint(float d) => origin + direction * d;
}

public static class Random
{
    static System.Random rng = new();
    public static void InitState(int seed) => rng = new System.Random(seed);
    public static int Range(int min, int max) => min >= max ? min : rng.Next(min, max);
    /// <summary>
    /// Unity's float Range can return max itself, but here max is reached only when casting
    /// NextDouble to float rounds it up to 1.
    /// </summary>
    public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
}

public struct Keyframe(float time, float value)
{
    public float time = time, value = value;
}

[Serializable]
public class AnimationCurve
{
    public Keyframe[] keys;
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    AnimationCurve() { }
    // Linear between keys, clamped at both ends.
    public float Evaluate(float t)
    {
        // Unity blends between keys using each key's tangents and gives 0 for a curve with no
        // keys. Here Keyframe has no tangents, and an empty keys array makes FindIndex give -1, so
        // keys[^1] throws.
        int i = Array.FindIndex(keys, k => k.time >= t);
        if (i <= 0) return i == 0 ? keys[0].value : keys[^1].value;
        Keyframe a = keys[i - 1], b = keys[i];
        return a.value + (b.value - a.value) * (t - a.time) / (b.time - a.time);
    }
}
