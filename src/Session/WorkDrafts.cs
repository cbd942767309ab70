using Garvora.Core.Models;
using Garvora.Orders.State;
using Garvora.Orders.Taking;

namespace WeldeFen.Session;

/// The waiter's ticket draft: saving it, offering it again and resuming it.
public sealed class WorkDrafts(TicketDraftStore store,
    Func<CancellationToken, Task<string>> ownerId, Func<OrdersUi> orders)
{
    TicketDraftStore Store { get; } = store;
    Func<CancellationToken, Task<string>> OwnerId { get; } = ownerId;
    Func<OrdersUi> Orders { get; } = orders;

    /// A draft found by <see cref="CheckAsync"/> or just saved, and not yet resolved.
    public TicketDraft? Pending { get; private set; }

    /// Fires whenever the pending draft is set or cleared.
    public event Action? Changed;

    /// The waiter's account; drafts are stored per owner.
    public Task<string> OwnerIdAsync(CancellationToken ct = default) => OwnerId(ct);

    /// Looks for a draft to offer once the orders have loaded. A failed
    /// lookup offers nothing.
    public async Task CheckAsync(CancellationToken ct = default)
    {
        // While the orders are still loading, Pending is left as it is. The check has to run again
        // once they load, because resuming matches the draft's target against the loaded orders.
        if (Orders().Loading) return;
        TicketDraft? found;
        // Cancellation propagates. Any other failure counts as "no draft", which clears a draft
        // offered earlier.
        try { found = await Store.LatestAsync(await OwnerId(ct).ConfigureAwait(false), ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { found = null; }
        // Set runs even with null, so a stale offer is dropped and Changed fires on every
        // completed check.
        Set(found is not null && TicketDrafts.ShouldOffer(found) ? found : null);
    }

    public async Task SaveAsync(TicketDraft draft, CancellationToken ct = default)
    {
        // A failed save returns before Set, leaving Pending as it was.
        try { await Store.SaveAsync(draft, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { return; }
        // Saving an empty draft withdraws the offer instead of offering it.
        Set(draft.IsEmpty() ? null : draft);
    }

    public async Task ClearAsync(string? locationId, CancellationToken ct = default)
    {
        try { await Store.ClearAsync(await OwnerId(ct).ConfigureAwait(false), locationId, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { }
        // Pending is cleared only when it belongs to this location. A null locationId matches only
        // a draft whose LocationId is null.
        if (Pending?.LocationId == locationId) Set(null);
    }

    public async Task DiscardAsync(CancellationToken ct = default)
    {
        var d = Pending;
        if (d is null) return;
        // The offer is dropped before the store call, so it disappears even when the clear fails
        // or is cancelled.
        Set(null);
        try { await Store.ClearAsync(d.OwnerId, d.LocationId, ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { }
    }

    /// What to open it as: continue the existing order when it still
    /// exists, otherwise a fresh ticket carrying the same lines.
    /// <c>null</c> when nothing waits.
    public (TicketDraft Draft, OrderSummary? Target)? TakeForResume()
    {
        var d = Pending;
        if (d is null) return null;
        // Taking clears Pending first, so a draft can be resumed only once.
        Set(null);
        if (d.TargetOrderId is { } id)
        {
            var target = Orders().Orders.FirstOrDefault(o =>
                string.Equals(o.OrderId, id, StringComparison.OrdinalIgnoreCase));
            // If the target order is no longer among the loaded orders, the lines open as a new
            // order rather than being lost.
            return target is not null ? (d, target) : (TicketDrafts.AsNewOrder(d), null);
        }
        return (d, null);
    }

    /// Drops the pending draft and every stored draft.
    public async Task ClearAllAsync()
    {
        Set(null);
        try { await Store.ClearAllAsync().ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { }
    }

    /// <summary>
    /// Changed fires on every call, even when the value did not change.
    /// </summary>
    void Set(TicketDraft? d)
    {
        Pending = d;
        Changed?.Invoke();
    }
}
