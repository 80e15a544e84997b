// Stand-in for the TooManyEmotes mod: its plug-in type and, in the same assembly, the emoting check that
// the plug-in finds by reflection. Which players are in a TooManyEmotes emote is set by the host.
using System.Collections.Generic;
using BepInEx;
using GameNetcodeStuff;

namespace TooManyEmotes
{
    [BepInPlugin("FlipMods.TooManyEmotes", "TooManyEmotes", "2.2.0")]
    public class Plugin : BaseUnityPlugin
    {
    }
}

namespace TooManyEmotes.Compatibility
{
    public static class TooManyEmotesCompat
    {
        /// <summary>The players that are in a TooManyEmotes emote (host-set).</summary>
        public static HashSet<PlayerControllerB> EmotingPlayers { get; } = new();

        public static bool IsPlayerEmoting(PlayerControllerB playerController)
        {
            return EmotingPlayers.Contains(playerController);
        }
    }
}
