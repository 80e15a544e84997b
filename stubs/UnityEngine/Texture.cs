// Stand-in for UnityEngine's Texture, Texture2D, Sprite, Material and Shader (Unity can't be had
// here). A Texture2D keeps real pixel bytes in its format; Apply copies them to what is "shown"
// (the GPU copy), which the host reads with ShownPixels32().
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine;

public enum TextureFormat
{
    Alpha8 = 1,
    RGB24 = 3,
    RGBA32 = 4,
    ARGB32 = 5,
    R8 = 63,
    BGRA32 = 14,
}

public enum FilterMode
{
    Point,
    Bilinear,
    Trilinear,
}

public enum TextureWrapMode
{
    Repeat,
    Clamp,
    Mirror,
    MirrorOnce,
}

public class Texture : Object
{
    public virtual int width { get; set; }

    public virtual int height { get; set; }

    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

    public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
}

public sealed class Texture2D : Texture
{
    private readonly int _width;
    private readonly int _height;
    private byte[] _data;
    private byte[] _shown;

    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
    {
    }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
    {
    }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
    {
        _width = width;
        _height = height;
        format = textureFormat;
        _data = new byte[width * height * BytesPerPixel(textureFormat)];
        _shown = (byte[])_data.Clone();
    }

    public override int width
    {
        get => _width;
        set => throw new UnityException("Can't set width of a Texture2D.");
    }

    public override int height
    {
        get => _height;
        set => throw new UnityException("Can't set height of a Texture2D.");
    }

    public TextureFormat format { get; }

    public bool isReadable { get; private set; } = true;

    public int mipmapCount => 1;

    private static int BytesPerPixel(TextureFormat format) => format switch
    {
        TextureFormat.Alpha8 or TextureFormat.R8 => 1,
        TextureFormat.RGB24 => 3,
        TextureFormat.RGBA32 or TextureFormat.ARGB32 or TextureFormat.BGRA32 => 4,
        _ => throw new ArgumentException($"Texture format {format} is not supported by this stand-in."),
    };

    private void CheckReadable()
    {
        if (!isReadable)
        {
            throw new UnityException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts.");
        }
    }

    public Color32[] GetPixels32() => GetPixels32(0);

    public Color32[] GetPixels32(int miplevel)
    {
        CheckReadable();
        return ToColors(_data);
    }

    public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);

    public void SetPixels32(Color32[] colors, int miplevel)
    {
        CheckReadable();
        if (colors.Length != _width * _height)
        {
            throw new ArgumentException($"SetPixels32 called with invalid number of pixels in the array ({colors.Length}, not {_width * _height}).");
        }
        int bpp = BytesPerPixel(format);
        for (int i = 0; i < colors.Length; i++)
        {
            Color32 c = colors[i];
            Span<byte> p = _data.AsSpan(i * bpp, bpp);
            switch (format)
            {
                case TextureFormat.RGBA32: p[0] = c.r; p[1] = c.g; p[2] = c.b; p[3] = c.a; break;
                case TextureFormat.ARGB32: p[0] = c.a; p[1] = c.r; p[2] = c.g; p[3] = c.b; break;
                case TextureFormat.BGRA32: p[0] = c.b; p[1] = c.g; p[2] = c.r; p[3] = c.a; break;
                case TextureFormat.RGB24: p[0] = c.r; p[1] = c.g; p[2] = c.b; break;
                case TextureFormat.Alpha8: p[0] = c.a; break;
                case TextureFormat.R8: p[0] = c.r; break;
            }
        }
    }

    private Color32[] ToColors(byte[] data)
    {
        int bpp = BytesPerPixel(format);
        var colors = new Color32[_width * _height];
        for (int i = 0; i < colors.Length; i++)
        {
            ReadOnlySpan<byte> p = data.AsSpan(i * bpp, bpp);
            colors[i] = format switch
            {
                TextureFormat.RGBA32 => new Color32(p[0], p[1], p[2], p[3]),
                TextureFormat.ARGB32 => new Color32(p[1], p[2], p[3], p[0]),
                TextureFormat.BGRA32 => new Color32(p[2], p[1], p[0], p[3]),
                TextureFormat.RGB24 => new Color32(p[0], p[1], p[2], 255),
                TextureFormat.Alpha8 => new Color32(255, 255, 255, p[0]),
                _ => new Color32(p[0], 0, 0, 255),
            };
        }
        return colors;
    }

    public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
    {
        CheckReadable();
        ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(data.AsSpan(sourceDataStartIndex));
        if (bytes.Length < _data.Length)
        {
            throw new ArgumentException($"SetPixelData: the data holds {bytes.Length} bytes, the texture needs {_data.Length}.");
        }
        bytes.Slice(0, _data.Length).CopyTo(_data);
    }

    public void SetPixelData<T>(NativeArray<T> data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        => SetPixelData(data.ToArray(), mipLevel, sourceDataStartIndex);

    // A view over the texture's own bytes: writes through it change the texture (as in Unity).
    public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct
    {
        CheckReadable();
        return new NativeArray<T>(_data);
    }

    public NativeArray<T> GetRawTextureData<T>() where T : struct => GetPixelData<T>(0);

    public byte[] GetRawTextureData()
    {
        CheckReadable();
        return (byte[])_data.Clone();
    }

    public void Apply() => Apply(true, false);

    public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);

    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
        CheckReadable();
        Buffer.BlockCopy(_data, 0, _shown, 0, _data.Length);
        if (makeNoLongerReadable)
        {
            isReadable = false;
        }
    }

    // Host side (no Unity counterpart): the pixels as last applied, i.e. what a renderer shows.
    public Color32[] ShownPixels32() => ToColors(_shown);

    // Fills every pixel with one colour (bundle textures are placeholders of one colour).
    internal void Fill(Color32 color)
    {
        var colors = new Color32[_width * _height];
        Array.Fill(colors, color);
        SetPixels32(colors);
        Apply(false);
    }

    internal override Object CloneAsset()
    {
        var copy = (Texture2D)base.CloneAsset();
        copy._data = (byte[])_data.Clone();
        copy._shown = (byte[])_shown.Clone();
        return copy;
    }
}

public sealed class Sprite : Object
{
    private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
    {
        this.texture = texture;
        this.rect = rect;
        this.pivot = pivot;
        this.pixelsPerUnit = pixelsPerUnit;
    }

    public Texture2D texture { get; }

    public Rect rect { get; }

    public Vector2 pivot { get; }

    public float pixelsPerUnit { get; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        => new(texture, rect, pivot, pixelsPerUnit);
}

public sealed class Shader : Object
{
    private static readonly Dictionary<string, int> s_ids = new();

    private Shader(string name)
    {
        this.name = name;
    }

    public static Shader Find(string name) => new(name);

    public static int PropertyToID(string name)
    {
        lock (s_ids)
        {
            if (!s_ids.TryGetValue(name, out int id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }
    }

    internal static string NameOf(int id)
    {
        lock (s_ids)
        {
            foreach (KeyValuePair<string, int> pair in s_ids)
            {
                if (pair.Value == id)
                {
                    return pair.Key;
                }
            }
        }
        return "#" + id;
    }
}

// Keeps the textures set on it by property name; "_MainTex" is mainTexture.
public class Material : Object
{
    private Dictionary<string, Texture?> _textures = new();

    public Material(Shader shader)
    {
        this.shader = shader;
        name = "";
    }

    public Material(Material source)
    {
        shader = source.shader;
        name = source.name;
        _textures = new Dictionary<string, Texture?>(source._textures);
    }

    public Shader shader { get; set; }

    public Texture mainTexture
    {
        get => GetTexture("_MainTex");
        set => SetTexture("_MainTex", value);
    }

    public void SetTexture(string name, Texture value) => _textures[name] = value;

    public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);

    public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture? t) ? t! : null!;

    public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));

    public bool HasProperty(string name) => _textures.ContainsKey(name);

    internal override Object CloneAsset() => new Material(this);
}
