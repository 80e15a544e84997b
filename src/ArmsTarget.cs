using GameNetcodeStuff;
using UnityEngine;

namespace MuchBetterEmotes;

/// <summary>
/// Swaps the local player's arms rotation target for a free copy while emoting, and puts the
/// original back afterwards.
/// </summary>
internal static class ArmsTarget
{
    private static Transform? _original;
    private static Transform? _free;

    // Points the arms rotation target at the free copy, creating it on first use.
    public static void Free(PlayerControllerB player)
    {
        if (!EmoteControl.IsLocal(player))
            return;

        // The vanilla target is captured once, so later calls while the free copy is active never
        // mistake the copy for the original.
        if (_original == null)
            _original = player.localArmsRotationTarget;
        if (_free == null)
        {
            // The copy is parented two levels up so it no longer follows the transform that drives
            // the vanilla target.
            Transform? root = _original.parent != null ? _original.parent.parent : null;
            // If no grandparent exists, the vanilla target stays in place and Free tries again
            // next time.
            if (root == null)
                return;

            _free = Object.Instantiate(_original, root);
        }

        player.localArmsRotationTarget = _free;
    }

    // Puts the vanilla target back so items point where the player looks.
    public static void Restore(PlayerControllerB player)
    {
        if (EmoteControl.IsLocal(player) && _original != null)
            player.localArmsRotationTarget = _original;
    }
}
