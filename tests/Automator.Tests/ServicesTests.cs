/*
 * Tests the folder watcher, the XML writers, the UBL builder, the usage cache and the conversion
 * log one service at a time, mostly through files in fresh temporary folders. The watcher test
 * writes files and reads what gets queued. The writer tests check where files land and how they
 * are named. The builder tests parse the XML and compare values under the UBL namespaces. The
 * cache and log tests count fetches and events.
 */
using System.Xml.Linq;
using Automator.Models;
using Automator.Services;

namespace Automator.Tests;

public class FileWatcherServiceTests
{
    [Fact]
    public async Task QueuesANewPdfWhenReadyAndIgnoresOtherFiles()
    {
        var folder = TestEnvironment.TempFolder();
        using var watcher = new FileWatcherService();
        watcher.Start(folder);

        File.WriteAllText(Path.Combine(folder, "beleska.txt"), "x");
        // The uppercase .PDF extension is still picked up, while the .txt file is not.
        File.WriteAllText(Path.Combine(folder, "Faktura.PDF"), "%PDF-1.4");

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var path = await watcher.Queue.ReadAsync(timeout.Token);
        Assert.Equal(Path.Combine(folder, "Faktura.PDF"), path);
        Assert.True(await FileWatcherService.WaitUntilReadyAsync(path, timeout.Token));
        // After a short pause the queue must be empty, so one written PDF gives exactly one entry
        // and the text file gives none.
        await Task.Delay(300);
        Assert.False(watcher.Queue.TryRead(out _));
    }

    [Fact]
    public async Task AnEmptyOrVanishedFileIsNotReady()
    {
        var empty = Path.Combine(TestEnvironment.TempFolder(), "prazan.pdf");
        File.WriteAllText(empty, "");

        // A missing file and a zero-length file both report not ready.
        Assert.False(await FileWatcherService.WaitUntilReadyAsync(Path.Combine(TestEnvironment.TempFolder(), "nema.pdf")));
        Assert.False(await FileWatcherService.WaitUntilReadyAsync(empty));
    }
}

public class XmlConverterServiceTests
{
    [Fact]
    public void WritesIntoTheOutputFolderOrBesideThePdf()
    {
        var input = TestEnvironment.TempFolder();
        // This folder does not exist yet, so output_folder mode must create it.
        var output = Path.Combine(TestEnvironment.TempFolder(), "novi");
        var pdf = Path.Combine(input, "racun.pdf");

        var toOutput = XmlConverterService.Convert("<a/>", pdf, output, "output_folder");
        // alongside ignores the output folder and writes beside the PDF. The extra "2" becomes a
        // _2 suffix after the 14-digit stamp.
        var alongside = XmlConverterService.Convert("<b/>", pdf, output, "alongside", "2");

        Assert.Equal(output, Path.GetDirectoryName(toOutput));
        Assert.Matches(@"^racun_\d{14}\.xml$", Path.GetFileName(toOutput));
        Assert.Equal("<a/>", File.ReadAllText(toOutput));
        Assert.Equal(input, Path.GetDirectoryName(alongside));
        Assert.Matches(@"^racun_\d{14}_2\.xml$", Path.GetFileName(alongside));
    }

    [Fact]
    public void ReviewGoesToProveraWithItsNote()
    {
        var output = TestEnvironment.TempFolder();

        // The PDF path need not exist, because only its name is used. The XML goes into a provera
        // subfolder of the output, with a note listing the warnings.
        var xml = XmlConverterService.ConvertToReview("<a/>", "/ulaz/racun.pdf", output, ["nedostaje inv_id"], "1");

        Assert.Equal(Path.Combine(output, "provera"), Path.GetDirectoryName(xml));
        var note = File.ReadAllText(Path.ChangeExtension(xml, null) + "_provera.txt");
        Assert.Contains("nedostaje inv_id", note);
        Assert.EndsWith("_1.xml", xml);
    }
}

public class BankStatementXmlConverterServiceTests
{
    [Fact]
    public void WritesHeaderBalancesAndEveryTransaction()
    {
        var output = TestEnvironment.TempFolder();

        var path = BankStatementXmlConverterService.Convert(Samples.Statement(), "/ulaz/izvod.pdf", output, "output_folder");

        var root = XDocument.Load(path).Root!;
        Assert.Equal(output, Path.GetDirectoryName(path));
        Assert.Equal("statement", root.Name.LocalName);
        Assert.Equal("160-123-45", (string?)root.Element("accountNumber"));
        Assert.Equal("12", (string?)root.Element("statementNumber"));
        // Amounts keep two decimals, as in 1900.50, and statementNumber 12 is written as 12.
        Assert.Equal("1900.50", (string?)root.Element("closingBalance"));
        // A null ibanNumber leaves the element out instead of writing it empty.
        Assert.Null(root.Element("ibanNumber"));
        var transactions = root.Element("transactions")!.Elements("transaction").ToList();
        // A zero credit is written as 0, not 0.00.
        Assert.Equal(new[] { "1200.50", "0" }, transactions.Select(t => (string?)t.Element("credit")));
        Assert.Equal("Dobavljač doo", (string?)transactions[1].Element("counterparty"));
    }

    [Fact]
    public void ReviewGoesToProvera()
    {
        var output = TestEnvironment.TempFolder();

        var path = BankStatementXmlConverterService.ConvertToReview(Samples.Statement(), "/ulaz/izvod.pdf", output, ["bez transakcija"]);

        Assert.Equal(Path.Combine(output, "provera"), Path.GetDirectoryName(path));
        Assert.Equal("statement", XDocument.Load(path).Root!.Name.LocalName);
    }
}

public class EsefUblXmlBuilderTests
{
    private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

    /// <summary>
    /// Reads the given child of each parent in document order, and a missing child becomes null.
    /// </summary>
    private static string[] Values(XElement root, XName parent, XName child) =>
        root.Descendants(parent).Select(p => (string)p.Element(child)!).ToArray();

    [Fact]
    public void PerRateBreakdownGivesOneSubtotalPerRate()
    {
        var root = XDocument.Parse(EsefUblXmlBuilder.Build(Samples.Invoice())).Root!;

        Assert.Equal("F-2026-17", (string?)root.Element(Cbc + "ID"));
        // The sample's note is a single space, which produces no Note element.
        Assert.Null(root.Element(Cbc + "Note"));
        Assert.Equal("250.00", (string?)root.Element(Cac + "TaxTotal")!.Element(Cbc + "TaxAmount"));
        Assert.Equal(new[] { "1000.00", "500.00" }, Values(root, Cac + "TaxSubtotal", Cbc + "TaxableAmount"));
        // Rates read as "20" and as 10 both come out with one decimal.
        Assert.Equal(new[] { "20.0", "10.0" }, Values(root, Cac + "TaxCategory", Cbc + "Percent"));
        Assert.Equal(new[] { "1", "2" }, Values(root, Cac + "InvoiceLine", Cbc + "ID"));
        Assert.Equal(new[] { "20.0", "10.0" }, Values(root, Cac + "ClassifiedTaxCategory", Cbc + "Percent"));
        // Quantities "2" and "5" are written with two decimals.
        Assert.Equal(new[] { "2.00", "5.00" }, root.Descendants(Cbc + "InvoicedQuantity").Select(q => q.Value));
        // The totals are 1500.00 twice, the base, then 1750.00 twice, the base plus the 250 tax.
        Assert.Equal(new[] { "1500.00", "1500.00", "1750.00", "1750.00" },
            root.Element(Cac + "LegalMonetaryTotal")!.Elements().Select(e => e.Value));
        // The supplier's mb becomes CompanyID, while the customer's empty mb leaves no CompanyID.
        Assert.Equal(new[] { "07654321", null }, Values(root, Cac + "PartyLegalEntity", Cbc + "CompanyID"));
    }

    [Fact]
    public void HeaderTaxOnlyGivesOneSubtotalWithTheExemption()
    {
        var root = XDocument.Parse(EsefUblXmlBuilder.Build(Samples.Invoice(perRate: false))).Root!;

        // With no per-rate list, one subtotal is built from the header tax over the whole 1500.00
        // base.
        var subtotal = root.Descendants(Cac + "TaxSubtotal").Single();
        Assert.Equal("1500.00", (string?)subtotal.Element(Cbc + "TaxableAmount"));
        var category = subtotal.Element(Cac + "TaxCategory")!;
        Assert.Equal(new[] { "E", "0.0", "PDV-RS-24", "Oslobođeno" }, category.Elements().Take(4).Select(e => e.Value));
        // Lines without a rate of their own take the header's exempt category E at 0.0.
        Assert.Equal(new[] { "0.0", "0.0" }, Values(root, Cac + "ClassifiedTaxCategory", Cbc + "Percent"));
        Assert.Equal(new[] { "E", "E" }, Values(root, Cac + "ClassifiedTaxCategory", Cbc + "ID"));
    }
}

public class UsageCacheServiceTests
{
    [Fact]
    public async Task ServesTheCachedValueUntilInvalidated()
    {
        using var cache = new UsageCacheService();
        var fetches = 0;
        Task<HealthResponse?> Fetch() => Task.FromResult<HealthResponse?>(
            new HealthResponse("ok", "Firma", "Pro", ++fetches, 100, 100 - fetches, DateTimeOffset.UtcNow));

        var first = await cache.GetOrRefreshAsync(Fetch);
        var cached = await cache.GetOrRefreshAsync(Fetch);
        cache.Invalidate();
        var refreshed = await cache.GetOrRefreshAsync(Fetch);
        // A fetch that returns null keeps the last value instead of clearing it.
        var kept = await cache.GetOrRefreshAsync(() => Task.FromResult<HealthResponse?>(null));

        Assert.Same(first, cached);
        Assert.Equal(2, refreshed!.PagesUsed);
        Assert.Same(refreshed, kept);
        Assert.Same(refreshed, cache.Current);
    }

    [Fact]
    public async Task PollingPublishesEachFetch()
    {
        using var cache = new UsageCacheService();
        var updated = new TaskCompletionSource<HealthResponse>();
        // TrySetResult is used because polling may raise Updated more than once.
        cache.Updated += h => updated.TrySetResult(h);

        cache.StartPolling(() => Task.FromResult<HealthResponse?>(
            new HealthResponse("ok", "Firma", "Pro", 7, 100, 93, DateTimeOffset.UtcNow)));

        Assert.Equal(7, (await updated.Task.WaitAsync(TimeSpan.FromSeconds(10))).PagesUsed);
        Assert.Equal(7, cache.Current!.PagesUsed);
    }
}

public class ConversionLogServiceTests
{
    [Fact]
    public void ListsNewestFirstAndAnnouncesEachEntry()
    {
        var log = new ConversionLogService();
        var announced = new List<string>();
        log.EntryAdded += e => announced.Add(e.FileName);

        log.Add(new ConversionEntry("a.pdf", "Fakture", "1 str.", "invoice", DateTime.Now));
        log.Add(new ConversionEntry("b.pdf", "Izvodi", "2 str.", "bank", DateTime.Now));

        Assert.Equal(new[] { "b.pdf", "a.pdf" }, log.Entries.Select(e => e.FileName));
        // Entries lists the newest first, while EntryAdded fires in the order entries were added.
        Assert.Equal(new[] { "a.pdf", "b.pdf" }, announced);
    }
}
