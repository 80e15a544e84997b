// Stand-in for LethalConfig's plug-in type, so the host can have LethalConfig installed (see Mods.Register).
using BepInEx;

namespace LethalConfig;

[BepInPlugin("ainavt.lc.lethalconfig", "LethalConfig", "1.4.6")]
public class LethalConfigPlugin : BaseUnityPlugin
{
}
