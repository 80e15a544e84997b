/*
 * a gamepad-driven virtual mouse. Poll runs each frame while open: the first stick push or button
 * press creates or enables an extra Mouse device and makes it active, and real mouse or keyboard
 * use hands control back. While active, OnAfterUpdate runs after each input update, moves the
 * cursor by stick velocity and holds the left button while south is down. Poll also turns
 * shoulder, trigger, north and dpad presses into one-frame Keys. Close defers the button release
 * and device disable to OnSettle before render, and Destroy unhooks everything and removes the
 * device.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace MuchBetterEmotes
{
    // virtual mouse driven by left stick. left shoulder undo, right shoulder redo, a click, y tool
    internal sealed class PadMouse
    {
        /// <summary>
        /// speeds are scaled by Screen.height / 1080, so on a 2160-tall screen the cursor moves
        /// twice the pixels and covers the same share of the screen.
        /// </summary>
        private const float BaseHeight = 1080f;
        /// <summary>
        /// dt is capped at 0.1 s, so a 0.5 s stall moves the cursor as if only 0.1 s passed.
        /// </summary>
        private const float MaxStep = 0.1f;

        private Mouse _mouse;
        private Vector2 _pos;
        /// <summary>
        /// input time of the last after-update; 0 means the first tick after activation, which gets
        /// dt 0.
        /// </summary>
        private double _last;
        private bool _open;
        /// <summary>
        /// true while OnSettle is subscribed, so Close never subscribes it twice.
        /// </summary>
        private bool _settle;
        private bool _recent;

        public bool Active { get; private set; }
        public bool Hint => Active || _recent;
        public PadKeys Keys { get; private set; }
        public Vector2 Position => _pos;

        public void Open()
        {
            _open = true;
            Active = false;
            _recent = StartOfRound.Instance.localPlayerUsingController;
            Keys = PadKeys.None;
        }

        public void Close()
        {
            // sets the game's controller flag if the virtual mouse was in use at close.
            if (Active) StartOfRound.Instance.localPlayerUsingController = true;
            _open = false;
            Active = false;
            _recent = false;
            Keys = PadKeys.None;
            // there is nothing to settle without a device, or when a settle is already pending.
            if (_mouse == null || _settle) return;

            _settle = true;
            Application.onBeforeRender += OnSettle;
        }

        public void Destroy()
        {
            _open = false;
            Active = false;
            _recent = false;
            Keys = PadKeys.None;
            InputSystem.onAfterUpdate -= OnAfterUpdate;
            if (_settle) Application.onBeforeRender -= OnSettle;
            _settle = false;
            // the field is cleared before removal, so Pick returns the fallback from here on.
            var m = _mouse;
            _mouse = null;
            if (m != null && m.added) InputSystem.RemoveDevice(m);
        }

        private void OnSettle()
        {
            Application.onBeforeRender -= OnSettle;
            _settle = false;
            // skips if reopened before render ran, or if the device is gone or removed.
            if (_open || _mouse == null || !_mouse.added) return;

            // release while still added so the game sees the up event
            SetButton(false);
            var real = FindReal();
            // disabled, not removed, so Poll can re-enable this device instead of creating
            // another.
            InputSystem.DisableDevice(_mouse);
            // the real mouse becomes current again only if ours still is.
            if (real != null && Mouse.current == _mouse) real.MakeCurrent();
        }

        private void Create()
        {
            _mouse = InputSystem.AddDevice<Mouse>("MuchBetterEmotesPad");
            InputSystem.onAfterUpdate += OnAfterUpdate;
        }

        // game calls this instead of Mouse.current. only when we own it, and never the device itself
        public Mouse Pick(Mouse fallback)
        {
            // no device yet means the caller's mouse. Active means ours. A fallback other than
            // ours passes through. Otherwise this is the first other mouse, or null.
            if (_mouse == null) return fallback;
            if (Active) return _mouse;
            if (fallback != _mouse) return fallback;
            return FindReal();
        }

        private Mouse FindReal()
        {
            // first Mouse in the device list other than ours; null when there is none.
            for (int i = 0; i < InputSystem.devices.Count; i++)
            {
                var m = InputSystem.devices[i] as Mouse;
                if (m != null && m != _mouse) return m;
            }
            return null;
        }

        public void Poll()
        {
            // Keys are reset on every call, so each flag lasts one frame.
            Keys = PadKeys.None;
            var pad = Gamepad.current;
            if (!_open || pad == null)
            {
                if (Active) SetActive(false);
                _recent = false;
                return;
            }

            float dz = ConfigManager.Deadzone.Value;
            Vector2 ls = pad.leftStick.ReadValue();
            // with dz 0.2, the stick at (0.1, 0.1) has sqrMagnitude 0.02, below 0.04, so it
            // doesn't take control.
            bool take = ls.sqrMagnitude > dz * dz || AnyButton(pad);
            if (take)
            {
                if (_mouse == null) Create();
                else if (!_mouse.enabled) InputSystem.EnableDevice(_mouse);
                SetActive(true);
            }
            else if (Hint && RealInput())
            {
                SetActive(false);
                _recent = false;
            }

            // SetActive above has already run, so the press that activates is also reported this
            // frame.
            if (!Active) return;

            if (pad.leftShoulder.wasPressedThisFrame) Keys |= PadKeys.Undo;
            if (pad.rightShoulder.wasPressedThisFrame) Keys |= PadKeys.Redo;
            if (pad.leftTrigger.wasPressedThisFrame) Keys |= PadKeys.SizeDown;
            if (pad.rightTrigger.wasPressedThisFrame) Keys |= PadKeys.SizeUp;
            if (pad.buttonNorth.wasPressedThisFrame) Keys |= PadKeys.Tool;
            if (pad.dpad.left.wasPressedThisFrame) Keys |= PadKeys.SwatchPrev;
            if (pad.dpad.right.wasPressedThisFrame) Keys |= PadKeys.SwatchNext;
        }

        /// <summary>
        /// the presses Poll maps, plus south, east and west.
        /// </summary>
        private static bool AnyButton(Gamepad pad) =>
            pad.buttonSouth.wasPressedThisFrame || pad.buttonNorth.wasPressedThisFrame ||
            pad.buttonEast.wasPressedThisFrame || pad.buttonWest.wasPressedThisFrame ||
            pad.leftShoulder.wasPressedThisFrame || pad.rightShoulder.wasPressedThisFrame ||
            pad.leftTrigger.wasPressedThisFrame || pad.rightTrigger.wasPressedThisFrame ||
            pad.dpad.left.wasPressedThisFrame || pad.dpad.right.wasPressedThisFrame;

        // any real mouse move, click or scroll counts. keyboard too. our own device is not a real mouse
        private bool RealInput()
        {
            var kb = Keyboard.current;
            if (kb != null && kb.anyKey.wasPressedThisFrame) return true;

            for (int i = 0; i < InputSystem.devices.Count; i++)
            {
                var m = InputSystem.devices[i] as Mouse;
                if (m == null || m == _mouse) continue;
                if (m.delta.ReadValue() != Vector2.zero || m.leftButton.wasPressedThisFrame
                    || m.scroll.ReadValue() != Vector2.zero)
                    return true;
            }
            return false;
        }

        private void SetActive(bool on)
        {
            // repeated calls do nothing, so the cursor is parked only on a change.
            if (on == Active) return;
            Active = on;
            if (_mouse == null) return;

            if (on)
            {
                // park at the real cursor so there is no jump
                var real = FindReal();
                // with no real mouse, a 1920x1080 screen parks the cursor at (960, 540).
                _pos = real != null ? real.position.ReadValue()
                                    : new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                _last = 0;
                InputState.Change(_mouse.position, _pos);
            }
            else
            {
                SetButton(false);
            }
        }

        private void SetButton(bool down)
        {
            // skips when the button is already in the asked state, so no duplicate state change is
            // queued.
            if (_mouse == null || _mouse.leftButton.isPressed == down) return;
            // copies the whole state and changes only the left button, keeping position and the
            // rest.
            _mouse.CopyState<MouseState>(out var state);
            InputState.Change<MouseState>(_mouse, state.WithButton(MouseButton.Left, down));
        }

        private void OnAfterUpdate()
        {
            var pad = Gamepad.current;
            if (!Active || !_open || _mouse == null || pad == null) return;

            double now = InputState.currentTime;
            // ticks at 1.00 and 1.02 give dt 0.02; a gap of 0.3 gives 0.1.
            float dt = _last <= 0 ? 0 : Mathf.Min((float)(now - _last), MaxStep);
            _last = now;

            Vector2 ls = pad.leftStick.ReadValue();
            PadMath.Velocity(ls.x, ls.y, ConfigManager.Deadzone.Value, out float vx, out float vy);

            float k = Screen.height / BaseHeight;
            // with velocity 500, 1080 tall and dt 0.02, the cursor moves 10 pixels.
            var delta = new Vector2(vx * k * dt, vy * k * dt);
            if (delta != Vector2.zero)
            {
                // the cursor stays within 0 to width-1 and 0 to height-1.
                _pos.x = Mathf.Clamp(_pos.x + delta.x, 0, Screen.width - 1f);
                _pos.y = Mathf.Clamp(_pos.y + delta.y, 0, Screen.height - 1f);
                InputState.Change(_mouse.position, _pos);
                InputState.Change(_mouse.delta, delta);
            }

            // south held means left button held, re-applied after each update.
            SetButton(pad.buttonSouth.isPressed);
        }
    }
}
