using System.Collections.Generic;
using GameNetcodeStuff;

namespace MuchBetterEmotes;

/// <summary>
/// With Hide Held Item on, hides what an emoting player holds and shows it again afterwards.
/// </summary>
internal static class HeldItem
{
    // The item each player's emote hid, owed a show when it leaves the hand or the emote ends.
    private static readonly Dictionary<PlayerControllerB, GrabbableObject> Hidden = new();
    // Belt bags pocketed mid-emote, kept off until the emote ends.
    private static readonly Dictionary<PlayerControllerB, BeltBagItem> Bags = new();

    public static void OnStarted(PlayerControllerB player, int emote)
    {
        Sync(player, true);
    }

    public static void OnEnded(PlayerControllerB player)
    {
        Sync(player, false);
    }

    /// <summary>Runs each frame, so a change of held item (or of the setting) mid-emote is followed.</summary>
    public static void Check(PlayerControllerB player, EmoteRig rig)
    {
        Sync(player, rig.Current != 0);
    }

    /// <summary>The game's PocketItem shows a belt bag on the belt; while its owner emotes it stays off.</summary>
    public static void OnPocket(BeltBagItem bag)
    {
        PlayerControllerB player = bag.playerHeldBy;
        EmoteRig? rig = EmoteRig.Of(player);
        if (rig == null || rig.Current == 0 || !ConfigManager.HideHeldItem.Value)
            return;

        bag.EnableItemMeshes(false);
        Bags[player] = bag;
    }

    private static void Sync(PlayerControllerB player, bool emoting)
    {
        bool hide = emoting && ConfigManager.HideHeldItem.Value;
        GrabbableObject? want = hide ? player.currentlyHeldObjectServer : null;

        Hidden.TryGetValue(player, out GrabbableObject? old);
        if (old != want)
        {
            // A pocketed item is the game's to hide; one dropped or still in hand is shown again.
            if (old != null && !old.isPocketed)
                old.EnableItemMeshes(true);
            if (want != null)
            {
                want.EnableItemMeshes(false);
                Hidden[player] = want;
            }
            else
            {
                Hidden.Remove(player);
            }
        }

        // A bag still on the belt comes back on; one taken in hand is the held item's case.
        if (!hide && Bags.Remove(player, out BeltBagItem? bag) && bag != null && bag.isPocketed)
            bag.EnableItemMeshes(true);
    }
}
