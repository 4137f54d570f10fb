/*
 * Carries an extraction result: request id, pages consumed, the invoice and an XML string under
 * snake_case keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Omitting the last two arguments gives NeedsReview false and a null Warnings list.
/// </summary>
public record ExtractResponse(
    [property: JsonPropertyName("requestId")]       string           RequestId,
    [property: JsonPropertyName("pagesConsumed")]   int              PagesConsumed,
    [property: JsonPropertyName("invoice")]         InvoiceDto       Invoice,
    [property: JsonPropertyName("esef_xml")]        string           EsefXml,
    [property: JsonPropertyName("needs_review")]    bool             NeedsReview  = false,
    [property: JsonPropertyName("warnings")]        List<string>     Warnings     = null!);
