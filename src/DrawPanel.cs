/*
 * Runs an on-screen drawing panel for the local player's sign. Create builds it once from a
 * prefab, OnStarted opens it when the local player starts emote 10, and it closes when that emote
 * ends, another emote starts, or ShouldClose fails in Update. While it is open, Update re-fits the
 * layout and reads Ctrl shortcuts, pad buttons and the pointer. It maps the pointer into the
 * view's pixel cells and routes presses, moves and releases to the shared static Pen, which writes
 * into the sign's DrawLog and DrawSync.Pending. After each change SignCanvases is told where to
 * redraw from, and Flush sends pending messages on most edits and otherwise every
 * Constants.Sync.FlushInterval.
 */
using System;
using GameNetcodeStuff;
using LethalNetworkAPI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

// The drawing pad shown while the local player holds the signs emote.

namespace MuchBetterEmotes;

/// <summary>
/// A MonoBehaviour added at runtime to the instantiated prefab; Current points at the built
/// instance, and the static handlers below do nothing while it is null.
/// </summary>
internal sealed class DrawPanel : MonoBehaviour
{
    /// <summary>
    /// Share of the canvas height the scaled content may fill; ApplyLayout takes the smaller of
    /// this ratio and the WidthShare one.
    /// </summary>
    private const float HeightShare = 0.9f;
    private const float WidthShare = 0.96f;
    private const string ClearText = "Clear";
    private const string FullText = "full";
    /// <summary>
    /// The {0} slot is filled by string.Format in GetHint with the keyboard's away binding;
    /// MousePickHint is used instead when that binding comes back empty.
    /// </summary>
    private const string PickHint = "[LMB] Pick a colour  [RMB] or [{0}] Cancel";
    private const string MousePickHint = "[LMB] Pick a colour  [RMB] Cancel";
    private const string TextHint = "Type then click the sign to place it";
    private const string GalleryHint = "Save to a slot or load one onto the sign";
    private const string KeyDrawHint = "[LMB] Draw  [Wheel] Size  [Ctrl+Z] Undo  [Ctrl+Y] Redo";
    private const string PadDrawHint = "[A] Draw  [LB] Undo  [RB] Redo  [LT/RT] Size  [Y] Tool";
    private const string PadPickHint = "[A] Pick a colour";
    private const string TypeHint = "Type a hex colour  [Enter] Apply  [Esc] Cancel";

    /// <summary>
    /// Static, so the pen's state, such as Color and Tool, is shared by the tools and the gallery
    /// and outlives any one panel instance; ResetState only ends its stroke and empties its redo
    /// history.
    /// </summary>
    private static readonly Pen _pen = new();

    /// <summary>
    /// True between a successful Open and the next Close; Open, Close, Update, OnEnable and IsOpen
    /// all key off it.
    /// </summary>
    private bool _open;
    /// <summary>
    /// Player index of the sign being drawn on, from EmoteControl.GetIndex; Log, the Closed event
    /// and every SignCanvases call use it.
    /// </summary>
    private int _index;
    /// <summary>
    /// Canvas size at the last layout, compared in each Update so that a resolution change triggers
    /// ApplyLayout again.
    /// </summary>
    private Vector2 _laidOut;
    private RectTransform _padCursor;
    private PanelTools _tools;
    private GalleryTools _gallery;
    /// <summary>
    /// Layout-aware Z and Y keys, looked up lazily in UpdateKeys and cleared in ResetState so that
    /// each opening looks them up afresh.
    /// </summary>
    private KeyControl _undoKey;
    private KeyControl _redoKey;
    private Canvas _canvas;
    private RectTransform _canvasRect;
    private RectTransform _content;
    private RectTransform _viewRect;
    private RawImage _view;
    private Choice _clear;
    private TMP_Text _counter;
    private TMP_Text _hint;
    private RectTransform _inkRect;
    private RectTransform _inkFill;
    private PlayerControllerB _player;
    private EmoteRig _rig;

    /// <summary>
    /// Set by Create before Bind runs, reset to null if Bind throws, and cleared in OnDestroy when
    /// it still points at this instance.
    /// </summary>
    public static DrawPanel Current { get; private set; }

    /// <summary>
    /// Raised at the end of Close with the index of the sign that was open; it sits in a finally
    /// block, so it fires even when the HUD or chat steps throw.
    /// </summary>
    public static event Action<int> Closed;

    public static bool IsOpen => Current != null && Current._open;

    /// <summary>The frame the panel last closed.</summary>
    public static int ClosedFrame => Current != null ? Current._closedFrame : -1;

    public static Pen Pen => _pen;

    /// <summary>Whether a text field of the tools is taking the keyboard.</summary>
    public bool Typing => _tools.Typing;

    /// <summary>The drawing log of the sign the panel opened on.</summary>
    private DrawLog Log => SignCanvases.Book.Get(_index);

    /// <summary>Builds the panel under <paramref name="parent"/>, only when drawing assets are available.</summary>
    public static void Create(Transform parent, TMP_FontAsset font)
    {
        // Without drawing assets nothing is built and Current is not set, so the static handlers
        // return early.
        if (!AssetsLoader.CanDraw) return;

        GameObject panel = Instantiate(AssetsLoader.PanelPrefab, parent);
        // The object is deactivated before DrawPanel is added, so the component's OnEnable does
        // not run until Open activates it.
        panel.SetActive(false);
        DrawPanel built = panel.AddComponent<DrawPanel>();
        // Current is assigned before Bind so that a failure can clear it again; the whole prefab
        // copy is then destroyed and the error logged, leaving no panel.
        Current = built;
        try
        {
            built.Bind(font);
        }
        catch (Exception error)
        {
            Current = null;
            Destroy(panel);
            Plugin.Log.LogError($"Failed to create the drawing panel: {error}");
        }
    }

    /// <summary>
    /// Ignored while a tools text field holds the keyboard, so typing that key into a field does
    /// not finish the sign.
    /// </summary>
    public static void OnShowKey()
    {
        DrawPanel panel = Current;
        if (panel == null || panel.Typing) return;
        panel.ShowSign();
    }

    /// <summary>
    /// Backs out one layer per press: an open gallery first, then the colour picker, and only when
    /// neither was open does it put the sign away.
    /// </summary>
    public static void OnAwayKey()
    {
        DrawPanel panel = Current;
        if (panel == null || panel.Typing) return;
        if (panel.CloseGallery()) return;
        if (panel.CancelPick()) return; // backing out of the colour picker doesn't also put the brush away
        panel.PutAway();
    }

    /// <summary>
    /// Runs for every emote start, but only the local player's go further, and DrawSync.TrySend is
    /// called before the panel is opened or closed.
    /// </summary>
    public static void OnStarted(PlayerControllerB player, int emote)
    {
        if (!EmoteControl.IsLocal(player)) return; // only your own emotes

        DrawSync.TrySend(player, emote);

        DrawPanel panel = Current;
        // Emote 10 opens the panel and any other emote id closes it; with no panel built, only the
        // TrySend above happens.
        if (emote != 10)
        {
            if (panel != null) panel.Close(); // another emote takes over
        }
        else if (panel != null)
        {
            panel.Open(player);
        }
    }

    /// <summary>The emote ending closes the panel.</summary>
    public static void OnEnded(PlayerControllerB player)
    {
        DrawPanel panel = Current;
        // Another player's emote ending leaves the panel alone.
        if (panel != null && player == panel._player)
            panel.Close();
    }

    public void Open(PlayerControllerB player)
    {
        // A second Open is a no-op, so the first player and index stay in place until Close.
        if (_open) return;

        int index = EmoteControl.GetIndex(player);
        try
        {
            // The sign is taken before its texture is asked for; with no texture the method
            // returns before any panel field changes, leaving the panel closed.
            SignCanvases.Take(player);
            Texture2D texture = SignCanvases.TextureOf(index);
            if (texture == null) return;

            _player = player;
            _rig = EmoteRig.Of(player);
            _index = index;
            _gallery.Index = index; // the slot files belong to whoever the panel opened on

            // Set before activation, because OnEnable turns the object off again whenever _open is
            // false.
            _open = true;

            _view.texture = texture;
            // The pending messages are restarted only when they are for another player, so unsent
            // ones for this sign survive a reopen.
            if (DrawSync.Pending.Player != index)
                DrawSync.Pending.Start(index);

            gameObject.SetActive(true);
            // If a parent is inactive, the panel cannot show, so it closes at once and undoes the
            // open state.
            if (!gameObject.activeInHierarchy)
            {
                Close();
                return;
            }

            // Brought to the front among its siblings, then laid out; the pad input is opened and
            // the per-opening state reset before the HUD is hidden and the cursor freed.
            transform.SetAsLastSibling();
            ApplyLayout();
            _pad.Open();
            ResetState();
            EventSystem.current.SetSelectedGameObject(null);
            HideHud();
            player.isTypingChat = true;
            SetCursor();
        }
        catch (Exception error)
        {
            // A failure part way through is logged and followed by Close, which does nothing
            // unless _open had already been set.
            Plugin.Log.LogError($"Failed to open the drawing panel: {error}");
            Close();
        }
    }

    public void Close()
    {
        // Returning at once when not open lets OnDisable, Update and the buttons all call Close
        // without closing twice.
        if (!_open) return;

        PlayerControllerB player = _player;
        int closedIndex = _index; // notify the hands that this sign is down
        try
        {
            // Cleared first, so the Close reached through OnDisable when Finish deactivates the
            // object returns straight away.
            _open = false;
            // Recorded for ClosedFrame, which reads -1 until the first close.
            _closedFrame = Time.frameCount;
            if (player != null) player.isTypingChat = false;
            ShowHud(player);
        }
        finally
        {
            // Run even if the HUD or chat steps throw: the pad input closes, the cursor is
            // restored, pending messages are flushed and Closed is raised, in that order.
            _pad.Close();
            RestoreCursor(player);
            Finish();
            Closed?.Invoke(closedIndex);
        }
    }

    /// <summary>Shows the finished sign, or puts the signs away when nothing is drawn.</summary>
    public void ShowSign()
    {
        PlayerControllerB player = _player;
        if (!_open || player == null) return;

        // Nothing drawn isn't a sign.
        if (Log.PointCount == 0)
        {
            // The last clear may still be being withheld.
            if (DrawSync.Hold) DrawSync.SendLog(player);

            // Leaving the emote running would reopen this panel within the frame.
            EmoteControl.StopLocal(player);
            Close();
            return;
        }

        // A sign with points starts emote 1010, and the panel closes only when that start
        // succeeds; otherwise it stays open on the drawing.
        if (EmoteControl.TryStart(player, 1010)) Close();
    }

    /// <summary>
    /// Stops the emote before closing; Close alone would leave it running.
    /// </summary>
    public void PutAway()
    {
        PlayerControllerB player = _player;
        if (!_open || player == null) return;

        EmoteControl.StopLocal(player);
        Close();
    }

    /// <summary>Backs out of the colour picker, if that's what's open.</summary>
    public bool CancelPick() => _tools.CancelPick();

    /// <summary>Closes the saved designs, if that's what's open - the rest of the panel stays where the drawing is.</summary>
    public bool CloseGallery()
    {
        // The return value tells OnAwayKey whether this press was used up.
        if (!_gallery.IsOpen) return false;
        _gallery.Close();
        return true;
    }

    /// <summary>
    /// Type, Text and Gallery modes have fixed hints, while Pick and Draw add the player's own show
    /// and away bindings for the keyboard (device 0) or the pad (device 1), leaving out any binding
    /// that comes back empty. For example, with the pad's away binding shown as X, the pick hint
    /// reads "[A] Pick a colour  [X] Cancel".
    /// </summary>
    private static string GetHint(HintMode mode, bool pad)
    {
        if (mode == HintMode.Type) return TypeHint;
        if (mode == HintMode.Text) return TextHint;
        if (mode == HintMode.Gallery) return GalleryHint;

        int device = pad ? 1 : 0;
        string show = InputHandlers.GetKey(InputHandlers.Inputs.SignShow, device);
        string away = InputHandlers.GetKey(InputHandlers.Inputs.SignAway, device);

        if (mode == HintMode.Pick)
        {
            if (!pad) return away.Length > 0 ? string.Format(PickHint, away) : MousePickHint;
            return away.Length > 0 ? "[A] Pick a colour  [" + away + "] Cancel" : PadPickHint;
        }

        // The device's base line, then "  [key] Show" and "  [key] Put away" for each bound key.
        string hint = pad ? PadDrawHint : KeyDrawHint;
        if (show.Length > 0) hint += "  [" + show + "] Show";
        if (away.Length > 0) hint += "  [" + away + "] Put away";
        return hint;
    }

    /// <summary>
    /// Finds the prefab's named children and wires the buttons; a missing child makes Find return
    /// null and the next GetComponent throw, which Create catches and turns into no panel.
    /// </summary>
    private void Bind(TMP_FontAsset font)
    {
        _content = transform.Find("Content").GetComponent<RectTransform>();

        Transform view = _content.Find("View");
        _viewRect = view.GetComponent<RectTransform>();
        _view = view.GetComponent<RawImage>();

        _clear = new Choice(_content, ClearText, ClearText);
        _counter = _content.Find("Counter").GetComponent<TMP_Text>();
        _hint = _content.Find("Hint").GetComponent<TMP_Text>();
        _inkRect = _content.Find("InkBar").GetComponent<RectTransform>();
        _inkFill = _content.Find("InkBar/Fill").GetComponent<RectTransform>();
        _padCursor = transform.Find("PadCursor").GetComponent<RectTransform>();

        _tools = new PanelTools(_pen);
        _tools.Bind(_content);
        _gallery = new GalleryTools(_pen, LoadSlot);
        _gallery.Bind(_content);

        // The root canvas is the one used to map screen points and to size the layout, even when
        // the panel sits in a nested canvas.
        _canvas = GetComponent<Canvas>().rootCanvas;
        _canvasRect = (RectTransform)_canvas.transform;

        _content.Find("Undo").GetComponent<Button>().onClick.AddListener(UndoStroke);
        _content.Find("Redo").GetComponent<Button>().onClick.AddListener(RedoStroke);
        _clear.Button.onClick.AddListener(OnClear);
        _content.Find("Show").GetComponent<Button>().onClick.AddListener(ShowSign);
        _content.Find("PutAway").GetComponent<Button>().onClick.AddListener(PutAway);

        // A given font replaces the font on every TextMeshPro text under the panel, inactive ones
        // included.
        if (font != null)
            foreach (TextMeshProUGUI text in GetComponentsInChildren<TextMeshProUGUI>(true))
                text.font = font;
    }

    /// <summary>
    /// Scales the content uniformly to fit within the height and width shares. For a 1920x1080
    /// canvas and 1000x800 content, the height gives 1080*0.9/800 = 1.215 and the width gives
    /// 1920*0.96/1000 = 1.8432, so the scale is 1.215.
    /// </summary>
    private void ApplyLayout()
    {
        Rect canvas = _canvasRect.rect;
        // A zero-sized canvas records nothing, so Update retries; _laidOut is set before the
        // content check, so zero-sized content is not retried until the canvas size changes.
        if (canvas.width <= 0f || canvas.height <= 0f) return;

        _laidOut = canvas.size;

        // Sized as a whole, never once per axis - two ratios would just distort it.
        Rect size = _content.rect;
        if (size.width <= 0f || size.height <= 0f) return;
        float scale = Mathf.Min(canvas.height * HeightShare / size.height,
            canvas.width * WidthShare / size.width);
        _content.localScale = new Vector3(scale, scale, 1f);
    }

    /// <summary>
    /// Per-opening reset: -1 in _shownCount forces the counter to redraw on the next Update, and 0
    /// in _nextFlush makes the first Update flush if anything is pending.
    /// </summary>
    private void ResetState()
    {
        _pen.End();
        _pen.ClearRedo();
        _clear.Reset();
        _shownCount = -1;
        _nextFlush = 0f;
        _undoKey = null;
        _redoKey = null;

        _tools.Reset();
        _gallery.Close();
        _hintMode = HintMode.Draw;
        // The hint text is written here along with its mode and device, so UpdateHint rewrites it
        // only on a change.
        _hintPad = _pad.Hint;
        _hint.text = GetHint(_hintMode, _hintPad);
        // The pad cursor starts hidden and the tools start in mouse mode; UpdateCursor later
        // switches both together.
        _padCursor.gameObject.SetActive(false);
        _tools.SetPad(false);
    }

    private static void HideHud()
    {
        HUDManager hud = HUDManager.Instance;
        hud.PingHUDElement(hud.Inventory, 0f, 0f, 0f);
        hud.PingHUDElement(hud.PlayerInfo, 0f, 0f, 0f);
        hud.PingHUDElement(hud.Chat, 0f, 0f, 0f);
        hud.PingHUDElement(hud.Tooltips, 0f, 0f, 0f);
        hud.ClearControlTips();
    }

    private static void ShowHud(PlayerControllerB player)
    {
        HUDManager hud = HUDManager.Instance;
        hud.PingHUDElement(hud.Inventory, 0f, 0.5f, 0.5f);
        hud.PingHUDElement(hud.PlayerInfo, 0f, 1f, 1f);
        hud.PingHUDElement(hud.Chat, 0f, 1f, 1f);
        hud.PingHUDElement(hud.Tooltips, 0f, 1f, 1f);

        // The tips name what's held.
        if (player != null && player.isHoldingObject && player.currentlyHeldObjectServer != null)
            player.currentlyHeldObjectServer.SetControlTipsForItem();
        else
            hud.ClearControlTips();
    }

    private static void SetCursor()
    {
        // Resets the HUD's cursor sprite, then confines and shows the system cursor for drawing.
        HUDManager.Instance.SetMouseCursorSprite(null, default);
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = true;
    }

    /// <summary>
    /// With the quick menu open, the cursor is left as it is; otherwise it goes back to locked and
    /// hidden.
    /// </summary>
    private static void RestoreCursor(PlayerControllerB player)
    {
        if (player != null && player.quickMenuManager.isMenuOpen) return;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>
    /// Unscaled time of the next timed flush; each Flush pushes it forward by FlushInterval,
    /// whatever triggered it.
    /// </summary>
    private float _nextFlush;

    /// <summary>
    /// Flushes and ends the stroke in every case; the gallery, the clear button and the
    /// deactivation are skipped when Close came from OnDisable.
    /// </summary>
    private void Finish()
    {
        Flush();
        _pen.End();

        if (_disabling) return;
        _gallery.Close();
        _clear.Reset();
        gameObject.SetActive(false);
    }

    private bool _disabling;

    /// <summary>
    /// With ShowWhileDrawing off and messages pending, DrawSync.Hold is set before DrawSync.Flush
    /// runs.
    /// </summary>
    private void Flush()
    {
        _nextFlush = Time.unscaledTime + Constants.Sync.FlushInterval;
        if (!ConfigManager.ShowWhileDrawing.Value && DrawSync.Pending.Count > 0)
            DrawSync.Hold = true;
        DrawSync.Flush();
    }

    /// <summary>
    /// A stroke redraws from its first new point with false; LoadSlot and OnClear pass true and 0
    /// instead.
    /// </summary>
    private void OnApplied(int firstNew)
    {
        SignCanvases.OnApplied(_index, false, firstNew);
    }

    /// <summary>
    /// If something activates the object while the panel is closed, it is turned off again at once.
    /// </summary>
    private void OnEnable()
    {
        if (!_open) gameObject.SetActive(false);
    }

    /// <summary>
    /// _disabling keeps Finish from touching the gallery, the clear button or the active state
    /// while the object is already being disabled; the finally block resets it even if Close
    /// throws.
    /// </summary>
    private void OnDisable()
    {
        _disabling = true;
        try
        {
            Close();
        }
        finally
        {
            _disabling = false;
        }
    }

    private int _closedFrame = -1;

    /// <summary>
    /// Gallery and tools are null-checked because Create destroys the panel when Bind fails,
    /// possibly before they were built; _pad is set by its field initializer.
    /// </summary>
    private void OnDestroy()
    {
        if (Current == this) Current = null;
        _pad.Destroy();
        _gallery?.Destroy();
        _tools?.Destroy();
    }

    /// <summary>
    /// Point count last written to the counter; -1 forces a write.
    /// </summary>
    private int _shownCount = -1;
    private readonly PadMouse _pad = new();

    /// <summary>
    /// Each frame runs the close check, cursor, layout, keyboard, pad poll and buttons, mouse, pad
    /// cursor, gallery, hint, clear button and counter, then a timed flush.
    /// </summary>
    private void Update()
    {
        if (!_open) return;

        if (ShouldClose())
        {
            Close();
            return;
        }

        Cursor.lockState = CursorLockMode.Confined; // something auto-captured it between frames
        // The pad cursor is the visible one while the pad is in use.
        Cursor.visible = !_pad.Active;

        // The layout is redone only when the canvas size differs from the one recorded at the last
        // layout.
        if (_canvasRect.rect.size != _laidOut)
            ApplyLayout();

        float now = Time.unscaledTime;

        Keyboard keyboard = Keyboard.current;
        // Shortcuts and pad buttons wait while a field is typing or the gallery is open, while
        // mouse handling still runs and makes its own gallery checks.
        if (keyboard != null && !_tools.Typing && !_gallery.IsOpen)
            UpdateKeys(keyboard);

        // The switch check below runs before UpdateCursor syncs the cursor object, so it sees a
        // device change only on the frame it happens.
        _pad.Poll();

        // An open stroke carried over a switch between pad and mouse would draw a line between the two positions.
        if (_pad.Active != _padCursor.gameObject.activeSelf)
            _pen.End();

        if (_pad.Active && !_tools.Typing && !_gallery.IsOpen)
            UpdatePad(_pad.Keys);

        UpdateMouse(_pad.Pick(Mouse.current), now);
        UpdateCursor();
        _gallery.Update(now);
        UpdateHint();
        _clear.Refresh(now);
        UpdateCounter();

        // Runs only with messages pending; release, undo, redo, clear, fill and text also flush on
        // their own.
        if (now >= _nextFlush && DrawSync.Pending.Count > 0)
            Flush();
    }

    /// <summary>
    /// Closes when the player or rig is gone, the rig is not built or is on an emote other than 10,
    /// or the player is dead, not controlled or no longer emoting.
    /// </summary>
    private bool ShouldClose()
    {
        PlayerControllerB player = _player;
        EmoteRig rig = _rig;
        return player == null || rig == null || !rig.Built || rig.Current != 10 ||
               player.isPlayerDead || !player.isPlayerControlled || !player.performingEmote;
    }

    /// <remarks>Undo lives on Ctrl+Z/Y only - modifier-free Z/Y is already the emote launch keys.</remarks>
    private void UpdateKeys(Keyboard keyboard)
    {
        // Only with Ctrl held, and not with Alt.
        if (!keyboard.ctrlKey.isPressed || keyboard.altKey.isPressed) return;

        // The layout's own letter, falling back to QWERTY.
        _undoKey ??= keyboard.FindKeyOnCurrentKeyboardLayout("z") ?? keyboard.zKey;
        _redoKey ??= keyboard.FindKeyOnCurrentKeyboardLayout("y") ?? keyboard.yKey;

        // Ctrl+Shift+Z redoes as well as Ctrl+Y, and a Z press wins if both come in the same
        // frame.
        if (_undoKey.wasPressedThisFrame)
        {
            if (keyboard.shiftKey.isPressed) RedoStroke();
            else UndoStroke();
        }
        else if (_redoKey.wasPressedThisFrame) RedoStroke();
    }

    /// <summary>Undo, redo, a size step and tool or swatch cycling from the pad.</summary>
    private void UpdatePad(PadKeys keys)
    {
        // Each flag set in the mask runs once, so one frame can apply several, in the order
        // listed.
        if (keys == PadKeys.None) return;
        if ((keys & PadKeys.Undo) != 0) UndoStroke();
        if ((keys & PadKeys.Redo) != 0) RedoStroke();
        if ((keys & PadKeys.SizeDown) != 0) _tools.StepSize(-1);
        if ((keys & PadKeys.SizeUp) != 0) _tools.StepSize(1);
        if ((keys & PadKeys.Tool) != 0) _tools.CycleTool();
        if ((keys & PadKeys.SwatchPrev) != 0) _tools.StepSwatch(-1);
        if ((keys & PadKeys.SwatchNext) != 0) _tools.StepSwatch(1);
    }

    /// <summary>The synthetic pad cursor - parented to the panel, so its local position is what's drawn.</summary>
    private void UpdateCursor()
    {
        // The cursor object and the tools' pad mode switch together, only on a change.
        bool pad = _pad.Active;
        if (pad != _padCursor.gameObject.activeSelf)
        {
            _padCursor.gameObject.SetActive(pad);
            _tools.SetPad(pad);
        }

        if (!pad) return;

        // Screen-space overlay canvases map with a null camera; other render modes use the
        // canvas's world camera.
        Camera camera = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
        // If the point cannot be mapped, the cursor keeps its previous position.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform)transform, _pad.Position, camera, out Vector2 local))
            _padCursor.localPosition = new Vector3(local.x, local.y, 0f);

        // Moved to the last sibling every frame so it draws above anything brought forward since.
        _padCursor.SetAsLastSibling();
    }

    /// <summary>
    /// Mode and device the hint text was last written for.
    /// </summary>
    private HintMode _hintMode;
    private bool _hintPad;

    /// <summary>The lines that name the current input - rewritten whenever the device or the mode changes.</summary>
    private void UpdateHint()
    {
        // An open gallery overrides the tools' mode.
        HintMode mode = _gallery.IsOpen ? HintMode.Gallery : _tools.Mode;
        bool pad = _pad.Hint;
        if (mode == _hintMode && pad == _hintPad) return;
        _hintMode = mode;
        _hintPad = pad;
        _hint.text = GetHint(mode, pad);
    }

    private void UpdateMouse(Mouse mouse, float now)
    {
        if (mouse == null) return;

        // While the gallery is open, no stroke or colour pick stays live.
        if (_gallery.IsOpen)
        {
            _pen.End();
            _tools.CancelPick();
        }

        bool picking = _tools.Picking;

        Camera camera = _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _canvas.worldCamera;
        Vector2 screen = mouse.position.ReadValue();

        bool mapped = RectTransformUtility.ScreenPointToLocalPointInRectangle(
                          _viewRect, screen, camera, out Vector2 local);
        // mapped means the screen point converts into the view's plane; within also needs it to
        // fall inside the view's rect.
        bool within = mapped && _viewRect.rect.Contains(local);

        // The tools see the pointer every frame, even outside the view, but the brush ring shows
        // only inside it with the gallery closed.
        _tools.Update(mouse, camera, within, local, _index);
        _tools.SetRing(within && !_gallery.IsOpen, local);

        // None while the colour picker owns the mouse, or the gallery is open.
        if (picking || !mapped || _gallery.IsOpen) return;

        // Only a press inside the view starts a stroke; moves and the release are followed anywhere.
        Vector2 cell = _tools.GetPixel(local);

        if (within && mouse.leftButton.wasPressedThisFrame)
            PressStroke(now, cell.x, cell.y);
        // Text and fill act on the press alone, so only an open stroke is followed further.
        if (!_pen.Down) return;

        // A press and a release in the same frame run Press and then Release at the same cell.
        if (mouse.leftButton.isPressed)
            MoveStroke(now, cell.x, cell.y);
        else
            ReleaseStroke(cell.x, cell.y);
    }

    /// <summary>Reads a saved design from a slot onto the sign.</summary>
    private bool LoadSlot(int slot)
    {
        // The open stroke ends before the read overwrites the log; on any status other than Ok it
        // returns false and the redo history is kept.
        _pen.End();
        if (DrawingFiles.Read(slot, Log, _pen) != DrawingFiles.Status.Ok) return false;
        _pen.ClearRedo();

        // The whole sign redraws from point 0; then sending is held with ShowWhileDrawing off, or
        // the full log is sent at once.
        SignCanvases.OnApplied(_index, true, 0);

        _tools.Reset();

        if (!ConfigManager.ShowWhileDrawing.Value) DrawSync.Hold = true;
        else if (_player != null) DrawSync.SendLog(_player);
        return true;
    }

    private void PressFill(float x, float y)
    {
        if (!SignCanvases.CanFill(_index, x, y, _pen.Color)) return; // a flood over pixels already that colour would spend a message and be undone

        // Only after the pen accepts the fill is the sign redrawn from its first new point and
        // flushed.
        if (!_pen.Fill(Log, DrawSync.Pending, x, y, out int firstNew)) return;

        OnApplied(firstNew);
        Flush();
    }

    private void PressText(float x, float y)
    {
        string text = _tools.Text;
        // An empty field places nothing, and the field is cleared only after the pen accepts the
        // text.
        if (text.Length == 0) return;

        if (!_pen.Text(Log, DrawSync.Pending, text, x, y, out int firstNew)) return;

        _tools.ClearText();
        OnApplied(firstNew);
        Flush();
    }

    /// <summary>
    /// Text and fill act on the press alone; other tools start a stroke and redraw from its first
    /// point when the pen reports a change.
    /// </summary>
    private void PressStroke(float now, float x, float y)
    {
        if (_pen.Tool == PenTool.Text) PressText(x, y);
        else if (_pen.Tool == PenTool.Fill) PressFill(x, y);
        else if (_pen.Press(Log, DrawSync.Pending, now, x, y, out int firstNew)) OnApplied(firstNew);
    }

    private void MoveStroke(float now, float x, float y)
    {
        // Only a move that wrote something redraws the sign.
        if (_pen.Move(Log, DrawSync.Pending, now, x, y, out int firstNew)) OnApplied(firstNew);
    }

    private void ReleaseStroke(float x, float y)
    {
        if (_pen.Release(Log, DrawSync.Pending, x, y, out int firstNew)) OnApplied(firstNew);

        Flush(); // at least once per stroke - a fast drag inside the interval would otherwise batch several together
    }

    private void UndoStroke()
    {
        if (!_pen.Undo(Log, DrawSync.Pending)) return; // nothing of yours left to take back

        // An undo is reported to SignCanvases by index alone, with no first point.
        SignCanvases.OnLocalUndo(_index);
        Flush();
    }

    private void RedoStroke()
    {
        if (!_pen.Redo(Log, DrawSync.Pending, out int firstNew)) return; // nothing undone, or a new stroke already took the place

        OnApplied(firstNew);
        Flush();
    }

    /// <summary>
    /// The click counts only if the clear button's Press accepts it at this time and the pen's
    /// Clear then succeeds; the sign is then redrawn from point 0.
    /// </summary>
    private void OnClear()
    {
        if (!_clear.Press(Time.unscaledTime, true)) return;
        if (!_pen.Clear(Log, DrawSync.Pending)) return;

        // Released before the flush, though Flush sets it again when ShowWhileDrawing is off and
        // messages are pending.
        DrawSync.Hold = false;

        SignCanvases.OnApplied(_index, true, 0);
        Flush();
    }

    /// <summary>
    /// Rewritten only when the count changes. If MaxPoints were 1000, 250 points would show
    /// "250/1000" with a bar a quarter of the ink bar's width, and 1000 or more would show "full"
    /// with the bar filled.
    /// </summary>
    private void UpdateCounter()
    {
        int count = Log.PointCount;
        if (count == _shownCount) return;
        _shownCount = count;

        _counter.text = count >= Constants.Draw.MaxPoints ? FullText : $"{count}/{Constants.Draw.MaxPoints}";

        float share = Mathf.Clamp01(count / (float)Constants.Draw.MaxPoints);
        _inkFill.sizeDelta = new Vector2(share * _inkRect.rect.width, 0f);
    }
}
