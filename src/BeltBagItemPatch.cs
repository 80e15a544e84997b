using HarmonyLib;

namespace MuchBetterEmotes;

[HarmonyPatch(typeof(BeltBagItem))]
internal static class BeltBagItemPatch
{
    // Runs after the belt bag is pocketed.
    [HarmonyPatch(nameof(BeltBagItem.PocketItem))]
    [HarmonyPostfix]
    private static void KeepOff(BeltBagItem __instance)
    {
        // Runs after the game's own pocketing, so HeldItem sees the final state.
        HeldItem.OnPocket(__instance);
    }
}
