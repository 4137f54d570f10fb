/*
 * Holds a status reply with company, plan and page-usage figures; System.Text.Json maps each
 * property to the JSON name in its attribute.
 */
using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// PagesRemaining is read as sent, not computed from PagesLimit and PagesUsed.
/// </summary>
public record HealthResponse(
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("companyName")] string CompanyName,
    [property: JsonPropertyName("planName")] string PlanName,
    [property: JsonPropertyName("pagesUsed")] int PagesUsed,
    [property: JsonPropertyName("pagesLimit")] int PagesLimit,
    [property: JsonPropertyName("pagesRemaining")] int PagesRemaining,
    [property: JsonPropertyName("periodEnd")] DateTimeOffset PeriodEnd);
