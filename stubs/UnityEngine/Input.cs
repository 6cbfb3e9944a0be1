// Stand-in for the Unity engine (which can't be had here): legacy input set by the host, and the InputSystem's PlayerInput.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        /// <summary>
        /// Only a few of Unity's KeyCode members exist here; the enum in Unity has many more keys.
        /// </summary>
        RightShift = 303, LeftShift = 304, LeftControl = 306, Mouse0 = 323
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), down = new(), up = new();
        static Vector3? mouse;

        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld == held.Contains(key)) return;
            if (isHeld) { held.Add(key); down.Add(key); } else { held.Remove(key); up.Add(key); }
        }
        public static void SetMouseButton(int button, bool isHeld) => SetKey(KeyCode.Mouse0 + button, isHeld);
        public static void SetMousePosition(Vector3 position) => mouse = position;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition =>
            Cursor.lockState == CursorLockMode.Locked || mouse == null ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0) : mouse.Value;

        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Clear() { held.Clear(); EndFrame(); mouse = null; }
    }
}

namespace UnityEngine.InputSystem
{
    // The host passes a bool, a number or a Vector2.
    public class InputValue(object value)
    {
        public T Get<T>() => value is T t ? t : (T)Convert.ChangeType(value, typeof(T));
        /// <summary>
        /// Any nonzero value counts as pressed here, whereas the Input System compares the value
        /// against its button press point.
        /// </summary>
        public bool isPressed => value is Vector2 v ? v != Vector2.zero : Convert.ToDouble(value) != 0;
    }

    public class PlayerInput : MonoBehaviour
    {
        public void Trigger(string action, object value)
        {
            if (!isActiveAndEnabled) return;
            InputValue iv = new InputValue(value);
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
                if (mb.awoken && !mb.destroyed) Engine.Send(mb, "On" + action, iv);
        }
    }
}
