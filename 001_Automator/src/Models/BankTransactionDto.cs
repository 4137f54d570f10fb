/*
 * Describes one bank statement transaction as an immutable record for JSON, binding each camelCase
 * key to a positional property. Dates stay as plain strings, so nothing here parses or checks
 * their format. Debit and credit are separate non-nullable decimals. The dinar and statistics
 * amounts, the reclamation number and the model/reference pairs for bank order and customer are
 * nullable, so each can hold null.
 */
using System.Text.Json.Serialization;

namespace Automator.Models;

/// <summary>
/// Being a positional record, equality compares all twenty-one values, so two transactions
/// differing only in Note are unequal.
/// </summary>
public record BankTransactionDto(
    [property: JsonPropertyName("valueDate")]        string  ValueDate,
    [property: JsonPropertyName("processingDate")]   string  ProcessingDate,
    [property: JsonPropertyName("description")]      string  Description,
    [property: JsonPropertyName("note")]             string  Note,
    [property: JsonPropertyName("debit")]            decimal Debit,
    [property: JsonPropertyName("credit")]           decimal Credit,
    [property: JsonPropertyName("paymentCode")]      string  PaymentCode,
    [property: JsonPropertyName("reclamationNumber")] string? ReclamationNumber,
    [property: JsonPropertyName("reference")]        string  Reference,
    [property: JsonPropertyName("counterparty")]     string  Counterparty,
    [property: JsonPropertyName("counterpartyAccount")] string CounterpartyAccount,
    [property: JsonPropertyName("yourOrderNumber")]  string  YourOrderNumber,
    [property: JsonPropertyName("explanation")]      string  Explanation,
    [property: JsonPropertyName("transactionType")]  string  TransactionType,
    [property: JsonPropertyName("detailType")]       string  DetailType,
    [property: JsonPropertyName("dinarAmount")]      decimal? DinarAmount,
    [property: JsonPropertyName("statisticsAmount")] decimal? StatisticsAmount,
    [property: JsonPropertyName("modelBankOrder")]   string? ModelBankOrder,
    [property: JsonPropertyName("referenceBankOrder")] string? ReferenceBankOrder,
    [property: JsonPropertyName("modelCustomer")]    string? ModelCustomer,
    [property: JsonPropertyName("referenceCustomer")] string? ReferenceCustomer);
