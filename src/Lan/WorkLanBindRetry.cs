/*
 * Keeps calling a supplied bind function for one target location until it returns a status whose
 * role is not None, then stops retrying. Each request, network notification, reset or dispose
 * bumps a generation counter, and requests and notifications also swap the cancellation source, so
 * a late result or delay from an older chain does nothing. A failed bind waits through the backoff
 * list, and a "disabled_by_owner" reason waits the separate fixed delay instead. All shared fields
 * are read and written under one lock.
 */
using Garvora.Sync;

namespace WeldeFen.Lan;

public sealed class WorkLanBindRetry : IDisposable
{
    /// <summary>
    /// Indexed by the failed-attempt count and capped at the last entry, so with these values the
    /// fourth and later failures all wait 60 seconds.
    /// </summary>
    public static readonly TimeSpan[] DefaultBackoff =
    {
        TimeSpan.FromSeconds(15),
        TimeSpan.FromSeconds(30),
        TimeSpan.FromSeconds(60),
    };

    /// <summary>
    /// Replaces the backoff when the bind result's reason is "disabled_by_owner"; that path leaves
    /// the attempt count unchanged.
    /// </summary>
    public static readonly TimeSpan DisabledRetryDelay = TimeSpan.FromMinutes(5);

    private readonly Func<string, CancellationToken, Task<LanStatus?>> _bind;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly TimeSpan[] _backoff;
    private readonly TimeSpan _disabledDelay;
    private readonly object _lock = new();

    private string? _targetLocation;
    private bool _hasTarget;
    private bool _running;
    private int _attempt;
    /// <summary>
    /// A chain of attempts and delays carries the value it started with and stops once this has
    /// moved on.
    /// </summary>
    private long _generation;
    private CancellationTokenSource? _retryCts;
    private bool _disposed;

    public WorkLanBindRetry(
        Func<string, CancellationToken, Task<LanStatus?>> bind,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        TimeSpan[]? backoff = null,
        TimeSpan? disabledDelay = null)
    {
        _bind = bind;
        _delay = delay ?? ((d, ct) => Task.Delay(d, ct));
        // A null or empty array falls back to the defaults, so the capped index used for retries
        // always has an entry.
        _backoff = backoff is { Length: > 0 } ? backoff : DefaultBackoff;
        _disabledDelay = disabledDelay ?? DisabledRetryDelay;
    }

    public string? TargetLocation
    {
        get { lock (_lock) return _targetLocation; }
    }

    public Task RequestBindAsync(string locationId)
    {
        long gen;
        CancellationToken ct;
        lock (_lock)
        {
            if (_disposed) return Task.CompletedTask;

            // The same location that is already bound is a no-op; the same location while unbound
            // starts a fresh chain but keeps the attempt count, so backoff continues where it was.
            var sameTarget = _hasTarget &&
                             string.Equals(_targetLocation, locationId, StringComparison.Ordinal);
            if (sameTarget && _running) return Task.CompletedTask;

            // A new location restarts the backoff from its first entry.
            if (!sameTarget)
            {
                _targetLocation = locationId;
                _hasTarget = true;
                _attempt = 0;
                _running = false;
            }

            gen = ++_generation;
            ct = ReplaceCtsLocked();
        }

        return RunBindAttemptAsync(locationId, gen, ct);
    }

    public Task NotifyNetworkAvailableAsync()
    {
        string locationId;
        long gen;
        CancellationToken ct;
        lock (_lock)
        {
            // Acts only when a target exists and is not bound; the attempt count restarts so the
            // next failure waits the first backoff entry.
            if (_disposed || !_hasTarget || string.IsNullOrEmpty(_targetLocation) || _running)
                return Task.CompletedTask;

            locationId = _targetLocation!;
            _attempt = 0;
            gen = ++_generation;
            ct = ReplaceCtsLocked();
        }

        return RunBindAttemptAsync(locationId, gen, ct);
    }

    public void Reset()
    {
        CancellationTokenSource? cts;
        lock (_lock)
        {
            _targetLocation = null;
            _hasTarget = false;
            _running = false;
            _attempt = 0;
            _generation++;
            cts = _retryCts;
            _retryCts = null;
        }

        CancelQuietly(cts);
    }

    public void Dispose()
    {
        CancellationTokenSource? cts;
        lock (_lock)
        {
            if (_disposed) return;
            _disposed = true;
            _generation++;
            cts = _retryCts;
            _retryCts = null;
        }

        CancelQuietly(cts);
    }

    /// <summary>
    /// Any bind exception other than cancellation of this chain is treated as a null status, which
    /// counts as a failure and schedules a retry.
    /// </summary>
    private async Task RunBindAttemptAsync(string locationId, long gen, CancellationToken ct)
    {
        LanStatus? status = null;
        try
        {
            status = await _bind(locationId, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return;
        }
        catch
        {
        }

        // An empty location ends the chain here, so it is never retried.
        if (string.IsNullOrEmpty(locationId)) return;

        TimeSpan? wait;
        lock (_lock)
        {
            // The generation check drops results from a chain replaced while the bind was in
            // flight.
            if (_disposed || _generation != gen || ct.IsCancellationRequested) return;

            if (status is { Role: not LanRole.None })
            {
                _running = true;
                _attempt = 0;
                return;
            }

            _running = false;

            if (status?.Reason == "disabled_by_owner")
            {
                wait = _disabledDelay;
            }
            else
            {
                // With three entries and _attempt at 5, the index is Math.Min(5, 2) = 2, giving
                // the last wait.
                var idx = Math.Min(_attempt, _backoff.Length - 1);
                wait = _backoff[idx];
                _attempt++;
            }
        }

        if (wait is { } t)
            _ = ScheduleRetryAsync(locationId, gen, t, ct);
    }

    private async Task ScheduleRetryAsync(string locationId, long gen, TimeSpan wait, CancellationToken ct)
    {
        try
        {
            await _delay(wait, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch
        {
            return;
        }

        lock (_lock)
        {
            // Checked again after the wait, because a newer request, reset or successful bind may
            // have happened during it.
            if (_disposed || _generation != gen || ct.IsCancellationRequested || _running)
                return;
        }

        await RunBindAttemptAsync(locationId, gen, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Must run under the lock; cancelling the old source ends any delay or bind still waiting on
    /// its token.
    /// </summary>
    private CancellationToken ReplaceCtsLocked()
    {
        var old = _retryCts;
        _retryCts = new CancellationTokenSource();
        var ct = _retryCts.Token;
        CancelQuietly(old);
        return ct;
    }

    /// <summary>
    /// Exceptions from cancel callbacks or disposal are swallowed so reset, dispose and source
    /// replacement never throw.
    /// </summary>
    private static void CancelQuietly(CancellationTokenSource? cts)
    {
        if (cts is null) return;
        try { cts.Cancel(); } catch { }
        try { cts.Dispose(); } catch { }
    }
}
