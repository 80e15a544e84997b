// Stand-in for LethalNetworkAPI's LNetworkUtils (only what the plug-in calls).
using System.Linq;
using Unity.Netcode;

namespace LethalNetworkAPI.Utils;

public static class LNetworkUtils
{
    /// <summary>Every connected client id except the given ones.</summary>
    public static ulong[] AllConnectedClientsExcept(params ulong[] clientIds)
    {
        return NetworkManager.Singleton.ConnectedClientsIds.Where(id => !clientIds.Contains(id)).ToArray();
    }
}
