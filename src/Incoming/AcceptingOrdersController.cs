using System.Linq;

namespace WeldeFen.Incoming;

/// <summary>
/// Включатель точек приёма устройства.
/// </summary>
/// <remarks>
/// Пока приём где-то включён, фоновый цикл шлёт пульс с наименьшим интервалом
/// <c>PulseSec</c> из включённых точек.
/// </remarks>
public sealed class AcceptingOrdersController : IDisposable
{
    private readonly IOrderAcceptorsApi _api;
    private readonly Func<string> _deviceId;
    private readonly Func<TimeSpan, CancellationToken, Task> _sleep;
    private readonly Action<string, Exception>? _warn;

    /// <summary>
    /// Serialises every network round: refresh, toggle, turn-off and pulse never interleave their
    /// reads and writes of snapshots.
    /// </summary>
    private readonly SemaphoreSlim _mutex = new(1, 1);

    /// <summary>
    /// Bumped only by Clear. Each round reads it before waiting on the semaphore and drops its
    /// results if it has changed, so work begun before Clear never writes into the emptied state.
    /// </summary>
    private int _generation;

    /// <summary>
    /// Guards only _state and _pulse; it is never held across an await or while Changed is raised.
    /// </summary>
    private readonly System.Threading.Lock _lock = new();
    private AcceptingState _state = AcceptingState.Empty;
    private CancellationTokenSource? _pulse;

    /// <param name="sleep">Ожидание пульса — интервал времени и сигнал остановки; для
    /// тестов — заглушка, чтобы они шли, а не ждали.</param>
    /// <param name="warn">Лог ошибок: цикл не умирает, ошибка уходит сюда.</param>
    public AcceptingOrdersController(
        IOrderAcceptorsApi api,
        Func<string> deviceId,
        Func<TimeSpan, CancellationToken, Task>? sleep = null,
        Action<string, Exception>? warn = null)
    {
        _api = api;
        _deviceId = deviceId;
        _sleep = sleep ?? Task.Delay;
        _warn = warn;
    }

    /// <summary>Текущее состояние включателей.</summary>
    public AcceptingState State
    {
        get { using (_lock.EnterScope()) return _state; }
    }

    /// <summary>
    /// Состояние изменилось — отдаётся <b>после</b> обновления состояния: подписчик
    /// сразу читает <see cref="State"/>.
    /// </summary>
    public event Action<AcceptingState>? Changed;

    /// <summary>Обновляет состояние и шлёт <see cref="Changed"/>.</summary>
    private void Update(Func<AcceptingState, AcceptingState> f)
    {
        AcceptingState state;
        using (_lock.EnterScope())
            state = _state = f(_state);
        // Raised outside the lock, so a handler may read State or call back into the controller.
        Changed?.Invoke(state);
    }

    /// <summary>
    /// Как <see cref="Update"/>, но <see cref="Changed"/> шлёт, только если состояние сменилось.
    /// </summary>
    private void UpdateIfChanged(Func<AcceptingState, AcceptingState> f)
    {
        AcceptingState next;
        using (_lock.EnterScope())
        {
            next = f(_state);
            // Compared by reference: f returns the same instance to mean "no change". An equal but
            // new instance still counts as changed.
            if (ReferenceEquals(next, _state)) return;
            _state = next;
        }
        Changed?.Invoke(next);
    }

    /// <summary>
    /// Состояние с новым снимком точки — без чтения и записи.
    /// </summary>
    private static AcceptingState With(AcceptingState state, string lid, AcceptorsSnapshot snap)
    {
        // Copies the dictionary instead of mutating it, so a ByLocation already handed out through
        // State stays as it was.
        var by = new Dictionary<string, AcceptorsSnapshot>(state.ByLocation) { [lid] = snap };
        return state with { ByLocation = by };
    }

    /// <summary>
    /// Забирает снимки точек (<c>GET /admin/staff/order-acceptors?locationId=…</c>);
    /// параллельные ходы не идут — их держит семафор.
    /// </summary>
    /// <param name="locationIds">Точки устройства.</param>
    public async Task RefreshAsync(
        IReadOnlyList<string> locationIds, CancellationToken ct = default)
    {
        // Read before waiting, so a Clear that happens during the wait is noticed.
        var gen = Volatile.Read(ref _generation);
        await _mutex.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (gen != Volatile.Read(ref _generation)) return;

            var prev = State.ByLocation;
            var next = new Dictionary<string, AcceptorsSnapshot>(StringComparer.Ordinal);
            // Duplicates are fetched once. The result replaces ByLocation whole, so locations not
            // in the list drop out of the state.
            foreach (var lid in locationIds.Distinct(StringComparer.Ordinal))
            {
                try
                {
                    next[lid] = await _api.GetAsync(lid, ct).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Ошибка точки — в лог; её прежний снимок остаётся.
                    _warn?.Invoke($"order-acceptors: чтение {lid}", ex);
                    // A failed location with no earlier snapshot is left out of the new state.
                    if (prev.TryGetValue(lid, out var snap))
                        next[lid] = snap;
                }
            }
            // Checked again after the network reads, which may have spanned a Clear.
            if (gen != Volatile.Read(ref _generation)) return;

            // True when any fetched location has taking enabled, by any device.
            var anyEnabled = next.Values.Any(s => s.Enabled);
            Update(s => s with {
                ByLocation = next,
                // Отказ waiter_app_off снимается, когда приём где-то включён.
                DeniedReason = anyEnabled && s.DeniedReason == "waiter_app_off"
                    ? null : s.DeniedReason,
            });
        }
        finally
        {
            _mutex.Release();
        }
        EnsurePulse();
    }

    /// <summary>
    /// Перечитка указанных точек, уже известных состоянию; прочие точки не меняются.
    /// </summary>
    public async Task RefreshSomeAsync(
        IReadOnlyList<string> locationIds, CancellationToken ct = default)
    {
        // An empty list returns without waiting and without touching the pulse.
        if (locationIds.Count is 0) return;
        var gen = Volatile.Read(ref _generation);

        await _mutex.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Duplicates are matched ignoring case; KeyOf maps each id to the key stored in the
            // state, and ids the state does not know are skipped.
            foreach (var id in locationIds.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // A Clear mid-loop ends the round; returning here skips EnsurePulse.
                if (gen != Volatile.Read(ref _generation)) return;
                var key = State.KeyOf(id);
                if (key is null) continue;
                AcceptorsSnapshot snap;
                try
                {
                    snap = await _api.GetAsync(key, ct).ConfigureAwait(false);
                    // Inside the update the key is checked again: if the location left the state
                    // meanwhile, the state stays as is and Changed is not raised.
                    if (gen == Volatile.Read(ref _generation))
                        UpdateIfChanged(s => s.ByLocation.ContainsKey(key) ? s.WithSnapshot(key, snap) : s);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _warn?.Invoke($"order-acceptors: перечитка {key}", ex);
                }
            }
        }
        finally
        {
            _mutex.Release();
        }
        EnsurePulse();
    }

    /// <summary>
    /// Применяет кадр потока к состоянию.
    /// </summary>
    public void ApplyFrame(AcceptorsFrame frame)
    {
        UpdateIfChanged(s => s.WithFrame(frame));
        EnsurePulse();
    }

    /// <summary>Включить/выключить приём на устройстве разом в нескольких точках.</summary>
    public async Task SetAcceptingAsync(
        IReadOnlyList<string> locationIds, bool on, CancellationToken ct = default)
    {
        // An empty list returns before Busy is set.
        if (locationIds.Count is 0) return;
        // Read before Busy is set, so a Clear from here on is noticed.
        var gen = Volatile.Read(ref _generation);
        // Busy is set before waiting on the semaphore, so it shows while another round still holds
        // it; a wait that is cancelled clears it again.
        Update(s => s with {
            Busy = true, Failed = false, DeniedReason = null,
        });

        var failed = false;
        string? denied = null;
        try { await _mutex.WaitAsync(ct).ConfigureAwait(false); }
        catch { Update(s => s with { Busy = false }); throw; }
        try
        {
            foreach (var lid in locationIds.Distinct(StringComparer.Ordinal))
            {
                try
                {
                    var snap = await _api.SetAsync(lid, on, _deviceId(), ct).ConfigureAwait(false);
                    if (gen == Volatile.Read(ref _generation)) Update(s => With(s, lid, snap));
                }
                catch (AcceptorsDeniedException ex)
                {
                    // One denial does not stop the other locations; only the last reason is kept.
                    denied = ex.Reason;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _warn?.Invoke($"order-acceptors: переключение {lid} → {on}", ex);
                    failed = true;
                }
            }
        }
        finally
        {
            _mutex.Release();
            // Runs also when the loop is cancelled. Failed and DeniedReason from this round
            // replace those from earlier rounds; after a Clear only Busy is cleared.
            var current = gen == Volatile.Read(ref _generation);
            Update(s => s with {
                Busy = false,
                Failed = current ? failed : s.Failed,
                DeniedReason = current ? denied : s.DeniedReason,
            });
        }
        if (gen == Volatile.Read(ref _generation)) EnsurePulse();
    }

    /// <summary>
    /// Выключает приём во всех точках, где он включён у этого устройства.
    /// </summary>
    public async Task TurnOffEverywhereAsync(CancellationToken ct = default)
    {
        // Only locations this device has switched on, taken before waiting.
        var on = State.ByLocation.Where(kv => kv.Value.MeOn).Select(kv => kv.Key).ToList();
        if (on.Count is 0) return;
        var gen = Volatile.Read(ref _generation);
        await _mutex.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            foreach (var lid in on)
            {
                try
                {
                    var snap = await _api.SetAsync(lid, false, _deviceId(), ct).ConfigureAwait(false);
                    if (gen == Volatile.Read(ref _generation)) Update(s => With(s, lid, snap));
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _warn?.Invoke($"order-acceptors: выключение {lid}", ex);
                }
            }
        }
        finally
        {
            _mutex.Release();
        }
        if (gen == Volatile.Read(ref _generation)) EnsurePulse();
    }

    /// <summary>
    /// Один пульс по всем точкам, где приём включён у этого устройства.
    /// Исключение на точку не валит цикл: оно уходит в лог.
    /// </summary>
    public async Task PulseOnceAsync(CancellationToken ct = default)
    {
        // An empty list still takes and releases the semaphore, with no requests.
        var on = State.ByLocation.Where(kv => kv.Value.MeOn).Select(kv => kv.Key).ToList();
        await _mutex.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            foreach (var lid in on)
            {
                try
                {
                    var snap = await _api.PulseAsync(lid, _deviceId(), ct).ConfigureAwait(false);
                    Update(s => With(s, lid, snap));
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _warn?.Invoke($"order-acceptors: пульс {lid}", ex);
                }
            }
        }
        finally
        {
            _mutex.Release();
        }
    }

    /// <summary>
    /// Обнуляет состояние и останавливает пульс; начатые чтения результат уже не применят.
    /// </summary>
    public void Clear()
    {
        // Bumped before the state is emptied, so rounds already in flight see the new generation
        // and discard their results.
        System.Threading.Interlocked.Increment(ref _generation);
        StopPulse();
        Update(_ => AcceptingState.Empty);
    }

    /// <summary>Цикл пульса идёт.</summary>
    public bool Pulsing { get { using (_lock.EnterScope()) return _pulse is not null; } }

    /// <summary>
    /// Запускает цикл пульса, если приём где-то включён, иначе останавливает его.
    /// </summary>
    private void EnsurePulse()
    {
        CancellationTokenSource cts;
        if (!State.AnyOn) { StopPulse(); return; }
        using (_lock.EnterScope())
        {
            // At most one loop runs; a second call while one is running does nothing.
            if (_pulse is not null) return;
            cts = _pulse = new CancellationTokenSource();
        }
        var gen = Volatile.Read(ref _generation);
        _ = Task.Run(async () =>
        {
            try
            {
                while (!cts.IsCancellationRequested && gen == Volatile.Read(ref _generation)
                                                    && State.AnyOn)
                {
                    // Recomputed each round from the locations this device has on; e.g. PulseSec
                    // 30 and 60 give 30 s. With none of them, DefaultIfEmpty gives 300 s.
                    var seconds = State.ByLocation.Values
                        .Where(s => s.MeOn)
                        .Select(s => s.PulseSec)
                        .DefaultIfEmpty(AcceptorsSnapshot.DefaultPulseSec)
                        .Min();
                    await _sleep(TimeSpan.FromSeconds(seconds), cts.Token)
                        .ConfigureAwait(false);
                    if (cts.IsCancellationRequested || gen != Volatile.Read(ref _generation)) break;
                    // The pulse follows the sleep, so the first one goes out one interval after
                    // the loop starts.
                    await PulseOnceAsync(cts.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _warn?.Invoke("order-acceptors: цикл пульса", ex);
            }
            finally
            {
                // Cleared only if it is still this loop's source; StopPulse may already have
                // nulled it and a new loop may have set its own.
                using (_lock.EnterScope())
                    if (ReferenceEquals(_pulse, cts)) _pulse = null;
                cts.Dispose();
            }
        });
    }

    /// <summary>Останавливает цикл пульса.</summary>
    private void StopPulse()
    {
        using (_lock.EnterScope())
        {
            if (_pulse is null) return;
            try { _pulse.Cancel(); } catch (ObjectDisposedException) { }
            // Nulled at once, so the next EnsurePulse can start a new loop while the cancelled one
            // winds down and disposes its own source.
            _pulse = null;
        }
    }

    public void Dispose()
    {
        StopPulse();
        _mutex.Dispose();
    }
}
