// Stand-in for the LCVR mod: its plug-in type with the static Flags that the plug-in reads by reflection.
using System;
using BepInEx;

namespace LCVR;

[FlagsAttribute]
public enum Flags
{
    VR = 1,
}

[BepInPlugin("io.daxcess.lcvr", "LCVR", "1.4.0")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>LCVR's run-time flags; the host may set them (0 is LCVR installed but flat).</summary>
    public static Flags Flags { get; set; }

    private void Awake()
    {
        // LCVR sets VR once its headset started; the stand-in always starts in VR.
        Flags |= Flags.VR;
    }
}
