/*
 * These prefixes run first on many player, HUD, quick menu and build mode input handlers. They
 * skip the game's handler while the drawing panel is open, and also on the frame the panel closed,
 * so the press that closes it doesn't also act in the game. Looking around is blocked only while
 * the panel is open.
 */
using GameNetcodeStuff;
using HarmonyLib;

namespace MuchBetterEmotes;

[HarmonyPatch]
internal static class InputBlockPatch
{
    /// <summary>
    /// Priority.First puts this prefix ahead of other prefixes on the same handlers, so the input
    /// is stopped before they see it.
    /// </summary>
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Interact_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.ItemSecondaryUse_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.ItemTertiaryUse_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.QEItemInteract_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.ActivateItem_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.ActivateItem_canceled))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Discard_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.ScrollMouse_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.UseUtilitySlot_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.InspectItem_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.OpenMenu_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Jump_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Crouch_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Emote1_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.Emote2_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SetFreeCamera_performed))]
    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.SpeedCheat_performed))]
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.SubmitChat_performed))]
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.EnableChat_performed))]
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.OpenMenu_performed))]
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.PingScan_performed))]
    [HarmonyPatch(typeof(QuickMenuManager), nameof(QuickMenuManager.OpenQuickMenu))]
    [HarmonyPatch(typeof(ShipBuildModeManager), nameof(ShipBuildModeManager.EnterBuildMode))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    private static bool BlockInput()
    {
        // Returning false skips the game's handler. For example, if the panel closed on frame 500,
        // a jump pressed on frame 500 is dropped, and one pressed on frame 501 goes through.
        return !DrawPanel.IsOpen && DrawPanel.ClosedFrame != UnityEngine.Time.frameCount;
    }

    [HarmonyPatch(typeof(PlayerControllerB), nameof(PlayerControllerB.PlayerLookInput))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.First)]
    private static bool BlockLook()
    {
        // Unlike the handlers above, look input is allowed again on the very frame the panel
        // closes.
        return !DrawPanel.IsOpen;
    }
}
