using GameNetcodeStuff;
using System.Collections.Generic;
using LethalNetworkAPI;
using LethalNetworkAPI.Utils;
using Unity.Netcode;

namespace MuchBetterEmotes;

// Wraps the networking so EmoteControl only has to think in terms of "start this emote".
internal static class EmoteSync
{
    private static LNetworkMessage<StartData> _startMessage;

    // The buckets cut off anyone who sends too many messages too fast (see DrawSync).
    private static readonly Dictionary<int, RateBucket> _buckets = new();

    public static void Initialize()
    {
        // One message covers both starting and stopping an emote.
        _startMessage = LNetworkMessage<StartData>.Connect("MuchBetterEmotes_Start", OnServerReceived, OnClientReceived);
    }

    public static void SendStart(int player, int emote)
    {
        NetworkManager network = NetworkManager.Singleton;
        if (!network.IsConnectedClient)
        {
            // Not connected (for example in a lobby).
            return;
        }

        // Always goes to the server, on a host too, so every start passes the same checks.
        _startMessage.SendServer(new StartData(player, emote));
    }

    // The server passes a message on only for a player the sender owns.
    private static void OnServerReceived(StartData message, ulong sender)
    {
        if (!message.IsValid)
        {
            return;
        }

        PlayerControllerB player = EmoteControl.GetPlayer(message.Player);
        // Drops messages that are malformed or sent for a player the sender does not own.
        if (player == null || player.OwnerClientId != sender)
        {
            return;
        }

        // Too many messages too fast are dropped, but never a stop (Emote 0), so no one is left
        // emoting on the other screens.
        if (!RateBucket.TakeToken(_buckets, message.Player, UnityEngine.Time.realtimeSinceStartup, Constants.Emotes.BucketSize, Constants.Emotes.BucketRate) && message.Emote != 0)
        {
            return;
        }

        // A stop is let through for a player who is dead or uncontrolled, so no one is left stuck
        // emoting.
        if (message.Emote != 0 && (!player.isPlayerControlled || player.isPlayerDead))
        {
            return;
        }

        NetworkManager network = NetworkManager.Singleton;
        // The relay skips the sender and the host, who would otherwise apply the start twice.
        _startMessage.SendClients(message, LNetworkUtils.AllConnectedClientsExcept(sender, network.LocalClientId));

        // A host skips OnClientReceived, so it applies other players' emotes here.
        if (network.IsHost && !player.IsOwner)
        {
            EmoteControl.OnRemoteStart(player, message.Emote);
        }
    }

    private static void OnClientReceived(StartData message)
    {
        // A host runs this too, from the same message the server already handled.
        if (!NetworkManager.Singleton.IsServer)
        {
            ReceiveOnClient(message);
        }
    }

    private static void ReceiveOnClient(StartData message)
    {
        if (GameNetworkManager.Instance.localPlayerController == null)
        {
            // Still loading.
            return;
        }

        if (!message.IsValid)
        {
            return;
        }

        PlayerControllerB player = EmoteControl.GetPlayer(message.Player);
        // The local player's own emote has already started locally, so an echo is ignored.
        if (player == null || player.IsOwner)
        {
            return;
        }

        EmoteControl.OnRemoteStart(player, message.Emote);
    }
}
