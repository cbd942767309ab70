using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Attention;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.Sync;
using WeldeFen.Strings;

namespace WeldeFen.Session;

/// <summary>
/// Who needs you and how loudly — <c>AttentionCenter</c> over the live bill feed, the same signals the waiter's
/// floor/tables use, so a call raised on the floor shows up on your work surface too (and vice versa).
/// </summary>
public sealed class WorkAttention : IDisposable
{
    private readonly WorkSession _s;
    private AttentionBanner? _banner;
    private CancellationTokenSource? _bannerHide;
    private readonly Lock _lock = new();
    /// <summary>
    /// Order ids of acknowledge alerts not yet seen. Bills and ready items never enter this set.
    /// </summary>
    private HashSet<string> _unseen = [];
    private IReadOnlyList<AttentionItem> _items = [];

    public WorkAttention(WorkSession session)
    {
        _s = session;
        _s.Monitor.OrdersChanged += OnOrders;
        _s.Monitor.OrderAlertRaised += OnAlert;
        _s.Monitor.ItemEventRaised += OnItem;
        _s.Lan.ClaimsChanged += OnClaimsChanged;
    }

    public IReadOnlyList<AttentionItem> Items { get { using (_lock.EnterScope()) return _items; } }
    public AttentionBanner? Banner { get { using (_lock.EnterScope()) return _banner; } }
    public event Action? Changed;
    public event Action<AttentionKind>? Signal;

    // ---- labels ---------------------------------------------------------------------------------

    public static string S(string kotlinField) => WorkStrings.Table[char.ToUpperInvariant(kotlinField[0]) + kotlinField[1..]];
    public string Reason(string reason) => WaiterCalls.ReasonLabel(reason, _s.Monitor.Strings);

    public ScopeContext Scope()
    {
        string? role = _s.Me?.Role;
        // The feed's own sub takes precedence over the signed-in identity's.
        string? me = _s.Monitor.Orders.MySub ?? _s.Me?.Sub;
        return new ScopeContext(role, me, _s.Monitor.Orders.MyTableCodeIds, _s.AssignedTables, _s.Mode == WorkMode.Monitor, _s.Prefs.NotifyAll);
    }

    /// <summary>
    /// A shown table name wins. Otherwise the table code is matched by id ignoring case, and no
    /// match gives null.
    /// </summary>
    public string? TableNameOf(string? qrCodeName, string? qrCode) =>
        !string.IsNullOrWhiteSpace(qrCodeName) ? qrCodeName
        : qrCode is null ? null
        : _s.TableCodes.FirstOrDefault(c => string.Equals(c.Id, qrCode, StringComparison.OrdinalIgnoreCase))?.Name;

    // ---- actions --------------------------------------------------------------------------------

    /// <summary>Your oversight of an order: it drops from <c>WHO needs you</c>, the banner clears. Mirror of
    /// Kotlin's <c>markSeen</c>. The order is untouched on the feed.</summary>
    public void MarkSeen(string orderId)
    {
        bool removed;
        using (_lock.EnterScope()) removed = _unseen.Remove(orderId);
        // The banner is cleared even when the order was already seen. A recompute runs only if the
        // set actually shrank.
        if (Banner?.OrderId == orderId) DismissBanner();
        if (removed) Recompute();
    }

    /// <summary>I'm on it: dismiss the call for everyone (same round-trip the waiter's own “on my way”
    /// uses). The dismiss lands via the bill snapshot.</summary>
    public void Going(string orderId)
    {
        OrderSummary? o = _s.Monitor.Orders.Orders.FirstOrDefault(x => x.OrderId == orderId);
        // The dismiss is not awaited. The banner clears locally at once, and the list catches up
        // when the bill snapshot arrives.
        if (o is not null) _s.Monitor.DismissWaiterAsync(o);
        if (Banner?.OrderId == orderId) DismissBanner();
    }

    /// <summary>Serve the ready lines of a line-attached event: one <c>ready → served</c> round-trip through
    /// the bill mode's own handler (the only place the bill repository is driven), the banner cleared.
    /// Mirror of Kotlin's <c>serveReady</c> — the coordinator's <c>request</c> bounds the order fetch.</summary>
    public async Task<bool> ServeReadyAsync(string orderId)
    {
        OrderSummary? o = _s.Monitor.Orders.Orders.FirstOrDefault(a => a.OrderId == orderId);
        if (o is null) return false;
        OrderFile? detail = null;
        try
        {
            // The detail fetch is capped at 15 seconds. A timeout or any other failure returns
            // false and leaves the banner up.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            detail = await _s.Monitor.OrdersRepository.FetchOrderDetailsAsync(_s.Monitor.OrderFolder(o.LocationId), o.OrderId, cts.Token).ConfigureAwait(false);
        }
        catch (Exception) { return false; }
        var lines = detail.Items.Where(i => !string.IsNullOrWhiteSpace(i.LineId) &&
            OrderAcceptance.EffectiveWorkflowStatus(i) == "ready").Select(i => i.LineId!).ToList();
        // With no line ready to serve, false is returned and the banner stays.
        if (lines.Count == 0) return false;
        if (Banner?.OrderId == orderId) DismissBanner();
        await _s.Monitor.ChangeItemsStatusAsync(o, lines, "served").ConfigureAwait(false);
        return true;
    }

    public void DismissBanner()
    {
        using (_lock.EnterScope()) { _bannerHide?.Cancel(); _bannerHide = null; _banner = null; }
        Changed?.Invoke();
    }

    // ---- orders ---------------------------------------------------------------------------------

    private void OnOrders(OrdersUi ui) => Recompute();

    public void Recompute()
    {
        OrdersUi ui = _s.Monitor.Orders;
        using (_lock.EnterScope())
        {
            // Unseen ids are pruned only when the list is not loading, so a list mid-load cannot
            // wipe them.
            if (!ui.Loading)
            {
                HashSet<string> ids = ui.Orders.Select(o => o.OrderId).ToHashSet();
                _unseen.RemoveWhere(id => !ids.Contains(id));
            }
        }
        ScopeContext ctx = Scope();
        HashSet<string> unseen;
        // A copy is taken so Build runs outside the lock on a set that later marks cannot change.
        using (_lock.EnterScope()) unseen = new HashSet<string>(_unseen);
        IReadOnlyList<AttentionItem> items = AttentionCenter.Build(ui,
            unseen,
            (o, kind) => AttentionScope.ShouldAlert(ctx, kind, o.WaiterSub, o.QrCode),
            o => TableNameOf(o.QrCodeName, o.QrCode));
        // The list is swapped whole and never mutated, so Items can hand out the reference.
        using (_lock.EnterScope()) _items = items;
        Changed?.Invoke();
    }

    /// <summary>A waiter accepted an aggregator order somewhere — forget that order's attention, exactly per
    /// <c>AttentionEngine</c>'s <c>order_acceptance</c>: acceptance is a resolution, so a waiting call is dropped
    /// and the accepting device's own banner leaves. The REST accept is idempotent across devices; only a claim
    /// that names *someone else* clears anything here.</summary>
    private void OnClaimsChanged()
    {
        IReadOnlyDictionary<string, LanWaiterFrames.OrderAcceptClaim> claims = _s.Lan.ActiveClaims;
        if (claims.Count == 0) return;
        bool changed = false;
        using (_lock.EnterScope())
        {
            foreach ((string orderId, LanWaiterFrames.OrderAcceptClaim claim) in claims)
            {
                // A claim whose sub equals ours is skipped. Only someone else's acceptance clears
                // attention here.
                if (string.Equals(claim.BySub, _s.Me?.Sub, StringComparison.Ordinal)) continue;
                if (_unseen.Remove(orderId)) changed = true;
                // The banner's order id is compared ignoring case, while unseen ids match exactly.
                if (_banner is not null && string.Equals(_banner.OrderId, orderId, StringComparison.OrdinalIgnoreCase))
                {
                    // The pending hide is cancelled, so its timer cannot act on a later banner.
                    _bannerHide?.Cancel(); _bannerHide = null; _banner = null; changed = true;
                }
            }
        }
        // Recompute runs after the lock is released, and only when something was removed.
        if (changed) Recompute();
    }

    // ---- banner + signal ------------------------------------------------------------------------

    private void OnAlert(OrderAlert a)
    {
        // Every alert kind other than Bill is handled as an acknowledge.
        AttentionKind kind = a.Kind == OrderAlert.AlertKind.Bill ? AttentionKind.Bill : AttentionKind.Ack;
        // An aggregator order another waiter has accepted (or tried to accept) asks nobody here.
        if (kind == AttentionKind.Ack && _s.Lan.ClaimFor(a.OrderId) is { } claim &&
            !string.Equals(claim.BySub, _s.Me?.Sub, StringComparison.Ordinal)) return;
        if (!AttentionScope.ShouldAlert(Scope(), kind, a.WaiterSub, a.QrCode)) return;
        // Only acknowledges become unseen. A bill raises a banner but adds no entry to the list.
        if (kind == AttentionKind.Ack) using (_lock.EnterScope()) _unseen.Add(a.OrderId);
        string title = AttentionText.Title(S, Reason, kind, TableNameOf(a.QrCodeName, a.QrCode), a.OrderNumber.ToString(CultureInfo.InvariantCulture), a.Reason, []);
        // Without a QR code the order id stands in as the table key the coalescer groups by.
        Show(kind, a.OrderId, a.QrCode ?? a.OrderId, title);
        Recompute();
    }

    private void OnItem(ItemEvent ev)
    {
        if (ev.WorkflowStatus != "ready") return; // only what actually moved to ready
        if (!AttentionScope.ShouldAlert(Scope(), AttentionKind.Ready, ev.WaiterSub, ev.QrCode)) return;
        string item = _s.Monitor.Orders.MenuNames.ShownItemName(ev.ItemId, ev.ItemName) ?? WorkStrings.OrderItems;
        string title = AttentionText.Title(S, Reason, AttentionKind.Ready, TableNameOf(ev.QrCodeName, ev.QrCode), ev.OrderNumber.ToString(CultureInfo.InvariantCulture), null, [item]);
        // A ready item only raises a banner. It adds nothing to the unseen set and triggers no
        // recompute.
        Show(AttentionKind.Ready, ev.OrderId, ev.QrCode ?? ev.OrderId, title);
    }

    private void Show(AttentionKind kind, string orderId, string tableKey, string text)
    {
        bool escalate;
        CancellationTokenSource cts;
        using (_lock.EnterScope())
        {
            (AttentionBanner banner, bool esc) = BannerCoalescer.Next(_banner, kind, orderId, tableKey, text, Environment.TickCount64);
            _banner = banner; escalate = esc;
            // Each Show restarts the 5-second hide, so only the newest banner's timer can clear
            // it.
            _bannerHide?.Cancel();
            cts = _bannerHide = new CancellationTokenSource();
        }
        Changed?.Invoke();
        // The sound or visual signal fires only on escalation, not on every banner refresh.
        if (escalate) Signal?.Invoke(kind);
        _ = HideLaterAsync(cts);
    }

    private async Task HideLaterAsync(CancellationTokenSource cts)
    {
        try { await Task.Delay(TimeSpan.FromMilliseconds(5000), cts.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) { return; }
        // If a newer Show or a dismiss replaced the hide source, this timer is stale and leaves
        // the banner alone.
        using (_lock.EnterScope()) { if (_bannerHide != cts) return; _banner = null; _bannerHide = null; }
        Changed?.Invoke();
    }

    public void Dispose()
    {
        _s.Monitor.OrdersChanged -= OnOrders;
        _s.Monitor.OrderAlertRaised -= OnAlert;
        _s.Monitor.ItemEventRaised -= OnItem;
        _s.Lan.ClaimsChanged -= OnClaimsChanged;
        // The pending hide is cancelled, so no Changed fires after the handlers are detached.
        using (_lock.EnterScope()) _bannerHide?.Cancel();
    }
}
