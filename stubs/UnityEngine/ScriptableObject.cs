// Stand-in for UnityEngine.ScriptableObject: an asset object made by
// CreateInstance (the Input System's InputActionAsset derives from it).
using System;

namespace UnityEngine;

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    public static ScriptableObject CreateInstance(Type type)
    {
        var instance = (ScriptableObject)Activator.CreateInstance(type, nonPublic: true)!;
        instance.name = "";
        return instance;
    }
}
