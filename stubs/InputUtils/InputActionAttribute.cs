// Stand-in for LethalCompanyInputUtils' [InputAction] attribute: marks an InputAction property of an LcInputActions.
using System;
using UnityEngine.InputSystem;

namespace LethalCompanyInputUtils.Api;

[AttributeUsage(AttributeTargets.Property)]
public class InputActionAttribute : Attribute
{
    public InputActionAttribute(string kbmPath)
    {
        KbmPath = kbmPath;
    }

    /// <summary>Binding path of the keyboard/mouse binding, such as "&lt;Keyboard&gt;/v".</summary>
    public string KbmPath { get; }

    /// <summary>Binding path of the gamepad binding, such as "&lt;Gamepad&gt;/rightStick".</summary>
    public string? GamepadPath { get; set; }

    /// <summary>The name shown in the game's controls menu.</summary>
    public string? Name { get; set; }

    public InputActionType ActionType { get; set; } = InputActionType.Button;
}
