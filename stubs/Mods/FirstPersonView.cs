// Stand-in for the FirstPersonView mod's plug-in type (only its presence matters to the plug-in).
using BepInEx;

namespace FirstPersonView;

[BepInPlugin("com.ralnotra.firstpersonview", "FirstPersonView", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
}
