// Stand-in for the Unity engine (which can't be had here): camera, screen, cursor, application, time and debug output.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine;

public class Camera : Behaviour
{
    public float fieldOfView = 60f, nearClipPlane = 0.3f;

    public static Camera main => Engine.Find<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

    float TanHalf => MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
    static float Aspect => (float)Screen.width / Screen.height;

    public Vector3 WorldToScreenPoint(Vector3 p)
    {
        Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
        return new Vector3(Screen.width * 0.5f * (1 + l.x / (l.z * TanHalf * Aspect)), Screen.height * 0.5f * (1 + l.y / (l.z * TanHalf)), l.z);
    }

    public Ray ScreenPointToRay(Vector3 p)
    {
        Vector3 d = transform.rotation * View(p.x / Screen.width, p.y / Screen.height);
        return new Ray(transform.position + d * nearClipPlane, d);
    }

    public Vector3 ViewportToWorldPoint(Vector3 v) => transform.position + transform.rotation * (View(v.x, v.y) * v.z);

    // In camera space, at depth 1.
    Vector3 View(float x, float y) => new Vector3((x * 2 - 1) * TanHalf * Aspect, (y * 2 - 1) * TanHalf, 1);
}

public struct Resolution
{
    public int refreshRate;
}

public enum FullScreenMode { Windowed }

public static class Screen
{
    /// <summary>
    /// Fixed at 1920 by 1080 unless the host assigns them; in Unity these are read-only and give
    /// the window's current size.
    /// </summary>
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
    /// <summary>
    /// Always reports 60 Hz in this stub, while Unity reports the display's actual refresh rate.
    /// </summary>
    public static Resolution currentResolution => new Resolution { refreshRate = 60 };
}

public enum CursorLockMode { None, Locked }

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }
}

public static class Application
{
    public static int targetFrameRate { get; set; } = -1;
    public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn");
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static int frameCount { get; internal set; }
}

public static class Debug
{
    static string Text(object m) => m?.ToString() ?? "Null";
    public static void Log(object message) => Console.Out.WriteLine(Text(message));
    public static void LogWarning(object message) => Console.Out.WriteLine(Text(message));
    public static void LogError(object message) => Console.Out.WriteLine("ERROR: " + Text(message));
}
