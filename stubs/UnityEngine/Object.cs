// Stand-in for the Unity engine (which can't be had here): Object, GameObject, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    internal bool destroyed, pendingDestroy;

    public virtual string name { get; set; } = "";

    static bool IsNull(Object o) => (object)o == null || o.destroyed;
    public static implicit operator bool(Object o) => !IsNull(o);
    public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && destroyed);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

    public static T Instantiate<T>(T original, Transform parent = null) where T : Object => (T)Engine.Clone(original, parent, null, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, position, rotation);

    public static void Destroy(Object obj, float t = 0) => Engine.QueueDestroy(obj, t);
    /// <summary>
    /// Unity keeps only root objects this way and warns for any other. Here any object marks the
    /// root of its hierarchy, which keeps the whole tree.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => Engine.Owner(target).transform.root.gameObject.keepOnLoad = true;

    public static T FindObjectOfType<T>() where T : Object => Engine.Find<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.Find<T>().ToArray();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool keepOnLoad;
    Transform tr;
    /// <summary>
    /// Unity's layer setter accepts only 0 to 31, but this field takes any int.
    /// </summary>
    public int layer;
    public string tag = "Untagged";

    internal GameObject(string name, bool rect)
    {
        this.name = name;
        tr = rect ? new RectTransform() : new Transform();
        tr.gameObject = this;
        components.Add(tr);
        Engine.components.Add(tr);
    }
    public GameObject(string name) : this(name, false) { }

    public Transform transform => tr;
    internal void SwapTransform(Transform t) { tr = t; components[0] = t; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value)
    {
        if (activeSelf == value) return;
        activeSelf = value;
        Engine.Refresh(this, true);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) => Engine.AddComponent(this, type);

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).OfType<T>().ToArray();
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).Where(type.IsInstanceOfType).ToArray();
    public T GetComponentInParent<T>() => tr.parent == null ? GetComponent<T>() : GetComponent<T>() ?? tr.parent.gameObject.GetComponentInParent<T>();

    // The components of this object and its children, depth first.
    IEnumerable<Component> Tree(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return Enumerable.Empty<Component>();
        return components.Concat(tr.children.SelectMany(t => t.gameObject.Tree(includeInactive)));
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
        set { if (m_Enabled == value) return; m_Enabled = value; if (awoken) Engine.Activate(this); }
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

public sealed class WaitForSeconds(float seconds) : YieldInstruction
{
    internal readonly float seconds = seconds;
}
