using GameNetcodeStuff;
using UnityEngine;

namespace MuchBetterEmotes;

/// <summary>
/// Shows or hides the first-person legs of a player's emote rig.
/// </summary>
internal static class LegsView
{
    /// <summary>Shows the local player's legs, dressed in the player model's material.</summary>
    public static void Show(PlayerControllerB player)
    {
        // Only the local player sees first-person legs; Hide runs for any player so a stale rig is
        // still switched off.
        if (!EmoteControl.IsLocal(player))
            return;

        Renderer? legs = GetLegs(player);
        if (legs == null)
            return;

        // Borrows the player's material so the legs match the current suit.
        legs.sharedMaterial = player.thisPlayerModel.sharedMaterial;
        legs.forceRenderingOff = false;
    }

    /// <summary>Hides the legs when the emote ends.</summary>
    public static void Hide(PlayerControllerB player)
    {
        Renderer? legs = GetLegs(player);
        if (legs != null)
            legs.forceRenderingOff = true;
    }

    private static Renderer? GetLegs(PlayerControllerB player)
    {
        EmoteRig? rig = EmoteRig.Of(player);
        return rig != null ? rig.Legs : null;
    }
}
