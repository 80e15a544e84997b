// Stand-in for Unity Netcode's NetworkManager: who this machine is in the session; the host (the lobby) sets it.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkManager : MonoBehaviour
{
    /// <summary>The server's client id (the host is client 0).</summary>
    public const ulong ServerClientId = 0;

    /// <summary>Set by the host; Netcode itself sets it when the manager wakes.</summary>
    public static NetworkManager Singleton { get; set; } = null!;

    public bool IsServer { get; set; }
    public bool IsHost { get; set; }
    public bool IsConnectedClient { get; set; }
    public ulong LocalClientId { get; set; }

    /// <summary>Every connected client, the host's own id included.</summary>
    public IReadOnlyList<ulong> ConnectedClientsIds { get; set; } = new List<ulong>();

    private void Awake()
    {
        Singleton = this;
    }

    private void OnDestroy()
    {
        if (Singleton == this)
        {
            Singleton = null!;
        }
    }
}
