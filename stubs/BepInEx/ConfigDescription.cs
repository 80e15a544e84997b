// Stand-in for BepInEx's ConfigDescription and acceptable values (AcceptableValueRange clamps).
using System;

namespace BepInEx.Configuration;

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null, params object[] tags)
    {
        Description = description ?? "";
        AcceptableValues = acceptableValues;
        Tags = tags;
    }

    public string Description { get; }
    public AcceptableValueBase? AcceptableValues { get; }
    public object[] Tags { get; }

    public static ConfigDescription Empty { get; } = new("");
}

public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType)
    {
        ValueType = valueType;
    }

    public Type ValueType { get; }

    public abstract object Clamp(object value);

    public abstract bool IsValid(object value);

    /// <summary>The comment line written above the setting in the .cfg file.</summary>
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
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

    public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

    public override string ToDescriptionString() =>
        $"# Acceptable value range: From {TomlTypeConverter.ConvertToString(MinValue, typeof(T))} to {TomlTypeConverter.ConvertToString(MaxValue, typeof(T))}";
}
