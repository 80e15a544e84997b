// Stand-in for Unity Input System's InputControlExtensions: CopyState.
using System;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem;

public static class InputControlExtensions
{
    /// <summary>Copies the device's current state; only MouseState from a Mouse here.</summary>
    public static void CopyState<TState>(this InputDevice device, out TState state) where TState : struct, IInputStateTypeInfo
    {
        if (device is Mouse mouse && typeof(TState) == typeof(MouseState))
        {
            state = (TState)(object)mouse.ReadState();
            return;
        }
        throw new NotSupportedException($"no {typeof(TState).Name} state for {device}");
    }
}
