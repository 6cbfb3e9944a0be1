// Stand-in for the Unity engine (which can't be had here): attributes, JSON, rendering, animation, constraints and scenes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions plain = Options(false), pretty = Options(true);
        static JsonSerializerOptions Options(bool indent)
        {
            DefaultJsonTypeInfoResolver r = new DefaultJsonTypeInfoResolver();
            r.Modifiers.Add(ti =>
            {
                if (ti.Kind != JsonTypeInfoKind.Object) return;
                for (int i = ti.Properties.Count - 1; i >= 0; i--)
                    if (ti.Properties[i].AttributeProvider is PropertyInfo
                        || ti.Properties[i].AttributeProvider is FieldInfo f && f.IsDefined(typeof(NonSerializedAttribute), false)) ti.Properties.RemoveAt(i);
            });
            return new JsonSerializerOptions { IncludeFields = true, WriteIndented = indent, TypeInfoResolver = r };
        }
        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, plain);
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            object src = JsonSerializer.Deserialize(json, objectToOverwrite.GetType(), plain);
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                FieldInfo f = objectToOverwrite.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (f != null && !f.IsInitOnly) f.SetValue(objectToOverwrite, f.GetValue(src));
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { name = "Material"; }
        public Material(Material source) { name = source.name; color = source.color; }
    }
    public class Sprite : Object { }
    public class Mesh : Object { }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial;
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Canvas : Behaviour { }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class Animator : Behaviour
    {
        public List<string> Triggers = new List<string>();
        readonly HashSet<string> activeTriggers = new HashSet<string>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<AvatarIKGoal, Vector3> ikPos = new Dictionary<AvatarIKGoal, Vector3>();
        readonly Dictionary<AvatarIKGoal, Quaternion> ikRot = new Dictionary<AvatarIKGoal, Quaternion>();
        readonly Dictionary<AvatarIKGoal, float> ikPosW = new Dictionary<AvatarIKGoal, float>(), ikRotW = new Dictionary<AvatarIKGoal, float>();

        public void SetTrigger(string name) { Triggers.Add(name); activeTriggers.Add(name); }
        public void ResetTrigger(string name) => activeTriggers.Remove(name);
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPosW[goal] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotW[goal] = value;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPos[goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRot[goal] = goalRotation;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPos.TryGetValue(goal, out Vector3 v) ? v : transform.position;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => ikRot.TryGetValue(goal, out Quaternion q) ? q : transform.rotation;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public class ParentConstraint : Behaviour
    {
        readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        public bool constraintActive { get; set; }
        public int sourceCount => sources.Count;
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
        internal void Apply()
        {
            if (!constraintActive || sources.Count == 0 || sources[0].sourceTransform == null) return;
            transform.position = sources[0].sourceTransform.position;
            transform.rotation = sources[0].sourceTransform.rotation;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Scene active;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName)
        {
            if (!scenes.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Engine.DestroySceneObjects();
            active = new Scene { name = sceneName };
            Engine.Build(build);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
        internal static void Clear() { sceneLoaded = null; active = default; }
    }
}

namespace Unity
{
    // The game has `using Unity;`; this keeps that namespace in existence.
    internal static class NamespaceMarker { }
}
