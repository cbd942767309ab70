using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Session;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Sync;
using WeldeFen.Lan;
using Microsoft.Win32;
using static Garvora.Sync.LanWaiterFrames;

namespace WeldeFen.Session;

/// <summary>
/// Сеть точки внутри процесса Work. Один WorkLan на процесс: привязка к локации, быстрый канал заказов,
/// стоп-лист, залы, брони, присутствие официантов и чат смены.
/// </summary>
public sealed class WorkLan : IAsyncDisposable
{
    private readonly SyncRuntime _sync;
    private readonly OrdersMonitorController _monitor;
    private readonly ICoreLog _log;
    private readonly ISecretStore _secrets;
    private readonly string _dataRoot;
    private readonly string _replicaDir;
    private readonly LanRuntime? _lan;

    private readonly WorkLanBindRetry _bindRetry;

    private readonly LanFeedFallback _fallback;
    private readonly LanOrderDocReader _docs;

    private readonly SemaphoreSlim _overlayGate = new(1, 1);
    private readonly object _lock = new();
    private string? _boundLocation;
    private long _seq;
    private LanHallOverlay? _hallOverlay;
    private ReservationSnap? _rsvSnap;
    private long _rsvSnapArrivedAtMs;

    /// <summary>
    /// Последний слепок журнальных pending'ов брони — кэшируется в <see cref="RefreshOverlayAsync"/>
    /// и обогащает <see cref="WorkLanModels.MergeReservationsWithLan"/> без await в синхронном чтении броней.
    /// Всегда заменяется целиком (Select+ToList), поэтому MergeReservationsWithLan видит новый экземпляр каждый раз.
    /// </summary>
    private IReadOnlyList<PendingReservationStatusOp> _journalPendingReservations = [];

    /// <summary>
    /// Сигнатура последнего rsv-обновления с LAN-стороны (<see cref="OnLanChanged"/>). Защита от
    /// flicker'а UI: повтор того же набора записей не двигает UI. Сравнение по списку (OperationId:State) — так мы видим любой
    /// реальный переход pending → failed/succeeded.
    /// </summary>
    private string _lastRsvLanSig = "";

    /// <summary>
    /// Активный stoplist локации: по одному <see cref="TrackedStoplistEntry"/> на itemId из последнего
    /// принятого патча с его Stamp и временем локального приёма. Чистится при смене локации (<see cref="Bind"/>)
    /// и при полном сбросе (<see cref="StopAndWipeAsync"/>). ApplyStoplist читает эту мапу, если она непуста,
    /// иначе — эффективный стоп-лист сети точки.
    /// </summary>
    private readonly Dictionary<string, TrackedStoplistEntry> _stoplistByItem =
        new(StringComparer.Ordinal);

    /// <summary>Таймер TTL-истечения стоп-листа.</summary>
    private CancellationTokenSource? _stoplistTimerCts;

    private bool _powerHooked;
    private bool _netHooked;
    private bool _disposed;

    public WorkLan(
        AuthServices auth,
        AppDataLayout layout,
        SyncRuntime sync,
        OfflineGrantClient grants,
        OrdersMonitorController monitor,
        HallRepository hall,
        ICoreLog log)
    {
        _sync = sync;
        _monitor = monitor;
        _log = log;
        _secrets = auth.Secrets;
        _dataRoot = layout.Root;
        _replicaDir = LanRuntime.ReplicaDirOf(layout);

        ReservationOutbox = WorkReservationOutbox.ForHall(layout.Root, hall, log);

        ShiftChat = new WorkShiftChatController(
            Path.Combine(layout.Root, "waiter-chat-outbox.json"),
            auth.Sessions,
            auth.Http,
            log: log);

        _bindRetry = new WorkLanBindRetry(
            BindOnceAsync);

        if (sync.Engine != null)
        {
            _lan = new LanRuntime(
                surface: "waiter",
                nodeId: sync.InstallationId,
                journal: sync.Journal!,
                transport: sync.Transport!,
                session: auth.Sessions,
                offlineGrants: grants,
                replicaRootDir: _replicaDir,
                readFeedSurfaces: ["orders-open"],
                registry: LanRuntime.RegistryFor(auth.Sessions),
                onRecoveryNeeded: sync.Kick,
                secretStore: auth.Secrets,
                statusReporter: LanRuntime.StatusReporterFor(auth.Sessions),
                appVersion: Program.Version,
                log: log);
            TicketSync = new WorkLanTicketSync(
                _lan.SelfOrigin,
                publish: d => _lan.PublishTicketDelta(d));
            ShiftChat.BindLan(_lan);
            _lan.Changed += OnLanChanged;
            _lan.HallPatchReceived += OnHallPatch;
            _lan.StoplistPatchReceived += OnStoplistPatch;
            _lan.WaiterPresenceReceived += OnPresence;
            _lan.OrderAcceptClaimReceived += OnAcceptClaim;
            _lan.ReservationSnapReceived += OnReservationSnap;
            _lan.TicketDeltaReceived += OnTicketDelta;
            _lan.ChatMsgReceived += OnChatMsg;
            _lan.PiiShareReceived += OnPiiShare;
            // The handler registrations are wrapped in try/catch. _powerHooked and _netHooked
            // record whether they succeeded, so DisposeAsync removes only what was actually added.
            try
            {
                SystemEvents.PowerModeChanged += OnPowerModeChanged;
                _powerHooked = true;
            }
            catch (Exception)
            {
            }
            try
            {
                System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
                _netHooked = true;
            }
            catch (Exception)
            {
            }
        }
        else
        {
            // Without a journal, ticket publishing always reports false and the node id falls back
            // to the installation id.
            TicketSync = new WorkLanTicketSync(sync.InstallationId, _ => false);
            log.Warn("lan", "журнал команд не открылся — Work вне сети точки");
        }

        _fallback = new LanFeedFallback(
            read: () => _lan?.Feed("orders-open"));
        // A switch between bridge and cloud source rebuilds the overlay. The returned task is not
        // awaited.
        _fallback.SourceChanged += _ => RefreshOverlayAsync();
        _docs = new LanOrderDocReader(
            read: () => _lan?.OrderDocs());

        _monitor.OrdersChanged += OnOrdersChanged;
        _monitor.DetailChanged += OnDetailChanged;
        _monitor.FeedStateChanged += OnFeedStateChanged;

        ReservationOutbox.Changed += () => ReservationsChanged?.Invoke();
    }

    /// Конверт сети точки процесса. null только если журнал сети не открылся (аварийный фолбэк).
    public LanRuntime? Runtime => _lan;

    /// <summary>Передача талонов в Work (только открытые столы). Всегда non-null.</summary>
    public WorkLanTicketSync TicketSync { get; }

    public WorkReservationOutbox ReservationOutbox { get; }

    /// <summary>Чат смены: локальный outbox, доставка через LAN или cloud.</summary>
    public WorkShiftChatController ShiftChat { get; }

    // --- события слоя меню / экранов ---
    /// <summary>Сменился статус сети точки (WPF перечитает свойство).</summary>
    public event Action? StatusChanged;

    /// <summary>Пришло обновление карты залов.</summary>
    public event Action? HallChanged;
    /// <summary>Пришёл патч стоп-листа или истёк срок позиции.</summary>
    public event Action? StoplistChanged;
    /// <summary>WPF перечитывает список смен.</summary>
    public event Action? PresenceChanged;
    /// <summary>WPF перечитывает claim'и принятия.</summary>
    public event Action? ClaimsChanged;
    /// <summary>WPF перечитывает слепок броней.</summary>
    public event Action? ReservationsChanged;
    /// <summary>Пришли PII-данные через LAN.</summary>
    public event Action? PiiChanged;

    /// <summary>В Work пришла отдельная дельта по открытому заказу.</summary>
    public event Action<string>? OrderDeltaReceived;

    // ── статус/локализация ────────────────────────────────────────────────────

    /// <summary>Человекочитаемое состояние сети точки (бейдж шапки и статус в настройках). Без сети точки — заглушка с причиной no_grant_or_expired.</summary>
    public LanStatus Status
        => _lan?.Status() ?? new LanStatus { NodeId = _sync.InstallationId, Surface = "waiter", Reason = "no_grant_or_expired" };

    /// <summary>На какой локации сейчас сеть точки: для шапки главного окна и её бейджа привязки.</summary>
    public string? BoundLocation
    {
        get { lock (_lock) return _boundLocation; }
    }

    /// <summary>Слепок залов, принятый по сети точки для текущей локации (null — ещё не пришёл).</summary>
    public LanHallOverlay? HallOverlay
    {
        get { lock (_lock) return _hallOverlay; }
    }

    /// Breaks текущего слепка залов (пустой словарь, если слепка нет).
    public IReadOnlyDictionary<string, LanHallBreak> HallBreaks
    {
        // Without an overlay, a new empty dictionary is returned on each call.
        get { lock (_lock) return _hallOverlay?.Breaks ?? new Dictionary<string, LanHallBreak>(); }
    }
    /// Активные Waiter-presence в текущей локации (для WaitersTab).
    public IReadOnlyList<WaiterPresence> ActivePresences
        => _lan?.WaiterActivePresences() ?? Array.Empty<WaiterPresence>();

    /// Эффективный stop-list локации (фильтр на меню). Пустой словарь без сети точки.
    public IReadOnlyDictionary<string, bool> EffectiveStoplist
        => _lan?.WaiterEffectiveStoplist() ?? new Dictionary<string, bool>();

    /// Активные claim'ы принятия. Используется плиткой заказа на OpenedOrdersView.
    public IReadOnlyDictionary<string, OrderAcceptClaim> ActiveClaims
        => _lan?.WaiterActiveClaims() ?? new Dictionary<string, OrderAcceptClaim>();

    /// Претендент на заказ. Используется плиткой заказа на OpenedOrdersView.
    public OrderAcceptClaim? ClaimFor(string orderId) => _lan?.WaiterClaimFor(orderId);

    /// <summary>Записи сети точки (пусто без сети точки).</summary>
    public IReadOnlyList<LanEntry> Entries => _lan?.Entries() ?? Array.Empty<LanEntry>();
    // ── агрегат станции: одна картина для Work ────────────────────────────────
    public async Task<string?> FetchAggregateAsync(Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
    {
        try
        {
            var text = await _fallback.FetchAsync(cloud, ct).ConfigureAwait(false);
            // The cloud counts as online exactly when the fetched text did not come from the
            // bridge. That single flag drives LAN reachability, chat, the bind retry and the
            // outbox flush.
            var cloudOnline = !_fallback.Source.Bridge;
            _lan?.UpdateCloudReachability(cloudOnline);
            ShiftChat.UpdateCloudConnected(cloudOnline);
            if (cloudOnline)
            {
                _lan?.OnNetworkAvailable();
                RetryBindIfNeeded();
                ReservationOutbox.FlushAsync(ct);
            }
            return text;
        }
        catch
        {
            _lan?.UpdateCloudReachability(false);
            ShiftChat.UpdateCloudConnected(false);
            throw;
        }
    }

    public Task<string?> ReadOrderDocAsync(string orderId, Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
        => _docs.ReadAsync(orderId, cloud, ct);
    #region binding

    public void Bind(string locationId)
    {
        if (_lan == null || _disposed) return;

        bool changed;
        lock (_lock)
        {
            // Location-scoped state (hall, reservation snap, stoplist, signature) is reset only on
            // a real change. Journal pendings are kept, since they are not per location.
            changed = !string.Equals(_boundLocation, locationId, StringComparison.Ordinal);
            if (changed)
            {
                _boundLocation = locationId;
                _hallOverlay = null;
                _rsvSnap = null;
                _rsvSnapArrivedAtMs = 0;
                _stoplistByItem.Clear();
                _lastRsvLanSig = "";
            }
        }
        if (changed)
            ShiftChat.SetLocation(locationId);

        // Requested even when the location is unchanged, so repeated Bind calls with the same id
        // also drive the retry loop.
        _bindRetry.RequestBindAsync(locationId);
    }

    public void RetryBindIfNeeded()
    {
        if (_lan == null || _disposed) return;
        _bindRetry.NotifyNetworkAvailableAsync();
    }

    /// <summary>
    /// The bind step run by _bindRetry. Failures are logged and reported as the current Status
    /// instead of thrown; only cancellation escapes.
    /// </summary>
    private async Task<LanStatus> BindOnceAsync(string locationId, CancellationToken ct)
    {
        if (_lan == null || _disposed)
            return Status;

        try
        {
            await _lan.BindAsync(locationId).ConfigureAwait(false);
            var scope = _lan.ScopeKey;
            // The scope is recorded only when the runtime exposes a non-empty one.
            if (!string.IsNullOrEmpty(scope))
                WorkLanPersonGuard.RecordScope(_dataRoot, scope);
            SyncChildStates();
            ShiftChat.SetLocation(locationId);
            ShiftChat.HydrateActiveFromLan();
            var next = _lan.Status();
            // A status report goes out only with a location and a role other than None, and is not
            // awaited.
            if (!string.IsNullOrEmpty(locationId) && next.Role != LanRole.None)
                _ = _lan.ReportStatusAsync(force: false);
            return next;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "привязка Work к точке", ex);
            return Status;
        }
    }

    #endregion
    #region journal hooks

    public async Task OnJournalChangedAsync()
    {
        if (_lan is not null)
        {
            try { await _lan.OnJournalChangedAsync().ConfigureAwait(false); }
            catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("lan", "журнал → сеть точки", ex); }
        }
        await RefreshOverlayAsync().ConfigureAwait(false);
    }

    #endregion

    #region overlay

    /// <summary>
    /// Быстрый канал для Work: pending-команды журнала поверх канона открытых заказов.
    /// Read-only: не пишет на диск, не рассылает по сети.
    /// </summary>
    public async Task RefreshOverlayAsync()
    {
        var journal = _sync.Journal;
        if (journal is null || _disposed) return;

        // Serialises overlay rebuilds. Without it, two concurrent refreshes could finish out of
        // order and an older journal snapshot could overwrite a newer overlay.
        await _overlayGate.WaitAsync().ConfigureAwait(false);
        try
        {
            var records = await journal.SnapshotAsync().ConfigureAwait(false);

            // Кэшируем снимок RSV pending'ов журнала ДО бранча, чтобы MergeReservationsWithLan читал
            // свежий overlay без async await в синхронной цепочке.
            var rsvPending = records.Select(WorkReservationCommands.TryFromRecord).OfType<PendingReservationStatusOp>().ToList();
            // The reservation pending cache is set before the order overlay is built, so a failure
            // further down still leaves it fresh.
            lock (_lock) _journalPendingReservations = rsvPending;

            var cached = _monitor.Orders.Orders;
            var openDetail = _monitor.Detail.Order;

            IReadOnlyDictionary<string, OrderOverlay.Patch> patches;
            var lan = _lan;
            if (lan is not null)
            {
                // Патчи быстрого канала по журналу поверх канона открытых заказов и открытой карточки.
                var canon = WorkLanModels.BuildCanonOrderStateMap(cached, openDetail);
                // The bridge's included set is passed only while the feed comes from the bridge.
                // Otherwise it is null.
                var decorated = _fallback.Source.Bridge ? _fallback.Source.Included : null;
                patches = lan.FastChannelPatches(records, canon, decorated);
            }
            else
            {
                // Аварийный фолбэк для Work без сети точки: голый overlay журнала.
                patches = OrderOverlay.Pending(records, confirmed: false);
            }

            _monitor.SetPendingOverlay(list => JournalOrdersOverlay.Apply(list, patches));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("lan", "наложение быстрого канала", ex);
        }
        finally
        {
            _overlayGate.Release();
        }
    }

    /// <summary>Документ заказа с PII из сети точки и талонами. Стейл-маркер ставится, если документ отдан мостом (<see cref="LanOrderDocReader.ServedFromBridge"/>).</summary>
    public OrderFile? DecorateOrderDetail(OrderFile? detail)
    {
        if (detail is null) return null;
        var status = Status;
        string orderId = detail.OrderId;
        // Stale marks a document the reader served from the bridge. An empty or null OrderId never
        // counts as stale.
        bool stale = orderId is not null && orderId.Length > 0 && _docs.ServedFromBridge(orderId) is not null;
        // The PII store is read only when the status carries the PII right, otherwise null is
        // passed.
        var sealed_ = orderId is not null && orderId.Length > 0 && status.HasPiiRight
            ? _lan?.PiiStore?.Get("orders", orderId) : null;
        // If PII application yields null, the undecorated detail is used so tickets still apply.
        var decorated = WorkLanModels.ApplyOrderDetailPii(detail, status.HasPiiRight, sealed_, stale) ?? detail;
        return TicketSync.ApplyTo(decorated, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), status.CloudOnline);
    }
    #endregion
    #region reservations

    /// <summary>
    /// Склеивает брони облака со слепком броней сети точки, записями сети и pending-операциями
    /// (журнальные + исторический outbox).
    /// </summary>
    public List<Reservation> MergeReservations(string locationId, IReadOnlyList<Reservation>? cloud, long cloudAtMs, string hiddenGuestLabel)
    {
        ReservationSnap? snap;
        long arrivedAtMs;
        IReadOnlyList<PendingReservationStatusOp> journalPending;
        lock (_lock)
        {
            snap = _rsvSnap;
            arrivedAtMs = _rsvSnapArrivedAtMs;
            journalPending = _journalPendingReservations;
        }
        // If no snap has arrived over the LAN, the runtime's own reservation view is used.
        // arrivedAtMs then stays 0.
        snap ??= _lan?.WaiterReservations();

        // Pending-операции объединяем: журнал + исторический outbox (WorkReservationOutbox). Дедуп по OperationId.
        var pending = CombinePendingReservations(journalPending, ReservationOutbox.Items);
        var status = Status;
        return WorkLanModels.MergeReservationsWithLan(
            locationId,
            cloud,
            cloudAtMs,
            snap,
            arrivedAtMs,
            Entries,
            pending,
            status.HasPiiRight,
            id => _lan?.PiiStore?.Get("reservations", id),
            hiddenGuestLabel,
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            status.CloudOnline);
    }
    /// <summary>Команда статуса брони: журналом, с pending'ом до сходимости.</summary>
    public async Task<SignalResult> UpdateReservationStatusAsync(
        string domainFolder, string locationId, string reservationId, string status,
        string? arrivedAt = null, string? tableId = null, string? tableLabel = null,
        CancellationToken ct = default)
    {
        // Кэш PII брони сначала сводим с новым статусом.
        OnReservationStatusChanged(reservationId, status);
        if (_sync.Engine is { } engine && _sync.Journal is { } journal)
        {
            var request = WorkReservationCommands.BuildStatusSetRequest(domainFolder, locationId,
                                                                        reservationId, status,
                                                                        arrivedAt, tableId, tableLabel);
            CommandRecord rec;
            try { rec = await journal.SubmitAsync(request).ConfigureAwait(false); }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log.Warn("lan-rsv", "постановка reservation.status.set в журнал", ex);
                // A failed submit returns a "failed" result with the exception message instead of
                // throwing. Cancellation still propagates.
                return new SignalResult(false, "failed", null, ex.Message);
            }
            // Немедленная pending-видимость команды — без этого MergeReservationsWithLan вернул бы
            // броне прежний статус.
            var pending = WorkReservationCommands.TryFromRecord(rec);
            // Optimistic pending: replaces any op with the same OperationId and appends the new
            // one. The list is rebuilt rather than mutated, because readers hold the old instance
            // outside the lock.
            if (pending is not null)
            {
                lock (_lock)
                {
                    _journalPendingReservations = _journalPendingReservations
                        .Where(p => p.OperationId != pending.OperationId)
                        .Append(pending)
                        .ToList();
                }
                ReservationsChanged?.Invoke();
            }
            // Прямой журнал-хук: сеть точки видит новую команду сразу, не дожидаясь следующего прохода.
            if (_lan is not null)
            {
                try { await _lan.OnJournalChangedAsync().ConfigureAwait(false); }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _log.Warn("lan", "журнал → сеть точки", ex);
                }
            }
            // Order matters here. The pending is made visible, the LAN is told, a journal pass is
            // requested, and only then is the outcome awaited. Without the pass request the
            // outcome wait could sit until the next scheduled pass.
            engine.Journal.RequestPass();
            var outcome = await CommandAwait.AwaitOutcomeAsync(engine, rec.OperationId, ct: ct).ConfigureAwait(false);
            // Без ожидания: терминальная запись снимет pending-наложение.
            _ = OnJournalChangedAsync();

            // Обновляем _journalPendingReservations СНАЧАЛА, потом шлём событие, чтобы UI на подписке
            // ReservationsChanged сразу видел актуальный бейдж.
            try
            {
                // The snapshot is re-read after the outcome so the terminal record drops the
                // pending, before ReservationsChanged fires.
                var afterSnapshot = await journal.SnapshotAsync().ConfigureAwait(false);
                var refreshed = afterSnapshot.Select(WorkReservationCommands.TryFromRecord)
                                            .OfType<PendingReservationStatusOp>()
                                            .ToList();
                lock (_lock) _journalPendingReservations = refreshed;
                ReservationsChanged?.Invoke();
            }
            catch (Exception) { /* a UI will be refreshed by the next OnJournalChanged; failure here must not break the caller */ }
            return JournaledSignals.Result(outcome);
        }
        // Без открытого журнала (аварийный фолбэк): исторический outbox.
        var op = await ReservationOutbox.EnqueueAsync(
            domainFolder, locationId, reservationId, status,
            arrivedAt, tableId, tableLabel, ct).ConfigureAwait(false);
        var sent = await ReservationOutbox.FlushAsync(ct).ConfigureAwait(false);
        // Outbox path always reports success. "queued" means the flush sent at least one item,
        // "offline_queued" means nothing went out yet. The operation id fills both id slots.
        return new SignalResult(true, sent > 0 ? "queued" : "offline_queued", op.OperationId, null, op.OperationId);
    }
    #endregion
    // ── меню: убрать заведомо недоступное ─────────────────────────────────────
    /// <summary>
    /// Фильтр стоп-листа поверх меню из любого источника. Если по сети точки приняты позиции —
    /// фильтруем по ним с учётом срока; иначе при <paramref name="menuAtMs"/> > 0 меню возвращается как есть;
    /// иначе — по эффективному стоп-листу сети точки.
    /// </summary>
    public CdnMenu ApplyStoplist(CdnMenu menu, long menuAtMs = 0)
    {
        // UI читает активные entries из словаря, наполненного OnStoplistPatch.
        Dictionary<string, TrackedStoplistEntry> tracked;
        lock (_lock)
        {
            // Copied under the lock so the filter runs without holding _lock while patches keep
            // arriving.
            tracked = new Dictionary<string, TrackedStoplistEntry>(_stoplistByItem, StringComparer.Ordinal);
        }
        if (tracked.Count > 0)
        {
            return WorkLanModels.ApplyStoplist(
                menu,
                tracked,
                menuAtMs: menuAtMs,
                nowMs: DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                cloudOnline: Status.CloudOnline);
        }
        // With tracked entries absent and a menu timestamp given, the effective stoplist is not
        // applied at all.
        if (menuAtMs > 0)
        {
            // Патча из сети точки ещё не было: показываем меню без стоп-листа, пока он не дойдёт.
            return menu;
        }
        return WorkLanModels.ApplyStoplist(menu, EffectiveStoplist);
    }

    // ── торговый зал: публикация ─────────────────────────────────────────────

    /// <summary>Публикует текущий слепок зала в сеть точки (без сети точки или локации — ничего).</summary>
    public void PublishHallSnapshot(string locationId, IReadOnlyList<TableCode> codes, TableWaitersFile waiters)
    {
        if (_lan == null || string.IsNullOrEmpty(locationId)) return;

        var (current, brkPatch) = WorkLanModels.BuildHallPatchPayload(
            locationId, codes, waiters, HallBreaks);

        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // The patch Stamp is the waiters file's UpdatedAt in ms. If that is missing or unparsable,
        // the current time is used.
        var stamp = WorkLanModels.ParseIsoMs(waiters.UpdatedAt) ?? nowMs;
        var patch = new HallPatch(locationId,
            OrigBase: 0,
            Stamp: stamp,
            FromOrigin: _lan.SelfOrigin,
            Seq: Interlocked.Increment(ref _seq),
            Current: current,
            Breaks: brkPatch);

        _lan.PublishHallPatch(patch);
    }

    // ── брони ──────────────────────────────────────────────────────────────

    /// <summary>Публикует текущий слепок бронирований в сеть точки (без сети точки, локации или броней — ничего).</summary>
    public void PublishReservationsSnapshot(string locationId, IReadOnlyList<Reservation> reservations)
    {
        // An empty reservation list is never published, so it cannot clear other nodes' view.
        if (_lan == null || string.IsNullOrEmpty(locationId) || reservations.Count == 0) return;
        WorkLanModels.PublishReservationsGuarded(
            BoundLocation,
            locationId,
            reservations,
            Status.HasPiiRight,
            _lan.SelfOrigin,
            Interlocked.Increment(ref _seq),
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            _lan.PublishReservationSnap,
            (kind, entityId, data) => _lan.PublishPiiShare(kind, entityId, data));
    }

    // ── LAN ────────────────────────────────────────────────────
    /// <summary>Публикует состояние смены Work.</summary>
    public void PublishPresence(string locationId, string sub, string name,
                                 string? tableId, string? tableLabel, string state, int ttlSec = 120)
    {
        if (_lan == null || string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(sub)) return;
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var presence = new WaiterPresence(locationId,
            UserSub: sub,
            UserName: name ?? "",
            TableId: tableId,
            TableLabel: tableLabel,
            State: state,
            TsMs: nowMs,
            FromOrigin: _lan.SelfOrigin,
            Seq: Interlocked.Increment(ref _seq),
            TtlSec: ttlSec);
        _lan.PublishWaiterPresence(presence);
    }

    /// <summary>Публикует claim официанта на заказ в сеть точки. false — без сети точки, пользователя или локации заказа.</summary>
    public bool PublishAcceptClaim(OrderSummary order, string sub, string name, string action = "accept", long orderRev = 0)
    {
        // False means nothing was published. The claim's sequence number is taken only after these
        // checks pass.
        if (_lan == null || string.IsNullOrEmpty(sub) || string.IsNullOrEmpty(order.LocationId)) return false;
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var claim = new OrderAcceptClaim(
            LocationId: order.LocationId,
            OrderId: order.OrderId,
            OrderFolder: _monitor.OrderFolder(order.LocationId),
            Action: action,
            UserSub: sub,
            UserName: name ?? "",
            Role: "waiter",
            OrderRev: orderRev,
            TsMs: nowMs,
            FromOrigin: _lan.SelfOrigin,
            Seq: Interlocked.Increment(ref _seq));
        return _lan.PublishOrderAcceptClaim(claim);
    }
    #region pii / session lifecycle

    /// <summary>
    /// Сводит кэш PII брони с её новым статусом.
    /// </summary>
    public void OnReservationStatusChanged(string reservationId, string status)
    {
        _lan?.PiiStore?.OnReservationStatus(reservationId, status);
    }

    /// <summary>
    /// Выход сотрудника: сеть точки останавливается с очисткой, талоны, чат смены, outbox броней,
    /// общие файлы и локальное состояние стираются.
    /// </summary>
    public async Task StopAndWipeAsync()
    {
        // The expiry timer and the bind retry are stopped before anything is cleared, so neither
        // fires against half-wiped state.
        CancelStoplistTimer();
        _bindRetry.Reset();
        TicketSync.ClearAll();
        await ShiftChat.StopAndClearAsync().ConfigureAwait(false);
        await ReservationOutbox.ClearAsync().ConfigureAwait(false);

        if (_lan != null)
        {
            // Wipe failures are logged and teardown continues; the shared-file wipe still runs.
            try { await _lan.StopAsync(wipe: true).ConfigureAwait(false); }
            catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("lan", "очистка при выходе", ex); }
        }

        WorkLanPersonGuard.WipeSharedFiles(_dataRoot, _replicaDir, clearMarker: true, _secrets);

        // In-memory state is reset last and, unlike Bind, also drops the journal pendings.
        lock (_lock)
        {
            _boundLocation = null;
            _hallOverlay = null;
            _rsvSnap = null;
            _rsvSnapArrivedAtMs = 0;
            _stoplistByItem.Clear();
            _journalPendingReservations = [];
            _lastRsvLanSig = "";
        }
    }
    #endregion

    #region disposal

    public async ValueTask DisposeAsync()
    {
        // Set first, so LAN, monitor and timer callbacks arriving during teardown return early.
        _disposed = true;
        CancelStoplistTimer();
        _bindRetry.Dispose();

        // Отписываемся от монитора до остановки сети точки.
        _monitor.OrdersChanged -= OnOrdersChanged;
        _monitor.DetailChanged -= OnDetailChanged;
        _monitor.FeedStateChanged -= OnFeedStateChanged;
        if (_powerHooked)
        {
            try { SystemEvents.PowerModeChanged -= OnPowerModeChanged; } catch (Exception) { }
            _powerHooked = false;
        }
        if (_netHooked)
        {
            try { System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged; } catch (Exception) { }
            _netHooked = false;
        }
        ShiftChat.Dispose();
        if (_lan != null)
        {
            // LAN handlers are detached before StopAsync, so stopping cannot call back into this
            // object.
            _lan.Changed -= OnLanChanged;
            _lan.HallPatchReceived -= OnHallPatch;
            _lan.StoplistPatchReceived -= OnStoplistPatch;
            _lan.WaiterPresenceReceived -= OnPresence;
            _lan.OrderAcceptClaimReceived -= OnAcceptClaim;
            _lan.ReservationSnapReceived -= OnReservationSnap;
            _lan.TicketDeltaReceived -= OnTicketDelta;
            _lan.ChatMsgReceived -= OnChatMsg;
            _lan.PiiShareReceived -= OnPiiShare;
            try { await _lan.StopAsync(wipe: false).ConfigureAwait(false); }
            catch (Exception ex) when (ex is not OperationCanceledException) { _log.Warn("lan", "остановка", ex); }
            _lan.Dispose();
        }
        // Disposed last, after the LAN has stopped.
        _overlayGate.Dispose();
    }

    #endregion

    private void OnLanChanged()
    {
        if (_disposed) return;

        // Ticket and chat status are synced before listeners get StatusChanged below.
        SyncChildStates();

        // Мост отдал более свежий слепок — перечитываем заказы.
        if (_fallback.NewerBridgeText() != null) _monitor.RefreshAsync();

        RefreshOverlayAsync();

        // Сигнатура rsv-записей: UI дёргаем только при реальном изменении.
        var sig = BuildReservationLanSig(Entries);
        bool changed;
        lock (_lock)
        {
            // Ordinal comparison with the stored signature. The same set in the same states raises
            // no ReservationsChanged, while any state change on any operation does.
            changed = !string.Equals(_lastRsvLanSig, sig, StringComparison.Ordinal);
            if (changed) _lastRsvLanSig = sig;
        }
        if (changed) ReservationsChanged?.Invoke();
        StatusChanged?.Invoke();
    }

    /// <summary>
    /// Signature of the reservation entries, in entry order, as "OperationId:State" joined by "|".
    /// Two entries give e.g. "a:0|b:1". An empty list gives "", which equals the reset value, so no
    /// event fires until a reservation entry appears.
    /// </summary>
    private static string BuildReservationLanSig(IReadOnlyList<LanEntry> entries)
    {
        var parts = entries
            .Where(e => e.Type == "reservation.status.set" || e.Route.StartsWith("rsv-signal:", StringComparison.Ordinal))
            .Select(e => $"{e.OperationId}:{(int)e.State}");
        return string.Join("|", parts);
    }

    private void SyncChildStates()
    {
        var status = Status;
        TicketSync.UpdateStatus(status);
        ShiftChat.UpdateLanStatus(status);
    }

    private void OnHallPatch(HallPatch patch)
    {
        var overlay = WorkLanModels.ParseHallPatch(patch, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        lock (_lock)
        {
            // The overlay is replaced whole by each patch. Patches for any location other than the
            // bound one are dropped, as for the stop list.
            if (!string.Equals(patch.Loc, _boundLocation, StringComparison.Ordinal))
                return;
            _hallOverlay = overlay;
        }
        HallChanged?.Invoke();
    }

    /// Вливает патч стоп-листа текущей локации в _stoplistByItem: позиция заменяется только более новым Stamp,
    /// при переполнении (500) вытесняется самая старая.
    private void OnStoplistPatch(StoplistPatch patch)
    {
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        lock (_lock)
        {
            // Patches for any location other than the bound one are dropped whole, so a stale
            // sender cannot fill the map after Bind switched location.
            if (!string.Equals(patch.Loc, _boundLocation, StringComparison.Ordinal))
                return;
            foreach (var item in patch.Items)
            {
                // An equal Stamp is also skipped, so a replayed patch leaves the stored entry and
                // its local receive time unchanged.
                if (_stoplistByItem.TryGetValue(item.ItemId, out var cur)
                    && patch.Stamp <= cur.State.Stamp) continue;   // устаревший патч — новый Stamp уже есть
                // Eviction happens only when a new itemId would push the map past 500. Replacing
                // an existing item never evicts. The victim is the entry with the lowest Stamp.
                if (!_stoplistByItem.ContainsKey(item.ItemId) && _stoplistByItem.Count >= 500)
                {
                    var oldest = _stoplistByItem.OrderBy(kv => kv.Value.State.Stamp).First().Key;
                    _stoplistByItem.Remove(oldest);
                }
                _stoplistByItem[item.ItemId] = new TrackedStoplistEntry(new StoplistEntryState(patch.Stamp, item), nowMs);
            }
        }
        StoplistChanged?.Invoke();

        // Если у стоп-позиций есть Until — планируем перерисовку к ближайшему истечению, даже без LAN-связи.
        long? expirySoonest = null;
        // Scans every stopped item of the patch with a future Until, including items skipped above
        // as stale. Null or past Until values are ignored, and no timer is armed if none remain.
        foreach (var item in patch.Items)
        {
            if (!item.Stopped) continue;
            var expiry = WorkLanModels.ParseIsoMs(item.Until);
            if (expiry is null || expiry.Value <= nowMs) continue;
            expirySoonest = expirySoonest is null ? expiry : Math.Min(expirySoonest.Value, expiry.Value);
        }
        if (expirySoonest is long next)
            ScheduleStoplistExpiry(next - nowMs);
    }

    /// <summary>
    /// Планирует одноразовый триггер StoplistChanged через delayMs мс — чтобы позиция,
    /// истекавшая по Until, пропала с UI даже на офлайн-Work (без входящего LAN-патча).
    /// </summary>
    private void ScheduleStoplistExpiry(long delayMs)
    {
        // Only one expiry timer is live at a time: each call cancels the previous one before
        // arming its own.
        CancelStoplistTimer();
        var cts = new CancellationTokenSource();
        lock (_lock) _stoplistTimerCts = cts;
        // Adds 500 ms past the expiry, then clamps to between 1 s and 12 h. A 200 ms delay gives
        // 700 and is raised to 1000; ten minutes (600000) gives 600500; anything over 12 h fires
        // at 12 h, and its handler redraws.
        var clamped = Math.Clamp(delayMs + 500, 1000, 12L * 60 * 60 * 1000);
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(TimeSpan.FromMilliseconds(clamped), cts.Token).ConfigureAwait(false);
                // The token and _disposed are checked again after the delay, so a timer cancelled
                // or outliving disposal raises nothing.
                if (!cts.IsCancellationRequested && !_disposed)
                    StoplistChanged?.Invoke();
            }
            catch (OperationCanceledException) { }
        });
    }

    private void CancelStoplistTimer()
    {
        CancellationTokenSource? old;
        lock (_lock)
        {
            old = _stoplistTimerCts;
            _stoplistTimerCts = null;
        }
        try { old?.Cancel(); old?.Dispose(); } catch (Exception) { }
    }

    private void OnPresence(WaiterPresence _) => PresenceChanged?.Invoke();

    private void OnAcceptClaim(OrderAcceptClaim _) => ClaimsChanged?.Invoke();

    private void OnReservationSnap(ReservationSnap snap)
    {
        lock (_lock)
        {
            _rsvSnap = snap;
            _rsvSnapArrivedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
        ReservationsChanged?.Invoke();
    }

    private void OnTicketDelta(TicketDelta delta)
    {
        if (TicketSync.OnIncoming(delta))
            OrderDeltaReceived?.Invoke(delta.OrderId);
    }

    /// <summary>
    /// Incoming LAN chat is always handed on with the flag set to true.
    /// </summary>
    private void OnChatMsg(ChatMsg msg) => ShiftChat.OnLanMessage(msg, true);

    private void OnPiiShare(PiiShare _) => PiiChanged?.Invoke();

    private void OnFeedStateChanged(WsState state)
    {
        // Доступность cloud feed является сигналом доступности облака для сети точки,
        // даже если фактически Work уже обслуживается локальной точкой.
        var cloudOnline = state == WsState.Connected;
        // Only WsState.Connected counts as online. Every other state marks the cloud unreachable.
        _lan?.UpdateCloudReachability(cloudOnline);
        ShiftChat.UpdateCloudConnected(cloudOnline);
        if (cloudOnline)
            RetryBindIfNeeded();
        StatusChanged?.Invoke();
    }

    private void OnNetworkAvailabilityChanged(object? sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
    {
        // Only the transition to available triggers a retry; losing the network does nothing here.
        if (!e.IsAvailable || _disposed) return;
        RetryBindIfNeeded();
    }

    private void OnOrdersChanged(OrdersUi ui)
    {
        if (_disposed) return;
        // Binds to the filtered location, or else to the first listed one. With neither, the
        // current binding is left alone.
        var loc = ui.LocationFilter ?? ui.Locations.FirstOrDefault()?.Id;
        if (!string.IsNullOrEmpty(loc)) Bind(loc);

        var pii = _lan?.PiiStore;
        foreach (var o in ui.Orders)
        {
            // Закрытый заказ — талоны больше не нужны; иначе сверяем талоны с каноном по времени обновления.
            if (LanPii.IsOrderTerminal(o.Status, isReceipt: false))
                TicketSync.ClearOrder(o.OrderId);
            else if (WorkLanModels.ParseIsoMs(o.UpdatedAt) is long ms)
                TicketSync.ReconcileCanonAt(o.OrderId, ms);
            // Without a LAN the PII and claim steps below are skipped, but tickets are still
            // handled above.
            if (_lan is null) continue;
            pii?.OnOrderStatus(o.OrderId, o.Status, isReceipt: false);
            // Case-insensitive. Any status other than "placed" clears the acceptance claim.
            if (!string.Equals(o.Status, "placed", StringComparison.OrdinalIgnoreCase))
                _lan.ClearOrderAcceptClaim(o.OrderId);   // заказ ушёл из placed — claim больше не нужен
        }

        RefreshOverlayAsync();
    }

    private void OnDetailChanged(DetailUi d)
    {
        if (_disposed) return;
        var order = d.Order;
        if (order is null) return;
        // A detail without an OrderId is ignored entirely.
        if (string.IsNullOrEmpty(order.OrderId)) return;
        TicketSync.ReconcileCanon(order);
        _lan?.PiiStore?.OnOrderStatus(order.OrderId, order.Status, isReceipt: false);
        if (!string.Equals(order.Status, "placed", StringComparison.OrdinalIgnoreCase))
            _lan?.ClearOrderAcceptClaim(order.OrderId);
    }

    /// <summary>
    /// Сон/пробуждение: сеть точки приостанавливаем и возобновляем, чтобы не держать мёртвые соединения.
    /// </summary>
    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
        if (_lan == null || _disposed) return;
        // Suspend and resume are fire-and-forget. Other power modes are ignored.
        if (e.Mode == PowerModes.Suspend) _ = _lan.SuspendAsync();
        else if (e.Mode == PowerModes.Resume) _ = _lan.ResumeAsync();
    }

    private static List<PendingReservationStatusOp> CombinePendingReservations(
        IReadOnlyList<PendingReservationStatusOp> journalOps,
        IReadOnlyList<PendingReservationStatusOp> legacyOutbox)
    {
        // Empty inputs take a shortcut that still returns a new list copy, so callers never share
        // the cached journal list.
        if (legacyOutbox.Count == 0) return journalOps.ToList();
        if (journalOps.Count == 0) return legacyOutbox.ToList();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var combined = new List<PendingReservationStatusOp>(journalOps.Count + legacyOutbox.Count);
        // Journal ops go in first. On a duplicate OperationId the journal version wins and the
        // outbox copy is dropped.
        foreach (var op in journalOps)
            if (seen.Add(op.OperationId)) combined.Add(op);
        foreach (var op in legacyOutbox)
            if (seen.Add(op.OperationId)) combined.Add(op);
        return combined;
    }
}
