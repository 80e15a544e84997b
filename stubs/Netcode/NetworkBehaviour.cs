// Stand-in for Unity Netcode's NetworkBehaviour: a behaviour owned by one client.
using UnityEngine;

namespace Unity.Netcode;

public abstract class NetworkBehaviour : MonoBehaviour
{
    /// <summary>Set by the host (the lobby gives player i to client i).</summary>
    public ulong OwnerClientId { get; set; }

    public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;
}
