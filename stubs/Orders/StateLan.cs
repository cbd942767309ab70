// Stand-in for Garvora.Orders.State's point-network readers: an order document with the bridge as
// its fallback, and the journal's pending commands laid over the orders list. Working replacement.
using Garvora.Core.Models;
using Garvora.Sync;

namespace Garvora.Orders.State;

/// <summary>Reads an order document from the cloud, or from the point network's bridge when the cloud can't be reached.</summary>
public sealed class LanOrderDocReader(Func<IReadOnlyDictionary<string, string>?> read)
{
    private readonly Dictionary<string, long> _fromBridge = new(StringComparer.OrdinalIgnoreCase);

    public async Task<string?> ReadAsync(string orderId, Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
    {
        try
        {
            var text = await cloud(ct).ConfigureAwait(false);
            lock (_fromBridge) _fromBridge.Remove(orderId);
            return text;
        }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            if (read() is not { } docs || !docs.TryGetValue(orderId, out var doc)) throw;
            lock (_fromBridge) _fromBridge[orderId] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return doc;
        }
    }

    /// <summary>When the order's last read came from the bridge; null when it came from the cloud.</summary>
    public long? ServedFromBridge(string orderId)
    {
        lock (_fromBridge) return _fromBridge.TryGetValue(orderId, out var at) ? at : null;
    }
}

public static class JournalOrdersOverlay
{
    /// <summary>The list with each order's pending status in place of its stored one.</summary>
    public static IReadOnlyList<OrderSummary> Apply(IReadOnlyList<OrderSummary> list, IReadOnlyDictionary<string, OrderOverlay.Patch> patches) =>
        patches.Count == 0 ? list
            : list.Select(o => patches.TryGetValue(o.OrderId, out var p) && p.Status is { } s ? o with { Status = s } : o).ToList();
}
