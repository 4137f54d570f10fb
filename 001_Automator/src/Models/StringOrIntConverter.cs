using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Reads an int from a JSON number or from a numeric string, as the service sends either.
/// </summary>
public class StringOrIntConverter : JsonConverter<int>
{
    public override int Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.String
            ? int.Parse(reader.GetString()!.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)
            : reader.GetInt32();

    public override void Write(Utf8JsonWriter writer, int value, JsonSerializerOptions options) =>
        writer.WriteNumberValue(value);
}
