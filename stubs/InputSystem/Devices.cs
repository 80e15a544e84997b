// Stand-in for Unity Input System's devices: InputDevice, Pointer, Mouse, Keyboard, Gamepad and the
// Key enum. Control names and paths are Unity's ("<Keyboard>/leftCtrl",
// "<Keyboard>/3", "<Mouse>/leftButton", "<Gamepad>/dpad/left").
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem;

public class InputDevice : InputControl
{
    internal readonly List<InputControl> m_Controls = new();
    private readonly Dictionary<string, InputControl> m_ByPath = new(StringComparer.OrdinalIgnoreCase);
    // When it was last written to (InputSystem.s_WriteCount); a device written since the last
    // update becomes current there, the latest written last.
    internal long m_LastWrite;

    public InputDevice()
    {
        device = this;
        name = layout;
        displayName = layout;
    }

    /// <summary>The layout name, e.g. "Keyboard", "Mouse", "Gamepad".</summary>
    public string layout => GetType().Name;

    public bool added { get; internal set; }

    public bool enabled { get; internal set; } = true;

    public override Type valueType => typeof(byte[]);

    internal override float Magnitude(bool previous) => 0f;

    /// <summary>The control at a path below the device ("leftStick", "dpad/left"), or null.</summary>
    public InputControl TryGetChildControl(string path) =>
        m_ByPath.TryGetValue(path.Trim('/'), out InputControl control) ? control : null;

    public virtual void MakeCurrent()
    {
    }

    protected virtual void OnRemoved()
    {
    }

    internal void Removed() => OnRemoved();

    // True if the device is of the layout or derives from it ("Pointer" matches a Mouse).
    internal bool IsLayout(string name)
    {
        for (Type t = GetType(); t != typeof(InputControl); t = t.BaseType)
        {
            if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    internal T Add<T>(T control, string path, string display) where T : InputControl
    {
        int slash = path.LastIndexOf('/');
        control.name = path.Substring(slash + 1);
        control.displayName = display;
        control.device = this;
        control.m_RelativePath = path;
        m_Controls.Add(control);
        m_ByPath[path] = control;
        if (control is Vector2Control vector)
        {
            vector.AddChildren(this, path);
        }
        return control;
    }
}

public class Pointer : InputDevice
{
    public Pointer()
    {
        position = Add(new Vector2Control(), "position", "Position");
        delta = Add(new DeltaControl(), "delta", "Delta");
    }

    public Vector2Control position { get; }
    public DeltaControl delta { get; }

}

public class Mouse : Pointer
{
    public Mouse()
    {
        scroll = Add(new DeltaControl(), "scroll", "Scroll");
        // Unity's Mouse layout uses "Left Button" and "Right Button" as display names, with "LMB"
        // and "RMB" only as short display names.
        leftButton = Add(new ButtonControl(), "leftButton", "LMB");
        rightButton = Add(new ButtonControl(), "rightButton", "RMB");
    }

    public static Mouse current { get; private set; }

    public DeltaControl scroll { get; }
    public ButtonControl leftButton { get; }
    public ButtonControl rightButton { get; }

    /// <summary>Moves the cursor: the position changes at once, with no delta.</summary>
    public void WarpCursorPosition(Vector2 position) => this.position.Write(position);

    public override void MakeCurrent() => current = this;

    protected override void OnRemoved()
    {
        if (current == this)
        {
            current = null;
        }
    }

    internal MouseState ReadState()
    {
        var state = new MouseState
        {
            position = position.ReadValue(),
            delta = delta.ReadValue(),
            scroll = scroll.ReadValue(),
        };
        state = state.WithButton(MouseButton.Left, leftButton.isPressed);
        return state.WithButton(MouseButton.Right, rightButton.isPressed);
    }

    // Writes only what differs, so an unchanged delta still resets at the next update.
    internal void WriteState(MouseState state)
    {
        WriteIfChanged(position, state.position);
        WriteIfChanged(delta, state.delta);
        WriteIfChanged(scroll, state.scroll);
        WriteIfChanged(leftButton, Bit(state, MouseButton.Left));
        WriteIfChanged(rightButton, Bit(state, MouseButton.Right));
    }

    private static float Bit(MouseState state, MouseButton button) => (state.buttons & (1 << (int)button)) != 0 ? 1f : 0f;

    private static void WriteIfChanged<T>(InputControl<T> control, T value) where T : struct
    {
        if (!EqualityComparer<T>.Default.Equals(control.ReadValue(), value))
        {
            control.Write(value);
        }
    }
}

public class Keyboard : InputDevice
{
    private readonly KeyControl[] m_Keys;
    private readonly List<KeyControl> m_AllKeys = new();

    public Keyboard()
    {
        var values = (Key[])Enum.GetValues(typeof(Key));
        m_Keys = new KeyControl[(int)values[^1] + 1];
        foreach (Key key in values)
        {
            if (key == Key.None || m_Keys[(int)key] != null)
            {
                continue;
            }
            string control = ControlName(key);
            KeyControl k = Add(new KeyControl(), control, DisplayName(control));
            m_Keys[(int)key] = k;
            m_AllKeys.Add(k);
        }
        anyKey = Add(new AnyKeyControl(), "anyKey", "Any Key");
        shiftKey = Add(new EitherKeyControl(this[Key.LeftShift], this[Key.RightShift]), "shift", "Shift");
        ctrlKey = Add(new EitherKeyControl(this[Key.LeftCtrl], this[Key.RightCtrl]), "ctrl", "Control");
        altKey = Add(new EitherKeyControl(this[Key.LeftAlt], this[Key.RightAlt]), "alt", "Alt");
    }

    public static Keyboard current { get; private set; }

    /// <summary>
    /// Key.None gives null here, while Unity throws ArgumentOutOfRangeException for it.
    /// </summary>
    public KeyControl this[Key key] => m_Keys[(int)key];

    public ReadOnlyArray<KeyControl> allKeys => new(m_AllKeys);

    public AnyKeyControl anyKey { get; }
    public ButtonControl shiftKey { get; }
    public ButtonControl ctrlKey { get; }
    public ButtonControl altKey { get; }

    public KeyControl yKey => this[Key.Y];
    public KeyControl zKey => this[Key.Z];

    /// <summary>The key whose display name is the given text ("z"), case aside; null if none.</summary>
    public KeyControl FindKeyOnCurrentKeyboardLayout(string displayName)
    {
        foreach (KeyControl key in m_AllKeys)
        {
            if (string.Equals(key.displayName, displayName, StringComparison.OrdinalIgnoreCase))
            {
                return key;
            }
        }
        return null;
    }

    public override void MakeCurrent() => current = this;

    protected override void OnRemoved()
    {
        if (current == this)
        {
            current = null;
        }
    }

    // Unity's control names: "3" for Digit3, else the enum name in camel case.
    private static string ControlName(Key key)
    {
        string s = key.ToString();
        if (s.StartsWith("Digit"))
        {
            return s.Substring(5);
        }
        return char.ToLowerInvariant(s[0]) + s.Substring(1);
    }

    private static readonly Dictionary<string, string> s_Symbols = new()
    {
        ["backquote"] = "`", ["quote"] = "'", ["semicolon"] = ";", ["comma"] = ",", ["period"] = ".",
        ["slash"] = "/", ["backslash"] = "\\", ["leftBracket"] = "[", ["rightBracket"] = "]",
        ["minus"] = "-", ["equals"] = "=",
    };

    // What a US layout shows: "V", "3", "/", "Left Ctrl", "Page Up", "F1".
    private static string DisplayName(string control)
    {
        if (s_Symbols.TryGetValue(control, out string symbol))
        {
            return symbol;
        }
        var sb = new StringBuilder();
        for (int i = 0; i < control.Length; i++)
        {
            char c = control[i];
            bool wordStart = i > 0 && char.IsUpper(c) && !char.IsUpper(control[i - 1]);
            if (wordStart)
            {
                sb.Append(' ');
            }
            sb.Append(i == 0 || wordStart ? char.ToUpperInvariant(c) : c);
        }
        return sb.ToString();
    }
}

public class Gamepad : InputDevice
{
    public Gamepad()
    {
        leftStick = Add(new StickControl(), "leftStick", "Left Stick");
        rightStick = Add(new StickControl(), "rightStick", "Right Stick");
        dpad = Add(new DpadControl(), "dpad", "D-Pad");
        // Unity's generic Gamepad layout calls these "Button South" and so on, with "A", "B", "X"
        // and "Y" only as short display names.
        buttonSouth = Add(new ButtonControl(), "buttonSouth", "A");
        buttonEast = Add(new ButtonControl(), "buttonEast", "B");
        buttonWest = Add(new ButtonControl(), "buttonWest", "X");
        buttonNorth = Add(new ButtonControl(), "buttonNorth", "Y");
        leftShoulder = Add(new ButtonControl(), "leftShoulder", "LB");
        rightShoulder = Add(new ButtonControl(), "rightShoulder", "RB");
        leftTrigger = Add(new ButtonControl(), "leftTrigger", "LT");
        rightTrigger = Add(new ButtonControl(), "rightTrigger", "RT");
    }

    public static Gamepad current { get; private set; }

    public StickControl leftStick { get; }
    public StickControl rightStick { get; }
    public DpadControl dpad { get; }
    public ButtonControl buttonSouth { get; }
    public ButtonControl buttonEast { get; }
    public ButtonControl buttonWest { get; }
    public ButtonControl buttonNorth { get; }
    public ButtonControl leftShoulder { get; }
    public ButtonControl rightShoulder { get; }
    public ButtonControl leftTrigger { get; }
    public ButtonControl rightTrigger { get; }

    public override void MakeCurrent() => current = this;

    protected override void OnRemoved()
    {
        if (current == this)
        {
            current = null;
        }
    }
}

// Unity's Key enum, common keys only (the example parses them by name).
public enum Key
{
    None,
    Space,
    Enter,
    Tab,
    Backquote,
    Quote,
    Semicolon,
    Comma,
    Period,
    Slash,
    Backslash,
    LeftBracket,
    RightBracket,
    Minus,
    Equals,
    A,
    B,
    C,
    D,
    E,
    F,
    G,
    H,
    I,
    J,
    K,
    L,
    M,
    N,
    O,
    P,
    Q,
    R,
    S,
    T,
    U,
    V,
    W,
    X,
    Y,
    Z,
    Digit1,
    Digit2,
    Digit3,
    Digit4,
    Digit5,
    Digit6,
    Digit7,
    Digit8,
    Digit9,
    Digit0,
    LeftShift,
    RightShift,
    LeftAlt,
    RightAlt,
    LeftCtrl,
    RightCtrl,
    /// <summary>
    /// From here on the numbers differ from Unity's, whose enum also has LeftMeta, RightMeta and
    /// ContextMenu before Escape.
    /// </summary>
    Escape,
    LeftArrow,
    RightArrow,
    UpArrow,
    DownArrow,
    Backspace,
    PageDown,
    PageUp,
    Home,
    End,
    Insert,
    Delete,
    F1,
    F2,
    F3,
    F4,
    F5,
    F6,
    F7,
    F8,
    F9,
    F10,
    F11,
    F12,
}
