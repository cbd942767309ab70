/*
 * Keeps a file-backed queue of reservation status changes and replays them through a send
 * delegate. The constructor loads the saved JSON list. EnqueueAsync appends an op and rewrites the
 * file, and FlushAsync sends ops in order, keeping the ones that fail. ClearAsync empties the
 * queue and deletes the file. A semaphore serializes these calls across awaits, Items takes a
 * monitor lock on the same object for snapshots, and Changed fires after the queue changes.
 */
using System.Text.Json;
using Garvora.Core.Support;
using Garvora.Orders.Hall;

namespace WeldeFen.Lan;

public sealed class WorkReservationOutbox
{
    /// <summary>
    /// Property names are matched case-insensitively, so saved files with differently cased names
    /// still load.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };

    private readonly string _path;
    private readonly Func<PendingReservationStatusOp, CancellationToken, Task<bool>> _sender;
    private readonly Func<long> _clock;
    private readonly ICoreLog? _log;
    /// <summary>
    /// Not readonly because FlushAsync swaps in a new list of the ops that were not sent.
    /// </summary>
    private List<PendingReservationStatusOp> _items;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public WorkReservationOutbox(string path, Func<PendingReservationStatusOp, CancellationToken, Task<bool>> sender,
        Func<long>? clock = null, ICoreLog? log = null)
    {
        _path = path;
        _sender = sender;
        _clock = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        _log = log;
        // Load never throws; a missing, blank or unreadable file starts an empty queue.
        _items = Load(path);
    }

    public static WorkReservationOutbox ForHall(string dataRoot, HallRepository hall, ICoreLog? log = null)
        => new(Path.Combine(dataRoot, WorkLanPersonGuard.ReservationOutboxFileName),
            async (op, ct) =>
            {
                var body = new System.Text.Json.Nodes.JsonObject { ["status"] = op.Status, ["operationId"] = op.OperationId };
                if (!string.IsNullOrEmpty(op.ArrivedAt)) body["arrivedAt"] = op.ArrivedAt;
                if (!string.IsNullOrEmpty(op.TableId)) body["tableId"] = op.TableId;
                if (!string.IsNullOrEmpty(op.TableLabel)) body["tableLabel"] = op.TableLabel;
                var res = await hall.UpdateReservationAsync(op.DomainFolder, op.ReservationId, body, op.LocationId, ct)
                    .ConfigureAwait(false);
                // An op counts as delivered when the update succeeded or returned an operation id,
                // so a response with an id but no success still leaves the queue.
                return res.Success || res.OperationId is not null;
            }, log: log);

    /// <summary>
    /// Returns a copy, so callers can enumerate it while the queue changes.
    /// </summary>
    public IReadOnlyList<PendingReservationStatusOp> Items { get { lock (_gate) return _items.ToArray(); } }

    public event Action? Changed;

    public async Task<PendingReservationStatusOp> EnqueueAsync(string domainFolder, string locationId,
        string reservationId, string status, string? arrivedAt = null, string? tableId = null,
        string? tableLabel = null, CancellationToken ct = default)
    {
        var now = _clock();
        // Only a null arrivedAt triggers the seated stamp; an empty string is kept as given.
        var arrived = arrivedAt ?? (string.Equals(status, "seated", StringComparison.OrdinalIgnoreCase)
            ? DateTimeOffset.FromUnixTimeMilliseconds(now).UtcDateTime
                .ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture)
            : null);
        var op = new PendingReservationStatusOp(Sync.Uuid7.Generate(now), domainFolder, locationId, reservationId,
            status, arrived, tableId, tableLabel, now);
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        // The file is rewritten while the semaphore is held, so concurrent enqueues and flushes
        // never interleave writes.
        try { lock (_gate) _items.Add(op); SaveLocked(); }
        finally { _gate.Release(); }
        // Raised after the gate is released, so a handler can call back into the outbox.
        Changed?.Invoke();
        return op;
    }

    /// <summary>Sends every queued op in enqueue order; ops that fail stay queued for the next flush.</summary>
    public async Task<int> FlushAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_items.Count == 0) return 0;
            var remaining = new List<PendingReservationStatusOp>(_items.Count);
            int sent = 0;
            // Ops are sent one at a time in queue order, and a failure does not stop later ops:
            // with A failing and B succeeding, the queue becomes [A] and 1 is returned.
            foreach (var op in _items)
            {
                bool ok = false;
                try { ok = await _sender(op, ct).ConfigureAwait(false); }
                catch (Exception e) when (e is not OperationCanceledException) { _log?.Warn("lan-rsv", "outbox retry " + op.OperationId, e); }
                if (ok) sent++; else remaining.Add(op);
            }
            // The file is rewritten and Changed is raised only when at least one op was sent.
            if (remaining.Count != _items.Count) { _items = remaining; SaveLocked(); Changed?.Invoke(); }
            return sent;
        }
        finally { _gate.Release(); }
    }

    public async Task ClearAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        // The in-memory queue is cleared even if deleting the file fails with an IOException.
        try { lock (_gate) _items.Clear(); try { if (File.Exists(_path)) File.Delete(_path); } catch (IOException) { } }
        finally { _gate.Release(); }
        Changed?.Invoke();
    }

    private static List<PendingReservationStatusOp> Load(string path)
    {
        try
        {
            if (!File.Exists(path)) return new List<PendingReservationStatusOp>();
            var raw = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(raw)) return new List<PendingReservationStatusOp>();
            return JsonSerializer.Deserialize<List<PendingReservationStatusOp>>(raw, JsonOpts) ?? new();
        }
        catch (Exception) { return new List<PendingReservationStatusOp>(); }
    }

    private void SaveLocked()
    {
        try
        {
            var dir = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            // Writing to a temp file and then moving it over the target means an interrupted write
            // leaves the previous file intact.
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(_items, JsonOpts));
            File.Move(tmp, _path, overwrite: true);
        }
        catch (Exception e) { _log?.Warn("lan-rsv", "outbox save failed", e); }
    }
}
