// Stand-in for BepInEx's Chainloader: the loaded plug-ins, and loading one the way BepInEx does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    /// <summary>Loaded plug-ins by GUID; the host may add other mods' stand-ins (see Mods.Register).</summary>
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

    /// <summary>
    /// Registers the plug-in's PluginInfo, then adds the plug-in component to a new GameObject (so its
    /// Awake runs). Dependencies are not checked: the host decides which mods are there.
    /// </summary>
    public static PluginInfo LoadPlugin(Type pluginType)
    {
        BepInPlugin metadata = pluginType.GetCustomAttribute<BepInPlugin>()
            ?? throw new ArgumentException($"{pluginType.FullName} has no BepInPlugin attribute");

        var info = new PluginInfo { Metadata = metadata };
        PluginInfos[metadata.GUID] = info;

        var manager = new GameObject("BepInEx_Manager");
        info.Instance = (BaseUnityPlugin)manager.AddComponent(pluginType);
        return info;
    }
}
