// Stand-in for BepInEx's ConfigDescription and acceptable values (AcceptableValueRange clamps).
using System;

namespace BepInEx.Configuration;

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        // A null description becomes empty here, while BepInEx throws ArgumentNullException.
        Description = description ?? "";
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase? AcceptableValues { get; }

    public static ConfigDescription Empty { get; } = new("");
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);

    /// <summary>The comment line written above the setting in the .cfg file.</summary>
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue)
    {
        if (maxValue.CompareTo(minValue) < 0)
        {
            throw new ArgumentException("maxValue has to be higher than minValue");
        }

        MinValue = minValue;
        MaxValue = maxValue;
    }

    public virtual T MinValue { get; }
    public virtual T MaxValue { get; }

    public override object Clamp(object value)
    {
        if (MinValue.CompareTo(value) > 0)
        {
            return MinValue;
        }

        if (MaxValue.CompareTo(value) < 0)
        {
            return MaxValue;
        }

        return value;
    }

    public override string ToDescriptionString() =>
        $"# Acceptable value range: From {TomlTypeConverter.ConvertToString(MinValue, typeof(T))} to {TomlTypeConverter.ConvertToString(MaxValue, typeof(T))}";
}
