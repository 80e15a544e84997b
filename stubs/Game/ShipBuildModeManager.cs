// Stand-in for the game's ShipBuildModeManager: moving ship
// furniture, entered with its key.

using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

public class ShipBuildModeManager : MonoBehaviour
{
    public static ShipBuildModeManager Instance { get; private set; }

    public bool InBuildMode;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        GameInput.Performed("BuildMode", EnterBuildMode, true);
    }

    private void OnDisable()
    {
        GameInput.Performed("BuildMode", EnterBuildMode, false);
    }

    // The stand-in's key both enters and leaves build mode, so the host can get out again.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EnterBuildMode(InputAction.CallbackContext context)
    {
        var player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        if (player == null || player.isPlayerDead || player.isTypingChat || player.quickMenuManager.isMenuOpen)
        {
            return;
        }

        InBuildMode = !InBuildMode;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
