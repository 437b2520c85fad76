/*
 * Reads a JSON string or an integer number into a .NET string, so 42 and "42" both give "42". Any
 * other token type, such as true or an object, throws JsonException. Writing always emits a JSON
 * string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace APIUtils.JSONConverters;

public class FlexibleStringConverter : JsonConverter<string>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return reader.TokenType switch
        {
            JsonTokenType.String => reader.GetString(),
            JsonTokenType.Number => reader.GetInt64().ToString(),
            _ => throw new JsonException(),
        };
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }
}
