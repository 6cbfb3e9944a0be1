// Stand-in for the Unity engine (which can't be had here): camera, screen, cursor, application, time and debug output.
using System;
using System.IO;

namespace UnityEngine;

public class Camera : Behaviour
{
    public float fieldOfView = 60f, nearClipPlane = 0.3f;

    public static Camera main => Engine.components.Find(c => c is Camera cam && !cam.destroyed && cam.isActiveAndEnabled && cam.gameObject.tag == "MainCamera") as Camera;

    float TanHalf => MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
    static float Aspect => (float)Screen.width / Screen.height;

    public Vector3 WorldToScreenPoint(Vector3 p)
    {
        Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
        return new Vector3(Screen.width * 0.5f * (1 + l.x / (l.z * TanHalf * Aspect)), Screen.height * 0.5f * (1 + l.y / (l.z * TanHalf)), l.z);
    }

    public Ray ScreenPointToRay(Vector3 p)
    {
        Vector3 d = transform.rotation * new Vector3((p.x / Screen.width * 2 - 1) * TanHalf * Aspect, (p.y / Screen.height * 2 - 1) * TanHalf, 1);
        return new Ray(transform.position + d * nearClipPlane, d);
    }

    public Vector3 ViewportToWorldPoint(Vector3 v) =>
        transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * TanHalf * Aspect * v.z, (v.y * 2 - 1) * TanHalf * v.z, v.z);
}

public struct Resolution
{
    public int refreshRate;
}

public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

public static class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
    public static Resolution currentResolution => new Resolution { refreshRate = 60 };
}

public enum CursorLockMode { None, Locked, Confined }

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
    static string Text(object m) => m == null ? "Null" : m.ToString();
    public static void Log(object message) => Console.Out.WriteLine(Text(message));
    public static void LogWarning(object message) => Console.Out.WriteLine(Text(message));
    public static void LogError(object message) => Console.Out.WriteLine("ERROR: " + Text(message));
}
