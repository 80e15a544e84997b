using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using GameNetcodeStuff;
using LethalNetworkAPI;
using MuchBetterEmotes;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The plug-in, its patches and the engine are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MuchBetterEmotes.Tests;

/// <summary>
/// Does the host's part as the example does: loads the plug-in once through the chainloader, then
/// gives each test a fresh lobby.
/// </summary>
internal static class Host
{
    public static readonly string Dir = Directory.CreateTempSubdirectory("mbe-tests-").FullName;
    public static readonly List<string> Log = new();
    private static bool _loaded;

    public static StartOfRound Start(bool host = true)
    {
        if (!_loaded)
        {
            _loaded = true;
            Paths.ConfigPath = Path.Combine(Dir, "BepInEx", "config");
            Application.persistentDataPath = Dir;
            // Registered before the plug-in looks for them; the stand-ins stay idle until a test
            // sets them.
            Mods.Register("lethalconfig");
            Mods.Register("toomanyemotes");
            Chainloader.LoadPlugin(typeof(Plugin));
            Plugin.Log.LogEvent += (_, e) => Log.Add(e.Data?.ToString() ?? "");
        }

        InputSystem.Reset();
        Transport.Clear();
        Frames.Errors.Clear();
        Log.Clear();
        StartOfRound round = Lobby.Create(host);
        Frames.Run(2);
        return round;
    }

    public static PlayerControllerB Local => GameNetworkManager.Instance.localPlayerController;

    public static EmoteRig Rig(int player) => EmoteRig.Of(Lobby.Player(player));

    /// <summary>Presses and lets go of a control, a frame each, then runs the given frames.</summary>
    public static void Press(string path, int after = 1)
    {
        InputSystem.Set(path, 1f);
        Frames.Run();
        InputSystem.Set(path, 0f);
        Frames.Run(after);
    }

    /// <summary>Presses a key past the emote cooldown, then runs the given frames.</summary>
    public static void Key(string key, int after = 30)
    {
        Wait();
        Press("<Keyboard>/" + key, after);
    }

    /// <summary>No remembered drawing, so the next round's sign opens blank.</summary>
    public static void ForgetDrawing()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(DrawingFiles.LastPath)!);
        File.Delete(DrawingFiles.LastPath);
    }

    /// <summary>Runs past the emote cooldown.</summary>
    public static void Wait(float seconds = 0.6f) => Frames.Run((int)(seconds * 60f) + 1);
}
