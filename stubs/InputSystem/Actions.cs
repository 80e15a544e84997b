// Stand-in for Unity Input System's actions: InputAction (with CallbackContext), InputBinding,
// InputActionMap, InputActionAsset and the setup extensions (Unity can't be had here).
// InputSystem.Update runs each enabled action against the controls its binding paths name:
// Button: started then performed when a control crosses the press point, canceled on release.
// Value: started and performed when a control leaves zero, performed on each change, canceled
// back at zero (the most actuated control drives it). PassThrough: performed on each change.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem;

public enum InputActionType
{
    Value,
    Button,
    PassThrough,
}

public enum InputActionPhase
{
    Disabled,
    Waiting,
    Started,
    Performed,
    Canceled,
}

public struct InputBinding
{
    public InputBinding(string path, string action = null, string groups = null)
    {
        this.path = path;
        this.action = action;
        this.groups = groups;
    }

    public string path { get; set; }
    public string action { get; set; }
    /// <summary>Control schemes, e.g. "KeyboardAndMouse" or "Gamepad".</summary>
    public string groups { get; set; }
    public string effectivePath => path;
}

public sealed class InputAction
{
    private readonly List<InputBinding> m_Bindings = new();

    public InputAction(string name = null, InputActionType type = default, string binding = null,
        string interactions = null, string processors = null, string expectedControlType = null)
    {
        this.name = name;
        this.type = type;
        if (binding != null)
        {
            AddBindingInternal(new InputBinding(binding, name));
        }
    }

    public string name { get; }
    public InputActionType type { get; }
    public InputActionMap actionMap { get; internal set; }
    public ReadOnlyArray<InputBinding> bindings => new(m_Bindings);
    public bool enabled { get; private set; }
    public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

    /// <summary>The control driving the action while it is in progress; null while waiting.</summary>
    public InputControl activeControl { get; private set; }

    public event Action<CallbackContext> started;
    public event Action<CallbackContext> performed;
    public event Action<CallbackContext> canceled;

    public void Enable()
    {
        if (enabled)
        {
            return;
        }
        enabled = true;
        phase = InputActionPhase.Waiting;
        InputSystem.s_EnabledActions.Add(this);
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
            Fire(canceled, InputActionPhase.Canceled, control);
        }
        enabled = false;
        phase = InputActionPhase.Disabled;
        InputSystem.s_EnabledActions.Remove(this);
    }

    /// <summary>The active control's value; default while not in progress. Throws on a type mismatch.</summary>
    public TValue ReadValue<TValue>() where TValue : struct
    {
        bool inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
        return inProgress && activeControl != null ? Read<TValue>(activeControl, this) : default;
    }

    /// <summary>The readable name of the binding's control: "V", "3", "Right Stick", "A"; "" when unbound.</summary>
    public string GetBindingDisplayString(int bindingIndex) =>
        InputSystem.DisplayName(m_Bindings[bindingIndex].effectivePath);

    public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

    // InputSystem.Reset: back to waiting without callbacks.
    internal void ResetPhase()
    {
        phase = InputActionPhase.Waiting;
        activeControl = null;
    }

    internal void AddBindingInternal(InputBinding binding)
    {
        binding.action ??= name;
        m_Bindings.Add(binding);
    }

    internal static TValue Read<TValue>(InputControl control, InputAction action) where TValue : struct
    {
        if (control is InputControl<TValue> typed)
        {
            return typed.ReadValue();
        }
        throw new InvalidOperationException(
            $"Cannot read value of type '{typeof(TValue).Name}' from control '{control.path}' bound to action '{action}' (control is a '{control.GetType().Name}' with value type '{control.valueType.Name}')");
    }

    // One update: compares the bound controls with their state at the last update.
    internal void Process()
    {
        List<InputControl> bound = new();
        foreach (InputBinding binding in m_Bindings)
        {
            InputSystem.Match(binding.effectivePath, bound);
        }

        switch (type)
        {
            case InputActionType.Button:
                ProcessButton(bound);
                break;
            case InputActionType.Value:
                ProcessValue(bound);
                break;
            default:
                foreach (InputControl control in bound)
                {
                    if (enabled && control.changedThisUpdate)
                    {
                        activeControl = control;
                        Fire(performed, InputActionPhase.Performed, control);
                    }
                }
                break;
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
            Fire(performed, InputActionPhase.Performed, best);
        }
    }

    private void Begin(InputControl control)
    {
        activeControl = control;
        Fire(started, InputActionPhase.Started, control);
        if (enabled && activeControl == control)
        {
            Fire(performed, InputActionPhase.Performed, control);
        }
    }

    private void Cancel()
    {
        Fire(canceled, InputActionPhase.Canceled, activeControl);
        if (enabled)
        {
            phase = InputActionPhase.Waiting;
            activeControl = null;
        }
    }

    // Unity logs an exception thrown by a callback and goes on with the next one.
    private void Fire(Action<CallbackContext> handlers, InputActionPhase newPhase, InputControl control)
    {
        phase = newPhase;
        if (handlers == null)
        {
            return;
        }
        var context = new CallbackContext(this, control, newPhase);
        foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
        {
            try
            {
                handler(context);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public struct CallbackContext
    {
        internal CallbackContext(InputAction action, InputControl control, InputActionPhase phase)
        {
            this.action = action;
            this.control = control;
            this.phase = phase;
        }

        public InputAction action { get; }
        public InputControl control { get; }
        public InputActionPhase phase { get; }
        public bool started => phase == InputActionPhase.Started;
        public bool performed => phase == InputActionPhase.Performed;
        public bool canceled => phase == InputActionPhase.Canceled;

        /// <summary>The control's value; default in a canceled callback.</summary>
        public TValue ReadValue<TValue>() where TValue : struct =>
            canceled || control == null ? default : Read<TValue>(control, action);
    }
}

public sealed class InputActionMap
{
    internal readonly List<InputAction> m_Actions = new();

    public InputActionMap(string name = null)
    {
        this.name = name;
    }

    public string name { get; }
    public InputActionAsset asset { get; internal set; }
    public ReadOnlyArray<InputAction> actions => new(m_Actions);

    /// <summary>By name, case aside; null if absent (unless throwIfNotFound).</summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        foreach (InputAction action in m_Actions)
        {
            if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
            {
                return action;
            }
        }
        return throwIfNotFound ? throw new ArgumentException($"no action '{actionNameOrId}' in map '{name}'") : null;
    }

    public void Enable() => m_Actions.ForEach(a => a.Enable());

    public void Disable() => m_Actions.ForEach(a => a.Disable());
}

/// <summary>A set of action maps: InputSystem.actions holds the game's own actions.</summary>
public class InputActionAsset : ScriptableObject
{
    internal readonly List<InputActionMap> m_Maps = new();

    /// <summary>"Action" or "Map/Action", case aside; null if absent (unless throwIfNotFound).</summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        int slash = actionNameOrId.IndexOf('/');
        string mapName = slash >= 0 ? actionNameOrId.Substring(0, slash) : null;
        string actionName = actionNameOrId.Substring(slash + 1);
        foreach (InputActionMap map in m_Maps)
        {
            if (mapName != null && !string.Equals(map.name, mapName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            InputAction action = map.FindAction(actionName);
            if (action != null)
            {
                return action;
            }
        }
        return throwIfNotFound ? throw new ArgumentException($"no action '{actionNameOrId}' in the asset") : null;
    }

    public void Enable() => m_Maps.ForEach(m => m.Enable());

    public void Disable() => m_Maps.ForEach(m => m.Disable());
}

public static class InputActionSetupExtensions
{
    public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
    {
        var map = new InputActionMap(name) { asset = asset };
        asset.m_Maps.Add(map);
        return map;
    }

    /// <summary>Adds an action (disabled, as in Unity: call Enable) with an optional first binding.</summary>
    public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default,
        string binding = null, string interactions = null, string processors = null, string groups = null,
        string expectedControlLayout = null)
    {
        var action = new InputAction(name, type) { actionMap = map };
        if (binding != null)
        {
            action.AddBinding(binding, groups: groups);
        }
        map.m_Actions.Add(action);
        return action;
    }

    public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null,
        string processors = null, string groups = null)
    {
        action.AddBindingInternal(new InputBinding(path, action.name, groups));
        return default;
    }

    /// <summary>What AddBinding returns; chaining isn't needed here.</summary>
    public readonly struct BindingSyntax
    {
    }
}
