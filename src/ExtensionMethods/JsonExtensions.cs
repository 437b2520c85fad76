/*
 * Extension readers for System.Text.Json that fetch a named property from a JsonElement, with each
 * JsonDocument overload forwarding to its RootElement. The OrExcept variants throw
 * KeyNotFoundException carrying the property name when the value is missing or of the wrong kind.
 * The OrNull variants return null in those cases. Numeric readers accept either JSON numbers or
 * numeric strings, int arrays are all-or-nothing, and dates must be strings in one of the fixed
 * formats.
 */
using System.Text.Json;

namespace APIUtils.ExtensionMethods;

public static class JsonExtensions
{
    /// <summary>
    /// Tried exactly with the invariant culture: day/month/year with slashes, ISO date, ISO
    /// date-time to the second, and the same followed by a literal Z. Fractional seconds or numeric
    /// offsets match none of them.
    /// </summary>
    private static readonly string[] DateFormats =
    [
        "dd/MM/yyyy",
        "yyyy-MM-dd",
        "yyyy-MM-ddTHH:mm:ss",
        "yyyy-MM-ddTHH:mm:ssZ"
    ];

    public static JsonElement? GetObjectOrExcept(this JsonDocument json, string property)
    {
        return GetObjectOrExcept(json.RootElement, property);
    }

    public static JsonElement? GetObjectOrExcept(this JsonElement e, string property)
    {
        // This kind check makes a non-object element throw KeyNotFoundException instead of
        // InvalidOperationException from TryGetProperty; the property found is then returned
        // whatever its kind.
        if (e.ValueKind != JsonValueKind.Object)
            throw new KeyNotFoundException(property);

        if (e.TryGetProperty(property, out JsonElement obj) == false)
            throw new KeyNotFoundException(property);

        return obj;
    }

    public static string? GetStringOrExcept(this JsonDocument json, string property)
    {
        return GetStringOrExcept(json.RootElement, property);
    }

    /// <summary>
    /// Without a prior kind check, calling this on a non-object element lets TryGetProperty throw
    /// InvalidOperationException.
    /// </summary>
    public static string? GetStringOrExcept(this JsonElement e, string property)
    {
        if (e.TryGetProperty(property, out JsonElement obj) == false)
            throw new KeyNotFoundException(property);

        // A JSON null value also throws here, because its kind is Null and not String.
        if (obj.ValueKind != JsonValueKind.String)
            throw new KeyNotFoundException(property);

        return obj.GetString();
    }

    public static JsonElement? GetObjectOrNull(this JsonDocument json, string property)
    {
        return GetObjectOrNull(json.RootElement, property);
    }

    public static JsonElement? GetObjectOrNull(this JsonElement e, string property)
    {
        if (e.TryGetProperty(property, out JsonElement obj) == false)
            return null;

        // A property that exists but holds an array, string or number gives null, as a missing one
        // does.
        if (obj.ValueKind != JsonValueKind.Object)
            return null;

        return obj;
    }

    public static string? GetStringOrNull(this JsonDocument json, string property)
    {
        return GetStringOrNull(json.RootElement, property);
    }

    public static string? GetStringOrNull(this JsonElement e, string property)
    {
        // Does not throw exceptions
        if(e.TryGetProperty(property, out JsonElement obj) == false)
            return null;
        
        if (obj.ValueKind != JsonValueKind.String)
            return null;

        return obj.GetString();
    }

    public static int? GetIntOrNull(this JsonDocument json, string property)
    {
        return GetIntOrNull(json.RootElement, property);
    }

    public static int? GetIntOrNull(this JsonElement e, string property)
    {
        if (e.TryGetProperty(property, out JsonElement element) == false)
            return null;

        // TryGetInt32 fails for fractions or values outside the Int32 range, so 3.5 or 3000000000
        // gives null, while the string "42" gives 42 through the branch below.
        if (element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out int numero))
            return numero;

        // int.TryParse uses the current culture, and a fractional string such as "3.5" fails and
        // returns null.
        if (element.ValueKind == JsonValueKind.String && int.TryParse(element.GetString(), out int value))
            return value;

        return null;
    }

    public static int[]? GetIntArrayOrNull(this JsonDocument json, string property)
    {
        return GetIntArrayOrNull(json.RootElement, property);
    }

    public static int[]? GetIntArrayOrNull(this JsonElement e, string property)
    {
        if (e.TryGetProperty(property, out JsonElement obj) == false)
            return null;

        if (obj.ValueKind == JsonValueKind.Array)
        {
            List<int> values = [];
            foreach (JsonElement item in obj.EnumerateArray())
            {
                // A single non-integer element makes the whole result null; an empty array yields
                // an empty array.
                if (item.ValueKind != JsonValueKind.Number || !item.TryGetInt32(out int numero))
                    return null;
                values.Add(numero);
            }
            return values.ToArray();
        }

        return null;
    }

    public static double? GetDoubleOrNull(this JsonDocument json, string property)
    {
        return GetDoubleOrNull(json.RootElement, property);
    }

    public static double? GetDoubleOrNull(this JsonElement e, string property)
    {
        if (e.TryGetProperty(property, out JsonElement element) == false)
            return null;

        if (element.ValueKind == JsonValueKind.Number)
            return element.GetDouble();

        // double.TryParse uses the current culture, so which decimal separator a quoted number may
        // use depends on the server's settings.
        if (element.ValueKind == JsonValueKind.String && double.TryParse(element.GetString(), out double value))
            return value;

        return null;
    }

    public static decimal? GetDecimalOrNull(this JsonDocument json, string property)
    {
        return GetDecimalOrNull(json.RootElement, property);
    }

    public static decimal? GetDecimalOrNull(this JsonElement e, string property)
    {
        if (e.TryGetProperty(property, out JsonElement element) == false)
            return null;

        if (element.ValueKind == JsonValueKind.Number && element.TryGetDecimal(out decimal numero))
            return numero;

        // Quoted decimals are likewise parsed with the current culture.
        if (element.ValueKind == JsonValueKind.String && decimal.TryParse(element.GetString(), out decimal value))
            return value;

        return null;
    }

    public static DateTime? GetDateTimeOrNull(this JsonDocument json, string property)
    {
        return GetDateTimeOrNull(json.RootElement, property);
    }

    public static DateTime? GetDateTimeOrNull(this JsonElement e, string property)
    {
        if (e.TryGetProperty(property, out JsonElement element) == false)
            return null;

        if (element.ValueKind != JsonValueKind.String)
            return null;

        // Exact matching rejects strings with extra whitespace or any other layout, returning null
        // instead of throwing.
        if (!DateTime.TryParseExact(element.GetString(), DateFormats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date))
            return null;

        return date;
    }
}
