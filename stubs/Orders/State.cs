// Stand-in for Garvora.Orders.State: the orders monitor (the list, the open order and every action
// on them) and its UI states. Working replacement: it reads the owner's aggregate and the order
// files of the local point's store, sends each action as an order command through the sync
// journal (OrderActionsRepository), then reloads and raises the change events; item events and
// order alerts come from comparing each load with the one before.
using System.Text.Json.Nodes;
using Garvora.Core.Config;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Orders;
using Garvora.Core.Support;
using Garvora.Orders.Confirm;
using Garvora.Orders.Data;
using Garvora.Orders.Logic;
using Garvora.Orders.Signals;
using Garvora.Auth.Aws;
using Garvora.Sync;

namespace Garvora.Orders.State;

/// <summary>The live feed of order frames (the cloud websocket).</summary>
public interface IOrdersLiveFeed
{
    event Action<WsMessage> MessageReceived;
}

/// <summary>What the monitor does on its own: stats, send accepted orders to the kitchen, alerts, warm names, alcohol.</summary>
public sealed record OrdersMonitorOptions(bool AutoStats, bool AutoKitchen, bool AutoAlerts, bool AutoWarm, bool AutoAlcohol);

public static class OrderAcceptance
{
    /// <summary>Placed by a guest and not yet accepted.</summary>
    public static bool IsPendingAcceptance(string? status) => status == "placed";

    public static bool CanCancelOrder(string? status) => status is not null && !OrderStore.Closed.Contains(status);

    /// <summary>The line's status as the screens use it: blank is "new", "cooking" is "preparing".</summary>
    public static string EffectiveWorkflowStatus(OrderItem i) => i.WorkflowStatus?.Trim().ToLowerInvariant() switch
    {
        null or "" => "new",
        "cooking" => "preparing",
        var s => s,
    };
}

/// <summary>A line of an order changed its status.</summary>
public sealed record ItemEvent(string OrderId, int OrderNumber, string LineId, string ItemId, string? ItemName,
    string WorkflowStatus, string? QrCode, string? QrCodeName, string? WaiterSub);

/// <summary>Something about an order needs staff: a new order, a call, a bill request.</summary>
public sealed record OrderAlert(OrderAlert.AlertKind Kind, string OrderId, int OrderNumber, string? QrCode, string? QrCodeName,
    string? Reason, string? WaiterSub)
{
    public enum AlertKind { NewOrder, Called, Bill }
}

/// <summary>The open order: its document, load state and the actions in flight.</summary>
public sealed record DetailUi(OrderFile? Order, bool Loading, string? Error, string? Flash, bool CloseRequested,
    IReadOnlySet<string> PendingItemActions, bool PendingOrderAction)
{
    public static DetailUi Empty { get; } = new(null, false, null, null, false, new HashSet<string>(), false);
}

/// <summary>The orders list as the screens read it.</summary>
public sealed record OrdersUi
{
    public IReadOnlyList<OrderSummary> Orders { get; init; } = [];
    public bool Loading { get; init; } = true;
    public string? Error { get; init; }
    public IReadOnlyList<LocationInfo> Locations { get; init; } = [];
    public string? LocationFilter { get; init; }
    public string? StatusFilter { get; init; }
    public bool MineOnly { get; init; }
    public string? MySub { get; init; }
    public IReadOnlySet<string> MyTableCodeIds { get; init; } = new HashSet<string>();
    public MenuNames MenuNames { get; init; } = MenuNames.Empty;
    /// <summary>Verdicts of the orders that wait for acceptance.</summary>
    public IReadOnlyDictionary<string, AcceptanceVerdict> Acceptance { get; init; } = new Dictionary<string, AcceptanceVerdict>();
    /// <summary>Calls dismissed here that the store may still show as active.</summary>
    public IReadOnlySet<string> AcknowledgedWaiterCalls { get; init; } = new HashSet<string>();
    /// <summary>Orders acted on here, while the action is in flight.</summary>
    public IReadOnlySet<string> HighlightedOrders { get; init; } = new HashSet<string>();
    /// <summary>No live feed: the list is read every few seconds.</summary>
    public bool PollingMode { get; init; }
    /// <summary>The time of the last good read (Unix ms).</summary>
    public long? SyncedAtMs { get; init; }

    public AcceptanceVerdict? AcceptanceOf(string orderId) => Acceptance.GetValueOrDefault(orderId);

    /// <summary>The active calls by order.</summary>
    public IReadOnlyDictionary<string, OrderWaiterCall> WaiterCalls => Orders.Where(o => o.WaiterCallActive)
        .ToDictionary(o => o.OrderId, o => new OrderWaiterCall(true, o.WaiterCallReason, o.WaiterCallAt, o.WaiterCallAcknowledged));

    /// <summary>The list with "mine" applied: my orders, my tables and orders nobody has.</summary>
    public IReadOnlyList<OrderSummary> VisibleOrders => !MineOnly ? Orders
        : Orders.Where(o => o.WaiterSub == MySub || string.IsNullOrEmpty(o.WaiterSub) || o.QrCode is { } q && MyTableCodeIds.Contains(q)).ToList();
}

public sealed class OrdersMonitorController
{
    private readonly OrdersRepository _orders;
    private readonly LocationsRepository _locations;
    private readonly MenuNamesRepository _names;
    private readonly OrdersMonitorOptions _options;
    private readonly Func<bool, CancellationToken, Task<WriterTrust>> _writerTrust;
    private readonly Func<bool> _cloudWs;
    private readonly IOrdersLiveFeed? _feed;
    private readonly Func<long> _clock;
    private readonly TimeSpan _pollEvery;
    private readonly ICoreLog _log;
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    private readonly CancellationTokenSource _life = new();
    private readonly Lock _lock = new();
    private readonly HashSet<string> _acked = [];
    private readonly HashSet<string> _busyOrders = [];
    private readonly List<UnconfirmedNotice> _notices = [];
    private IReadOnlyList<OrderSummary> _raw = [];
    private Func<IReadOnlyList<OrderSummary>, IReadOnlyList<OrderSummary>>? _overlay;
    private OrderAcceptancePolicy? _policy;
    private OrdersUi _ui = new();
    private DetailUi _detail = DetailUi.Empty;
    private string? _detailId;
    private string? _owner;
    private string _locale = "en";
    private string? _namesLocale;
    private bool _loaded;
    private Timer? _poll;

    public OrdersMonitorController(OrdersRepository orders, LocationsRepository locations, MenuNamesRepository menuNamesRepository,
        OrderActionsRepository actions, OrdersText ordersText, OrdersMonitorOptions ordersMonitorOptions, IOrdersLiveFeed? feed,
        Func<bool, CancellationToken, Task<WriterTrust>> writerTrust, Func<bool> cloudWs, Func<long>? clock, TimeSpan? pollEvery,
        ICoreLog log)
    {
        _orders = orders;
        _locations = locations;
        _names = menuNamesRepository;
        Actions = actions;
        Strings = ordersText;
        _options = ordersMonitorOptions;
        _feed = feed;
        _writerTrust = writerTrust;
        _cloudWs = cloudWs;
        _clock = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        _pollEvery = pollEvery ?? TimeSpan.FromSeconds(10);
        _log = log;
        if (_feed is not null) _feed.MessageReceived += OnFrame;
    }

    public OrderActionsRepository Actions { get; }
    public OrdersRepository OrdersRepository => _orders;
    public OrdersText Strings { get; }
    public OrdersUi Orders { get { using (_lock.EnterScope()) return _ui; } }
    public DetailUi Detail { get { using (_lock.EnterScope()) return _detail; } }
    public WsState FeedState => _feed is not null && _cloudWs() ? WsState.Up : WsState.Down;
    public WriterTrust? WriterTrust { get; private set; }
    public IReadOnlyList<UnconfirmedNotice> Notices { get { using (_lock.EnterScope()) return _notices.ToList(); } }
    /// <summary>Who cancels, for the cancel events.</summary>
    public CancelledBy? ActingStaff { get; set; }

    /// <summary>The acceptance rule of incoming orders; setting it judges the orders again.</summary>
    public OrderAcceptancePolicy? AcceptancePolicy
    {
        get => _policy;
        set { _policy = value; Publish(ui => ui); }
    }

    public event Action<OrdersUi>? OrdersChanged;
    public event Action<DetailUi>? DetailChanged;
    public event Action<WsState>? FeedStateChanged;
    public event Action<WriterTrust?>? WriterTrustChanged;
    public event Action<IReadOnlyList<UnconfirmedNotice>>? NoticesChanged;
    public event Action<ItemEvent>? ItemEventRaised;
    public event Action<OrderAlert>? OrderAlertRaised;
    public event Action<AcceptConflict>? AcceptConflictRaised;

    /// <summary>The store folder of a location's order files.</summary>
    public string OrderFolder(string locationId) =>
        OrderStore.Folder(_owner ??= _orders.OwnerNow() ?? "", locationId);

    /// <summary>Pickup orders go to the shelf once they are open.</summary>
    public static bool AwaitingPickupAllowed(OrderFile? order) =>
        order is { OrderType: "pickup", Status: "new" or "in_progress" or "ready" };

    public async Task StartAsync(string locale)
    {
        _locale = locale;
        _owner = await _orders.OwnerAsync(_life.Token).ConfigureAwait(false);
        try { WriterTrust = await _writerTrust(false, _life.Token).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("orders", "writer trust", e); }
        WriterTrustChanged?.Invoke(WriterTrust);
        // Cached rows show at once while the first read runs.
        if (await _orders.PeekOrdersAsync(_life.Token).ConfigureAwait(false) is { Count: > 0 } cached)
            Publish(ui => ui with { Orders = cached });
        await RefreshAsync().ConfigureAwait(false);
        _poll = new Timer(_ => { if (Orders.PollingMode) _ = RefreshAsync(); }, null, _pollEvery, _pollEvery);
        FeedStateChanged?.Invoke(FeedState);
    }

    /// <summary>Reads the locations, the orders and (when the language changed) the names.</summary>
    public async Task RefreshAsync()
    {
        if (_life.IsCancellationRequested) return;
        await _refreshGate.WaitAsync().ConfigureAwait(false);
        try
        {
            var ct = _life.Token;
            var locations = await _locations.FetchAsync(ct).ConfigureAwait(false);
            var orders = await _orders.FetchOrdersAsync(ct).ConfigureAwait(false);
            MenuNames? names = null;
            if (_namesLocale != _locale && (_options.AutoWarm || _namesLocale is null))
            {
                names = await _names.FetchAsync(locations, _locale, ct).ConfigureAwait(false);
                _namesLocale = _locale;
            }
            var before = _loaded ? _raw : null;
            _loaded = true;
            Publish(ui => ui with
            {
                Orders = orders, Locations = locations, MenuNames = names ?? ui.MenuNames,
                Loading = false, Error = null, SyncedAtMs = _clock(),
            });
            if (before is not null && _options.AutoAlerts) RaiseChanges(before, orders);
            await ReloadDetailAsync(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            _log.Warn("orders", "refresh", e);
            Publish(ui => ui with { Loading = false, Error = e.Message });
        }
        finally { _refreshGate.Release(); }
    }

    public void OpenOrder(OrderSummary o)
    {
        using (_lock.EnterScope())
        {
            _detailId = o.OrderId;
            _detail = DetailUi.Empty with { Loading = true };
        }
        DetailChanged?.Invoke(Detail);
        _ = ReloadDetailAsync(_life.Token);
    }

    public void CloseDetail()
    {
        using (_lock.EnterScope()) { _detailId = null; _detail = DetailUi.Empty; }
        DetailChanged?.Invoke(Detail);
    }

    public void ClearFlash() => SetDetail(d => d with { Flash = null });

    public void SetLocale(string locale)
    {
        _locale = locale;
        _ = RefreshAsync();
    }

    public void SetForeground(bool foreground) =>
        _poll?.Change(_pollEvery, foreground ? _pollEvery : _pollEvery * 3);

    public void SetLocationFilter(string? locationId) => Publish(ui => ui with { LocationFilter = locationId });
    public void SetStatusFilter(string? status) => Publish(ui => ui with { StatusFilter = status });
    public void SetMineOnly(bool mine) => Publish(ui => ui with { MineOnly = mine });
    public void SetMySub(string? sub) => Publish(ui => ui with { MySub = sub });
    public void SetMyTableCodeIds(IReadOnlySet<string> codes) => Publish(ui => ui with { MyTableCodeIds = codes });

    /// <summary>Changes the locations in place (settings reread by the incoming watch).</summary>
    public void PatchLocations(Func<LocationInfo, LocationInfo> patch) =>
        Publish(ui => ui with { Locations = ui.Locations.Select(patch).ToList() });

    /// <summary>Commands still in the journal, laid over the rows until the store has them.</summary>
    public void SetPendingOverlay(Func<IReadOnlyList<OrderSummary>, IReadOnlyList<OrderSummary>> overlay)
    {
        _overlay = overlay;
        // Raised only when the overlay changes the rows: listeners of the change set it again.
        IReadOnlyList<OrderSummary> raw, shown;
        using (_lock.EnterScope()) (raw, shown) = (_raw, _ui.Orders);
        if (!overlay(raw).SequenceEqual(shown)) Publish(ui => ui);
    }

    // ---- actions ---------------------------------------------------------------------------

    public async Task AcceptOrderAsync(OrderSummary o)
    {
        var me = _policy?.Me;
        var by = me is null ? null : new AcceptedBy(me.Sub, me.Name, me.App);
        var r = await RunAsync(o, "accept", new JsonObject { ["by"] = Json(by) }, null).ConfigureAwait(false);
        if (r.Error == "already_accepted") await RaiseConflictAsync(o).ConfigureAwait(false);
        else if (r.Success && _options.AutoKitchen) await SendToKitchenAsync(o).ConfigureAwait(false);
    }

    public async Task RejectOrderAsync(OrderSummary o, string? reason)
    {
        var me = _policy?.Me;
        var r = await RunAsync(o, "reject", new JsonObject
        {
            ["reason"] = reason,
            ["by"] = Json(me is null ? null : new AcceptedBy(me.Sub, me.Name, me.App)),
        }, Strings.Get("FlashOrderCancelled")).ConfigureAwait(false);
        if (r.Error == "already_accepted") await RaiseConflictAsync(o).ConfigureAwait(false);
    }

    public Task CancelOrderAsync(OrderSummary o, string? reason, CancelledBy? actingStaff) =>
        RunAsync(o, "cancel", new JsonObject { ["reason"] = reason, ["cancelledBy"] = Json(actingStaff) }, Strings.Get("FlashOrderCancelled"));

    public Task ChangeItemStatusAsync(OrderSummary order, string lineId, string status) =>
        ChangeItemsStatusAsync(order, [lineId], status);

    public Task ChangeItemsStatusAsync(OrderSummary o, IReadOnlyList<string> lineIds, string status) =>
        Lines(o, lineIds, new JsonObject { ["workflowStatus"] = status }, null);

    /// <summary>Sends the order's new lines on to the kitchen.</summary>
    public Task SendToKitchenAsync(OrderSummary o) =>
        Lines(o, o.ItemIds.Where(i => i.S == "new" && i.L is not null).Select(i => i.L!).ToList(),
            new JsonObject { ["workflowStatus"] = "accepted" }, Strings.Get("FlashSentToKitchen"));

    public Task FireCourseAsync(OrderSummary live, IReadOnlyList<string> heldLineIds) =>
        Lines(live, heldLineIds, new JsonObject { ["held"] = false }, Strings.Get("FlashCourseFired"));

    public Task PrepAheadAsync(OrderSummary live, IReadOnlyList<string> lineIds) =>
        Lines(live, lineIds, new JsonObject { ["prepAhead"] = true }, Strings.Get("PrepAheadSent"));

    public async Task SetCourseFireAtAsync(OrderSummary live, int course, long? ms)
    {
        var fires = new Dictionary<string, string>((await FileOfAsync(live).ConfigureAwait(false))?.KitchenFireAt ?? new Dictionary<string, string>());
        if (ms is { } t) fires[course.ToString(System.Globalization.CultureInfo.InvariantCulture)] = Iso(t);
        else fires.Remove(course.ToString(System.Globalization.CultureInfo.InvariantCulture));
        await Fields(live, new JsonObject { ["kitchenFireAt"] = Json(fires) },
            Strings.Get(ms is null ? "FlashScheduleCleared" : "FlashFireAtSaved")).ConfigureAwait(false);
    }

    public Task SetTableScheduleAsync(OrderSummary live, long? ms) =>
        Fields(live, new JsonObject { ["tableScheduledAt"] = ms is { } t ? Iso(t) : null },
            Strings.Get(ms is null ? "FlashScheduleCleared" : "FlashTableScheduled"));

    public Task RepeatToKitchenAsync(OrderSummary o, string? name) =>
        RunAsync(o, "reprint", new JsonObject { ["by"] = name }, Strings.Get("FlashKitchenReprint"));

    public Task TakeOrderAsync(OrderSummary o, string sub, string name) =>
        Fields(o, new JsonObject { ["waiter"] = Json(new OrderWaiter(sub, name)) }, Strings.Get("FlashOrderTaken"));

    public Task MarkAwaitingPickupAsync(OrderSummary o) =>
        Fields(o, new JsonObject { ["status"] = "awaiting_pickup" }, Strings.Get("FlashAwaitingPickup"));

    public Task MarkCompletedAsync(OrderSummary o) =>
        Fields(o, new JsonObject { ["status"] = "completed" }, Strings.Get("FlashMarkedCompleted"));

    /// <summary>"I'm on my way": the call shows answered here at once and is ended in the store.</summary>
    public Task DismissWaiterAsync(OrderSummary o)
    {
        using (_lock.EnterScope()) _acked.Add(o.OrderId);
        Publish(ui => ui);
        return Fields(o, new JsonObject
        {
            ["waiterCall"] = Json(new OrderWaiterCall(false, o.WaiterCallReason, o.WaiterCallAt, true)),
        }, null);
    }

    /// <summary>Moves the order to the table, unless the move is blocked; a failed move is kept as a notice.</summary>
    public async Task<SignalResult> TransferOrderToTableAsync(OrderSummary order, string codeId, string name,
        string unconfirmed, string done)
    {
        var target = await _orders.TableLocationAsync(codeId, _life.Token).ConfigureAwait(false);
        if (Bill.TableTransfer.Block(order, codeId, target ?? "") is not null)
            return new SignalResult(false, "failed", null, "blocked");
        return await RunAsync(order, "fields", new JsonObject { ["patch"] = new JsonObject { ["qrCode"] = codeId, ["qrCodeName"] = name } },
            done, unconfirmed: unconfirmed).ConfigureAwait(false);
    }

    public void RetryNotice(string id)
    {
        UnconfirmedNotice? n;
        using (_lock.EnterScope()) n = _notices.FirstOrDefault(x => x.Id == id);
        if (n?.Retry is not { } retry) return;
        DismissNotice(id);
        _ = retry();
    }

    public void DismissNotice(string id)
    {
        using (_lock.EnterScope()) _notices.RemoveAll(x => x.Id == id);
        NoticesChanged?.Invoke(Notices);
    }

    public Task DisposeAsync()
    {
        _life.Cancel();
        _poll?.Dispose();
        if (_feed is not null) _feed.MessageReceived -= OnFrame;
        return Task.CompletedTask;
    }

    // ---- internals -------------------------------------------------------------------------

    private Task Fields(OrderSummary o, JsonObject patch, string? flash) =>
        RunAsync(o, "fields", new JsonObject { ["patch"] = patch }, flash);

    private Task Lines(OrderSummary o, IReadOnlyList<string> lineIds, JsonObject set, string? flash) =>
        RunAsync(o, "lines", new JsonObject { ["lineIds"] = Json(lineIds), ["set"] = set }, flash, lineIds);

    /// <summary>
    /// Sends one command for the order, marks it in flight meanwhile, then reloads. A refused or
    /// failed command flashes on the open order and is kept as a notice that can be retried; a
    /// lost race (already accepted, not pending) is no failure of this device.
    /// </summary>
    private async Task<SignalResult> RunAsync(OrderSummary o, string op, JsonObject args, string? flash,
        IReadOnlyList<string>? lines = null, string? unconfirmed = null)
    {
        if (WriterTrust is WriterTrust.ReadOnly)
        {
            Flash(o, Strings.Get("NoStaffAccess"));
            return new SignalResult(false, "failed", null, "read_only");
        }
        Busy(o.OrderId, lines, true);
        SignalResult r;
        try
        {
            r = await Actions.SendAsync(OrderFolder(o.LocationId), o.OrderId, op, args, _life.Token).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _log.Warn("orders", op, e);
            r = new SignalResult(false, "failed", null, e.Message);
        }
        finally { Busy(o.OrderId, lines, false); }
        if (r.Success || r.Status == "queued") Flash(o, r.Success ? flash : Strings.Get("FlashPending"));
        // A lost accept keeps its row, which shows who won, until the next load drops it.
        else if (r.Error == "already_accepted") return r;
        else if (r.Error is not "not_pending")
        {
            Flash(o, Strings.Get("FlashActionFailed"));
            using (_lock.EnterScope())
                _notices.Add(new UnconfirmedNotice(Guid.NewGuid().ToString("N"),
                    unconfirmed ?? Strings.Fill("UnconfirmedOrderStatus", o.OrderNumber),
                    () => RunAsync(o, op, args, flash, lines, unconfirmed)));
            NoticesChanged?.Invoke(Notices);
        }
        await RefreshAsync().ConfigureAwait(false);
        return r;
    }

    private async Task RaiseConflictAsync(OrderSummary o)
    {
        var file = await _orders.FetchOrderDetailsAsync(OrderFolder(o.LocationId), o.OrderId, _life.Token).ConfigureAwait(false);
        AcceptConflictRaised?.Invoke(new AcceptConflict(o.OrderId, file.AcceptedBy));
    }

    private async Task<OrderFile?> FileOfAsync(OrderSummary o) => Detail.Order is { } d && d.OrderId == o.OrderId ? d
        : await _orders.FetchOrderDetailsAsync(OrderFolder(o.LocationId), o.OrderId, _life.Token).ConfigureAwait(false);

    private void Busy(string orderId, IReadOnlyList<string>? lines, bool on)
    {
        using (_lock.EnterScope())
        {
            if (on) _busyOrders.Add(orderId);
            else _busyOrders.Remove(orderId);
        }
        Publish(ui => ui);
        if (_detailId != orderId) return;
        SetDetail(d => lines is null
            ? d with { PendingOrderAction = on }
            : d with { PendingItemActions = on ? d.PendingItemActions.Union(lines).ToHashSet() : d.PendingItemActions.Except(lines).ToHashSet() });
    }

    private void Flash(OrderSummary o, string? text)
    {
        if (text is not null && _detailId == o.OrderId) SetDetail(d => d with { Flash = text });
    }

    private void SetDetail(Func<DetailUi, DetailUi> change)
    {
        DetailUi d;
        using (_lock.EnterScope()) d = _detail = change(_detail);
        DetailChanged?.Invoke(d);
    }

    private async Task ReloadDetailAsync(CancellationToken ct)
    {
        var id = _detailId;
        if (id is null) return;
        var summary = Orders.Orders.FirstOrDefault(o => o.OrderId == id);
        try
        {
            var file = await _orders.FetchOrderDetailsAsync(OrderFolder(summary?.LocationId ?? Detail.Order?.LocationId ?? ""), id, ct).ConfigureAwait(false);
            if (_detailId == id) SetDetail(d => d with { Order = file, Loading = false, Error = null });
        }
        catch (FileNotFoundException)
        {
            if (_detailId == id) SetDetail(d => d with { Loading = false, CloseRequested = summary is null });
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            if (_detailId == id) SetDetail(d => d with { Loading = false, Error = e.Message });
        }
    }

    /// <summary>Builds the next list state: overlay, verdicts, answered calls and orders in flight.</summary>
    private void Publish(Func<OrdersUi, OrdersUi> change)
    {
        OrdersUi next;
        using (_lock.EnterScope())
        {
            var ui = change(_ui);
            if (!ReferenceEquals(ui.Orders, _ui.Orders)) _raw = ui.Orders;
            var rows = _overlay is { } overlay ? overlay(_raw) : _raw;
            _acked.RemoveWhere(id => !rows.Any(o => o.OrderId == id && o.WaiterCallActive));
            var now = _clock();
            var acceptance = _policy is null ? new Dictionary<string, AcceptanceVerdict>()
                : rows.Select(o => (o.OrderId, Verdict: _policy.Judge(o, ui.Locations, now))).Where(x => x.Verdict is not null)
                    .ToDictionary(x => x.OrderId, x => x.Verdict!);
            next = ui with
            {
                Orders = rows,
                Acceptance = acceptance,
                AcknowledgedWaiterCalls = _acked.ToHashSet(),
                HighlightedOrders = _busyOrders.ToHashSet(),
                PollingMode = _feed is null || !_cloudWs(),
            };
            _ui = next;
        }
        OrdersChanged?.Invoke(next);
    }

    /// <summary>New guest orders, calls and line status changes since the last read.</summary>
    private void RaiseChanges(IReadOnlyList<OrderSummary> before, IReadOnlyList<OrderSummary> after)
    {
        var old = before.ToDictionary(o => o.OrderId);
        var names = Orders.MenuNames;
        foreach (var o in after)
        {
            old.TryGetValue(o.OrderId, out var was);
            if (was is null && OrderAcceptance.IsPendingAcceptance(o.Status))
                OrderAlertRaised?.Invoke(Alert(OrderAlert.AlertKind.NewOrder, o, null));
            if (o.WaiterCallActive && (was is not { WaiterCallActive: true } || was.WaiterCallAt != o.WaiterCallAt))
                OrderAlertRaised?.Invoke(Alert(o.WaiterCallReason?.Trim().ToLowerInvariant() == "bill"
                    ? OrderAlert.AlertKind.Bill : OrderAlert.AlertKind.Called, o, o.WaiterCallReason));
            var lines = was?.ItemIds.Where(i => i.L is not null).ToDictionary(i => i.L!, i => i.S) ?? [];
            foreach (var i in o.ItemIds.Where(i => i.L is not null && lines.TryGetValue(i.L, out var s) && s != i.S))
                ItemEventRaised?.Invoke(new ItemEvent(o.OrderId, o.OrderNumber, i.L!, i.Id, names.ShownItemName(i.Id, null),
                    i.S, o.QrCode, o.QrCodeName, o.WaiterSub));
        }
    }

    private static OrderAlert Alert(OrderAlert.AlertKind kind, OrderSummary o, string? reason) =>
        new(kind, o.OrderId, o.OrderNumber, o.QrCode, o.QrCodeName, reason, o.WaiterSub);

    private void OnFrame(WsMessage m)
    {
        if (m.Type.StartsWith("order", StringComparison.Ordinal)) _ = RefreshAsync();
    }

    private static JsonNode? Json<T>(T value) => System.Text.Json.JsonSerializer.SerializeToNode(value, Core.Json.GarvoraJson.Options);

    private static string Iso(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).ToString("O");
}
