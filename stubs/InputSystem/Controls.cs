// Stand-in for Unity Input System's control types (AxisControl, ButtonControl, KeyControl,
// AnyKeyControl, Vector2Control, DeltaControl, StickControl, DpadControl).
using System;

namespace UnityEngine.InputSystem.Controls;

public class AxisControl : InputControl<float>
{
    internal override float Magnitude(float value) => Math.Abs(value);
}

public class ButtonControl : AxisControl
{
    // Unity's default press point (InputSettings.defaultButtonPressPoint).
    internal const float PressPoint = 0.5f;

    private int m_PressedUpdate = -1;

    public bool isPressed => Current >= PressPoint;

    /// <summary>True from the update that saw the press until the next update.</summary>
    public bool wasPressedThisFrame => m_PressedUpdate == InputSystem.s_UpdateCount;

    internal override void Commit()
    {
        base.Commit();
        if (m_Committed >= PressPoint && m_Previous < PressPoint)
        {
            m_PressedUpdate = InputSystem.s_UpdateCount;
        }
    }
}

public class KeyControl : ButtonControl
{
}

/// <summary>Pressed while any key of its keyboard is pressed.</summary>
public class AnyKeyControl : ButtonControl
{
    internal override float Current
    {
        get
        {
            foreach (KeyControl key in ((Keyboard)device).allKeys)
            {
                if (key.isPressed)
                {
                    return 1f;
                }
            }
            return 0f;
        }
    }

    internal override void Write(float value) =>
        throw new InvalidOperationException("anyKey is synthetic; press a key instead");
}

// Keyboard's shiftKey/ctrlKey/altKey: pressed while either side is; a write goes to the left key.
internal sealed class EitherKeyControl : ButtonControl
{
    private readonly KeyControl m_Left;
    private readonly KeyControl m_Right;

    public EitherKeyControl(KeyControl left, KeyControl right)
    {
        m_Left = left;
        m_Right = right;
    }

    internal override float Current => Math.Max(m_Left.ReadValue(), m_Right.ReadValue());

    internal override void Write(float value) => m_Left.Write(value);
}

// One component of a Vector2Control ("<Mouse>/scroll/y"); reads and writes its parent.
internal sealed class Vector2AxisControl : AxisControl
{
    private readonly Vector2Control m_Parent;
    private readonly bool m_Y;

    public Vector2AxisControl(Vector2Control parent, bool y)
    {
        m_Parent = parent;
        m_Y = y;
    }

    internal override float Current => m_Y ? m_Parent.ReadValue().y : m_Parent.ReadValue().x;

    internal override void Write(float value)
    {
        Vector2 v = m_Parent.ReadValue();
        m_Parent.Write(m_Y ? new Vector2(v.x, value) : new Vector2(value, v.y));
    }
}

public class Vector2Control : InputControl<Vector2>
{
    public AxisControl x { get; internal set; }
    public AxisControl y { get; internal set; }

    internal override float Magnitude(Vector2 value) => value.magnitude;

    // Called by the device when it adds this control: the x and y children.
    internal virtual void AddChildren(InputDevice device, string path)
    {
        x = device.Add(new Vector2AxisControl(this, false), path + "/x", displayName + " X");
        y = device.Add(new Vector2AxisControl(this, true), path + "/y", displayName + " Y");
    }
}

/// <summary>Mouse delta and scroll: back to zero at an update unless written since the last one.</summary>
public class DeltaControl : Vector2Control
{
    internal override void ResetIfIdle()
    {
        if (!m_Written)
        {
            m_Value = Vector2.zero;
        }
    }
}

/// <summary>A stick: its value plus up/down/left/right buttons ("&lt;Gamepad&gt;/leftStick/right") made from it.</summary>
public class StickControl : Vector2Control
{
    public ButtonControl up { get; private set; }
    public ButtonControl down { get; private set; }
    public ButtonControl left { get; private set; }
    public ButtonControl right { get; private set; }

    internal override void AddChildren(InputDevice device, string path)
    {
        base.AddChildren(device, path);
        up = device.Add(new StickDirectionControl(this, 0f, 1f), path + "/up", displayName + " Up");
        down = device.Add(new StickDirectionControl(this, 0f, -1f), path + "/down", displayName + " Down");
        left = device.Add(new StickDirectionControl(this, -1f, 0f), path + "/left", displayName + " Left");
        right = device.Add(new StickDirectionControl(this, 1f, 0f), path + "/right", displayName + " Right");
    }
}

// One direction of a stick: how far the stick points that way (0..1); a write moves the stick.
internal sealed class StickDirectionControl : ButtonControl
{
    private readonly StickControl m_Stick;
    private readonly float m_X;
    private readonly float m_Y;

    public StickDirectionControl(StickControl stick, float x, float y)
    {
        m_Stick = stick;
        m_X = x;
        m_Y = y;
    }

    internal override float Current
    {
        get
        {
            Vector2 v = m_Stick.ReadValue();
            return Math.Max(0f, v.x * m_X + v.y * m_Y);
        }
    }

    internal override void Write(float value) => m_Stick.Write(new Vector2(m_X * value, m_Y * value));
}

/// <summary>The d-pad: four buttons; its Vector2 value is made from them.</summary>
public class DpadControl : Vector2Control
{
    public ButtonControl up { get; private set; }
    public ButtonControl down { get; private set; }
    public ButtonControl left { get; private set; }
    public ButtonControl right { get; private set; }

    internal override Vector2 Current => new(
        right.ReadValue() - left.ReadValue(),
        up.ReadValue() - down.ReadValue());

    // A written vector presses the buttons its signs point to.
    internal override void Write(Vector2 value)
    {
        up.Write(value.y > 0 ? 1f : 0f);
        down.Write(value.y < 0 ? 1f : 0f);
        left.Write(value.x < 0 ? 1f : 0f);
        right.Write(value.x > 0 ? 1f : 0f);
    }

    internal override void AddChildren(InputDevice device, string path)
    {
        up = device.Add(new ButtonControl(), path + "/up", "D-Pad Up");
        down = device.Add(new ButtonControl(), path + "/down", "D-Pad Down");
        left = device.Add(new ButtonControl(), path + "/left", "D-Pad Left");
        right = device.Add(new ButtonControl(), path + "/right", "D-Pad Right");
        base.AddChildren(device, path);
    }
}
