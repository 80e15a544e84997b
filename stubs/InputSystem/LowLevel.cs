// Stand-in for Unity Input System's low-level state API (InputState, MouseState, MouseButton,
// IInputStateTypeInfo). Writes go straight to the controls' live values;
// InputSystem.Update turns them into presses, releases and action callbacks.
using System;

namespace UnityEngine.InputSystem.LowLevel;

/// <summary>Marks a device state struct (Unity's has a FourCC format; not needed here).</summary>
public interface IInputStateTypeInfo
{
}

public enum MouseButton
{
    Left,
    Right,
}

public struct MouseState : IInputStateTypeInfo
{
    public Vector2 position;
    public Vector2 delta;
    public Vector2 scroll;
    public ushort buttons;

    public MouseState WithButton(MouseButton button, bool state = true)
    {
        int bit = 1 << (int)button;
        buttons = (ushort)(state ? buttons | bit : buttons & ~bit);
        return this;
    }
}

public static class InputState
{
    /// <summary>The input timeline in seconds (the engine's realtimeSinceStartup).</summary>
    public static double currentTime => Time.realtimeSinceStartup;

    /// <summary>Sets a control's value at once (host: 1f/0f for buttons and keys, a Vector2 for 2D controls).</summary>
    public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct
    {
        control.Write(value);
    }

    /// <summary>Sets a whole device state; only MouseState on a Mouse here.</summary>
    public static void Change<TState>(InputDevice device, TState state) where TState : struct, IInputStateTypeInfo
    {
        if (device is Mouse mouse && state is MouseState mouseState)
        {
            mouse.WriteState(mouseState);
            return;
        }
        throw new NotSupportedException($"no {typeof(TState).Name} state for {device}");
    }
}
