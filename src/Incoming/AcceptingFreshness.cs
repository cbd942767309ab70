/*
 * Works out which background refreshes of acceptor snapshots and location settings are due, using
 * times the caller passes in, and remembers only when each refresh was last handed out. Due
 * combines two kinds of refresh. One is a per-location refresh for table orders whose waiter is
 * not known to be accepting, throttled per location. The other is a periodic refresh of every
 * snapshot location. SettingsRereadDue throttles settings re-reads while SettingsDrift reports a
 * mismatch, and ApplyReread copies the re-read guest acceptance fields onto a location. The stamps
 * change under one lock, and the static helpers only read their arguments.
 */
using Garvora.Core.Models;
using Garvora.Orders.Logic;

namespace WeldeFen.Incoming;

/// <summary>Что отсюда нужно освежить в фоне — чистый расчёт без ввода-вывода и таймеров.</summary>
public sealed class AcceptingFreshness
{
    public const long FeedRefreshMs = 60_000;

    private long? _feedAt;

    public const long SettingsRereadMs = 60_000;

    private long? _settingsAt;

    public const long UnknownWaiterRefreshMs = 30_000;

    private readonly Dictionary<string, long> _unknownAt = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Stamping the feed time pushes the next full refresh in Due to FeedRefreshMs after nowMs.
    /// </summary>
    public void MarkAllRead(long nowMs)
    {
        lock (_lock) _feedAt = nowMs;
    }

    public IReadOnlyList<string> Due(IEnumerable<OrderSummary> orders,
        IReadOnlyDictionary<string, AcceptanceVerdict> marks, AcceptingState state, string mySub, long nowMs)
    {
        // Until some snapshot exists there are no keys to map locations to, and no stamp is
        // touched. So, unless MarkAllRead ran, the first call after a snapshot arrives returns
        // every location.
        if (state.ByLocation.Count == 0) return Array.Empty<string>();   // ждём первого замера
        var unknown = UnknownTableWaiterLocations(orders, marks, state, mySub);
        lock (_lock)
        {
            var due = new List<string>();
            // A location is due when it was never stamped or its stamp is at least
            // UnknownWaiterRefreshMs old. For example, stamped at 10_000, it is due again from
            // nowMs 40_000. Returning it restamps it, so it is not repeated within that window.
            foreach (var l in unknown)
                if (!_unknownAt.TryGetValue(l, out long saved) || nowMs - saved >= UnknownWaiterRefreshMs)
                { _unknownAt[l] = nowMs; due.Add(l); }

            // A null feed stamp counts as due, and the full refresh adds every snapshot key.
            if (_feedAt is not { } f || nowMs - f >= FeedRefreshMs)
            { _feedAt = nowMs; due.AddRange(state.ByLocation.Keys); }
            // A location due for both reasons appears once, compared ignoring case.
            return due.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    public bool SettingsRereadDue(IReadOnlyList<string> drift, long nowMs)
    {
        // Without drift no re-read is needed, and the stamp is left alone.
        if (drift.Count == 0) return false;
        lock (_lock)
        {
            // The stamp is set only when returning true, which limits re-reads to one per
            // SettingsRereadMs.
            if (_settingsAt is { } s && nowMs - s < SettingsRereadMs) return false;
            _settingsAt = nowMs;
        }
        return true;
    }

    /// <summary>Места заказов со столика, где официант — не я и в последнем замере среди принимающих не значится.</summary>
    public static IReadOnlyList<string> UnknownTableWaiterLocations(IEnumerable<OrderSummary> orders,
        IReadOnlyDictionary<string, AcceptanceVerdict> marks, AcceptingState state, string mySub)
        => orders
            .Where(o => marks.TryGetValue(o.OrderId, out var v) && v.Applies && v.Channel == "table")
            .Select(o => new { o.LocationId, waiter = IncomingOrders.Blank(o.WaiterSub), WaiterSource = o.AcceptanceFacts?.WaiterSource })
            .Where(x => x.waiter is not null && x.waiter != mySub?.Trim()
                        && string.Equals(x.WaiterSource, "table", StringComparison.OrdinalIgnoreCase)
                        && !state.KnowsAccepting(x.waiter, x.LocationId))
            .Select(x => state.KeyOf(x.LocationId))
            .OfType<string>()
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// True only when the trimmed locationId is the hall location (ignoring case) and the trimmed
    /// sub is in breakSubs by exact match. A null breakSubs gives false.
    /// </summary>
    public static bool OnHallBreak(string hallLocationId, IEnumerable<string> breakSubs, string sub, string locationId)
        => string.Equals(hallLocationId, locationId.Trim(), StringComparison.OrdinalIgnoreCase)
           && breakSubs is not null && breakSubs.Contains(sub.Trim(), StringComparer.Ordinal);

    /// <summary>Назначенные места, кроме тех, где последний замер выключен.</summary>
    public static IReadOnlyList<string> VisibleLocations(IReadOnlyList<string> assigned, AcceptingState state)
        => assigned.Where(lid =>
        {
            // Locations with no snapshot stay visible; only a snapshot with Enabled false hides
            // one.
            string key = state.KeyOf(lid);
            return key is not { } k || state.ByLocation[k].Enabled;
        }).ToList();

    public static IReadOnlyList<string> SettingsDrift(IReadOnlyList<LocationInfo> locations, AcceptingState state)
        => state.ByLocation
            .Where(kv =>
            {
                // Snapshot keys with no matching location in the list are never reported as drift.
                var l = locations.FirstOrDefault(l => string.Equals(l.Id, kv.Key, StringComparison.OrdinalIgnoreCase));
                return l is not null
                       && !(OrderAcceptanceInputs.SettingsFor(locations, l.Id).WaiterApp.Enabled == kv.Value.Enabled);
            })
            .Select(kv => kv.Key).ToList();

    public static LocationInfo ApplyReread(LocationInfo current, IReadOnlyList<LocationInfo> fresh,
        IReadOnlyList<string> drift, AcceptingState state)
    {
        // Outside drift, or without a snapshot, the location is returned unchanged.
        if (!drift.Contains(current.Id, StringComparer.OrdinalIgnoreCase)) return current;
        if (state.KeyOf(current.Id) is not { } k) return current;
        var f = fresh.FirstOrDefault(l => string.Equals(l.Id, current.Id, StringComparison.OrdinalIgnoreCase));
        // The fresh guest acceptance fields are taken only once the re-read WaiterApp setting
        // agrees with the snapshot's Enabled. If it still disagrees, or the location is missing
        // from fresh, current is kept.
        if (f is not null
            && OrderAcceptanceInputs.SettingsFor(fresh, f.Id).WaiterApp.Enabled == state.ByLocation[k].Enabled)
            return current with { GuestOrderAcceptance = f.GuestOrderAcceptance, GuestOrdersBeforeAcceptance = f.GuestOrdersBeforeAcceptance };
        return current;
    }

    /// <summary>
    /// Guards the three stamps shared by Due, MarkAllRead and SettingsRereadDue.
    /// </summary>
    private readonly Lock _lock = new();
}
