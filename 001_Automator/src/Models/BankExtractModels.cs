using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Response envelope from the bank statement extraction service.
/// </summary>
public record BankStatementExtractResponse(
    [property: JsonPropertyName("request_id")] string RequestId,
    [property: JsonPropertyName("pages_consumed")] int PagesConsumed,
    [property: JsonPropertyName("statement")] BankStatementDto Statement,
    [property: JsonPropertyName("needs_review")] bool NeedsReview = false,
    [property: JsonPropertyName("warnings")] IReadOnlyList<string>? Warnings = null
);

/// <summary>
/// Whole-account statement: header, closing balance, transaction list.
/// </summary>
public record BankStatementDto(
    [property: JsonPropertyName("accountType")] string? AccountType,
    [property: JsonPropertyName("accountNumber")] string? AccountNumber,
    [property: JsonPropertyName("ibanNumber")] string? IbanNumber,
    [property: JsonPropertyName("statementId")] string? StatementId,
    [property: JsonPropertyName("statementNumber")] int StatementNumber,
    [property: JsonPropertyName("statementDate")] string? StatementDate,
    [property: JsonPropertyName("previousStatementDate")] string? PreviousStatementDate,
    [property: JsonPropertyName("taxId")] string? TaxId,
    [property: JsonPropertyName("registrationNumber")] string? RegistrationNumber,
    [property: JsonPropertyName("accountHolderName")] string? AccountHolderName,
    [property: JsonPropertyName("accountHolderAddress")] string? AccountHolderAddress,
    [property: JsonPropertyName("accountHolderCity")] string? AccountHolderCity,
    [property: JsonPropertyName("accountTypeName")] string? AccountTypeName,
    [property: JsonPropertyName("currency")] string? Currency,
    [property: JsonPropertyName("currencyCode")] string? CurrencyCode,
    [property: JsonPropertyName("openingBalance")] decimal OpeningBalance,
    [property: JsonPropertyName("totalDebit")] decimal TotalDebit,
    [property: JsonPropertyName("totalCredit")] decimal TotalCredit,
    [property: JsonPropertyName("closingBalance")] decimal ClosingBalance,
    [property: JsonPropertyName("transactions")] List<BankTransactionDto>? Transactions
);
