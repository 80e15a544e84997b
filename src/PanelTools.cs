/*
 * Binds a dock of drawing controls (tool buttons, color wheel, brightness bar, hex field,
 * swatches, size presets and size bar, text field) to a shared Pen and keeps every highlight in
 * step with the pen's tool, color and size. Bind must run before anything else; the caller then
 * drives Reset, Update and SetRing. Each color input (wheel, brightness, hex, swatch, eyedropper)
 * ends in SetColor or SetHsv, which write the pen, end the current stroke, leave pick mode and
 * repaint through RefreshColor and RefreshTools. Hue, saturation and value are static, so every
 * instance shares them. Typing stays reported for a short grace window after either field ends
 * editing.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

namespace MuchBetterEmotes;

/// <summary>Pen controls dock.</summary>
internal sealed class PanelTools
{
    /// <summary>
    /// Seconds after an edit ends during which HexTyping or TextTyping still reports true.
    /// </summary>
    private const float HexTail = 0.1f;
    /// <summary>
    /// The pick chip sits this far from the cursor and jumps to the opposite side near the view's
    /// right or top edge.
    /// </summary>
    private const float ChipOffset = 12f;
    /// <summary>
    /// Scales the wheel point from ColorMath.WheelPoint to the marker's anchored position.
    /// </summary>
    private const float MarkerRadius = 72f;
    private const float MinRing = 8f;
    /// <summary>
    /// Lowest wheel tint, reached at value 0: value 0 gives gray 0.3, value 1 gives white.
    /// </summary>
    private const float TintFloor = 0.3f;
    private const int HexDigits = 6;
    /// <summary>
    /// Half the chip's size, used only by the edge test in ShowChip.
    /// </summary>
    private const float ChipHalf = 9f;
    private const int PadSizeStep = 2;

    /// <summary>
    /// Stored apart from the pen color. Reset recomputes them only when they no longer reproduce
    /// that color, so a black pen keeps the last hue and saturation on the wheel.
    /// </summary>
    private static float _hue;
    private static float _sat;
    private static float _val;

    private readonly Pen _pen;
    private readonly Image[] _swatchFills = new Image[Constants.Panel.Palette.Length];
    private readonly GameObject[] _swatchLights = new GameObject[Constants.Panel.Palette.Length];
    private readonly GameObject[] _sizeLights = new GameObject[Constants.Panel.Presets.Length];

    private bool _picking;
    private bool _hexFocused;
    private bool _hexDirty;
    private bool _wheelHeld;
    private bool _textFocused;
    /// <summary>
    /// Negative infinity keeps the grace window closed until the first edit ends.
    /// </summary>
    private float _textEnded = float.NegativeInfinity;
    private float _hexEnded = float.NegativeInfinity;
    /// <summary>
    /// Cache key of the last ghost bake; FillGhost skips rebaking while both the text and the pen
    /// color match.
    /// </summary>
    private string _ghostText = string.Empty;
    private int _ghostColor = -1;

    private RectTransform _viewRect;
    private RectTransform _ring;
    private RectTransform _chip;
    private Image _chipImage;
    private RawImage _wheel;
    private RectTransform _marker;
    private RawImage _bright;
    private RectTransform _brightRect;
    private RectTransform _brightThumb;
    private Image _previewFill;
    private TMP_InputField _hex;
    private RectTransform _hexRect;
    private GameObject _hexFrame;
    private GameObject _pickLight;
    private GameObject _eraserLight;
    private GameObject _brushLight;
    private GameObject _fillLight;
    private GameObject _textLight;
    private GameObject _textNode;
    private Button _textTool;
    private TMP_InputField _text;
    private RectTransform _textRect;
    private RectTransform _ghostRect;
    private RawImage _ghost;
    private Texture2D _ghostTexture;
    private Color32[] _ghostPixels;
    private TMP_Text _sizeValue;
    private RectTransform _sizeRect;
    private RectTransform _sizeFill;
    private RectTransform _sizeThumb;

    public PanelTools(Pen pen)
    {
        _pen = pen;
    }

    public bool Picking
    {
        get { return _picking; }
    }

    public bool Typing
    {
        get { return HexTyping || TextTyping; }
    }

    public string Text
    {
        get { return _text.text; }
    }

    /// <summary>
    /// Priority order: hex typing, then picking, then the text tool. Typing in the text field alone
    /// does not yield Type.
    /// </summary>
    public HintMode Mode
    {
        get
        {
            if (HexTyping)
                return HintMode.Type;
            if (_picking)
                return HintMode.Pick;
            return _pen.Tool == PenTool.Text ? HintMode.Text : HintMode.Draw;
        }
    }

    private bool HexTyping
    {
        // Combines the focus seen by the last Update, the field's live focus, and the grace window
        // opened by OnHexEnd.
        get { return _hexFocused || _hex.isFocused || Time.unscaledTime - _hexEnded < HexTail; }
    }

    private bool TextTyping
    {
        get { return _textFocused || _text.isFocused || Time.unscaledTime - _textEnded < HexTail; }
    }

    public void Bind(Transform content)
    {
        // Children are found by fixed path names; if one is missing, Find returns null and the
        // GetComponent call on it throws.
        _viewRect = content.Find("View").GetComponent<RectTransform>();
        _ring = content.Find("View/Ring").GetComponent<RectTransform>();
        Transform chipNode = content.Find("View/PickChip");
        _chip = chipNode.GetComponent<RectTransform>();
        _chipImage = chipNode.GetComponent<Image>();
        Transform wheelNode = content.Find("Wheel");
        _wheel = wheelNode.GetComponent<RawImage>();
        _marker = content.Find("Wheel/Marker").GetComponent<RectTransform>();
        Transform brightNode = content.Find("Bright");
        _bright = brightNode.GetComponent<RawImage>();
        _brightRect = brightNode.GetComponent<RectTransform>();
        _brightThumb = content.Find("Bright/Thumb").GetComponent<RectTransform>();
        _previewFill = content.Find("Preview/Fill").GetComponent<Image>();
        Transform hexNode = content.Find("Hex");
        _hex = hexNode.GetComponent<TMP_InputField>();
        _hexRect = hexNode.GetComponent<RectTransform>();
        _hexFrame = content.Find("HexFrame").gameObject;
        _pickLight = content.Find("Pick/Highlight").gameObject;
        _sizeValue = content.Find("SizeValue").GetComponent<TMP_Text>();
        Transform sizeNode = content.Find("SizeBar");
        _sizeRect = sizeNode.GetComponent<RectTransform>();
        _sizeFill = content.Find("SizeBar/Fill").GetComponent<RectTransform>();
        _sizeThumb = content.Find("SizeBar/Thumb").GetComponent<RectTransform>();
        _eraserLight = content.Find("Eraser/Highlight").gameObject;
        _brushLight = content.Find("Brush/Highlight").gameObject;
        _fillLight = content.Find("Fill/Highlight").gameObject;
        _textTool = content.Find("Text").GetComponent<Button>();
        _textLight = content.Find("Text/Highlight").gameObject;
        Transform textNode = content.Find("TextField");
        _text = textNode.GetComponent<TMP_InputField>();
        _textRect = textNode.GetComponent<RectTransform>();
        _textNode = textNode.gameObject;
        Transform ghostNode = content.Find("View/TextGhost");
        _ghost = ghostNode.GetComponent<RawImage>();
        _ghostRect = ghostNode.GetComponent<RectTransform>();

        // Text-field characters are filtered by GlyphFont. The text tool is hidden when
        // AssetsLoader.CanType is false, but the field's listeners are still wired.
        _text.onValidateInput = GlyphFont.ValidateChar;
        _text.onEndEdit.AddListener(OnTextEnd);
        if (!AssetsLoader.CanType)
            _textTool.gameObject.SetActive(false);

        _hex.onValidateInput = ValidateChar;
        _hex.onValueChanged.AddListener(OnHexChanged);
        _hex.onEndEdit.AddListener(OnHexEnd);

        content.Find("Pick").GetComponent<Button>().onClick.AddListener(TogglePick);
        content.Find("Eraser").GetComponent<Button>().onClick.AddListener(() => SetTool(PenTool.Eraser));
        content.Find("Brush").GetComponent<Button>().onClick.AddListener(() => SetTool(PenTool.Brush));
        content.Find("Fill").GetComponent<Button>().onClick.AddListener(() => SetTool(PenTool.Fill));
        _textTool.onClick.AddListener(() => SetTool(PenTool.Text));

        for (int index = 0; index < _swatchFills.Length; index++)
        {
            // Copies the loop variable so each lambda captures its own swatch index rather than
            // the final loop value.
            int palette = index;
            content.Find(string.Format("Swatch{0}", index)).GetComponent<Button>().onClick.AddListener(() => PickSwatch(palette));
            _swatchFills[index] = content.Find(string.Format("Swatch{0}/Fill", index)).GetComponent<Image>();
            // Swatch colors are set once here; they never change afterwards.
            _swatchFills[index].color = ToColor(ColorMath.ToRgb(Constants.Panel.Palette[index]));
            _swatchLights[index] = content.Find(string.Format("Swatch{0}/Highlight", index)).gameObject;
        }

        for (int index = 0; index < _sizeLights.Length; index++)
        {
            int preset = index;
            // The preset list is read at click time, so in text mode the same button applies a
            // text scale. The dots, however, are always sized from the drawing presets.
            // RefreshTools indexes either list with these indices, so each list needs at least
            // _sizeLights.Length entries.
            content.Find(string.Format("Size{0}", index)).GetComponent<Button>().onClick.AddListener(() => SetSize(GetPresets()[preset]));
            float diameter = GetDiameter(Constants.Panel.Presets[index]);
            RectTransform dot = content.Find(string.Format("Size{0}/Dot", index)).GetComponent<RectTransform>();
            dot.sizeDelta = new Vector2(diameter, diameter);
            _sizeLights[index] = content.Find(string.Format("Size{0}/Highlight", index)).gameObject;
        }

        // Drag callbacks are attached last, after every field they touch has been bound.
        wheelNode.gameObject.AddComponent<DragArea>().Changed = OnWheel;
        brightNode.gameObject.AddComponent<DragArea>().Changed = OnBright;
        sizeNode.gameObject.AddComponent<DragArea>().Changed = OnSizeBar;
    }

    /// <summary>
    /// Clears pick, focus and grace state, drops keyboard focus from both fields and hides the hex
    /// frame and chip, then repaints from the pen.
    /// </summary>
    public void Reset()
    {
        _picking = false;
        _hexFocused = false;
        _hexDirty = false;
        _hexEnded = float.NegativeInfinity;
        if (ColorMath.FromHsv(_hue, _sat, _val) != _pen.Color)
            ColorMath.ToHsv(_pen.Color, ref _hue, ref _sat, out _val);
        _textFocused = false;
        _textEnded = float.NegativeInfinity;
        if (_text.isFocused)
            _text.DeactivateInputField(false);
        if (_hex.isFocused)
            _hex.DeactivateInputField(false);
        _hexFrame.SetActive(false);
        _chip.gameObject.SetActive(false);
        SetOn(_pickLight, false);
        RefreshColor();
        RefreshTools();
    }

    /// <summary>Drives pen input handling and hex focus each frame.</summary>
    public void Update(Mouse mouse, Camera camera, bool inView, Vector2 local, int index)
    {
        // The frame is toggled only when focus changes, and the focus flag feeds HexTyping.
        bool focused = _hex.isFocused;
        if (focused != _hexFocused)
        {
            _hexFocused = focused;
            _hexFrame.SetActive(focused);
        }

        // Set when either field ends editing. The selection is cleared on a later frame, once the
        // EventSystem is not mid-selection; SetSelectedGameObject is refused while
        // alreadySelecting is true.
        if (_hexDirty)
        {
            EventSystem eventSystem = EventSystem.current;
            if (!eventSystem.alreadySelecting)
            {
                _hexDirty = false;
                eventSystem.SetSelectedGameObject(null);
            }
        }

        // Scrolling resizes in every mode. SetSize clamps the value and also leaves pick mode.
        int scroll = PadMath.ScrollStep(mouse.scroll.ReadValue().y);
        if (scroll != 0)
            SetSize(_pen.ActiveSize + scroll);
        bool clicked = mouse.leftButton.wasPressedThisFrame;
        // A click outside a focused field's rectangle drops its focus; clicks inside leave it
        // editing.
        if (clicked && focused && !RectTransformUtility.RectangleContainsScreenPoint(_hexRect, mouse.position.ReadValue(), camera))
            _hex.DeactivateInputField();
        bool onText = _text.isFocused;
        _textFocused = onText;
        if (clicked && onText && !RectTransformUtility.RectangleContainsScreenPoint(_textRect, mouse.position.ReadValue(), camera))
            _text.DeactivateInputField();

        // Everything below runs only in pick mode. A right click cancels it without changing the
        // color.
        if (!_picking)
            return;
        if (mouse.rightButton.wasPressedThisFrame)
        {
            StopPick();
            return;
        }
        ShowChip(inView, local, index);
        // The chip is refreshed first, then a left click inside the view samples the pixel under
        // the cursor. The sample is masked to 24 bits, and SetColor also ends pick mode.
        if (inView && clicked && TryReadPixel(local, index, out uint pixel))
            SetColor(ColorMath.ToRgb(pixel) & 0xFFFFFF);
    }

    /// <summary>
    /// Returns true only when pick mode was active and has now been stopped.
    /// </summary>
    public bool CancelPick()
    {
        if (!_picking)
            return false;
        StopPick();
        return true;
    }

    /// <summary>Empties the text field without ending a typing session.</summary>
    public void ClearText()
    {
        _text.SetTextWithoutNotify(string.Empty);
    }

    /// <summary>
    /// Normalizes the view-local point against the view rect, clamps it to 0..1 and scales it to
    /// canvas pixels 0..Width-1. A point left of the view clamps to x = 0; the view's center maps
    /// to (Width-1)/2.
    /// </summary>
    public Vector2 GetPixel(Vector2 local)
    {
        Vector2 normalized = Rect.PointToNormalized(_viewRect.rect, local);
        return new Vector2(Mathf.Clamp01(normalized.x) * (Constants.Draw.Width - 1), Mathf.Clamp01(normalized.y) * (Constants.Draw.Height - 1));
    }

    /// <summary>Shows the ring cursor, or the live text ghost in text mode.</summary>
    public void SetRing(bool show, Vector2 local)
    {
        // The ring hides while picking and under the fill or text tool. The ghost appears only
        // under the text tool with non-empty text, outside pick mode, and only when the caller
        // asks to show.
        bool text = _pen.Tool == PenTool.Text;
        bool ghost = show && text && !_picking && _text.text.Length > 0;
        show &= !_picking && _pen.Tool != PenTool.Fill && !text;
        if (show)
            _ring.localPosition = new Vector3(local.x, local.y, 0f);
        if (show != _ring.gameObject.activeSelf)
            _ring.gameObject.SetActive(show);
        if (ghost != _ghost.gameObject.activeSelf)
            _ghost.gameObject.SetActive(ghost);
        if (!ghost)
            return;

        Rect rect = _viewRect.rect;
        Vector2 pixel = GetPixel(local);
        // Round-trips through InkCanvas.ToUnit and ToPixel to get the integer canvas column and
        // row where the text starts.
        int left = InkCanvas.ToPixel(InkCanvas.ToUnit(pixel.x, Constants.Draw.Width), Constants.Draw.Width);
        int bottom = InkCanvas.ToPixel(InkCanvas.ToUnit(pixel.y, Constants.Draw.Height), Constants.Draw.Height);
        float scaleX = rect.width / Constants.Draw.Width;
        float scaleY = rect.height / Constants.Draw.Height;
        string content = _text.text;
        FillGhost(content);
        int fullWidth = content.Length * Constants.Glyph.Width * _pen.TextScale;
        int fullHeight = Constants.Glyph.Height * _pen.TextScale;
        // Clips the ghost to the columns right of left and the rows from bottom down to 0. The
        // rect's position is set from the top row, bottom + 1.
        int width = Mathf.Min(fullWidth, Constants.Draw.Width - left);
        int height = Mathf.Min(fullHeight, bottom + 1);
        _ghostRect.sizeDelta = new Vector2(width * scaleX, height * scaleY);
        _ghostRect.localPosition = new Vector3(rect.xMin + left * scaleX, rect.yMin + (bottom + 1) * scaleY, 0f);
        // The texture holds MaxText glyph slots with glyph tops in its top rows. u therefore spans
        // only the typed characters times the horizontal crop, and v keeps the top cropY. Example:
        // if half of a three-character string fits, the u width is 3/MaxText × 0.5.
        float cropX = (float)width / fullWidth;
        float cropY = (float)height / fullHeight;
        Rect uv = new Rect(0f, 1f - cropY, (content.Length / (float)Constants.Draw.MaxText) * cropX, cropY);
        if (_ghost.uvRect != uv)
            _ghost.uvRect = uv;
    }

    /// <summary>Bakes the ghost text into its transparent texture.</summary>
    private void FillGhost(string text)
    {
        // With no glyph font loaded nothing is baked; the texture is created lazily on the first
        // bake.
        GlyphFont font = AssetsLoader.Glyphs;
        if (font == null)
            return;
        if (_ghostTexture == null)
        {
            const int width = Constants.Draw.MaxText * Constants.Glyph.Width;
            // Sized for MaxText glyphs at scale 1. Point filtering keeps glyph edges hard when the
            // rect scales them up by TextScale.
            _ghostTexture = new Texture2D(width, Constants.Glyph.Height, TextureFormat.RGBA32, false, false);
            _ghostTexture.filterMode = FilterMode.Point;
            _ghostTexture.wrapMode = TextureWrapMode.Clamp;
            _ghostPixels = new Color32[width * Constants.Glyph.Height];
            _ghost.texture = _ghostTexture;
        }
        if (text == _ghostText && _pen.Color == _ghostColor)
            return;
        _ghostText = text;
        _ghostColor = _pen.Color;

        Color32[] pixels = _ghostPixels;
        // Clearing to default Color32 makes every non-ink pixel fully transparent.
        System.Array.Clear(pixels, 0, pixels.Length);
        Color32 ink = new Color32((byte)(_pen.Color >> 16), (byte)(_pen.Color >> 8), (byte)_pen.Color, 255);
        const int row = Constants.Draw.MaxText * Constants.Glyph.Width;
        for (int index = 0; index < text.Length; index++)
        {
            // Characters that are not glyphs leave their slot blank but still take up a glyph
            // width.
            if (!GlyphFont.IsGlyph(text[index]))
                continue;
            for (int y = 0; y < Constants.Glyph.Height; y++)
            {
                for (int x = 0; x < Constants.Glyph.Width; x++)
                {
                    if (font.IsInk(text[index], x, y))
                        pixels[(Constants.Glyph.Height - 1 - y) * row + index * Constants.Glyph.Width + x] = ink;
                }
            }
        }
        _ghostTexture.SetPixels32(pixels);
        _ghostTexture.Apply(false);
    }

    /// <summary>
    /// The texture is a Unity object whose native memory is freed only by Object.Destroy. Setting
    /// the field to null lets a later FillGhost rebuild it.
    /// </summary>
    public void Destroy()
    {
        if (_ghostTexture != null)
            Object.Destroy(_ghostTexture);
        _ghostTexture = null;
    }

    /// <summary>
    /// Drops anything above 24 bits and forces full opacity.
    /// </summary>
    private static Color ToColor(int rgb)
    {
        return new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
    }

    private static void SetOn(GameObject node, bool on)
    {
        if (node.activeSelf != on)
            node.SetActive(on);
    }

    /// <summary>Accepts only hex digits in the RRGGBB field.</summary>
    private static char ValidateChar(string text, int index, char added)
    {
        return ColorMath.ValidateHex(text, index, added);
    }

    /// <summary>Ring diameter of a size in view units.</summary>
    private float GetDiameter(int size)
    {
        float assume = _viewRect.rect.width / Constants.Draw.Width;
        return (2 * (size >> 1) + 1) * assume;
    }

    private void StopPick()
    {
        if (!_picking)
            return;
        _picking = false;
        _chip.gameObject.SetActive(false);
        SetOn(_pickLight, false);
    }

    private void TogglePick()
    {
        // Ends any stroke in progress and drops hex focus before toggling. The ring is hidden at
        // once because pick mode replaces it with the chip.
        _pen.End();
        if (_hex.isFocused)
            _hex.DeactivateInputField(false);
        if (_picking)
        {
            StopPick();
            return;
        }
        _picking = true;
        SetOn(_pickLight, true);
        _ring.gameObject.SetActive(false);
    }

    private bool TryReadPixel(Vector2 local, int index, out uint pixel)
    {
        Vector2 px = GetPixel(local);
        return SignCanvases.TryRead(index, Mathf.RoundToInt(px.x), Mathf.RoundToInt(px.y), out pixel);
    }

    private void ShowChip(bool inView, Vector2 local, int index)
    {
        // The chip is visible only while the cursor is in the view.
        if (inView != _chip.gameObject.activeSelf)
            _chip.gameObject.SetActive(inView);
        if (!inView)
            return;
        Rect rect = _viewRect.rect;
        float x = local.x + ChipOffset, y = local.y + ChipOffset;
        if (x + ChipHalf > rect.x + rect.width)
            x = local.x - ChipOffset;
        if (y + ChipHalf > rect.y + rect.height)
            y = local.y - ChipOffset;
        _chip.localPosition = new Vector3(x, y, 0f);

        // The chip shows the sampled color at full opacity even if no click follows.
        if (TryReadPixel(local, index, out uint pixel))
            _chipImage.color = ToColor(ColorMath.ToRgb(pixel));
    }

    /// <summary>
    /// Derives HSV from the new RGB, so the wheel marker jumps to that color. Any color choice made
    /// under the eraser switches to the brush.
    /// </summary>
    private void SetColor(int rgb)
    {
        _pen.Color = rgb;
        if (_pen.Tool == PenTool.Eraser)
            _pen.Tool = PenTool.Brush;
        _pen.End();
        StopPick();
        ColorMath.ToHsv(rgb, ref _hue, ref _sat, out _val);
        RefreshColor();
        RefreshTools();
    }

    /// <summary>
    /// Keeps the given HSV instead of deriving it from RGB, so dragging value to 0 does not lose
    /// the hue.
    /// </summary>
    private void SetHsv(float hue, float sat, float val)
    {
        _hue = hue;
        _sat = sat;
        _val = val;
        _pen.Color = ColorMath.FromHsv(hue, sat, val);
        if (_pen.Tool == PenTool.Eraser)
            _pen.Tool = PenTool.Brush;
        _pen.End();
        StopPick();
        RefreshColor();
        RefreshTools();
    }

    private void PickSwatch(int index)
    {
        SetColor(ColorMath.ToRgb(Constants.Panel.Palette[index]));
    }

    /// <summary>
    /// Passes focus = false so cycling onto the text tool does not activate the text field.
    /// </summary>
    public void CycleTool()
    {
        SetTool(PadMath.NextTool(_pen.Tool), false);
    }

    /// <summary>Steps the tool's size preset, two per press outside text mode.</summary>
    public void StepSize(int dir)
    {
        SetSize(_pen.ActiveSize + (_pen.Tool == PenTool.Text ? dir : dir * PadSizeStep));
    }

    /// <summary>Locks the typing fields while the pad owns the stick.</summary>
    public void SetPad(bool pad)
    {
        _textTool.interactable = !pad;
        _text.interactable = !pad;
        _hex.interactable = !pad;
    }

    /// <summary>Steps through the swatches, wrapping at both ends.</summary>
    public void StepSwatch(int dir)
    {
        // Stays -1 under the eraser or when the pen color matches no swatch; PadMath.Swatch
        // decides where stepping from -1 lands.
        int current = -1;
        if (_pen.Tool != PenTool.Eraser)
            for (int index = 0; index < Constants.Panel.Palette.Length; index++)
                if (ColorMath.ToRgb(Constants.Panel.Palette[index]) == _pen.Color)
                {
                    current = index;
                    break;
                }
        PickSwatch(PadMath.Swatch(current, dir, Constants.Panel.Palette.Length));
    }

    /// <summary>
    /// Every tool change ends the stroke and leaves pick mode. The text field is focused only when
    /// focus is true.
    /// </summary>
    private void SetTool(PenTool tool, bool focus = true)
    {
        _pen.Tool = tool;
        _pen.End();
        StopPick();
        RefreshTools();
        if (tool == PenTool.Text && focus)
            _text.ActivateInputField();
    }

    /// <summary>The size presets of the current tool mode.</summary>
    private int[] GetPresets()
    {
        return _pen.Tool == PenTool.Text ? Constants.Panel.TextPresets : Constants.Panel.Presets;
    }

    /// <summary>
    /// The range depends on the tool: text scale runs from 1 to MaxScale, drawing size from MinSize
    /// to MaxSize.
    /// </summary>
    private int GetMin()
    {
        return _pen.Tool == PenTool.Text ? 1 : Constants.Draw.MinSize;
    }

    private int GetMax()
    {
        return _pen.Tool == PenTool.Text ? Constants.Draw.MaxScale : Constants.Draw.MaxSize;
    }

    /// <summary>Clamps and stores the tool size.</summary>
    private void SetSize(int size)
    {
        // StopPick runs even when the clamped size is unchanged, so scrolling at a limit still
        // leaves pick mode.
        int next = Mathf.Clamp(size, GetMin(), GetMax());
        StopPick();
        if (next == _pen.ActiveSize)
            return;
        _pen.ActiveSize = next;
        _pen.End();
        RefreshTools();
    }

    private void OnWheel(Vector2 unit, bool press)
    {
        // A drag continues only if its press began on the wheel, which PickWheel reports through
        // on. Working on copies leaves the stored HSV untouched when the point is off the wheel.
        if (!press && !_wheelHeld)
            return;
        float hue = _hue, sat = _sat, val = _val;
        bool on = ColorMath.PickWheel(unit.x, unit.y, press, ref hue, ref sat, ref val);
        if (press)
            _wheelHeld = on;
        if (on)
            SetHsv(hue, sat, val);
    }

    private void OnBright(Vector2 unit, bool press)
    {
        // The horizontal drag position becomes value directly; hue and saturation are kept.
        SetHsv(_hue, _sat, Mathf.Clamp01(unit.x));
    }

    private void OnSizeBar(Vector2 unit, bool press)
    {
        // Maps 0..1 linearly onto min..max and rounds. With min 1 and max 8, the midpoint gives
        // 4.5, which Mathf.RoundToInt rounds to even, 4.
        int min = GetMin();
        SetSize(Mathf.RoundToInt(min + Mathf.Clamp01(unit.x) * (GetMax() - min)));
    }

    private void OnHexChanged(string text)
    {
        // The color is applied live only at exactly six digits, ignoring a leading '#'. The same
        // color is reapplied under the eraser so that typing it switches back to the brush.
        int digits = text.Length > 0 && text[0] == '#' ? text.Length - 1 : text.Length;
        if (digits == HexDigits && ColorMath.TryParseHex(text, out int rgb) && (rgb != _pen.Color || _pen.Tool == PenTool.Eraser))
            SetColor(rgb);
    }

    private void OnHexEnd(string text)
    {
        // On end, any parseable text is accepted. The field is then rewritten to the pen's color,
        // so unparseable input reverts.
        if (ColorMath.TryParseHex(text, out int rgb) && (rgb != _pen.Color || _pen.Tool == PenTool.Eraser))
            SetColor(rgb);
        _hex.SetTextWithoutNotify(ColorMath.ToHex(_pen.Color));
        // Opens the typing grace window and asks Update to clear the selection.
        _hexEnded = Time.unscaledTime;
        _hexDirty = true;
    }

    private void OnTextEnd(string text)
    {
        _textEnded = Time.unscaledTime;
        _hexDirty = true;
    }

    private void RefreshColor()
    {
        ColorMath.WheelPoint(_hue, _sat, out float px, out float py);
        _marker.anchoredPosition = new Vector2(px * MarkerRadius, py * MarkerRadius);
        // Darkens the whole wheel with value instead of redrawing it; the brightness bar shows the
        // hue and saturation at full value.
        float light = TintFloor + (1f - TintFloor) * _val;
        _wheel.color = new Color(light, light, light, 1f);
        _bright.color = ToColor(ColorMath.FromHsv(_hue, _sat, 1f));
        _brightThumb.anchoredPosition = new Vector2(_val * _brightRect.rect.width, 0f);
        _previewFill.color = ToColor(_pen.Color);
        // Skips rewriting the hex text while the user is typing in it.
        if (!_hex.isFocused)
            _hex.SetTextWithoutNotify(ColorMath.ToHex(_pen.Color));
    }

    private void RefreshTools()
    {
        int size = _pen.ActiveSize;
        bool text = _pen.Tool == PenTool.Text;
        int[] presets = GetPresets();
        for (int index = 0; index < _swatchLights.Length; index++)
            SetOn(_swatchLights[index], _pen.Tool != PenTool.Eraser && ColorMath.ToRgb(Constants.Panel.Palette[index]) == _pen.Color);
        for (int index = 0; index < _sizeLights.Length; index++)
            SetOn(_sizeLights[index], presets[index] == size);
        SetOn(_eraserLight, _pen.Tool == PenTool.Eraser);
        SetOn(_brushLight, _pen.Tool == PenTool.Brush);
        SetOn(_fillLight, _pen.Tool == PenTool.Fill);
        SetOn(_textLight, text);
        SetOn(_textNode, text);
        // Text shows its scale as "x3". Other tools show half the size with one decimal, using the
        // invariant culture so the separator is always a dot: size 5 shows "2.5".
        _sizeValue.text = text ? string.Format("x{0}", size) : ((size * 0.5f).ToString("0.0", CultureInfo.InvariantCulture));
        // Fraction of the size within the tool's range, placing the fill's end and the thumb along
        // the bar.
        float unit = (float)(size - GetMin()) / (GetMax() - GetMin());
        float width = _sizeRect.rect.width;
        _sizeFill.sizeDelta = new Vector2(unit * width, 0f);
        _sizeThumb.anchoredPosition = new Vector2(unit * width, 0f);
        // The ring never shrinks below MinRing view units, even for the smallest sizes.
        float diameter = Mathf.Max(GetDiameter(size), MinRing);
        _ring.sizeDelta = new Vector2(diameter, diameter);
    }
}
