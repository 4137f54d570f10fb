using Automator.Models;

namespace Automator.Services;

/// <summary>
/// The conversions done since the start, newest first. Add is called from the file workers;
/// EntryAdded is raised on the calling thread.
/// </summary>
public class ConversionLogService
{
    private readonly List<ConversionEntry> _entries = new();

    public event Action<ConversionEntry>? EntryAdded;

    public IReadOnlyList<ConversionEntry> Entries
    {
        get { lock (_entries) return _entries.ToList(); }
    }

    public void Add(ConversionEntry entry)
    {
        lock (_entries) _entries.Insert(0, entry);
        EntryAdded?.Invoke(entry);
    }
}
