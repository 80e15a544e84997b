// Stand-in for UnityEngine.AssetBundle. A real bundle is built by the Unity editor; this one reads
// a TEXT bundle file in the format below.
//
// THE TEXT BUNDLE FORMAT
// - Blank lines and lines starting with '#' are skipped.
// - Each line at column 0 declares one asset (LoadAsset<T> picks by name and type):
//     texture NAME WIDTH HEIGHT FORMAT COLOUR [member=value ...]   a Texture2D of one colour,
//                                      e.g. texture SignBase 512 340 RGBA32 #ffffffff
//     sprite NAME TEXTURE                       a Sprite over the whole texture, pivot centred
//     material NAME [PROPERTY=TEXTURE ...]      e.g. material SignMat _BaseColorMap=SignBase
//     mesh NAME                                 a Mesh
//     clip NAME [member=value ...]              an AnimationClip, e.g. isLooping=true
//     audio NAME [member=value ...]             an AudioClip, e.g. length=0.3
//     prefab NAME                               a GameObject tree; the root is named NAME
// - The lines under a prefab are indented with spaces; what a line belongs to is the nearest line
//   above it that is less indented:
//     + TYPE [member=value ...]        a component (simple name of a Component type of this
//                                      assembly; "+ RectTransform" replaces the Transform)
//     CHILD [inactive]                 a child object named CHILD
// - member=value sets a field or property (public or not). Values with spaces go in double quotes
//   (text="Put away"). Value forms: float, bool, string, enum member name, Vector2 "x,y",
//   Color "#rrggbbaa", or the NAME of an asset of this bundle (sharedMesh=SignMesh).
// Prefabs stay out of the live scene: their components get no messages until Object.Instantiate
// copies them into it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public sealed class AssetBundle : Object
{
    private readonly List<Object> _assets = new();

    // Gives null (and logs an error, as Unity does) when the file is missing or malformed.
    public static AssetBundle LoadFromFile(string path)
    {
        var bundle = new AssetBundle { name = Path.GetFileName(path) };
        try
        {
            new BundleReader(bundle._assets).Read(File.ReadAllLines(path));
        }
        catch (Exception ex) when (ex is FormatException or IOException)
        {
            Debug.LogError($"Failed to read the AssetBundle '{path}': {ex.Message}");
            return null!;
        }
        return bundle;
    }

    public T LoadAsset<T>(string name) where T : Object
        => (T)_assets.FirstOrDefault(a => a.name == name && a is T)!;
}

internal sealed class BundleReader
{
    private readonly List<Object> _assets;
    // Applied once every asset exists, so a value may name an asset declared further down.
    private readonly List<Action> _settings = new();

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
            _settings.ForEach(set => set());
        }
        finally
        {
            GameObject.s_buildingPrefab = building;
        }
    }

    private void ReadLines(string[] lines)
    {
        var stack = new Stack<(int Indent, GameObject Object)>();
        foreach (string text in lines)
        {
            string trimmed = text.TrimStart();
            if (trimmed.Length == 0 || trimmed[0] == '#')
            {
                continue;
            }
            int indent = text.Length - trimmed.Length;
            List<string> t = Tokenize(trimmed);
            if (indent == 0)
            {
                stack.Clear();
                GameObject? root = Declare(t);
                if (root is not null)
                {
                    stack.Push((0, root));
                }
                continue;
            }
            while (stack.Peek().Indent >= indent)
            {
                stack.Pop();
            }
            GameObject owner = stack.Peek().Object;
            if (t[0] == "+")
            {
                Type type = typeof(Component).Assembly.GetTypes().FirstOrDefault(c => c.Name == t[1] && typeof(Component).IsAssignableFrom(c))
                    ?? throw new FormatException($"no component type '{t[1]}'.");
                Settings(owner.AddComponent(type), t.Skip(2));
            }
            else
            {
                var child = new GameObject(t[0]);
                child.transform.SetParent(owner.transform, false);
                child.SetActive(!t.Contains("inactive"));
                stack.Push((indent, child));
            }
        }
    }

    // Creates the asset a column-0 line declares; returns the root of a prefab, else null.
    private GameObject? Declare(List<string> t)
    {
        string name = t[1];
        switch (t[0])
        {
            case "texture":
                var format = (TextureFormat)Enum.Parse(typeof(TextureFormat), t[4]);
                var texture = new Texture2D(int.Parse(t[2]), int.Parse(t[3]), format, false);
                texture.Fill(Colour(t[5]));
                Add(texture, name, t.Skip(6));
                return null;
            case "sprite":
                _settings.Insert(0, () =>
                {
                    var tex = (Texture2D)Find(t[2], typeof(Texture2D));
                    Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    Add(sprite, name, Array.Empty<string>());
                });
                return null;
            case "material":
                var material = new Material((Shader)null!);
                Add(material, name, Array.Empty<string>());
                foreach ((string key, string value) in t.Skip(2).Select(Split))
                {
                    _settings.Add(() => material.SetTexture(key, (Texture)Find(value, typeof(Texture))));
                }
                return null;
            case "mesh":
                Add(new Mesh(), name, t.Skip(2));
                return null;
            case "clip":
                Add(new AnimationClip(), name, t.Skip(2));
                return null;
            case "audio":
                Add(new AudioClip(), name, t.Skip(2));
                return null;
            case "prefab":
                var root = new GameObject(name);
                _assets.Add(root);
                return root;
            default:
                throw new FormatException($"unknown asset kind '{t[0]}'.");
        }
    }

    private void Add(Object asset, string name, IEnumerable<string> settings)
    {
        asset.name = name;
        _assets.Add(asset);
        Settings(asset, settings);
    }

    private void Settings(object target, IEnumerable<string> tokens)
    {
        foreach ((string key, string value) in tokens.Select(Split))
        {
            _settings.Add(() => Set(target, key, value));
        }
    }

    private static (string, string) Split(string token)
    {
        int eq = token.IndexOf('=');
        return eq > 0 ? (token.Substring(0, eq), token.Substring(eq + 1)) : throw new FormatException($"'{token}' is not member=value.");
    }

    private void Set(object target, string key, string value)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        Type type = target.GetType();
        if (type.GetProperty(key, flags) is PropertyInfo property)
        {
            property.SetValue(target, Convert(value, property.PropertyType));
        }
        else if (type.GetField(key, flags) is FieldInfo field)
        {
            field.SetValue(target, Convert(value, field.FieldType));
        }
        else
        {
            throw new FormatException($"{type.Name} has no member '{key}'.");
        }
    }

    private object Convert(string text, Type type)
    {
        if (type == typeof(string))
        {
            return text;
        }
        if (type == typeof(float))
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
        if (type == typeof(bool))
        {
            return bool.Parse(text);
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text);
        }
        if (type == typeof(Vector2))
        {
            float[] f = text.Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new Vector2(f[0], f[1]);
        }
        if (type == typeof(Color))
        {
            return (Color)Colour(text);
        }
        return Find(text, type);
    }

    private Object Find(string name, Type type)
        => _assets.FirstOrDefault(a => a.name == name && type.IsInstanceOfType(a))
            ?? throw new FormatException($"no {type.Name} '{name}' in the bundle.");

    private static Color32 Colour(string text)
    {
        byte B(int i) => byte.Parse(text.AsSpan(1 + i * 2, 2), NumberStyles.HexNumber);
        return new Color32(B(0), B(1), B(2), B(3));
    }

    // Splits on spaces; double quotes keep spaces and are removed ("" is an empty value).
    private static List<string> Tokenize(string text)
    {
        var tokens = new List<string>();
        string current = "";
        bool quoted = false;
        bool any = false;
        foreach (char c in text + " ")
        {
            if (c == '"')
            {
                quoted = !quoted;
                any = true;
            }
            else if (!quoted && c == ' ')
            {
                if (current.Length > 0 || any)
                {
                    tokens.Add(current);
                }
                current = "";
                any = false;
            }
            else
            {
                current += c;
            }
        }
        return tokens;
    }
}
