// Stand-in for BepInEx's ConfigDefinition: a setting's section and key.
using System;

namespace BepInEx.Configuration;

public class ConfigDefinition : IEquatable<ConfigDefinition>
{
    /// <summary>
    /// Section and key are stored unchecked here, while BepInEx throws on null and on characters
    /// such as '=' or '['.
    /// </summary>
    public ConfigDefinition(string section, string key)
    {
        Section = section;
        Key = key;
    }

    public string Section { get; }
    public string Key { get; }

    public bool Equals(ConfigDefinition? other) =>
        other is not null && Section == other.Section && Key == other.Key;

    public override bool Equals(object? obj) => Equals(obj as ConfigDefinition);

    public override int GetHashCode() => HashCode.Combine(Section, Key);

    public override string ToString() => Section + "." + Key;
}
