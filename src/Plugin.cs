/*
 * On load this stores the instance and logger and sets up both network syncs. If the assets fail
 * to load it stops there. Otherwise it registers input, config and Harmony patches and wires the
 * emote start and end events to the drawing store, sign, panel and held item.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace MuchBetterEmotes
{
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    [BepInDependency(ModGUIDs.InputUtils, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(ModGUIDs.LethalNetworkAPI, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(ModGUIDs.LethalConfig, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ModGUIDs.TooManyEmotes, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ModGUIDs.LCVR, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(ModGUIDs.FirstPersonView, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public static Plugin Instance { get; private set; } = null!;
        public static ManualLogSource Log { get; private set; } = null!;

        private readonly Harmony _harmony = new(MyPluginInfo.PLUGIN_GUID);

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            EmoteSync.Initialize();
            DrawSync.Initialize();
            // Everything below depends on the assets, so a failed load leaves only the two syncs
            // set up.
            if (!AssetsLoader.TryLoad()) return;

            InputHandlers.Init();
            ConfigManager.Initialize(Config);
            _harmony.PatchAll();
            DrawingStore.Initialize();
            // Handlers run in the order they are added, so the drawing store sees each start
            // before the sign, panel and held item do.
            EmoteControl.Started += DrawingStore.OnStarted;
            EmoteControl.Started += SignProp.OnStarted;
            EmoteControl.Started += DrawPanel.OnStarted;
            EmoteControl.Started += HeldItem.OnStarted;
            EmoteControl.Ended += SignProp.OnEnded;
            EmoteControl.Ended += HeldItem.OnEnded;
            EmoteControl.Ended += DrawPanel.OnEnded;
            EmoteControl.Blocked = player =>
                TooManyEmotesCompat.IsEmoting(player) || LCVRCompat.InVR;

            Log.LogInfo("Much Better Emotes is loaded!");
        }
    }
}
