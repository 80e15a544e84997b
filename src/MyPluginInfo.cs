/*
 * Exposes this plugin's identifier, display name and version as public compile-time constants.
 */
namespace MuchBetterEmotes
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "com.ralnotra.muchbetteremotes";
        public const string PLUGIN_NAME = "Much Better Emotes";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
