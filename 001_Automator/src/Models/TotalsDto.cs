using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Invoice totals
/// </summary>
public record TotalsDto(
    [property: JsonPropertyName("base")] string Base,
    [property: JsonPropertyName("tax")] string Tax,
    [property: JsonPropertyName("payable")] string Payable
);
