// Stand-in for UnityEngine.Object: names, Instantiate, Destroy and the
// "destroyed equals null" comparison that Unity code relies on.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Object
{
    private static int s_nextId;
    private int _id = ++s_nextId;
    private string _name = "";

    // Set once the object is destroyed; from then on it compares equal to null.
    internal bool _destroyed;

    public string name
    {
        get => GetName();
        set => SetName(value ?? "");
    }

    internal virtual string GetName() => _name;

    internal virtual void SetName(string value) => _name = value;

    public override string ToString() => $"{name} ({GetType().FullName})";

    // Unity's null check: a destroyed object is "null" although the reference is not.
    public static implicit operator bool(Object? exists) => exists is not null && !exists._destroyed;

    public static bool operator ==(Object? x, Object? y)
    {
        bool xNull = x is null || x._destroyed;
        bool yNull = y is null || y._destroyed;
        if (xNull || yNull)
        {
            return xNull && yNull;
        }
        return ReferenceEquals(x, y);
    }

    public static bool operator !=(Object? x, Object? y) => !(x == y);

    public override bool Equals(object? other)
    {
        if (other is null)
        {
            return _destroyed;
        }
        return other is Object o && this == o;
    }

    public override int GetHashCode() => _id;

    public static T Instantiate<T>(T original, Transform parent) where T : Object
        => (T)Cloner.Clone(original, parent);

    // Unity destroys at the end of the frame (after LateUpdate).
    public static void Destroy(Object obj)
    {
        if (obj is not null && !obj._destroyed)
        {
            Frames.QueueDestroy(obj);
        }
    }

    public static void DestroyImmediate(Object obj)
    {
        if (obj is not null)
        {
            DestroyNow(obj);
        }
    }

    public static void DontDestroyOnLoad(Object target)
    {
        // There is one scene here; nothing is unloaded.
    }

    internal static void DestroyNow(Object obj)
    {
        if (obj._destroyed)
        {
            return;
        }
        switch (obj)
        {
            case GameObject go:
                go.DestroyTree();
                break;
            case Transform t:
                Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
                break;
            case Component c:
                c.gameObject.RemoveComponent(c);
                break;
            default:
                obj._destroyed = true;
                break;
        }
    }

    // Assets (textures, materials…) are copied by this; GameObjects and components by Cloner.
    internal virtual Object CloneAsset()
    {
        var copy = (Object)MemberwiseClone();
        copy._id = ++s_nextId;
        return copy;
    }
}
