/*
 * Checks how the JSON models read values that arrive in mixed forms, and how settings and the
 * token are stored. The converter tests feed number, string, padded, null and missing values, then
 * compare what the properties hold. The settings test saves, loads and deletes in one sequence,
 * because every step shares the same per-user folder.
 */
using System.Text.Json;
using Automator.Models;
using Automator.Services;

namespace Automator.Tests;

public class ConverterTests
{
    [Fact]
    public void LineIdAndTaxRateReadEitherJsonFormAndKeepNull()
    {
        // Ids come as a string, a number, a padded string and a number. tax_rate comes as a
        // number, a string, null and missing. The ids end up as 7 to 10 with spaces dropped, and
        // the rates as strings or null.
        var lines = JsonSerializer.Deserialize<List<InvoiceLineDto>>("""
            [{"id":"7","tax_rate":10.5},{"id":8,"tax_rate":"20"},{"id":" 9 ","tax_rate":null},{"id":10}]
            """)!;

        Assert.Equal(new[] { 7, 8, 9, 10 }, lines.Select(l => l.Id));
        Assert.Equal(new[] { "10.5", "20", null, null }, lines.Select(l => l.TaxRate));
        // Serializing and reading back must give equal lines, so the written form reads again
        // through the same converters.
        Assert.Equal(lines, JsonSerializer.Deserialize<List<InvoiceLineDto>>(JsonSerializer.Serialize(lines)));
    }

    [Fact]
    public void TaxRateReadsNumberAndString()
    {
        // A rate of 20 as a number and "10" as a string both end up as strings.
        var taxes = JsonSerializer.Deserialize<List<TaxBreakdownDto>>("""[{"rate":20},{"rate":"10"}]""")!;

        Assert.Equal(new[] { "20", "10" }, taxes.Select(t => t.Rate));
    }
}

/// <summary>
/// settings.json and the token share the per-user folder, so these run one after another.
/// </summary>
public class SettingsTests
{
    [Fact]
    public void SettingsAreSavedAndLoadedBackWithoutTheToken()
    {
        var settings = new AppSettings
        {
            ApiBaseUrl = "http://127.0.0.1:5005",
            Tasks =
            [
                new TaskProfile { Id = "fiscal_1", Name = "Fiskalni računi", Type = TaskType.FiscalReceiptExtraction,
                                  WatchFolder = "/in", OutputFolder = "/out", OutputMode = "alongside", Enabled = false },
                new TaskProfile { Id = "bank_1", Name = "Izvodi", Type = TaskType.BankStatementExtraction, BankName = "AIK" }
            ]
        };
        settings.Save();
        CredentialManager.SaveToken("tajni-token");

        var loaded = AppSettings.Load();
        // On Linux, ApplicationData follows XDG_CONFIG_HOME, which TestEnvironment points at a
        // temporary folder, so this reads the file that Save wrote.
        var settingsFile = File.ReadAllText(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalraLin", "Automator", "settings.json"));

        Assert.Equal("http://127.0.0.1:5005", loaded.ApiBaseUrl);
        Assert.Equal(JsonSerializer.Serialize(settings.Tasks), JsonSerializer.Serialize(loaded.Tasks));
        // bank_1 set neither OutputMode nor Enabled, so these values are the defaults after a
        // load.
        Assert.Equal("output_folder", loaded.Tasks[1].OutputMode);
        Assert.True(loaded.Tasks[1].Enabled);
        Assert.True(CredentialManager.HasToken());
        Assert.Equal("tajni-token", CredentialManager.LoadToken());
        Assert.DoesNotContain("tajni-token", settingsFile);

        CredentialManager.DeleteToken();
        Assert.False(CredentialManager.HasToken());
        Assert.Null(CredentialManager.LoadToken());
        // Deleting a token that is already gone must not throw.
        CredentialManager.DeleteToken();

        // Saving no tasks makes Load return the two default tasks, invoice then bank statement,
        // with IsConfigured false.
        new AppSettings { Tasks = [] }.Save();
        var defaults = AppSettings.Load();
        Assert.Equal(new[] { TaskType.InvoiceExtraction, TaskType.BankStatementExtraction }, defaults.Tasks.Select(t => t.Type));
        Assert.False(defaults.IsConfigured);
    }
}
