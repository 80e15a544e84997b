using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;

namespace MuchBetterEmotes;

/// <summary>
/// Binds and exposes the plugin's settings.
/// </summary>
internal static class ConfigManager
{
    // Slowing to nothing stops the griddy and the prisyadka dead.
    private const float MinSpeed = 0.05f;

    private static class Sections
    {
        public const string Emotes = "1. Emotes";
        public const string Movement = "2. Movement";
        public const string Wheel = "3. Wheel";
        public const string Sign = "4. Sign";
    }

    /// <summary>Whether the player can perform Middle Finger emote.</summary>
    public static ConfigEntry<bool> MiddleFinger { get; private set; } = null!;

    /// <summary>Whether the player can perform each emote.</summary>
    public static ConfigEntry<bool> Clap { get; private set; } = null!;
    public static ConfigEntry<bool> Shy { get; private set; } = null!;

    /// <summary>Whether the player can perform Griddy emote.</summary>
    public static ConfigEntry<bool> Griddy { get; private set; } = null!;
    public static ConfigEntry<bool> Twerk { get; private set; } = null!;
    public static ConfigEntry<bool> Salute { get; private set; } = null!;

    /// <summary>Whether the player can perform Prisyadka emote.</summary>
    public static ConfigEntry<bool> Prisyadka { get; private set; } = null!;

    /// <summary>Whether the player can show a sign.</summary>
    public static ConfigEntry<bool> Sign { get; private set; } = null!;

    public static ConfigEntry<bool> ThumbsUp { get; private set; } = null!;
    public static ConfigEntry<bool> Wave { get; private set; } = null!;
    public static ConfigEntry<bool> SixSeven { get; private set; } = null!;

    /// <summary>Whether standing emotes let the player walk.</summary>
    public static ConfigEntry<bool> MoveWhileEmoting { get; private set; } = null!;

    /// <summary>Whether to hide the held item while emoting.</summary>
    public static ConfigEntry<bool> HideHeldItem { get; private set; } = null!;

    /// <summary>Whether the signs shows others players' drawings.</summary>
    public static ConfigEntry<bool> ShowOthers { get; private set; } = null!;

    /// <summary>Whether other players see a sign as it is being drawn.</summary>
    public static ConfigEntry<bool> ShowWhileDrawing { get; private set; } = null!;

    /// <summary>Whether the drawing is kept when the panel closes.</summary>
    public static ConfigEntry<bool> RememberDrawing { get; private set; } = null!;

    /// <summary>Walk speed during the griddy.</summary>
    public static ConfigEntry<float> GriddySpeed { get; private set; } = null!;

    /// <summary>Walk speed during the prisyadka.</summary>
    public static ConfigEntry<float> PrisyadkaSpeed { get; private set; } = null!;

    /// <summary>Whether letting the wheel go outside the slots cancels the emote.</summary>
    public static ConfigEntry<bool> StopOutside { get; private set; } = null!;

    /// <summary>How far the controller stick must tilt to pick an emote.</summary>
    public static ConfigEntry<float> Deadzone { get; private set; } = null!;

    /// <summary>Binds every setting and applies the signs setting.</summary>
    public static void Initialize(ConfigFile config)
    {
        // Saving is held off during binding so the file is written once, after orphans are
        // cleared.
        config.SaveOnConfigSet = false;

        MiddleFinger = config.Bind(Sections.Emotes, "Middle Finger", true, "Emote toggle.");
        Clap = config.Bind(Sections.Emotes, "Clap", true, "Emote toggle.");
        Shy = config.Bind(Sections.Emotes, "Shy", true, "Emote toggle.");
        Griddy = config.Bind(Sections.Emotes, "The Griddy", true, "Emote toggle.");
        Twerk = config.Bind(Sections.Emotes, "Twerk", true, "Emote toggle.");
        Salute = config.Bind(Sections.Emotes, "Salute", true, "Emote toggle.");
        Prisyadka = config.Bind(Sections.Emotes, "Prisyadka", true, "Emote toggle.");
        Sign = config.Bind(Sections.Emotes, "Sign", true, "Emote toggle.");
        ThumbsUp = config.Bind(Sections.Emotes, "Thumbs Up", true, "Emote toggle.");
        Wave = config.Bind(Sections.Emotes, "Wave", true, "Emote toggle.");
        SixSeven = config.Bind(Sections.Emotes, "6 7", true, "Emote toggle.");

        MoveWhileEmoting = config.Bind(Sections.Emotes, "Move While Emoting", false, "Lets you walk during every emote.");
        HideHeldItem = config.Bind(Sections.Emotes, "Hide Held Item", true, "Hides item in players hand while emoting.");

        // Speeds are clamped to MinSpeed..1; a value below the floor is raised to 0.05.
        GriddySpeed = config.Bind(Sections.Movement, "Griddy Speed", Constants.Emotes.GriddySpeed, new ConfigDescription("Walk speed during the Griddy. REQUIRES 'The Griddy' SET TO TRUE.", new AcceptableValueRange<float>(MinSpeed, 1f)));
        PrisyadkaSpeed = config.Bind(Sections.Movement, "Prisyadka Speed", Constants.Emotes.PrisyadkaSpeed, new ConfigDescription("Walk speed during Prisyadka. REQUIRES 'Prisyadka' SET TO TRUE.", new AcceptableValueRange<float>(MinSpeed, 1f)));

        StopOutside = config.Bind(Sections.Wheel, "Stop Outside Slots", true, "Releasing the wheel outside the slots stops your emote.");
        // Capped at 0.9 so a full tilt can always leave the deadzone.
        Deadzone = config.Bind(Sections.Wheel, "Controller Deadzone", 0.25f, new ConfigDescription("Fraction of full tilt the right stick needs to pick slot. Letting go inside it cancels.", new AcceptableValueRange<float>(0f, 0.9f)));

        ShowOthers = config.Bind(Sections.Sign, "Show Other Players Drawings", true, "If false, keeps other players signs empty for you. If true, signs shows their drawings when they show the sign.");
        ShowWhileDrawing = config.Bind(Sections.Sign, "Show While Drawing", false, "If true, other players see each line as you draw. If false, they see your drawing only when you show the sign.");
        RememberDrawing = config.Bind(Sections.Sign, "Remember Drawing", true, "Saves your drawing when panel closes.");

        // Must run before Save, or the orphaned entries are written back to the file.
        ClearOrphanedEntries(config);
        config.Save();
        config.SaveOnConfigSet = true;

        // Copies the current value once at start, since SettingChanged only fires on later
        // changes.
        SignCanvases.ShowOthers = ShowOthers.Value;
        ShowOthers.SettingChanged += OnShowChanged;

        LethalConfigCompat.Register(config);
    }

    /// <summary>True if the player can perform an emote by its input.</summary>
    public static bool Enabled(int emote) => emote switch
    {
        3 or 1003 => MiddleFinger.Value,
        4 or 1004 => Clap.Value,
        5 => Shy.Value,
        6 => Griddy.Value,
        7 => Twerk.Value,
        8 => Salute.Value,
        9 => Prisyadka.Value,
        10 or 1010 => Sign.Value,
        11 => ThumbsUp.Value,
        12 => Wave.Value,
        13 => SixSeven.Value,
        _ => true,
    };

    // A flipped toggle shows or hides others' signs straight away.
    private static void OnShowChanged(object? sender, EventArgs args)
    {
        SignCanvases.ShowOthers = ShowOthers.Value;
    }

    // Drops entries no setting uses any longer; older versions left theirs there.
    private static void ClearOrphanedEntries(ConfigFile config)
    {
        try
        {
            PropertyInfo? property = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries");
            // The dictionary is reached by name through reflection; if the property is absent or
            // typed otherwise, nothing is cleared.
            if (property?.GetValue(config) is System.Collections.Generic.Dictionary<ConfigDefinition, string> orphans)
            {
                orphans.Clear();
            }
        }
        catch (Exception ex)
        {
            // Harmless - just leaves the orphaned entries in place.
            Plugin.Log.LogWarning($"Could not clear orphaned config entries: {ex.Message}");
        }
    }
}
