// Stand-in for UnityEngine.JsonUtility: public fields only, as Unity's
// serializer writes them, through System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine;

public static class JsonUtility
{
    private static readonly JsonSerializerOptions s_options = Make();

    private static JsonSerializerOptions Make()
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

    public static string ToJson(object obj) => obj is null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), s_options);

    // An empty text gives null, as in Unity; a malformed one throws ArgumentException.
    public static T FromJson<T>(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return default!;
        }
        try
        {
            return JsonSerializer.Deserialize<T>(json, s_options)!;
        }
        catch (JsonException ex)
        {
            throw new ArgumentException("JSON parse error: " + ex.Message, ex);
        }
    }
}
