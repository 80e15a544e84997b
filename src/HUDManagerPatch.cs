using HarmonyLib;

namespace MuchBetterEmotes;

[HarmonyPatch(typeof(HUDManager))]
internal static class HUDManagerPatch
{
    [HarmonyPatch(nameof(HUDManager.Start))]
    [HarmonyPostfix]
    private static void CreateUi(HUDManager __instance)
    {
        try
        {
            // The panel sits on the same canvas as the HUD, so it scales with the UI.
            var parent = __instance.HUDContainer.transform.parent;
            DrawPanel.Create(parent, __instance.chatText.font);
            EmoteWheel.Create(parent);
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to create the HUD: {ex}");
        }
    }
}
