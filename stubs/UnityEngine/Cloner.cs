// Part of the UnityEngine stand-in: what Object.Instantiate does. A GameObject is copied with its
// children and components; component fields are copied by reflection, references into the copied
// hierarchy are pointed at the copies, other objects are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

internal static class Cloner
{
    // Fields of these are copied by hand (pose, enabled) or are engine state (lifecycle, links).
    private static readonly HashSet<Type> s_engineTypes = new()
    {
        typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
        typeof(Transform), typeof(RectTransform),
    };

    public static Object Clone(Object original, Transform? parent)
    {
        if (original is null || original._destroyed)
        {
            throw new ArgumentException("The Object you want to instantiate is null.");
        }
        GameObject source = original switch
        {
            GameObject go => go,
            Component c => c.gameObject,
            _ => null!,
        };
        if (source is null)
        {
            Object copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject root = CopyTree(source, map);
        foreach (KeyValuePair<Object, Object> pair in map)
        {
            if (pair.Key is Component from && pair.Key is not Transform)
            {
                CopyFields(from, (Component)pair.Value, map);
            }
        }
        root.name = source.name + "(Clone)";

        Transform t = root.transform;
        if (parent is not null)
        {
            t._parent = parent;
            parent._children.Add(t);
        }
        else
        {
            // No parent: the copy sits where the original is in the world.
            t.localPosition = source.transform.position;
            t.localRotation = source.transform.rotation;
        }

        // Joins the scene once whole (Unity runs Awake only after every field is copied).
        bool live = parent is null || parent.gameObject._live;
        if (live)
        {
            root.SetLive(true);
            root.Refresh();
        }
        return map[original];
    }

    private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
    {
        GameObject copy;
        bool building = GameObject.s_buildingPrefab;
        GameObject.s_buildingPrefab = true;
        try
        {
            copy = source.transform is RectTransform
                ? new GameObject(source.name, typeof(RectTransform))
                : new GameObject(source.name);
        }
        finally
        {
            GameObject.s_buildingPrefab = building;
        }
        copy.layer = source.layer;
        if (!source.activeSelf)
        {
            copy.SetActive(false);
        }
        map[source] = copy;
        copy.transform.CopyPose(source.transform);
        map[source.transform] = copy.transform;

        foreach (Component c in source._components)
        {
            if (c is Transform || c._destroyed)
            {
                continue;
            }
            var made = (Component)Activator.CreateInstance(c.GetType(), nonPublic: true)!;
            copy.Attach(made);
            if (c is Behaviour b)
            {
                ((Behaviour)made)._enabled = b._enabled;
            }
            map[c] = made;
        }
        foreach (Transform child in source.transform._children)
        {
            GameObject childCopy = CopyTree(child.gameObject, map);
            childCopy.transform._parent = copy.transform;
            copy.transform._children.Add(childCopy.transform);
        }
        return copy;
    }

    private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
    {
        for (Type? type = from.GetType(); type is not null && !s_engineTypes.Contains(type); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (TryCopy(field.FieldType, field.GetValue(from), field.GetValue(to), map, out object? value))
                {
                    field.SetValue(to, value);
                }
            }
        }
    }

    // Values, strings and object references are copied (references remapped); arrays and lists get
    // their own copy; delegates and other class instances keep what the new component's
    // constructor made (Unity does not carry runtime listeners over either).
    private static bool TryCopy(Type type, object? value, object? fresh, Dictionary<Object, Object> map, out object? result)
    {
        result = value;
        if (type.IsValueType || type == typeof(string))
        {
            return true;
        }
        if (typeof(Object).IsAssignableFrom(type))
        {
            result = Remap(value, map);
            return true;
        }
        if (typeof(Delegate).IsAssignableFrom(type))
        {
            return false;
        }
        if (value is Array array)
        {
            var copy = (Array)array.Clone();
            for (int i = 0; i < copy.Length; i++)
            {
                copy.SetValue(Remap(copy.GetValue(i), map), i);
            }
            result = copy;
            return true;
        }
        if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var copy = (IList)Activator.CreateInstance(type)!;
            foreach (object? item in list)
            {
                copy.Add(Remap(item, map));
            }
            result = copy;
            return true;
        }
        // Something the constructor did not make is shared rather than lost.
        return fresh is null && value is not null;
    }

    private static object? Remap(object? value, Dictionary<Object, Object> map)
        => value is Object o && map.TryGetValue(o, out Object? copy) ? copy : value;
}
