// Stand-in for UnityEngine.JsonUtility (Unity can't be had here): public fields only, as Unity's
// serializer writes them, through System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine;

public static class JsonUtility
{
    private static readonly JsonSerializerOptions s_compact = Make(false);
    private static readonly JsonSerializerOptions s_pretty = Make(true);

    private static JsonSerializerOptions Make(bool indented)
    {
        var resolver = new DefaultJsonTypeInfoResolver();
        // Unity's serializer ignores properties; only fields are written and read.
        resolver.Modifiers.Add(info =>
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                JsonPropertyInfo property = info.Properties[i];
                if (property.AttributeProvider is not FieldInfo field || field.IsNotSerialized)
                {
                    info.Properties.RemoveAt(i);
                    continue;
                }
                // Unity has no null for strings, arrays, lists or nested classes: it writes and
                // reads them as empty ones.
                Func<object?>? empty = Empty(field.FieldType);
                if (empty is not null)
                {
                    Func<object, object?>? get = property.Get;
                    Action<object, object?>? set = property.Set;
                    if (get is not null)
                    {
                        property.Get = obj => get(obj) ?? empty();
                    }
                    if (set is not null)
                    {
                        property.Set = (obj, value) => set(obj, value ?? empty());
                    }
                }
            }
        });
        return new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = indented,
            TypeInfoResolver = resolver,
        };
    }

    private static Func<object?>? Empty(Type type)
    {
        if (type == typeof(string))
        {
            return () => "";
        }
        if (type.IsArray)
        {
            return () => Array.CreateInstance(type.GetElementType()!, 0);
        }
        if (type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) is not null)
        {
            return () => Activator.CreateInstance(type);
        }
        return null;
    }

    public static string ToJson(object obj) => ToJson(obj, false);

    public static string ToJson(object obj, bool prettyPrint)
        => obj is null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_pretty : s_compact);

    public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T))!;

    // An empty text gives null, as in Unity; a malformed one throws ArgumentException.
    public static object? FromJson(string json, Type type)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }
        try
        {
            return JsonSerializer.Deserialize(json, type, s_compact);
        }
        catch (JsonException ex)
        {
            throw new ArgumentException("JSON parse error: " + ex.Message, ex);
        }
    }
}
