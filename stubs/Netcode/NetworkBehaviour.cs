// Stand-in for Unity Netcode's NetworkBehaviour: a behaviour owned by one client.
using UnityEngine;

namespace Unity.Netcode;

public abstract class NetworkBehaviour : MonoBehaviour
{
    /// <summary>Set by the host (the lobby gives player i to client i).</summary>
    public ulong OwnerClientId { get; set; }

    public NetworkManager NetworkManager => NetworkManager.Singleton;

    public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;
    public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
    public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
    public bool IsClient => NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient;
}
