// Stand-in for Unity Input System's InputSystem class.
//
// HOST-SIDE API (example, tests, the engine's frame loop):
//   Devices: a Keyboard, a Mouse and a Gamepad exist from the start (in that order), each current.
//     InputSystem.AddDevice<Gamepad>() / RemoveDevice(Gamepad.current) to plug or unplug one.
//   Setting a control between frames (one way, two spellings):
//     InputSystem.Set("<Keyboard>/v", 1f);              key/button down (0f = up); triggers 0..1
//     InputSystem.Set("<Gamepad>/leftStick", 0.5f, 0f);  a 2D control: x, y
//     InputSystem.Set("<Gamepad>/dpad/left", 1f);
//     InputSystem.Set("<Mouse>/position", 960f, 540f);  also adds the move to <Mouse>/delta, as a
//                                                         real mouse does (Set of a Pointer's position)
//     InputSystem.Set("<Mouse>/scroll", 0f, 120f);      scroll and delta last one frame: zero again
//                                                         at the following update unless set again
//     or, typed: InputState.Change(Keyboard.current[Key.V], 1f); InputState.Change(Mouse.current.position, v);
//   Paths: "<Layout>/control" (first device of that layout; a Mouse also matches <Pointer>),
//     "/DeviceName/control", or "*/control"; control names are Unity's: "3", "v", "leftCtrl",
//     "enter", "space", "shift"/"ctrl"/"alt" (either side), "leftButton", "rightButton",
//     "position", "delta", "scroll", "scroll/y", "leftStick", "rightStick", "buttonSouth"…,
//     "leftStick/right" (a button made from the stick), "leftShoulder", "leftTrigger", "dpad/left".
//     InputSystem.FindControl(path) gives the control itself (null if none); control.path is
//     Unity's "/Keyboard/v" form.
//   InputSystem.Update(): once a frame, called by UnityEngine.Frames.Run. Every change since the
//     last update becomes this frame's wasPressedThisFrame (a press and a
//     release between two updates cancel out), the device written to becomes current, enabled
//     actions run (see Actions.cs), then onAfterUpdate. Writes made during the update (e.g. by
//     onAfterUpdate) read back at once and count as presses at the next update.
//   InputSystem.Reset(): between tests: fresh default devices, onAfterUpdate cleared, actions in
//     progress back to waiting (they stay enabled), the game's asset disabled and replaced by an
//     empty one.
//   The game's actions: InputSystem.actions.AddActionMap("Movement").AddAction("Jump",
//     InputActionType.Button, "<Keyboard>/space").Enable(); found with InputSystem.actions.FindAction.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem;

public static class InputSystem
{
    private static readonly List<InputDevice> s_Devices = new();
    internal static readonly List<InputAction> s_EnabledActions = new();
    internal static int s_UpdateCount;
    internal static long s_WriteCount;
    private static long s_WriteCountAtUpdate;
    private static Dictionary<string, InputDevice> s_Templates;

    static InputSystem()
    {
        AddDefaultDevices();
    }

    public static ReadOnlyArray<InputDevice> devices => new(s_Devices);

    /// <summary>The project-wide actions (the game's own: "Jump", "Emote1", …).</summary>
    public static InputActionAsset actions { get; set; } = ScriptableObject.CreateInstance<InputActionAsset>();

    public static event Action onAfterUpdate;

    public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
    {
        var device = (TDevice)Activator.CreateInstance(typeof(TDevice));
        device.name = UniqueName(name ?? device.layout);
        device.added = true;
        device.enabled = true;
        s_Devices.Add(device);
        device.MakeCurrent();
        return device;
    }

    /// <summary>Removed devices stop being current; actions driven by them cancel at the next update.</summary>
    public static void RemoveDevice(InputDevice device)
    {
        if (!device.added)
        {
            return;
        }
        s_Devices.Remove(device);
        device.added = false;
        device.Removed();
    }

    public static void EnableDevice(InputDevice device) => device.enabled = true;

    /// <summary>A disabled device keeps its controls but no longer becomes current.</summary>
    public static void DisableDevice(InputDevice device) => device.enabled = false;

    /// <summary>The first control matching the path ("&lt;Keyboard&gt;/v", "/Mouse/position"), or null.</summary>
    public static InputControl FindControl(string path)
    {
        var found = new List<InputControl>();
        Match(path, found);
        return found.Count > 0 ? found[0] : null;
    }

    /// <summary>Host: sets a control by path: x for a button or axis, (x, y) for a 2D control.</summary>
    public static void Set(string path, float x, float y = 0f)
    {
        switch (FindControl(path))
        {
            case InputControl<float> axis:
                axis.Write(x);
                break;
            case InputControl<Vector2> vector:
                var value = new Vector2(x, y);
                // A real mouse reports its move as delta too (summed if moved twice before an update).
                if (vector.device is Pointer pointer && vector == pointer.position)
                {
                    Vector2 before = pointer.delta.m_Written ? pointer.delta.ReadValue() : Vector2.zero;
                    pointer.delta.Write(before + value - pointer.position.ReadValue());
                }
                vector.Write(value);
                break;
            default:
                throw new ArgumentException($"no input control at '{path}'");
        }
    }

    public static void Update()
    {
        s_UpdateCount++;
        var written = new List<InputDevice>();
        foreach (InputDevice device in s_Devices.ToArray())
        {
            foreach (InputControl control in device.m_Controls)
            {
                control.ResetIfIdle();
            }
            foreach (InputControl control in device.m_Controls)
            {
                control.Commit();
            }
            if (device.m_LastWrite > s_WriteCountAtUpdate && device.enabled)
            {
                written.Add(device);
            }
        }
        s_WriteCountAtUpdate = s_WriteCount;
        // The device that had input last is current: the host's writes between frames come after
        // those made during the last update.
        written.Sort((a, b) => a.m_LastWrite.CompareTo(b.m_LastWrite));
        written.ForEach(d => d.MakeCurrent());

        foreach (InputAction action in s_EnabledActions.ToArray())
        {
            if (action.enabled)
            {
                action.Process();
            }
        }

        if (onAfterUpdate == null)
        {
            return;
        }
        foreach (Action handler in onAfterUpdate.GetInvocationList())
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public static void Reset()
    {
        foreach (InputDevice device in s_Devices.ToArray())
        {
            RemoveDevice(device);
        }
        AddDefaultDevices();
        onAfterUpdate = null;
        foreach (InputAction action in s_EnabledActions.ToArray())
        {
            action.ResetPhase();
        }
        actions?.Disable();
        actions = ScriptableObject.CreateInstance<InputActionAsset>();
    }

    private static void AddDefaultDevices()
    {
        AddDevice<Keyboard>();
        AddDevice<Mouse>();
        AddDevice<Gamepad>();
    }

    private static string UniqueName(string name)
    {
        string unique = name;
        for (int i = 1; s_Devices.Exists(d => d.name == unique); i++)
        {
            unique = name + i;
        }
        return unique;
    }

    // Adds the controls of added devices that the path names.
    internal static void Match(string path, List<InputControl> found)
    {
        if (!Split(path, out string layout, out string deviceName, out string rest))
        {
            return;
        }
        foreach (InputDevice device in s_Devices)
        {
            bool fits = layout != null
                ? layout == "*" || device.IsLayout(layout)
                : string.Equals(device.name, deviceName, StringComparison.OrdinalIgnoreCase);
            InputControl control = fits ? device.TryGetChildControl(rest) : null;
            if (control != null)
            {
                found.Add(control);
            }
        }
    }

    // The display name from the layout alone, so a binding shows even with no such device.
    internal static string DisplayName(string path)
    {
        if (!Split(path, out string layout, out string deviceName, out string rest))
        {
            return "";
        }
        InputControl control = null;
        if (layout != null)
        {
            s_Templates ??= new Dictionary<string, InputDevice>
            {
                ["Keyboard"] = new Keyboard(), ["Mouse"] = new Mouse(), ["Gamepad"] = new Gamepad(),
            };
            foreach (InputDevice template in s_Templates.Values)
            {
                control ??= template.IsLayout(layout) ? template.TryGetChildControl(rest) : null;
            }
        }
        else
        {
            InputDevice device = s_Devices.Find(d => string.Equals(d.name, deviceName, StringComparison.OrdinalIgnoreCase));
            control = device?.TryGetChildControl(rest);
        }
        return control?.displayName ?? rest.Substring(rest.LastIndexOf('/') + 1);
    }

    // "<Layout>/rest", "*/rest" (layout "*") or "/Device/rest".
    private static bool Split(string path, out string layout, out string deviceName, out string rest)
    {
        layout = deviceName = rest = null;
        path = path?.Trim();
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }
        if (path.StartsWith("<"))
        {
            int close = path.IndexOf('>');
            if (close < 0)
            {
                return false;
            }
            layout = path.Substring(1, close - 1);
            rest = path.Substring(close + 1).TrimStart('/');
        }
        else if (path.StartsWith("*/"))
        {
            layout = "*";
            rest = path.Substring(2);
        }
        else
        {
            string trimmed = path.TrimStart('/');
            int slash = trimmed.IndexOf('/');
            if (slash < 0)
            {
                return false;
            }
            deviceName = trimmed.Substring(0, slash);
            rest = trimmed.Substring(slash + 1);
        }
        return rest.Length > 0;
    }
}
