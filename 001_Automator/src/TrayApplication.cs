/*
 * Runs a Windows tray app that watches folders, sends each new document to a remote extraction API
 * and writes the returned data as XML files. Each enabled task profile gets its own
 * ProcessingPipeline, which reads file paths from a folder watcher and hands them, with limited
 * concurrency, to ProcessFileAsync on this class. That method picks an API call and an XML
 * converter by task type, then reports the outcome through toasts, the conversion log and the tray
 * status. All file workers share one cached API client, one list of in-flight file names and one
 * usage cache. UI changes from worker threads are routed through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Automator.Models;
using Automator.Services;
using Automator.Windows;
using Serilog;
using Application = System.Windows.Application;

namespace Automator;

public class TrayApplication
{
    /// <summary>
    /// The tray icon lives for the whole run and is only disposed in ExitApplication.
    /// </summary>
    private readonly NotifyIcon _tray;
    private MainWindow?         _mainWindow;
    /// <summary>
    /// Replaced wholesale when the settings window saves; pipelines and polling are then rebuilt
    /// from the new value.
    /// </summary>
    private AppSettings         _settings;
    /// <summary>
    /// A single client shared by all file workers, guarded by _apiLock and rebuilt only when the
    /// stored token changes.
    /// </summary>
    private ApiClient?          _api;
    private string?             _apiToken;
    private readonly UsageCacheService   _usageCache = new();
    private readonly ConversionLogService _convLog   = new();
    /// <summary>
    /// Parent of every pipeline's linked token, so cancelling it in ExitApplication stops all
    /// pipelines at once.
    /// </summary>
    private readonly CancellationTokenSource _appCts  = new();
    private readonly object _apiLock = new();

    // Track which files are currently being processed
    private readonly List<string> _processingFiles = new();
    /// <summary>
    /// Guards _processingFiles, which worker threads from several pipelines add to and remove from
    /// concurrently.
    /// </summary>
    private readonly object _processingLock = new();

    /// <summary>
    /// The three status icons are built once and then swapped in as the tray icon: green when idle,
    /// yellow while working, red on an error.
    /// </summary>
    private static readonly System.Drawing.Icon IconGreen  = CreateColorIcon(System.Drawing.Color.FromArgb(34, 197, 94));
    private static readonly System.Drawing.Icon IconYellow = CreateColorIcon(System.Drawing.Color.FromArgb(234, 179, 8));
    private static readonly System.Drawing.Icon IconRed    = CreateColorIcon(System.Drawing.Color.FromArgb(239, 68, 68));

    public TrayApplication()
    {
        _settings = AppSettings.Load();

        // The tray icon is created before the menu and the pipelines, because both of them touch
        // _tray.
        _tray = new NotifyIcon
        {
            Icon    = IconGreen,
            Visible = true,
            Text    = "Automator"
        };
        _tray.DoubleClick += (_, _) => OpenSettings();

        // The menu must exist before StartPipelines, because RefreshOpenOutputMenu dereferences
        // _openOutputMenu without a null check.
        BuildTrayMenu();
        // Toast events are wired before any pipeline runs, so a file that is processed straight
        // away can already show a balloon.
        WireToastEvents();

        StartPipelines();

        // Usage is polled only when settings and a stored token both exist; otherwise the user is
        // first sent to the settings window.
        if (_settings.IsConfigured && CredentialManager.HasToken())
        {
            StartUsagePolling();
        }
        else
        {
            ShowSettingsOnFirstRun();
        }
    }

    // ── Pipeline lifecycle ───────────────────────────────────────────────

    private readonly List<ProcessingPipeline> _pipelines = new();
    private ToolStripMenuItem? _openOutputMenu;

    /// <summary>
    /// Any running pipelines are stopped first, so calling this again never leaves two pipelines
    /// watching one folder. Disabled tasks get no pipeline.
    /// </summary>
    private void StartPipelines()
    {
        foreach (var p in _pipelines) p.Stop();
        _pipelines.Clear();

        foreach (var task in _settings.Tasks.Where(t => t.Enabled))
        {
            var pipeline = new ProcessingPipeline(task, ProcessFileAsync);
            _pipelines.Add(pipeline);
            pipeline.Start(_appCts.Token);
        }

        // The output-folder menu is rebuilt to match the set of enabled tasks that was just
        // started.
        RefreshOpenOutputMenu();
    }

    private void StopPipelines()
    {
        foreach (var p in _pipelines) p.Stop();
        _pipelines.Clear();
    }

    private void BuildTrayMenu()
    {
        _statusItem = new ToolStripMenuItem("● Aktivan") { Enabled = false };
        _usageItem  = new ToolStripMenuItem("Korišćeno: --/-- stranica") { Enabled = false };
        _periodItem = new ToolStripMenuItem("Pretplata do: --") { Enabled = false };

        _openOutputMenu = new ToolStripMenuItem("Otvori output folder");

        var openItem = new ToolStripMenuItem("Podešavanja...");
        openItem.Click += (_, _) => OpenSettings();

        var exitItem = new ToolStripMenuItem("Izlaz");
        exitItem.Click += (_, _) => ExitApplication();

        var menu = new ContextMenuStrip();
        menu.Items.AddRange(new ToolStripItem[]
        {
            _statusItem,
            _usageItem,
            _periodItem,
            new ToolStripSeparator(),
            openItem,
            _openOutputMenu,
            new ToolStripSeparator(),
            exitItem
        });
        _tray.ContextMenuStrip = menu;
    }

    /// <summary>
    /// With exactly one enabled task the menu item opens that task's folder directly; otherwise it
    /// gets one sub-item per task. With zero enabled tasks the else branch runs and the submenu
    /// stays empty.
    /// </summary>
    private void RefreshOpenOutputMenu()
    {
        RunOnUiThread(() =>
        {
            _openOutputMenu!.DropDownItems.Clear();
            var activeTasks = _settings.Tasks.Where(t => t.Enabled).ToList();
            if (activeTasks.Count == 1)
            {
                // Single task — make it a direct click, no submenu
                var t = activeTasks[0];
                // The handler is removed before it is added, so repeated refreshes never attach
                // OpenOutputFolder more than once.
                _openOutputMenu.Click -= OpenOutputFolder;
                _openOutputMenu.Tag = t.OutputFolder;
                _openOutputMenu.Click += OpenOutputFolder;
                _openOutputMenu.DropDownItems.Clear();
            }
            else
            {
                // Multiple tasks — submenu for each
                _openOutputMenu.Click -= OpenOutputFolder;
                foreach (var t in activeTasks)
                {
                    var item = new ToolStripMenuItem(t.Name) { Tag = t.OutputFolder };
                    item.Click += OpenOutputFolder;
                    _openOutputMenu.DropDownItems.Add(item);
                }
            }
        });
    }

    private void OpenOutputFolder(object? sender, EventArgs e)
    {
        // The folder path travels in the item's Tag. A missing or non-string Tag, or a folder that
        // no longer exists, makes the click do nothing.
        if (sender is ToolStripItem { Tag: string folder } && Directory.Exists(folder))
            System.Diagnostics.Process.Start("explorer.exe", folder);
    }

    // ── Tray status updates ──────────────────────────────────────────────

    private ToolStripMenuItem? _statusItem;
    private ToolStripMenuItem? _usageItem;
    private ToolStripMenuItem? _periodItem;

    /// <summary>
    /// A null tooltip leaves the current tray text as it is. A longer tooltip is cut to 63
    /// characters, e.g. a 70-character text keeps only its first 63.
    /// </summary>
    private void UpdateTrayStatus(string statusText, System.Drawing.Icon icon, string? tooltip = null)
    {
        RunOnUiThread(() =>
        {
            _statusItem!.Text = statusText;
            _tray.Icon = icon;
            if (tooltip != null)
                _tray.Text = tooltip.Length > 63 ? tooltip[..63] : tooltip;
        });
    }

    /// <summary>
    /// Called by the usage cache's Updated event with a fresh health response. It fills the two
    /// disabled info items and the tray tooltip.
    /// </summary>
    private void UpdateUsageDisplay(HealthResponse health)
    {
        RunOnUiThread(() =>
        {
            _usageItem!.Text = $"Korišćeno: {health.PagesUsed} / {health.PagesLimit} stranica";
            _periodItem!.Text = $"Pretplata do: {health.PeriodEnd:dd.MM.yyyy}";
            _tray.Text = $"Automator — {health.PagesUsed}/{health.PagesLimit} str.";
        });
    }

    /// <summary>
    /// Without a WPF application the action runs inline. On the UI thread it also runs directly,
    /// which avoids a self-Invoke; from any other thread it blocks until the dispatcher has run it.
    /// </summary>
    private static void RunOnUiThread(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.Invoke(action);
    }

    // ── Settings dialog ──────────────────────────────────────────────────

    private void OpenSettings()
    {
        // Only one settings window exists at a time, and a second request just brings the open one
        // to the front.
        if (_mainWindow != null)
        {
            _mainWindow.Activate();
            return;
        }

        _mainWindow = new MainWindow(
            _settings,
            _convLog,
            onTestConnection: TestConnectionAsync,
            onSave: updated =>
            {
                // On save, the new settings take effect at once: pipelines restart against the new
                // task list and polling restarts with the new base URL.
                _settings = updated;
                StopPipelines();
                StartPipelines();
                StartUsagePolling();
            });

        // Clearing the reference when the window closes lets the next OpenSettings build a fresh
        // window. Until then, PushStatus and PushProcessingList calls go to this instance.
        _mainWindow.Closed += (_, _) => _mainWindow = null;
        _mainWindow.Show();
    }

    private void ShowSettingsOnFirstRun()
    {
        _tray.ShowBalloonTip(3000, "Automator",
            "Dobrodošli! Kliknite da podesite watch folder i API token.",
            ToolTipIcon.Info);

        // The window opens half a second after construction, on a pool thread that marshals back
        // through the dispatcher, so it appears once the balloon is showing.
        Task.Delay(500).ContinueWith(_ => Application.Current?.Dispatcher.Invoke(OpenSettings), TaskScheduler.Default);
    }

    // ── File processing logic ────────────────────────────────────────────

    private async Task<bool> TestConnectionAsync(string token)
    {
        try
        {
            // A throwaway client is built with the candidate token, so testing a token never
            // replaces the shared cached client. Any exception, and a null health result, both
            // count as failure.
            using var testClient = new ApiClient(_settings.ApiBaseUrl, token);
            var health = await testClient.GetHealthAsync();
            return health != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The client is rebuilt when none exists yet or when the token differs from the one it was
    /// made with. The old client is disposed under the same lock, so two workers can't both build
    /// one.
    /// </summary>
    private ApiClient GetOrCreateApi(string token)
    {
        lock (_apiLock)
        {
            if (_api == null || _apiToken != token)
            {
                _api?.Dispose();
                _api = new ApiClient(_settings.ApiBaseUrl, token);
                _apiToken = token;
            }
            return _api;
        }
    }

    /// <summary>
    /// Handles one file from start to finish: it waits for the file to be free, loads the token,
    /// calls the API branch for the task type and writes the XML. It always removes the file from
    /// the in-flight list, whatever the outcome.
    /// </summary>
    private async Task ProcessFileAsync(TaskProfile task, string path, CancellationToken ct)
    {
        var filename = Path.GetFileName(path);
        Log.Information("Processing [{TaskName}]: {Path}", task.Name, path);

        // If the file is never released within the wait, it is skipped silently and never enters
        // the in-flight list.
        if (!await FileWatcherService.WaitUntilReadyAsync(path, ct))
        {
            Log.Warning("Skipping locked file: {Path}", path);
            return;
        }

        // The token is read from the credential store for every file, so a token changed in
        // settings applies to the next file without a restart.
        var token = CredentialManager.LoadToken();
        if (token == null)
        {
            ToastService.NotifyInvalidToken();
            UpdateTrayStatus("● Greška — token nije podešen", IconRed);
            return;
        }

        var api = GetOrCreateApi(token);

        // The list holds one entry per file in flight, so two files of the same name each keep
        // theirs; it drives both the window's processing list and the decision to return the
        // tray to green.
        lock (_processingLock) _processingFiles.Add(filename);
        PushProcessingState();
        _mainWindow?.PushStatus("procesira", "yellow");
        // The tooltip names the file being processed; if it runs past 63 characters it is
        // shortened in UpdateTrayStatus.
        UpdateTrayStatus($"● {task.Name}: procesiranje...", IconYellow,
            $"Automator — obrađujem {filename}");

        bool succeeded = false;
        try
        {
            bool needsReview = false;
            string outputXml;
            int pagesConsumed;
            string pdfName;

            // Invoice results come back as structured data and are first turned into an XML string
            // here. The fiscal and bank branches below get their data from the API in a form that
            // goes straight to the converters.
            if (task.Type == TaskType.InvoiceExtraction)
            {
                var result  = await api.ExtractInvoiceAsync(path, ct);
                var xmlStr  = EsefUblXmlBuilder.Build(result.Invoice);
                pagesConsumed = result.PagesConsumed;
                needsReview   = result.NeedsReview;

                if (needsReview)
                {
                    outputXml = XmlConverterService.ConvertToReview(
                        xmlStr, path, task.OutputFolder,
                        result.Warnings ?? new List<string>());
                    Log.Warning("Needs review [{TaskName}]: {File} — {N} upozorenja",
                        task.Name, filename, result.Warnings?.Count ?? 0);
                }
                else
                {
                    outputXml = XmlConverterService.Convert(xmlStr, path, task.OutputFolder, task.OutputMode);
                }
            }
            else if (task.Type == TaskType.FiscalReceiptExtraction)
            {
                // Only PDFs go to the multi-receipt endpoint, because one PDF can hold several
                // receipts; images go to the single-receipt call. The extension check ignores
                // case, so "A.PDF" counts as a PDF.
                var isPdf = Path.GetExtension(path).ToLowerInvariant() == ".pdf";

                if (isPdf)
                {
                    var multi = await api.ExtractMultiFiscalAsync(path, ct);
                    pagesConsumed = multi.PagesConsumed;
                    // A one-receipt PDF passes a null index, while several receipts each pass
                    // their own Index as text. If any receipt needs review, the whole file is
                    // reported as needing review.
                    bool single = multi.Results.Count == 1;
                    var writtenFiles = new List<string>();

                    foreach (var r in multi.Results)
                    {
                        var idx = single ? null : r.Index.ToString();
                        if (r.NeedsReview)
                        {
                            needsReview = true;
                            writtenFiles.Add(XmlConverterService.ConvertToReview(
                                r.EsefXml, path, task.OutputFolder,
                                r.Warnings ?? new List<string>(), idx));
                        }
                        else
                        {
                            writtenFiles.Add(XmlConverterService.Convert(
                                r.EsefXml, path, task.OutputFolder, task.OutputMode, idx));
                        }
                    }

                    if (needsReview)
                        Log.Warning("Needs review [{TaskName}]: {File} — bar jedan račun u proveru", task.Name, filename);

                    // The first written file names the output in the toast and log. If the service
                    // returns no results, this indexing throws and the general catch reports an
                    // API error.
                    outputXml = writtenFiles[0]; // return first for toast message; folder referenced
                }
                else
                {
                    var result = await api.ExtractFiscalReceiptAsync(path, ct);
                    pagesConsumed = result.PagesConsumed;
                    needsReview   = result.NeedsReview;

                    if (needsReview)
                    {
                        outputXml = XmlConverterService.ConvertToReview(
                            result.EsefXml, path, task.OutputFolder,
                            result.Warnings ?? new List<string>());
                        Log.Warning("Needs review [{TaskName}]: {File} — {N} upozorenja",
                            task.Name, filename, result.Warnings?.Count ?? 0);
                    }
                    else
                    {
                        outputXml = XmlConverterService.Convert(result.EsefXml, path, task.OutputFolder, task.OutputMode);
                    }
                }
            }
            else // BankStatementExtraction
            {
                // Bank statements also send the task's bank name and use a separate converter,
                // with the same review-or-normal split as the other branches.
                var result = await api.ExtractBankStatementAsync(path, task.BankName, ct);
                pagesConsumed = result.PagesConsumed;
                needsReview   = result.NeedsReview;

                if (needsReview)
                {
                    outputXml = BankStatementXmlConverterService.ConvertToReview(
                        result.Statement, path, task.OutputFolder,
                        result.Warnings ?? new List<string>());
                    Log.Warning("Needs review [{TaskName}]: {File} — {N} upozorenja",
                        task.Name, filename, result.Warnings?.Count ?? 0);
                }
                else
                {
                    outputXml = BankStatementXmlConverterService.Convert(
                        result.Statement, path, task.OutputFolder, task.OutputMode);
                }
            }

            // The name is taken from the path the converter returned; despite the variable's name,
            // it is the XML file that was written.
            pdfName = Path.GetFileName(outputXml);

            if (needsReview)
                ToastService.NotifyNeedsReview(filename);
            else
                ToastService.NotifySuccess(filename, pdfName);

            Log.Information("Done [{TaskName}]: {Pdf} → {Xml} ({Pages} pages)", task.Name, filename, pdfName, pagesConsumed);

            // Maps the task type to the short label stored in the conversion log; any type other
            // than bank or fiscal is logged as "invoice".
            var convType = task.Type == TaskType.BankStatementExtraction ? "bank"
                         : task.Type == TaskType.FiscalReceiptExtraction  ? "fiscal"
                         : "invoice";
            _convLog.Add(new ConversionEntry(filename, task.Name,
                $"{pagesConsumed} str.", convType, DateTime.Now));
            // Pages were used, so the cached usage figures are marked stale. The flag is set last,
            // so a failure anywhere above counts the file as failed in the finally block.
            _usageCache.Invalidate();
            succeeded = true;
        }
        catch (ApiException ex) when (ex.Kind == ApiErrorKind.InvalidToken)
        {
            ToastService.NotifyInvalidToken();
            UpdateTrayStatus("● Greška — token nije važeći", IconRed);
            Log.Error("Invalid token for file {File}", filename);
        }
        catch (ApiException ex) when (ex.Kind == ApiErrorKind.PageLimitReached)
        {
            ToastService.NotifyPageLimit();
            UpdateTrayStatus("● Upozorenje — limit stranica", IconRed);
            Log.Warning("Page limit reached for file {File}", filename);
        }
        catch (ApiException ex) when (ex.Kind == ApiErrorKind.NoSubscription)
        {
            ToastService.NotifyNoSubscription();
            UpdateTrayStatus("● Greška — nema pretplate", IconRed);
            Log.Warning("No subscription for file {File}", filename);
        }
        catch (Exception ex)
        {
            ToastService.NotifyApiError(filename);
            UpdateTrayStatus("● Greška — server nedostupan", IconRed, "Automator — greška servera");
            Log.Error(ex, "Processing failed for {File}", filename);
        }
        finally
        {
            // List.Remove drops only one matching entry, so when two files share a name the other
            // one stays listed.
            lock (_processingLock) _processingFiles.Remove(filename);
            PushProcessingState();
            bool allDone;
            // The tray turns green only when the last in-flight file finishes without an error. A
            // file that ends while others are still running leaves the yellow or red status in
            // place, and a failed file leaves the red status its catch set.
            lock (_processingLock) allDone = _processingFiles.Count == 0;
            if (allDone && succeeded)
            {
                UpdateTrayStatus("● Aktivan", IconGreen);
                _mainWindow?.PushStatus("aktivan", "green");
            }
            else if (allDone)
                _mainWindow?.PushStatus("greška", "red");
        }
    }

    /// <summary>
    /// The list is copied under the lock and serialized outside it, e.g. two in-flight invoices
    /// become ["a.pdf","b.pdf"]. With no window open, the JSON is built and discarded.
    /// </summary>
    private void PushProcessingState()
    {
        string[] snapshot;
        lock (_processingLock) snapshot = _processingFiles.ToArray();
        var json = JsonSerializer.Serialize(snapshot);
        _mainWindow?.PushProcessingList(json);
    }

    // ── Usage polling ────────────────────────────────────────────────────

    private void StartUsagePolling()
    {
        // Removed first, so a restart after a settings save keeps a single handler.
        _usageCache.Updated -= UpdateUsageDisplay;
        _usageCache.Updated += UpdateUsageDisplay;
        _usageCache.StartPolling(async () =>
        {
            var token = CredentialManager.LoadToken();
            if (token == null) return null;
            var client = new ApiClient(_settings.ApiBaseUrl, token);
            try   { return await client.GetHealthAsync(); }
            finally { if (client != null) ((IDisposable)client).Dispose(); }
        });
    }

    // ── Toast wiring ─────────────────────────────────────────────────────

    private void WireToastEvents()
    {
        // ToastService raises balloons through this event, and each one shows on the tray icon for
        // four seconds.
        ToastService.ShowBalloon += (title, message, icon) =>
            _tray.ShowBalloonTip(4000, title, message, icon);
    }

    // ── Cleanup ──────────────────────────────────────────────────────────

    public void ExitApplication()
    {
        Log.Information("Application exiting");
        // Cancelling the app token first also cancels every pipeline's linked token, so their
        // loops stop reading before the watchers are disposed.
        _appCts.Cancel();
        StopPipelines();
        _usageCache.Dispose();
        lock (_apiLock) { _api?.Dispose(); _api = null; }
        _tray.Visible = false;
        _tray.Dispose();
        // Shutting down the WPF application comes last, after the tray icon is hidden and
        // disposed.
        Application.Current.Shutdown();
    }

    private static System.Drawing.Icon CreateColorIcon(System.Drawing.Color color)
    {
        // Draws a 16 by 16 anti-aliased filled circle on a transparent background, inset one pixel
        // so its edge is not clipped. It then turns the bitmap into an icon through its handle.
        using var bmp = new System.Drawing.Bitmap(16, 16);
        using var g = System.Drawing.Graphics.FromImage(bmp);
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        g.Clear(System.Drawing.Color.Transparent);
        using var brush = new System.Drawing.SolidBrush(color);
        g.FillEllipse(brush, 1, 1, 14, 14);
        return System.Drawing.Icon.FromHandle(bmp.GetHicon());
    }

    // ── Inner: ProcessingPipeline ─────────────────────────────────────────

    private sealed class ProcessingPipeline
    {
        /// <summary>
        /// Binds one task profile to one folder watcher and a worker loop. Start sets it up and
        /// Stop tears it down.
        /// </summary>
        private readonly TaskProfile _task;
        private readonly Func<TaskProfile, string, CancellationToken, Task> _processFile;
        private FileWatcherService? _watcher;
        private CancellationTokenSource? _cts;

        public ProcessingPipeline(TaskProfile task,
            Func<TaskProfile, string, CancellationToken, Task> processFile)
        {
            _task        = task;
            _processFile = processFile;
        }

        public void Start(CancellationToken appCt)
        {
            // A blank or missing watch folder leaves the pipeline inactive, with no watcher and no
            // token source, so a later Stop has nothing to release.
            if (string.IsNullOrWhiteSpace(_task.WatchFolder) ||
                !Directory.Exists(_task.WatchFolder))
            {
                Log.Warning("Task [{Name}]: watch folder not configured or missing — skipped", _task.Name);
                return;
            }

            _cts     = CancellationTokenSource.CreateLinkedTokenSource(appCt);
            _watcher = new FileWatcherService();
            // Fiscal-receipt tasks also accept photos; every other task type watches only PDFs.
            var filter = _task.Type == TaskType.FiscalReceiptExtraction
                ? new[] { ".jpg", ".jpeg", ".png", ".pdf" }
                : new[] { ".pdf" };
            _watcher.Start(_task.WatchFolder, filter);

            // The loop runs in the background without being awaited; it ends when its linked token
            // is cancelled by Stop or on app exit.
            _ = RunLoopAsync(_cts.Token);
            Log.Information("Task [{Name}] pipeline started, watching: {Folder}", _task.Name, _task.WatchFolder);
        }

        public void Stop()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _watcher?.Dispose();
            _watcher = null;
        }

        private async Task RunLoopAsync(CancellationToken ct)
        {
            // At most MaxConcurrentFiles files are processed at once, and a setting of zero or
            // less is raised to one. With 3, for example, the fourth path waits at WaitAsync until
            // one worker releases the semaphore.
            var sem      = new SemaphoreSlim(Math.Max(1, _task.MaxConcurrentFiles));
            var running  = new List<Task>();

            try
            {
                await foreach (var path in _watcher!.Queue.ReadAllAsync(ct))
                {
                    await sem.WaitAsync(ct);
                    // The semaphore is released in finally, so a file that throws still frees its
                    // slot for the next path.
                    var task = Task.Run(async () =>
                    {
                        try   { await _processFile(_task, path, ct); }
                        finally { sem.Release(); }
                    }, ct);
                    lock (running) running.Add(task);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Log.Error(ex, "Pipeline [{Name}] loop crashed", _task.Name);
            }

            // After the loop ends, the remaining workers are awaited, so the method completes only
            // when every started file has finished or been cancelled.
            Task[] pending;
            lock (running) pending = running.ToArray();
            if (pending.Length > 0) await Task.WhenAll(pending).ConfigureAwait(false);
        }
    }
}
