// Stand-in for BepInEx's Paths; the host sets ConfigPath before loading plug-ins.
using System.IO;

namespace BepInEx;

public static class Paths
{
    /// <summary>The folder of the .cfg files (BepInEx/config under the working folder unless set).</summary>
    public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}
