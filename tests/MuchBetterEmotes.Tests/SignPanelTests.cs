/*
 * Drives the sign drawing panel end to end through a simulated host, mouse, keyboard and gamepad,
 * and checks the colour, pen, canvas and font logic directly. Each UI test calls Open to start a
 * lobby and open the panel. It then acts through small helpers that find children under the
 * panel's Content object, post input-system values and run frames so the panel can react.
 * DrawPanel.Pen is static and shared by every test, so its tool, colour and sizes are restored
 * before and after each one. The last three tests use ColorMath, Pen, DrawLog, GlyphFont and
 * InkCanvas on their own, with no panel.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace MuchBetterEmotes.Tests;

/// <summary>
/// xUnit builds a new instance for every test and calls Dispose after each one, which is what
/// resets the static pen between tests.
/// </summary>
public class SignPanelTests : IDisposable
{
    /// <summary>
    /// The keyboard hint for the default brush mode, checked on opening and again after backing out
    /// of Pick.
    /// </summary>
    private const string KeyHint = "[LMB] Draw  [Wheel] Size  [Ctrl+Z] Undo  [Ctrl+Y] Redo  [Enter] Show  [Escape] Put away";
    private static readonly Color32 White = new(255, 255, 255, 255);

    // The pen is static: reset before and after each test.
    public void Dispose()
    {
        // Restores brush, colour 0, draw size 8, erase size 16 and text scale 1 in one tuple
        // assignment.
        Pen pen = DrawPanel.Pen;
        (pen.Tool, pen.Color, pen.Size, pen.EraseSize, pen.TextScale) = (PenTool.Brush, 0, 8, 16, 1);
    }

    // A fresh lobby and no remembered drawing; key 0 (the sign) opens the panel.
    private void Open()
    {
        Host.Start();
        Host.ForgetDrawing();
        // Resets the pen here too, so every test opens the panel with the same tool, colour and
        // sizes whichever test ran before it.
        Dispose();
        Host.Key("0", 2);
    }

    /// <summary>
    /// Paths are relative to the panel's Content child, e.g. "Clear/Label" is the label under the
    /// Clear button.
    /// </summary>
    private static Transform At(string path) => DrawPanel.Current.transform.Find("Content/" + path);
    private static string Text(string path)
    {
        TMP_InputField field = At(path).GetComponent<TMP_InputField>();
        // Editable fields are read through TMP_InputField.text and anything else as a TMP_Text
        // label, so one helper serves Hex, TextField, Counter and Hint.
        return field != null ? field.text : At(path).GetComponent<TMP_Text>().text;
    }
    /// <summary>
    /// Drawing log of sign 0, the sign these tests draw on.
    /// </summary>
    private static DrawLog Log => SignCanvases.Book.Get(0);

    private static void Click(string path)
    {
        // The click must be reported as delivered; the frame after it lets the panel handle the
        // press.
        Assert.True(HostUI.Click(At(path).gameObject));
        Frames.Run();
    }

    /// <summary>
    /// Maps (u, v) in the element's own rect to screen space; values outside 0..1 land beyond the
    /// element, as the wheel drag at u = 3 does.
    /// </summary>
    private static Vector2 On(string path, float u, float v) => HostUI.ScreenPoint((RectTransform)At(path), new Vector2(u, v));

    private static void Point(string path, float u, float v, bool drag = false)
    {
        Vector2 screen = On(path, u, v);
        // A press targets the element, while a drag only moves the pointer that is already down to
        // the new point, so a drag needs an earlier press.
        Assert.True(drag ? HostUI.Drag(screen) : HostUI.PointerDown(At(path).gameObject, screen));
        Frames.Run();
    }

    private static void MoveTo(float u, float v)
    {
        Vector2 screen = On("View", u, v);
        InputSystem.Set("<Mouse>/position", screen.x, screen.y);
        // Three frames after each move let the panel see the new position before the next one is
        // posted.
        Frames.Run(3);
    }

    // A left-button stroke through the view points (u, v pairs); one pair is a click.
    private static void Stroke(params float[] uv)
    {
        // The pointer is placed before the button goes down so the stroke starts at the first
        // pair; with one pair the loop never runs and the stroke is a click.
        MoveTo(uv[0], uv[1]);
        InputSystem.Set("<Mouse>/leftButton", 1f);
        Frames.Run();
        for (int i = 2; i < uv.Length; i += 2)
            MoveTo(uv[i], uv[i + 1]);
        InputSystem.Set("<Mouse>/leftButton", 0f);
        // Two frames after release let the panel end the stroke and repaint before pixels are
        // read.
        Frames.Run(2);
    }

    private static Color32 Pixel(float u, float v)
    {
        var texture = (Texture2D)At("View").GetComponent<RawImage>().texture;
        // The index takes rows 512 pixels wide, with u scaled to column 0..511 and v to row
        // 0..339; e.g. (0.4, 0.5) gives column 204, row 170 and index 170*512+204 = 87244.
        return texture.GetPixels32()[Mathf.RoundToInt(v * 339) * 512 + Mathf.RoundToInt(u * 511)];
    }

    private static void Chord(params string[] keys)
    {
        // All keys go down in one frame and come up in the next, so the panel sees them held
        // together, as for Ctrl+Z or Enter with Space.
        foreach (string key in keys)
            InputSystem.Set("<Keyboard>/" + key, 1f);
        Frames.Run();
        foreach (string key in keys)
            InputSystem.Set("<Keyboard>/" + key, 0f);
        Frames.Run();
    }

    [Fact]
    public void SignKeyOpensThePanelAndAStrokePaintsTheSign()
    {
        Open();
        EmoteRig rig = Host.Rig(0);
        HUDManager hud = HUDManager.Instance;
        Assert.True(DrawPanel.IsOpen && rig.Board.enabled);
        // Opening hides these HUD groups at alpha 0; closing brings PlayerInfo back to 1.
        Assert.All(new[] { hud.Inventory, hud.PlayerInfo, hud.Chat, hud.Tooltips }, e => Assert.Equal(0f, e.canvasGroup.alpha));

        Stroke(0.2f, 0.5f, 0.6f, 0.5f);
        // The stroke runs along v = 0.5 from u 0.2 to 0.6, so its middle is black and a point
        // lower on the sign stays white.
        Assert.Equal((new Color32(0, 0, 0, 255), White), (Pixel(0.4f, 0.5f), Pixel(0.4f, 0.8f)));
        // The panel's view and the rig's board material hold the same texture object.
        Assert.Same(At("View").GetComponent<RawImage>().texture, rig.Board.sharedMaterial.GetTexture("_BaseColorMap"));
        // The counter reads points used against a limit of 8192.
        Assert.Equal($"{Log.PointCount}/8192", Text("Counter"));
        Assert.True(((RectTransform)At("InkBar/Fill")).sizeDelta.x > 0f);

        // Escape puts it away; the game's Escape (quick menu) is held back that frame.
        Host.Press("<Keyboard>/escape");
        Assert.Equal((false, 0, false, 1f), (DrawPanel.IsOpen, rig.Current, Host.Local.quickMenuManager.isMenuOpen, hud.PlayerInfo.canvasGroup.alpha));
        Assert.Empty(Frames.Errors);
    }

    [Fact]
    public void GameInputAndLookAreBlockedWhileOpenAndOnTheClosingFrame()
    {
        Open();
        var player = Host.Local;
        // Clearing first means anything recorded from here on came from input while the panel was
        // open.
        player.handled.Clear();
        Host.Press("<Keyboard>/e");
        Host.Press("<Keyboard>/1");
        InputSystem.Set("<Mouse>/position", 900f, 500f);
        Frames.Run();
        player.PlayerLookInput();
        // Look input is run by hand after the mouse moved; yaw staying 0 and nothing handled show
        // that E, 1 and the mouse were kept from the player.
        Assert.Equal(0f, player.bodyYaw);
        Assert.Empty(player.handled);

        // Enter on an empty sign puts it away; Space in the same frame does not jump.
        Chord("enter", "space");
        Assert.False(DrawPanel.IsOpen || player.isJumping);
        // After closing, Space and E reach the player again in that order.
        Host.Press("<Keyboard>/space");
        Host.Press("<Keyboard>/e");
        Assert.True(player.isJumping);
        Assert.Equal(new[] { "Jump", "Interact" }, player.handled);
    }

    [Fact]
    public void ColourControlsSetThePen()
    {
        Open();
        Pen pen = DrawPanel.Pen;
        Click("Swatch2");
        // Swatch2 sets 0xDC2828 and shows its own highlight.
        Assert.True(pen.Color == 0xDC2828 && At("Swatch2/Highlight").gameObject.activeSelf);
        Stroke(0.5f, 0.5f, 0.7f, 0.5f);

        Point("Wheel", 0.5f, 1f);
        Assert.Equal("#6EDC00", Text("Hex"));
        Point("Wheel", 3f, 0.5f, drag: true); // pulled onto the ring: red at full saturation
        Assert.Equal("#DC0000", Text("Hex"));
        // Brightness at 0.2 keeps hue and saturation and sets the value to 0.2 * 255 = 51 = 0x33.
        Point("Bright", 0.2f, 0.5f);
        Assert.Equal(0x330000, pen.Color);

        // Six digits apply as typed, three on Enter; bad input reverts.
        Click("Hex");
        // Backspaces empty the field; the sixth typed digit applies 0x12AB9F before any Enter.
        HostUI.Type("\b\b\b\b\b\b\b12ab9f");
        Assert.Equal(0x12AB9F, pen.Color);
        // The three-digit form leaves the pen unchanged until Enter, which expands it by doubling
        // each digit to 0x00FF00.
        HostUI.Type("\b\b\b\b\b\b#0f0");
        Assert.Equal(0x12AB9F, pen.Color);
        HostUI.Type("\n");
        Assert.Equal(0x00FF00, pen.Color);
        Click("Hex");
        // Three backspaces leave "#00F" and typing gives "#00F12", five digits, so Enter reverts
        // the field to the pen's colour.
        HostUI.Type("\b\b\b12\n");
        Frames.Run();
        Assert.Equal("#00FF00", Text("Hex"));

        // Pick, then a click on the stroke takes its colour; the eraser gives way to the brush.
        Click("Eraser");
        Click("Pick");
        // The click samples the red stroke drawn at v = 0.5 from u 0.5 to 0.7.
        Stroke(0.6f, 0.5f);
        Assert.Equal((0xDC2828, PenTool.Brush, 1), (pen.Color, pen.Tool, Log.StrokeCount)); // the click drew nothing
    }

    [Fact]
    public void ToolsAndSizesEditTheSign()
    {
        Open();
        Pen pen = DrawPanel.Pen;
        Click("Size2");
        Point("SizeBar", 0.5f, 0.5f);
        // The bar press sets size 17, which the label shows halved as 8.5.
        Assert.Equal((17, "8.5"), (pen.Size, Text("SizeValue")));
        // The downward scroll takes the brush size from 17 to 16, the value checked at the end of
        // this test.
        InputSystem.Set("<Mouse>/scroll", 0f, -120f);
        Click("Swatch2");
        Click("Fill");
        Stroke(0.5f, 0.5f);
        var red = new Color32(0xDC, 0x28, 0x28, 255);
        // Filling from the centre of the blank sign reaches opposite corners.
        Assert.Equal((red, red), (Pixel(0.05f, 0.05f), Pixel(0.95f, 0.9f)));
        Stroke(0.2f, 0.2f); // the same colour again: no fill is logged
        Assert.Equal(1, Log.StrokeCount);

        Click("Eraser"); // each tool keeps its own size
        Click("Size0");
        // Eraser at Size0 wipes a band along v = 0.5 back to white, while pixels off the band keep
        // the fill's red.
        Stroke(0.3f, 0.5f, 0.6f, 0.5f);
        Assert.Equal((White, red), (Pixel(0.45f, 0.5f), Pixel(0.45f, 0.8f)));

        // Text sizes are 1, 2, 4; characters without a glyph are refused; a click places one stroke.
        Click("Text");
        Click("Size2");
        Click("TextField");
        HostUI.Type("Hé!\t");
        // 'é' and the tab are refused, leaving "H!".
        Assert.Equal("H!", Text("TextField"));
        Stroke(0.5f, 0.5f);
        // Placing the text logs one stroke sized by TextSize(2, 4) and empties the field; text
        // scale 4 shows as x4, while the brush keeps 16 and the eraser keeps Size0's 4.
        Assert.Equal((DrawLog.TextSize(2, 4), "", 16, 4, "x4"),
            (Log.StrokeSize(Log.StrokeCount - 1), Text("TextField"), pen.Size, pen.EraseSize, Text("SizeValue")));
    }

    [Fact]
    public void UndoRedoClearAndCounter()
    {
        Open();
        Stroke(0.1f, 0.5f, 0.3f, 0.5f);
        Stroke(0.5f, 0.5f, 0.7f, 0.5f);
        Click("Undo");
        Assert.Equal(1, Log.StrokeCount);
        Click("Redo");
        Assert.Equal(2, Log.StrokeCount);
        Chord("leftCtrl", "z");
        Chord("leftCtrl", "z");
        Assert.Equal(0, Log.StrokeCount);
        Chord("leftCtrl", "y");
        // Ctrl+Y and Ctrl+Shift+Z both redo.
        Chord("leftCtrl", "shift", "z");
        Assert.Equal(2, Log.StrokeCount);
        Click("Undo");
        Stroke(0.5f, 0.2f, 0.7f, 0.2f);
        Click("Redo"); // a new stroke took the undone one's place
        Assert.Equal(2, Log.StrokeCount);

        // Clear arms first ("Sure?"), lapses after two seconds, and clears on a second press.
        Click("Clear");
        Assert.Equal(("Sure?", 2), (Text("Clear/Label"), Log.StrokeCount));
        // 125 frames let the two-second arming window lapse.
        Frames.Run(125);
        Assert.Equal("Clear", Text("Clear/Label"));
        Click("Clear");
        Click("Clear");
        Assert.Equal((0, "0/8192", "Clear"), (Log.StrokeCount, Text("Counter"), Text("Clear/Label")));

        // A stroke begun straight in the log, with points added until Add refuses one, fills the
        // log to its limit.
        Log.Begin(0, 4, 0, 0);
        while (Log.Add(0, 0)) { }
        Frames.Run();
        Assert.Equal("full", Text("Counter"));
        Assert.Equal(512f, ((RectTransform)At("InkBar/Fill")).sizeDelta.x); // the bar's width
    }

    [Fact]
    public void HintFollowsModeAndDevice()
    {
        Open();
        Assert.Equal(KeyHint, Text("Hint"));
        Click("Pick");
        Assert.Equal("[LMB] Pick a colour  [RMB] or [Escape] Cancel", Text("Hint"));
        Host.Press("<Keyboard>/escape"); // backs out of the pick only
        Assert.Equal(KeyHint, Text("Hint"));
        Click("Text");
        Assert.Equal("Type then click the sign to place it", Text("Hint"));
        Click("Hex");
        Frames.Run();
        Assert.Equal("Type a hex colour  [Enter] Apply  [Esc] Cancel", Text("Hint"));
        HostUI.Type("\u001b");
        // The string sent here is the Escape character, which cancels the hex edit.
        Frames.Run(6); // keys stay the field's for 0.1 s after an edit ends
        Click("Drawings");
        Assert.Equal("Save to a slot or load one onto the sign", Text("Hint"));
        Host.Press("<Keyboard>/escape");
        // Escape in the Drawings view leaves the panel open.
        Assert.True(DrawPanel.IsOpen);

        Click("Brush");
        InputSystem.Set("<Gamepad>/leftStick", 0.5f, 0f); // the pad takes over
        Frames.Run(2);
        Assert.Equal("[A] Draw  [LB] Undo  [RB] Redo  [LT/RT] Size  [Y] Tool  [X] Show  [B] Put away", Text("Hint"));
        Click("Pick");
        Assert.Equal("[A] Pick a colour  [B] Cancel", Text("Hint"));
    }

    [Fact]
    public void ShowAndPutAwayByKeyAndButton()
    {
        Open();
        EmoteRig rig = Host.Rig(0);
        Click("Show"); // nothing drawn: put away instead
        Assert.Equal((false, 0), (DrawPanel.IsOpen, rig.Current));

        Host.Key("0", 2);
        Stroke(0.2f, 0.5f, 0.6f, 0.5f);
        Host.Key("enter", 1);
        // With ink on the sign, Enter closes the panel, sets rig.Current to 1010 and keeps the
        // board enabled.
        Assert.Equal((false, 1010, true), (DrawPanel.IsOpen, rig.Current, rig.Board.enabled));

        Host.Key("0", 2);
        // Reopening keeps the drawing, so the counter still shows its points.
        Assert.Equal($"{Log.PointCount}/8192", Text("Counter"));
        Click("PutAway");
        Assert.Equal((false, 0, false), (DrawPanel.IsOpen, rig.Current, rig.Board.enabled));
    }

    [Fact]
    public void HexRejectsConversionsRoundTripAndTheWheelMaps()
    {
        // Each colour goes to HSV and back unchanged, including black, white and grey.
        foreach (int rgb in new[] { 0, 0xFFFFFF, 0xDC2828, 0x12AB9F, 0x808080 })
        {
            float h = 0f, s = 0f;
            ColorMath.ToHsv(rgb, ref h, ref s, out float v);
            Assert.Equal(rgb, ColorMath.FromHsv(h, s, v));
        }
        // Four digits, a non-hex digit and a doubled '#' are all refused.
        Assert.False(ColorMath.TryParseHex("1234", out _) || ColorMath.TryParseHex("#12345g", out _) || ColorMath.TryParseHex("##abc", out _));
        float hue = 0.4f, sat = 0.7f, val = 0.01f;
        ColorMath.ToHsv(0, ref hue, ref sat, out _); // black keeps hue and saturation
        Assert.Equal((0.4f, 0.7f), (hue, sat));
        Assert.False(ColorMath.PickWheel(1.05f, 0.5f, true, ref hue, ref sat, ref val)); // a press too far out
        Assert.True(ColorMath.PickWheel(0.5f, 0.9f, true, ref hue, ref sat, ref val));
        // Pressing at (0.5, 0.9) gives hue 0.25 and saturation 0.8, and raises the value from 0.01
        // to 1.
        Assert.Equal((0.25f, 0.8f, 1f), (hue, MathF.Round(sat, 4), val)); // too dark a value is lifted
        // ValidateHex returns the character to accept or '\0' to refuse: '#' only comes first, 'a'
        // becomes 'A', and a second '#', an eighth character and 'g' are refused.
        char[] typed = { ColorMath.ValidateHex("", 0, '#'), ColorMath.ValidateHex("#", 1, 'a'), ColorMath.ValidateHex("#", 1, '#'),
            ColorMath.ValidateHex("#ABCDEF", 7, '1'), ColorMath.ValidateHex("", 0, 'g') };
        Assert.Equal("#A\0\0\0", new string(typed));
    }

    [Fact]
    public void PenSamplesStrokesAndRedoesOnlyUntilNewInk()
    {
        var (log, w, pen) = (new DrawLog(64), new DrawWriter(), new Pen());
        Assert.True(pen.Press(log, w, 0f, 10f, 10f, out _));
        Assert.False(pen.Move(log, w, 0.02f, 30f, 10f, out _)); // within 1/30 s
        Assert.False(pen.Move(log, w, 0.1f, 12f, 10f, out _)); // under 3 px
        Assert.True(pen.Move(log, w, 0.1f, 13f, 10f, out _));
        Assert.False(pen.Release(log, w, 13.5f, 10f, out _)); // under 1 px: no point, yet it ends
        // The press and the move at 13 px are the two points kept.
        Assert.Equal((2, false), (log.PointCount, pen.Down));

        pen.Press(log, w, 1f, 50f, 50f, out _);
        pen.Release(log, w, 60f, 50f, out _);
        // The second stroke adds two points, press and release, for 4 in all; another Redo then
        // has nothing to bring back.
        Assert.True(pen.Undo(log, w) && pen.Redo(log, w, out _));
        Assert.Equal((2, 4, false), (log.StrokeCount, log.PointCount, pen.Redo(log, w, out _)));
        pen.Undo(log, w);
        pen.Press(log, w, 2f, 5f, 5f, out _);
        // A new press after Undo drops the redo history.
        Assert.False(pen.Redo(log, w, out _));
        pen.Undo(log, w);
        Assert.True(pen.Clear(log, w));
        // Once cleared, redo, clear and undo each report nothing to do.
        Assert.False(pen.Redo(log, w, out _) || pen.Clear(log, w) || pen.Undo(log, w));
    }

    [Fact]
    public void FontAndCanvasFillUpToWallsStampTextAndReplayAsPainted()
    {
        const uint W = 0xFFFFFFFFu;
        var sign = new uint[512 * 340];
        Array.Fill(sign, W);
        for (int y = 0; y < 340; y++)
            (sign[y * 512 + 50], sign[y * 512 + 100]) = (0xFF808080u, 0xFF7F7F7Fu); // luma 128 is open, 127 a wall
        var alpha = new byte[128 * 96]; // 'B' all ink at the threshold (alpha 128), 'C' just under it
        // Each i fills one pixel of an 8-by-16 block at rows 32..47, columns 16..23 for 'B' and
        // 24..31 for 'C'.
        for (int i = 0; i < 128; i++)
            (alpha[(32 + i / 8) * 128 + 16 + i % 8], alpha[(32 + i / 8) * 128 + 24 + i % 8]) = (128, 127);
        Assert.True(GlyphFont.TryCreate(alpha, 128, 96, out GlyphFont font));
        var live = new InkCanvas(512, 340, sign) { Font = font };
        var (log, w, pen) = (new DrawLog(256), new DrawWriter(), new Pen { Color = 0x0000FF });
        int budget = int.MaxValue;
        uint P(int x, int y) => live.Pixels[y * 512 + x];
        pen.Fill(log, w, 10f, 10f, out _);
        live.PaintNew(log, ref budget);
        uint blue = ColorMath.ToPixel(0x0000FF);
        // The fill spreads across the open column at 50, stops at the wall at 100 and leaves 101
        // white.
        Assert.Equal((blue, 0xFF7F7F7Fu, W), (P(60, 10), P(100, 10), P(101, 10)));
        // CanFill refuses a wall and a pixel that already has the fill colour, and accepts the
        // others.
        Assert.Equal((false, false, true, true), (live.CanFill(100, 10, 0), live.CanFill(10, 10, blue), live.CanFill(10, 10, 0), live.CanFill(101, 10, blue)));

        pen.Color = 0xFF0000;
        pen.Press(log, w, 1f, 200f, 100f, out _);
        pen.Move(log, w, 2f, 300f, 100f, out _);
        pen.Tool = PenTool.Eraser;
        pen.Press(log, w, 3f, 20f, 20f, out _);
        pen.Move(log, w, 4f, 40f, 20f, out _);
        pen.Tool = PenTool.Text;
        pen.Text(log, w, "AB", 300f, 300f, out _);
        live.PaintNew(log, ref budget);
        uint red = ColorMath.ToPixel(0xFF0000);
        // At x = 250 the red line covers y 96 to 104 but not 105.
        Assert.Equal((red, red, W), (P(250, 104), P(250, 96), P(250, 105)));
        Assert.Equal((W, W), (P(30, 20), P(300, 300))); // erased; 'A' has no ink
        // 'B' stamped at (300, 300) inks (308, 300) and (315, 285) but not (315, 284).
        Assert.Equal((red, red, W), (P(308, 300), P(315, 285), P(315, 284)));

        // A width of 127 and a buffer shorter than 128 * 96 are both refused.
        Assert.False(GlyphFont.TryCreate(new byte[127 * 96], 127, 96, out _));
        Assert.False(GlyphFont.TryCreate(new byte[100], 128, 96, out _));
        Assert.Equal((true, false, false), (font.IsInk('B', 7, 15), font.IsInk('C', 0, 0), font.IsInk('A', 0, 0)));
        char[] typed = { GlyphFont.ValidateChar("", 0, '~'), GlyphFont.ValidateChar("", 0, '\t'),
            GlyphFont.ValidateChar("", 0, 'é'), GlyphFont.ValidateChar(new string('x', 32), 32, 'a') };
        // '~' is accepted; the tab, 'é' and a 33rd character are refused.
        Assert.Equal("~\0\0\0", new string(typed));

        var replay = new InkCanvas(512, 340, sign) { Font = font };
        replay.StartReplay();
        replay.StepReplay(log, ref budget);
        // Replaying the whole log onto a fresh canvas with the same base gives exactly the live
        // pixels.
        Assert.Equal(live.Pixels, replay.Pixels);
    }
}
