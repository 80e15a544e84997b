// Stand-in for LethalCompanyInputUtils' LcInputActions: builds one enabled InputAction per [InputAction] property.
using System.Reflection;
using UnityEngine.InputSystem;

namespace LethalCompanyInputUtils.Api;

public abstract class LcInputActions
{
    private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>
    /// Each [InputAction] property gets an action named after the property: the keyboard/mouse
    /// binding at index 0, the gamepad binding (when given) at index 1.
    /// </summary>
    protected LcInputActions()
    {
        foreach (PropertyInfo property in GetType().GetProperties(Members))
        {
            InputActionAttribute? attribute = property.GetCustomAttribute<InputActionAttribute>();
            if (attribute == null || property.PropertyType != typeof(InputAction))
            {
                continue;
            }

            var action = new InputAction(property.Name, attribute.ActionType);
            action.AddBinding(attribute.KbmPath, groups: "KeyboardAndMouse");
            if (!string.IsNullOrEmpty(attribute.GamepadPath))
            {
                action.AddBinding(attribute.GamepadPath, groups: "Gamepad");
            }

            action.Enable();
            property.SetValue(this, action);
        }

        Loaded = true;
    }

    /// <summary>Whether the actions were built.</summary>
    public bool Loaded { get; }
}
