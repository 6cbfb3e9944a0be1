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
        names[next] = layerName;
        return next++;
    }
    public static int GetMask(params string[] layerNames)
    {
        int m = 0;
        foreach (string n in layerNames) m |= 1 << NameToLayer(n);
        return m;
    }
}

public class Collider : Component
{
    public bool enabled = true, isTrigger;
    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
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
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    // Colliding and trigger pairs touching since the last step.
    static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

    internal static void Clear() => touching.Clear();

    static List<Collider> Live() => Engine.components.FindAll(c => c is Collider col && col.Live).ConvertAll(c => (Collider)c);
    internal static List<Collider> Solid(Predicate<Collider> skip) => Live().FindAll(c => !c.isTrigger && !skip(c));

    static bool Accept(Collider c, int mask, QueryTriggerInteraction q) =>
        (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

    static bool Overlap(Bounds a, Bounds b, float eps)
    {
        Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
        for (int i = 0; i < 3; i++) if (!(amin[i] < bmax[i] - eps && amax[i] > bmin[i] + eps)) return false;
        return true;
    }

    static Bounds Offset(Bounds b, Vector3 d) => new Bounds(b.center + d, b.size);

    // Moves box by delta one axis at a time (y, x, z), stopping at solid colliders it was not already inside.
    internal static Vector3 Sweep(Bounds box, Vector3 delta, List<Collider> others, out bool grounded, List<(Collider, int)> hits)
    {
        const float eps = 1e-4f;
        Bounds[] ob = others.ConvertAll(c => c.bounds).ToArray();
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

    // Moves the non-kinematic rigidbodies (OnCollisionEnter when they hit a solid collider), then
    // sends OnTriggerEnter/Exit for triggers that a rigidbody or a character controller overlaps.
    internal static void Step(float dt)
    {
        HashSet<(Collider, Collider)> before = touching;
        touching = new HashSet<(Collider, Collider)>();
        List<Collider> solid = Solid(c => false);
        Dictionary<Collider, Rigidbody> body = new Dictionary<Collider, Rigidbody>();
        foreach (Collider c in solid) body[c] = c.attachedRigidbody;
        foreach (Component comp in Engine.components.ToArray())
        {
            if (!(comp is Rigidbody rb) || rb.isKinematic || rb.destroyed || !rb.gameObject.activeInHierarchy) continue;
            rb.velocity += gravity * dt;
            List<Collider> own = solid.FindAll(c => body[c] == rb);
            if (own.Count == 0) { rb.transform.position += rb.velocity * dt; continue; }
            Bounds box = own[0].bounds;
            foreach (Collider c in own) box.Encapsulate(c.bounds);
            List<(Collider, int)> hits = new List<(Collider, int)>();
            Vector3 v = rb.velocity;
            rb.transform.position += Sweep(box, v * dt, solid.FindAll(c => body[c] != rb), out bool grounded, hits);
            foreach (var (other, axis) in hits)
            {
                Vector3 nv = rb.velocity; nv[axis] = 0; rb.velocity = nv;
                Vector3 rel = v - (body[other] != null ? body[other].velocity : Vector3.zero);
                Touch(before, own[0], other, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = rel }, new Collision { collider = own[0], relativeVelocity = rel });
            }
            if (grounded)
            {
                Vector3 h = new Vector3(rb.velocity.x, 0, rb.velocity.z) * Math.Max(0, 1 - 6 * dt);
                rb.velocity = h.magnitude < 0.05f ? new Vector3(0, rb.velocity.y, 0) : new Vector3(h.x, rb.velocity.y, h.z);
            }
        }
        List<Collider> live = Live();
        Bounds[] bs = live.ConvertAll(c => c.bounds).ToArray();
        Rigidbody[] rbs = live.ConvertAll(c => c.attachedRigidbody).ToArray();
        for (int i = 0; i < bs.Length; i++)
            for (int j = i + 1; j < bs.Length; j++)
            {
                Collider a = live[i], b = live[j];
                if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && (rbs[i] == null || rbs[i] != rbs[j])
                    && (rbs[i] != null || rbs[j] != null || a is CharacterController || b is CharacterController) && Overlap(bs[i], bs[j], 0))
                    Touch(before, a, b, "OnTriggerEnter", b, a);
            }
        foreach (var (a, b) in before)
            if (!touching.Contains((a, b)) && (a.isTrigger || b.isTrigger) && a.Live && b.Live) { SendTo(a, "OnTriggerExit", b); SendTo(b, "OnTriggerExit", a); }
    }

    // A pair that was not touching before the step sends the message to both sides.
    static void Touch(HashSet<(Collider, Collider)> before, Collider a, Collider b, string m, object toA, object toB)
    {
        if (!touching.Add((a, b)) || before.Contains((a, b))) return;
        SendTo(a, m, toA);
        SendTo(b, m, toB);
    }

    // To the scripts on the collider's object and on its rigidbody's object.
    static void SendTo(Collider c, string m, object arg)
    {
        List<Component> targets = new List<Component>(c.gameObject.components);
        Rigidbody r = c.attachedRigidbody;
        if (r != null && r.gameObject != c.gameObject) targets.AddRange(r.gameObject.components);
        foreach (Component t in targets) if (t is MonoBehaviour mb && mb.awoken && !mb.destroyed) Engine.Send(mb, m, arg);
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

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Cast(ray, 0, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Cast(ray, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Live().Exists(c => Accept(c, layerMask, queryTriggerInteraction) && (Closest(c.bounds, position) - position).sqrMagnitude <= radius * radius);
}
