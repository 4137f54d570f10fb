using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Tax breakdown by category/rate
/// </summary>
public record TaxBreakdownDto(
    [property: JsonPropertyName("category")] string Category,
    [property: JsonPropertyName("rate")] [property: JsonConverter(typeof(NumberOrStringConverter))] string Rate,
    [property: JsonPropertyName("base")] string Base,
    [property: JsonPropertyName("tax_amount")] string TaxAmount
);
