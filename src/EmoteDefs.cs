using System.Collections.Generic;

namespace MuchBetterEmotes;

/// <summary>One of this add-on's emotes: its wire id, its clip in the bundle and its mixer input.</summary>
/// <param name="Id">The emote id, as the keys, the settings and the network know it.</param>
/// <param name="Clip">The AnimationClip's name in the asset bundle.</param>
/// <param name="Input">The rig mixer's input, 1..14 (0 is EmoteRest).</param>
internal sealed record EmoteDef(int Id, string Clip, int Input);

/// <summary>The table of this add-on's emotes.</summary>
internal static class EmoteDefs
{
    /// <summary>
    /// Ids 3..13 are the emotes on keys and the wheel; 1003 and 1004 are the second takes of 3 and
    /// 4 (the key pressed again), 1010 is the sign turned to the others. The ids cross the network,
    /// so they are never renumbered.
    /// </summary>
    public static IReadOnlyList<EmoteDef> All { get; } = new[]
    {
        new EmoteDef(3, "MiddleFingerEmote", 1),
        new EmoteDef(4, "ClapEmote", 2),
        new EmoteDef(5, "ShyEmote", 3),
        new EmoteDef(6, "GriddyEmote", 4),
        new EmoteDef(7, "TwerkEmote", 5),
        new EmoteDef(8, "SaluteEmote", 6),
        new EmoteDef(9, "PrisyadkaEmote", 7),
        new EmoteDef(10, "SignEmote", 8),
        new EmoteDef(11, "ThumbsUpEmote", 9),
        new EmoteDef(12, "WaveEmote", 10),
        new EmoteDef(13, "SixSevenEmote", 11),
        new EmoteDef(1003, "MiddleFingerEmote2", 12),
        new EmoteDef(1004, "ClapEmote2", 13),
        new EmoteDef(1010, "SignShowEmote", 14),
    };

    // The wheel's text per id 0..13; 1 and 2 are the game's own emotes.
    private static readonly string[] Labels =
    {
        "", "Dance", "Point", "Middle Finger", "Clap", "Shy", "The Griddy", "Twerk", "Salute",
        "Prisyadka", "Sign", "Thumbs Up", "Wave", "6 7",
    };

    /// <summary>The def of an emote id, or null for none of this add-on's.</summary>
    public static EmoteDef? Find(int id)
    {
        foreach (EmoteDef def in All)
        {
            if (def.Id == id)
                return def;
        }

        return null;
    }

    /// <summary>True for an id that may cross the network: 0 (stop) or one of the defs.</summary>
    public static bool IsWireId(int id) => id == 0 || Find(id) != null;

    /// <summary>The wheel's text for ids 0..13; empty for anything else.</summary>
    public static string Label(int id) => id >= 0 && id < Labels.Length ? Labels[id] : "";

    /// <summary>The walking emotes, whose clips carry their own steps: The Griddy and Prisyadka.</summary>
    public static bool LoopsSteps(int id) => id == 6 || id == 9;
}
