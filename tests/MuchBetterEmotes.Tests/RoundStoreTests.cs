/*
 * Tests that the local sign's drawing is kept in a file between rounds and sent only once the sign
 * is shown. They check that the file is written only on change, deleted when empty, and refused
 * whole when damaged or newer. Other tests cover a new round, disconnecting, a player leaving,
 * TooManyEmotes and a registered mod. Host.Start begins a fresh round while the file at
 * DrawingFiles.LastPath stays on disk between calls, which several tests rely on. Line builds
 * strokes from flat x, y pairs, RemoteSign stands in for another player showing his sign, and
 * Inked looks for dark pixels on a canvas.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using LethalNetworkAPI;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Emoting = TooManyEmotes.Compatibility.TooManyEmotesCompat;

namespace MuchBetterEmotes.Tests;

// Jobs 11 (the remembered drawing) and 12 (rounds, leaving, other mods).
public class RoundStoreTests
{
    /// <summary>
    /// The path most recently used for the drawing file, which tests read, age, break or delete
    /// directly.
    /// </summary>
    private static string File1 => DrawingFiles.LastPath;

    private static DrawLog Book(int player) => SignCanvases.Book.Get(player);

    private static Stroke Line(int color, int size, params ushort[] xy)
    {
        // The point count is half the number of values; an odd last value is ignored.
        var stroke = new Stroke(color, size, xy.Length / 2);
        for (int i = 0; i < stroke.X.Length; i++)
        {
            stroke.X[i] = xy[2 * i];
            stroke.Y[i] = xy[2 * i + 1];
        }
        return stroke;
    }

    /// <summary>
    /// Looks for any sent message of that kind in the transport's log.
    /// </summary>
    private static bool Sent(string name) => Transport.Sent.Any(s => s.StartsWith("send MuchBetterEmotes_" + name));

    // Player 1 shows his sign with a black line on it, as the network hands it in.
    private static void RemoteSign(int player)
    {
        // Emote 10 is the sign; the sender and the "Player" field are both the given player.
        Transport.Receive("MuchBetterEmotes_Start", (ulong)player, $"{{\"Player\":{player},\"Emote\":10}}");
        Transport.Receive("MuchBetterEmotes_Stroke", (ulong)player,
            $"{{\"Player\":{player},\"Continue\":false,\"Starts\":[0],\"Colors\":[0],\"Sizes\":\"CA==\",\"X\":[20000,40000],\"Y\":[30000,30000]}}");
        Frames.Run(5);
    }

    /// <summary>
    /// A pixel with red below 128 counts as ink; a missing texture counts as no ink.
    /// </summary>
    private static bool Inked(int player) => SignCanvases.TextureOf(player)?.GetPixels32().Any(c => c.r < 128) == true;

    [Fact]
    public void DrawingComesBackNextRoundHeldUntilShown()
    {
        Host.Start();
        Host.ForgetDrawing();
        Host.Key("0", 10);
        // With the sign panel open, dragging with the button held from the centre to (950, 530)
        // draws one stroke of two points.
        InputSystem.Set("<Mouse>/position", 960f, 540f);
        Frames.Run();
        InputSystem.Set("<Mouse>/leftButton", 1f);
        Frames.Run();
        InputSystem.Set("<Mouse>/position", 950f, 530f);
        Frames.Run();
        InputSystem.Set("<Mouse>/leftButton", 0f);
        Frames.Run();
        Host.Key("enter", 10); // shown, so nothing is held any more
        Assert.False(DrawSync.Hold);
        // Showing the sign saves the drawing: one stroke of two points.
        Assert.Contains("\"Counts\":[2]", File.ReadAllText(File1));

        Host.Start();
        Host.Key("0", 10);
        // The next round reopens the panel with the saved two points, but while held nothing is
        // sent until Enter shows the sign.
        Assert.Equal(2, Book(0).PointCount);
        Assert.False(Sent("Stroke"));
        Host.Key("enter", 10);
        Assert.Equal(1010, Host.Rig(0).Current);
        Assert.True(Sent("Stroke"));
    }

    [Fact]
    public void SavesOnlyChangesAndDeletesAnEmptySign()
    {
        Host.Start();
        Host.ForgetDrawing();
        Host.Key("0", 10);
        Book(0).AddStroke(Line(0xFF0000, 8, 1, 2, 3, 4));
        // Escape closes the panel, and the file is written because the drawing changed.
        Host.Key("escape", 10);
        Assert.True(File.Exists(File1));

        var old = new DateTime(2020, 1, 1);
        // The write time is set back so a skipped write can be told apart from a rewrite.
        File.SetLastWriteTimeUtc(File1, old);
        Host.Key("0", 10);
        Host.Key("escape", 10);
        // Opening and closing without a change leaves the file's time as it was.
        Assert.Equal(old, File.GetLastWriteTimeUtc(File1));

        Host.Key("0", 10);
        Book(0).AddStroke(Line(0, 4, 5, 6));
        Host.Key("escape", 10);
        // One more stroke of one point adds a second count.
        Assert.Contains("\"Counts\":[2,1]", File.ReadAllText(File1));

        Host.Key("0", 10);
        Book(0).Clear();
        Host.Key("escape", 10);
        // Clearing leaves the sign empty, so the file is deleted instead of written.
        Assert.False(File.Exists(File1));
    }

    [Fact]
    public void UnreadFilesAreLeftAlone()
    {
        // _stopped is DrawingStore's static switch that halts writing for the session; it is reset
        // in finally so later tests can save again.
        FieldInfo stopped = typeof(DrawingStore).GetField("_stopped", BindingFlags.NonPublic | BindingFlags.Static)!;
        try
        {
            // A damaged file is not read, so closing an empty sign does not delete it.
            Host.Start();
            Host.ForgetDrawing();
            File.WriteAllText(File1, "{broken");
            Host.Key("0", 10);
            Host.Key("escape", 10);
            // The damaged file was never read, so an empty sign does not count as a cleared
            // drawing and the file stays.
            Assert.Equal("{broken", File.ReadAllText(File1));

            // A newer file is neither read nor written over, and nothing is written for the rest
            // of the session, even once it is gone.
            const string newer = "{\"Version\":2,\"Counts\":[1],\"X\":[5],\"Y\":[5]}";
            File.WriteAllText(File1, newer);
            Host.Start();
            Host.Key("0", 10);
            Assert.Equal(0, Book(0).PointCount);
            Assert.Contains(Host.Log, l => l.Contains("newer version"));
            Book(0).AddStroke(Line(0, 4, 5, 6));
            Host.Key("escape", 10);
            // Writing is refused, so the newer file is untouched even after a stroke was added.
            Assert.Equal(newer, File.ReadAllText(File1));

            File.Delete(File1);
            Host.Start();
            Host.Key("0", 10);
            Book(0).AddStroke(Line(0, 4, 5, 6));
            Host.Key("escape", 10);
            // With the file gone, the session still writes nothing, since _stopped stays set.
            Assert.False(File.Exists(File1));
        }
        finally
        {
            stopped.SetValue(null, false);
            File.Delete(File1);
        }
    }

    [Theory]
    [InlineData(null, "Empty")]
    [InlineData("", "Damaged")]
    [InlineData("{\"Version\":1,", "Damaged")]
    [InlineData("{\"Version\":2,\"Colors\":[\"#zz\"]}", "Newer")]
    [InlineData("{\"Version\":0}", "Damaged")]
    [InlineData("{\"Colors\":[\"#000000\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[2],\"X\":[1],\"Y\":[1]}", "Damaged")]
    [InlineData("{\"Colors\":[\"#000000\",\"#000000\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[1],\"X\":[1],\"Y\":[1]}", "Damaged")]
    [InlineData("{\"Colors\":[\"#000000\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[0],\"X\":[],\"Y\":[]}", "Damaged")]
    [InlineData("{\"Colors\":[\"#00000\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[1],\"X\":[1],\"Y\":[1]}", "Damaged")]
    [InlineData("{\"Colors\":[\"#000000\"],\"Radii\":[40],\"Erase\":[false],\"Counts\":[1],\"X\":[1],\"Y\":[1]}", "Damaged")]
    [InlineData("{\"Colors\":[\"#000000\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[1],\"X\":[65536],\"Y\":[1]}", "Damaged")]
    [InlineData("{\"Colors\":[\"#000000\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[5],\"X\":[1,2,3,4,5],\"Y\":[1,2,3,4,5]}", "Damaged")]
    [InlineData("{\"Z\":[[[[1]]]],\"Colors\":[\"#000000\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[1],\"X\":[1],\"Y\":[1]}", "Damaged")]
    [InlineData("{\"PenColor\":\"\\\"[[[[[\",\"Colors\":[\"#00FF00\"],\"Radii\":[2],\"Erase\":[false],\"Counts\":[1],\"X\":[9],\"Y\":[9]}", "Ok")]
    public void ReadRefusesBadFilesWhole(string? json, string status)
    {
        Host.Start();
        string path = Path.Combine(Host.Dir, "read-test.json");
        File.Delete(path);
        if (json != null)
            File.WriteAllText(path, json);
        // Capacity 4, so five points are too many; the log holds one stroke to keep.
        var log = new DrawLog(4);
        log.AddStroke(Line(0xABCDEF, 6, 7, 7));
        var pen = new Pen { Color = 0x123456 };

        Assert.Equal(status, DrawingFiles.Read(path, log, pen).ToString());
        bool ok = status == "Ok";
        // Only an Ok read replaces the log's stroke; every failure leaves it whole.
        Assert.Equal(ok ? 0x00FF00 : 0xABCDEF, log.StrokeColor(0));
        Assert.Equal(1, log.StrokeCount);
        // The pen keeps its colour in every row, including Ok, where the file's pen colour is
        // invalid.
        Assert.Equal(0x123456, pen.Color); // a bad pen colour keeps the pen's
    }

    [Fact]
    public void WriteAndReadKeepErasersAndPen()
    {
        Host.Start();
        string path = Path.Combine(Host.Dir, "trip.json");
        var log = new DrawLog(16);
        log.AddStroke(Line(0x00FF00, 6, 1, 2, 3, 4));
        // Colour -1 marks an eraser stroke, which must survive the round trip.
        log.AddStroke(Line(-1, 12, 5, 6));
        var pen = new Pen { Color = 0x102030, Size = 10, EraseSize = 20 };
        Assert.True(DrawingFiles.Write(path, log, pen));

        var back = new DrawLog(16);
        var into = new Pen();
        Assert.Equal(DrawingFiles.Status.Ok, DrawingFiles.Read(path, back, into));
        // Equal hashes show the read-back log and pen match what was written.
        Assert.Equal(DrawingData.Hash(log, pen), DrawingData.Hash(back, into));
        Assert.Equal(-1, back.StrokeColor(1));
        Assert.Equal((0x102030, 10, 20), (into.Color, into.Size, into.EraseSize));
    }

    [Fact]
    public void HashFollowsInkAndPen()
    {
        var pen = new Pen();
        DrawLog Log(params Stroke[] strokes)
        {
            var log = new DrawLog(16);
            foreach (Stroke s in strokes)
                log.AddStroke(s);
            return log;
        }

        int hash = DrawingData.Hash(Log(Line(0, 4, 1, 1, 2, 2), Line(0, 4, 3, 3)), pen);
        Assert.Equal(hash, DrawingData.Hash(Log(Line(0, 4, 1, 1, 2, 2), Line(0, 4, 3, 3)), pen));
        // The hash changes when the same points are split differently between strokes, or when one
        // coordinate, one colour or the pen's size changes.
        Assert.NotEqual(hash, DrawingData.Hash(Log(Line(0, 4, 1, 1), Line(0, 4, 2, 2, 3, 3)), pen));
        Assert.NotEqual(hash, DrawingData.Hash(Log(Line(0, 4, 1, 1, 2, 2), Line(0, 4, 3, 4)), pen));
        Assert.NotEqual(hash, DrawingData.Hash(Log(Line(0, 4, 1, 1, 2, 2), Line(-1, 4, 3, 3)), pen));
        Assert.NotEqual(hash, DrawingData.Hash(Log(Line(0, 4, 1, 1, 2, 2), Line(0, 4, 3, 3)), new Pen { Size = 6 }));
    }

    [Fact]
    public void NewRoundClearsSignsAndPaintsThemAgain()
    {
        // Run twice, so the second round shows a sign that was cleared at round start can be
        // painted again.
        for (int round = 0; round < 2; round++)
        {
            Host.Start();
            Assert.Equal(0, Book(1).PointCount);
            Assert.False(Inked(1));
            RemoteSign(1);
            Assert.True(Inked(1));
        }
        Assert.Empty(Frames.Errors);
    }

    [Fact]
    public void LeavingTheGameClosesThePanelAndResets()
    {
        Host.Start();
        Host.ForgetDrawing();
        Host.Key("0", 10);
        Book(0).AddStroke(Line(0, 4, 5, 6));
        DrawSync.Hold = true;
        var local = Host.Local;

        // Disconnecting closes the panel, stops chat typing, locks the cursor, drops the hold and
        // the canvas, and still saves the drawing.
        Lobby.Disconnect();
        Assert.False(DrawPanel.IsOpen);
        Assert.False(local.isTypingChat);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(DrawSync.Hold);
        Assert.Null(SignCanvases.TextureOf(0));
        Assert.True(File.Exists(File1)); // closed while the round was still there
        File.Delete(File1);
    }

    [Fact]
    public void PlayerLeavingEndsHisEmoteAndClearsHisSlot()
    {
        Host.Start();
        RemoteSign(2);
        Lobby.Leave(2);
        // Ended at once, decaying rather than falling with the game's weight.
        Assert.Equal((0, FadeMode.Decay), (Host.Rig(2).Current, Host.Rig(2).Mode));
        Assert.False(Lobby.Player(2).performingEmote);
        Assert.Equal(0, Book(2).PointCount);
        Frames.Run(5);
        Assert.False(Inked(2));
    }

    [Fact]
    public void TooManyEmotesEmotingBlocksKeysAndWheel()
    {
        Host.Start();
        // While TooManyEmotes lists the local player, neither the key nor a wheel release on a
        // slot starts anything or sends a Start message.
        Emoting.EmotingPlayers.Add(Host.Local);
        try
        {
            Host.Key("4", 10);
            Host.Wait();
            InputSystem.Set("<Keyboard>/v", 1f);
            Frames.Run(2);
            InputSystem.Set("<Mouse>/position", 1100f, 540f);
            Frames.Run(3);
            InputSystem.Set("<Keyboard>/v", 0f);
            Frames.Run(10);
            Assert.Equal(0, Host.Rig(0).Current);
            Assert.False(Sent("Start"));
        }
        finally
        {
            // Cleared in finally, since the set is shared; afterwards key 4 works again.
            Emoting.EmotingPlayers.Clear();
        }
        Host.Key("4", 10);
        Assert.Equal(4, Host.Rig(0).Current);
    }

    [Fact]
    public void FirstPersonViewGetsNoExtraLegs()
    {
        Host.Start();
        Assert.NotNull(Host.Rig(0).Legs);
        // Registering the mod before the next Host.Start makes every player's rig skip its extra
        // legs.
        var info = Mods.Register("firstpersonview");
        try
        {
            Host.Start();
            Assert.All(Enumerable.Range(0, 4), i => Assert.Null(Host.Rig(i).Legs));
            Host.Key("9"); // Prisyadka, the emote that shows the legs
            Assert.Equal(9, Host.Rig(0).Current);
            Assert.Empty(Frames.Errors);
        }
        finally
        {
            // The registration is undone and its object destroyed, so later rounds start without
            // the mod.
            Chainloader.PluginInfos.Remove(info.Metadata.GUID);
            UnityEngine.Object.Destroy(info.Instance.gameObject);
        }
    }
}
