// Stand-in for HarmonyX's patch attributes and Priority; Harmony.PatchAll reads them.
using System;

namespace HarmonyLib;

/// <summary>One target per attribute; on a method it combines with the class-level one.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method, AllowMultiple = true)]
public class HarmonyPatch : Attribute
{
    /// <summary>
    /// In Harmony these values sit in the inherited info field, a HarmonyMethod, and not on the
    /// attribute itself.
    /// </summary>
    public Type? declaringType;
    public string? methodName;

    public HarmonyPatch()
    {
    }

    public HarmonyPatch(Type declaringType)
    {
        this.declaringType = declaringType;
    }

    public HarmonyPatch(string methodName)
    {
        this.methodName = methodName;
    }

    public HarmonyPatch(Type declaringType, string methodName)
    {
        this.declaringType = declaringType;
        this.methodName = methodName;
    }

    // What this attribute sets wins; the rest comes from the outer (class-level) target.
    internal HarmonyPatch MergedOver(HarmonyPatch outer)
    {
        return new HarmonyPatch
        {
            declaringType = declaringType ?? outer.declaringType,
            methodName = methodName ?? outer.methodName,
        };
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class HarmonyPrefix : Attribute
{
}

[AttributeUsage(AttributeTargets.Method)]
public class HarmonyPostfix : Attribute
{
}

[AttributeUsage(AttributeTargets.Method)]
public class HarmonyFinalizer : Attribute
{
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
public class HarmonyPriority : Attribute
{
    /// <summary>
    /// Harmony keeps this value in info.priority, not in a field of the attribute.
    /// </summary>
    public int priority;

    public HarmonyPriority(int priority)
    {
        this.priority = priority;
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
public class HarmonyAfter : Attribute
{
    public string[] after;

    public HarmonyAfter(params string[] after)
    {
        this.after = after;
    }
}

public static class Priority
{
    public const int Last = 0;
    public const int Low = 200;
    public const int First = 800;
}
