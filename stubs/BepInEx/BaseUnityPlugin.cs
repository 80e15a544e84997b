// Stand-in for BepInEx's BaseUnityPlugin: the component a plug-in is; its constructor gives it Info, Logger and Config.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
            ?? throw new InvalidOperationException($"{GetType().FullName} has no BepInPlugin attribute");

        // The chainloader registers the info before it adds the component; otherwise one is made here.
        if (!Chainloader.PluginInfos.TryGetValue(metadata.GUID, out PluginInfo? info))
        {
            info = new PluginInfo { Metadata = metadata };
        }

        info.Instance = this;
        Info = info;
        Logger = new ManualLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
    }

    public PluginInfo Info { get; }

    protected ManualLogSource Logger { get; }

    public ConfigFile Config { get; }
}
