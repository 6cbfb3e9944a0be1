// Stand-in for the Unity engine (which can't be had here): the frame runner, lifecycle, messages and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Animations;

namespace UnityEngine;

public static class Engine
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static readonly List<GameObject> Objects = new List<GameObject>();
    internal static readonly List<Component> components = new List<Component>();
    internal static readonly List<Object> assets = new List<Object>();
    internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly List<(Object obj, float due)> toDestroy = new List<(Object, float)>();
    static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
    static int deferDepth;

    internal class InvokeEntry { public MonoBehaviour owner; public string method; public float due, rate; }

    // ---- frame ----
    public static void RunFrame(float deltaTime)
    {
        Time.frameCount++;
        Time.deltaTime = deltaTime;
        Time.fixedDeltaTime = deltaTime;
        Time.time += deltaTime;
        RunStarts();
        Broadcast("FixedUpdate");
        Physics.Step(deltaTime);
        RunStarts();
        Broadcast("Update");
        RunInvokes();
        RunCoroutines();
        foreach (Component c in components.ToArray())
            if (c is Animator a && !a.destroyed && a.isActiveAndEnabled)
            {
                a.ResetIK();
                foreach (MonoBehaviour mb in a.gameObject.GetComponents<MonoBehaviour>()) if (mb.started && mb.isActiveAndEnabled) Send(mb, "OnAnimatorIK", 0);
            }
        Broadcast("LateUpdate");
        foreach (Component c in components.ToArray())
            if (c is ParentConstraint pc && !pc.destroyed && !pc.pendingDestroy && pc.isActiveAndEnabled) pc.Apply();
        RunDestroys();
        Input.EndFrame();
    }

    public static void Build(Action build)
    {
        deferDepth++;
        try { build(); }
        finally
        {
            deferDepth--;
            if (deferDepth == 0) foreach (GameObject go in Objects.ToArray()) Refresh(go, false);
        }
    }

    public static void SendFocus(bool focus)
    {
        foreach (Component c in components.ToArray())
            if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken && mb.isActiveAndEnabled) Send(mb, "OnApplicationFocus", focus);
    }

    public static void Reset()
    {
        Objects.ForEach(o => o.destroyed = true);
        components.ForEach(c => c.destroyed = true);
        assets.ForEach(a => a.destroyed = true);
        Objects.Clear(); components.Clear(); assets.Clear();
        invokes.Clear(); coroutines.Clear(); toDestroy.Clear();
        deferDepth = 0;
        Time.time = 0; Time.deltaTime = 0; Time.fixedDeltaTime = 0.02f; Time.frameCount = 0;
        Input.Clear();
        Cursor.lockState = CursorLockMode.None;
        Physics.Clear();
        UnityEngine.SceneManagement.SceneManager.Clear();
        UnityEngine.EventSystems.EventSystem.current = null;
    }

    static void RunStarts()
    {
        foreach (Component c in components.ToArray())
            if (c is MonoBehaviour mb && !mb.started && mb.awoken && !mb.destroyed && mb.enableSent)
            {
                mb.started = true;
                Send(mb, "Start", null);
            }
    }

    static void Broadcast(string m)
    {
        foreach (Component c in components.ToArray())
            if (c is MonoBehaviour mb && mb.started && !mb.destroyed && mb.enableSent) Send(mb, m, null);
    }

    // ---- messages ----
    static MethodInfo FindMethod(Type t, string name)
    {
        if (methodCache.TryGetValue((t, name), out MethodInfo found)) return found;
        for (Type b = t; found == null && b != typeof(Object); b = b.BaseType)
            found = Array.Find(b.GetMethods(All), mi => mi.Name == name && mi.GetParameters().Length <= 1);
        return methodCache[(t, name)] = found;
    }

    // Calls the message method of that name (found by reflection, private too) if the target has one.
    internal static void Send(Object target, string name, object arg)
    {
        MethodInfo mi = FindMethod(target.GetType(), name);
        try { mi?.Invoke(target, mi.GetParameters().Length == 1 ? new[] { arg } : null); }
        catch (Exception ex) { LogException(ex.InnerException ?? ex, mi.DeclaringType.Name + "." + mi.Name); }
    }

    // Like Unity, an exception in a script is logged and the frame goes on.
    static void LogException(Exception ex, string where) =>
        Debug.LogError(ex.GetType().Name + ": " + ex.Message + " (in " + where + ", thrown at " + ex.TargetSite?.DeclaringType?.Name + "." + ex.TargetSite?.Name + ")");

    // ---- lifecycle ----
    internal static void Register(GameObject go, Transform t) { Objects.Add(go); components.Add(t); }

    internal static Component AddComponent(GameObject go, Type type)
    {
        if (type == typeof(RectTransform) || type == typeof(Transform))
        {
            if (type == typeof(RectTransform) && !(go.transform is RectTransform)) SwapToRect(go);
            return go.transform;
        }
        Component c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = go;
        FillEmptyCollections(c);
        go.components.Add(c);
        components.Add(c);
        Activate(c);
        return c;
    }

    static void SwapToRect(GameObject go)
    {
        Transform old = go.transform;
        RectTransform r = new RectTransform { gameObject = go, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
        r.parentField = old.parentField;
        if (old.parentField != null) old.parentField.children[old.parentField.children.IndexOf(old)] = r;
        r.children = old.children;
        foreach (Transform c in r.children) c.parentField = r;
        old.destroyed = true;
        components[components.IndexOf(old)] = r;
        go.SwapTransform(r);
    }

    // Runs Awake/OnEnable (or OnDisable) on the components of go (and its children) as its activity requires.
    internal static void Refresh(GameObject go, bool recursive)
    {
        if (deferDepth > 0 || go.destroyed) return;
        foreach (Component c in go.components.ToArray()) Activate(c);
        if (recursive) foreach (Transform t in go.transform.children.ToArray()) Refresh(t.gameObject, true);
    }

    static void Activate(Component c)
    {
        if (deferDepth > 0 || c.destroyed || c.pendingDestroy && c.awoken) return;
        if (c.gameObject.activeInHierarchy)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake", null);
            }
            if (c is Behaviour b && b.enabled && !b.enableSent && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableSent = true;
                Send(b, "OnEnable", null);
            }
        }
        else if (c is Behaviour b && b.enableSent)
        {
            foreach (Coroutine co in coroutines) if (co.owner == b) co.done = true;
            Disable(b);
        }
    }

    static void Disable(Component c)
    {
        if (!(c is Behaviour b) || !b.enableSent) return;
        b.enableSent = false;
        Send(b, "OnDisable", null);
    }

    internal static void UpdateEnabled(Behaviour b)
    {
        if (deferDepth > 0 || !b.awoken || b.destroyed) return;
        if (b.enabled) Activate(b); else Disable(b);
    }

    internal static IEnumerable<T> Find<T>()
    {
        foreach (GameObject go in Objects.ToArray()) if (go is T t && !go.destroyed && go.activeInHierarchy) yield return t;
        foreach (Component c in components.ToArray()) if (c is T t && !c.destroyed && c.gameObject.activeInHierarchy) yield return t;
        foreach (Object a in assets.ToArray()) if (a is T t && !a.destroyed) yield return t;
    }

    // ---- destruction ----
    internal static void QueueDestroy(Object obj, float delay)
    {
        if ((object)obj == null || obj.destroyed) return;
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
        if (obj is GameObject go)
        {
            Component[] all = go.GetComponentsInChildren<Component>(true);
            foreach (Component c in all) Disable(c);
            foreach (Component c in all) if (c.awoken) Send(c, "OnDestroy", null);
            go.transform.parentField?.children.Remove(go.transform);
            go.transform.parentField = null;
            MarkDestroyed(go);
        }
        else if (obj is Component c)
        {
            Disable(c);
            if (c.awoken) Send(c, "OnDestroy", null);
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }
        else obj.destroyed = true;
    }

    static void MarkDestroyed(GameObject go)
    {
        go.destroyed = true;
        foreach (Component c in go.components) c.destroyed = true;
        foreach (Transform t in go.transform.children) MarkDestroyed(t.gameObject);
    }

    internal static void Compact()
    {
        Objects.RemoveAll(o => o.destroyed);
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
    internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 pos, Quaternion rot)
    {
        if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
        Dictionary<Object, Object> map = new Dictionary<Object, Object>();
        List<(Component, Component)> pairs = new List<(Component, Component)>();
        deferDepth++;
        GameObject root;
        try
        {
            root = CloneObject(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (setPose) { root.transform.position = pos; root.transform.rotation = rot; }
        }
        finally { deferDepth--; }
        Refresh(root, true);
        return original is GameObject ? root : map[original];
    }

    static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
    {
        GameObject go = new GameObject(src.name, src.transform is RectTransform)
        {
            layer = src.layer, tag = src.tag, activeSelfField = src.activeSelf
        };
        Transform st = src.transform, dt = go.transform;
        dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
        map[src] = go; map[st] = dt;
        foreach (Component c in src.components)
        {
            if (c is Transform) continue;
            Component n = (Component)Activator.CreateInstance(c.GetType(), true);
            n.gameObject = go;
            go.components.Add(n);
            components.Add(n);
            map[c] = n;
            pairs.Add((c, n));
        }
        foreach (Transform child in st.children)
        {
            GameObject cc = CloneObject(child.gameObject, map, pairs);
            cc.transform.parentField = dt;
            dt.children.Add(cc.transform);
        }
        return go;
    }

    static FieldInfo[] SerializedFields(Type t)
    {
        if (fieldCache.TryGetValue(t, out FieldInfo[] fs)) return fs;
        List<FieldInfo> list = new List<FieldInfo>();
        for (Type b = t; b != null && b != typeof(Object) && b != typeof(object); b = b.BaseType)
            foreach (FieldInfo f in b.GetFields(All))
            {
                Type ft = f.FieldType;
                if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(ft)) continue;
                if (ft.IsGenericType && ft.Namespace == "System.Collections.Generic" && ft.GetGenericTypeDefinition() != typeof(List<>)) continue;
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
            }
        fs = list.ToArray();
        fieldCache[t] = fs;
        return fs;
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
        if (v is Array a)
        {
            Array n = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
            return n;
        }
        if (v is IList l && t.IsGenericType)
        {
            IList n = (IList)Activator.CreateInstance(t);
            foreach (object e in l) n.Add(CopyValue(e, map));
            return n;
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
        foreach (GameObject go in Objects.ToArray())
            if (!go.destroyed && go.transform.parentField == null && !go.keepOnLoad) DestroyNow(go);
        Compact();
    }
}
