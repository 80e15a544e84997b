// Stand-in for Unity Input System's InputControl and InputControl<TValue>.
// A control keeps its live value (written at once by InputState.Change or the host) and the value
// it had at the last two InputSystem.Update calls, which is what "this frame" compares.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public abstract class InputControl
{
    // Update count at which the committed value last differed from the one before.
    internal int m_ChangedUpdate = -1;

    /// <summary>Name within the parent, e.g. "v", "leftStick", "left" (of dpad).</summary>
    public string name { get; internal set; }

    /// <summary>Readable name, what GetBindingDisplayString shows ("V", "Right Stick", "A").</summary>
    public string displayName { get; internal set; }

    public InputDevice device { get; internal set; }

    // Path below the device, e.g. "dpad/left"; null for the device itself.
    internal string m_RelativePath;

    /// <summary>Unity's path by device name: "/Keyboard/v", "/MuchBetterEmotesPad/position".</summary>
    public string path => m_RelativePath == null ? "/" + name : device.path + "/" + m_RelativePath;

    public abstract Type valueType { get; }

    // Actuation of the live value or of the value at the last update before this one.
    internal abstract float Magnitude(bool previous);

    internal bool changedThisUpdate => m_ChangedUpdate == InputSystem.s_UpdateCount;

    // Called by InputSystem.Update, for every control of every device, in that order.
    internal virtual void ResetIfIdle()
    {
    }

    internal virtual void Commit()
    {
    }

    public override string ToString() => $"{GetType().Name}:{path}";
}

public abstract class InputControl<TValue> : InputControl where TValue : struct
{
    internal TValue m_Value;
    // Value at the last update and at the one before (what "this frame" compares).
    internal TValue m_Committed;
    internal TValue m_Previous;
    // Written since the last update (delta controls reset to zero when not).
    internal bool m_Written;

    public override Type valueType => typeof(TValue);

    public TValue ReadValue() => Current;

    // Synthetic controls (anyKey, shiftKey, dpad, stick x/y) compute it from their parts.
    internal virtual TValue Current => m_Value;

    internal virtual void Write(TValue value)
    {
        m_Value = value;
        m_Written = true;
        device.m_LastWrite = ++InputSystem.s_WriteCount;
    }

    internal abstract float Magnitude(TValue value);

    internal override float Magnitude(bool previous) => Magnitude(previous ? m_Previous : Current);

    internal override void Commit()
    {
        m_Previous = m_Committed;
        m_Committed = Current;
        m_Written = false;
        if (!EqualityComparer<TValue>.Default.Equals(m_Committed, m_Previous))
        {
            m_ChangedUpdate = InputSystem.s_UpdateCount;
        }
    }
}
