// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction).
// Only runtime listeners exist; there are no persistent (inspector) calls.

using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<T0>(T0 arg0);

public class UnityEvent
{
    private readonly List<UnityAction> _calls = new();

    public void AddListener(UnityAction call)
    {
        _calls.Add(call);
    }

    public void Invoke()
    {
        // A snapshot, so a listener may add or remove listeners while the event runs.
        foreach (UnityAction call in _calls.ToArray())
            call();
    }
}

public class UnityEvent<T0>
{
    private readonly List<UnityAction<T0>> _calls = new();

    public void AddListener(UnityAction<T0> call)
    {
        _calls.Add(call);
    }

    public void Invoke(T0 arg0)
    {
        foreach (UnityAction<T0> call in _calls.ToArray())
            call(arg0);
    }
}
