using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Invoice line item
/// </summary>
public record InvoiceLineDto(
    [property: JsonPropertyName("id")] [property: JsonConverter(typeof(StringOrIntConverter))] int Id,
    [property: JsonPropertyName("qty")] string Qty,
    [property: JsonPropertyName("unit_code")] string UnitCode,
    [property: JsonPropertyName("description")] string Description,
    [property: JsonPropertyName("line_total")] string LineTotal,
    [property: JsonPropertyName("unit_price")] string UnitPrice,
    [property: JsonPropertyName("tax_rate")] [property: JsonConverter(typeof(NumberOrStringConverter))] string? TaxRate = null
);
