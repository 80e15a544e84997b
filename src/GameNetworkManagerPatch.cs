/*
 * Before the game disconnects, this closes any open drawing panel, then resets the drawing sync
 * and runs the sign canvas cleanup, so the next game starts without the old sign state.
 */
using GameNetcodeStuff;
using HarmonyLib;

namespace MuchBetterEmotes;

[HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.Disconnect))]
internal static class GameNetworkManagerPatch
{
    // Disconnect runs for leaving a game as well as getting kicked.
    [HarmonyPrefix]
    private static void OnDisconnect()
    {
        try
        {
            DrawPanel panel = DrawPanel.Current;
            if (panel != null)
            {
                panel.Close();
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to close the drawing panel on disconnect: {ex}");
        }

        // This is a separate try, so a failure while closing the panel still lets the sync and
        // signs be reset.
        try
        {
            DrawSync.Reset();
            SignCanvases.DestroyAll();
            SignCanvases.ClearAll();
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to reset the signs on disconnect: {ex}");
        }
    }
}
