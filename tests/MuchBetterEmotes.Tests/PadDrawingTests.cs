using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace MuchBetterEmotes.Tests;

public class PadDrawingTests
{
    private static Transform Panel => DrawPanel.Current.transform;

    private static string Hint => Panel.Find("Content/Hint").GetComponent<TMP_Text>().text;

    private static Transform PadCursor => Panel.Find("PadCursor");

    private static void Pad(string control, float x, float y = 0f) => InputSystem.Set("<Gamepad>/" + control, x, y);

    private static void OpenSign()
    {
        Host.Key("0");
        Assert.True(DrawPanel.IsOpen);
    }

    [Fact]
    public void PadDrawsOnTheSignAndHandsBackToMouseAndKeys()
    {
        StartOfRound round = Host.Start();
        Pen pen = DrawPanel.Pen;
        (PenTool tool0, int size0, int color0) = (pen.Tool, pen.Size, pen.Color);
        (pen.Tool, pen.Size) = (PenTool.Brush, 8); // the pen outlives panels and tests
        try
        {
            Host.ForgetDrawing();
            InputSystem.Set("<Mouse>/position", 960f, 540f);
            Mouse real = Mouse.current;
            OpenSign();
            Assert.StartsWith("[LMB] Draw", Hint);
            Color32[] blank = SignCanvases.TextureOf(0).GetPixels32();

            // A stick tilt inside the deadzone leaves the mouse in control.
            Pad("leftStick", 0.2f, 0f);
            Frames.Run(3);
            Assert.False(PadCursor.gameObject.activeSelf);

            // A stroke: A down, the stick left (into the view), A up. The pad cursor follows the virtual mouse.
            Pad("buttonSouth", 1f);
            Frames.Run(2);
            Assert.True(PadCursor.gameObject.activeSelf);
            Assert.StartsWith("[A] Draw  [LB] Undo  [RB] Redo  [LT/RT] Size  [Y] Tool", Hint);
            Assert.NotSame(real, Mouse.current);
            Pad("leftStick", -0.8f, 0f);
            Frames.Run(20);
            Assert.Equal(Mouse.current.position.ReadValue().x - 960f, PadCursor.localPosition.x, 0.01f);
            Assert.True(PadCursor.localPosition.x < -100f);
            Pad("leftStick", 0f, 0f);
            Pad("buttonSouth", 0f);
            Frames.Run(2);
            DrawLog log = SignCanvases.Book.Get(0);
            Assert.Equal(1, log.StrokeCount);
            Assert.True(log.PointCount >= 5 && log.X(log.PointCount - 1) < log.X(0));
            Assert.NotEqual(blank, SignCanvases.TextureOf(0).GetPixels32());

            // LB undoes, RB redoes, LT/RT step the size, Y cycles the tool, the d-pad the swatch.
            Host.Press("<Gamepad>/leftShoulder");
            Assert.Equal(0, log.StrokeCount);
            Host.Press("<Gamepad>/rightShoulder");
            Assert.Equal(1, log.StrokeCount);
            int size = DrawPanel.Pen.ActiveSize;
            Host.Press("<Gamepad>/rightTrigger");
            Assert.Equal(size + 2, DrawPanel.Pen.ActiveSize);
            Host.Press("<Gamepad>/leftTrigger");
            Assert.Equal(size, DrawPanel.Pen.ActiveSize);
            foreach (PenTool tool in new[] { PenTool.Eraser, PenTool.Fill, PenTool.Brush })
            {
                Host.Press("<Gamepad>/buttonNorth");
                Assert.Equal(tool, DrawPanel.Pen.Tool);
            }
            DrawPanel.Pen.Color = ColorMath.ToRgb(Constants.Panel.Palette[0]);
            Host.Press("<Gamepad>/dpad/right");
            Assert.Equal(ColorMath.ToRgb(Constants.Panel.Palette[1]), DrawPanel.Pen.Color);
            Host.Press("<Gamepad>/dpad/left");
            Host.Press("<Gamepad>/dpad/left");
            Assert.Equal(ColorMath.ToRgb(Constants.Panel.Palette[7]), DrawPanel.Pen.Color);

            // The real mouse takes back over; closing releases the idle virtual mouse, the game stays on mouse.
            InputSystem.Set("<Mouse>/position", 900f, 500f);
            Frames.Run(2);
            Assert.False(PadCursor.gameObject.activeSelf);
            Assert.StartsWith("[LMB] Draw", Hint);
            Mouse virt = InputSystem.devices.OfType<Mouse>().Single(m => m != real);
            Host.Press("<Keyboard>/escape", 2);
            Assert.False(virt.enabled);
            Assert.Same(real, Mouse.current);
            Assert.False(round.localPlayerUsingController);

            // Closing while the pad holds A: the button comes up, the game is told the player is on a controller.
            // Taking over parks at the real cursor, and the stick stops at the screen's edges.
            OpenSign();
            Pad("leftStick", -1f, 1f);
            Frames.Run(2);
            Assert.Equal(new Vector3(-60f, -40f, 0f), PadCursor.localPosition);
            Frames.Run(90);
            Assert.Equal(new Vector3(-960f, 539f, 0f), PadCursor.localPosition);
            Pad("leftStick", 0f, 0f);
            Pad("buttonSouth", 1f);
            Frames.Run(2);
            Assert.Same(virt, Mouse.current);
            Assert.True(virt.leftButton.isPressed);
            Host.Press("<Keyboard>/escape", 2);
            Pad("buttonSouth", 0f);
            Assert.False(DrawPanel.IsOpen);
            Assert.False(virt.leftButton.isPressed);
            Assert.False(virt.enabled);
            Assert.Same(real, Mouse.current);
            Assert.True(round.localPlayerUsingController);

            // Reopened from the pad (the wheel starts it so), the pad hint shows at once; a key press hands back.
            Host.Wait();
            Assert.True(EmoteControl.TryStart(Host.Local, 10));
            Frames.Run(2);
            Assert.StartsWith("[A] Draw", Hint);
            Host.Press("<Keyboard>/leftShift", 2);
            Assert.StartsWith("[LMB] Draw", Hint);
            Host.Press("<Keyboard>/escape");
            Assert.Empty(Frames.Errors);
        }
        finally
        {
            (pen.Tool, pen.Size, pen.Color) = (tool0, size0, color0);
            Host.ForgetDrawing();
        }
    }

    [Theory]
    [InlineData(0.25f, 0f, 0.25f, 0f, 0f)] // at the deadzone: still
    [InlineData(0.4f, 0f, 0.25f, 70f, 0f)] // travel 0.2: the slow zone, linear to 140
    [InlineData(0f, 0.55f, 0.25f, 0f, 140f)] // travel 0.4: the knee
    [InlineData(0f, -0.775f, 0.25f, 0f, -455f)] // travel 0.7: quadratic above the knee
    [InlineData(-1f, -1f, 0.25f, -989.95f, -989.95f)] // a diagonal past full tilt: 1400 along it
    [InlineData(0.6f, 0.8f, 0f, 840f, 1120f)]
    public void StickVelocityCurve(float x, float y, float deadzone, float vx, float vy)
    {
        PadMath.Velocity(x, y, deadzone, out float ax, out float ay);
        Assert.Equal(vx, ax, 0.05f);
        Assert.Equal(vy, ay, 0.05f);
    }

    [Fact]
    public void PadStepsWrapToolsAndSwatches()
    {
        Assert.Equal(PenTool.Brush, PadMath.NextTool(PenTool.Text));
        Assert.Equal(7, PadMath.Swatch(-1, -1, 8)); // no swatch: back picks the last,
        Assert.Equal(0, PadMath.Swatch(-1, 1, 8)); // forward the first
        Assert.Equal(7, PadMath.Swatch(0, -1, 8));
        Assert.Equal(0, PadMath.Swatch(7, 1, 8));
    }

    [Theory]
    [InlineData(-1, 2, true)] // the eraser
    [InlineData(-1, 1, false)] // clear and text need a real colour
    [InlineData(-1, 136, false)]
    [InlineData(-2, 4, false)]
    [InlineData(0xFFFFFF, 32, true)]
    [InlineData(0x1000000, 4, false)]
    [InlineData(0, 1, true)]
    [InlineData(0, 0, false)]
    [InlineData(0, 33, false)]
    [InlineData(0, 127, false)]
    [InlineData(0, 255, true)]
    public void StrokeColorAndSize(int color, int size, bool valid) => Assert.Equal(valid, DrawLog.IsValidStroke(color, size));

    [Fact]
    public void LogTakesFixedPointsAndStopsWhenFull()
    {
        var log = new DrawLog(8);
        Assert.True(log.Begin(-1, 16, 1, 1) && log.Add(2, 2) && log.Add(3, 3));
        Assert.True(log.Begin(0xFF, 1, 0, 0)); // a fill: one point, closed at once
        Assert.False(log.Open);
        Assert.False(log.Add(4, 4));
        Assert.True(log.Begin(5, DrawLog.TextSize(3, 2), 10, 10)); // "abc": the start, then ab, c0
        Assert.False(log.Add(31, 'a')); // no glyph
        Assert.True(log.Add('a', 'b'));
        Assert.False(log.Add('c', 'd')); // the lone last letter pairs with 0
        Assert.True(log.Add('c', 0));
        Assert.False(log.Open);
        Assert.False(log.Add('d', 0));
        Assert.Equal(new[] { 0, 0, 0, 1, 2, 2, 2 }, Enumerable.Range(0, 7).Select(log.StrokeOf));
        Assert.Equal(4, log.StrokeStart(2));
        Assert.Equal(7, log.StrokeEnd(2));
        Assert.True(log.Begin(0, 2, 0, 0) && log.Open); // the eighth point
        Assert.False(log.Add(1, 1));
        Assert.False(log.Begin(0, 2, 0, 0));
        log.Undo();
        Assert.Equal((7, 3, false), (log.PointCount, log.StrokeCount, log.Open));
    }

    [Fact]
    public void WriterBatchesAtChunkSize()
    {
        var w = new DrawWriter();
        w.Start(2);
        w.Begin(0x123456, 4, 1, 1);
        for (ushort i = 0; i < 300; i++)
            w.Point(i, i); // 301 points: 255, then 46 that carry on
        w.Begin(0, 4, 5, 5); // joins the open message
        for (ushort i = 0; i < 206; i++)
            w.Point(i, i); // 46 + 207 = 253
        w.Begin(0, DrawLog.TextSize(3, 1), 9, 9); // needs 3: a new message
        w.Undo();
        w.Begin(0, 8, 7, 7); // never joins a message before an undo
        w.Clear();
        Assert.Equal(new[] { DrawKind.Stroke, DrawKind.Stroke, DrawKind.Stroke, DrawKind.Undo, DrawKind.Stroke, DrawKind.Clear },
            Enumerable.Range(0, w.Count).Select(w.GetKind));
        StrokeData a = w.GetMessage(0), b = w.GetMessage(1), c = w.GetMessage(2);
        Assert.Equal((2, false, 255, 0, 0x123456), (a.Player, a.Continue, a.X.Length, a.Starts.Single(), a.Colors[0]));
        Assert.Equal((true, 253, 46, 0, (ushort)299), (b.Continue, b.Y.Length, b.Starts.Single(), b.Colors.Single(), b.X[45]));
        Assert.Equal((false, 1, 0, (byte)136), (c.Continue, c.X.Length, c.Starts.Single(), c.Sizes.Single()));

        // A whole log: a clear, then its strokes; what was pending goes.
        var log = new DrawLog(16);
        log.Begin(1, 2, 1, 1);
        log.Add(2, 2);
        log.Begin(-1, 8, 3, 3);
        w.AddLog(log);
        Assert.Equal(new[] { DrawKind.Clear, DrawKind.Stroke }, Enumerable.Range(0, w.Count).Select(w.GetKind));
        StrokeData all = w.GetMessage(1);
        Assert.Equal(new[] { 0, 2 }, all.Starts);
        Assert.Equal(new[] { 1, -1 }, all.Colors);
        Assert.Equal(new ushort[] { 1, 2, 3 }, all.X);
        w.Start(3);
        Assert.Equal(0, w.Count);
    }
}
