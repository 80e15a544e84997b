// Stand-in for UnityEngine.GameObject: components, activation and the
// live scene that the frame loop (Frames) walks. Prefabs loaded from a bundle are kept outside it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class GameObject : Object
{
    // Every live object, in creation order: the frame loop calls behaviours in this order.
    internal static readonly List<GameObject> s_live = new();

    // Set while a bundle builds its prefabs, so they stay out of the scene (no Awake, no Update).
    [ThreadStatic]
    internal static bool s_buildingPrefab;

    internal readonly List<Component> _components = new();
    internal bool _live;
    private bool _activeSelf = true;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, Type.EmptyTypes)
    {
    }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
        Attach(rect ? new RectTransform() : new Transform());
        _live = !s_buildingPrefab;
        if (_live)
        {
            s_live.Add(this);
        }
        foreach (Type type in components)
        {
            if (!typeof(Transform).IsAssignableFrom(type))
            {
                AddComponent(type);
            }
        }
    }

    public Transform transform => (Transform)_components[0];

    public GameObject gameObject => this;

    /// <summary>
    /// Any int is kept here, while Unity accepts only layers 0 to 31.
    /// </summary>
    public int layer { get; set; }

    public bool activeSelf => _activeSelf;

    public bool activeInHierarchy
    {
        get
        {
            Transform? parent = transform.parent;
            return _activeSelf && (parent is null || parent.gameObject.activeInHierarchy);
        }
    }

    public void SetActive(bool value)
    {
        if (_activeSelf == value)
        {
            return;
        }
        _activeSelf = value;
        Refresh();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        if (_destroyed)
        {
            throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
        }
        if (typeof(RectTransform).IsAssignableFrom(componentType))
        {
            return transform as RectTransform ?? ReplaceTransform();
        }
        if (typeof(Transform).IsAssignableFrom(componentType) || componentType.IsAbstract)
        {
            Debug.LogError($"Can't add component '{componentType.Name}' to {name}.");
            return null!;
        }
        var component = (Component)Activator.CreateInstance(componentType, nonPublic: true)!;
        Attach(component);
        if (_live && component is MonoBehaviour behaviour)
        {
            behaviour.Refresh(activeInHierarchy);
        }
        return component;
    }

    internal void Attach(Component component)
    {
        component._gameObject = this;
        _components.Add(component);
    }

    // A RectTransform takes the place of the plain Transform (as in Unity), keeping pose and children.
    private RectTransform ReplaceTransform()
    {
        Transform old = transform;
        var rect = new RectTransform();
        rect._gameObject = this;
        rect.CopyPose(old);
        rect._parent = old._parent;
        if (old._parent is not null)
        {
            int index = old._parent._children.IndexOf(old);
            old._parent._children[index] = rect;
        }
        foreach (Transform child in old._children)
        {
            child._parent = rect;
            rect._children.Add(child);
        }
        old._children.Clear();
        old._destroyed = true;
        _components[0] = rect;
        return rect;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T))!;

    public Component? GetComponent(Type type)
    {
        foreach (Component c in _components)
        {
            if (!c._destroyed && type.IsInstanceOfType(c))
            {
                return c;
            }
        }
        return null;
    }

    public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

    public T GetComponentInChildren<T>(bool includeInactive)
    {
        T[] all = GetComponentsInChildren<T>(includeInactive);
        return all.Length > 0 ? all[0] : default!;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var found = new List<T>();
        Collect(this, includeInactive, found);
        return found.ToArray();
    }

    private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
    {
        if (!includeInactive && !go.activeInHierarchy)
        {
            return;
        }
        found.AddRange(go.GetComponents<T>());
        foreach (Transform child in go.transform._children.ToArray())
        {
            Collect(child.gameObject, includeInactive, found);
        }
    }

    public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

    public T GetComponentInParent<T>(bool includeInactive)
    {
        for (Transform? t = transform; t is not null; t = t._parent)
        {
            if (includeInactive || t.gameObject.activeInHierarchy)
            {
                T[] here = t.gameObject.GetComponents<T>();
                if (here.Length > 0)
                {
                    return here[0];
                }
            }
        }
        return default!;
    }

    // Brings every behaviour of this subtree in line with its activation: Awake on first
    // activation, then OnEnable or OnDisable when the effective state changes.
    internal void Refresh()
    {
        if (!_live || _destroyed)
        {
            return;
        }
        bool active = activeInHierarchy;
        foreach (Component c in _components.ToArray())
        {
            if (c is MonoBehaviour behaviour)
            {
                behaviour.Refresh(active);
            }
        }
        foreach (Transform child in transform._children.ToArray())
        {
            child.gameObject.Refresh();
        }
    }

    // Moves a subtree into or out of the live scene (a prefab's copy joins it on Instantiate).
    internal void SetLive(bool live)
    {
        if (_live != live)
        {
            _live = live;
            if (live)
            {
                s_live.Add(this);
            }
            else
            {
                s_live.Remove(this);
            }
        }
        foreach (Transform child in transform._children)
        {
            child.gameObject.SetLive(live);
        }
    }

    internal void DestroyTree()
    {
        if (_destroyed)
        {
            return;
        }
        transform.Detach();
        // Unity disables the whole tree first, then sends OnDestroy.
        var all = new List<GameObject>();
        Flatten(this, all);
        foreach (GameObject go in all)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour behaviour)
                {
                    behaviour.Disable();
                }
            }
        }
        foreach (GameObject go in all)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour behaviour)
                {
                    behaviour.SendDestroy();
                }
                c._destroyed = true;
            }
            go._destroyed = true;
            s_live.Remove(go);
        }
    }

    private static void Flatten(GameObject go, List<GameObject> all)
    {
        all.Add(go);
        foreach (Transform child in go.transform._children.ToArray())
        {
            Flatten(child.gameObject, all);
        }
    }

    internal void RemoveComponent(Component c)
    {
        if (c is MonoBehaviour behaviour)
        {
            behaviour.Disable();
            behaviour.SendDestroy();
        }
        c._destroyed = true;
        _components.Remove(c);
    }
}

// Thrown when a destroyed object is used, as in Unity.
public class MissingReferenceException : Exception
{
    public MissingReferenceException(string message) : base(message)
    {
    }
}

public class UnityException : Exception
{
    public UnityException(string message) : base(message)
    {
    }
}
