/*
 * Collects seven identifier strings for other plugins in one place; being const, each value is
 * copied into every use at compile time.
 */
namespace MuchBetterEmotes
{
    internal static class ModGUIDs
    {
        public const string InputUtils = "com.rune580.LethalCompanyInputUtils";
        public const string LethalConfig = "ainavt.lc.lethalconfig";
        public const string LethalNetworkAPI = "LethalNetworkAPI";
        public const string LethalPhonesHarmony = "LethalPhones";
        public const string TooManyEmotes = "FlipMods.TooManyEmotes";
        public const string LCVR = "io.daxcess.lcvr";
        public const string FirstPersonView = "com.ralnotra.firstpersonview";
    }
}
