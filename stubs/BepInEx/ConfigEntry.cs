// Stand-in for BepInEx's ConfigEntryBase and ConfigEntry<T>: one setting, its value clamped by its description.
using System;
using System.IO;

namespace BepInEx.Configuration;

public abstract class ConfigEntryBase
{
    protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
        object defaultValue, ConfigDescription? configDescription)
    {
        ConfigFile = configFile;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        // BepInEx also throws here when the acceptable values are for another type than the
        // setting, and this stub has no such check.
        Description = configDescription ?? ConfigDescription.Empty;
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }

    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

    /// <summary>Sets the value from its text in the file; a value that does not parse is logged and ignored.</summary>
    public void SetSerializedValue(string value)
    {
        try
        {
            BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);
        }
        catch (Exception e)
        {
            ConfigFile.Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}");
        }
    }

    protected T ClampValue<T>(T value)
    {
        return Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value!) : value;
    }

    /// <summary>The comment lines above the setting, as BepInEx writes them.</summary>
    public void WriteDescription(TextWriter writer)
    {
        if (!string.IsNullOrEmpty(Description.Description))
        {
            writer.WriteLine($"## {Description.Description.Replace("\n", "\n## ")}");
        }

        writer.WriteLine("# Setting type: " + SettingType.Name);
        writer.WriteLine("# Default value: " + TomlTypeConverter.ConvertToString(DefaultValue, SettingType));
        // Enums get no "# Acceptable values" line here, while BepInEx lists an enum's names when
        // no acceptable values are set.
        if (Description.AcceptableValues != null)
        {
            writer.WriteLine(Description.AcceptableValues.ToDescriptionString());
        }
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _typedValue;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription? configDescription)
        : base(configFile, definition, typeof(T), defaultValue!, configDescription)
    {
        _typedValue = ClampValue(defaultValue);
    }

    /// <summary>Raised after the value changed (not when it is set to what it was).</summary>
    public event EventHandler? SettingChanged;

    public T Value
    {
        get => _typedValue;
        set
        {
            value = ClampValue(value);
            if (Equals(_typedValue, value))
            {
                return;
            }

            _typedValue = value;
            ConfigFile.OnSettingChanged();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public override object BoxedValue
    {
        get => Value!;
        set => Value = (T)value;
    }
}
