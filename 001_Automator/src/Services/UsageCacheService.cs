using System.Threading;
using System.Threading.Tasks;
using Automator.Models;

namespace Automator.Services;

/// <summary>
/// Caches the server health response for five minutes, filled both by the timer and by on-demand
/// calls.
/// </summary>
public class UsageCacheService : IDisposable
{
    private HealthResponse?           _cached;
    private DateTime                  _lastFetch = DateTime.MinValue;
    private readonly TimeSpan         _cacheDuration = TimeSpan.FromMinutes(5);
    private readonly SemaphoreSlim    _lock = new(1, 1);

    private Timer? _timer;

    public HealthResponse? Current => _cached;

    public event Action<HealthResponse>? Updated;

    /// <summary>Starts automatic polling every 5 minutes.</summary>
    public void StartPolling(Func<Task<HealthResponse?>> fetchFn)
    {
        // Due time zero fetches at once. Timer callbacks do not wait for the async body, so a slow
        // fetch can overlap the next tick. Calling this again disposes the old timer, so only the
        // new one polls.
        _timer?.Dispose();
        _timer = new Timer(
            async _ =>
            {
                try
                {
                    var result = await fetchFn();
                    // A null result keeps the previous value instead of clearing it.
                    if (result is not null)
                    {
                        _cached    = result;
                        _lastFetch = DateTime.UtcNow;
                        Updated?.Invoke(result);
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "Usage poll failed");
                }
            },
            null,
            TimeSpan.Zero,
            _cacheDuration);
    }

    /// <summary>Thread-safe: only one thread fetches at a time.</summary>
    public async Task<HealthResponse?> GetOrRefreshAsync(Func<Task<HealthResponse?>> fetchFn)
    {
        // Fast path without the lock; the check is repeated inside because another caller may have
        // refreshed while this one waited.
        if (_cached is not null && DateTime.UtcNow - _lastFetch < _cacheDuration)
            return _cached;

        await _lock.WaitAsync();
        try
        {
            // Double-check after acquiring lock
            if (_cached is not null && DateTime.UtcNow - _lastFetch < _cacheDuration)
                return _cached;

            var result = await fetchFn();
            if (result is not null)
            {
                _cached    = result;
                _lastFetch = DateTime.UtcNow;
            }
            // Returns the stale cached value, or null, when the fetch yields nothing.
            return _cached;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Forces the next GetOrRefreshAsync to fetch while keeping Current readable.
    /// </summary>
    public void Invalidate() => _lastFetch = DateTime.MinValue;

    public void Dispose()
    {
        _timer?.Dispose();
        _lock.Dispose();
    }
}
