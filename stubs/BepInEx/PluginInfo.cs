// Stand-in for BepInEx's PluginInfo: what the chainloader knows of a loaded plug-in.
namespace BepInEx;

public class PluginInfo
{
    public BepInPlugin Metadata { get; set; } = null!;
    public BaseUnityPlugin Instance { get; set; } = null!;
}
