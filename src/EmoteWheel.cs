/*
 * Drives a radial emote picker built from a prefab. Create instantiates it hidden. Open checks
 * that the local player is free to use it, loads the labels and the enabled-emote layout, and
 * takes the quick menu flag and the cursor. Update recomputes the hovered slot from mouse or stick
 * each frame and redraws. Release turns the final choice into a WheelMath action that starts,
 * stops or plays an emote. The quick menu's isMenuOpen flag is shared state: Open sets it, Close
 * clears it, and CheckMenu closes the wheel once it is cleared elsewhere or the player dies.
 */
using System;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MuchBetterEmotes
{
    internal sealed class EmoteWheel : MonoBehaviour
    {
        /// <summary>
        /// Set by Create and cleared by OnDestroy only while it still points at this instance, so
        /// destroying an older wheel cannot null out a newer one.
        /// </summary>
        public static EmoteWheel Current { get; private set; }

        private const float PageDelay = 0.1f;
        private const float ArrowSpeed = 20f;
        /// <summary>
        /// Minimum pointer distance from the centre before the arrow angle updates: screen pixels
        /// for the mouse, stick units for the stick; inside it the arrow keeps its last direction.
        /// </summary>
        private const float MouseOffset = 3.3f;
        private const float StickOffset = 0.033f;
        private const string StopText = "Stop";
        private static bool StopOutside => ConfigManager.StopOutside.Value;

        /// <summary>
        /// Label text indexed by emote id 0..13, rebuilt on every Open; entry 0 is shown when no
        /// slot is hovered.
        /// </summary>
        private readonly string[] _infos = new string[14];

        private int _pageCount = 1;
        private bool _ready;
        private bool _open;
        private bool _onStick;
        private bool _hasSlot;
        private bool _stop;
        private bool _selectionShown;
        private int _page;
        /// <summary>
        /// Sector index from WheelMath.Block, -1..6, updated only while the pointer is over a slot
        /// zone; it rotates the selection highlight.
        /// </summary>
        private int _block;
        private int _id;
        /// <summary>
        /// Frame on which Open ran; Refresh skips that frame.
        /// </summary>
        private int _openFrame;
        private float _angle;
        private float _pageTime;
        private Vector2 _mousePos;
        private Vector2 _stickPos;
        private Canvas _canvas;
        private PlayerControllerB _player;
        private QuickMenuManager _menu;
        private RectTransform _selection;
        private RectTransform _arrow;
        private Text _info;
        private Text _pageText;
        private GameObject[] _pages = Array.Empty<GameObject>();
        private Image[] _slots = Array.Empty<Image>();
        /// <summary>
        /// Sprites indexed by emote id, captured once from the prefab's slots; element 0 stays
        /// null.
        /// </summary>
        private Sprite[] _icons = Array.Empty<Sprite>();
        /// <summary>
        /// Emote ids in wheel order, eight per page.
        /// </summary>
        private int[] _layout = Array.Empty<int>();

        /// <summary>
        /// Without a loaded prefab nothing is created and Current keeps its previous value; the
        /// instance starts inactive and only Open shows it.
        /// </summary>
        public static void Create(Transform canvas)
        {
            var prefab = AssetsLoader.WheelPrefab;
            if (prefab == null) return;
            var go = Instantiate(prefab, canvas);
            go.SetActive(false);
            Current = go.AddComponent<EmoteWheel>();
        }

        public void Open()
        {
            // Ignored while already open or under VR; the checks below also refuse while the local
            // player is dead, typing, in the terminal or another menu, has interaction disabled,
            // has the drawing panel open, or is in ship build mode.
            if (_open || LCVRCompat.InVR) return;
            var player = GameNetworkManager.Instance.localPlayerController;
            if (player == null || player.isPlayerDead || player.inTerminalMenu
                || player.isTypingChat || player.inSpecialMenu || player.disableInteract
                || DrawPanel.IsOpen) return;
            var menu = player.quickMenuManager;
            if (menu.isMenuOpen) return;
            if (ShipBuildModeManager.Instance.InBuildMode) return;

            // Setup must run before LoadLayout, which writes into the slot images that Setup
            // finds.
            Setup();
            LoadInfos();
            LoadLayout();

            var onStick = StartOfRound.Instance.localPlayerUsingController;
            var mouse = Mouse.current;
            var center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            _player = player;
            _menu = menu;
            _onStick = onStick;
            // With a stick, the current mouse position is recorded so Refresh sees no change and
            // does not switch to mouse; with a mouse, the cursor is warped to the centre, so the
            // centre is recorded instead.
            _mousePos = onStick && mouse != null ? mouse.position.ReadValue() : center;
            _stickPos = ReadStick();
            // Selection state is reset so a pick from the previous opening cannot be released.
            _hasSlot = false;
            _stop = false;
            _id = 0;
            _openFrame = Time.frameCount;
            _selectionShown = false;
            _selection.gameObject.SetActive(false);
            // Only mouse users get a visible, confined cursor; stick users keep the cursor state
            // as it was.
            if (!onStick)
            {
                Cursor.lockState = CursorLockMode.Confined;
                Cursor.visible = true;
                HUDManager.Instance.SetMouseCursorSprite(null, default);
                mouse?.WarpCursorPosition(center);
            }

            // CheckMenu watches this flag each frame, and clearing it anywhere closes the wheel.
            menu.isMenuOpen = true;
            _open = true;
            gameObject.SetActive(true);
        }

        // The key went up: the emote starts or stops.
        public void Release()
        {
            // Does nothing if the menu was closed elsewhere or the player died, because CheckMenu
            // closes the wheel and returns false; Refresh then makes the pick match the pointer at
            // release.
            if (!_open || !CheckMenu()) return;
            Refresh();
            var player = _player;
            var id = _id;
            var stop = _stop;
            Close();
            if (player == null) return;
            // Example: releasing over id 5 gives Start; with stop set, it gives Stop while an
            // emote plays and None when none does.
            switch (WheelMath.GetAction(stop, id, player.performingEmote))
            {
                case WheelAction.Stop: EmoteControl.StopLocal(player); break;
                case WheelAction.Vanilla: EmoteControl.TryVanilla(player, id); break;
                case WheelAction.Start: EmoteControl.TryStart(player, id); break;
            }
        }

        public void ChangePage(int step)
        {
            // Ignored with a single page, or within PageDelay of the last change; the delay is
            // timed in unscaled seconds.
            if (!_open || _pageCount < 2 || Time.unscaledTime - _pageTime < PageDelay) return;
            _pageTime = Time.unscaledTime;
            // Adding _pageCount keeps the sum non-negative before the modulo: going back from page
            // 0 of 2 gives (0 - 1 + 2) % 2 = 1.
            _page = (_page + step + _pageCount) % _pageCount;
            ShowPage();
        }

        private void Update()
        {
            // CheckMenu runs first, so a wheel whose menu flag was cleared or whose player died
            // closes instead of updating.
            if (!_open || !CheckMenu()) return;
            Refresh();
            UpdateView();
        }

        private void OnDestroy()
        {
            if (Current == this) Current = null;
        }

        /// <summary>
        /// Restores a locked, hidden cursor whether the wheel was used with mouse or stick, and
        /// hands the quick menu flag back.
        /// </summary>
        private void Close()
        {
            _open = false;
            gameObject.SetActive(false);
            _menu.isMenuOpen = false;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        private bool CheckMenu()
        {
            if (_player != null && !_player.isPlayerDead && _menu.isMenuOpen) return true;
            Close();
            return false;
        }

        private void Setup()
        {
            // Runs once per instance, so the prefab's original slot sprites are captured below
            // before LoadLayout first overwrites them.
            if (_ready) return;
            _canvas = GetComponentInParent<Canvas>(true);
            _selection = (RectTransform)transform.Find("SelectedEmote");
            _arrow = (RectTransform)transform.Find("Graphics/SelectionArrow");
            _info = transform.Find("Graphics/EmoteInfo").GetComponent<Text>();
            _pageText = transform.Find("Graphics/PageNumber").GetComponent<Text>();
            // Pages are FunctionalContent's children in order, and slots are their children
            // flattened page by page, so slot indices run across pages in sequence.
            var content = transform.Find("FunctionalContent");
            _pages = new GameObject[content.childCount];
            var slots = new System.Collections.Generic.List<Image>();
            for (var i = 0; i < _pages.Length; i++)
            {
                var page = content.GetChild(i);
                _pages[i] = page.gameObject;
                for (var j = 0; j < page.childCount; j++)
                    slots.Add(page.GetChild(j).GetComponent<Image>());
            }
            _slots = slots.ToArray();
            _icons = new Sprite[_slots.Length + 1];
            for (var i = 0; i < _slots.Length; i++)
                _icons[i + 1] = _slots[i].sprite;
            _ready = true;
        }

        private void LoadLayout()
        {
            // Slots beyond the layout are hidden, and the rest take the icon of the id they now
            // hold.
            _layout = WheelMath.Layout(ConfigManager.Enabled);
            _pageCount = WheelMath.PageCount(_layout.Length);
            // Keeps the remembered page in range when fewer emotes are enabled than last time.
            _page = WheelMath.ClampPage(_page, _pageCount);
            for (var i = 0; i < _slots.Length; i++)
            {
                var has = i < _layout.Length;
                _slots[i].gameObject.SetActive(has);
                if (has) _slots[i].sprite = _icons[_layout[i]];
            }
            ShowPage();
        }

        private void Refresh()
        {
            // Does nothing on the frame Open ran, leaving _id at 0 and _stop false as Open set
            // them.
            if (Time.frameCount == _openFrame) return;
            var pos = _mousePos;
            var mouse = Mouse.current;
            if (mouse != null)
            {
                pos = mouse.position.ReadValue();
                // Whichever device moved last decides the mode; the stick check comes second, so
                // if both change in one frame the stick wins.
                if (pos != _mousePos) { _mousePos = pos; _onStick = false; }
            }
            var stick = ReadStick();
            if (stick != _stickPos) { _stickPos = stick; _onStick = true; }

            float dx;
            float dy;
            float offset;
            WheelZone zone;
            if (_onStick)
            {
                dx = stick.x;
                dy = stick.y;
                offset = StickOffset;
                var deadzone = ConfigManager.Deadzone.Value;
                // A stick only reaches Center or Ring: anything past the configured deadzone
                // radius counts as on the ring.
                zone = dx * dx + dy * dy > deadzone * deadzone ? WheelZone.Ring : WheelZone.Center;
            }
            else
            {
                dx = pos.x - Screen.width * 0.5f;
                dy = pos.y - Screen.height * 0.5f;
                offset = MouseOffset;
                // Mouse offsets are measured from the screen centre and compared against ring
                // radii scaled by the canvas scale factor.
                zone = WheelMath.Zone(dx, dy, _canvas.scaleFactor);
            }
            // Within the offset radius the angle is left unchanged, so the arrow keeps pointing
            // where it last did.
            if (dx * dx + dy * dy >= offset * offset)
                _angle = WheelMath.Angle(dx, dy);
            // _id stays 0 unless the zone allows a slot and that slot on the current page holds an
            // emote.
            _id = 0;
            if (WheelMath.HasSlot(zone, StopOutside))
            {
                _block = WheelMath.Block(dx, dy);
                _id = WheelMath.Pick(_layout, _block, _page);
            }
            // Stop applies only to the mouse with StopOutside set: in the centre, outside the
            // ring, or over an empty slot.
            _stop = WheelMath.Stops(zone, _onStick, StopOutside, _id);
            _hasSlot = _id != 0;
        }

        private void UpdateView()
        {
            // The selection object is toggled only when its visibility changes, not every frame.
            if (_hasSlot != _selectionShown)
            {
                _selectionShown = _hasSlot;
                _selection.gameObject.SetActive(_hasSlot);
            }
            if (_hasSlot)
                _selection.localRotation = Quaternion.Euler(0f, 0f, WheelMath.Step * _block);
            var target = Quaternion.Euler(0f, 0f, _angle - 90f);
            // Subtracting 90 makes a pointer straight up (angle 90) give zero rotation;
            // Quaternion.Lerp clamps its factor, so at frame times of 0.05 s or more the arrow
            // snaps.
            _arrow.localRotation = Quaternion.Lerp(_arrow.localRotation, target, Time.deltaTime * ArrowSpeed);
            var stopping = _stop && _player != null && _player.performingEmote;
            // The Stop text replaces the label only when releasing would really stop an emote,
            // matching GetAction's Stop case.
            var text = stopping ? StopText : _infos[_id];
            if (_info.text != text) _info.text = text;
        }

        private void ShowPage()
        {
            for (var i = 0; i < _pages.Length; i++)
                _pages[i].SetActive(i == _page);
            // Shows, for example, "< Page 2/2 >" with the arrows coloured through rich-text tags;
            // _page is zero-based.
            _pageText.text = $"<color=#fe6b02><</color> Page {_page + 1}/{_pageCount} <color=#fe6b02>></color>";
        }

        private void LoadInfos()
        {
            for (var i = 0; i < _infos.Length; i++)
                _infos[i] = EmoteDefs.Label(i) + "\n" + GetKeys(i);
        }

        private static Vector2 ReadStick()
        {
            var action = InputHandlers.Inputs.WheelStick;
            var control = action.activeControl;
            // A binding whose active control is not two-axis gives zero, since the Input System
            // rejects reading a Vector2 from a control of another value type.
            if (control != null && control is not InputControl<Vector2>) return Vector2.zero;
            return action.ReadValue<Vector2>();
        }

        private static string GetKeys(int id)
        {
            // Binding 0 serves as the keyboard key and binding 1 as the gamepad one; an id with no
            // action yields no key text.
            var action = InputHandlers.GetAction(id);
            if (action == null) return "";
            var keyboard = InputHandlers.GetKey(action, 0);
            var gamepad = InputHandlers.GetKey(action, 1).Replace("Left Stick", "LS").Replace("Right Stick", "RS");
            // Results: both keys give "[K/LS]", keyboard only "[K]", gamepad only "[LS]", and
            // neither an empty string.
            if (keyboard.Length == 0)
                return gamepad.Length != 0 ? $"[{gamepad}]" : "";
            return gamepad.Length != 0 ? $"[{keyboard}/{gamepad}]" : $"[{keyboard}]";
        }
    }
}
