/*
 * Checks loading, settings and VR behaviour. Some tests run the built example as its own process,
 * typing a script on stdin and reading what it prints; others run in the test process, where the
 * plug-in is already loaded. Run finds Example.dll, starts it with dotnet exec and closes stdin so
 * the script ends. It reads all output and requires an exit within 30 seconds, so a hung run fails
 * instead of blocking the suite.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalNetworkAPI;
using UnityEngine;
using Xunit;

namespace MuchBetterEmotes.Tests;

// Jobs 1 (load), 2 (settings) and the LCVR part of 12. The plug-in loads once per process, so a
// load under other conditions (no bundle, a settings file written before, LCVR) runs the built
// example as its own process, as a player starts it.
public class LoadSettingsTests
{
    // The clap, then the wheel held open.
    private const string Play = "key 4 down\nframe\nkey 4 up\nframe 30\nkey v down\nframe 5\nshow\n";

    /// <summary>
    /// A stroke message from player 1 with one stroke of two points; "Continue": false starts a new
    /// stroke rather than extending one.
    /// </summary>
    private const string Stroke = "{\"Player\":1,\"Continue\":false,\"Starts\":[0],\"Colors\":[255],\"Sizes\":\"BA==\",\"X\":[10,20],\"Y\":[10,20]}";

    /// <summary>
    /// The settings file's name under BepInEx/config, checked in the directory given by --dir.
    /// </summary>
    private const string Cfg = "com.ralnotra.muchbetteremotes.cfg";

    [Fact]
    public void LoadsThenPlaysTheClapAndOpensTheWheel()
    {
        string output = Run(Play);
        Assert.Contains("[Info   :Much Better Emotes] Much Better Emotes is loaded!", output);
        Assert.Contains("player 0 Player: emote 4, rig output 1.00 Active", output);
        // The clap is sent to clients 1, 2 and 3, meaning every player but the local one.
        Assert.Contains("send MuchBetterEmotes_Start to [1,2,3] {\"Player\":0,\"Emote\":4}", output);
        Assert.Contains("Page 1/2", output);
        Assert.DoesNotContain("Unity Log]", output);
    }

    [Fact]
    public void WithoutTheBundleItStaysPassiveButRelaysEveryMessage()
    {
        // Every built file except the bundle named muchbetteremotes is copied into a fresh folder,
        // so the example starts there with the bundle missing.
        string folder = Directory.CreateTempSubdirectory("mbe-nobundle-").FullName;
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory).Where(f => Path.GetFileName(f) != "muchbetteremotes"))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        // A separate directory is passed with --dir, so the test can check that no settings file
        // appears under it.
        string dir = Directory.CreateTempSubdirectory("mbe-run-").FullName;

        string output;
        try
        {
            // After the usual script, all four message kinds arrive from client 1, so each one's
            // relay can be seen in the output.
            output = Run(Play + $"net MuchBetterEmotes_Start 1 {{\"Player\":1,\"Emote\":4}}\nnet MuchBetterEmotes_Stroke 1 {Stroke}\n"
                + "net MuchBetterEmotes_Undo 1 1\nnet MuchBetterEmotes_Stroke 1 " + Stroke + "\nnet MuchBetterEmotes_Clear 1 1\n", "--dir " + dir, folder);
        }
        finally
        {
            Directory.Delete(folder, true);
        }

        Assert.Contains($"[Error  :Much Better Emotes] Could not find the asset bundle at '{Path.Combine(folder, "muchbetteremotes")}'.", output);
        Assert.DoesNotContain("is loaded!", output);
        // Keys do nothing: no rig, no message, no wheel; nothing is bound, so no settings file.
        Assert.Contains("player 0 Player: no rig", output);
        Assert.Contains("sent 0 message(s)", output);
        Assert.DoesNotContain("hud ", output);
        // No key is bound without the bundle, so no settings are written at all.
        Assert.False(File.Exists(Path.Combine(dir, "BepInEx", "config", Cfg)));
        // The four messages are registered: the server relays them to the others.
        foreach (string name in new[] { "Start", "Stroke", "Undo", "Clear" })
            Assert.Contains($"send MuchBetterEmotes_{name} to [2,3]", output);
        Assert.DoesNotContain("Unity Log]", output);
    }

    [Fact]
    public void InVREmotesAndTheWheelDontStart()
    {
        // --with lcvr runs the example as if the VR mod were present.
        string output = Run(Play + "net MuchBetterEmotes_Start 1 {\"Player\":1,\"Emote\":4}\nframe 30\nshow\n", "--with lcvr");
        Assert.Contains("Much Better Emotes is loaded!", output);
        Assert.Contains("player 0 Player: emote 0, rig output 0.00", output);
        Assert.DoesNotContain("hud ", output);
        // No message goes to [1,2,3], so the local clap was never sent.
        Assert.DoesNotContain("[1,2,3]", output);
        // Only the local start is refused: another player's clap still shows.
        Assert.Contains("player 1 Player #1: emote 4, rig output 1.00", output);
    }

    [Fact]
    public void SettingsFileIsReadClampedAndWrittenWithoutOrphans()
    {
        string dir = Directory.CreateTempSubdirectory("mbe-cfg-").FullName;
        string cfg = Path.Combine(dir, "BepInEx", "config", Cfg);
        Directory.CreateDirectory(Path.GetDirectoryName(cfg)!);
        // The file holds an unknown entry, an unknown section and out-of-range values, to be
        // dropped or clamped on load.
        File.WriteAllText(cfg, "[1. Emotes]\nClap = false\nOld Emote = true\n\n[2. Movement]\nGriddy Speed = 0\nPrisyadka Speed = 2\n\n"
            + "[3. Wheel]\nController Deadzone = 5\n\n[9. Gone]\nX = 1\n");

        // The clap (turned off in the file) and then the middle finger are pressed.
        string output = Run("key 4 down\nframe\nkey 4 up\nframe 40\nkey 3 down\nframe\nkey 3 up\nframe 30\nshow\n", "--dir " + dir);

        // Clap is off, so only the middle finger plays.
        Assert.Contains("player 0 Player: emote 3,", output);
        Assert.DoesNotContain("\"Emote\":4", output);
        string[] lines = File.ReadAllLines(cfg);
        // Only the four known sections survive, holding the 20 settings.
        Assert.Equal(new[] { "[1. Emotes]", "[2. Movement]", "[3. Wheel]", "[4. Sign]" }, lines.Where(l => l.StartsWith('[')));
        Assert.Equal(20, lines.Count(l => l.Contains(" = ")));
        Assert.DoesNotContain("Old Emote = true", lines);
        Assert.DoesNotContain("X = 1", lines);
        Assert.Contains("Clap = false", lines);
        // Griddy 0 is clamped up to 0.05, Prisyadka 2 down to 1, and deadzone 5 down to 0.9; these
        // match the slider bounds checked below.
        Assert.Contains("Griddy Speed = 0.05", lines);
        Assert.Contains("Prisyadka Speed = 1", lines);
        Assert.Contains("Controller Deadzone = 0.9", lines);
    }

    [Fact]
    public void ShowOthersTakesAnotherPlayersDrawingOffAtOnce()
    {
        Host.Start();
        // Player 1 starts 1010, the sign's second take, and a stroke follows; five frames let the
        // canvas paint.
        Transport.Receive("MuchBetterEmotes_Start", 1, "{\"Player\":1,\"Emote\":1010}");
        Transport.Receive("MuchBetterEmotes_Stroke", 1, Stroke);
        Frames.Run(5);
        Texture2D drawing = SignCanvases.TextureOf(1);
        Assert.NotNull(drawing);
        // The sign board's material uses the very texture the canvas holds.
        Assert.Same(drawing, SignTexture(1));
        try
        {
            // Turning Show Others off takes effect at once, with no frame run: the canvas and the
            // board's texture are both dropped.
            ConfigManager.ShowOthers.Value = false;
            Assert.Null(SignCanvases.TextureOf(1));
            Assert.NotSame(drawing, SignTexture(1));
            // Later strokes stay off too.
            Transport.Receive("MuchBetterEmotes_Stroke", 1, Stroke.Replace("[10,20]", "[30,40]"));
            Frames.Run(5);
            Assert.Null(SignCanvases.TextureOf(1));
        }
        finally
        {
            // Restored in finally, since the setting is shared by every later test in the process.
            ConfigManager.ShowOthers.Value = true;
        }

        // SignCanvases.ShowOthers follows the entry back to true.
        Assert.True(SignCanvases.ShowOthers);
        Assert.Empty(Frames.Errors);
    }

    [Fact]
    public void LethalConfigGetsACheckBoxOrSliderForEverySetting()
    {
        Host.Start();
        var config = Plugin.Instance.Config;
        // Only items belonging to this plug-in's config file are kept, since LethalConfig lists
        // every mod's entries.
        var items = LethalConfigManager.Items.Where(i => i.BaseConfigEntry.ConfigFile == config).ToList();
        Assert.Equal(20, config.Count);
        // Items must match the entries one for one and in the same order.
        Assert.Equal(config.Select(e => e.Value), items.Select(i => i.BaseConfigEntry));
        // Bools get a check box; every other setting is expected to be a float slider.
        Assert.All(items, i => Assert.IsType(i.BaseConfigEntry.SettingType == typeof(bool) ? typeof(BoolCheckBoxConfigItem) : typeof(FloatSliderConfigItem), i));
        var griddy = (FloatSliderConfigItem)items.Single(i => i.Name == "Griddy Speed");
        var deadzone = (FloatSliderConfigItem)items.Single(i => i.Name == "Controller Deadzone");
        Assert.Equal((0.05f, 1f, 0f, 0.9f), (griddy.Min, griddy.Max, deadzone.Min, deadzone.Max));
    }

    // What the player's sign shows (the board's material).
    private static Texture SignTexture(int player) =>
        Lobby.Player(player).playerBodyAnimator.transform.Find("Sign").GetComponent<MeshRenderer>().sharedMaterial.GetTexture("_BaseColorMap");

    // Runs the built example (from FOLDER) as its own process, types LINES and returns what it printed.
    private static string Run(string lines, string args = "", string? folder = null)
    {
        // Without a folder, the example next to the tests is used.
        string dll = Path.Combine(folder ?? AppContext.BaseDirectory, "Example.dll");
        // DOTNET_HOST_PATH names the dotnet host running the tests; "dotnet" on the PATH is used
        // when it is absent.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", $"exec \"{dll}\" {args}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using Process process = Process.Start(start)!;
        process.StandardInput.Write(lines);
        // Closing stdin tells the example the script has ended.
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        // ReadToEnd returns only once output closes, and the wait then gives the process 30
        // seconds to exit.
        Assert.True(process.WaitForExit(30000));
        return output;
    }
}
