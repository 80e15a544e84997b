// Stand-in for the game's StartOfRound: the round's players and
// the join and leave events that the plug-in patches. The lobby (Lobby.Create) fills it in.

using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public PlayerControllerB[] allPlayerScripts = System.Array.Empty<PlayerControllerB>();
    public PlayerControllerB localPlayerController;
    public bool localPlayerUsingController;

    private void Awake()
    {
        Instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        // The game loads the ship and the level here; nothing of that is stood in for.
    }

    /// <summary>The game's own disconnect handling: the player's slot is no longer controlled.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPlayerDC(int playerObjectNumber, ulong clientId)
    {
        PlayerControllerB player = allPlayerScripts[playerObjectNumber];
        player.isPlayerControlled = false;
        player.performingEmote = false;
        player.isWalking = false;
        player.moveInputVector = Vector2.zero;
    }

    /// <summary>Every machine hears of a player who joined: the slot is controlled again.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPlayerConnectedClientRpc(ulong clientId, int connectedPlayers, ulong[] connectedPlayerIdsOrdered, int assignedPlayerObjectId)
    {
        PlayerControllerB player = allPlayerScripts[assignedPlayerObjectId];
        player.OwnerClientId = clientId;
        player.isPlayerControlled = true;
        player.isPlayerDead = false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
