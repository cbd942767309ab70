using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Auth;
using Garvora.Auth.Orders;
using Garvora.Core.Config;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using Garvora.Core.Signal;
using Garvora.Core.Staff;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Orders.Data;
using Garvora.Orders.Hall;
using Garvora.Orders.RuSale;
using Garvora.Orders.Signals;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using Garvora.Orders.Pay;
using Garvora.Orders.Shift;
using Garvora.Platform;
using Garvora.Sync;
using Garvora.UI.Localization;
using Garvora.UI.Strings;
using WeldeFen.Strings;

namespace WeldeFen.Session;

/// <summary>Контроллеры одного открытого управления (§4).</summary>
public sealed class WorkSession : IAsyncDisposable
{
    private readonly AuthServices _auth;
    private readonly ICoreLog _log;
    private readonly CancellationTokenSource _life = new();

    private IReadOnlyList<TableCode> _codes = [];
    private IReadOnlySet<string> _myTables = new HashSet<string>();
    private readonly Dictionary<string, IReadOnlyList<Reservation>> _reservations = [];
    private long _reservationsAt;
    private TablesState _tables;

    public WorkSession(AuthServices auth, AppDataLayout layout, WorkMode mode, WorkPrefs prefs, ICoreLog log)
    {
        _auth = auth;
        _log = log;
        Mode = mode;
        Prefs = prefs;
        Sync = new SyncRuntime(
            actor: "waiter",
            layout: layout,
            storage: auth.Storage,
            sessions: auth.Sessions,
            appVersion: Program.Version);
        SyncStatus = new SyncStatusModel(Sync, WorkSyncStrings.For(GarvoraLanguage.Current));

        var listAuth = new SessionOrdersListAuth(auth.Sessions);
        var ordersLive = new OrdersLiveList(listAuth, new SwrOrdersStore(auth.Cache), ReadAggregateDirectAsync,
            auth.Http, log);
        Orders = new OrdersRepository(auth.Storage, auth.Sessions, ordersLive.FetchAggregateTextAsync, ordersLive.PeekAggregateTextAgedAsync);
        Locations = new LocationsRepository(auth.Storage, auth.Sessions, auth.StaffScope);
        Actions = new OrderActionsRepository(
            auth.Storage,
            () => auth.Sessions.Brand.OrdersBucket,
            Sync.Signals);
        Hall = new HallRepository(auth.Storage, auth.Sessions, Sync.Signals);
        Staff = new StaffRepository(auth.Storage, auth.Sessions);
        GarvoraWebSocketClient? ws = auth.Sessions.CloudWsEnabled
            ? new GarvoraWebSocketClient(auth.Sessions, () => auth.Sessions.WsUrl, log: log)
            : null;
        IOrdersLiveFeed? feed = ws is null ? null : new WebSocketLiveFeed(ws);
        // The hardware relay exists only with the cloud WebSocket. Without it, Hardware stays null
        // and receipts go through RemoteReceipt with a null hardware channel.
        if (ws is not null)
        {
            var relay = new WsHardwareRelay(ws.SendTextAsync);
            ws.RawMessageReceived += relay.OnFrame;
            Hardware = relay;
        }

        StaffApi = new StaffApi(auth.Http,
            async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase,
            auth.Sessions.CurrentIdTokenAsync);
        CashShifts = new Garvora.Orders.Pay.CashShiftsClient(StaffApi);

        Monitor = new OrdersMonitorController(
            Orders,
            Locations,
            new MenuNamesRepository(auth.Storage, auth.Sessions),
            Actions,
            new Garvora.Orders.Logic.OrdersText(k => OrdersStrings.Table[k]),
            new OrdersMonitorOptions(
                AutoStats: false,
                AutoKitchen: true,
                AutoAlerts: true,
                AutoWarm: true,
                AutoAlcohol: mode == WorkMode.Waiter),
            feed,
            (refresh, ct) => auth.Sessions.WriterTrustAsync(refresh, ct),
            cloudWs: () => auth.Sessions.CloudWsEnabled,
            log: log);
        // Starts from the default state, then applies the saved "mine only" preference before any
        // handler can raise TablesChanged.
        _tables = _tables with { MineOnly = prefs.TablesMineOnly };
        // Tables are derived from orders, so every orders change rebuilds the table list.
        Monitor.OrdersChanged += _ => RecomputeTables();

        Drafts = new WorkDrafts(
            new TicketDraftStore(Path.Combine(layout.Root, "pos-drafts")),
            ct => _auth.Sessions.CurrentOwnerIdAsync(ct),
            () => Monitor.Orders);

        // §4.12 Phase 8: каталог маркированного товара (для подсказки РФ-продажи).
        RuProducts = new RuProductsRepository(auth.Storage, auth.Sessions,
            Path.Combine(layout.Root, "ru-products.json"));
        // §4.12 §9: ЛВС-мост станции для фискализации.
        LanBridge = new WorkLanBridge(layout.Root);

        Payment = new OrderPayment(
            Monitor, new RemoteReceipt(Actions, StaffApi, Hardware, LanBridge.FiscalSaleAsync),
            CurrentPaymentTexts,
            id => Sync.Journal?.FinancialUncertain(SignalRoutes.OrderEntity(id)) is not null,
            ruSaleIndex: ct => RuProducts.IndexAsync(ct));
        MyShift = new ShiftController(
            new ShiftApi(StaffApi),
            () => Me,
            () => Monitor.Orders,
            LocationTimezoneAsync,
            prefs);
        // Subscribed after MyShift is constructed, so shift figures recompute on every orders
        // change.
        Monitor.OrdersChanged += _ => MyShift.RecomputeDerived();

        // §4: Атеншн и биллы — отдельные контроллеры сессии.
        Attention = new WorkAttention(this);
        Bill = new WorkBill(this);
    }

    /// <summary>Чек/касса §4.8 — через iot-диспетчер (§4.10), не из браузера.</summary>
    public StaffApi StaffApi { get; }
    public Garvora.Orders.Pay.CashShiftsClient CashShifts { get; }
    /// <summary>Станция §4.12 §9 — ЛВС-мост и фискализация телефонов.</summary>
    public WorkLanBridge LanBridge { get; }
    /// <summary>Железо станции через облако — §4.7.1/§4.10.</summary>
    public IHardwareCommands? Hardware { get; }
    /// <summary>Каталог маркированного товара брендов с алкоголем (§4.12 Phase 8).</summary>
    public RuProductsRepository RuProducts { get; }
    /// <summary>Отказ тапа по маркированному товару: RU-алкоголь (§4.12.2), RU-ЭГАИС
    /// (§4.12.1), RU-прочая маркировка (§4.12.3); <see langword="null"/> — добавлять
    /// можно. Проверяется только в РФ-филиале.</summary>
    public async Task<string?> RuTapRefusalAsync(string locationId, string itemId, string name,
        OrderSummary? target = null, CancellationToken ct = default)
    {
        // Outside an RU marking country, or for an unknown location id, there is never a refusal,
        // and the index is not loaded.
        if (!RuSaleGate.IsRuMarkingCountry(Location(locationId)?.Country)) return null;
        RuSaleIndex index = await RuProducts.IndexAsync(ct);
        // cachePresent is always passed as true here, because the index has just been awaited.
        return RuSaleGate.TapRefusalText(itemId, name, index, cachePresent: true,
            EgaisSaleRefusedText, MarkingSaleRefusedText,
            target is null ? null : AlcoholRemoteSale.Of(target), AlcoholRemoteRefusedText);
    }

    /// <summary>Тихий прогрев локального кэша при открытии меню филиала.</summary>
    public void WarmRuProducts(string locationId)
    {
        // Fire-and-forget warm-up. The result is discarded, and only RU marking-country locations
        // trigger the load.
        if (RuSaleGate.IsRuMarkingCountry(Location(locationId)?.Country))
            _ = RuProducts.IndexAsync();
    }

    private static string EgaisSaleRefusedText => OnWindows(WorkStrings.Table["PosTakingEgaisSaleRefused"]);
    private static string MarkingSaleRefusedText => OnWindows(WorkStrings.Table["PosTakingMarkingSaleRefused"]);
    private static string AlcoholRemoteRefusedText => WorkStrings.Table["PosTakingAlcoholRemoteRefused"];

    /// <summary>
    /// Ordinal, case-sensitive replacement, so only the exact spelling "Android" in the shared
    /// texts is swapped.
    /// </summary>
    private static string OnWindows(string s) => s.Replace(
        "Android", "Windows", StringComparison.Ordinal);

    /// <summary>§4.8.4 — закрытие счёта (чек/касса; локальный фолбэк печати при сбое — §4.8.6).</summary>
    public OrderPayment Payment { get; }
    /// <summary>§4.6 — «Моя смена» (официант).</summary>
    public ShiftController MyShift { get; }
    /// <summary>§4 — «Атеншн»: опрос/ACK/звук биллов столов сессии.</summary>
    public WorkAttention Attention { get; }
    /// <summary>§4 — биллы: пречек/отправка/перевод/архив/MergedIntoOrderId.</summary>
    public WorkBill Bill { get; }
    /// <summary>§4.5 ¶7/§4.7 — черновики чеков станции по официантам.</summary>
    public WorkDrafts Drafts { get; }

    /// <summary>Подкрашиваются синим в просмотре «мои столы».</summary>
    public IReadOnlySet<string> AssignedTables { get; private set; } = new HashSet<string>();

    /// <summary>
    /// Built on each call rather than cached, so texts follow the current language.
    /// </summary>
    private static PaymentTexts CurrentPaymentTexts() => new(
        BillMergedRefused: WorkStrings.Table["PosTakingBillMergedRefused"],
        FinancialUncertainBlocked: WorkStrings.SyncPaymentUncertain,
        ActionFailed: WorkStrings.PosFlashActionFailed,
        NoDetailsNoReceipt: WorkStrings.PosPayNoDetailsNoReceipt,
        ServiceTitle: WorkStrings.PosFiscalServiceLine,
        PackagingTitle: WorkStrings.BillPackagingFee,
        DeliveryTitle: WorkStrings.BillDeliveryFee,
        Paid: OrdersStrings.FlashMarkedPaid,
        Printed: WorkStrings.PosFiscalPrinted,
        PrintedViaLan: WorkStrings.PosFiscalViaLanSuffix,
        Skipped: WorkStrings.PosFiscalSkipped,
        Failed: WorkStrings.PosFiscalFailed,
        EgaisRefused: EgaisSaleRefusedText,
        MarkingRefused: MarkingSaleRefusedText,
        AlcoholRemoteRefused: AlcoholRemoteRefusedText);

    private async Task<string> LocationTimezoneAsync(string locationId, CancellationToken ct)
    {
        string owner = await _auth.Sessions.CurrentOwnerIdAsync(ct);
        // Reads the location profile from the owner's data bucket on each call, with no caching
        // here.
        var profile = GarvoraJson.Deserialize<Garvora.Core.Models.LocationProfile>(
            await _auth.Storage.DownloadTextAsync(_auth.Sessions.Brand.DataBucket,
                $"users/{owner}/locations/{locationId}/profile.location.json", ct));
        return profile.Timezone;
    }

    public WorkMode Mode { get; }
    public WorkPrefs Prefs { get; }
    public SyncRuntime Sync { get; }
    public SyncStatusModel SyncStatus { get; }
    public OrdersRepository Orders { get; }
    public LocationsRepository Locations { get; }
    public OrderActionsRepository Actions { get; }
    public HallRepository Hall { get; }
    public StaffRepository Staff { get; }
    public OrdersMonitorController Monitor { get; }
    /// <summary>Общая аутентификация рабочего окна стороной вьюхи (смена PIN, §4.2.1).</summary>
    public AuthServices Auth => _auth;

    public StaffIdentity? Me { get; private set; }
    public bool IsManager => OrderRules.IsManagerRole(Me?.Role);

    public IReadOnlyList<TableCode> TableCodes => _codes;
    /// <summary>§4.9 — срез столов для вьюхи.</summary>
    public TablesState Tables => _tables;
    public event Action<TablesState>? TablesChanged;

    public string Locale => GarvoraLanguage.Current;

    /// <summary>
    /// Order matters: sync and monitor start first, identity next, then tables, which read
    /// Monitor.Orders. A failed identity read is only logged, which leaves Me null and IsManager
    /// false.
    /// </summary>
    public async Task StartAsync()
    {
        await Sync.StartAsync();
        await Monitor.StartAsync(Locale);
        try
        {
            Me = await Staff.IdentityAsync(_life.Token);
            // SetMySub and ActingStaff are set only when the identity read succeeds.
            Monitor.SetMySub(Me.Sub);
            Monitor.ActingStaff = new CancelledBy(Me.Sub, Me.Name);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("session", "не удалось прочитать сотрудника", ex);
        }

        await ReloadTablesAsync();
        // §4.6 — состояние «Моей смены» и фоновая синхронизация.
        if (Mode == WorkMode.Waiter) MyShift.OnStaffChangedAsync();
    }

    /// <summary>§4.9 — справочник столов + назначения; безусловно читают и менеджер, и
    /// официант (назначения — роли менеджера, §3.12.0): <c>tables.admin.workspace</c>, а не
    /// <c>advanced-tables.*</c>. Автомат правил §4.9.2 — в протоколе <c>tables.rules.v1</c>.</summary>
    public async Task ReloadTablesAsync()
    {
        // The spinner shows only on the first load, when no tables exist yet. Later reloads keep
        // the current list on screen and just clear the old error.
        SetTables(t => t with { Loading = t.Tables.Count == 0, Error = null });
        try
        {
            // Both fetches are started before either is awaited, so they run concurrently. If the
            // codes fetch throws, the waiters task is left unawaited.
            Task<IReadOnlyList<TableCode>> codesTask = Hall.FetchTableCodesAsync(_life.Token);
            Task<TableWaitersFile> waitersTask = Hall.FetchTableWaitersAsync(_life.Token);
            _codes = await codesTask;
            TableWaitersFile waiters = await waitersTask;
            // A table counts as assigned when its entry has a non-blank Sub, so a key whose waiter
            // is cleared to empty or whitespace drops out of the set.
            _myTables = waiters.Waiters
                .Where(kv => !string.IsNullOrWhiteSpace(kv.Value.Sub))
                .Select(kv => kv.Key)
                .ToHashSet();
            AssignedTables = _myTables;
            SetTables(t => t with { Loading = false, Error = null });
            RecomputeTables();
            // Forced so that a table reload always refetches reservations, bypassing the
            // one-minute throttle. It is not awaited, so tables appear before reservations.
            _ = RefreshTableReservationsAsync(force: true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The error message goes into state for the view. Cancellation is let through so
            // disposal does not surface as an error.
            _log.Warn("tables", "не удалось прочитать столы", ex);
            SetTables(t => t with { Loading = false, Error = ex.Message });
        }
    }

    public void SetTablesMineOnly(bool mine)
    {
        // The preference is written first so it survives the session, then the view is updated.
        Prefs.TablesMineOnly = mine;
        SetTables(t => t with { MineOnly = mine });
    }

    private void RecomputeTables()
    {
        OrdersUi ui = Monitor.Orders;
        IReadOnlyList<TableView> tables = TablesLogic.BuildTables(
            ui.Orders, _codes, ui.LocationFilter, _myTables);
        // Loading stays true only while both the table reload and the monitor's orders are still
        // loading. Once either is done, it stays false.
        SetTables(t => t with { Tables = tables, Loading = t.Loading && ui.Loading });
    }

    private void SetTables(Func<TablesState, TablesState> f)
    {
        // Every state change notifies subscribers synchronously on the calling thread.
        _tables = f(_tables);
        TablesChanged?.Invoke(_tables);
    }

    /// <summary>§4.9.1 — брони столов по филиалам; тихая обновка раз в минуту.</summary>
    public async Task RefreshTableReservationsAsync(bool force = false)
    {
        long now = Environment.TickCount64;
        // Throttle to once a minute, measured on the monotonic tick counter so wall-clock changes
        // do not affect it. Zero means "never fetched", so the first call always runs. The stamp
        // is set before the fetch, so a failed round still waits a full minute unless forced.
        if (!force && _reservationsAt != 0 && now - _reservationsAt < 60_000) return;
        _reservationsAt = now;
        foreach (LocationInfo loc in Monitor.Orders.Locations)
        {
            // A failure for one location keeps that location's previous reservation list and moves
            // on to the next, so one bad branch does not blank the others.
            try { _reservations[loc.Id] = await Hall.FetchReservationsAsync(loc.Id, _life.Token); }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log.Warn("reservations", loc.Id, ex);
            }
        }
        // Raised even when the state object is unchanged, because reservations live outside
        // TablesState and the view must re-query NextReservation.
        TablesChanged?.Invoke(_tables);
    }

    /// <summary>
    /// Uses a 180 look-ahead passed to HallLogic against the current UTC time. Locations without a
    /// fetched list yield null.
    /// </summary>
    public Reservation? NextReservation(TableView t) =>
        _reservations.TryGetValue(t.LocationId, out IReadOnlyList<Reservation>? all)
            ? HallLogic.NextTableReservation(all, t.CodeId,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), 180)
            : null;

    public LocationInfo? Location(string id) =>
        Monitor.Orders.Locations.FirstOrDefault(l => l.Id == id);

    /// <summary>§4.3/§4.8.1 — по какой причине список филиалов пуст: сервер ответил 200
    /// пустым списком или запрос упал (тогда показывается «не удалось загрузить», §14).</summary>
    public string NoLocationText(string fallback) => Locations.EmptyReason(Monitor.Orders.Locations.Count) switch
    {
        StaffLocationsEmpty.NoAssigned => UiStrings.StaffNoLocations,
        StaffLocationsEmpty.LoadFailed => UiStrings.StaffLocationsFailed,
        _ => fallback
    };

    /// <summary>§4.7.3: валюта филиала для оплаты наличными.</summary>
    public string CurrencyOf(string locationId) => Location(locationId)?.Currency ?? "GEL";

    /// <summary>Меню филиала (<see cref="HallRepository.FetchMenuAsync"/>):
    /// фейл сети защищён SWR-кэшом.</summary>
    public Task<CdnMenu> FetchMenuAsync(string locationId) =>
        Hall.FetchMenuAsync(Monitor.OrderFolder(locationId), Locale, _life.Token);

    public CdnMenu PeekMenu(string locationId) =>
        Hall.PeekMenu(Monitor.OrderFolder(locationId), Locale);

    /// <summary>Билетный путь (§4.5): тот же конструктор полезной нагрузки `takeOrder`, что и
    /// оба клиента; stale-base retry ведётся на сохранённом <c>serverVersion</c>, optimistic
    /// строка — обычный <see cref="OrdersMonitorController.Orders"/> (FIFO/статус/таймер —
    /// общие авторитетные поля). <see cref="SyncRuntime.Kick"/> — быстрый цикл (§7.5.8);
    /// монитор обновляется через 2 с после отправки.</summary>
    public async Task<(string OrderId, SignalResult Result)> SubmitTicketAsync(
        string locationId, IReadOnlyList<TicketLine> lines, string? existingOrderId,
        TableCode? table, string? notes, int? guests)
    {
        string folder = Monitor.OrderFolder(locationId);
        (string orderId, SignalResult result) = await TakingLogic.SubmitAsync(
            Actions, folder, locationId, lines, existingOrderId,
            id => TakingLogic.CreatePayload(id, lines, OrderPayloads.NowIso(),
                Locale, table, notes, guests, Me, Location(locationId)?.AddOnTax, CurrencyOf(locationId)));
        Sync.Kick();
        // Fire-and-forget: the 2 s delay gives the kicked sync cycle time to push the ticket
        // before the monitor re-reads orders. The caller gets its result without waiting, and an
        // exception thrown inside this task is not observed.
        _ = Task.Run(async () =>
        {
            await Task.Delay(2000);
            await Monitor.RefreshAsync();
        });
        return (orderId, result);
    }

    private async Task<string> ReadAggregateDirectAsync(CancellationToken ct)
    {
        BrandInfo brand = await _auth.Sessions.BrandAsync(ct);
        string owner = await _auth.Sessions.CurrentOwnerIdAsync(ct);
        return await _auth.Storage.DownloadTextAsync(brand.DataBucket, $"users/{owner}/orders.user.json", ct);
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first stops pending table, identity and reservation fetches before
        // controllers are torn down. The token source is disposed last so nothing touches it
        // afterwards.
        await _life.CancelAsync();
        Attention.Dispose();
        await Monitor.DisposeAsync();
        SyncStatus.Dispose();
        Sync.Dispose();
        _life.Dispose();
    }
}
