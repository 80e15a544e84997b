/*
 * Declares four enums; only PadKeys is [Flags], with distinct power-of-two members, so several
 * keys combine with | and test with &; the System import serves that attribute.
 */
using System;

namespace MuchBetterEmotes
{
    internal enum FadeMode
    {
        Off,
        Active,
        Falling,
        Decay,
        // Falls with the game's weight, then decays after Constants.Rig.StopFade (EmoteRig.Mode).
        DecayAfter
    }

    internal enum HintMode
    {
        Draw,
        Pick,
        Type,
        Text,
        Gallery
    }

    [Flags]
    internal enum PadKeys
    {
        None = 0,
        Undo = 1,
        Redo = 2,
        SizeDown = 4,
        SizeUp = 8,
        Tool = 16,
        SwatchPrev = 32,
        SwatchNext = 64
    }

    internal enum PenTool
    {
        Brush,
        Eraser,
        Fill,
        Text
    }
}
