// Stand-in for LethalConfig's config items (a check box for a bool, a slider for a float).
using BepInEx.Configuration;

namespace LethalConfig.ConfigItems;

public abstract class BaseConfigItem
{
    protected BaseConfigItem(ConfigEntryBase configEntry, bool requiresRestart)
    {
        BaseConfigEntry = configEntry;
        RequiresRestart = requiresRestart;
    }

    public ConfigEntryBase BaseConfigEntry { get; }
    public bool RequiresRestart { get; }
    public string Section => BaseConfigEntry.Definition.Section;
    public string Name => BaseConfigEntry.Definition.Key;
    public string Description => BaseConfigEntry.Description.Description;
}

public class BoolCheckBoxConfigItem : BaseConfigItem
{
    public BoolCheckBoxConfigItem(ConfigEntry<bool> configEntry, bool requiresRestart)
        : base(configEntry, requiresRestart)
    {
    }
}

public class FloatSliderConfigItem : BaseConfigItem
{
    /// <summary>The slider's ends come from the setting's AcceptableValueRange, as LethalConfig takes them.</summary>
    public FloatSliderConfigItem(ConfigEntry<float> configEntry, bool requiresRestart)
        : base(configEntry, requiresRestart)
    {
        if (configEntry.Description.AcceptableValues is AcceptableValueRange<float> range)
        {
            Min = range.MinValue;
            Max = range.MaxValue;
        }
    }

    public float Min { get; } = 0;
    public float Max { get; } = 100;
}
