// Stand-in for BepInEx's TomlTypeConverter: how setting values are written to and read from the .cfg file.
using System;
using System.Globalization;

namespace BepInEx.Configuration;

public static class TomlTypeConverter
{
    public static string ConvertToString(object value, Type valueType)
    {
        return value switch
        {
            // BepInEx writes booleans in lower case.
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? "",
        };
    }

    public static object ConvertToValue(string value, Type valueType)
    {
        if (valueType == typeof(string))
        {
            return value;
        }

        if (valueType.IsEnum)
        {
            return Enum.Parse(valueType, value, true);
        }

        return Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
    }
}
