// Stand-in for HarmonyX's AccessTools (only what the plug-in calls), handed on to Lib.Harmony.
extern alias Lib;

using System;
using System.Reflection;

namespace HarmonyLib;

public static class AccessTools
{
    /// <summary>A property of any visibility, searched up the type's hierarchy; null when absent.</summary>
    public static PropertyInfo? Property(Type type, string name)
    {
        return Lib::HarmonyLib.AccessTools.Property(type, name);
    }
}
