// Stand-in for Unity Input System's actions: InputAction, InputBinding, InputActionMap,
// InputActionAsset and the setup extensions. InputSystem.Update runs each enabled action against
// the controls its binding paths name:
// Button: started then performed when a control crosses the press point, canceled on release.
// Value: started and performed when a control leaves zero, performed on each change, canceled
// back at zero (the most actuated control drives it).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem;

public enum InputActionType
{
    Value,
    Button,
}

public struct InputBinding
{
    public string path { get; set; }
    /// <summary>Control schemes, e.g. "KeyboardAndMouse" or "Gamepad".</summary>
    public string groups { get; set; }
}

public sealed class InputAction
{
    private readonly List<InputBinding> m_Bindings = new();
    // True from started until canceled: ReadValue gives default outside it.
    private bool m_InProgress;

    public InputAction(string name, InputActionType type = default)
    {
        this.name = name;
        this.type = type;
    }

    public string name { get; }
    public InputActionType type { get; }
    public ReadOnlyArray<InputBinding> bindings => new(m_Bindings);
    public bool enabled { get; private set; }

    /// <summary>The control driving the action while it is in progress; null while waiting.</summary>
    public InputControl activeControl { get; private set; }

    public event Action<CallbackContext> started;
    public event Action<CallbackContext> performed;
    public event Action<CallbackContext> canceled;

    public void Enable()
    {
        if (!enabled)
        {
            enabled = true;
            InputSystem.s_EnabledActions.Add(this);
        }
    }

    /// <summary>An action in progress is canceled first, as in Unity.</summary>
    public void Disable()
    {
        if (!enabled)
        {
            return;
        }
        InputControl control = activeControl;
        activeControl = null;
        if (control != null)
        {
            Fire(canceled, false);
        }
        enabled = false;
        InputSystem.s_EnabledActions.Remove(this);
    }

    /// <summary>The active control's value; default while not in progress. Throws on a type mismatch.</summary>
    public TValue ReadValue<TValue>() where TValue : struct
        => m_InProgress && activeControl != null ? Read<TValue>(activeControl, this) : default;

    /// <summary>The readable name of the binding's control: "V", "3", "Right Stick", "A"; "" when unbound.</summary>
    public string GetBindingDisplayString(int bindingIndex) => InputSystem.DisplayName(m_Bindings[bindingIndex].path);

    // InputSystem.Reset: back to waiting without callbacks.
    internal void ResetPhase()
    {
        m_InProgress = false;
        activeControl = null;
    }

    internal void AddBindingInternal(InputBinding binding) => m_Bindings.Add(binding);

    internal static TValue Read<TValue>(InputControl control, InputAction action) where TValue : struct
    {
        if (control is InputControl<TValue> typed)
        {
            return typed.ReadValue();
        }
        throw new InvalidOperationException(
            $"Cannot read value of type '{typeof(TValue).Name}' from control '{control.path}' bound to action '{action.name}' (control is a '{control.GetType().Name}' with value type '{control.valueType.Name}')");
    }

    // One update: compares the bound controls with their state at the last update.
    internal void Process()
    {
        List<InputControl> bound = new();
        foreach (InputBinding binding in m_Bindings)
        {
            InputSystem.Match(binding.path, bound);
        }
        if (type == InputActionType.Button)
        {
            ProcessButton(bound);
        }
        else
        {
            ProcessValue(bound);
        }
    }

    private void ProcessButton(List<InputControl> bound)
    {
        const float press = ButtonControl.PressPoint;
        if (activeControl == null)
        {
            foreach (InputControl control in bound)
            {
                if (control.Magnitude(false) >= press && control.Magnitude(true) < press)
                {
                    Begin(control);
                    return;
                }
            }
            return;
        }

        if (bound.Contains(activeControl) && activeControl.Magnitude(false) >= press)
        {
            return;
        }
        // Another bound control still held keeps the action going.
        foreach (InputControl control in bound)
        {
            if (control.Magnitude(false) >= press)
            {
                activeControl = control;
                return;
            }
        }
        Cancel();
    }

    private void ProcessValue(List<InputControl> bound)
    {
        InputControl best = null;
        float most = 0f;
        bool changed = false;
        foreach (InputControl control in bound)
        {
            float magnitude = control.Magnitude(false);
            if (magnitude > most)
            {
                best = control;
                most = magnitude;
            }
            changed |= control.changedThisUpdate;
        }

        if (best == null)
        {
            if (activeControl != null)
            {
                Cancel();
            }
        }
        else if (activeControl == null)
        {
            Begin(best);
        }
        else if (changed || best != activeControl)
        {
            activeControl = best;
            Fire(performed, true);
        }
    }

    private void Begin(InputControl control)
    {
        activeControl = control;
        Fire(started, true);
        if (enabled && activeControl == control)
        {
            Fire(performed, true);
        }
    }

    private void Cancel()
    {
        Fire(canceled, false);
        if (enabled)
        {
            activeControl = null;
        }
    }

    // Unity logs an exception thrown by a callback and goes on with the next one.
    private void Fire(Action<CallbackContext> handlers, bool inProgress)
    {
        m_InProgress = inProgress;
        foreach (Action<CallbackContext> handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
        {
            try
            {
                handler(default);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // The plug-in and the game's handlers don't read it.
    public struct CallbackContext
    {
    }
}

public sealed class InputActionMap
{
    internal readonly List<InputAction> m_Actions = new();

    public InputActionMap(string name)
    {
        this.name = name;
    }

    public string name { get; }

    public void Disable() => m_Actions.ForEach(a => a.Disable());
}

/// <summary>A set of action maps: InputSystem.actions holds the game's own actions.</summary>
public class InputActionAsset : ScriptableObject
{
    internal readonly List<InputActionMap> m_Maps = new();

    /// <summary>By action name, case aside; null if absent.</summary>
    public InputAction FindAction(string actionNameOrId)
    {
        foreach (InputActionMap map in m_Maps)
        {
            InputAction action = map.m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action != null)
            {
                return action;
            }
        }
        return null;
    }

    public void Disable() => m_Maps.ForEach(m => m.Disable());
}

public static class InputActionSetupExtensions
{
    public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
    {
        var map = new InputActionMap(name);
        asset.m_Maps.Add(map);
        return map;
    }

    /// <summary>Adds an action (disabled, as in Unity: call Enable) with its first binding.</summary>
    public static InputAction AddAction(this InputActionMap map, string name, InputActionType type, string binding)
    {
        var action = new InputAction(name, type);
        action.AddBinding(binding);
        map.m_Actions.Add(action);
        return action;
    }

    public static void AddBinding(this InputAction action, string path, string groups = null)
        => action.AddBindingInternal(new InputBinding { path = path, groups = groups });
}
