// Stand-in for the Automator's paid extraction service. It reads no documents: it answers with the
// JSON that an uploaded file carries in its text, and counts the file's pages against the plan.
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Automator.Models;
using Automator.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace AutomatorApi;

/// <summary>
/// Serves the paths ApiClient calls on 127.0.0.1. Only the token it was started with is let in.
/// With no page limit the account has no subscription; an upload that would go past the limit is
/// refused and changes nothing.
/// </summary>
public sealed class StandInService : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly string _token;
    private readonly int _pagesLimit;
    private readonly object _pagesLock = new();
    private int _pagesUsed;

    private StandInService(int port, string token, int pagesLimit)
    {
        _token = token;
        _pagesLimit = pagesLimit;

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.Urls.Add($"http://127.0.0.1:{port}");

        _app.MapGet("/health", (HttpRequest request) => Authorized(request) ? Results.Json(Health()) : Results.StatusCode(401));
        _app.MapPost("/extract/invoice", (HttpRequest request) => ExtractAsync(request, (json, pages) =>
        {
            var invoice = json.Deserialize<InvoiceDto>()!;
            var warnings = InvoiceWarnings(invoice);
            return new InvoiceExtractResponse(NewId(), pages, invoice, warnings.Count > 0, warnings);
        }));
        _app.MapPost("/extract/fiscal-receipt", (HttpRequest request) => ExtractAsync(request, (json, pages) =>
        {
            var receipt = Receipt(json, 1);
            return new ExtractResponse(NewId(), pages, receipt.Invoice, receipt.EsefXml, receipt.NeedsReview, receipt.Warnings!);
        }));
        _app.MapPost("/extract/fiscal-receipts", (HttpRequest request) => ExtractAsync(request, (json, pages) =>
        {
            var receipts = json.ValueKind == JsonValueKind.Array ? json.EnumerateArray().ToList() : [json];
            return new MultiExtractResponse(NewId(), pages, receipts.Select((r, i) => Receipt(r, i + 1)).ToList());
        }));
        _app.MapPost("/extract/bank-statement", (HttpRequest request) => ExtractAsync(request, (json, pages) =>
        {
            var statement = json.Deserialize<BankStatementDto>()!;
            List<string> warnings = statement.Transactions is { Count: > 0 } ? [] : ["transactions nedostaju"];
            return new BankStatementExtractResponse(NewId(), pages, statement, warnings.Count > 0, warnings);
        }));
    }

    /// <summary>
    /// pagesLimit 0, the only value the command line gives, is an account with no subscription.
    /// </summary>
    public static async Task<StandInService> StartAsync(int port, string token, int pagesLimit = 0)
    {
        var service = new StandInService(port, token, pagesLimit);
        await service._app.StartAsync();
        return service;
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public ValueTask DisposeAsync() => _app.DisposeAsync();

    private bool Authorized(HttpRequest request) =>
        request.Headers.Authorization.ToString() == $"Bearer {_token}";

    private HealthResponse Health()
    {
        lock (_pagesLock)
            return new HealthResponse("ok", "Stand-in", _pagesLimit > 0 ? "Test" : "", _pagesUsed, _pagesLimit,
                Math.Max(0, _pagesLimit - _pagesUsed), PeriodEnd());
    }

    private static DateTimeOffset PeriodEnd()
    {
        var now = DateTimeOffset.UtcNow;
        return new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1).AddSeconds(-1);
    }

    /// <summary>
    /// 401 for another token, 402 without a subscription, 422 for a file that carries no result,
    /// 403 past the page limit; otherwise the pages are counted and the answer returned.
    /// </summary>
    private async Task<IResult> ExtractAsync(HttpRequest request, Func<JsonElement, int, object> answer)
    {
        if (!Authorized(request)) return Results.StatusCode(401);
        if (_pagesLimit == 0) return Results.StatusCode(402);

        var file = (await request.ReadFormAsync()).Files["file"];
        if (file is null) return Results.BadRequest();
        using var content = new MemoryStream();
        await file.CopyToAsync(content);
        var bytes = content.ToArray();

        object result;
        var pages = CountPages(bytes);
        try
        {
            var json = CarriedJson(bytes);
            if (json is null) return Results.StatusCode(422);
            result = answer(json.Value, pages);
        }
        catch (Exception ex) when (ex is JsonException or NullReferenceException)
        {
            return Results.StatusCode(422);
        }

        lock (_pagesLock)
        {
            if (_pagesUsed + pages > _pagesLimit) return Results.StatusCode(403);
            _pagesUsed += pages;
        }
        return Results.Json(result);
    }

    /// <summary>A PDF counts its page objects (at least one); anything else is one image page.</summary>
    private static int CountPages(byte[] bytes)
    {
        var text = Encoding.Latin1.GetString(bytes);
        return text.StartsWith("%PDF") ? Math.Max(1, Regex.Matches(text, @"/Type\s*/Page(?!s)").Count) : 1;
    }

    /// <summary>The first JSON object, or array of objects, written in the file.</summary>
    private static JsonElement? CarriedJson(byte[] bytes)
    {
        for (var i = 0; i < bytes.Length; i++)
        {
            if (bytes[i] != (byte)'{' && bytes[i] != (byte)'[') continue;
            try
            {
                var reader = new Utf8JsonReader(bytes.AsSpan(i));
                using var document = JsonDocument.ParseValue(ref reader);
                var value = document.RootElement;
                if (value.ValueKind == JsonValueKind.Object ||
                    value.GetArrayLength() > 0 && value.EnumerateArray().All(v => v.ValueKind == JsonValueKind.Object))
                    return value.Clone();
            }
            catch (JsonException) { }
        }
        return null;
    }

    private static ExtractResult Receipt(JsonElement json, int index)
    {
        var invoice = json.Deserialize<InvoiceDto>()!;
        var warnings = InvoiceWarnings(invoice);
        return new ExtractResult(index, invoice, EsefUblXmlBuilder.Build(invoice), warnings.Count > 0, warnings);
    }

    private static List<string> InvoiceWarnings(InvoiceDto invoice)
    {
        var warnings = new List<string>();
        if (string.IsNullOrWhiteSpace(invoice.InvId)) warnings.Add("inv_id nedostaje");
        if (string.IsNullOrWhiteSpace(invoice.IssueDate)) warnings.Add("issue_date nedostaje");
        if (invoice.Totals is null) warnings.Add("totals nedostaju");
        return warnings;
    }

    private static string NewId() => Guid.NewGuid().ToString("N");
}
