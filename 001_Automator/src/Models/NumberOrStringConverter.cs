using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Reads a string from a JSON string or number (a number keeps its text, "20" or "10.5"); null
/// stays null.
/// </summary>
public class NumberOrStringConverter : JsonConverter<string?>
{
    public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.Number
            ? Encoding.UTF8.GetString(reader.ValueSpan)
            : reader.GetString();

    public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value);
}
