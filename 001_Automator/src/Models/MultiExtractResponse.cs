using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Response of a multi-document extraction
/// </summary>
public record MultiExtractResponse(
    [property: JsonPropertyName("requestId")] string RequestId,
    [property: JsonPropertyName("pagesConsumed")] int PagesConsumed,
    [property: JsonPropertyName("results")] List<ExtractResult> Results
);
