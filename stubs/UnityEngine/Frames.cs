// Host side of the UnityEngine stand-in (no Unity counterpart): the frame loop that Unity's player
// runs. One frame: Time advances, InputSystem.Update(), Start for behaviours not started yet,
// Update, LateUpdate, Application.onBeforeRender, then the objects destroyed during the frame go.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Frames
{
    public const float FrameTime = 1f / 60f;

    // Destroyed at the end of the frame.
    private static readonly List<Object> s_pending = new();

    // Exceptions thrown by messages and onBeforeRender: Unity logs them and goes on; so does
    // this loop, and a test can check this list.
    public static List<Exception> Errors { get; } = new();

    public static void Run(int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            Step();
        }
    }

    private static void Step()
    {
        Time.Advance();
        global::UnityEngine.InputSystem.InputSystem.Update();
        foreach (MonoBehaviour b in Behaviours())
        {
            if (!b._started && b.IsOn)
            {
                b._started = true;
                b.Send("Start");
            }
        }
        foreach (MonoBehaviour b in Behaviours())
        {
            if (b._started && b.IsOn)
            {
                b.Send("Update");
            }
        }
        foreach (MonoBehaviour b in Behaviours())
        {
            if (b._started && b.IsOn)
            {
                b.Send("LateUpdate");
            }
        }
        try
        {
            Application.RaiseBeforeRender();
        }
        catch (Exception ex)
        {
            Report(ex);
        }
        DestroyDue();
    }

    // A snapshot, so behaviours added or destroyed during a phase do not upset the walk.
    private static List<MonoBehaviour> Behaviours()
    {
        var list = new List<MonoBehaviour>();
        foreach (GameObject go in GameObject.s_live.ToArray())
        {
            foreach (Component c in go._components)
            {
                if (c is MonoBehaviour b)
                {
                    list.Add(b);
                }
            }
        }
        return list;
    }

    internal static void QueueDestroy(Object target) => s_pending.Add(target);

    private static void DestroyDue()
    {
        Object[] due = s_pending.ToArray();
        s_pending.Clear();
        foreach (Object target in due)
        {
            Object.DestroyNow(target);
        }
    }

    internal static void Report(Exception ex)
    {
        Errors.Add(ex);
        Debug.LogException(ex);
    }
}

public static class Time
{
    // Settable so the host (Frames, tests) can drive the clock.
    public static float deltaTime { get; set; }

    public static float time { get; set; }

    public static float unscaledTime { get; set; }

    public static float realtimeSinceStartup { get; set; }

    public static int frameCount { get; set; }

    internal static void Advance()
    {
        deltaTime = Frames.FrameTime;
        time += deltaTime;
        unscaledTime += deltaTime;
        realtimeSinceStartup += deltaTime;
        frameCount++;
    }
}

public static class Application
{
    // The host sets it (the example to its --dir, tests to a temporary folder).
    public static string persistentDataPath { get; set; } =
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");

    public static event Events.UnityAction? onBeforeRender;

    internal static void RaiseBeforeRender() => onBeforeRender?.Invoke();
}

public static class Screen
{
    public static int width { get; set; } = 1920;

    public static int height { get; set; } = 1080;
}

public enum CursorLockMode
{
    None,
    Locked,
    Confined,
}

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }

    public static bool visible { get; set; } = true;
}

// Writes lines as BepInEx shows Unity's log: "[Error  : Unity Log] text".
public static class Debug
{
    public static void LogError(object message) => Write("Error  ", message);

    public static void LogException(Exception exception) => Write("Error  ", exception);

    private static void Write(string level, object message) => Console.Out.WriteLine($"[{level}: Unity Log] {message}");
}
