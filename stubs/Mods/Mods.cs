// Host helper (no such type in BepInEx): loads other mods' stand-in plug-ins into the Chainloader by short
// name, for the example's `--with lethalconfig,toomanyemotes,lcvr,firstpersonview`.
using System;
using BepInEx;
using BepInEx.Bootstrap;

public static class Mods
{
    public static readonly string[] Names = { "lethalconfig", "toomanyemotes", "lcvr", "firstpersonview" };

    /// <summary>Loads the named mod's plug-in (its GameObject, component and PluginInfo).</summary>
    public static PluginInfo Register(string name)
    {
        Type type = name.Trim().ToLowerInvariant() switch
        {
            "lethalconfig" => typeof(LethalConfig.LethalConfigPlugin),
            "toomanyemotes" => typeof(TooManyEmotes.Plugin),
            "lcvr" => typeof(LCVR.Plugin),
            "firstpersonview" => typeof(FirstPersonView.Plugin),
            _ => throw new ArgumentException($"Unknown mod '{name}'; known: {string.Join(", ", Names)}"),
        };
        return Chainloader.LoadPlugin(type);
    }
}
