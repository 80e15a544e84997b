// Stand-in for the game's GameNetworkManager: the local player
// and leaving a game.

using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    public PlayerControllerB localPlayerController;
    public bool isDisconnecting;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Leaves the game: the network session ends and the game's scene (the lobby's objects) goes,
    /// as the game does by loading the main menu.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Disconnect()
    {
        if (isDisconnecting)
        {
            return;
        }

        isDisconnecting = true;
        localPlayerController = null;
        NetworkManager network = NetworkManager.Singleton;
        if (network != null)
        {
            network.IsConnectedClient = false;
        }

        Lobby.Unload();
        isDisconnecting = false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
