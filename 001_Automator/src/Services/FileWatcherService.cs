/*
 * Watches one folder for new or renamed files with chosen extensions and pushes their full paths
 * into an unbounded channel, which a single consumer reads through Queue. Start replaces any
 * previous watcher, and Stop or Dispose tears it down, while the channel stays open across
 * restarts. WaitUntilReadyAsync is a separate static helper for checking a queued file before it
 * is read.
 */
using System.IO;
using System.Threading;
using System.Threading.Channels;

namespace Automator.Services;

public class FileWatcherService : IDisposable
{
    private HashSet<string>           _extensions = new() { ".pdf" };
    private FileSystemWatcher?        _watcher;
    private readonly Channel<string>  _queue = Channel.CreateUnbounded<string>(
        new UnboundedChannelOptions { SingleReader = true });

    public ChannelReader<string> Queue => _queue.Reader;

    public void Start(string folder, IEnumerable<string>? extensions = null)
    {
        Stop();
        // Extensions are compared lowercased and need the leading dot. For example, ".PDF" becomes
        // ".pdf" and matches scan.Pdf.
        _extensions = (extensions ?? new[] { ".pdf" })
            .Select(e => e.ToLowerInvariant()).ToHashSet();

        _watcher = new FileSystemWatcher(folder)
        {
            Filter               = "*.*",
            NotifyFilter         = NotifyFilters.FileName | NotifyFilters.LastWrite,
            IncludeSubdirectories = false,
            EnableRaisingEvents  = true
        };
        // Only Created and Renamed are handled, so a file rewritten in place is not queued again.
        // The same path can still be queued twice if it raises both events.
        _watcher.Created += OnFileEvent;
        _watcher.Renamed += OnFileEvent;

        Serilog.Log.Information("Watching folder: {Folder} for extensions: {Ext}",
            folder, string.Join(", ", _extensions));
    }

    public void Stop()
    {
        if (_watcher is null) return;
        _watcher.EnableRaisingEvents = false;
        _watcher.Dispose();
        _watcher = null;
    }

    private void OnFileEvent(object sender, FileSystemEventArgs e)
    {
        var ext = Path.GetExtension(e.FullPath).ToLowerInvariant();
        if (!_extensions.Contains(ext)) return;
        Serilog.Log.Debug("File event: {Path}", e.FullPath);
        // This runs on a watcher thread. On an unbounded channel that has not been completed,
        // TryWrite always succeeds.
        _queue.Writer.TryWrite(e.FullPath);
    }

    /// <summary>Waits until file is fully written (not locked by another process).</summary>
    public static async Task<bool> WaitUntilReadyAsync(string path, CancellationToken ct = default)
    {
        // Three attempts follow waits of 0.5, 1 and 2 seconds, about 3.5 seconds in all. A deleted
        // file ends the wait at once, and cancellation makes Task.Delay throw.
        int[] delaysMs = [500, 1000, 2000];
        foreach (var delay in delaysMs)
        {
            await Task.Delay(delay, ct);
            if (!File.Exists(path)) return false;
            if (TryOpenFile(path))
            {
                Serilog.Log.Debug("File ready: {Path}", path);
                return true;
            }
            Serilog.Log.Debug("File locked, retrying: {Path}", path);
        }
        Serilog.Log.Warning("File never became readable: {Path}", path);
        return false;
    }

    private static bool TryOpenFile(string path)
    {
        try
        {
            // FileShare.None fails while any other handle is open, and a zero-length file counts
            // as not ready.
            using var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
            return fs.Length > 0;
        }
        catch { return false; }
    }

    public void Dispose() => Stop();
}
