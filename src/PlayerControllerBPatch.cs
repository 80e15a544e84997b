using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace MuchBetterEmotes;

[HarmonyPatch(typeof(PlayerControllerB))]
internal static class PlayerControllerBPatch
{
    [HarmonyPatch(nameof(PlayerControllerB.Start))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Low)]
    [HarmonyAfter(ModGUIDs.LethalPhonesHarmony)]
    private static void CreateRig(PlayerControllerB __instance)
    {
        try
        {
            // Start can run more than once for a player, so the rig and props are only added once.
            if (EmoteRig.Of(__instance) != null)
            {
                return;
            }

            var sign = Props.AddSign(__instance, out var board, out var back);
            Renderer legs = null;

            // No extra legs alongside FirstPersonView.
            if (!Chainloader.PluginInfos.ContainsKey(ModGUIDs.FirstPersonView))
            {
                legs = Props.AddLegs(__instance);
            }

            // Added on the body animator's object, where EmoteRig.Of looks for it.
            var rig = __instance.playerBodyAnimator.gameObject.AddComponent<EmoteRig>();
            rig.Sign = sign;
            rig.Board = board;
            rig.Back = back;
            rig.Legs = legs;
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogError($"Failed to set up emotes for player {__instance.playerClientId}: {ex}");
        }
    }

    [HarmonyPatch(nameof(PlayerControllerB.Update))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    private static void UpdateRig(PlayerControllerB __instance)
    {
        var rig = EmoteRig.Of(__instance);
        if (rig == null)
        {
            return;
        }

        // The rig is updated last in Update, after the game has set the emote layer weight for the
        // frame.
        CheckStops(__instance, rig);
        HeldItem.Check(__instance, rig);

        float dt = Time.deltaTime;
        rig.Output = GetOutput(rig, __instance.emoteLayerWeight, dt);
        rig.Apply(dt);
        rig.Weights.Apply(rig);
    }

    // Boosts the local speed at the front of Update, so the movement this frame uses it.
    // UndoSpeed puts it back at the end of Update.
    [HarmonyPatch(nameof(PlayerControllerB.Update))]
    [HarmonyPrefix]
    [HarmonyPriority(Priority.Last)]
    private static void ApplySpeed(PlayerControllerB __instance)
    {
        if (!__instance.IsOwner || !__instance.performingEmote)
        {
            return;
        }

        var rig = EmoteRig.Of(__instance);
        if (rig == null)
        {
            return;
        }

        switch (rig.Current)
        {
            case 6:
            case 9:
                // A Griddy of 1.5 turns a speed of 4.6 into 6.9 for this frame only.
                float multiplier = rig.Current == 6
                    ? ConfigManager.GriddySpeed.Value
                    : ConfigManager.PrisyadkaSpeed.Value;
                // Both values are kept, so UndoSpeed can tell whether something else changed the
                // speed during Update.
                rig.SpeedOriginal = __instance.movementSpeed;
                __instance.movementSpeed *= multiplier;
                rig.SpeedApplied = __instance.movementSpeed;
                rig.SpeedMultiplier = multiplier;
                break;
        }
    }

    [HarmonyPatch(nameof(PlayerControllerB.Update))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.First)]
    private static void UndoSpeed(PlayerControllerB __instance)
    {
        if (!__instance.IsOwner)
        {
            return;
        }

        var rig = EmoteRig.Of(__instance);
        if (rig == null || rig.SpeedMultiplier == 0)
        {
            return;
        }

        float modified = __instance.movementSpeed;
        // If the speed is unchanged it is restored exactly. If Update changed it, only the
        // multiplier is taken back, keeping that change: 6.9 set to 7.5 becomes 7.5 / 1.5 = 5.
        __instance.movementSpeed = modified == rig.SpeedApplied
            ? rig.SpeedOriginal
            : modified / rig.SpeedMultiplier;
        // Zero marks the speed as restored, so the finalizer after this postfix does nothing.
        rig.SpeedMultiplier = 0;
    }

    // A finalizer rather than relying on the postfix, so the speed is undone even when
    // something earlier in the same Update throws.
    [HarmonyPatch(nameof(PlayerControllerB.Update))]
    [HarmonyFinalizer]
    [HarmonyPriority(Priority.First)]
    private static void ResetSpeed(PlayerControllerB __instance)
    {
        UndoSpeed(__instance);
    }

    [HarmonyPatch(nameof(PlayerControllerB.CheckConditionsForEmote))]
    [HarmonyPostfix]
    [HarmonyPriority(Priority.Last)]
    private static void CheckEmote(PlayerControllerB __instance, ref bool __result)
    {
        var rig = EmoteRig.Of(__instance);
        if (rig == null)
        {
            return;
        }

        // A pending request is judged by its own rules, not by the emote that is playing.
        int emote = rig.Requested != 0 ? rig.Requested : rig.Current;

        bool baseCheck = !__instance.inSpecialInteractAnimation
            && !__instance.isPlayerDead
            && !__instance.isJumping
            && !__instance.isCrouching
            && !__instance.isClimbingLadder
            && !__instance.isGrabbingObjectAnimation
            && !__instance.inTerminalMenu;

        // Griddy and Prisyadka allow no sideways input, no sprinting and no chat.
        if (emote == 6 || emote == 9)
        {
            __result = baseCheck
                && Mathf.Abs(__instance.moveInputVector.x) < Constants.Emotes.StrafeLimit
                && !__instance.isSprinting
                && !__instance.isTypingChat;
        }
        else if (emote == 10 || (emote == 1010 && !ConfigManager.MoveWhileEmoting.Value))
        {
            // The sign, and the sign held away when moving while emoting is off,
            // need the player to stand still.
            __result = baseCheck && !__instance.isWalking;
        }
        else if (ConfigManager.MoveWhileEmoting.Value)
        {
            // An emote of 0 while performingEmote is set means a game emote is already playing.
            bool vanilla = emote == 1
                || emote == 2
                || (emote == 0 && __instance.performingEmote);

            // With no emote requested, only a vanilla emote in progress is handled here.
            if (emote == 0 && !vanilla)
            {
                return;
            }

            // Another emote mod may be driving a vanilla emote (see TooManyEmotesCompat).
            if (vanilla && TooManyEmotesCompat.IsEmoting(__instance))
            {
                return;
            }

            // Walking is allowed but not sprinting; chat only while holding the sign away.
            __result = baseCheck
                && !__instance.isSprinting
                && (!__instance.isTypingChat || rig.Requested == 1010);
        }
    }

    // Remembers the requested emote and when the current one started, so a vanilla
    // emote that actually started can be told apart afterwards.
    [HarmonyPatch(nameof(PlayerControllerB.PerformEmote))]
    [HarmonyPrefix]
    private static void SetRequest(PlayerControllerB __instance, int emoteID, out float __state)
    {
        // Saved on every client, including non-owners, for CheckVanilla.
        __state = __instance.timeSinceStartingEmote;
        if (!__instance.IsOwner)
        {
            return;
        }

        var rig = EmoteRig.Of(__instance);
        if (rig != null)
        {
            rig.Requested = emoteID;
        }
    }

    [HarmonyPatch(nameof(PlayerControllerB.PerformEmote))]
    [HarmonyPostfix]
    private static void CheckVanilla(PlayerControllerB __instance, int emoteID, float __state)
    {
        if (emoteID is 1 or 2)
        {
            // The timer drops back when the game restarts an emote, so a smaller value means the
            // vanilla emote really started.
            if (__instance.timeSinceStartingEmote < __state)
            {
                EmoteControl.OnVanillaStart(__instance);
            }
        }
    }

    // A finalizer rather than a postfix, so Requested is cleared even when
    // PerformEmote throws.
    [HarmonyPatch(nameof(PlayerControllerB.PerformEmote))]
    [HarmonyFinalizer]
    private static void ClearRequest(PlayerControllerB __instance)
    {
        var rig = EmoteRig.Of(__instance);
        if (rig != null)
        {
            rig.Requested = 0;
        }
    }

    [HarmonyPatch(nameof(PlayerControllerB.KillPlayer))]
    [HarmonyPostfix]
    private static void StopOnDeath(PlayerControllerB __instance)
    {
        var rig = EmoteRig.Of(__instance);
        // Only the owner ends the emote here; other clients see it in CheckStops.
        if (rig == null || rig.Current == 0 || !__instance.IsOwner || !__instance.isPlayerDead)
        {
            return;
        }

        // Ends the emote right away instead of waiting for the next Update.
        EmoteControl.End(__instance, FadeMode.Falling);
        // End only sets the fade; StopLocal also stops the emote for the owner.
        EmoteControl.StopLocal(__instance);
    }

    private static float GetOutput(EmoteRig rig, float layerWeight, float dt)
    {
        // The emote layer weight tends to 0.3 while an emote plays, vanilla included.
        float target = Mathf.Clamp01(layerWeight / Constants.Rig.FadeShare);

        float output = rig.Output;
        switch (rig.Mode)
        {
            default:
                return 0;
            case FadeMode.Active:
                return target;
            case FadeMode.Falling:
                // Only downward, since the vanilla weight recovers afterwards and
                // must never show through as the rig fades out.
                output = Mathf.Min(output, target);
                break;
            case FadeMode.Decay:
                // Falls about a tenth of the way per frame at 100 fps. The Min stops a long frame
                // from overshooting below 0.
                output += (0 - output) * Mathf.Min(1, Constants.Rig.DecayRate * dt);
                break;
        }

        // Tiny leftovers snap to 0, so the rig is fully released.
        return output < Constants.Rig.Floor ? 0 : output;
    }

    private static void CheckStops(PlayerControllerB player, EmoteRig rig)
    {
        if (rig.Current == 0)
        {
            return;
        }

        if (!player.performingEmote)
        {
            // Ended outside this mod's code.
            EmoteControl.End(player, FadeMode.Falling);
            return;
        }

        if (player.isPlayerDead || !player.isPlayerControlled)
        {
            // Only the owner decays at once. Other clients use DecayAfter, waiting for
            // the owner's state to arrive.
            EmoteControl.End(player, player.IsOwner ? FadeMode.Decay : FadeMode.DecayAfter);
            // The owner also clears performingEmote itself.
            if (player.IsOwner)
            {
                player.performingEmote = false;
            }

            return;
        }

        // Another emote mod took over (see TooManyEmotesCompat).
        if (TooManyEmotesCompat.IsEmoting(player))
        {
            EmoteControl.End(player, FadeMode.Decay);
            return;
        }

        // Still emoting: the rig drives the pose.
        rig.Mode = FadeMode.Active;
    }
}
