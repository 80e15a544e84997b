// Stand-in for UnityEngine's Texture, Texture2D, Sprite, Material and Shader. A Texture2D is
// RGBA32 only (the one format the plug-in and the bundle use) and keeps its pixels as Color32.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine;

public enum TextureFormat
{
    RGBA32 = 4,
}

public enum FilterMode
{
    Point,
    Bilinear,
}

public enum TextureWrapMode
{
    Repeat,
    Clamp,
}

public class Texture : Object
{
    public int width { get; protected set; }

    public int height { get; protected set; }

    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

    public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
}

public sealed class Texture2D : Texture
{
    private Color32[] _pixels;

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
    {
        this.width = width;
        this.height = height;
        _pixels = new Color32[width * height];
    }

    public TextureFormat format => TextureFormat.RGBA32;

    public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

    public void SetPixels32(Color32[] colors)
    {
        if (colors.Length != _pixels.Length)
        {
            throw new ArgumentException($"SetPixels32 called with invalid number of pixels in the array ({colors.Length}, not {_pixels.Length}).");
        }
        colors.CopyTo(_pixels, 0);
    }

    // Each T holds whole pixels' bytes (the plug-in passes uint, one RGBA32 pixel each).
    public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        => MemoryMarshal.AsBytes(data.AsSpan(sourceDataStartIndex)).Slice(0, _pixels.Length * 4).CopyTo(MemoryMarshal.AsBytes(_pixels.AsSpan()));

    public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct
        => new(MemoryMarshal.Cast<Color32, T>(_pixels.AsSpan()).ToArray());

    // Nothing goes to a GPU here.
    public void Apply(bool updateMipmaps)
    {
    }

    // Fills every pixel with one colour (bundle textures are placeholders of one colour).
    internal void Fill(Color32 color) => Array.Fill(_pixels, color);

    internal override Object CloneAsset()
    {
        var copy = (Texture2D)base.CloneAsset();
        copy._pixels = (Color32[])_pixels.Clone();
        return copy;
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; } = null!;

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
}

public sealed class Shader : Object
{
    public static Shader Find(string name) => new() { name = name };
}

// Keeps the textures set on it by property name.
public class Material : Object
{
    private Dictionary<string, Texture> _textures = new();

    public Material(Shader shader)
    {
        this.shader = shader;
        name = "";
    }

    public Material(Material source)
    {
        shader = source.shader;
        name = source.name;
        _textures = new Dictionary<string, Texture>(source._textures);
    }

    public Shader shader { get; set; }

    public void SetTexture(string name, Texture value) => _textures[name] = value;

    public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture? t) ? t : null!;

    internal override Object CloneAsset() => new Material(this);
}
