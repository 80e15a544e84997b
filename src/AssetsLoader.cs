using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace MuchBetterEmotes;

/// <summary>
/// Loads the plugin's clips, sounds, prefabs and textures from its asset bundle.
/// </summary>
internal static class AssetsLoader
{
    /// <summary>True if the bundle's <c>SignBase</c> texture arrived intact and the panel prefab is present.</summary>
    public static bool CanDraw { get => BasePixels != null && PanelPrefab != null; }

    /// <summary>True if every clip from the bundle was found.</summary>
    public static bool TryLoad()
    {
        // Falls back to an empty folder so a missing assembly location yields a relative path
        // instead of a null argument.
        string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
        string path = Path.Combine(folder, Constants.Assets.Bundle);

        if (!File.Exists(path))
        {
            Plugin.Log.LogError($"Could not find the asset bundle at '{path}'.");
            return false;
        }

        AssetBundle? bundle = AssetBundle.LoadFromFile(path);
        if (bundle == null)
        {
            Plugin.Log.LogError($"Could not load the asset bundle at '{path}'.");
            return false;
        }

        bool incomplete = false;
        // Sized to hold index 0 for the rest clip plus each emote's input; a def whose input is 15
        // or more would throw here.
        AnimationClip?[] found = new AnimationClip?[15];

        // Slot 0 is the rest pose that Blend keeps a small floor of weight on.
        AnimationClip? rest = Load<AnimationClip>(bundle, "EmoteRest");
        if (rest != null)
            found[0] = rest;
        else
            incomplete = true;

        // A missing clip marks the load incomplete but the loop goes on, so every missing name is
        // logged in one pass.
        for (int i = 0; i < EmoteDefs.All.Count; i++)
        {
            EmoteDef def = EmoteDefs.All[i];
            AnimationClip? clip = Load<AnimationClip>(bundle, def.Clip);
            if (clip != null)
                found[def.Input] = clip;
            else
                incomplete = true;
        }

        List<AudioClip> claps = new();
        // Missing clap sounds are skipped rather than failing the load, so Claps may be shorter
        // than the name list or empty.
        for (int i = 0; i < Constants.Assets.Claps.Length; i++)
        {
            AudioClip? clip = Load<AudioClip>(bundle, Constants.Assets.Claps[i]);
            if (clip != null)
                claps.Add(clip);
        }

        Claps = claps.ToArray();

        // The prefabs and textures below load even when clips are missing; their consumers check
        // for null themselves.
        SignPrefab = Load<GameObject>(bundle, Constants.Assets.Sign)!;
        LegsPrefab = Load<GameObject>(bundle, Constants.Assets.Legs)!;
        WheelPrefab = Load<GameObject>(bundle, Constants.Assets.Wheel)!;

        PanelPrefab = Load<GameObject>(bundle, Constants.Assets.Panel)!;
        Texture2D? baseTexture = Load<Texture2D>(bundle, Constants.Assets.SignBase);
        if (baseTexture != null)
            BasePixels = ReadPixels(baseTexture);
        Texture2D? glyphTexture = Load<Texture2D>(bundle, Constants.Assets.Glyphs);
        if (glyphTexture != null)
            Glyphs = ReadGlyphs(glyphTexture);

        // Clips stays empty on failure, so callers never see a partly filled clip table.
        if (incomplete)
            return false;

        Clips = found!;
        return true;
    }

    /// <summary>The loaded clip for each input the wheel can pick.</summary>
    public static AnimationClip?[] Clips { get; private set; } = Array.Empty<AnimationClip>();

    /// <summary>The loaded clap sounds.</summary>
    public static AudioClip[] Claps { get; private set; } = Array.Empty<AudioClip>();

    /// <summary>The sign prefab, or null if it is missing.</summary>
    public static GameObject? SignPrefab { get; private set; }

    /// <summary>The legs prefab, or null if it is missing.</summary>
    public static GameObject? LegsPrefab { get; private set; }

    /// <summary>The sign panel's base pixels, or null if the texture is missing or malformed.</summary>
    public static uint[]? BasePixels { get; private set; }

    /// <summary>The pen glyph alphas, or null if the texture is missing or malformed.</summary>
    public static GlyphFont? Glyphs { get; private set; }

    /// <summary>True if the glyphs are present, so the pen can type.</summary>
    public static bool CanType { get => Glyphs != null; }

    /// <summary>The emote wheel's prefab, or null if it is missing.</summary>
    public static GameObject? WheelPrefab { get; private set; }

    /// <summary>The sign panel's model, or null if it is missing.</summary>
    public static GameObject? PanelPrefab { get; private set; }

    /// <summary>
    /// Logs each missing asset by type and name and returns null rather than throwing.
    /// </summary>
    private static T? Load<T>(AssetBundle bundle, string name) where T : UnityEngine.Object
    {
        T? asset = bundle.LoadAsset<T>(name);
        if (asset == null)
            Plugin.Log.LogError($"Could not find {typeof(T).Name} '{name}' in the asset bundle.");
        return asset;
    }

    /// <summary>Reads the glyph texture's alpha, flipped top-down, into a glyph font, or null if it is unusable.</summary>
    private static GlyphFont? ReadGlyphs(Texture2D texture)
    {
        int width = texture.width;
        int height = texture.height;

        try
        {
            Color32[] pixels = texture.GetPixels32();
            byte[] alphas = new byte[pixels.Length];
            // Row y of the output reads row height-1-y of the texture, because GetPixels32 starts
            // at the bottom row; with height 96, output row 0 comes from texture row 95.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    alphas[(y * width) + x] = pixels[((height - 1 - y) * width) + x].a;

            // The sizes in the log message below are the only ones GlyphFont accepts, so its
            // rejection is reported as a size mismatch.
            if (GlyphFont.TryCreate(alphas, width, height, out GlyphFont? font))
                return font;

            Plugin.Log.LogError($"Could not use Texture2D 'SignGlyphs' because it is {width} x {height} and not 128 x 96.");
            return null;
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Could not read Texture2D 'SignGlyphs': {ex.Message}");
            return null;
        }
    }

    /// <summary>Reads a readable 512 x 340 RGBA32 texture, or null if it is malformed.</summary>
    private static uint[]? ReadPixels(Texture2D texture)
    {
        try
        {
            // The exact size and format are checked first so each uint below is one RGBA32 pixel
            // and the array holds 512 * 340 = 174080 entries.
            if (texture.width != Constants.Draw.Width || texture.height != Constants.Draw.Height || texture.format != TextureFormat.RGBA32)
            {
                Plugin.Log.LogError($"Could not use Texture2D 'SignBase' because it is {texture.width} x {texture.height} {texture.format} and not {Constants.Draw.Width} x {Constants.Draw.Height} RGBA32.");
                return null;
            }

            // Copies out of the native array so the pixels outlive the texture's own buffer.
            return texture.GetPixelData<uint>(0).ToArray();
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Could not read Texture2D 'SignBase': {ex.Message}");
            return null;
        }
    }
}
