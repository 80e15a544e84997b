/*
 * Harmony postfixes on the round object. They clear every sign canvas when a round starts, tell
 * the draw sync when a player connects, and end the emote and clear the slot of a player who
 * disconnects.
 */
using GameNetcodeStuff;
using HarmonyLib;

namespace MuchBetterEmotes
{
    [HarmonyPatch(typeof(StartOfRound))]
    internal static class StartOfRoundPatch
    {
		[HarmonyPatch("Start")]
		[HarmonyPostfix]
		private static void OnStart(StartOfRound __instance)
		{
            SignCanvases.ClearAll();
			if (AssetsLoader.CanDraw)
				SignPainter.Create(__instance);
		}

		[HarmonyPatch("OnPlayerConnectedClientRpc")]
		[HarmonyPostfix]
		private static void OnConnect()
		{
			DrawSync.OnJoin();
		}

		[HarmonyPatch(nameof(StartOfRound.OnPlayerDC))]
		[HarmonyPostfix]
		private static void ClearPlayer(int playerObjectNumber)
		{
			EndEmote(playerObjectNumber);
			SignCanvases.ClearSlot(playerObjectNumber);
		}

		private static void EndEmote(int index)
		{
			PlayerControllerB player = EmoteControl.GetPlayer(index);
			// No player at that index means there is nothing to end.
			if (player == null) return;
			EmoteControl.End(player, FadeMode.Decay);
			player.performingEmote = false;
		}
    }
}
