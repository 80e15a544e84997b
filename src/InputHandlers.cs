/*
 * Builds the mod's input actions and connects them. Emote keys 3 to 13 start that emote for the
 * local player, the wheel keys open, release or page the wheel when one exists, and the sign keys
 * go to the drawing panel. GetAction maps an emote id to its action and uses the game's own
 * actions for ids 1 and 2.
 */
using GameNetcodeStuff;
using System;
using UnityEngine.InputSystem;

namespace MuchBetterEmotes;

internal static class InputHandlers
{
    public static EmoteInputs Inputs { get; private set; }

    public static void Init()
    {
        Inputs = new EmoteInputs();

        for (int i = 3; i <= 13; i++)
        {
            // The copy gives each handler its own id; the for variable is shared, so without it
            // every handler would see 14.
            int emote = i;
            GetAction(emote).performed += _ => StartEmote(emote);
        }

        Inputs.Wheel.started += _ => UseWheel(wheel => wheel.Open());
        Inputs.Wheel.canceled += _ => UseWheel(wheel => wheel.Release());
        Inputs.WheelNext.performed += _ => UseWheel(wheel => wheel.ChangePage(1));
        Inputs.WheelPrevious.performed += _ => UseWheel(wheel => wheel.ChangePage(-1));

        Inputs.SignShow.performed += _ => DrawPanel.OnShowKey();
        Inputs.SignAway.performed += _ => DrawPanel.OnAwayKey();
    }

    public static string GetKey(InputAction action, int index)
    {
        // For example, an action with one binding asked for index 1 gives an empty string instead
        // of reading past its bindings.
        return index >= action.bindings.Count ? "" : action.GetBindingDisplayString(index) ?? "";
    }

    public static InputAction GetAction(int id)
    {
        return id switch
        {
            1 => InputSystem.actions.FindAction("Emote1"),
            2 => InputSystem.actions.FindAction("Emote2"),
            < 3 => null,
            3 => Inputs.MiddleFinger,
            4 => Inputs.Clap,
            5 => Inputs.Shy,
            6 => Inputs.Griddy,
            7 => Inputs.Twerk,
            8 => Inputs.Salute,
            9 => Inputs.Prisyadka,
            10 => Inputs.Sign,
            11 => Inputs.ThumbsUp,
            12 => Inputs.Wave,
            13 => Inputs.SixSeven,
            _ => null,
        };
    }

    private static void StartEmote(int id)
    {
        EmoteControl.TryStart(GameNetworkManager.Instance.localPlayerController, id);
    }

    private static void UseWheel(Action<EmoteWheel> action)
    {
        EmoteWheel wheel = EmoteWheel.Current;
        if (wheel != null)
        {
            action(wheel);
        }
    }
}
