/*
 * Holds the API base URL and task profiles and persists them as indented JSON under the user's
 * roaming application-data folder. Load reads that file and falls back to the built-in defaults
 * when it is missing, fails to read or deserializes to null. Save writes the current object back,
 * and nothing is saved automatically.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Automator.Models;

public class AppSettings
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "GalraLin", "Automator", "settings.json");

    public string ApiBaseUrl { get; set; } = "https://api.automator.example";
    public List<TaskProfile> Tasks { get; set; } = [];

    /// <summary>
    /// Kept out of JSON because it is computed. It is true only when at least one task is enabled
    /// and its watch folder is non-blank and exists on disk at the moment it is read.
    /// </summary>
    [JsonIgnore]
    public bool IsConfigured =>
        Tasks.Any(t => t.Enabled && !string.IsNullOrWhiteSpace(t.WatchFolder) && Directory.Exists(t.WatchFolder));

    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(SettingsPath))
            {
                var json = File.ReadAllText(SettingsPath);
                var s    = JsonSerializer.Deserialize<AppSettings>(json);
                if (s is not null)
                {
                    // An empty task list is replaced by the default tasks. A JSON null for Tasks
                    // makes Count throw, and the catch below turns that into full defaults.
                    if (s.Tasks.Count == 0) s.Tasks = CreateDefault().Tasks;
                    return s;
                }
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "Settings could not be read, defaults used: {Path}", SettingsPath);
        }
        return CreateDefault();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(SettingsPath, json);
    }

    public static AppSettings CreateDefault() => new()
    {
        Tasks =
        [
            new TaskProfile { Id = "invoices",       Name = "Fakture",  Type = TaskType.InvoiceExtraction },
            new TaskProfile { Id = "bankstatements", Name = "Izvodi",   Type = TaskType.BankStatementExtraction, BankName = "AIK" }
        ]
    };
}
