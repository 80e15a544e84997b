/*
 * Footsteps are silenced for a player whose rig's current emote loops steps while that player
 * performs an emote. Returning false skips both footstep methods.
 */
using GameNetcodeStuff;
using HarmonyLib;

namespace MuchBetterEmotes;

[HarmonyPatch(typeof(PlayerAnimationEvents))]
internal static class PlayerAnimationEventsPatch
{
    [HarmonyPatch(nameof(PlayerAnimationEvents.PlayFootstepLocal))]
    [HarmonyPrefix]
    private static bool SkipLocalStep(PlayerAnimationEvents __instance)
    {
        return !HasEmoteSteps(__instance.thisPlayerController);
    }

    [HarmonyPatch(nameof(PlayerAnimationEvents.PlayFootstepServer))]
    [HarmonyPrefix]
    private static bool SkipServerStep(PlayerAnimationEvents __instance)
    {
        return !HasEmoteSteps(__instance.thisPlayerController);
    }

    private static bool HasEmoteSteps(PlayerControllerB player)
    {
        // A player without a rig always keeps its footsteps.
        var rig = EmoteRig.Of(player);
        return rig != null && EmoteDefs.LoopsSteps(rig.Current) && player.performingEmote;
    }
}
