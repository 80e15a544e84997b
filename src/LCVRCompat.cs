/*
 * Reports whether LCVR is running in VR. The check runs on the first read of InVR and its answer
 * is cached for the rest of the session. Init looks LCVR up among BepInEx's loaded plugins, then
 * TryRead finds its static Flags property and tests the VR flag through reflection. A missing
 * plugin, type or member, or an exception, leaves the answer false, and every case except an
 * absent plugin logs a warning.
 */
using BepInEx;
using BepInEx.Bootstrap;
using System;
using System.Reflection;

namespace MuchBetterEmotes;

/// <summary>
/// Reads LCVR's VR flag, if LCVR is installed.
/// </summary>
internal static class LCVRCompat
{
    private const string PluginType = "LCVR.Plugin";
    private const string FlagsType = "LCVR.Flags";
    private const string FlagsMember = "Flags";
    private const string VRMember = "VR";

    private static bool _ready;
    private static bool _inVR;

    /// <summary>Whether LCVR is running in VR.</summary>
    public static bool InVR
    {
        get
        {
            if (!_ready)
                Init();
            return _inVR;
        }
    }

    private static void Init()
    {
        // Set before the lookup, so an absent LCVR or a failed read is not retried on later reads.
        _ready = true;
        if (!Chainloader.PluginInfos.TryGetValue(ModGUIDs.LCVR, out PluginInfo? info))
            return;

        try
        {
            if (info.Instance is { } plugin && TryRead(plugin.GetType().Assembly, out bool vr))
            {
                _inVR = vr;
                return;
            }
        }
        catch (Exception ex)
        {
            // Reflection's GetValue wraps a getter's exception, so the inner message is the useful
            // one.
            Plugin.Log.LogWarning("Failed to read LCVR VR flag: " + (ex.InnerException ?? ex).Message);
            return;
        }

        Plugin.Log.LogWarning("Could not read LCVR VR flag.");
    }

    // Looked up by name so LCVR stays optional.
    private static bool TryRead(Assembly assembly, out bool vr)
    {
        vr = false;
        Type? plugin = assembly.GetType(PluginType, throwOnError: false);
        Type? flags = assembly.GetType(FlagsType, throwOnError: false);
        PropertyInfo? property = plugin?.GetProperty(FlagsMember, BindingFlags.Public | BindingFlags.Static);
        // Requires Flags to be typed exactly as an enum that defines VR, so the Enum.Parse below
        // cannot fail on the name.
        if (property == null || flags == null || !flags.IsEnum || property.PropertyType != flags || !Enum.IsDefined(flags, VRMember))
            return false;

        object? value = property.GetValue(null);
        if (value == null)
            return false;

        // HasFlag is true whenever the VR bit is set, even alongside other flags.
        vr = ((Enum)value).HasFlag((Enum)Enum.Parse(flags, VRMember));
        return true;
    }
}
