using System.Windows;
using System.Windows.Threading;
using Garvora.Auth;
using Garvora.Auth.Orders;
using Garvora.Auth.UI;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Orders;
using Garvora.Core.Platform;
using Garvora.Core.Staff;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Orders.Data;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.Pay;
using Garvora.Orders.RuSale;
using Garvora.Orders.Shift;
using Garvora.Orders.Signals;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using Garvora.Sync;
using Garvora.UI.Localization;
using WeldeFen.Incoming;
using WeldeFen.Lan;
using WeldeFen.Strings;

namespace WeldeFen.Session;

/// <summary>Host for a work client: identity, the signal/sync pipeline, the orders
/// + tables stores, its LAN runtime and presence.</summary>
public sealed class WorkSession : IAsyncDisposable
{
    private readonly AuthServices _auth;
    private readonly ICoreLog _log;
    // Posts callbacks onto the UI context (the dispatcher captured at construction unless one is injected).
    private readonly Action<Action> _postUi;
    /// <summary>
    /// Lifetime token for the session. DisposeAsync cancels it first, so posted UI work and
    /// background loops stop before the parts they touch are disposed.
    /// </summary>
    private readonly CancellationTokenSource _life = new();
    private IReadOnlyList<TableCode> _codes = [];
    // The cloud waiter assignments, cached so a LAN snapshot can be merged over them.
    private TableWaitersFile _cloudWaiters = new();
    private long _cloudWaitersAtMs;
    // "my tables" set (table code IDs).
    private IReadOnlySet<string> _myTables = new HashSet<string>();
    private readonly Dictionary<string, (IReadOnlyList<Reservation> Data, long At)> _reservations = [];
    private long _reservationsAt;
    private TablesState _tables = new(true, null, [], false);

    public WorkSession(AuthServices auth, AppDataLayout layout, WorkMode mode, WorkPrefs prefs, ICoreLog log,
                       Action<Action>? dispatchToUi = null)
    {
        _auth = auth;
        _log = log;
        // The dispatcher is captured once, here. Construct the session on the UI thread, or inject
        // dispatchToUi, or callbacks may be posted to a thread with no running dispatcher.
        var uiDispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        _postUi = dispatchToUi ?? (action =>
        {
            // On the UI thread the action runs inline. From any other thread it is queued, and the
            // caller does not wait for it.
            if (uiDispatcher.CheckAccess()) action();
            else uiDispatcher.BeginInvoke(action);
        });
        Mode = mode;
        Prefs = prefs;
        var installationId = SyncRuntime.LoadInstallationId(layout);
        // Still null here. The lambdas below capture the variable, not its value, so they see the
        // instance assigned further down. Until then the aggregate is read directly and an
        // unauthorized answer revokes nothing.
        WorkLan? lan = null;
        // The installation's offline grant, kept in its secure store; an unauthorized answer
        // revokes the live LAN transport.
        var grants = new OfflineGrantClient(new SecretOfflineGrantStore(auth.Secrets, "offline-grant"), () => ValueTask.FromResult(auth.Sessions.Brand.ApiBase),
            async () => await auth.Sessions.CurrentIdTokenAsync(default), () => installationId,
            onUnauthorized: async () => { var r = lan?.Runtime; if (r is not null) await r.RevokedAsync(); });
        Sync = new SyncRuntime("waiter", layout, auth.Storage, auth.Sessions, Program.Version, installationId,
            tokenFor: (owner, sub) => grants.TokenFor(owner, sub),
            extraTransports: [("rsv-signal:", new WorkReservationSignalTransport(auth.Storage, () => auth.Sessions.Brand.OrdersBucket))]);
        SyncStatus = new SyncStatusModel(Sync, WorkSyncStrings.For(GarvoraLanguage.Current));
        var live = new OrdersLiveList(new SessionOrdersListAuth(auth.Sessions), new SwrOrdersStore(auth.Cache),
            ReadAggregateDirectAsync, auth.Http, log);
        // Once the LAN layer exists, the aggregate is fetched through it (with the direct read as fallback).
        Orders = new OrdersRepository(auth.Storage, auth.Sessions, ct => lan is null
            ? live.FetchAggregateTextAsync(ct) : lan.FetchAggregateAsync(live.FetchAggregateTextAsync, ct), live.PeekAggregateTextAgedAsync);
        Locations = new LocationsRepository(auth.Storage, auth.Sessions, auth.StaffScope);
        Actions = new OrderActionsRepository(auth.Storage, () => auth.Sessions.Brand.OrdersBucket, Sync.Signals);
        Hall = new HallRepository(auth.Storage, auth.Sessions, Sync.Signals);
        Staff = new StaffRepository(auth.Storage, auth.Sessions);
        // Realtime origin: no cloud WS when it is not enabled.
        GarvoraWebSocketClient? ws = auth.Sessions.CloudWsEnabled
            ? new GarvoraWebSocketClient(auth.Sessions, () => auth.Sessions.WsUrl, log: log)
            : null;
        IOrdersLiveFeed? feed = ws is null ? null : new WebSocketLiveFeed(ws);
        if (ws is not null)
        {
            // Hardware command frames arriving over the socket.
            var hw = new WsHardwareRelay((text, ct) => ws.SendTextAsync(text, ct));
            ws.RawMessageReceived += hw.OnFrame;
            Hardware = hw;
        }
        StaffApi = new StaffApi(auth.Http, async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase,
            auth.Sessions.CurrentIdTokenAsync);
        Monitor = new(Orders, Locations, new MenuNamesRepository(auth.Storage, auth.Sessions), Actions,
            new OrdersText(k => OrdersStrings.Table[k]), new OrdersMonitorOptions(false, true, true, true, mode == WorkMode.Waiter),
            feed, (refresh, ct) => auth.Sessions.WriterTrustAsync(refresh, ct), () => auth.Sessions.CloudWsEnabled,
            null, null, log);
        // This also assigns the captured `lan`. It must come after Monitor and Hall are built, and
        // before DocReader and the LAN event subscriptions below.
        Lan = lan = new WorkLan(auth, layout, Sync, grants, Monitor, Hall, log);
        Orders.DocReader = Lan.ReadOrderDocAsync;
        // Cloud frames also feed the shift chat.
        if (ws is not null) ws.RawMessageReceived += Lan.ShiftChat.OnCloudWsFrame;
        // A hall change re-merges waiter assignments before rebuilding. Presence and reservation
        // changes below only repaint the existing state.
        Lan.HallChanged += () => OnUi(RecomputeTablesFromLan);
        // Presence and reservations repaint the tables without a rebuild.
        Lan.PresenceChanged += () => OnUi(() => TablesChanged?.Invoke(_tables));
        Lan.ReservationsChanged += () => OnUi(() => TablesChanged?.Invoke(_tables));
        // Mine-only is a remembered preference, read before init.
        _tables = _tables with { MineOnly = prefs.TablesMineOnly };
        Monitor.OrdersChanged += _ => OnUi(RecomputeTables);
        Drafts = new WorkDrafts(new TicketDraftStore(Path.Combine(layout.Root, "pos-drafts")), ct => _auth.Sessions.CurrentOwnerIdAsync(ct),
            () => Monitor.Orders);
        RuProducts = new RuProductsRepository(auth.Storage, auth.Sessions, Path.Combine(layout.Root, "ru-products.json"));
        LanBridge = new WorkLanBridge(layout.Root);
        CashShifts = new CashShiftsClient(StaffApi);
        // Payment: receipts go remote (staff API, hardware relay, LAN fiscal sale); an order whose
        // journal entry is financially uncertain is reported as such.
        var receipt = new RemoteReceipt(Actions, StaffApi, Hardware, LanBridge.FiscalSaleAsync);
        Payment = new OrderPayment(Monitor, receipt, CurrentPaymentTexts,
            id => Sync.Journal?.FinancialUncertain(SignalRoutes.OrderEntity(id)) is not null, null,
            ct => RuProducts.IndexAsync(ct));
        MyShift = new ShiftController(new ShiftApi(StaffApi), () => Me, () => Monitor.Orders,
            (loc, ct) => LocationTimezoneAsync(loc, ct), prefs);
        // This handler runs directly on the thread that raised the event, not through OnUi.
        Monitor.OrdersChanged += _ => MyShift.RecomputeDerived();
        Attention = new WorkAttention(this);
        Bill = new WorkBill(this);
        // Incoming-order watch, waiter mode only.
        Incoming = Mode == WorkMode.Waiter
            ? new WorkIncoming(auth, Monitor, MyShift, prefs, installationId, () => Me?.Name, log, feed,
            ctk => Locations.FetchAsync(ctk),
                // A waiter on a hall break (per the LAN hall overlay) is not rung.
                (sub, lid) => AcceptingFreshness.OnHallBreak(Lan.HallOverlay?.LocationId,
                    Lan.HallOverlay?.Breaks.Keys, sub, lid)) : null;
        if (Incoming is not null) Lan.HallChanged += Incoming.OnHallChanged;
        GarvoraLanguage.Changed += OnLanguageChanged;
    }

    // A language change rebinds the monitor's locale.
    private void OnLanguageChanged(object? sender, EventArgs e) => Monitor.SetLocale(Locale);

    public StaffApi StaffApi { get; }
    public CashShiftsClient CashShifts { get; }
    public WorkLanBridge LanBridge { get; }
    public IHardwareCommands? Hardware { get; }

    public RuProductsRepository RuProducts { get; }
    public async Task<string?> RuTapRefusalAsync(string locationId, string itemId, string name, OrderSummary? target = null, CancellationToken ct = default)
    {
        // Outside marking countries there is never a refusal, and the product index is not loaded.
        if (!RuSaleGate.IsRuMarkingCountry(Location(locationId)?.Country)) return null;
        var index = await RuProducts.IndexAsync(ct).ConfigureAwait(true);
        return RuSaleGate.TapRefusalText(itemId, name, index, ruRequired: true,
            egaisText: EgaisSaleRefusedText, markingText: MarkingSaleRefusedText,
            remote: target is null ? null : AlcoholRemoteSale.Of(target),
            remoteText: AlcoholRemoteRefusedText);
    }
    /// <summary>Warms the product index for a marking-country location.</summary>
    public void WarmRuProducts(string locationId)
    {
        if (RuSaleGate.IsRuMarkingCountry(Location(locationId)?.Country)) _ = RuProducts.IndexAsync();
    }
    private static string EgaisSaleRefusedText => OnWindows(WorkStrings.Table["PosTakingEgaisSaleRefused"]);
    private static string MarkingSaleRefusedText => OnWindows(WorkStrings.Table["PosTakingMarkingSaleRefused"]);
    /// <summary>
    /// This text is used as-is, without the Android-to-Windows replacement applied to the two
    /// above.
    /// </summary>
    private static string AlcoholRemoteRefusedText => WorkStrings.Table["PosTakingAlcoholRemoteRefused"];
    /// <summary>The catalog text names Android; this build runs on Windows.</summary>
    private static string OnWindows(string s) => s.Replace("Android", "Windows", StringComparison.Ordinal);
    public OrderPayment Payment { get; }
    /// <summary>My own station shift controller.</summary>
    public ShiftController MyShift { get; }
    /// <summary>Incoming-order watch (waiter mode only).</summary>
    public WorkIncoming? Incoming { get; }
    public WorkAttention Attention { get; }
    public WorkBill Bill { get; }
    /// <summary>Ticket draft persistence.</summary>
    public WorkDrafts Drafts { get; }
    /// <summary>Table codes that have an assigned waiter.</summary>
    public IReadOnlySet<string> AssignedTables { get; private set; } = new HashSet<string>();
    /// <summary>The payment-UI string set, resolved per call so a language change is honored.</summary>
    private static PaymentTexts CurrentPaymentTexts() => new(
        BillMergedRefused: WorkStrings.Table["PosTakingBillMergedRefused"],
        SettlePending: WorkStrings.SyncPaymentUncertain,
        FlashActionFailed: WorkStrings.PosFlashActionFailed,
        PayError: WorkStrings.PosPayNoDetailsNoReceipt,
        ReceiptServiceLine: WorkStrings.PosFiscalServiceLine,
        ReceiptPackagingFee: WorkStrings.BillPackagingFee,
        ReceiptDeliveryFee: WorkStrings.BillDeliveryFee,
        FlashMarkedPaid: OrdersStrings.FlashMarkedPaid,
        PosFiscalPrinted: WorkStrings.PosFiscalPrinted,
        PosFiscalViaLanSuffix: WorkStrings.PosFiscalViaLanSuffix,
        PosFiscalSkipped: WorkStrings.PosFiscalSkipped,
        PosFiscalFailed: WorkStrings.PosFiscalFailed,
        EgaisSaleRefused: EgaisSaleRefusedText,
        MarkingSaleRefused: MarkingSaleRefusedText,
        AlcoholRemoteRefused: AlcoholRemoteRefusedText);
    /// <summary>Timezone of a location, read from the location's profile doc.</summary>
    private async Task<string> LocationTimezoneAsync(string locationId, CancellationToken ct)
    {
        var owner = await _auth.Sessions.CurrentOwnerIdAsync(ct);
        return GarvoraJson.Deserialize<LocationProfile>(await _auth.Storage.DownloadTextAsync(_auth.Sessions.Brand.DataBucket,
            $"users/{owner}/locations/{locationId}/profile.location.json", ct))
            .Timezone;
    }
    internal ICoreLog Log => _log;
    public WorkMode Mode { get; }
    public WorkPrefs Prefs { get; }

    /// <summary>The work client's own sync pipeline.</summary>
    public SyncRuntime Sync { get; }
    /// <summary>Offline-sync indicator.</summary>
    public SyncStatusModel SyncStatus { get; }
    public OrdersRepository Orders { get; }
    public LocationsRepository Locations { get; }
    public OrderActionsRepository Actions { get; }
    public HallRepository Hall { get; }
    public StaffRepository Staff { get; }
    public OrdersMonitorController Monitor { get; }
    /// <summary>LAN topology and transports.</summary>
    public WorkLan Lan { get; }
    public AuthServices Auth => _auth;

    /// <summary>The authenticated staff identity.</summary>
    public StaffIdentity? Me { get; private set; }
    /// <summary>Client-side manager-role gate over the current identity.</summary>
    public bool IsManager => OrderRules.IsManagerRole(Me?.Role);

    /// <summary>Configured tables (empty until the hall load).</summary>
    public IReadOnlyList<TableCode> TableCodes => _codes;
    /// <summary>Tables-board state.</summary>
    public TablesState Tables => _tables;
    /// <summary>The tables board publishes through this.</summary>
    public event Action<TablesState>? TablesChanged;

    public string Locale => GarvoraLanguage.Current;

    /// <summary>Brings the pipeline up: sync and monitor, then identity, then the hall tables,
    /// the LAN binding, shift chat, shift state and the incoming-order watch.</summary>
    public async Task StartAsync()
    {
        await Sync.StartAsync().ConfigureAwait(true);
        await Monitor.StartAsync(Locale).ConfigureAwait(true);
        try
        {
            // If the identity read fails, Me stays null and startup continues. IsManager is then
            // false, "my tables" can hold none of mine, and shift chat is not set up. Cancellation
            // is not caught and aborts startup.
            Me = await Staff.IdentityAsync(_life.Token).ConfigureAwait(true);
            Monitor.SetMySub(Me.Sub);
            // The acting staff for cancel events.
            Monitor.ActingStaff = new CancelledBy(Me.Sub, Me.Name);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("session", "не удалось прочитать сотрудника", ex);
        }
        // Tables load only after Me is known, because "my tables" is derived from Me.Sub.
        await ReloadTablesAsync().ConfigureAwait(true);
        // The bind target is the location filter, or else the first location. With neither, the
        // LAN is not bound.
        var bindLocation = Monitor.Orders.LocationFilter ?? Monitor.Orders.Locations.FirstOrDefault()?.Id;
        if (!string.IsNullOrEmpty(bindLocation)) Lan.Bind(bindLocation);
        if (Me is { } me)
        {
            // BoundLocation can be null if Bind did not take. The role falls back to "waiter".
            Lan.ShiftChat.SetContext(Lan.BoundLocation ?? bindLocation, me.Sub, me.Name, me.Role ?? "waiter");
            // Not awaited. This call and the two below run in the background, so StartAsync
            // returns before they finish.
            Lan.ShiftChat.RefreshCloudAsync(_life.Token);
        }
        if (Mode == WorkMode.Waiter) MyShift.OnStaffChangedAsync();
        Incoming?.StartAsync(_life.Token);
    }

    public async Task ReloadTablesAsync()
    {
        // The loading flag is raised only when no tables exist yet, so a reload keeps the current
        // board on screen.
        PublishTables(mutate: t => t with { Loading = t.Tables.Count == 0, Error = null });
        try
        {
            _codes = await Hall.FetchCodesAsync(_life.Token).ConfigureAwait(true);
            _cloudWaiters = await Hall.FetchWaitersAsync(_life.Token).ConfigureAwait(true);
            // Stamped after the fetch completes. The merge uses this time to weigh the cloud map
            // against the LAN overlay.
            _cloudWaitersAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // The loaded codes and "my tables" rebuild the board, and the hall goes out to the
            // point's peers.
            ApplyWaitersState(true);
            RecomputeTables();
            PublishTables(mutate: t => t with { Loading = false, Error = null });
        }
        catch (Exception ex)
        {
            // On failure the previous codes and waiters stay in place. Only the error text
            // changes.
            PublishTables(mutate: t => t with { Loading = false, Error = UserErrorText.Text(ex) });
        }
    }

    /// <summary>Posts onto the UI thread; nothing runs once the session is stopping.</summary>
    private void OnUi(Action action) => _postUi(() => { if (!_life.IsCancellationRequested) action(); });

    /// <summary>Re-merges the LAN hall overlay over the cloud map and rebuilds the tables.</summary>
    private void RecomputeTablesFromLan()
    {
        ApplyWaitersState(false);
        RecomputeTables();
    }
    /// <summary>Merges the waiter assignments, derives "my tables" and the assigned set,
    /// and optionally publishes a hall snapshot for the bound location.</summary>
    private void ApplyWaitersState(bool publishHall)
    {
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var status = Lan.Status;
        // Whether the cloud is online changes how the LAN overlay and cloud assignments are
        // combined.
        var waiters = WorkLanModels.MergeTableWaiters(_cloudWaiters, _cloudWaitersAtMs, Lan.HallOverlay, nowMs, status.CloudOnline);
        // Hall breaks feed in here, so a waiter on break can lose tables from "my tables".
        _myTables = WorkLanModels.EffectiveMyTableCodes(Me?.Sub, waiters, Lan.HallBreaks);
        // An assignment with a blank Sub does not count as assigned.
        AssignedTables = waiters.Assignments.Where(kv => !string.IsNullOrWhiteSpace(kv.Value.Sub)).Select(kv => kv.Key).ToHashSet();
        Monitor.SetMyTableCodeIds(_myTables);
        if (publishHall && Lan.BoundLocation is { Length: > 0 } hallLocation)
            Lan.PublishHallSnapshot(hallLocation, _codes, waiters);
    }

    /// <summary>Remembers + applies "mine / all".</summary>
    public void SetTablesMineOnly(bool mine)
    {
        Prefs.TablesMineOnly = mine;
        PublishTables(mutate: t => t with { MineOnly = mine });
    }

    private void RecomputeTables()
    {
        var ui = Monitor.Orders;
        var tables = TablesLogic.BuildTables(ui.Orders, _codes, ui.LocationFilter, _myTables);
        // Loading can only go from true to false here. Once the hall load has cleared it, orders
        // loading does not raise it again.
        PublishTables(mutate: t => t with { Tables = tables, Loading = t.Loading && ui.Loading });
    }

    private void PublishTables(Func<TablesState, TablesState> mutate)
    {
        _tables = mutate(_tables);
        TablesChanged?.Invoke(_tables);
    }

    /// <summary>Refreshes per-location reservations at most once a minute unless forced;
    /// the bound location's list is also published over the LAN.</summary>
    public async Task RefreshTableReservationsAsync(bool force = false)
    {
        var now = Environment.TickCount64;
        // The throttle uses TickCount64 (monotonic ms), and 60_000 ms is one minute. A zero stamp
        // means "never fetched".
        if (!force && _reservationsAt != 0 && now - _reservationsAt < 60_000) return;
        // The stamp is set before fetching. A failed refresh still blocks unforced retries for a
        // minute, and overlapping calls inside that minute return early.
        _reservationsAt = now;
        foreach (var loc in Monitor.Orders.Locations)
        {
            try
            {
                var data = await Hall.FetchReservationsAsync(loc.Id, _life.Token).ConfigureAwait(true);
                // This is wall-clock ms, unlike the tick stamp above. The LAN merge compares it
                // with the peers' snapshot times.
                var at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                _reservations[loc.Id] = (data, at);
                // Only the bound location's list is shared with the other stations.
                if (string.Equals(loc.Id, Lan.BoundLocation, StringComparison.Ordinal)) Lan.PublishReservationsSnapshot(loc.Id, data);
            }
            catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("reservations", loc.Id, ex); } // feed stays last-good
        }
        // Raised even if every fetch failed, so the board repaints with the last-good data.
        TablesChanged?.Invoke(_tables);
    }
    /// <summary>The location's reservations: the last fetch merged with the LAN set and the pending changes.</summary>
    public List<Reservation> Reservations(string locationId)
    {
        // An unknown location merges with an empty list stamped 0, so the LAN set alone decides.
        var d = _reservations.TryGetValue(locationId, out var e) ? e : (Array.Empty<Reservation>(), 0L);
        return Lan.MergeReservations(locationId, d.Data, d.At, PointNetworkStrings.ForLocale(Locale).GuestPiiHidden);
    }
    /// <summary>The table's next reservation over the LAN-merged set; null = none.</summary>
    public Reservation? NextReservation(TableView t)
    {
        var merged = Reservations(t.LocationId);
        return merged.Count > 0
            ? HallLogic.NextTableReservation(merged, t.CodeId, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) : null;
    }
    public LocationInfo? Location(string id) => Monitor.Orders.Locations.FirstOrDefault(l => l.Id == id);
    /// <summary>The empty-state copy for the locations list; `fallback` when no specific reason applies.</summary>
    public string NoLocationText(string fallback) => Locations.EmptyReason(Monitor.Orders.Locations.Count) switch
    {
        StaffLocationsEmpty.NoLocations => Garvora.UI.Strings.UiStrings.StaffNoLocations,
        StaffLocationsEmpty.LoadFailed => Garvora.UI.Strings.UiStrings.StaffLocationsFailed,
        _ => fallback,
    };
    /// <summary>
    /// "GEL" is used when the location is unknown or has no currency.
    /// </summary>
    public string CurrencyOf(string locationId) => Location(locationId)?.Currency ?? "GEL";
    public Task<CdnMenu> FetchMenuAsync(string locationId) => Hall.FetchMenuAsync(Monitor.OrderFolder(locationId), Locale, _life.Token);
    public CdnMenu PeekMenu(string locationId) => Hall.PeekMenu(Monitor.OrderFolder(locationId), Locale);

    public async Task<(string OrderId, SignalResult Result)> SubmitTicketAsync(string locationId, IReadOnlyList<TicketLine> lines,
        string? existingOrderId, TableCode? table, string notes, int? guests, GuestAllergy? guestAllergy = null)
    {
        var folder = Monitor.OrderFolder(locationId);
        var (id, result) = await TakingLogic.SubmitAsync(Actions, folder, locationId, lines, existingOrderId,
            id => TakingLogic.CreatePayload(id, lines, OrderPayloads.NowIso(), Locale, table, notes, guests, Me,
                Location(locationId)?.AddOnTax, CurrencyOf(locationId), guestAllergy: guestAllergy)).ConfigureAwait(true);
        // The submit only writes the journal. Sync is kicked and the LAN is notified here so other
        // stations and the cloud pick the order up.
        Sync.Kick();
        Lan.OnJournalChangedAsync();
        // One delayed monitor refresh after the submit. Fire-and-forget.
        _ = Task.Run(async () =>
        {
            // Two seconds, so the refresh reads the aggregate after the write has had time to
            // land. This task is not tied to the session lifetime.
            await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(true);
            // The refresh is best-effort. A failure is logged and never reaches the submit result.
            try { await Monitor.RefreshAsync().ConfigureAwait(true); } catch (Exception t) { _log.Warn("take.reread", "directed order reread failed", t); } // best-effort
        });
        return (id, result);
    }

    public async Task<SignalResult> UpdateGuestAllergyAsync(string locationId, string orderId, GuestAllergy value)
    {
        var result = await Actions.UpdateOrderFieldsAsync(Monitor.OrderFolder(locationId), orderId,
            TicketGuestAllergy.Patch(value, OrderPayloads.NowIso())).ConfigureAwait(true);
        Sync.Kick();
        Lan.OnJournalChangedAsync();
        return result;
    }
    // Reads the orders aggregate straight from storage, bypassing the LAN layer.
    private async Task<string> ReadAggregateDirectAsync(CancellationToken ct)
    {
        var brand = await _auth.Sessions.BrandAsync(ct).ConfigureAwait(true);
        var owner = await _auth.Sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(true);
        // The same aggregate path the LAN layer falls back to when no peer answers.
        return await _auth.Storage.DownloadTextAsync(brand.DataBucket, "users/" + owner + "/orders.user.json", ct).ConfigureAwait(true);
    }

    /// <summary>
    /// Teardown order matters. Unsubscribe first so a language change cannot reach a disposed
    /// monitor. Cancel next so posted UI work is dropped. Lan goes before Monitor, which it was
    /// built over. The token source goes last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        GarvoraLanguage.Changed -= OnLanguageChanged;
        await _life.CancelAsync().ConfigureAwait(true);
        Attention.Dispose();
        Incoming?.Dispose();
        await Lan.DisposeAsync().ConfigureAwait(true);
        await Monitor.DisposeAsync().ConfigureAwait(true);
        SyncStatus.Dispose();
        Sync.Dispose();
        _life.Dispose();
    }
}
