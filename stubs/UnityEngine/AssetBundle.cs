// Stand-in for UnityEngine.AssetBundle (Unity can't be had here). A real bundle is built by the
// Unity editor; this one reads a TEXT bundle file in the format below.
//
// THE TEXT BUNDLE FORMAT
// - Blank lines are skipped; a line whose first non-space character is '#' is a comment (there are
//   no comments after content on a line: '#' also starts colours).
// - Each line at column 0 declares one asset (names have no spaces; the same name may be used by
//   assets of different kinds, LoadAsset<T> picks by type):
//     texture NAME WIDTH HEIGHT FORMAT COLOUR [member=value ...]   a Texture2D of one colour,
//                                      e.g. texture SignBase 512 340 RGBA32 #ffffffff
//                                      FORMAT: RGBA32 ARGB32 BGRA32 RGB24 Alpha8 R8
//     sprite NAME TEXTURE [member=value ...]    a Sprite over the whole texture, pivot centred
//     material NAME [PROPERTY=TEXTURE ...]      e.g. material SignMat _BaseColorMap=SignBase
//                                      (_MainTex is mainTexture)
//     mesh NAME                                 a Mesh
//     clip NAME [length=SECONDS] [isLooping=true]   an AnimationClip (length 1 by default)
//     audio NAME [length=SECONDS]               an AudioClip
//     prefab NAME [inactive] [member=value ...] a GameObject tree; the root is named NAME
// - The lines under a prefab are indented with spaces; what a line belongs to is the nearest line
//   above it that is less indented:
//     + TYPE [member=value ...]        a component on that object. TYPE is the simple or full name
//                                      of a Component type of the Stubs assembly (any loaded
//                                      assembly by full name). "+ RectTransform" turns the object's
//                                      Transform into a RectTransform; "+ Transform ..." sets the
//                                      existing one.
//     CHILD [inactive] [member=value ...]   a child object named CHILD
//   e.g.
//     prefab Sign
//       + MeshRenderer sharedMaterial=SignMat
//       + MeshFilter sharedMesh=SignMesh
//       Back inactive layer=3
//         + Transform localPosition=0,0,0.005 localRotation=0,180,0
// - member=value sets a field or a property (public or not; exact name first, then any case) of the
//   asset, component or GameObject (layer=3, tag=Player). Values with spaces go in double quotes
//   (text="Press V", \" and \\ inside). The value is read by the member's type:
//     int, float, double, bool (true/false), string, enum (a member name), Vector2 "x,y",
//     Vector3 "x,y,z", Quaternion "x,y,z" (Euler degrees), Rect "x,y,width,height",
//     Color / Color32 "#rrggbbaa" or "#rrggbb", null,
//     a reference: NAME of an asset of this bundle of a fitting type (for a component-typed member,
//     a prefab NAME gives that prefab's component), or @PATH an object of the same prefab ("@" the
//     root, "@Content/View" a descendant): the GameObject, or its component of the member's type.
// Prefabs stay out of the live scene: their components get no Awake, Update or any message until
// Object.Instantiate copies them into it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine;

public sealed class AssetBundle : Object
{
    private readonly List<Object> _assets = new();

    private AssetBundle()
    {
    }

    // Gives null (and logs an error, as Unity does) when the file is missing or malformed.
    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogError($"Unable to open archive file: {path}");
            return null!;
        }
        var bundle = new AssetBundle { name = Path.GetFileName(path) };
        try
        {
            new BundleReader(bundle._assets).Read(File.ReadAllLines(path));
        }
        catch (FormatException ex)
        {
            Debug.LogError($"Failed to read the AssetBundle '{path}': {ex.Message}");
            return null!;
        }
        return bundle;
    }

    public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

    public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

    public Object LoadAsset(string name, Type type)
    {
        Object? found = _assets.FirstOrDefault(a => a.name == name && type.IsInstanceOfType(a))
            ?? _assets.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(a));
        return found!;
    }

    public bool Contains(string name) => _assets.Any(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));

    public string[] GetAllAssetNames() => _assets.Select(a => a.name).ToArray();

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects)
        {
            foreach (Object asset in _assets)
            {
                DestroyNow(asset);
            }
        }
        _assets.Clear();
        _destroyed = true;
    }
}

internal sealed class BundleReader
{
    private static Dictionary<string, Type?>? s_componentTypes;

    private readonly List<Object> _assets;
    // Settings are applied once every asset exists, so references may point anywhere in the file.
    private readonly List<(object Target, string Key, string Value, int Line, GameObject? Root)> _settings = new();
    private readonly List<(string Name, string Texture, List<string> Extra, int Line)> _sprites = new();

    public BundleReader(List<Object> assets)
    {
        _assets = assets;
    }

    public void Read(string[] lines)
    {
        bool building = GameObject.s_buildingPrefab;
        GameObject.s_buildingPrefab = true;
        try
        {
            ReadLines(lines);
            foreach ((string name, string texture, List<string> rest, int line) in _sprites)
            {
                var tex = (Texture2D)Resolve(texture, typeof(Texture2D), null, line)!;
                Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                _assets.Add(sprite);
                Settings(sprite, rest, line, null);
            }
            foreach ((object target, string key, string value, int line, GameObject? root) in _settings)
            {
                Set(target, key, value, line, root);
            }
        }
        finally
        {
            GameObject.s_buildingPrefab = building;
        }
    }

    private void ReadLines(string[] lines)
    {
        GameObject? root = null;
        var stack = new Stack<(int Indent, GameObject Object)>();
        for (int i = 0; i < lines.Length; i++)
        {
            int number = i + 1;
            string text = lines[i];
            string trimmed = text.TrimStart();
            if (trimmed.Length == 0 || trimmed[0] == '#')
            {
                continue;
            }
            int indent = text.Length - trimmed.Length;
            List<string> tokens = Tokenize(trimmed, number);
            if (indent == 0)
            {
                root = Declare(tokens, number);
                stack.Clear();
                if (root is not null)
                {
                    stack.Push((0, root));
                }
                continue;
            }
            if (root is null)
            {
                throw new FormatException($"line {number}: an indented line outside a prefab.");
            }
            while (stack.Peek().Indent >= indent)
            {
                stack.Pop();
            }
            GameObject owner = stack.Peek().Object;
            if (tokens[0] == "+")
            {
                if (tokens.Count < 2)
                {
                    throw new FormatException($"line {number}: '+' needs a component type.");
                }
                Component component = AddComponent(owner, tokens[1], number);
                Settings(component, tokens.Skip(2), number, root);
            }
            else
            {
                var child = new GameObject(tokens[0]);
                child.transform.SetParent(owner.transform, false);
                ObjectFlags(child, tokens.Skip(1), number, root);
                stack.Push((indent, child));
            }
        }
    }

    // Creates the asset a column-0 line declares; returns the root of a prefab, else null.
    private GameObject? Declare(List<string> t, int line)
    {
        string kind = t[0];
        string name = t.Count > 1 ? t[1] : throw new FormatException($"line {line}: '{kind}' needs a name.");
        switch (kind)
        {
            case "texture":
            {
                if (t.Count < 6)
                {
                    throw new FormatException($"line {line}: texture NAME WIDTH HEIGHT FORMAT COLOUR.");
                }
                var format = (TextureFormat)Convert(t[4], typeof(TextureFormat), null, line)!;
                var texture = new Texture2D(Int(t[2], line), Int(t[3], line), format, false) { name = name };
                texture.Fill((Color32)Convert(t[5], typeof(Color32), null, line)!);
                _assets.Add(texture);
                Settings(texture, t.Skip(6), line, null);
                return null;
            }
            case "sprite":
                if (t.Count < 3)
                {
                    throw new FormatException($"line {line}: sprite NAME TEXTURE.");
                }
                _sprites.Add((name, t[2], t.Skip(3).ToList(), line));
                return null;
            case "material":
            {
                var material = new Material((Shader)null!) { name = name };
                _assets.Add(material);
                foreach (string token in t.Skip(2))
                {
                    (string key, string value) = Split(token, line);
                    _settings.Add((material, "#texture " + key, value, line, null));
                }
                return null;
            }
            case "mesh":
                Add(new Mesh(), name, t, line);
                return null;
            case "clip":
                Add(new AnimationClip(), name, t, line);
                return null;
            case "audio":
                Add(new AudioClip(), name, t, line);
                return null;
            case "prefab":
            {
                var root = new GameObject(name);
                _assets.Add(root);
                ObjectFlags(root, t.Skip(2), line, root);
                return root;
            }
            default:
                throw new FormatException($"line {line}: unknown asset kind '{kind}' (texture, sprite, material, mesh, clip, audio, prefab).");
        }
    }

    private void Add(Object asset, string name, List<string> t, int line)
    {
        asset.name = name;
        _assets.Add(asset);
        Settings(asset, t.Skip(2), line, null);
    }

    private void ObjectFlags(GameObject go, IEnumerable<string> tokens, int line, GameObject root)
    {
        foreach (string token in tokens)
        {
            if (token == "inactive")
            {
                go.SetActive(false);
            }
            else
            {
                (string key, string value) = Split(token, line);
                _settings.Add((go, key, value, line, root));
            }
        }
    }

    private void Settings(object target, IEnumerable<string> tokens, int line, GameObject? root)
    {
        foreach (string token in tokens)
        {
            (string key, string value) = Split(token, line);
            _settings.Add((target, key, value, line, root));
        }
    }

    private static (string, string) Split(string token, int line)
    {
        int eq = token.IndexOf('=');
        if (eq <= 0)
        {
            throw new FormatException($"line {line}: '{token}' is not member=value.");
        }
        return (token.Substring(0, eq), token.Substring(eq + 1));
    }

    private static Component AddComponent(GameObject go, string typeName, int line)
    {
        Type type = ComponentType(typeName) ?? throw new FormatException($"line {line}: no component type '{typeName}'.");
        if (type == typeof(Transform))
        {
            return go.transform;
        }
        return go.AddComponent(type) ?? throw new FormatException($"line {line}: can't add '{typeName}'.");
    }

    private static Type? ComponentType(string name)
    {
        if (s_componentTypes is null)
        {
            var map = new Dictionary<string, Type?>();
            foreach (Type t in typeof(Component).Assembly.GetTypes().Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract))
            {
                map[t.FullName!] = t;
                // A simple name that two types share needs the full name (null marks it).
                map[t.Name] = map.TryGetValue(t.Name, out Type? other) && other != t ? null : t;
            }
            s_componentTypes = map;
        }
        if (s_componentTypes.TryGetValue(name, out Type? found))
        {
            return found;
        }
        return AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType(name))
            .FirstOrDefault(t => t is not null && typeof(Component).IsAssignableFrom(t));
    }

    private void Set(object target, string key, string value, int line, GameObject? root)
    {
        if (key.StartsWith("#texture ", StringComparison.Ordinal))
        {
            ((Material)target).SetTexture(key.Substring(9), (Texture)Resolve(value, typeof(Texture), root, line)!);
            return;
        }
        MemberInfo member = FindMember(target.GetType(), key)
            ?? throw new FormatException($"line {line}: {target.GetType().Name} has no member '{key}'.");
        if (member is PropertyInfo property)
        {
            MethodInfo setter = property.GetSetMethod(true)
                ?? throw new FormatException($"line {line}: {target.GetType().Name}.{key} can't be set.");
            setter.Invoke(target, new[] { Convert(value, property.PropertyType, root, line) });
        }
        else
        {
            var field = (FieldInfo)member;
            field.SetValue(target, Convert(value, field.FieldType, root, line));
        }
    }

    private static MemberInfo? FindMember(Type type, string key)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (bool exact in new[] { true, false })
        {
            for (Type? t = type; t is not null; t = t.BaseType)
            {
                MemberInfo? m = t.GetMembers(flags)
                    .Where(m => m is FieldInfo || (m is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.GetSetMethod(true) is not null))
                    .FirstOrDefault(m => exact ? m.Name == key : string.Equals(m.Name, key, StringComparison.OrdinalIgnoreCase));
                if (m is not null)
                {
                    return m;
                }
            }
        }
        return null;
    }

    private object? Convert(string text, Type type, GameObject? root, int line)
    {
        try
        {
            if (text == "null" && !type.IsValueType)
            {
                return null;
            }
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(int))
            {
                return Int(text, line);
            }
            if (type == typeof(float))
            {
                return float.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(double))
            {
                return double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (type == typeof(ushort))
            {
                return ushort.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(Vector2))
            {
                float[] f = Floats(text, 2);
                return new Vector2(f[0], f[1]);
            }
            if (type == typeof(Vector3))
            {
                float[] f = Floats(text, 3);
                return new Vector3(f[0], f[1], f[2]);
            }
            if (type == typeof(Quaternion))
            {
                float[] f = Floats(text, 3);
                return Quaternion.Euler(f[0], f[1], f[2]);
            }
            if (type == typeof(Rect))
            {
                float[] f = Floats(text, 4);
                return new Rect(f[0], f[1], f[2], f[3]);
            }
            if (type == typeof(Color32))
            {
                return Colour(text);
            }
            if (type == typeof(Color))
            {
                return (Color)Colour(text);
            }
        }
        catch (Exception ex) when (ex is not FormatException)
        {
            throw new FormatException($"line {line}: '{text}' is not a {type.Name}.");
        }
        catch (FormatException)
        {
            throw new FormatException($"line {line}: '{text}' is not a {type.Name}.");
        }
        if (typeof(Object).IsAssignableFrom(type))
        {
            return Resolve(text, type, root, line);
        }
        throw new FormatException($"line {line}: members of type {type.Name} can't be set from a bundle.");
    }

    private Object? Resolve(string text, Type type, GameObject? root, int line)
    {
        GameObject? go;
        if (text.StartsWith('@'))
        {
            if (root is null)
            {
                throw new FormatException($"line {line}: '{text}' points into a prefab, but this is not one.");
            }
            string path = text.Substring(1);
            Transform? found = path.Length == 0 ? root.transform : root.transform.Find(path);
            go = found is null ? null : found.gameObject;
            if (go is null)
            {
                throw new FormatException($"line {line}: no object '{path}' in prefab '{root.name}'.");
            }
        }
        else
        {
            Object? asset = _assets.FirstOrDefault(a => a.name == text && type.IsInstanceOfType(a));
            if (asset is not null)
            {
                return asset;
            }
            go = typeof(Component).IsAssignableFrom(type)
                ? _assets.OfType<GameObject>().FirstOrDefault(a => a.name == text)
                : null;
            if (go is null)
            {
                throw new FormatException($"line {line}: no {type.Name} '{text}' in the bundle.");
            }
        }
        if (type.IsInstanceOfType(go))
        {
            return go;
        }
        return go.GetComponent(type) ?? throw new FormatException($"line {line}: '{text}' has no {type.Name}.");
    }

    private static int Int(string text, int line)
        => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
            ? value
            : throw new FormatException($"line {line}: '{text}' is not a whole number.");

    private static float[] Floats(string text, int count)
    {
        string[] parts = text.Split(',');
        if (parts.Length != count)
        {
            throw new FormatException();
        }
        return parts.Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
    }

    private static Color32 Colour(string text)
    {
        string hex = text.TrimStart('#');
        if (hex.Length == 6)
        {
            hex += "ff";
        }
        if (hex.Length != 8)
        {
            throw new FormatException();
        }
        byte B(int i) => byte.Parse(hex.AsSpan(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return new Color32(B(0), B(1), B(2), B(3));
    }

    // Splits on spaces; double quotes keep spaces and are removed (\" and \\ escape inside them).
    private static List<string> Tokenize(string text, int line)
    {
        var tokens = new List<string>();
        var current = new StringBuilder();
        bool quoted = false;
        bool any = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted && c == '\\' && i + 1 < text.Length)
            {
                current.Append(text[++i]);
            }
            else if (c == '"')
            {
                quoted = !quoted;
                any = true;
            }
            else if (!quoted && char.IsWhiteSpace(c))
            {
                if (current.Length > 0 || any)
                {
                    tokens.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
            }
            else
            {
                current.Append(c);
            }
        }
        if (quoted)
        {
            throw new FormatException($"line {line}: a quote is not closed.");
        }
        if (current.Length > 0 || any)
        {
            tokens.Add(current.ToString());
        }
        return tokens;
    }
}
