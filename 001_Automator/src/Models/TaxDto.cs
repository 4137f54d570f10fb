using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Tax information for a line or invoice
/// </summary>
public record TaxDto(
    [property: JsonPropertyName("category")] string Category,
    [property: JsonPropertyName("rate")] [property: JsonConverter(typeof(NumberOrStringConverter))] string Rate,
    [property: JsonPropertyName("exemption_code")] string ExemptionCode,
    [property: JsonPropertyName("exemption_reason")] string ExemptionReason
);
