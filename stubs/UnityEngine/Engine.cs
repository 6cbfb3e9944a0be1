// Stand-in for the Unity engine (which can't be had here): the frame runner, lifecycle, messages and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Animations;

namespace UnityEngine;

public static class Engine
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    internal static readonly List<Component> components = new();
    internal static readonly List<Object> assets = new();
    internal static readonly List<InvokeEntry> invokes = new();
    internal static readonly List<Coroutine> coroutines = new();
    static readonly List<(Object obj, float due)> toDestroy = new();
    static readonly Dictionary<(Type, string), MethodInfo> methodCache = new();
    static int deferDepth;

    // Every game object (through its Transform), in creation order.
    public static GameObject[] Objects => components.OfType<Transform>().Select(t => t.gameObject).ToArray();

    internal class InvokeEntry { public MonoBehaviour owner; public string method; public float due, rate; }

    // ---- frame ----
    public static void RunFrame(float deltaTime)
    {
        Time.frameCount++;
        // Each frame runs exactly one FixedUpdate and one physics step with the frame's own delta,
        // whereas Unity keeps fixedDeltaTime fixed and runs zero or several fixed steps per frame
        // to catch up.
        Time.deltaTime = Time.fixedDeltaTime = deltaTime;
        Time.time += deltaTime;
        Broadcast("Start");
        Broadcast("FixedUpdate");
        Physics.Step(deltaTime);
        Broadcast("Start");
        Broadcast("Update");
        RunInvokes();
        RunCoroutines();
        foreach (Animator a in Find<Animator>())
            if (a.enabled)
            {
                a.ResetIK();
                // The message goes once per frame, with layer index 0, to the scripts beside every
                // enabled Animator; Unity sends it only for layers whose IK Pass is on, once per
                // such layer with that layer's index.
                foreach (MonoBehaviour mb in a.gameObject.GetComponents<MonoBehaviour>()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "OnAnimatorIK", 0);
            }
        Broadcast("LateUpdate");
        foreach (ParentConstraint pc in Find<ParentConstraint>()) if (pc.enabled && !pc.pendingDestroy) pc.Apply();
        RunDestroys();
        Input.EndFrame();
    }

    public static void Build(Action build)
    {
        deferDepth++;
        try { build(); }
        finally
        {
            if (--deferDepth == 0) foreach (GameObject go in Objects) Refresh(go, false);
        }
    }

    public static void SendFocus(bool focus)
    {
        foreach (MonoBehaviour mb in Find<MonoBehaviour>()) if (mb.awoken && mb.enabled) Send(mb, "OnApplicationFocus", focus);
    }

    public static void Reset()
    {
        foreach (Object o in Objects.Concat<Object>(components).Concat(assets)) o.destroyed = true;
        components.Clear(); assets.Clear();
        invokes.Clear(); coroutines.Clear(); toDestroy.Clear();
        deferDepth = 0;
        Time.time = Time.deltaTime = 0; Time.fixedDeltaTime = 0.02f; Time.frameCount = 0;
        Input.Clear();
        Cursor.lockState = CursorLockMode.None;
        Physics.Clear();
        SceneManagement.SceneManager.Clear();
        EventSystems.EventSystem.current = null;
    }

    // Start goes to the enabled behaviours not started yet, other messages to the started ones.
    static void Broadcast(string m)
    {
        foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
            if (mb.started != (m == "Start") && !mb.destroyed && mb.enableSent)
            {
                mb.started = true;
                Send(mb, m, null);
            }
    }

    // ---- messages ----
    static MethodInfo FindMethod(Type t, string name)
    {
        if (methodCache.TryGetValue((t, name), out MethodInfo found)) return found;
        for (Type b = t; found == null && b != typeof(Object); b = b.BaseType)
            found = Array.Find(b.GetMethods(All), mi => mi.Name == name && mi.GetParameters().Length <= 1);
        return methodCache[(t, name)] = found;
    }

    // Calls the target's message method of that name (private too), if it has one.
    internal static void Send(Object target, string name, object arg)
    {
        MethodInfo mi = FindMethod(target.GetType(), name);
        try { mi?.Invoke(target, mi.GetParameters().Length == 1 ? new[] { arg } : null); }
        catch (Exception ex) { LogException(ex.InnerException ?? ex, mi.DeclaringType.Name + "." + mi.Name); }
    }

    // Like Unity, an exception in a script is logged and the frame goes on.
    static void LogException(Exception ex, string where) =>
        Debug.LogError($"{ex.GetType().Name}: {ex.Message} (in {where}, thrown at {ex.TargetSite?.DeclaringType?.Name}.{ex.TargetSite?.Name})");

    // ---- lifecycle ----
    internal static Component AddComponent(GameObject go, Type type)
    {
        if (typeof(Transform).IsAssignableFrom(type))
        {
            if (!type.IsInstanceOfType(go.transform)) SwapToRect(go);
            return go.transform;
        }
        Component c = NewComponent(go, type);
        FillEmptyCollections(c);
        Activate(c);
        return c;
    }

    static Component NewComponent(GameObject go, Type type)
    {
        Component c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = go;
        go.components.Add(c);
        components.Add(c);
        return c;
    }

    static void SwapToRect(GameObject go)
    {
        Transform old = go.transform;
        RectTransform r = new RectTransform { gameObject = go, parentField = old.parentField, children = old.children };
        CopyFields(old, r, null);
        old.parentField?.children[old.parentField.children.IndexOf(old)] = r;
        r.children.ForEach(c => c.parentField = r);
        old.destroyed = true;
        components[components.IndexOf(old)] = r;
        go.SwapTransform(r);
    }

    // Runs Awake, OnEnable or OnDisable on go's components (and its children's) as needed.
    internal static void Refresh(GameObject go, bool recursive)
    {
        if (deferDepth > 0 || go.destroyed) return;
        foreach (Component c in go.components.ToArray()) Activate(c);
        if (recursive) foreach (Transform t in go.transform.children.ToArray()) Refresh(t.gameObject, true);
    }

    internal static void Activate(Component c)
    {
        if (deferDepth > 0 || c.destroyed || c.pendingDestroy && c.awoken) return;
        if (!c.awoken && c.gameObject.activeInHierarchy)
        {
            c.awoken = true;
            Send(c, "Awake", null);
        }
        if (c is Behaviour b && !b.destroyed) SetEnabled(b, b.enabled && b.gameObject.activeInHierarchy);
    }

    // Sends OnEnable/OnDisable when the state changes; an inactive object's coroutines stop.
    static void SetEnabled(Component c, bool on)
    {
        if (!(c is Behaviour b) || b.enableSent == on) return;
        if (!b.gameObject.activeInHierarchy) foreach (Coroutine co in coroutines) if (co.owner == b) co.done = true;
        b.enableSent = on;
        Send(b, on ? "OnEnable" : "OnDisable", null);
    }

    // Live objects of type T: active game objects, their components, and assets.
    internal static IEnumerable<T> Find<T>() where T : Object =>
        Objects.Concat<Object>(components).Concat(assets).OfType<T>().ToArray().Where(o => !o.destroyed && Owner(o)?.activeInHierarchy != false);

    internal static GameObject Owner(Object o) => o as GameObject ?? (o as Component)?.gameObject;

    // ---- destruction ----
    internal static void QueueDestroy(Object obj, float delay)
    {
        if (obj == null) return;
        toDestroy.Add((obj, Time.time + delay));
        if (delay <= 0) obj.pendingDestroy = true;
    }

    static void RunDestroys()
    {
        foreach (var d in toDestroy.ToArray())
            if (Time.time + 1e-5f >= d.due)
            {
                toDestroy.Remove(d);
                DestroyNow(d.obj);
            }
        Compact();
    }

    internal static void DestroyNow(Object obj)
    {
        if (obj.destroyed) return;
        GameObject go = obj as GameObject;
        Component[] all = go?.GetComponentsInChildren<Component>(true) ?? (obj is Component one ? new[] { one } : new Component[0]);
        foreach (Component c in all) SetEnabled(c, false);
        foreach (Component c in all) if (c.awoken) Send(c, "OnDestroy", null);
        if (obj is Component comp) comp.gameObject.components.Remove(comp);
        else if (go != null)
        {
            go.transform.parentField?.children.Remove(go.transform);
            go.transform.parentField = null;
            foreach (Component c in go.GetComponentsInChildren<Component>(true)) c.destroyed = c.gameObject.destroyed = true;
        }
        obj.destroyed = true;
    }

    internal static void Compact()
    {
        components.RemoveAll(c => c.destroyed);
        assets.RemoveAll(a => a.destroyed);
        coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        invokes.RemoveAll(i => i.owner.destroyed);
    }

    // ---- invoke and coroutines ----
    internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate) =>
        invokes.Add(new InvokeEntry { owner = mb, method = method, due = Time.time + time, rate = rate });

    static void RunInvokes()
    {
        foreach (InvokeEntry e in invokes.ToArray())
        {
            if (e.owner.destroyed || Time.time + 1e-5f < e.due || !invokes.Contains(e)) continue;
            if (e.rate < 0) invokes.Remove(e); else e.due += e.rate;
            Send(e.owner, e.method, null);
        }
    }

    // Coroutines yield null (next frame) or WaitForSeconds.
    internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
    {
        Coroutine co = new Coroutine { owner = mb, routine = routine };
        coroutines.Add(co);
        Step(co);
        return co;
    }

    static void Step(Coroutine co)
    {
        try { co.done = !co.routine.MoveNext(); }
        catch (Exception ex) { LogException(ex, co.owner.GetType().Name + " coroutine"); co.done = true; }
        co.resumeFrame = Time.frameCount + 1;
        // Any other yielded value, such as a nested coroutine, WaitForEndOfFrame or
        // WaitForFixedUpdate, just resumes on the next frame here, whereas Unity waits for what it
        // stands for.
        co.waitUntil = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
    }

    static void RunCoroutines()
    {
        foreach (Coroutine co in coroutines.ToArray())
        {
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
            else if (!co.done && Time.frameCount >= co.resumeFrame && Time.time + 1e-5f >= co.waitUntil) Step(co);
        }
        coroutines.RemoveAll(c => c.done);
    }

    // ---- cloning ----
    internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion rot)
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject srcGo = Owner(original);
        Dictionary<Object, Object> map = new();
        GameObject root = null;
        Build(() =>
        {
            root = CloneObject(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            // Also layer, tag and local pose (public fields).
            foreach (var (src, dst) in map) CopyFields(src, dst, map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (pos != null) { root.transform.position = pos.Value; root.transform.rotation = rot; }
        });
        return original is GameObject ? root : map[original];
    }

    static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map)
    {
        GameObject go = new GameObject(src.name, src.transform is RectTransform) { activeSelf = src.activeSelf };
        map[src] = go;
        map[src.transform] = go.transform;
        foreach (Component c in src.components) if (!(c is Transform)) map[c] = NewComponent(go, c.GetType());
        foreach (Transform child in src.transform.children)
        {
            Transform t = CloneObject(child.gameObject, map).transform;
            t.parentField = go.transform;
            go.transform.children.Add(t);
        }
        return go;
    }

    static IEnumerable<FieldInfo> SerializedFields(Type t)
    {
        for (Type b = t; b != null && b != typeof(Object) && b != typeof(object); b = b.BaseType)
            foreach (FieldInfo f in b.GetFields(All))
            {
                Type ft = f.FieldType;
                if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(ft)) continue;
                if (ft.IsGenericType && ft.Namespace == "System.Collections.Generic" && ft.GetGenericTypeDefinition() != typeof(List<>)) continue;
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
            }
    }

    static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
    {
        foreach (FieldInfo f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map));
    }

    // Unity's serializer copies arrays, lists and [Serializable] classes and structs; references to objects in the tree go to their clones.
    static object CopyValue(object v, Dictionary<Object, Object> map)
    {
        Type t = v?.GetType();
        if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
        if (v is IList l && (t.IsArray || t.IsGenericType))
        {
            Array n = Array.CreateInstance(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0], l.Count);
            for (int i = 0; i < l.Count; i++) n.SetValue(CopyValue(l[i], map), i);
            return t.IsArray ? n : Activator.CreateInstance(t, n);
        }
        if (v == null || t.IsPrimitive || t.IsEnum || !t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace?.StartsWith("System") == true) return v;
        object copy = Activator.CreateInstance(t, true);
        CopyFields(v, copy, map);
        return copy;
    }

    internal static void FillEmptyCollections(object o)
    {
        foreach (FieldInfo f in SerializedFields(o.GetType()))
        {
            if (f.GetValue(o) != null) continue;
            Type t = f.FieldType;
            if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
        }
    }

    // ---- scenes ----
    internal static void DestroySceneObjects()
    {
        foreach (GameObject go in Objects)
            if (!go.destroyed && go.transform.parentField == null && !go.keepOnLoad) DestroyNow(go);
        Compact();
    }
}
