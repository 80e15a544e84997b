using GameNetcodeStuff;
using System;
using System.Collections.Generic;
using LethalNetworkAPI;
using LethalNetworkAPI.Utils;
using Unity.Netcode;

namespace MuchBetterEmotes;

// Keeps the drawings the same for everyone: local edits are queued here and sent on Flush.
internal static class DrawSync
{
    private static LNetworkMessage<StrokeData> _strokeMessage;
    private static LNetworkMessage<int> _undoMessage;
    private static LNetworkMessage<int> _clearMessage;

    public static DrawWriter Pending { get; } = new();

    // The buckets cut off anyone who sends too many messages too fast:
    // one set for all messages and one more for undo/clear.
    private static readonly Dictionary<int, RateBucket> _buckets = new();
    private static readonly Dictionary<int, RateBucket> _editBuckets = new();

    // Needed once a drawing can have been lost, for example after a disconnect.
    private static bool _resend = true;

    // Set to hold back everything that would be sent.
    public static bool Hold { get; set; }

    public static void Initialize()
    {
        // Each message has a server handler, which checks and relays, and a client handler, which
        // applies.
        _strokeMessage = LNetworkMessage<StrokeData>.Connect("MuchBetterEmotes_Stroke", OnServerStroke, OnClientStroke);
        _undoMessage = LNetworkMessage<int>.Connect("MuchBetterEmotes_Undo", OnServerUndo, OnClientUndo);
        _clearMessage = LNetworkMessage<int>.Connect("MuchBetterEmotes_Clear", OnServerClear, OnClientClear);
    }

    // Called on disconnect, so the next join sends the drawing again.
    public static void Reset()
    {
        _resend = true;
        _reported = false;
        Hold = false;
        // An index of -1 leaves the queue tied to no player until the next Flush or SendLog.
        Pending.Start(-1);
    }

    public static void OnJoin()
    {
        _resend = true;
    }

    private static bool _reported;

    // Called when sending to the others fails: log it once, until the signs are reset.
    public static void Report(Exception ex)
    {
        if (_reported)
        {
            return;
        }

        _reported = true;
        Plugin.Log.LogError($"Failed to send to other players: {ex}");
    }

    public static void Flush()
    {
        try
        {
            // Nothing goes out while held.
            if (Hold)
            {
                return;
            }

            SendPending();
        }
        catch (Exception ex)
        {
            // A failed send may have lost part of the drawing, so the whole drawing goes out again
            // next time.
            _resend = true;
            Report(ex);
        }
        finally
        {
            // Runs even when held or failed, so queued edits are always dropped and never sent
            // twice.
            Pending.Start(EmoteControl.GetLocalIndex());
        }
    }

    // Sends the whole drawing once a sign emote starts, if the others may lack it.
    public static void TrySend(PlayerControllerB local, int emote)
    {
        // 10 is the sign and 1010 the sign held away. Holding the sign sends only when not held;
        // holding it away sends even while held, which also ends the hold.
        bool go = emote switch
        {
            10 => !Hold && _resend,
            1010 => Hold || _resend,
            _ => false,
        };
        if (go)
        {
            SendLog(local);
        }
    }

    public static void SendLog(PlayerControllerB local)
    {
        int index = EmoteControl.GetIndex(local);
        if (index < 0)
        {
            return;
        }

        // Restarting the queue drops any queued edits, since the full log about to be added
        // already contains them.
        Pending.Start(index);
        Pending.AddLog(SignCanvases.Book.Get(index));
        _resend = false;
        Hold = false;
        Flush();
    }

    private static void SendPending()
    {
        NetworkManager network = NetworkManager.Singleton;
        // Out of a game there is no one to send to, and the queued edits are simply discarded by
        // Flush.
        if (!network.IsConnectedClient)
        {
            // Not connected (for example in a lobby).
            return;
        }

        ulong id = network.LocalClientId;
        for (int i = 0; i < Pending.Count; i++)
        {
            switch (Pending.GetKind(i))
            {
                case DrawKind.Stroke:
                    Send(_strokeMessage, network, Pending.GetMessage(i), id);
                    break;
                case DrawKind.Undo:
                    Send(_undoMessage, network, Pending.Player, id);
                    break;
                default:
                    Send(_clearMessage, network, Pending.Player, id);
                    break;
            }
        }
    }

    private static void Send<T>(LNetworkMessage<T> message, NetworkManager network, T data, ulong sender)
    {
        // A host relays straight to the clients, skipping the sender and itself; a client goes
        // through the server.
        if (network.IsServer)
        {
            message.SendClients(data, LNetworkUtils.AllConnectedClientsExcept(sender, network.LocalClientId));
        }
        else
        {
            message.SendServer(data);
        }
    }

    private static void OnServerStroke(StrokeData data, ulong sender)
    {
        if (!AcceptFrom(data.Player, sender))
        {
            return;
        }

        // The server applies the stroke itself and relays it only if it was accepted, so everyone
        // ends up with the same log.
        if (SignCanvases.Book.TryApply(data, GetCount(), out int owner))
        {
            Send(_strokeMessage, NetworkManager.Singleton, data, sender);
            SignCanvases.OnApplied(data.Player, false, owner);
        }
    }

    private static void OnClientStroke(StrokeData data)
    {
        // Ignored on a host, which already applied it as the server, and for the
        // local player's own strokes.
        if (NetworkManager.Singleton.IsServer || !IsRemote(data.Player))
        {
            return;
        }

        if (SignCanvases.Book.TryApply(data, GetCount(), out int owner))
        {
            SignCanvases.OnApplied(data.Player, false, owner);
        }
    }

    private static void OnServerUndo(int player, ulong sender)
    {
        OnServerEdit(_undoMessage, player, sender, undo: true);
    }

    private static void OnServerClear(int player, ulong sender)
    {
        OnServerEdit(_clearMessage, player, sender, undo: false);
    }

    private static void OnClientUndo(int player)
    {
        // Ignored on a host, which already applied it as the server, otherwise applying
        // twice would undo two steps.
        if (NetworkManager.Singleton.IsServer || !IsRemote(player))
        {
            return;
        }

        if (Edit(player, undo: true))
        {
            SignCanvases.OnApplied(player, true, 0);
        }
    }

    private static void OnClientClear(int player)
    {
        if (NetworkManager.Singleton.IsServer || !IsRemote(player))
        {
            return;
        }

        if (Edit(player, undo: false))
        {
            SignCanvases.OnApplied(player, true, 0);
        }
    }

    private static void OnServerEdit(LNetworkMessage<int> message, int player, ulong sender, bool undo)
    {
        // Checked in this order so a rejected sender never reaches Edit, and a failed edit is
        // never relayed.
        if (!AcceptEdit(player, sender) || !Edit(player, undo))
        {
            return;
        }

        Send(message, NetworkManager.Singleton, player, sender);
        SignCanvases.OnApplied(player, true, 0);
    }

    private static bool Edit(int player, bool undo)
    {
        DrawBook book = SignCanvases.Book;
        return undo
            ? book.TryUndo(player, GetCount())
            : book.TryClear(player, GetCount());
    }

    private static bool AcceptFrom(int index, ulong sender)
    {
        PlayerControllerB player = EmoteControl.GetPlayer(index);
        // The sender must own the player index it names, so no one can draw on another player's
        // sign.
        return player != null
            && player.OwnerClientId == sender
            && player.isPlayerControlled
            && RateBucket.TakeToken(_buckets, index, UnityEngine.Time.realtimeSinceStartup, Constants.Sync.BucketSize, Constants.Sync.BucketRate);
    }

    private static bool AcceptEdit(int index, ulong sender)
    {
        return AcceptFrom(index, sender)
            && RateBucket.TakeToken(_editBuckets, index, UnityEngine.Time.realtimeSinceStartup, Constants.Sync.EditBucketSize, Constants.Sync.EditBucketRate);
    }

    private static bool IsRemote(int index)
    {
        // While the local player is still loading, every remote message is ignored.
        PlayerControllerB local = GameNetworkManager.Instance.localPlayerController;
        if (local == null)
        {
            return false;
        }

        PlayerControllerB player = EmoteControl.GetPlayer(index);
        return player != null && !player.IsOwner;
    }

    private static int GetCount()
    {
        return StartOfRound.Instance.allPlayerScripts.Length;
    }
}
