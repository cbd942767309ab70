using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Sync;
using TicketDelta = Garvora.Sync.LanWaiterFrames.TicketDelta;

namespace WeldeFen.Lan;

/// <summary>
/// Work's LAN ticket edit layer: one shared implementation for the order detail and the inbox rows.
/// It sends one-item ticket deltas to the LAN hub and keeps deltas received from other workstations
/// as an overlay that is applied onto fetched tickets until a canon ticket covers them.
/// </summary>
public sealed class WorkLanTicketSync
{
    private const int SeenWindow = 256;
    private const int MaxPendingPerOrder = 128;
    private const long CloudRideTtlMs = 15000;

    private readonly string _selfOrigin;
    private readonly Func<TicketDelta, bool> _publish;
    private readonly Func<long> _clock;
    private long _seq;
    private bool _localActive;
    private readonly object _lock = new();
    /// <summary>Per-origin dedup of received sequence numbers, bounded to the last
    /// <see cref="SeenWindow"/> per origin.</summary>
    private readonly Dictionary<string, (Queue<long> Order, HashSet<long> Seqs)> _seen =
        new(StringComparer.Ordinal);
    /// <summary>Per open order: the deltas not yet known to be folded into a canon ticket.</summary>
    private readonly Dictionary<string, List<StoredDelta>> _byOrder = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>OrderId -> client-clock ms of the canon <c>UpdatedAt</c> to reconcile against. It only
    /// ever moves forward, so an older canon ticket never lowers it.</summary>
    private readonly Dictionary<string, long> _canonAtByOrder = new(StringComparer.OrdinalIgnoreCase);

    public WorkLanTicketSync(string selfOrigin, Func<TicketDelta, bool> publish, Func<long>? clock = null)
    {
        _selfOrigin = selfOrigin;
        _publish = publish;
        _clock = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    /// <summary>True while the LAN link is connected; only then are local edits published.</summary>
    public bool IsLocalActive
    {
        get { lock (_lock) return _localActive; }
    }

    /// <summary>Raised when a remote delta is first accepted, so every open Work surface can re-apply
    /// its overlay right away.</summary>
    public event Action<TicketDelta>? DeltaAccepted;

    /// <summary>
    /// The link counts as connected when the role is not Off and there is a peer, a bridge route or
    /// a bridge id.
    /// </summary>
    public static bool IsLanConnected(LanStatus status) =>
        status.Role != LanRole.Off && (status.Peers.Count > 0 || status.ViaBridge || !string.IsNullOrEmpty(status.BridgeId));

    public void UpdateStatus(LanStatus status)
    {
        lock (_lock) _localActive = IsLanConnected(status);
    }

    /// <summary>Accept one delta from the LAN stream. Returns false for this host's own deltas,
    /// duplicates and deltas already covered by the canon cut.</summary>
    public bool OnIncoming(TicketDelta delta)
    {
        if (string.Equals(delta.Origin, _selfOrigin, StringComparison.Ordinal))
        {
            return false;
        }
        var now = _clock();
        lock (_lock)
        {
            if (!_seen.TryGetValue(delta.Origin, out var window))
            {
                _seen[delta.Origin] = window = (new Queue<long>(), new HashSet<long>());
            }
            // Dedup runs before the cut check, so a stale delta still takes a slot and its repeat
            // counts as a duplicate. Only the last 256 seqs per origin are remembered: once 257
            // have arrived, the first would be accepted again unless the cut rejects it.
            if (!window.Seqs.Add(delta.Seq))
            {
                return false;
            }
            window.Order.Enqueue(delta.Seq);
            while (window.Order.Count > SeenWindow)
            {
                window.Seqs.Remove(window.Order.Dequeue());
            }
            // A delta whose client time is not newer than what the canon ticket already folded in
            // must not re-enter the overlay, or it would re-apply the old value over the fresh ticket.
            if (_canonAtByOrder.TryGetValue(delta.OrderId, out var canonAt) && delta.At <= canonAt)
            {
                return false;
            }
            if (!_byOrder.TryGetValue(delta.OrderId, out var list))
            {
                _byOrder[delta.OrderId] = list = new List<StoredDelta>();
            }
            list.Add(new StoredDelta(delta, now));
            // The oldest pending deltas go first, so a 129th delta for one order drops the
            // earliest.
            if (list.Count > MaxPendingPerOrder)
            {
                list.RemoveRange(0, list.Count - MaxPendingPerOrder);
            }
        }
        // Raised after the lock is released, so handlers do not run while holding it.
        DeltaAccepted?.Invoke(delta);
        return true;
    }

    public bool PublishStatusChange(string locationId, string orderId, string lineId, string workflowStatus) =>
        Publish(locationId, orderId, "changeItemStatus", new JsonObject
        {
            ["lineId"] = lineId,
            ["workflowStatus"] = workflowStatus,
        });

    public bool PublishRemoveItem(string locationId, string orderId, string lineId) =>
        Publish(locationId, orderId, "removeItem", new JsonObject { ["lineId"] = lineId });

    public bool PublishQuantityChange(string locationId, string orderId, string lineId, double quantity) =>
        Publish(locationId, orderId, "changeItemQuantity", new JsonObject
        {
            ["lineId"] = lineId,
            ["quantity"] = quantity,
        });

    public bool PublishAppendItem(string locationId, string orderId, JsonObject itemPayload) =>
        Publish(locationId, orderId, "appendItem", itemPayload);

    private bool Publish(string locationId, string orderId, string deltaType, JsonObject payload)
    {
        // Edits are dropped, not queued, while the link is down or an id is missing, and the
        // caller sees false.
        if (!IsLocalActive || string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(orderId))
        {
            return false;
        }
        // Atomic because edits can be published from several threads. Numbers start at 1 and are
        // used up even when the publish returns false.
        var seq = Interlocked.Increment(ref _seq);
        var delta = new TicketDelta(locationId, orderId, deltaType, payload, _selfOrigin, _clock(), _selfOrigin, seq);
        return _publish(delta);
    }

    /// <summary>Forget the overlay pending for an order (closed/refreshed elsewhere).</summary>
    public void ClearOrder(string orderId)
    {
        lock (_lock)
        {
            // Only the overlay goes. The canon cut and dedup window stay, so late deltas for this
            // order are still filtered.
            _byOrder.Remove(orderId);
        }
    }

    /// <summary>Reconcile the overlay against an authoritative canon ticket: a terminal order drops its
    /// overlay; otherwise its <c>UpdatedAt</c> becomes the cut and overlay entries not newer than it
    /// are dropped.
    /// </summary>
    public void ReconcileCanon(OrderFile detail)
    {
        if (string.IsNullOrEmpty(detail.OrderId))
        {
            return;
        }
        if (LanPii.IsOrderTerminal(detail.Status, false))
        {
            ClearOrder(detail.OrderId);
            return;
        }
        if (WorkLanModels.ParseIsoMs(detail.UpdatedAt) is { } cut)
        {
            ReconcileCanonAt(detail.OrderId, cut);
        }
    }

    /// <summary>Reconcile against a canon cut expressed directly as client-clock ms.</summary>
    public void ReconcileCanonAt(string orderId, long canonAtMs)
    {
        if (string.IsNullOrEmpty(orderId) || canonAtMs <= 0)
        {
            return;
        }
        lock (_lock)
        {
            // Monotonic: only ever reconcile against a non-decreasing cut.
            if (!_canonAtByOrder.TryGetValue(orderId, out var prev) || canonAtMs > prev)
            {
                _canonAtByOrder[orderId] = canonAtMs;
            }
            // Pruning uses the stored cut, not the argument, so an older canonAtMs still prunes up
            // to the newer cut.
            var effectiveCanonAt = _canonAtByOrder[orderId];
            if (_byOrder.TryGetValue(orderId, out var list))
            {
                // Delta.At is the sender's clock and the cut is canon UpdatedAt in ms. Equal times
                // count as covered: a cut of 1000 drops At 1000 and keeps 1001.
                list.RemoveAll(d => d.Delta.At <= effectiveCanonAt);
                if (list.Count == 0)
                {
                    _byOrder.Remove(orderId);
                }
            }
        }
    }

    /// <summary>Drop every pending overlay, dedup window and cut, and mark the LAN link inactive.</summary>
    public void ClearAll()
    {
        lock (_lock)
        {
            _byOrder.Clear();
            _seen.Clear();
            _canonAtByOrder.Clear();
            _localActive = false;
        }
    }

    /// <summary>Apply the pending overlay for one order onto a freshly fetched (canon) ticket.
    ///
    /// <para>The ticket's <c>UpdatedAt</c> advances the cut; deltas not newer than the cut are dropped.
    /// With no cut known and the cloud online, deltas held longer than the TTL are dropped.</para>
    ///
    /// <para>Items are matched by <c>LineId</c>. Appended items are added only when their LineId is not
    /// already present. Orders outside the overlay are returned untouched.</para>
    /// </summary>
    public OrderFile ApplyTo(OrderFile detail, long? nowMs = null, bool cloudOnline = false)
    {
        if (string.IsNullOrEmpty(detail.OrderId))
        {
            return detail;
        }
        // A terminal order drops its overlay but keeps its cut.
        if (LanPii.IsOrderTerminal(detail.Status, false))
        {
            ClearOrder(detail.OrderId);
            return detail;
        }
        var canonUpdatedMs = WorkLanModels.ParseIsoMs(detail.UpdatedAt);
        var now = nowMs ?? _clock();
        List<TicketDelta> pending;
        List<OrderItem> items;
        lock (_lock)
        {
            // Ratchet the cut: only a newer canon UpdatedAt advances it.
            if (canonUpdatedMs is { } observed)
            {
                // The cut is recorded before the empty-overlay return, so deltas arriving later
                // are still checked against it in OnIncoming.
                if (!_canonAtByOrder.TryGetValue(detail.OrderId, out var prev) || observed > prev)
                {
                    _canonAtByOrder[detail.OrderId] = observed;
                }
            }
            var cut = _canonAtByOrder.TryGetValue(detail.OrderId, out var high) ? (long?)high : null;
            if (!_byOrder.TryGetValue(detail.OrderId, out var list) || list.Count == 0)
            {
                return detail;
            }
            // Anything not strictly after the known cut is already in the canon ticket.
            if (cut is { } h)
            {
                list.RemoveAll(d => d.Delta.At <= h);
            }
            else if (cloudOnline)
            {
                // No cut known while the cloud is up: let deltas held longer than the TTL go.
                list.RemoveAll(d => now - d.ArrivedAtMs >= CloudRideTtlMs);
            }
            if (list.Count == 0)
            {
                _byOrder.Remove(detail.OrderId);
                return detail;
            }
            // This is a snapshot taken under the lock. The stored overlay is not consumed, so it
            // is re-applied on every fetch until a cut covers it.
            pending = list.Select(d => d.Delta).ToList();
        }
        // Work on a copy so the fetched ticket's item list is left unchanged.
        items = new List<OrderItem>(detail.Items);
        // Deltas apply in arrival order, so a later change to the same line wins, and removing
        // then appending a LineId leaves the appended item.
        foreach (var d in pending)
        {
            var payload = d.Payload;
            if (payload is null)
            {
                continue;
            }
            switch (d.DeltaType)
            {
                case "changeItemStatus":
                {
                    var lineId = Str(payload, "lineId");
                    var status = Str(payload, "workflowStatus");
                    if (string.IsNullOrEmpty(lineId) || string.IsNullOrEmpty(status))
                    {
                        break;
                    }
                    var i = items.FindIndex(it => string.Equals(it.LineId, lineId, StringComparison.Ordinal));
                    if (i < 0)
                    {
                        break;
                    }
                    // Re-base the captured status onto the canon item's status.
                    items[i] = items[i] with
                    {
                        WorkflowStatus = OrderOverlay.RebaseLine(items[i].WorkflowStatus, status),
                    };
                    break;
                }
                case "removeItem":
                {
                    var lineId = Str(payload, "lineId");
                    if (string.IsNullOrEmpty(lineId))
                    {
                        break;
                    }
                    items.RemoveAll(it => string.Equals(it.LineId, lineId, StringComparison.Ordinal));
                    break;
                }
                case "changeItemQuantity":
                {
                    var lineId = Str(payload, "lineId");
                    var quantity = payload["quantity"] is JsonValue qv && qv.TryGetValue<double>(out var q)
                        ? (double?)q
                        : null;
                    // A missing, non-numeric, zero or negative quantity is skipped.
                    if (string.IsNullOrEmpty(lineId) || quantity is null || quantity <= 0)
                    {
                        break;
                    }
                    var i = items.FindIndex(it => string.Equals(it.LineId, lineId, StringComparison.Ordinal));
                    if (i < 0)
                    {
                        break;
                    }
                    items[i] = items[i] with { Quantity = quantity.Value };
                    break;
                }
                case "appendItem":
                {
                    if (!GarvoraJson.TryDeserialize<OrderItem>(payload.ToJsonString(), out var added) ||
                        added is null ||
                        string.IsNullOrEmpty(added.LineId))
                    {
                        break;
                    }
                    // Skipping a LineId that is already present stops repeated applies, and canon
                    // tickets that already hold the item, from duplicating it.
                    if (items.Any(it => string.Equals(it.LineId, added.LineId, StringComparison.Ordinal)))
                    {
                        break;
                    }
                    items.Add(added);
                    break;
                }
            }
        }
        return detail with { Items = items };
    }
    /// <summary>
    /// Non-string values, such as a numeric lineId, read as null and make the delta a no-op.
    /// </summary>
    private static string? Str(JsonObject o, string key) =>
        o[key] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;

    private sealed record StoredDelta(TicketDelta Delta, long ArrivedAtMs);
}
