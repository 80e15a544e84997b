// Stand-in for HarmonyX's Harmony class (the Harmony that BepInEx ships); the patching itself is done by
// the served Lib.Harmony package, reached only through the extern alias so the plug-in sees these names.
extern alias Lib;

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LibHarmony = Lib::HarmonyLib.Harmony;
using LibMethod = Lib::HarmonyLib.HarmonyMethod;

namespace HarmonyLib;

public class Harmony
{
    private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
        | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    private readonly LibHarmony _lib;

    public Harmony(string id)
    {
        _lib = new LibHarmony(id);
    }

    // NoInlining, so the calling assembly is the plug-in's and not whatever this got inlined into.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PatchAll()
    {
        foreach (Type type in Assembly.GetCallingAssembly().GetTypes())
        {
            Patch(type);
        }
    }

    /// <summary>
    /// Patches one [HarmonyPatch] class. Unlike Lib.Harmony (which keeps only the last method-level
    /// [HarmonyPatch]), every method-level attribute is a target of its own, as in HarmonyX.
    /// </summary>
    private void Patch(Type type)
    {
        var classAttributes = type.GetCustomAttributes<HarmonyPatch>(false).ToList();
        if (classAttributes.Count == 0)
        {
            return;
        }

        // Class-level attributes merge into one default target.
        var classTarget = new HarmonyPatch();
        foreach (HarmonyPatch attribute in classAttributes)
        {
            classTarget = attribute.MergedOver(classTarget);
        }

        int classPriority = type.GetCustomAttribute<HarmonyPriority>()?.priority ?? -1;
        string[]? classAfter = type.GetCustomAttribute<HarmonyAfter>()?.after;

        foreach (MethodInfo method in type.GetMethods(All))
        {
            PatchKind? kind = KindOf(method);
            if (kind == null)
            {
                continue;
            }

            var targets = method.GetCustomAttributes<HarmonyPatch>(false)
                .Select(attribute => attribute.MergedOver(classTarget))
                .ToList();
            if (targets.Count == 0)
            {
                targets.Add(classTarget);
            }

            int priority = method.GetCustomAttribute<HarmonyPriority>()?.priority ?? classPriority;
            string[]? after = method.GetCustomAttribute<HarmonyAfter>()?.after ?? classAfter;

            foreach (HarmonyPatch target in targets)
            {
                MethodBase original = Resolve(target, method);
                var patch = new LibMethod(method) { priority = priority, after = after };
                _lib.Patch(
                    original,
                    prefix: kind == PatchKind.Prefix ? patch : null,
                    postfix: kind == PatchKind.Postfix ? patch : null,
                    finalizer: kind == PatchKind.Finalizer ? patch : null);
            }
        }
    }

    private enum PatchKind
    {
        Prefix,
        Postfix,
        Finalizer,
    }

    private static PatchKind? KindOf(MethodInfo method)
    {
        if (method.IsDefined(typeof(HarmonyPrefix)) || method.Name == "Prefix")
        {
            return PatchKind.Prefix;
        }

        if (method.IsDefined(typeof(HarmonyPostfix)) || method.Name == "Postfix")
        {
            return PatchKind.Postfix;
        }

        if (method.IsDefined(typeof(HarmonyFinalizer)) || method.Name == "Finalizer")
        {
            return PatchKind.Finalizer;
        }

        return null;
    }

    private static MethodBase Resolve(HarmonyPatch target, MethodInfo patch)
    {
        string where = $"{patch.DeclaringType?.FullName}.{patch.Name}";
        if (target.declaringType == null || target.methodName == null)
        {
            throw new ArgumentException($"Undefined target method for patch method {where}");
        }

        // Declared methods only, the way Harmony looks up a named target.
        MethodInfo[] found = target.declaringType.GetMethods(All)
            .Where(m => m.Name == target.methodName)
            .ToArray();
        if (found.Length != 1)
        {
            throw new ArgumentException(found.Length == 0
                ? $"Undefined target method {target.declaringType.FullName}.{target.methodName} for patch method {where}"
                : $"Ambiguous target method {target.declaringType.FullName}.{target.methodName} for patch method {where}");
        }

        return found[0];
    }
}
