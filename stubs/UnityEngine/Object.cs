// Stand-in for the Unity engine (which can't be had here): Object, GameObject, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    static int nextId;
    readonly int id = ++nextId;
    internal bool destroyed, pendingDestroy;

    public virtual string name { get; set; } = "";
    public int GetInstanceID() => id;

    static bool IsNull(Object o) => (object)o == null || o.destroyed;
    public static implicit operator bool(Object o) => !IsNull(o);
    public static bool operator ==(Object a, Object b)
    {
        bool an = IsNull(a), bn = IsNull(b);
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && destroyed);
    public override int GetHashCode() => id;
    public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

    public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, default, default);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, default, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
        (T)Engine.Clone(original, null, true, position, rotation);

    public static void Destroy(Object obj, float t = 0) => Engine.QueueDestroy(obj, t);
    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject ?? ((Component)target).gameObject;
        go.transform.root.gameObject.keepOnLoad = true;
    }

    public static T FindObjectOfType<T>() where T : Object
    {
        foreach (T t in Engine.Find<T>()) return t;
        return null;
    }
    public static T[] FindObjectsOfType<T>() where T : Object => new List<T>(Engine.Find<T>()).ToArray();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool activeSelfField = true, keepOnLoad;
    Transform tr;
    public int layer;
    public string tag = "Untagged";

    internal GameObject(string name, bool rect)
    {
        this.name = name;
        tr = rect ? new RectTransform() : new Transform();
        tr.gameObject = this;
        components.Add(tr);
        Engine.Register(this, tr);
    }
    public GameObject(string name) : this(name, false) { }

    public Transform transform => tr;
    internal void SwapTransform(Transform t) { tr = t; components[0] = t; }
    public bool activeSelf => activeSelfField;
    public bool activeInHierarchy => activeSelfField && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value)
    {
        if (activeSelfField == value) return;
        activeSelfField = value;
        Engine.Refresh(this, true);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) => Engine.AddComponent(this, type);

    public T GetComponent<T>()
    {
        foreach (Component c in components) if (c is T t) return t;
        return default;
    }
    public T[] GetComponents<T>()
    {
        List<T> list = new List<T>();
        foreach (Component c in components) if (c is T t) list.Add(t);
        return list.ToArray();
    }
    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        T[] all = GetComponentsInChildren<T>(includeInactive);
        return all.Length > 0 ? all[0] : default;
    }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        List<T> list = new List<T>();
        Collect(list, includeInactive);
        return list.ToArray();
    }
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
        Array.FindAll(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);
    void Collect<T>(List<T> list, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        foreach (Component c in components) if (c is T t) list.Add(t);
        foreach (Transform c in tr.children) c.gameObject.Collect(list, includeInactive);
    }
    public T GetComponentInParent<T>()
    {
        for (Transform t = tr; t != null; t = t.parent)
        {
            T found = t.gameObject.GetComponent<T>();
            if (found != null) return found;
        }
        return default;
    }
}

public class Component : Object
{
    internal bool awoken;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    [SerializeField] bool m_Enabled = true;
    internal bool enableSent;
    public bool enabled
    {
        get => m_Enabled;
        set { if (m_Enabled == value) return; m_Enabled = value; Engine.UpdateEnabled(this); }
    }
    public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;
    public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1);
    public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
    public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        T so = (T)Activator.CreateInstance(typeof(T), true);
        Engine.FillEmptyCollections(so);
        Engine.assets.Add(so);
        Engine.Send(so, "Awake", null);
        Engine.Send(so, "OnEnable", null);
        return so;
    }
}

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal bool done;
    internal int resumeFrame;
    internal float waitUntil;
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}
