using System;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MuchBetterEmotes;

/// <summary>
/// Starts and ends this add-on's emotes: the local player's through the game's PerformEmote,
/// everyone else's from the network, and tells the props, panel and held item through Started and
/// Ended.
/// </summary>
internal static class EmoteControl
{
    // When the local player last started one of these emotes; far back, so the first is free.
    private static float _lastStart = float.NegativeInfinity;

    /// <summary>An emote of this add-on started on a player (local or remote), with its id.</summary>
    public static event Action<PlayerControllerB, int>? Started;

    /// <summary>The emote that was playing on a player ended.</summary>
    public static event Action<PlayerControllerB>? Ended;

    /// <summary>True when something else keeps these emotes from starting on the player.</summary>
    public static Func<PlayerControllerB, bool>? Blocked { get; set; }

    /// <summary>The player in slot <paramref name="index"/>, or null outside a game or range.</summary>
    public static PlayerControllerB? GetPlayer(int index)
    {
        PlayerControllerB[]? players = Players;
        return players != null && index >= 0 && index < players.Length ? players[index] : null;
    }

    /// <summary>The player's slot, or -1 outside a game or for no player.</summary>
    public static int GetIndex(PlayerControllerB? player)
    {
        PlayerControllerB[]? players = Players;
        return player == null || players == null ? -1 : Array.IndexOf(players, player);
    }

    /// <summary>The local player's slot, or -1 while there is none.</summary>
    public static int GetLocalIndex() => GetIndex(LocalPlayer);

    public static bool IsLocal(PlayerControllerB? player) => player != null && player == LocalPlayer;

    private static PlayerControllerB[]? Players =>
        StartOfRound.Instance != null ? StartOfRound.Instance.allPlayerScripts : null;

    private static PlayerControllerB? LocalPlayer =>
        GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;

    /// <summary>
    /// Starts emote <paramref name="id"/> on the local player if it is on, out of its cooldown
    /// and the game allows it. True when it started.
    /// </summary>
    public static bool TryStart(PlayerControllerB? player, int id)
    {
        // Other players' emotes only ever arrive through OnRemoteStart.
        if (player == null || !IsLocal(player) || Blocked != null && Blocked(player))
            return false;

        EmoteRig? rig = EmoteRig.Of(player);
        if (rig == null)
            return false;

        // The sign key while drawing would only restart the pose: a 0 typed on the panel's text
        // field fires it too (the game lets 10 start while typing, see CheckEmote).
        if (id == 10 && rig.Current == 10)
            return false;

        id = Variant(rig.Current, id);
        if (EmoteDefs.Find(id) == null || !ConfigManager.Enabled(id))
            return false;

        // A clock that went back (a new session) does not count as within the cooldown.
        float since = Time.time - _lastStart;
        if (since >= 0f && since < Constants.Emotes.Cooldown)
            return false;

        // The game judges the request: SetRequest records it on the rig, so CheckEmote applies
        // this emote's own conditions. It restarts its emote timer when the emote starts.
        bool wasEmoting = player.performingEmote;
        float timer = player.timeSinceStartingEmote;
        player.PerformEmote(new InputAction.CallbackContext(), id);
        if (!player.performingEmote || wasEmoting && player.timeSinceStartingEmote >= timer)
            return false;

        _lastStart = Time.time;
        // Current is set (by Play) before Started: the handlers read it.
        rig.Play(id);
        Started?.Invoke(player, id);
        // After the handlers, so a drawing they send goes out before the start that shows it.
        EmoteSync.SendStart(GetIndex(player), id);
        return true;
    }

    /// <summary>The game's own emote (1 or 2) on the local player; CheckVanilla sees it start.</summary>
    public static void TryVanilla(PlayerControllerB? player, int id)
    {
        if (player == null || !IsLocal(player) || id is not (1 or 2))
            return;

        player.PerformEmote(new InputAction.CallbackContext(), id);
    }

    /// <summary>A game emote started on the player: this add-on's emote gives way to it.</summary>
    public static void OnVanillaStart(PlayerControllerB player)
    {
        EmoteRig? rig = EmoteRig.Of(player);
        if (rig == null || rig.Current == 0)
            return;

        // Decay, not Falling: the game's layer weight stays up for its own emote.
        End(player, FadeMode.Decay);
        // Only the owner speaks for its player.
        if (player.IsOwner)
            EmoteSync.SendStart(GetIndex(player), 0);
    }

    /// <summary>The local player stops emoting, the game's emote included, and tells the others.</summary>
    public static void StopLocal(PlayerControllerB? player)
    {
        if (player == null || !IsLocal(player))
            return;

        player.performingEmote = false;
        End(player, FadeMode.Falling);
        EmoteSync.SendStart(GetIndex(player), 0);
    }

    /// <summary>
    /// Ends this add-on's emote on the player; the rig fades out as <paramref name="mode"/> says.
    /// Nothing happens when none is playing, so a second end keeps the first one's fade.
    /// </summary>
    public static void End(PlayerControllerB? player, FadeMode mode)
    {
        EmoteRig? rig = EmoteRig.Of(player);
        if (rig == null || rig.Current == 0)
            return;

        rig.Current = 0;
        rig.Mode = mode;
        Ended?.Invoke(player!);
    }

    /// <summary>Another player started emote <paramref name="emote"/>, or stopped (0).</summary>
    public static void OnRemoteStart(PlayerControllerB? player, int emote)
    {
        EmoteRig? rig = EmoteRig.Of(player);
        if (rig == null)
            return;

        // As the game does for a remote player: its flag follows the owner's.
        if (emote == 0)
        {
            player!.performingEmote = false;
            End(player, FadeMode.Falling);
            return;
        }

        player!.performingEmote = true;
        rig.Play(emote);
        Started?.Invoke(player, emote);
    }

    // 3 or 4 pressed while it plays switches to its second take (1003, 1004), and pressed again
    // back to the first.
    private static int Variant(int current, int id)
    {
        return (id == 3 || id == 4) && current == id ? id + 1000 : id;
    }
}
