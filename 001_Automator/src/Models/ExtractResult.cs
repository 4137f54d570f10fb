using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>One processed invoice.</summary>
public record ExtractResult(
    [property: JsonPropertyName("index")] int Index,
    [property: JsonPropertyName("invoice")] InvoiceDto Invoice,
    [property: JsonPropertyName("esef_xml")] string EsefXml,
    [property: JsonPropertyName("needs_review")] bool NeedsReview = false,
    [property: JsonPropertyName("warnings")] List<string>? Warnings = null);
