// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour.
// MonoBehaviour messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are
// found by reflection, private ones included, and called by GameObject and Frames in Unity's order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject _gameObject = null!;

    public GameObject gameObject => _gameObject;

    public Transform transform => _gameObject.transform;

    internal override string GetName() => _gameObject is null ? "" : _gameObject.name;

    internal override void SetName(string value)
    {
        if (_gameObject is not null)
        {
            _gameObject.name = value;
        }
    }

    public T GetComponent<T>() => _gameObject.GetComponent<T>();

    public Component? GetComponent(Type type) => _gameObject.GetComponent(type);

    public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

    public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);

    public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>(false);

    public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool _enabled = true;

    public bool enabled
    {
        get => _enabled;
        set
        {
            if (_enabled == value)
            {
                return;
            }
            _enabled = value;
            if (this is MonoBehaviour behaviour && _gameObject is not null && _gameObject._live)
            {
                behaviour.Refresh(_gameObject.activeInHierarchy);
            }
        }
    }
}

public class MonoBehaviour : Behaviour
{
    private static readonly Dictionary<(Type, string), MethodInfo?> s_messages = new();

    internal bool _awoken;
    internal bool _started;
    // Whether OnEnable was sent last (and OnDisable not since).
    internal bool _on;

    // Live, awake, enabled and active: Start, Update and LateUpdate go only to these.
    internal bool IsOn => _on && !_destroyed;

    internal void Refresh(bool active)
    {
        if (_destroyed)
        {
            return;
        }
        if (active && !_awoken)
        {
            _awoken = true;
            Send("Awake");
            if (_destroyed)
            {
                return;
            }
        }
        // Read again: Awake may have switched the object off or disabled the behaviour.
        bool on = _awoken && _enabled && _gameObject.activeInHierarchy && _gameObject._live;
        if (on != _on)
        {
            _on = on;
            Send(on ? "OnEnable" : "OnDisable");
        }
    }

    internal void Disable()
    {
        if (_on)
        {
            _on = false;
            Send("OnDisable");
        }
    }

    internal void SendDestroy()
    {
        if (_awoken && !_destroyed)
        {
            Send("OnDestroy");
        }
    }

    // Calls a message method if the behaviour has one; exceptions are logged (Unity goes on).
    internal void Send(string message)
    {
        MethodInfo? method = Find(GetType(), message);
        if (method is null)
        {
            return;
        }
        try
        {
            method.Invoke(this, null);
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            Frames.Report(ex.InnerException);
        }
    }

    private static MethodInfo? Find(Type type, string message)
    {
        lock (s_messages)
        {
            if (s_messages.TryGetValue((type, message), out MethodInfo? cached))
            {
                return cached;
            }
            MethodInfo? found = null;
            for (Type? t = type; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found is not null)
                {
                    break;
                }
            }
            s_messages[(type, message)] = found;
            return found;
        }
    }
}
