// Stand-in for the Unity engine (which can't be had here): colliders, rigidbodies, queries and layers (axis-aligned boxes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore }
public enum ForceMode { Force, Impulse }

public struct LayerMask
{
    static readonly string[] names = new string[32];
    static int next = 8;
    public int value;
    public static implicit operator int(LayerMask m) => m.value;
    public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    public static int NameToLayer(string layerName)
    {
        // Unity gives -1 for a name that is not set up as a layer. Here an unknown name takes the
        // next free index, counting up from 8, so GetMask includes it.
        int i = Array.IndexOf(names, layerName);
        if (i >= 0) return i;
        names[next] = layerName;
        return next++;
    }
    public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
}

public class Collider : Component
{
    public bool enabled = true, isTrigger;
    public Vector3 center;
    public virtual Bounds bounds => Around(Vector3.zero);
    protected Bounds Around(Vector3 size) => new Bounds(transform.TransformPoint(center), size);
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
}

public class BoxCollider : Collider
{
    public Vector3 size = Vector3.one;
    // Around the corners of the (maybe rotated) box.
    public override Bounds bounds
    {
        get
        {
            Bounds b = base.bounds;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2) - 0.5f))));
            return b;
        }
    }
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;
    public override Bounds bounds
    {
        get
        {
            Vector3 s = transform.lossyScale;
            return Around(Vector3.one * (2 * radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)))));
        }
    }
}

public class CharacterController : Collider
{
    public float height = 2f, radius = 0.5f;
    public Vector3 velocity { get; private set; }
    public bool isGrounded { get; private set; }
    public override Bounds bounds
    {
        get
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)), h = Mathf.Max(height * Mathf.Abs(s.y) * 0.5f, r);
            return Around(new Vector3(2 * r, 2 * h, 2 * r));
        }
    }

    /// <summary>
    /// Unity's Move returns CollisionFlags and slides the capsule along slopes and over steps. Here
    /// nothing is returned, and the motion is a box sweep, axis by axis, that stops at faces.
    /// </summary>
    public void Move(Vector3 motion)
    {
        if (!Live) return;
        Vector3 moved = Physics.Sweep(bounds, motion, Physics.Solid(c => c.GetComponentInParent<CharacterController>() == this), out bool grounded, null);
        transform.position += moved;
        isGrounded = grounded;
        velocity = Time.deltaTime > 0 ? moved / Time.deltaTime : Vector3.zero;
    }
}

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool isKinematic;
    /// <summary>
    /// Unity divides by the body's mass in both modes, but there is no mass here, so every body
    /// acts as if it weighed 1.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
        velocity += mode == ForceMode.Force ? force * Time.fixedDeltaTime : force;
}

public class Collision
{
    public Vector3 relativeVelocity;
    public Collider collider;
    public GameObject gameObject => collider.gameObject;
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
}

public static class Physics
{
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    // Colliding and trigger pairs touching in the last step, and in the one before.
    static HashSet<(Collider, Collider)> touching = new(), before;

    internal static void Clear() => touching.Clear();

    static List<Collider> Live() => Engine.Find<Collider>().Where(c => c.enabled).ToList();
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

    // The shortest move along one axis that takes a out of b.
    static Vector3 Separation(Bounds a, Bounds b)
    {
        Vector3 best = Vector3.zero;
        float shortest = float.PositiveInfinity;
        for (int i = 0; i < 6; i++)
        {
            float d = i % 2 == 0 ? b.max[i / 2] - a.min[i / 2] : b.min[i / 2] - a.max[i / 2];
            if (Math.Abs(d) >= shortest) continue;
            shortest = Math.Abs(d);
            best = Vector3.zero;
            best[i / 2] = d;
        }
        return best;
    }

    // Moves box by delta one axis at a time (y, x, z), stopping at solid colliders it was not already inside.
    internal static Vector3 Sweep(Bounds box, Vector3 delta, List<Collider> others, out bool grounded, List<(Collider, int)> hits)
    {
        const float eps = 1e-4f;
        List<Bounds> ob = others.ConvertAll(c => c.bounds);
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
            for (int i = 0; i < ob.Count; i++)
            {
                if (!Overlap(after, ob[i], eps) || Overlap(before, ob[i], eps)) continue;
                float allowed = d > 0 ? ob[i].min[axis] - before.max[axis] : ob[i].max[axis] - before.min[axis];
                if (d > 0 ? allowed < d : allowed > d) { d = d > 0 ? Math.Max(0, allowed) : Math.Min(0, allowed); blocker = i; }
            }
            moved[axis] += d;
            if (blocker < 0) continue;
            grounded |= axis == 1 && delta.y < 0;
            hits?.Add((others[blocker], axis));
        }
        return moved;
    }

    // Moves the non-kinematic rigidbodies (OnCollisionEnter when they hit a solid collider), then
    // sends OnTriggerEnter/Exit for triggers that a rigidbody or a character controller overlaps.
    internal static void Step(float dt)
    {
        // Unity also sends OnCollisionStay, OnCollisionExit and OnTriggerStay, but this step sends
        // only the enter messages and OnTriggerExit. A hit zeroes velocity on that axis, with no
        // bounce and no mass.
        before = touching;
        touching = new();
        List<Collider> solid = Solid(c => false);
        // Solid colliders without a rigidbody do not move in the step.
        List<Bounds> still = solid.FindAll(c => c.attachedRigidbody == null).ConvertAll(c => c.bounds);
        foreach (Rigidbody rb in Engine.Find<Rigidbody>())
        {
            if (rb.isKinematic) continue;
            rb.velocity += gravity * dt;
            List<Collider> own = solid.FindAll(c => c.attachedRigidbody == rb);
            if (own.Count == 0) { rb.transform.position += rb.velocity * dt; continue; }
            Bounds box = own[0].bounds;
            foreach (Collider c in own) box.Encapsulate(c.bounds);
            // Out of the solid colliders without a rigidbody that it overlaps, the shortest way.
            foreach (Bounds b in still)
            {
                if (!Overlap(box, b, 1e-4f)) continue;
                Vector3 push = Separation(box, b);
                rb.transform.position += push;
                box = Offset(box, push);
            }
            List<(Collider, int)> hits = new();
            Vector3 v = rb.velocity;
            rb.transform.position += Sweep(box, v * dt, solid.FindAll(c => c.attachedRigidbody != rb), out bool grounded, hits);
            foreach (var (other, axis) in hits)
            {
                Vector3 nv = rb.velocity; nv[axis] = 0; rb.velocity = nv;
                Vector3 rel = v - (other.attachedRigidbody?.velocity ?? Vector3.zero);
                Touch(own[0], other, "OnCollisionEnter", new Collision { collider = other, relativeVelocity = rel }, new Collision { collider = own[0], relativeVelocity = rel });
            }
            // On the ground it slides to a halt.
            Vector3 slid = rb.velocity * Math.Max(0, 1 - 6 * dt);
            if (grounded) rb.velocity = slid.magnitude < 0.05f ? Vector3.zero : slid;
        }
        List<Collider> live = Live();
        List<Bounds> bs = live.ConvertAll(c => c.bounds);
        List<Rigidbody> rbs = live.ConvertAll(c => c.attachedRigidbody);
        for (int i = 0; i < live.Count; i++)
            for (int j = i + 1; j < live.Count; j++)
            {
                Collider a = live[i], b = live[j];
                if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && (rbs[i] == null || rbs[i] != rbs[j])
                    && (rbs[i] != null || rbs[j] != null || a is CharacterController || b is CharacterController) && Overlap(bs[i], bs[j], 0))
                    Touch(a, b, "OnTriggerEnter", b, a);
            }
        foreach (var (a, b) in before)
            if (!touching.Contains((a, b)) && (a.isTrigger || b.isTrigger) && a.Live && b.Live) { SendTo(a, "OnTriggerExit", b); SendTo(b, "OnTriggerExit", a); }
    }

    // A pair that was not touching before the step sends the message to both sides.
    static void Touch(Collider a, Collider b, string m, object toA, object toB)
    {
        if (!touching.Add((a, b)) || before.Contains((a, b))) return;
        SendTo(a, m, toA);
        SendTo(b, m, toB);
    }

    // To the scripts on the collider's object and on its rigidbody's object.
    static void SendTo(Collider c, string m, object arg)
    {
        GameObject body = c.attachedRigidbody?.gameObject ?? c.gameObject;
        foreach (MonoBehaviour mb in c.gameObject.GetComponents<MonoBehaviour>().Union(body.GetComponents<MonoBehaviour>()))
            if (mb.awoken && !mb.destroyed) Engine.Send(mb, m, arg);
    }

    static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 n)
    {
        float tmax = float.PositiveInfinity;
        Vector3 mn = b.min, mx = b.max;
        n = Vector3.zero; t = float.NegativeInfinity;
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
            float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i], s = -1;
            if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
            if (t1 > t) { t = t1; n = Vector3.zero; n[i] = s; }
            if (t2 < tmax) tmax = t2;
        }
        return n != Vector3.zero && t <= tmax && t >= 0;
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
        foreach (Collider c in Live())
        {
            if (!Accept(c, layerMask, q)) continue;
            Bounds b = c.bounds;
            float t; Vector3 n;
            // A sphere collider is tested as a sphere, but any other collider is tested as its
            // axis-aligned bounds widened by the radius on every side, so edge and corner hits
            // come sooner than in Unity's rounded sweep.
            if (!(c is SphereCollider ? RaySphere(ray, b.center, b.extents.x + radius, out t, out n)
                : RayBox(ray.origin, ray.direction, new Bounds(b.center, b.size + Vector3.one * (2 * radius)), out t, out n)) || t > best) continue;
            best = t;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { collider = c, distance = t, normal = n, point = radius > 0 ? Closest(b, p) : p };
        }
        return hit.collider != null;
    }

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Cast(ray, 0, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask,
        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Cast(ray, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

    public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Live().Exists(c => Accept(c, layerMask, queryTriggerInteraction) && (Closest(c.bounds, position) - position).sqrMagnitude <= radius * radius);
}
