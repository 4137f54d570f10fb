using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Customer/buyer data extracted from document
/// </summary>
public record CustomerDto(
    [property: JsonPropertyName("pib")] string Pib,
    [property: JsonPropertyName("mb")] string Mb,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("street")] string Street,
    [property: JsonPropertyName("city")] string City,
    [property: JsonPropertyName("zip")] string Zip,
    [property: JsonPropertyName("country")] string Country
);
