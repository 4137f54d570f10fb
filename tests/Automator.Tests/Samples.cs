/*
 * Builds JSON text in the shapes the extraction service returns, along with typed models read from
 * it. InvoiceJson gives one invoice whose ids, rates and amounts mix string and number forms,
 * which the model converters must accept. Invoice and Statement deserialize the default texts for
 * tests that need models rather than text.
 */
using System.Text.Json;
using Automator.Models;

namespace Automator.Tests;

/// <summary>
/// Documents as the extraction service returns them.
/// </summary>
internal static class Samples
{
    /// <summary>
    /// Two lines at 20% and 10%; with perRate the per-rate breakdown, else only the header tax
    /// (exempt, with its code and reason) and lines without a rate of their own.
    /// </summary>
    internal static string InvoiceJson(string invId = "F-2026-17", bool perRate = true)
    {
        // With perRate the header tax is standard at 20%. Otherwise it is exempt category E at
        // "0", with an exemption code and reason.
        var tax = perRate
            ? """{"category":"S","rate":20,"exemption_code":"","exemption_reason":""}"""
            : """{"category":"E","rate":"0","exemption_code":"PDV-RS-24","exemption_reason":"Oslobođeno"}""";
        // The per-rate breakdown is 1000.00 at 20% with 200.00 tax and 500 at 10% with 50 tax,
        // together a base of 1500 and tax of 250.
        var taxes = perRate
            ? """[{"category":"S","rate":"20","base":"1000.00","tax_amount":"200.00"},{"category":"S","rate":10,"base":"500","tax_amount":"50"}]"""
            : "[]";
        // Without perRate the lines carry no tax_rate, and the UBL builder gives them the header's
        // category and rate.
        var rate1 = perRate ? ",\"tax_rate\":20" : "";
        var rate2 = perRate ? ",\"tax_rate\":\"10\"" : "";
        // Totals follow the rates: 1500 + 250 = 1750 payable, or 1500 + 0 = 1500 when exempt.
        var totals = perRate ? """{"base":"1500","tax":"250","payable":"1750"}""" : """{"base":"1500","tax":"0","payable":"1500"}""";
        // With $$ only doubled braces interpolate, so the JSON's single braces stay literal. The
        // single-space note yields no Note element in the UBL output.
        return $$"""
            {"inv_id":"{{invId}}","issue_date":"2026-12-10","due_date":"2026-12-25","delivery_date":"2026-12-09",
             "inv_type":"380","currency":"RSD","note":" ",
             "supplier":{"pib":"101234567","mb":"07654321","name":"Dobavljač doo","street":"Glavna 1","city":"Beograd","zip":"11000","country":"RS","bank_account":"160-123-45","phone":"011"},
             "customer":{"pib":"109876543","mb":"","name":"Kupac doo","street":"","city":"Novi Sad","zip":"21000","country":"RS"},
             "tax":{{tax}},"taxes":{{taxes}},
             "lines":[{"id":"1","qty":"2","unit_code":"H87","description":"Usluga","line_total":"1000","unit_price":"500"{{rate1}} },
                      {"id":2,"qty":"5","unit_code":"KGM","description":"Roba","line_total":"500","unit_price":"100"{{rate2}} }],
             "totals":{{totals}} }
            """;
    }

    internal static InvoiceDto Invoice(bool perRate = true) =>
        JsonSerializer.Deserialize<InvoiceDto>(InvoiceJson(perRate: perRate))!;

    /// <summary>
    /// The default transactions are a credit of 1200.50 and a debit of 300, so an opening balance
    /// of 1000 + 1200.50 − 300 gives the 1900.50 closing balance. The first transaction has
    /// dinarAmount null and the second omits it. Passing "[]" gives a statement without
    /// transactions.
    /// </summary>
    internal static string StatementJson(string transactions = """
        [{"valueDate":"2026-12-01","processingDate":"2026-12-01","description":"Uplata","note":"","debit":0,"credit":1200.50,
          "paymentCode":"289","reference":"97 11-22","counterparty":"Kupac doo","counterpartyAccount":"160-999-11",
          "yourOrderNumber":"","explanation":"","transactionType":"K","detailType":"","dinarAmount":null},
         {"valueDate":"2026-12-02","processingDate":"2026-12-02","description":"Isplata","note":"","debit":300,"credit":0,
          "paymentCode":"221","reference":"","counterparty":"Dobavljač doo","counterpartyAccount":"205-111-22",
          "yourOrderNumber":"","explanation":"","transactionType":"D","detailType":""}]
        """) => $$"""
        {"accountType":"tekući","accountNumber":"160-123-45","ibanNumber":null,"statementId":"IZ-12","statementNumber":12,
         "statementDate":"2026-12-02","currency":"RSD","openingBalance":1000,"totalDebit":300,"totalCredit":1200.50,
         "closingBalance":1900.50,"transactions":{{transactions}}}
        """;

    internal static BankStatementDto Statement() =>
        JsonSerializer.Deserialize<BankStatementDto>(StatementJson())!;
}
