// Stand-in for the Unity engine (which can't be had here): attributes, JSON, rendering, animation, constraints and scenes.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    public abstract class PropertyAttribute : Attribute { }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class CreateAssetMenuAttribute : Attribute { public string menuName; }

    // Public fields, as Unity's (the saved classes have no properties).
    public static class JsonUtility
    {
        /// <summary>
        /// Unity also writes private fields marked SerializeField, but these options ignore that
        /// attribute, so such fields are neither saved nor read.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class Material : Object { }
    public class Sprite : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Rendering.ShadowCastingMode shadowCastingMode;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; }

    public class Canvas : Behaviour { }

    public enum AvatarIKGoal { LeftFoot, RightFoot, RightHand }

    public class Animator : Behaviour
    {
        // Triggers set so far, oldest first (tests read it); bools, weights and IK rotations are not kept.
        public List<string> Triggers = new();
        readonly Dictionary<string, float> floats = new();
        readonly Dictionary<AvatarIKGoal, Vector3> ikPos = new();

        public void SetTrigger(string name) => Triggers.Add(name);
        public void SetBool(string name, bool value) { }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.GetValueOrDefault(name);
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPos[goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPos.GetValueOrDefault(goal, transform.position);
        // Each frame's IK pass starts from the animated pose (here: the object's own position).
        internal void ResetIK() => ikPos.Clear();
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On, ShadowsOnly }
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
        readonly List<ConstraintSource> sources = new();
        public bool constraintActive { get; set; }
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
        internal void Apply()
        {
            // Unity blends all sources by weight and keeps their offsets, but here only the first
            // source's position and rotation are copied and its weight is ignored.
            if (!constraintActive || sources.Count == 0 || sources[0].sourceTransform == null) return;
            transform.position = sources[0].sourceTransform.position;
            transform.rotation = sources[0].sourceTransform.rotation;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new();
        static Scene active;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName)
        {
            // Unity finishes LoadScene in the next frame. Here the old objects are removed, the
            // new scene is built and sceneLoaded fires before the call returns.
            Engine.DestroySceneObjects();
            active = new Scene { name = sceneName };
            Engine.Build(scenes[sceneName]);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
        internal static void Clear() { sceneLoaded = null; active = default; }
    }
}
