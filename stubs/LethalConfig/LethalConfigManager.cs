// Stand-in for LethalConfig's LethalConfigManager: the in-game settings menu; it keeps what it is given.
using System.Collections.Generic;
using LethalConfig.ConfigItems;

namespace LethalConfig;

public static class LethalConfigManager
{
    /// <summary>The items handed in, in order (a host or test reads them; clear between loads).</summary>
    public static List<BaseConfigItem> Items { get; } = new();

    public static string? ModDescription { get; private set; }

    public static void SetModDescription(string description)
    {
        ModDescription = description;
    }

    public static void AddConfigItem(BaseConfigItem configItem)
    {
        Items.Add(configItem);
    }
}
