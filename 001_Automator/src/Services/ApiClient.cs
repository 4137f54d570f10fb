using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading;
using Automator.Models;

namespace Automator.Services;

/// <summary>
/// Client of the extraction service at the settings' ApiBaseUrl. Every call carries the API token
/// as a bearer token; each extraction uploads one file as multipart form data.
/// </summary>
public class ApiClient : IDisposable
{
    private readonly HttpClient _http;

    public ApiClient(string baseUrl, string token)
    {
        _http = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
        _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }

    /// <summary>Plan and page usage of the account the token belongs to.</summary>
    public async Task<HealthResponse?> GetHealthAsync()
    {
        using var response = await _http.GetAsync("health");
        return await ReadAsync<HealthResponse>(response, CancellationToken.None);
    }

    public Task<InvoiceExtractResponse> ExtractInvoiceAsync(string path, CancellationToken ct) =>
        PostFileAsync<InvoiceExtractResponse>("extract/invoice", path, null, ct);

    public Task<ExtractResponse> ExtractFiscalReceiptAsync(string path, CancellationToken ct) =>
        PostFileAsync<ExtractResponse>("extract/fiscal-receipt", path, null, ct);

    /// <summary>A PDF that may hold several receipts; each result carries its index.</summary>
    public Task<MultiExtractResponse> ExtractMultiFiscalAsync(string path, CancellationToken ct) =>
        PostFileAsync<MultiExtractResponse>("extract/fiscal-receipts", path, null, ct);

    public Task<BankStatementExtractResponse> ExtractBankStatementAsync(string path, string? bankName, CancellationToken ct) =>
        PostFileAsync<BankStatementExtractResponse>("extract/bank-statement", path, bankName, ct);

    private async Task<T> PostFileAsync<T>(string route, string path, string? bankName, CancellationToken ct)
    {
        await using var file = File.OpenRead(path);
        using var form = new MultipartFormDataContent();
        form.Add(new StreamContent(file), "file", Path.GetFileName(path));
        if (!string.IsNullOrWhiteSpace(bankName))
            form.Add(new StringContent(bankName), "bank_name");

        using var response = await _http.PostAsync(route, form, ct);
        return (await ReadAsync<T>(response, ct))!;
    }

    /// <summary>
    /// 401 is a token the service does not know, 402 an account without a subscription, 403 the
    /// page limit reached; any other error status is a server error.
    /// </summary>
    private static async Task<T?> ReadAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        if (!response.IsSuccessStatusCode)
        {
            var kind = response.StatusCode switch
            {
                HttpStatusCode.Unauthorized    => ApiErrorKind.InvalidToken,
                HttpStatusCode.PaymentRequired => ApiErrorKind.NoSubscription,
                HttpStatusCode.Forbidden       => ApiErrorKind.PageLimitReached,
                _                              => ApiErrorKind.ServerError
            };
            var body = await response.Content.ReadAsStringAsync(ct);
            throw new ApiException(kind, $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}");
        }
        return await response.Content.ReadFromJsonAsync<T>(ct);
    }

    public void Dispose() => _http.Dispose();
}
