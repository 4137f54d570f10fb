/*
 * Starts the WPF application by setting up daily-rolling file logging in the roaming
 * application-data folder and allowing only one running process through a named mutex. It then
 * builds the tray object; if that fails, it reports the error and shuts down. On exit, it flushes
 * the log and disposes the mutex.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;

namespace Automator;

public partial class App : Application
{
    private TrayApplication? _tray;
    private Mutex? _mutex;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Setup Serilog file logging
        var logDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GalraLin", "Automator", "logs");
        // Daily rolling adds the date before the extension, so the trailing hyphen separates it
        // from the date; only 14 daily files are kept.
        var logPath = Path.Combine(logDir, "automator-.log");

        Serilog.Log.Logger = new Serilog.LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(logPath,
                rollingInterval: Serilog.RollingInterval.Day,
                retainedFileCountLimit: 14,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        // Single instance enforcement
        _mutex = new Mutex(true, "GalraLin_Automator_SingleInstance", out var createdNew);
        // A false createdNew means another process already owns the named mutex.
        if (!createdNew)
        {
            Serilog.Log.Warning("Another instance already running, exiting");
            Shutdown();
            return;
        }

        Serilog.Log.Information("Automator starting");

        base.OnStartup(e);

        try
        {
            _tray = new TrayApplication();
        }
        catch (Exception ex)
        {
            // Logged as fatal first so the failure is on record even if the message box is
            // dismissed.
            Serilog.Log.Fatal(ex, "Unhandled exception");
            MessageBox.Show(
                $"Neočekivana greška:\n{ex.Message}",
                "Automator", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Flushes any buffered log entries before the process ends.
        Serilog.Log.CloseAndFlush();
        _mutex?.Dispose();
        base.OnExit(e);
    }
}
