/*
 * Records that System.Text.Json fills from an invoice extraction response, with each property
 * bound to a snake_case JSON key. InvoiceExtractResponse wraps one InvoiceDto, which nests
 * supplier, customer, tax, line and totals records.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// NeedsReview and Warnings have constructor defaults, so a payload that omits them still binds,
/// giving false and null.
/// </summary>
public record InvoiceExtractResponse(
    [property: JsonPropertyName("request_id")] string RequestId,
    [property: JsonPropertyName("pages_consumed")] int PagesConsumed,
    [property: JsonPropertyName("invoice")] InvoiceDto Invoice,
    [property: JsonPropertyName("needs_review")] bool NeedsReview = false,
    [property: JsonPropertyName("warnings")] IReadOnlyList<string>? Warnings = null);

/// <summary>
/// Dates stay as the raw JSON strings, so this record does no date parsing or format checking.
/// Taxes and Lines are mutable lists, unlike the read-only Warnings.
/// </summary>
public record InvoiceDto(
    [property: JsonPropertyName("inv_id")] string InvId,
    [property: JsonPropertyName("issue_date")] string IssueDate,
    [property: JsonPropertyName("due_date")] string DueDate,
    [property: JsonPropertyName("delivery_date")] string DeliveryDate,
    [property: JsonPropertyName("inv_type")] string InvType,
    [property: JsonPropertyName("currency")] string Currency,
    [property: JsonPropertyName("note")] string Note,
    [property: JsonPropertyName("supplier")] SupplierDto Supplier,
    [property: JsonPropertyName("customer")] CustomerDto Customer,
    [property: JsonPropertyName("tax")] TaxDto Tax,
    [property: JsonPropertyName("taxes")] List<TaxBreakdownDto> Taxes,
    [property: JsonPropertyName("lines")] List<InvoiceLineDto> Lines,
    [property: JsonPropertyName("totals")] TotalsDto Totals);

/// <summary>
/// Every supplier field is a string, so Pib, Mb, Zip and BankAccount keep the exact text received.
/// </summary>
public record SupplierDto(
    [property: JsonPropertyName("pib")] string Pib,
    [property: JsonPropertyName("mb")] string Mb,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("street")] string Street,
    [property: JsonPropertyName("city")] string City,
    [property: JsonPropertyName("zip")] string Zip,
    [property: JsonPropertyName("country")] string Country,
    [property: JsonPropertyName("bank_account")] string BankAccount,
    [property: JsonPropertyName("phone")] string Phone);
