/*
 * Asks TooManyEmotes whether a player is in one of its emotes. Init runs once and looks in
 * TooManyEmotes' assembly for a public static IsPlayerEmoting that takes a PlayerControllerB and
 * returns bool. It stores that method as a delegate, which IsEmoting calls on each later check.
 * Whenever the method cannot be found or throws, the answer is false.
 */
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using System;
using System.Reflection;

namespace MuchBetterEmotes;

/// <summary>
/// Calls TooManyEmotes' emoting check, if TooManyEmotes is installed.
/// </summary>
internal static class TooManyEmotesCompat
{
    private const string TypeName = "TooManyEmotes.Compatibility.TooManyEmotesCompat";
    private const string MethodName = "IsPlayerEmoting";

    private static bool _ready;
    private static Func<PlayerControllerB, bool>? _isEmoting;

    /// <summary>True if the player is in a TooManyEmotes emote; false if that cannot be checked.</summary>
    public static bool IsEmoting(PlayerControllerB player)
    {
        if (!_ready)
            Init();

        if (_isEmoting is null)
            return false;

        try
        {
            // A bound delegate avoids a reflection Invoke on every check.
            return _isEmoting(player);
        }
        catch (Exception ex)
        {
            // Dropping the delegate after its first exception makes later calls return false
            // without calling it or logging again.
            _isEmoting = null;
            Plugin.Log.LogWarning("Failed to call TooManyEmotes' IsPlayerEmoting: " + (ex.InnerException ?? ex).Message);
            return false;
        }
    }

    private static void Init()
    {
        // Set first, so the lookup runs only once even when the mod is absent or the lookup fails.
        _ready = true;

        if (!Chainloader.PluginInfos.TryGetValue(ModGUIDs.TooManyEmotes, out PluginInfo? info))
            return;

        try
        {
            if (info.Instance is { } instance)
            {
                Type? type = instance.GetType().Assembly.GetType(TypeName, throwOnError: false);
                // The exact parameter list selects the overload that takes a single
                // PlayerControllerB.
                MethodInfo? method = type?.GetMethod(MethodName, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(PlayerControllerB) }, null);
                // The return type check ensures the method matches the Func<PlayerControllerB,
                // bool> cast below.
                if (method != null && method.ReturnType == typeof(bool))
                {
                    _isEmoting = (Func<PlayerControllerB, bool>)Delegate.CreateDelegate(typeof(Func<PlayerControllerB, bool>), method);
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning("Failed to look up TooManyEmotes' IsPlayerEmoting: " + (ex.InnerException ?? ex).Message);
            return;
        }

        Plugin.Log.LogWarning("Could not find TooManyEmotes IsPlayerEmoting.");
    }
}
