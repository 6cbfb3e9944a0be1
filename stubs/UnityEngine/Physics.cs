// Stand-in for the Unity engine (which can't be had here): colliders, rigidbodies, queries and layers (axis-aligned boxes).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
public enum ForceMode { Force, Impulse }

public struct LayerMask
{
    static readonly string[] names = new string[32];
    static int next = 8;
    public int value { get; set; }
    public static implicit operator int(LayerMask m) => m.value;
    public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    public static int NameToLayer(string layerName)
    {
        int i = Array.IndexOf(names, layerName);
        if (i >= 0) return i;
        if (next >= 32 || string.IsNullOrEmpty(layerName)) return -1;
        names[next] = layerName;
        return next++;
    }
    public static int GetMask(params string[] layerNames)
    {
        int m = 0;
        foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
        return m;
    }
}

public class Collider : Component
{
    [SerializeField] bool m_Enabled = true;
    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isTrigger;
    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    internal bool Live => !destroyed && m_Enabled && gameObject.activeInHierarchy;
}

public class BoxCollider : Collider
{
    public Vector3 center = Vector3.zero;
    public Vector3 size = Vector3.one;
    public override Bounds bounds
    {
        get
        {
            Transform t = transform;
            Vector3 h = Vector3.Scale(size * 0.5f, t.lossyScale);
            Quaternion q = t.rotation;
            Vector3 ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward;
            Vector3 e = new Vector3(
                Mathf.Abs(ax.x * h.x) + Mathf.Abs(ay.x * h.y) + Mathf.Abs(az.x * h.z),
                Mathf.Abs(ax.y * h.x) + Mathf.Abs(ay.y * h.y) + Mathf.Abs(az.y * h.z),
                Mathf.Abs(ax.z * h.x) + Mathf.Abs(ay.z * h.y) + Mathf.Abs(az.z * h.z));
            return new Bounds(t.TransformPoint(center), e * 2);
        }
    }
}

public class SphereCollider : Collider
{
    public Vector3 center = Vector3.zero;
    public float radius = 0.5f;
    public override Bounds bounds
    {
        get
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2 * r));
        }
    }
}

public class CharacterController : Collider
{
    public Vector3 center = Vector3.zero;
    public float height = 2f, radius = 0.5f;
    public Vector3 velocity { get; private set; }
    public bool isGrounded { get; private set; }
    public override Bounds bounds
    {
        get
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)), h = Mathf.Max(height * Mathf.Abs(s.y) * 0.5f, r);
            return new Bounds(transform.TransformPoint(center), new Vector3(2 * r, 2 * h, 2 * r));
        }
    }

    public void Move(Vector3 motion)
    {
        if (!Live) return;
        List<Collider> others = Physics.Solid(c => IsUnder(c.transform));
        Vector3 moved = Physics.Sweep(bounds, motion, others, out bool grounded, null);
        transform.position += moved;
        isGrounded = grounded;
        velocity = Time.deltaTime > 0 ? moved / Time.deltaTime : Vector3.zero;
    }

    bool IsUnder(Transform t)
    {
        for (; t != null; t = t.parent) if (t == transform) return true;
        return false;
    }
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic;
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
        velocity += mode == ForceMode.Force ? force * Time.fixedDeltaTime : force;
}

public class Collision
{
    public Vector3 relativeVelocity { get; internal set; }
    public Collider collider { get; internal set; }
    public GameObject gameObject => collider.gameObject;
}

public struct RaycastHit
{
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
    public Collider collider { get; internal set; }
}

public static class Physics
{
    public const int DefaultRaycastLayers = ~4;
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
    static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();

    internal static void Clear() { contacts.Clear(); triggers.Clear(); }

    static List<Collider> Live()
    {
        List<Collider> list = new List<Collider>();
        foreach (Component c in Engine.components) if (c is Collider col && col.Live) list.Add(col);
        return list;
    }
    internal static List<Collider> Solid(Func<Collider, bool> skip)
    {
        List<Collider> list = Live();
        list.RemoveAll(c => c.isTrigger || skip(c));
        return list;
    }

    static bool Accept(Collider c, int mask, QueryTriggerInteraction q) =>
        (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

    static bool Overlap(Bounds a, Bounds b, float eps)
    {
        Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
        return amin.x < bmax.x - eps && amax.x > bmin.x + eps && amin.y < bmax.y - eps && amax.y > bmin.y + eps
            && amin.z < bmax.z - eps && amax.z > bmin.z + eps;
    }

    static Bounds Offset(Bounds b, Vector3 d) => new Bounds(b.center + d, b.size);

    // Moves box by delta one axis at a time (y, x, z), stopping at solid colliders it was not already inside.
    internal static Vector3 Sweep(Bounds box, Vector3 delta, List<Collider> others, out bool grounded, List<(Collider, int)> hits)
    {
        const float eps = 1e-4f;
        Bounds[] ob = new Bounds[others.Count];
        for (int i = 0; i < ob.Length; i++) ob[i] = others[i].bounds;
        Vector3 moved = Vector3.zero;
        grounded = false;
        foreach (int axis in new[] { 1, 0, 2 })
        {
            float d = delta[axis];
            if (d == 0) continue;
            Bounds before = Offset(box, moved);
            Vector3 step = Vector3.zero; step[axis] = d;
            Bounds after = Offset(before, step);
            int blocker = -1;
            for (int i = 0; i < ob.Length; i++)
            {
                if (!Overlap(after, ob[i], eps) || Overlap(before, ob[i], eps)) continue;
                float allowed = d > 0 ? ob[i].min[axis] - before.max[axis] : ob[i].max[axis] - before.min[axis];
                if (d > 0 ? allowed < d : allowed > d) { d = d > 0 ? Math.Max(0, allowed) : Math.Min(0, allowed); blocker = i; }
            }
            moved[axis] += d;
            if (blocker >= 0)
            {
                if (axis == 1 && delta.y < 0) grounded = true;
                hits?.Add((others[blocker], axis));
            }
        }
        return moved;
    }

    internal static void Step(float dt)
    {
        List<Collider> solid = Solid(c => false);
        Dictionary<Collider, Rigidbody> bodyOf = new Dictionary<Collider, Rigidbody>();
        foreach (Collider c in solid) bodyOf[c] = c.attachedRigidbody;
        HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
        foreach (Component comp in Engine.components.ToArray())
        {
            if (!(comp is Rigidbody rb) || rb.isKinematic || rb.destroyed || !rb.gameObject.activeInHierarchy) continue;
            rb.velocity += gravity * dt;
            List<Collider> own = solid.FindAll(c => bodyOf[c] == rb);
            if (own.Count == 0) { rb.transform.position += rb.velocity * dt; continue; }
            Bounds box = own[0].bounds;
            foreach (Collider c in own) box.Encapsulate(c.bounds);
            List<Collider> others = solid.FindAll(c => bodyOf[c] != rb);
            List<(Collider, int)> hits = new List<(Collider, int)>();
            Vector3 v = rb.velocity;
            Vector3 moved = Sweep(box, v * dt, others, out bool grounded, hits);
            rb.transform.position += moved;
            foreach (var (other, axis) in hits)
            {
                Vector3 nv = rb.velocity; nv[axis] = 0; rb.velocity = nv;
                Rigidbody orb = other.attachedRigidbody;
                Vector3 rel = v - (orb != null ? orb.velocity : Vector3.zero);
                now.Add((own[0], other));
                if (contacts.Contains((own[0], other))) continue;
                SendAll(rb.gameObject, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = rel });
                Collision back = new Collision { collider = own[0], relativeVelocity = rel };
                SendAll(other.gameObject, "OnCollisionEnter", back);
                if (orb != null && orb.gameObject != other.gameObject) SendAll(orb.gameObject, "OnCollisionEnter", back);
            }
            if (grounded)
            {
                Vector3 h = new Vector3(rb.velocity.x, 0, rb.velocity.z) * Math.Max(0, 1 - 6 * dt);
                rb.velocity = h.magnitude < 0.05f ? new Vector3(0, rb.velocity.y, 0) : new Vector3(h.x, rb.velocity.y, h.z);
            }
        }
        contacts = now;
        StepTriggers(Live());
    }

    static void StepTriggers(List<Collider> live)
    {
        if (!live.Exists(c => c.isTrigger)) { triggers.Clear(); return; }
        Bounds[] bs = new Bounds[live.Count];
        Rigidbody[] rbs = new Rigidbody[live.Count];
        for (int i = 0; i < bs.Length; i++) { bs[i] = live[i].bounds; rbs[i] = live[i].attachedRigidbody; }
        HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
        for (int i = 0; i < bs.Length; i++)
            for (int j = i + 1; j < bs.Length; j++)
            {
                Collider a = live[i], b = live[j];
                if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject) continue;
                if (rbs[i] != null && rbs[i] == rbs[j]) continue;
                if (rbs[i] == null && rbs[j] == null && !(a is CharacterController) && !(b is CharacterController)) continue;
                if (!Overlap(bs[i], bs[j], 0)) continue;
                var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                now.Add(key);
                if (!triggers.Contains(key)) TriggerPair(key.Item1, key.Item2, "OnTriggerEnter");
            }
        foreach (var key in triggers)
            if (!now.Contains(key) && key.Item1.Live && key.Item2.Live) TriggerPair(key.Item1, key.Item2, "OnTriggerExit");
        triggers = now;
    }

    static void TriggerPair(Collider a, Collider b, string m)
    {
        SendAll(a.gameObject, m, b);
        Rigidbody ra = a.attachedRigidbody;
        if (ra != null && ra.gameObject != a.gameObject) SendAll(ra.gameObject, m, b);
        SendAll(b.gameObject, m, a);
        Rigidbody rb = b.attachedRigidbody;
        if (rb != null && rb.gameObject != b.gameObject) SendAll(rb.gameObject, m, a);
    }

    static void SendAll(GameObject go, string m, object arg)
    {
        if (go.destroyed) return;
        foreach (Component c in go.components.ToArray())
            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Send(mb, m, arg);
    }

    static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 n)
    {
        float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, sign = 0;
        int axis = -1;
        Vector3 mn = b.min, mx = b.max;
        n = Vector3.zero; t = 0;
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
            float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i], s = -1;
            if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
            if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
            if (t2 < tmax) tmax = t2;
        }
        if (axis < 0 || tmin > tmax || tmin < 0) return false;
        t = tmin; n[axis] = sign;
        return true;
    }

    static bool RaySphere(Ray ray, Vector3 c, float r, out float t, out Vector3 n)
    {
        Vector3 oc = ray.origin - c;
        float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
        t = disc < 0 ? -1 : -b - Mathf.Sqrt(disc);
        n = (ray.GetPoint(t) - c).normalized;
        return t >= 0;
    }

    static Vector3 Closest(Bounds b, Vector3 p) => Vector3.Min(Vector3.Max(p, b.min), b.max);

    static bool Cast(Ray ray, float radius, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
    {
        hit = default;
        float best = maxDistance;
        bool found = false;
        foreach (Collider c in Live())
        {
            if (!Accept(c, layerMask, q)) continue;
            Bounds b = c.bounds;
            float t; Vector3 n;
            if (!(c is SphereCollider ? RaySphere(ray, b.center, b.extents.x + radius, out t, out n)
                : RayBox(ray.origin, ray.direction, new Bounds(b.center, b.size + Vector3.one * (2 * radius)), out t, out n)) || t > best) continue;
            best = t; found = true;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { collider = c, distance = t, normal = n, point = radius > 0 ? Closest(b, p) : p };
        }
        return found;
    }

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Cast(ray, 0, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);


    public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Cast(ray, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Live().Exists(c => Accept(c, layerMask, queryTriggerInteraction) && (Closest(c.bounds, position) - position).sqrMagnitude <= radius * radius);
}
