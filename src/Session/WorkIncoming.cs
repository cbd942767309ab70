using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Session;
using Garvora.Core.Config;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Support;
using Garvora.Orders.Logic;
using Garvora.Orders.Shift;
using Garvora.Orders.State;
using Garvora.UI.Localization;
using WeldeFen.Incoming;

namespace WeldeFen.Session;

/// The waiter's incoming orders: acceptance of new tickets (toggle +
/// transport), the local ring, accept conflicts. Sound and notification
/// are the shell's — it listens to <see cref="RingStarted"/> and
/// <see cref="RepeatDue"/>.
public sealed class WorkIncoming : IDisposable
{
    readonly AuthServices _auth;
    readonly OrdersMonitorController _m;
    readonly ShiftController _shift;
    readonly WorkPrefs _prefs;
    readonly ICoreLog _log;
    readonly Func<string> _myName;
    readonly IOrdersLiveFeed? _feed;
    readonly Func<CancellationToken, Task<IReadOnlyList<LocationInfo>>> _fetchLocations;
    readonly Func<string, string, bool> _colleagueOnBreak;
    readonly CancellationTokenSource _life = new();
    readonly CancellationToken _alive;
    readonly Lock _lock = new();
    readonly IncomingRing _ring = new();
    readonly Dictionary<string, AcceptedBy> _conflicts = new(StringComparer.Ordinal);
    readonly HashSet<string> _pending = new(StringComparer.Ordinal);
    readonly AcceptingFreshness _freshness = new();
    IReadOnlyList<string> _assigned = [];
    AcceptanceStaff? _me;
    Timer? _freshen;
    string? _lastDenied;
    bool _disposed;

    // on a break per the shift — the policy stops taking orders
    bool _onBreak;

    public WorkIncoming(AuthServices auth, OrdersMonitorController monitor,
        ShiftController shift, WorkPrefs prefs, string deviceId,
        Func<string> myName, ICoreLog log, IOrdersLiveFeed? feed,
        Func<CancellationToken, Task<IReadOnlyList<LocationInfo>>> fetchLocations,
        Func<string, string, bool> colleagueOnBreak)
    {
        _feed = feed;
        _fetchLocations = fetchLocations;
        _colleagueOnBreak = colleagueOnBreak;
        _alive = _life.Token;
        _auth = auth;
        _m = monitor;
        _shift = shift;
        _prefs = prefs;
        _log = log;
        _myName = myName;
        Accepting = new AcceptingOrdersController(new OrderAcceptorsHttp(SendAsync), () => deviceId,
            warn: (what, e) => _log.Warn("incoming", what, e));
        Accepting.Changed += OnAcceptingChanged;
        // An acceptor identity exists only once Me has a non-empty Sub. A blank name is sent as
        // null.
        Aggregators = new WorkAggregators(auth, () => Me is { Sub: { Length: > 0 } sub } me
            ? new AcceptedBy(sub, string.IsNullOrWhiteSpace(me.Name) ? null : me.Name, "waiter")
            : null);
        _m.OrdersChanged += OnOrders;
        _m.AcceptConflictRaised += OnConflict;
        _shift.Changed += OnShift;
        if (_feed is not null) _feed.MessageReceived += OnFrame;
    }

    /// The live acceptance board.
    public AcceptingOrdersController Accepting { get; }
    public WorkAggregators Aggregators { get; }

    /// The waiter's picture — null until <see cref="StartAsync"/> reads it.
    public AcceptanceStaff? Me { get { using (_lock.EnterScope()) return _me; } }

    /// All I'm allowed to take, tiles that are closed right now
    /// included. The live feed has to listen here — a tile explains
    /// "you're off" only for a place the feed was told to watch.
    public IReadOnlyList<string> AssignedLocations => AcceptingFreshness.VisibleLocations(ProfileAssigned, Accepting.State);

    /// Only my places — a colleague's presence is theirs, and the bar's
    /// lights mean "am I on".
    public AcceptingState BarState => Accepting.State.Only(AssignedLocations);

    IReadOnlyList<string> ProfileAssigned { get { using (_lock.EnterScope()) return _assigned; } }

    public IncomingOrdersStrings Strings => IncomingOrdersStrings.ForLocale(GarvoraLanguage.Current);

    /// Whatever reads the incoming state — bar light, bell, broadcast —
    /// refreshes here.
    public event Action? Changed;

    /// A fresh ticket is ringing — the shell plays its incoming sound.
    public event Action<OrderSummary>? RingStarted;

    /// A ring repeat step is due; the shell re-checks its own sound
    /// preference and fires if still ringing.
    public event Action? RepeatDue;

    /// Incoming rows from the current orders and their acceptance.
    public IReadOnlyList<IncomingRow> Rows()
    {
        var ui = _m.Orders;
        return IncomingOrders.Rows(ui.Orders, ui.Acceptance);
    }

    /// <summary>
    /// A copy is returned, so callers can enumerate it while OnOrders and OnConflict change the
    /// original.
    /// </summary>
    public IReadOnlyDictionary<string, AcceptedBy> Conflicts
    { get { using (_lock.EnterScope()) return new Dictionary<string, AcceptedBy>(_conflicts); } }

    public bool IsPending(string orderId) { using (_lock.EnterScope()) return _pending.Contains(orderId); }

    /// Reads who the waiter is (the owner needs no staff record), sets the
    /// acceptance policy, refreshes the board and starts the periodic
    /// freshening.
    public async Task StartAsync(CancellationToken ct = default)
    {
        try
        {
            var sub = await _auth.Sessions.CurrentUserSubAsync(ct) ?? "";
            var owner = await _auth.Sessions.CurrentOwnerIdAsync(ct) ?? "";
            // An empty sub never counts as the owner, even when the owner id is also empty.
            var isOwner = sub.Length > 0 && sub == owner;
            string? body = null, perms = null;
            if (!isOwner)
            {
                // best effort: an unreadable staff record or permission
                // file leaves the defaults
                try
                {
                    var me = await SendAsync(HttpMethod.Get, "/admin/staff/me", null, ct);
                    // A non-2xx reply leaves body null, so the staff record falls back to defaults.
                    body = me.Status is >= 200 and < 300 ? me.Body : null;
                }
                catch (AcceptorsApiException e)
                { _log.Info("incoming", "staff/me: умолчания (" + e.Message + ")"); }
                try
                {
                    var brand = await _auth.Sessions.BrandAsync(ct);
                    perms = await _auth.Storage.DownloadTextAsync(brand.DataBucket,
                        $"users/{owner}/staff/pos-permissions.json", ct);
                }
                catch (Exception e) when (e is not OperationCanceledException)
                { _log.Info("incoming", "pos-permissions: умолчания (" + e.GetType().Name + ")"); }
            }
            var staff = WaiterAcceptanceMe.Of(body, sub, _myName(), isOwner, role => PosCanVoid.Of(perms, role));
            using (_lock.EnterScope()) _me = staff;
            // Without a "me", no policy is set and no timer starts. Freshen and ApplyPolicy also
            // do nothing while Me is null.
            if (staff is null)
            {
                _log.Info("incoming", "кто я не прочитан — политика приёма не ставится");
                return;
            }
            ApplyPolicy();
            await RefreshAcceptingAsync(ct);
            // The timer is created under the lock and only while not disposed. This keeps a
            // Dispose that races this start from leaving a timer running, and stops a second start
            // from adding another.
            using (_lock.EnterScope())
                if (!_disposed && _freshen is null)
                    _freshen = new Timer(_ => Freshen(), null,
                        TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        { _log.Warn("incoming", "старт приёма онлайн-заказов", e); }
    }

    /// Recomputes my places and refreshes the board for everything
    /// followed.
    public Task RefreshAcceptingAsync(CancellationToken ct = default)
    {
        // Must run before ProfileAssigned is read below.
        RecomputeAssigned();
        // everything we follow — a tile closed right now stays in the
        // request
        var followed = ProfileAssigned.Concat(Accepting.State.ByLocation.Keys)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // With nothing followed, no request is sent and freshness is not marked.
        if (followed.Count == 0)
            return Task.CompletedTask;
        // everything is about to be read fresh
        _freshness.MarkAllRead(Environment.TickCount64);
        return Accepting.RefreshAsync(followed, ct);
    }

    /// Re-applies the acceptance policy after the hall changed.
    public void OnHallChanged()
    { if (!_alive.IsCancellationRequested) ApplyPolicy(); }

    void OnFrame(WsMessage m)
    {
        if (m.Type != "order-acceptors:update") return;
        // Frames that fail to parse are dropped.
        if (AcceptorsFrame.Parse(m.Data) is { } f)
            Accepting.ApplyFrame(f);
    }

    /// Rereads the places whose presence is due and checks for settings
    /// that drifted from the board — one timer for all locations.
    void Freshen()
    {
        if (_alive.IsCancellationRequested) return;
        if (Me is not { } me) return;
        try
        {
            var ui = _m.Orders;
            var due = _freshness.Due(ui.Orders, ui.Acceptance, Accepting.State, me.Sub, Environment.TickCount64);
            if (due.Count > 0)
                Accepting.RefreshSomeAsync(due, _alive);
            RereadSettingsIfDrift();
        }
        catch (Exception e) { _log.Warn("incoming", "перечитка присутствия", e); }
    }

    /// When a place's setting drifted from the board, rereads the
    /// locations, no more often than the freshness allows.
    void RereadSettingsIfDrift()
    {
        var drift = AcceptingFreshness.SettingsDrift(_m.Orders.Locations, Accepting.State);
        // Throttled by the freshness, so repeated drift does not refetch on every tick.
        if (_freshness.SettingsRereadDue(drift, Environment.TickCount64))
            _ = RereadSettingsAsync(drift);
    }

    /// Fetches the locations afresh and patches the drifted ones; a
    /// failed fetch changes nothing.
    async Task RereadSettingsAsync(IReadOnlyList<string> drift)
    {
        try
        {
            var fresh = await _fetchLocations(_alive);
            // The fetch may finish after Dispose, so nothing is patched then.
            if (_alive.IsCancellationRequested) return;
            var state = Accepting.State;
            _m.PatchLocations(l => AcceptingFreshness.ApplyReread(l, fresh, drift, state));
            // The patched locations feed the policy, so it is rebuilt.
            ApplyPolicy();
        }
        catch (Exception e) when (e is not OperationCanceledException)
        { _log.Warn("incoming", "перечитка настройки приёма точек", e); }
        catch (OperationCanceledException) { }
    }

    /// The waiter's master switch for the places they may take, within
    /// the current location filter.
    public Task SetAcceptingAsync(bool on)
        => Accepting.SetAcceptingAsync(
            IncomingOrders.TargetLocations(AssignedLocations, _m.Orders.LocationFilter),
            on, _life.Token);

    /// Turns acceptance off everywhere before the app goes down.
    /// Bounded: a host that hangs must not be able to hang closing.
    public async Task SignOutAsync()
    {
        try
        {
            // Closing waits at most 5 seconds. The timeout's cancellation is caught and logged
            // like any other failure.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await Accepting.TurnOffEverywhereAsync(cts.Token);
        }
        catch (Exception e) { _log.Warn("incoming", "выключение приёма при выходе", e); }
    }

    /// Accepts the order; it counts as pending meanwhile.
    public async Task AcceptAsync(OrderSummary o)
    {
        // Begin comes before the try and End sits in the finally, so the order stops counting as
        // pending even when the call throws.
        Begin(o.OrderId);
        try { await _m.AcceptOrderAsync(o); }
        finally { End(o.OrderId); }
    }

    /// Rejects the order with an optional reason; it counts as pending
    /// meanwhile.
    public async Task RejectAsync(OrderSummary o, string? reason)
    {
        Begin(o.OrderId);
        try { await _m.RejectOrderAsync(o, reason); }
        finally { End(o.OrderId); }
    }

    /// Acknowledges a ring, which may stop the repeat.
    public void MarkSeen(string orderId)
    {
        using (_lock.EnterScope()) _ring.MarkSeen(orderId);
        UpdateRepeat();
    }

    void Begin(string id) { using (_lock.EnterScope()) _pending.Add(id); Changed?.Invoke(); }
    void End(string id) { using (_lock.EnterScope()) _pending.Remove(id); Changed?.Invoke(); }

    void RecomputeAssigned()
    {
        var locs = _m.Orders.Locations;   // outside the lock — may be mid-swap
        using (_lock.EnterScope()) _assigned = IncomingOrders.AssignedLocations(locs, _me);
    }

    void ApplyPolicy()
    {
        var me = Me;
        if (me is null) return;
        // The lambdas read _onBreak and Accepting.State at each call, not when the policy is
        // built. The break check gives the same answer for every sub.
        _m.AcceptancePolicy = new OrderAcceptancePolicy(me,
            sub => _onBreak,
            (sub, lid) => Accepting.State.Colleague(sub, lid, _colleagueOnBreak(sub.Trim(), lid)),
            lid => Accepting.State.IsOnAt(lid));
    }

    private void OnAcceptingChanged(AcceptingState state)
    {
        // The policy is rebuilt before Changed, so listeners see the new state with the matching
        // policy.
        ApplyPolicy();
        Changed?.Invoke();
        // the app was just switched off for waiters — reread every place
        string? denied = state.DeniedReason;
        bool newlyOff;
        using (_lock.EnterScope())
        {
            // A reread happens only on the transition into "waiter_app_off". Repeated frames with
            // the same reason do nothing until another reason, or none, has been seen in between.
            newlyOff = denied == "waiter_app_off" && _lastDenied != denied;
            _lastDenied = denied;
        }
        if (newlyOff) _ = Accepting.RefreshSomeAsync([.. state.ByLocation.Keys], _alive);
        RereadSettingsIfDrift();
    }

    /// A break in my shift: the policy stops taking orders, and
    /// acceptance is turned off everywhere right away.
    void OnShift()
    {
        var onBreak = _shift.Ui.Status is ShiftStatus.OnBreak;
        // Repeated shift events with an unchanged status do nothing. Leaving a break does not turn
        // acceptance back on.
        if (onBreak == _onBreak) return;
        _onBreak = onBreak;
        ApplyPolicy();
        if (onBreak) _ = Accepting.TurnOffEverywhereAsync(_life.Token);
    }

    void OnOrders(OrdersUi ui)
    {
        var before = ProfileAssigned;
        RecomputeAssigned();
        // Compared in order, so a reordered list also triggers a refresh. Nothing is refreshed
        // before Me is known.
        if (Me is not null && !before.SequenceEqual(ProfileAssigned))
            _ = RefreshAcceptingAsync(_alive);
        IReadOnlyList<string> fresh;
        using (_lock.EnterScope())
        {
            fresh = _ring.Update(IncomingOrders.Ringing(ui.Orders, ui.Acceptance));
            // Conflicts are kept only while the order still has an acceptance entry.
            foreach (var id in _conflicts.Keys.Where(id => !ui.Acceptance.ContainsKey(id)).ToList())
                _conflicts.Remove(id);
        }
        // RingStarted fires outside the lock. Fresh ids missing from the orders are skipped.
        foreach (var id in fresh)
        {
            if (ui.Orders.FirstOrDefault(o => o.OrderId == id) is { } o)
                RingStarted?.Invoke(o);
        }
        UpdateRepeat();
        Changed?.Invoke();
        // freshen along with the orders
        Freshen();
    }

    void OnConflict(AcceptConflict c)
    {
        using (_lock.EnterScope()) _conflicts[c.OrderId] = c.AcceptedBy;
        Changed?.Invoke();
    }

    /// Sound on repeat until the first tap acknowledges (prefs
    /// incoming-sound); acknowledgement and a setting turned off both
    /// stop it.
    void UpdateRepeat()
    {
        // Decided and applied under one lock, so a repeat timer exists only while ringing is due.
        // The first repeat comes 6 seconds after the ring, then every 6 seconds.
        using (_lock.EnterScope())
        {
            var should = _ring.ShouldRepeat(_prefs.IncomingSound);
            if (should && _repeat is null)
                _repeat = new Timer(_ => OnRepeat(), null, TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(6));
            else if (!should && _repeat is not null)
            { _repeat.Dispose(); _repeat = null; }
        }
    }

    Timer? _repeat;
    void OnRepeat()
    {
        bool again;
        using (_lock.EnterScope()) again = _ring.ShouldRepeat(_prefs.IncomingSound);
        if (again) RepeatDue?.Invoke();
        else UpdateRepeat();   // stale timer — rebuild the step state
    }

    /// Cloud call for the acceptance board, signed with the id token;
    /// network faults become the app's typed
    /// <see cref="AcceptorsApiException"/>.
    async Task<AcceptorsReply> SendAsync(HttpMethod method, string path, JsonObject? body, CancellationToken ct)
    {
        var brand = await _auth.Sessions.BrandAsync(ct);
        var idToken = await _auth.Sessions.CurrentIdTokenAsync(ct);
        // Without an id token, no request is sent and the caller gets a local 401.
        if (string.IsNullOrWhiteSpace(idToken))
            return new AcceptorsReply(401, "{\"error\":\"not_signed_in\"}");
        Dictionary<string, string> hdr = [];
        if (!string.IsNullOrWhiteSpace(brand.AdminWebBase))
            hdr["Origin"] = brand.AdminWebBase.TrimEnd('/');
        try
        {
            // ApiBase loses its trailing slash because every path starts with "/".
            var r = await _auth.Http.SendAsync(method, brand.ApiBase.TrimEnd('/') + path,
                body is null ? null : System.Text.Encoding.UTF8.GetBytes(body.ToJsonString()),
                body is null ? null : "application/json", idToken, hdr, ct);
            return new AcceptorsReply(r.Status, r.Text);
        }
        catch (Exception e) when (AuthHttp.IsNetwork(e)) { throw new AcceptorsApiException(0, "network"); }
    }

    // Unhooks every event, cancels in-flight reads and stops the timers.
    public void Dispose()
    {
        // Handlers are unhooked first, so no event starts work after cancellation.
        _m.OrdersChanged -= OnOrders;
        _m.AcceptConflictRaised -= OnConflict;
        _shift.Changed -= OnShift;
        Accepting.Changed -= OnAcceptingChanged;
        if (_feed is not null) _feed.MessageReceived -= OnFrame;
        _life.Cancel();
        using (_lock.EnterScope())
        {
            // Set under the lock that StartAsync checks, so no timer is created afterwards.
            _disposed = true;
            _freshen?.Dispose();
            _freshen = null;
            _repeat?.Dispose(); _repeat = null;
        }
        Accepting.Dispose();
        // Disposed last, after everything that used its token has been cancelled and stopped.
        _life.Dispose();
    }
}
