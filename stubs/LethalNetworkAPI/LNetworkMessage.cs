// Stand-in for LethalNetworkAPI's LNetworkMessage<TData>: named messages between server and clients, over
// the in-process Transport (see Transport.cs for what reaches another machine).
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;

namespace LethalNetworkAPI;

public sealed class LNetworkMessage<TData> : ITransportMessage
{
    private LNetworkMessage(string identifier)
    {
        Identifier = identifier;
    }

    public string Identifier { get; }

    /// <summary>Runs on the server, with the sender's client id.</summary>
    public event Action<TData, ulong>? OnServerReceived;

    /// <summary>Runs on a client.</summary>
    public event Action<TData>? OnClientReceived;

    /// <summary>
    /// Makes the message and registers it by name. Connecting a name again replaces the earlier one
    /// (a plug-in loaded again in one process must not run its handlers twice).
    /// </summary>
    public static LNetworkMessage<TData> Connect(string identifier, Action<TData, ulong>? onServerReceived = null,
        Action<TData>? onClientReceived = null)
    {
        var message = new LNetworkMessage<TData>(identifier);
        message.OnServerReceived += onServerReceived;
        message.OnClientReceived += onClientReceived;
        Transport.Register(message);
        return message;
    }

    /// <summary>To the server: run here on the server itself, sent as a line from a client.</summary>
    public void SendServer(TData data)
    {
        NetworkManager network = Network();
        if (network.IsServer)
        {
            OnServerReceived?.Invoke(data, network.LocalClientId);
            return;
        }

        Transport.Send(Identifier, new[] { NetworkManager.ServerClientId }, Transport.Serialize(data));
    }

    /// <summary>To every connected client.</summary>
    public void SendClients(TData data)
    {
        SendClients(data, Network().ConnectedClientsIds.ToArray());
    }

    /// <summary>To the given clients (server only): the local client runs its handler, the others get one line.</summary>
    public void SendClients(TData data, ulong[] clientIds)
    {
        NetworkManager network = Network();
        if (!network.IsServer)
        {
            throw new InvalidOperationException($"Only the server can send {Identifier} to clients.");
        }

        ulong[] others = clientIds.Where(id => id != network.LocalClientId).Distinct().ToArray();
        if (others.Length > 0)
        {
            Transport.Send(Identifier, others, Transport.Serialize(data));
        }

        if (clientIds.Contains(network.LocalClientId))
        {
            OnClientReceived?.Invoke(data);
        }
    }

    void ITransportMessage.Receive(ulong fromClientId, string json)
    {
        TData data = Transport.Deserialize<TData>(json);
        if (Network().IsServer)
        {
            OnServerReceived?.Invoke(data, fromClientId);
        }
        else
        {
            OnClientReceived?.Invoke(data);
        }
    }

    private NetworkManager Network()
    {
        return NetworkManager.Singleton
            ?? throw new InvalidOperationException($"{Identifier} cannot be sent without a NetworkManager.");
    }
}
