/*
 * Tests the drawing sync and the gallery end to end through a simulated host. They press keys and
 * move the mouse over frames, read what went out in Transport.Sent, and feed messages in with
 * Transport.Receive. This checks when a player's edits are sent, how the server vets and relays
 * them, and how a client applies them. Other tests call DrawLog, DrawBook, DrawingFiles and
 * ThumbMath directly to pin down batch validation, all-or-nothing application, saved-file statuses
 * and thumbnail averaging. Config values, rate limits, slot files and the transport log outlive a
 * test, so several tests reset them in finally blocks or wait before ending.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using LethalNetworkAPI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace MuchBetterEmotes.Tests;

// Jobs 9 (draw sync) and 10 (gallery), and the rules they rest on.
public class DrawSyncGalleryTests
{
    /// <summary>
    /// Makes System.Text.Json write public fields as well as properties when Net serialises a
    /// payload; without it, values kept in fields would be left out of the message.
    /// </summary>
    private static readonly JsonSerializerOptions Fields = new() { IncludeFields = true };

    // The sign's panel open, brush in black.
    private static void OpenSign()
    {
        Host.Start();
        Host.Key("0");
        Click("Brush");
        Click("Swatch0");
    }

    /// <summary>
    /// Panel resolves the path under the panel's Content child. A wrong path makes Find return null
    /// and fails on gameObject, and a click that HostUI reports as unhandled fails the assert.
    /// </summary>
    private static void Click(string path) => Assert.True(HostUI.Click(Panel(path).gameObject));

    private static Transform Panel(string path) => DrawPanel.Current.transform.Find("Content/" + path);

    private static string Text(string path) => Panel(path).GetComponent<TMP_Text>().text;

    /// <summary>
    /// Sets the pointer position and then runs the given number of frames, so the plug-in reads
    /// that position on each of them.
    /// </summary>
    private static void Mouse(float x, float y, int frames = 1)
    {
        InputSystem.Set("<Mouse>/position", x, y);
        Frames.Run(frames);
    }

    // A stroke in the sign's view (left of the panel's centre, scaled 1.215).
    private static void Stroke()
    {
        Mouse(600, 700);
        // The stroke presses at (600, 700), drags to (700, 760) over three frames and releases,
        // then three more frames let the release be handled.
        InputSystem.Set("<Mouse>/leftButton", 1f);
        Mouse(700, 760, 3);
        InputSystem.Set("<Mouse>/leftButton", 0f);
        Frames.Run(3);
    }

    /// <summary>
    /// Each sent line reads like "send MuchBetterEmotes_Stroke to [2,3]". Dropping the 17-character
    /// "MuchBetterEmotes_" prefix from the second word leaves the kind, here "Stroke".
    /// </summary>
    private static string[] Kinds() => Transport.Sent.Select(l => l.Split(' ')[1][17..]).ToArray();

    /// <summary>
    /// Delivers a message as if it came from client id from, on the channel named with the same
    /// prefix, with the payload serialised using Fields.
    /// </summary>
    private static void Net(string name, ulong from, object data) =>
        Transport.Receive("MuchBetterEmotes_" + name, from, JsonSerializer.Serialize(data, Fields));

    /// <summary>
    /// A new two-point stroke for the given player: start index 0, colour 0, size 8, points (9000,
    /// 9000) and (30000, 30000). False, unlike row 8's true, starts a batch instead of continuing
    /// an open log.
    /// </summary>
    private static StrokeData Line(int player) =>
        new(player, false, new[] { 0 }, new[] { 0 }, new byte[] { 8 }, new ushort[] { 9000, 30000 }, new ushort[] { 9000, 30000 });

    /// <summary>
    /// True when the base colour map is a Texture2D with a pixel whose red and green are both under
    /// 128. Dark ink counts; a white or untextured board does not.
    /// </summary>
    private static bool Inked(Material material) =>
        material.GetTexture("_BaseColorMap") is Texture2D t && t.GetPixels32().Any(c => c.r < 128 && c.g < 128);

    // Without the remembered drawing of another test, restoring the defaults after.
    private static void WithConfig(bool showWhileDrawing, System.Action test)
    {
        ConfigManager.RememberDrawing.Value = false;
        ConfigManager.ShowWhileDrawing.Value = showWhileDrawing;
        // The finally block puts the defaults back even when an assertion in test throws, so one
        // failure doesn't change the config that later tests see.
        try
        {
            test();
        }
        finally
        {
            ConfigManager.RememberDrawing.Value = true;
            ConfigManager.ShowWhileDrawing.Value = false;
        }
    }

    [Fact]
    public void StrokesAreHeldUntilTheSignIsShownThenSentWhole() => WithConfig(false, () =>
    {
        OpenSign();
        Transport.Clear();
        Stroke();
        // With ShowWhileDrawing off, edits made before the sign is shown are held back instead of
        // sent.
        Assert.Empty(Transport.Sent);
        Host.Press("<Keyboard>/enter", 5);
        Assert.Equal(1010, Host.Rig(0).Current);
        // Once rig 0 reaches 1010, the whole drawing goes out ahead of the Start message: a Clear,
        // then the held stroke as one Stroke.
        Assert.Equal(new[] { "Clear", "Stroke", "Start" }, Kinds());
    });

    [Fact]
    public void WhileShownEditsFlushAtMostEveryFifteenHundredthsAndAtRelease() => WithConfig(true, () =>
    {
        OpenSign();
        Mouse(600, 700);
        Transport.Clear();
        InputSystem.Set("<Mouse>/leftButton", 1f);
        var sendFrames = new List<int>();
        // Thirty frames of drag, with one pointer move each. A frame is recorded when
        // Transport.Sent grew during it.
        for (int i = 0; i < 30; i++)
        {
            int before = Transport.Sent.Count;
            Mouse(600 + 5 * i, 700 + 2 * i);
            if (Transport.Sent.Count > before)
                sendFrames.Add(Time.frameCount);
        }
        // Sends at least nine frames apart fit at most four times into thirty frames (for example
        // frames 1, 10, 19 and 28), and at least three must happen.
        Assert.InRange(sendFrames.Count, 3, 4);
        Assert.All(sendFrames.Zip(sendFrames.Skip(1)), p => Assert.True(p.Second - p.First >= 9));
        int held = Transport.Sent.Count;
        InputSystem.Set("<Mouse>/leftButton", 0f);
        Frames.Run();
        Assert.True(Transport.Sent.Count > held); // the release flushes at once
        // Ctrl+Z while the sign is shown sends an Undo, which must be the last message.
        InputSystem.Set("<Keyboard>/leftCtrl", 1f);
        Host.Press("<Keyboard>/z");
        InputSystem.Set("<Keyboard>/leftCtrl", 0f);
        Assert.Equal("Undo", Kinds()[^1]);
    });

    [Fact]
    public void ServerChecksOwnerAndBothRatesAppliesAndRelays()
    {
        Host.Start();
        Host.Wait(6.5f); // rate buckets outlive a test
        // Client 1 starts 1010 for player 1, which makes it that player's owner for the ownership
        // check that follows.
        Net("Start", 1, new StartData(1, 1010));
        Frames.Run(5);
        Transport.Clear();
        Net("Stroke", 2, Line(1)); // client 2 doesn't own player 1
        Assert.Equal(0, SignCanvases.Book.Get(1).PointCount);
        Net("Stroke", 1, Line(1));
        Frames.Run(3);
        // The stroke is applied on the server and relayed to clients 2 and 3 only, not back to
        // sender 1. The slice [..37] is exactly the length of that text.
        Assert.Equal("send MuchBetterEmotes_Stroke to [2,3]", Assert.Single(Transport.Sent)[..37]);
        Assert.True(Inked(Host.Rig(1).Board.sharedMaterial)); // his shown sign

        // Client 3 then spends tokens from two separate limits: edits (clear and undo) and all
        // messages.
        int Count() => SignCanvases.Book.Get(3).StrokeCount;
        try
        {
            for (int i = 0; i < 12; i++)
                Net("Clear", 3, 3); // nothing to clear, but each spends an edit token
            Net("Stroke", 3, Line(3));
            Net("Undo", 3, 3);
            Assert.Equal(1, Count()); // undo/clear limit: 12 at once
            // Twelve clears, one stroke and one undo make 14 messages. 114 more strokes bring that
            // to 128 and the stroke count to 1 + 114 = 115.
            for (int i = 0; i < 114; i++)
                Net("Stroke", 3, Line(3));
            Assert.Equal(115, Count());
            Net("Stroke", 3, Line(3));
            Assert.Equal(115, Count()); // all messages: 128 at once
            // After 0.1 s both limits have refilled enough for one more undo, which removes a
            // stroke and takes the count from 115 to 114.
            Host.Wait(0.1f);
            Net("Undo", 3, 3);
            Assert.Equal(114, Count());
        }
        finally
        {
            // Waiting again lets both limits refill before the next test runs.
            Host.Wait(6.5f);
        }
    }

    [Fact]
    public void ClientAppliesRelayedEditsOfOthersOnTheirShownSign()
    {
        // The edits arrive from id 0 and are only applied here; the final assert checks that
        // nothing is sent back.
        Host.Start(false);
        Net("Start", 0, new StartData(2, 10));
        Net("Stroke", 0, Line(2));
        Net("Stroke", 0, Line(1)); // the local player's own, already applied
        Frames.Run(3);
        Assert.Equal(0, SignCanvases.Book.Get(1).PointCount);
        MeshRenderer board = Host.Rig(2).Board;
        Assert.True(Inked(board.sharedMaterial));
        // An Undo from id 0 for player 2 removes that player's only stroke.
        Net("Undo", 0, 2);
        Assert.Equal(0, SignCanvases.Book.Get(2).PointCount);
        try
        {
            // With ShowOthers off the board shows no ink, yet a new stroke is still stored: the
            // log gets its 2 points while the material stays clean.
            ConfigManager.ShowOthers.Value = false;
            Assert.False(Inked(board.sharedMaterial));
            Net("Stroke", 0, Line(2));
            Frames.Run(3);
            Assert.Equal(2, SignCanvases.Book.Get(2).PointCount);
            Assert.False(Inked(board.sharedMaterial));
        }
        finally
        {
            ConfigManager.ShowOthers.Value = true;
        }
        Assert.Empty(Transport.Sent);
    }

    [Fact]
    public void WholeDrawingGoesAgainAfterDisconnectOrJoinAndAHoldWaitsFor1010()
    {
        Lobby.Disconnect();
        Host.Start();
        var local = Host.Local;
        SignCanvases.Book.Get(0).Begin(0, 8, 1, 1);
        DrawSync.Hold = true;
        DrawSync.TrySend(local, 10);
        Assert.Empty(Transport.Sent);
        DrawSync.TrySend(local, 1010);
        Assert.Equal(2, Kinds().Length);
        Assert.False(DrawSync.Hold);
        Transport.Clear();
        // After the whole drawing has gone once, further calls with 10 or 1010 send nothing.
        DrawSync.TrySend(local, 10);
        DrawSync.TrySend(local, 1010);
        Assert.Empty(Transport.Sent);
        // A joining player makes the drawing go again in full, but only on a call with 10; a call
        // with 3 still sends nothing.
        Lobby.Join(2);
        DrawSync.TrySend(local, 3);
        Assert.Empty(Transport.Sent);
        DrawSync.TrySend(local, 10);
        // The resend is a Clear followed by the whole drawing as one Stroke.
        Assert.Equal(new[] { "Clear", "Stroke" }, Kinds());
    }

    [Fact]
    public void GallerySavesThumbsLoadsAndDeletesWithSecondPresses() => WithConfig(false, () =>
    {
        // Slot 0's file is removed and slot1.json is filled with invalid JSON, so the gallery
        // shows one empty slot and one damaged slot.
        DrawingFiles.Delete(0);
        string dir = Path.Combine(Host.Dir, "MuchBetterEmotes", "drawings");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "slot1.json"), "{garbage");
        OpenSign();
        Stroke();
        Click("Drawings");
        Frames.Run(3);
        Assert.Equal("Empty", Text("Gallery/Slot0/Label"));
        Click("Gallery/Slot0/Save"); // an empty slot takes one press
        Frames.Run(10);
        Assert.Equal("Slot 1", Text("Gallery/Slot0/Label"));
        var thumb = Panel("Gallery/Slot0/Thumb").GetComponent<UnityEngine.UI.RawImage>();
        Assert.True(thumb.enabled);
        Assert.Contains(((Texture2D)thumb.texture).GetPixels32(), c => c.r < 250);
        // Overwriting, loading and deleting a filled slot each take two presses. The first press
        // only changes labels, which the following steps rely on.
        Click("Gallery/Slot0/Save");
        Assert.Equal("Sure?", Text("Gallery/Slot0/Save/Label"));
        Click("Gallery/Slot0/Load"); // over a drawing: armed first
        Assert.True(Panel("Gallery").gameObject.activeSelf);
        // The second Load press loads the drawing and closes the gallery.
        Click("Gallery/Slot0/Load");
        Assert.False(Panel("Gallery").gameObject.activeSelf);
        Click("Drawings");
        Frames.Run(3);
        Assert.Equal("Damaged", Text("Gallery/Slot1/Label"));
        // The first Delete press only arms it (the label still reads Slot 1); the second empties
        // the slot.
        Click("Gallery/Slot0/Delete");
        Assert.Equal("Slot 1", Text("Gallery/Slot0/Label"));
        Click("Gallery/Slot0/Delete");
        Assert.Equal("Empty", Text("Gallery/Slot0/Label"));
        // Removes the damaged file this test wrote, so it doesn't show up in later runs.
        DrawingFiles.Delete(1);
    });

    [Theory]
    [InlineData(0)] [InlineData(1)] [InlineData(2)] [InlineData(3)] [InlineData(4)] [InlineData(5)]
    [InlineData(6)] [InlineData(7)] [InlineData(8)] [InlineData(9)] [InlineData(10)] [InlineData(11)]
    [InlineData(12)] [InlineData(13)] [InlineData(14)] [InlineData(15)] [InlineData(16)] [InlineData(17)]
    public void StrokeDataChecksEveryFieldBeforeApplying(int row)
    {
        Host.Start();
        var log = new DrawLog(8);
        // Begin plus six Adds leave an open log holding the 7 points that rows 16 and 17 build on.
        // 7 + 2 exceeds 8, while 7 + 1 fits.
        if (row >= 16)
        {
            log.Begin(0, 8, 1, 1);
            for (int i = 0; i < 6; i++)
                log.Add(1, 1);
        }
        int[] s = { 0 };
        int[] c = { 0 };
        byte[] z = { 8 };
        int[] none = new int[0];
        ushort[] p = { 65, 66 };
        // N builds a fresh batch for player 0 from start indices, colours, sizes and X and Y
        // points; each row breaks exactly one rule.
        StrokeData N(int[] st, int[] co, byte[] sz, ushort[] x, ushort[] y) => new(0, false, st, co, sz, x, y);
        StrokeData d = row switch
        {
            1 => N(null, c, z, p, p), // a missing array
            2 => N(s, c, z, new ushort[0], new ushort[0]), // no points
            3 => N(s, c, z, new ushort[256], new ushort[256]), // over 255 points
            4 => N(s, c, z, p, new ushort[] { 1 }), // X and Y differ
            5 => N(s, new[] { 0, 0 }, z, p, p), // a colour per stroke
            6 => N(none, none, new byte[0], p, p), // a new batch needs a start
            7 => N(new[] { 1 }, c, z, p, p), // ... at point 0
            8 or 17 => new(0, true, none, none, new byte[0], new ushort[1], new ushort[1]), // continues only an open log
            9 => N(new[] { 0, 0 }, new[] { 0, 0 }, new byte[] { 8, 8 }, p, p), // starts rise
            10 => N(new[] { 0, 2 }, new[] { 0, 0 }, new byte[] { 8, 8 }, p, p), // within the points
            11 => N(s, new[] { -2 }, z, p, p), // colour out of range
            12 => N(s, new[] { -1 }, new byte[] { 1 }, new ushort[1], new ushort[1]), // no erasing clear
            13 => N(s, c, new byte[] { 1 }, p, p), // a clear is one point
            14 => N(s, c, new byte[] { (byte)DrawLog.TextSize(2, 1) }, p, p),
            15 => N(s, c, new byte[] { (byte)DrawLog.TextSize(3, 1) }, p, p), // 3 letters: 3 points
            _ => N(s, c, z, p, p), // 16: 7 + 2 points over 8
        };
        // Only the plain stroke (0), two points for two letters (14) and a one-point continuation
        // of the open log (17) pass.
        Assert.Equal(row is 0 or 14 or 17, d.IsValid(log));
    }

    [Fact]
    public void BookAppliesABatchWholeOrNotAtAll()
    {
        Host.Start();
        var book = new DrawBook(8);
        // first is the index of the batch's first point in the log. It is 0 for the first stroke
        // and 2 for the continuation that follows its two points.
        Assert.True(book.TryApply(Line(1), 4, out int first));
        Assert.Equal((0, 2), (first, book.Get(1).PointCount));
        Assert.True(book.TryApply(new StrokeData(1, true, new int[0], new int[0], new byte[0], new ushort[2], new ushort[2]), 4, out first));
        Assert.Equal((2, 4), (first, book.Get(1).PointCount));
        Assert.False(book.TryApply(Line(4), 4, out _)); // no such player
        // Passes IsValid (3 points for 3 letters) but its last pair must end in 0: refused midway.
        var text = new StrokeData(1, false, new[] { 0 }, new[] { 0 }, new[] { (byte)DrawLog.TextSize(3, 1) },
            new ushort[] { 5, 65, 67 }, new ushort[] { 5, 66, 68 });
        Assert.False(book.TryApply(text, 4, out _));
        Assert.False(book.TryApply(new StrokeData(1, false, new[] { 0 }, new[] { 0 }, new byte[] { 8 },
            new ushort[5], new ushort[5]), 4, out _)); // 4 + 5 over 8
        // Neither refused batch left anything behind: the log still holds 4 points in one open
        // stroke.
        DrawLog log = book.Get(1);
        Assert.Equal((4, 1, true), (log.PointCount, log.StrokeCount, log.Open));

        Assert.False(book.TryClear(4, 4));
        Assert.False(book.TryUndo(2, 4)); // empty slot
        // Undo takes the whole stroke, including the points the continuation added.
        Assert.True(book.TryUndo(1, 4));
        Assert.Equal(0, book.Get(1).PointCount);
        Assert.True(book.TryApply(Line(1), 4, out _));
        Assert.True(book.TryClear(1, 4));
        // A second clear has nothing left to remove and is refused.
        Assert.False(book.TryClear(1, 4));
    }

    [Theory]
    [InlineData(null, "Empty")]
    [InlineData("ok", "Ok")]
    [InlineData("{\"Version\":2}", "Newer")]
    [InlineData("{garbage", "Damaged")]
    [InlineData("{\"X\":[[[[[1]]]]]}", "Damaged")]
    [InlineData("{\"Colors\":[\"#000000\"],\"Radii\":[4],\"Erase\":[false],\"Counts\":[0]}", "Damaged")]
    [InlineData("big", "Damaged")]
    public void DrawingFilesReadOnlyWholeFilesOfThisVersion(string json, string name)
    {
        Host.Start();
        var status = System.Enum.Parse<DrawingFiles.Status>(name);
        string path = Path.Combine(Host.Dir, "j910.json");
        // The file is deleted first, so the row without JSON reads a missing file.
        File.Delete(path);
        var source = new DrawLog(8);
        source.Begin(255, 8, 7, 9);
        if (json == "ok")
            Assert.True(DrawingFiles.Write(path, source, new Pen()));
        else if (json != null)
            File.WriteAllText(path, json == "big" ? new string(' ', 1024 * 1024 + 1) : json);
        var target = new DrawLog(8);
        // The target starts with colour 0 at X 1. Only an Ok read replaces these with the source's
        // colour 255 and X 7, so a failed read leaves the log as it was.
        target.Begin(0, 2, 1, 1);
        Assert.Equal(status, DrawingFiles.Read(path, target, null));
        Assert.Equal(status == DrawingFiles.Status.Ok ? (255, 7) : (0, 1), (target.StrokeColor(0), (int)target.X(0)));
    }

    [Fact]
    public void ThumbIsTheRoundedBoxAveragePerChannel()
    {
        Host.Start();
        // 4x2 into 2x1: red 1+2+2+2 = 7 over 4 rounds to 2; channels stay apart.
        uint[] source = { 0xFF000001, 0xFF000002, 0xFF0000FF, 0xFF0000FF, 0xFF000002, 0xFF000002, 0xFF0000FF, 0xFF0000FF };
        var thumb = new uint[2];
        ThumbMath.Downsample(source, 4, 2, thumb, 2, 1);
        Assert.Equal(new[] { 0xFF000002u, 0xFF0000FFu }, thumb);
        // 3 into 2: boxes [0,1) and [1,3).
        ThumbMath.Downsample(new uint[] { 10, 20, 31 }, 3, 1, thumb, 2, 1);
        // The second box averages (20 + 31) / 2 = 25.5, which rounds to 26.
        Assert.Equal(new uint[] { 10, 26 }, thumb);
    }
}
