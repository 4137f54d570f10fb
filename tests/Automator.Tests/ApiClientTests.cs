/*
 * Runs ApiClient against an HTTP service started on a free loopback port for each test, then feeds
 * each answer to the same converters the app uses. InitializeAsync picks the port, builds the base
 * URL and starts the service with a token and a page limit, and DisposeAsync stops it. Pdf writes
 * a small PDF-like text file whose page objects set the page count and whose stream carries the
 * document JSON that the results come back with. Client builds an ApiClient with the right token
 * or a wrong one.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Automator.Models;
using Automator.Services;
using AutomatorApi;

namespace Automator.Tests;

/// <summary>
/// ApiClient against the service's stand-in, each answer taken on as TrayApplication.ProcessFileAsync
/// takes it on.
/// </summary>
public class ApiClientTests : IAsyncLifetime
{
    private const string Token = "test-token";
    private const int PagesLimit = 10;
    /// <summary>
    /// Set in InitializeAsync. xUnit makes a new instance of the class for each test, so every test
    /// gets its own service, and page usage starts at zero.
    /// </summary>
    private StandInService _service = null!;
    private string _baseUrl = "";
    private readonly string _folder = TestEnvironment.TempFolder();

    public async Task InitializeAsync()
    {
        var port = FreePort();
        _baseUrl = $"http://127.0.0.1:{port}";
        _service = await StandInService.StartAsync(port, Token, PagesLimit);
    }

    public async Task DisposeAsync() => await _service.DisposeAsync();

    private static int FreePort()
    {
        // Port 0 lets the OS choose a free port. The listener is stopped right after the port is
        // read, so the service can bind to the same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A PDF of the given number of pages that carries the document as JSON.</summary>
    private string Pdf(string name, string json, int pages = 1)
    {
        // Objects 1 and 2 are the catalog and the page tree, whose /Count is the page count. Page
        // objects follow from number 3, so pages: 2 gives objects 3 and 4.
        var text = new StringBuilder("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n");
        text.Append($"2 0 obj << /Type /Pages /Count {pages} /MediaBox [0 0 595 842] >> endobj\n");
        for (var i = 0; i < pages; i++)
            text.Append($"{i + 3} 0 obj << /Type /Page /Parent 2 0 R >> endobj\n");
        // The JSON sits between stream and endstream. The error test writes plain text there
        // instead and expects ServerError.
        text.Append($"stream\n{json}\nendstream\n%%EOF\n");
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, text.ToString());
        return path;
    }

    private ApiClient Client(string token = Token) => new(_baseUrl, token);

    [Fact]
    public async Task InvoiceBecomesUblXmlInTheOutputFolderAndUsesItsPages()
    {
        using var api = Client();
        var pdf = Pdf("faktura.pdf", Samples.InvoiceJson("F-77"), pages: 2);

        var result = await api.ExtractInvoiceAsync(pdf, CancellationToken.None);
        // The output_folder mode puts the XML into _folder. The service's inv_id F-77 must come
        // back as the root's ID.
        var xml = XmlConverterService.Convert(EsefUblXmlBuilder.Build(result.Invoice), pdf, _folder, "output_folder");
        var health = await api.GetHealthAsync();

        Assert.False(result.NeedsReview);
        Assert.Equal(2, result.PagesConsumed);
        Assert.Equal("F-77", XDocument.Load(xml).Root!.Elements().First(e => e.Name.LocalName == "ID").Value);
        // Two pages used out of 10 leave 8 remaining, so the health figures reflect the
        // extraction's page count.
        Assert.Equal((2, PagesLimit, PagesLimit - 2), (health!.PagesUsed, health.PagesLimit, health.PagesRemaining));
        Assert.Equal("Test", health.PlanName);
    }

    [Fact]
    public async Task UncertainInvoiceGoesToReviewWithItsWarnings()
    {
        using var api = Client();
        // An empty inv_id and a missing issue_date are what make this result need review. Both
        // names must then appear in the warning note.
        var pdf = Pdf("nejasna.pdf", Samples.InvoiceJson("").Replace("\"issue_date\":\"2026-12-10\",", ""));

        var result = await api.ExtractInvoiceAsync(pdf, CancellationToken.None);
        // Warnings may be null, in which case an empty list is passed.
        var xml = XmlConverterService.ConvertToReview(EsefUblXmlBuilder.Build(result.Invoice), pdf, _folder,
            result.Warnings ?? new List<string>());

        Assert.True(result.NeedsReview);
        Assert.Equal(Path.Combine(_folder, "provera"), Path.GetDirectoryName(xml));
        // The note sits beside the XML, at the XML path without its extension plus _provera.txt.
        var note = File.ReadAllText(Path.ChangeExtension(xml, null) + "_provera.txt");
        Assert.Contains("inv_id", note);
        Assert.Contains("issue_date", note);
    }

    [Fact]
    public async Task FiscalPdfGivesOneFilePerReceiptAndAnImageOne()
    {
        using var api = Client();
        // A JSON array of two invoices makes the multi-receipt call return two results.
        var pdf = Pdf("racuni.pdf", $"[{Samples.InvoiceJson("R-1")},{Samples.InvoiceJson("R-2")}]");
        var image = Path.Combine(_folder, "racun.jpg");
        // The image is raw bytes with the R-3 invoice JSON between them, and it is sent as a
        // single receipt.
        File.WriteAllBytes(image, [0xFF, 0xD8, 0xFF, 0xE0, .. Encoding.UTF8.GetBytes(Samples.InvoiceJson("R-3")), 0xFF, 0xD9]);

        var multi = await api.ExtractMultiFiscalAsync(pdf, CancellationToken.None);
        var written = multi.Results.Select(r => XmlConverterService.Convert(
            r.EsefXml, pdf, _folder, "alongside", multi.Results.Count == 1 ? null : r.Index.ToString())).ToList();
        var single = await api.ExtractFiscalReceiptAsync(image, CancellationToken.None);

        Assert.Equal(new[] { 1, 2 }, multi.Results.Select(r => r.Index));
        Assert.Equal(new[] { "_1.xml", "_2.xml" }, written.Select(w => w[^6..]));
        Assert.Contains("<cbc:ID>R-2</cbc:ID>", File.ReadAllText(written[1]));
        Assert.Equal(1, single.PagesConsumed);
        Assert.Contains("<cbc:ID>R-3</cbc:ID>", single.EsefXml);
    }

    [Fact]
    public async Task BankStatementBecomesItsXml()
    {
        using var api = Client();
        var pdf = Pdf("izvod.pdf", Samples.StatementJson());

        var result = await api.ExtractBankStatementAsync(pdf, "AIK", CancellationToken.None);
        var xml = BankStatementXmlConverterService.Convert(result.Statement, pdf, _folder, "output_folder");
        // A statement whose transaction list is empty comes back needing review.
        var empty = await api.ExtractBankStatementAsync(Pdf("prazan.pdf", Samples.StatementJson("[]")), "AIK", CancellationToken.None);

        Assert.False(result.NeedsReview);
        // The sample statement has two transactions, so the transactions element holds two
        // children.
        Assert.Equal(2, XDocument.Load(xml).Root!.Element("transactions")!.Elements().Count());
        Assert.True(empty.NeedsReview);
    }

    [Fact]
    public async Task EachServiceErrorHasItsKindAndUsesNoPages()
    {
        using var api = Client();
        using var wrongToken = Client("pogresan");
        var unpaidPort = FreePort();
        // This service is started without a page limit. Extraction then fails with NoSubscription,
        // and health shows an empty plan name and a limit of 0.
        await using var unpaid = await StandInService.StartAsync(unpaidPort, Token);
        // This base URL ends in a slash, unlike the others, so the test also covers that form.
        using var unpaidApi = new ApiClient($"http://127.0.0.1:{unpaidPort}/", Token);
        // Nothing listens on this freshly freed port, so the call fails at the transport and
        // throws HttpRequestException rather than ApiException.
        using var unreachable = new ApiClient($"http://127.0.0.1:{FreePort()}", Token);
        var invoice = Pdf("f.pdf", Samples.InvoiceJson());
        // PagesLimit + 1 pages is one more than the limit allows, which gives PageLimitReached.
        var tooLong = Pdf("dug.pdf", Samples.InvoiceJson(), pages: PagesLimit + 1);
        var noJson = Pdf("sken.pdf", "BT /F1 12 Tf (Faktura) Tj ET");

        // Awaits the call, requires it to throw ApiException, and returns that exception's Kind.
        static async Task<ApiErrorKind> Kind(Func<Task> call) => (await Assert.ThrowsAsync<ApiException>(call)).Kind;

        Assert.Equal(ApiErrorKind.InvalidToken, await Kind(() => wrongToken.GetHealthAsync()));
        Assert.Equal(ApiErrorKind.InvalidToken, await Kind(() => wrongToken.ExtractInvoiceAsync(invoice, default)));
        Assert.Equal(ApiErrorKind.NoSubscription, await Kind(() => unpaidApi.ExtractBankStatementAsync(invoice, "AIK", default)));
        Assert.Equal(ApiErrorKind.PageLimitReached, await Kind(() => api.ExtractInvoiceAsync(tooLong, default)));
        Assert.Equal(ApiErrorKind.ServerError, await Kind(() => api.ExtractMultiFiscalAsync(noJson, default)));
        await Assert.ThrowsAsync<HttpRequestException>(() => unreachable.GetHealthAsync());

        var unpaidHealth = (await unpaidApi.GetHealthAsync())!;
        Assert.Equal(("", 0), (unpaidHealth.PlanName, unpaidHealth.PagesLimit));
        // None of the failed calls counted pages, so usage is still 0.
        Assert.Equal(0, (await api.GetHealthAsync())!.PagesUsed);
    }
}
