/*
 * Registers the plugin's bool and float settings with LethalConfig when that mod is loaded.
 * Register checks for the mod once and caches the result in _present. It then hands the work to
 * RegisterEntries, which is the only method that touches LethalConfig's types, and logs any
 * failure as a warning instead of letting it escape. Each entry becomes a checkbox or a slider.
 */
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using LethalConfig;
using LethalConfig.ConfigItems;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MuchBetterEmotes;

/// <summary>
/// Hands the plugin's settings to LethalConfig.
/// </summary>
internal static class LethalConfigCompat
{
    private static bool? _present;

    /// <summary>
    /// The ??= runs the plugin lookup on the first access only; later calls read the cached field.
    /// </summary>
    private static bool Present => _present ??= Chainloader.PluginInfos.ContainsKey(ModGUIDs.LethalConfig);

    /// <summary>Registers each of the plugin's settings with LethalConfig.</summary>
    public static void Register(ConfigFile config)
    {
        if (!Present)
            return;

        try
        {
            RegisterEntries(config);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning($"Failed to register settings with LethalConfig: {ex.Message}");
        }
    }

    // Noinline keeps the LethalConfig types unloaded when LethalConfig is not installed.
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    private static void RegisterEntries(ConfigFile config)
    {
        // Sets the mod's description in the LethalConfig menu.
        AssemblyDescriptionAttribute? descriptionAttribute = typeof(Plugin).Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
        if (descriptionAttribute != null)
            LethalConfigManager.SetModDescription(descriptionAttribute.Description);

        // Walks the entries bound at this moment, so Register must run after every Bind call, as
        // ConfigManager.Initialize does.
        foreach (var entry in config)
        {
            // Entries of any type other than bool or float are skipped.
            switch (entry.Value)
            {
                case ConfigEntry<bool> toggle:
                    LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(toggle, requiresRestart: false));
                    break;
                case ConfigEntry<float> slider:
                    LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(slider, requiresRestart: false));
                    break;
            }
        }
    }
}
