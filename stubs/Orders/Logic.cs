// Stand-in for Garvora.Orders.Logic: the pure order rules the screens and sessions rely on
// (acceptance, courses, display, transfers, waiter calls). Working replacement.
using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using OrderState = Garvora.Orders.State.OrderAcceptance;

namespace Garvora.Orders.Logic;

/// <summary>The staff member the acceptance rules judge for.</summary>
public sealed class AcceptanceStaff
{
    public string Sub { get; set; } = "";
    public string? Name { get; set; }
    public string App { get; set; } = "waiter";
    public bool Owner { get; set; }
    public string? PositionId { get; set; }
    /// <summary>Locations the staff member works at; empty means every location.</summary>
    public string[] Locations { get; set; } = [];
    public bool HasOrders { get; set; }
    public bool CanCancel { get; set; }
    public bool OnBreak { get; set; }
    public bool AcceptingNow { get; set; }
}

/// <summary>Who accepted an order.</summary>
public sealed record AcceptedBy(string Sub, string? Name, string App);

/// <summary>What the acceptance rules say about one order for this staff member.</summary>
public sealed record AcceptanceVerdict(
    bool Applies,
    bool Sees,
    bool CanAccept,
    bool CanReject,
    bool Rings,
    string Channel,
    string? Reason = null,
    string? RingAt = null);

/// <summary>The acceptance settings of one location.</summary>
public sealed record AcceptanceSettings(string LocationId, WaiterAppSettings WaiterApp, string Mode, bool OrdersBeforeAcceptance);

public static class OrderAcceptanceInputs
{
    /// <summary>The settings of a location; an unknown location has the waiter app off.</summary>
    public static AcceptanceSettings SettingsFor(IReadOnlyList<LocationInfo> locations, string locationId)
    {
        var l = locations.FirstOrDefault(x => string.Equals(x.Id, locationId, StringComparison.OrdinalIgnoreCase));
        return new AcceptanceSettings(locationId,
            l?.WaiterApp ?? new WaiterAppSettings(false),
            string.IsNullOrWhiteSpace(l?.GuestOrderAcceptance) ? "waiter" : l!.GuestOrderAcceptance!.Trim().ToLowerInvariant(),
            l?.GuestOrdersBeforeAcceptance ?? false);
    }
}

public static class OrderAcceptanceRule
{
    private static readonly HashSet<string> Aggregators = new(StringComparer.Ordinal) { "glovo", "wolt", "yandexeda", "deliveroo" };

    /// <summary>An order from a delivery platform (by its source).</summary>
    public static bool IsAggregator(string? source) => source is not null && Aggregators.Contains(source.Trim().ToLowerInvariant());

    /// <summary>
    /// Whether the staff member takes the location's orders: the owner always; otherwise one with
    /// orders access, working at the location, and on the waiter app's staff list when it has one.
    /// </summary>
    public static (bool assigned, string? reason) Assigned(AcceptanceSettings settings, AcceptanceStaff me, string locationId)
    {
        if (me.Owner) return (true, null);
        if (!me.HasOrders) return (false, "no_orders_access");
        if (me.Locations.Length > 0 && !me.Locations.Contains(locationId, StringComparer.OrdinalIgnoreCase))
            return (false, "out_of_scope");
        if (settings.WaiterApp.Staff is { Count: > 0 } staff && !staff.Contains(me.Sub, StringComparer.Ordinal))
            return (false, "not_assigned");
        return (true, null);
    }

    /// <summary>An ISO time with an offset; null for a blank value or one without an offset.</summary>
    public static DateTimeOffset? ParseTime(string? iso)
    {
        if (string.IsNullOrWhiteSpace(iso)) return null;
        var s = iso.Trim();
        bool hasOffset = s.EndsWith('Z') || s.EndsWith('z')
            || (s.Length > 6 && (s[^6] == '+' || s[^6] == '-') && s[^3] == ':');
        return hasOffset && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;
    }
}

/// <summary>
/// Who takes part in accepting guest orders, as WorkIncoming sets it: the staff member, whether a
/// staff member is on a break, the colleague accepting at a location (null if none) and whether I
/// accept at a location.
/// </summary>
public sealed class OrderAcceptancePolicy(AcceptanceStaff me, Func<string, bool> onBreak,
    Func<string, string, AcceptanceStaff?> colleague, Func<string, bool> acceptingAt)
{
    /// <summary>How long a table's own waiter has before the others are rung.</summary>
    public static readonly TimeSpan TableWaiterGrace = TimeSpan.FromMinutes(2);

    public AcceptanceStaff Me { get; } = me;

    /// <summary>
    /// The verdict on one order waiting for acceptance, or null when it waits for none. The
    /// location's mode decides who answers: "auto" nobody (the point accepts), "waiter" every
    /// waiter of the location, "table_waiter" the table's own waiter first; a table waiter who is
    /// not accepting or on a break leaves the order to everyone. Whoever may take the location's
    /// orders sees it and may accept; rejecting needs the right to void; the phone rings for those
    /// accepting now and not on a break.
    /// </summary>
    public AcceptanceVerdict? Judge(OrderSummary o, IReadOnlyList<LocationInfo> locations, long nowMs)
    {
        bool aggregator = OrderAcceptanceRule.IsAggregator(o.Source);
        if (!(o.Status == "placed" || aggregator && o.Status == "new" && o.AcceptedBy is null)) return null;
        var settings = OrderAcceptanceInputs.SettingsFor(locations, o.LocationId);
        var source = o.Source?.Trim().ToLowerInvariant();
        var channel = aggregator ? "aggregator"
            : source is "site" or "kiosk" or "phone" ? source
            : o.OrderType is "pickup" or "delivery" ? o.OrderType
            : "table";
        bool applies = settings.WaiterApp.Enabled && settings.Mode != "auto";
        var (assigned, notAssigned) = OrderAcceptanceRule.Assigned(settings, Me, o.LocationId);
        if (!applies || !assigned)
            return new AcceptanceVerdict(applies, false, false, false, false, channel, applies ? notAssigned : "not_applicable");

        string? reason = null, ringAt = null;
        var tableWaiter = o.AcceptanceFacts?.WaiterSource == "table" ? o.WaiterSub?.Trim() : null;
        if (settings.Mode == "table_waiter" && channel == "table" && !string.IsNullOrEmpty(tableWaiter) && tableWaiter != Me.Sub)
        {
            var placed = OrderAcceptanceRule.ParseTime(o.AcceptanceFacts?.PlacedAt ?? o.CreatedAt)?.ToUnixTimeMilliseconds() ?? nowMs;
            var until = placed + (long)TableWaiterGrace.TotalMilliseconds;
            if (colleague(tableWaiter, o.LocationId) is { OnBreak: false } && nowMs < until)
            {
                reason = "waiting_table_waiter";
                ringAt = DateTimeOffset.FromUnixTimeMilliseconds(until).ToString("O");
            }
        }
        bool myBreak = onBreak(Me.Sub);
        if (myBreak) reason ??= "on_break";
        bool rings = reason is null && acceptingAt(o.LocationId);
        return new AcceptanceVerdict(true, true, true, Me.Owner || Me.CanCancel, rings, channel, reason ?? (rings ? null : "not_accepting"), ringAt);
    }
}

/// <summary>How long a held course has waited, for the course-hold clock.</summary>
public sealed record CourseHoldWait(int Course, int Minutes, bool Overdue);

/// <summary>One course of an order's lines, and which of them wait to be fired.</summary>
public sealed record CourseGroup(int Course, IReadOnlyList<OrderItem> Items, IReadOnlyList<string> HeldLineIds);

public static class CourseHold
{
    /// <summary>
    /// The first held course and since when it waits: the time the course before it was all
    /// ready (or the order was opened, when none comes before); null while that course cooks.
    /// </summary>
    public static OrderHold? HoldOf(IReadOnlyList<OrderItem> items, string? openedAt)
    {
        var held = items.Where(Coursing.IsHeldLine).Select(Coursing.EffectiveCourse).DefaultIfEmpty(0).Min();
        if (held == 0) return null;
        var before = items.Where(i => Coursing.EffectiveCourse(i) < held
            && OrderState.EffectiveWorkflowStatus(i) is not ("cancelled" or "rejected")).ToList();
        if (before.Any(i => OrderState.EffectiveWorkflowStatus(i) is not ("ready" or "served"))) return new(held, null);
        return new(held, before.Count == 0 ? openedAt : before.Select(i => i.ReadyAt).Max(StringComparer.Ordinal) ?? openedAt);
    }

    public static int? HeldCourseWaitMin(IReadOnlyList<OrderItem> items, int course, long nowMs) =>
        HoldOf(items, null) is { Since: { } since } h && h.Course == course ? Minutes(since, nowMs) : null;

    public static bool IsPrepAheadLine(OrderItem item) => Coursing.IsHeldLine(item) && item.PrepAhead;

    /// <summary>The order's held-course wait; overdue from the given minutes on.</summary>
    public static CourseHoldWait? Wait(OrderSummary order, long nowMs, int overdueMin) =>
        order.Hold is { Since: { } since } h && Minutes(since, nowMs) is { } m ? new(h.Course, m, m >= overdueMin) : null;

    /// <summary>The longest held-course wait among a table's orders.</summary>
    public static CourseHoldWait? TableWait(IReadOnlyList<OrderSummary> orders, long nowMs, int overdueMin) =>
        orders.Select(o => Wait(o, nowMs, overdueMin)).OfType<CourseHoldWait>().MaxBy(w => w.Minutes);

    private static int? Minutes(string since, long nowMs) =>
        Coursing.ParseIsoMs(since) is { } at ? (int)Math.Max(0, (nowMs - at) / 60_000) : null;
}

/// <summary>Courses, their firing and the times the kitchen is asked for.</summary>
public static class Coursing
{
    public enum ScheduleCheck { Valid, TooSoon, TooFar }

    public static int EffectiveCourse(OrderItem item) => Math.Max(1, item.Course ?? 1);

    /// <summary>A line waiting for its course to be fired (not yet sent on).</summary>
    public static bool IsHeldLine(OrderItem item) => item.Held && OrderState.EffectiveWorkflowStatus(item) == "new";

    /// <summary>Lines by course; none when the order has one course and nothing held.</summary>
    public static IReadOnlyList<CourseGroup> CourseGroups(IReadOnlyList<OrderItem> items)
    {
        if (items.All(i => EffectiveCourse(i) == 1 && !IsHeldLine(i))) return [];
        return items.GroupBy(EffectiveCourse).OrderBy(g => g.Key)
            .Select(g => new CourseGroup(g.Key, g.ToList(), g.Where(IsHeldLine).Select(i => i.LineId).ToList()))
            .ToList();
    }

    /// <summary>Ready lines by guest; one group numbered -1 (no header) when no line names a guest.</summary>
    public static IReadOnlyList<(int Guest, IReadOnlyList<OrderItem> Lines)> GroupReadyByGuest(IReadOnlyList<OrderItem> items) =>
        items.All(i => i.GuestNo <= 0)
            ? [(-1, items)]
            : items.GroupBy(i => Math.Max(0, i.GuestNo)).OrderBy(g => g.Key).Select(g => (g.Key, (IReadOnlyList<OrderItem>)g.ToList())).ToList();

    /// <summary>The order's waiter, a manager, or anyone on an order without a waiter may fire.</summary>
    public static bool CanFireCourse(string? waiterSub, string? mySub, bool isManager) =>
        isManager || string.IsNullOrEmpty(waiterSub) || waiterSub == mySub;

    /// <summary>Something is in the kitchen's hands: sent and not yet ready.</summary>
    public static bool CanRepeatToKitchen(IReadOnlyList<OrderItem> items) =>
        items.Any(i => OrderState.EffectiveWorkflowStatus(i) is "accepted" or "preparing");

    public static IReadOnlyDictionary<int, string> KitchenFireAtOf(IReadOnlyDictionary<string, string>? fireAt) =>
        (fireAt ?? new Dictionary<string, string>()).Where(kv => int.TryParse(kv.Key, out _))
            .ToDictionary(kv => int.Parse(kv.Key, CultureInfo.InvariantCulture), kv => kv.Value);

    public static string? KitchenFireAtFor(IReadOnlyDictionary<int, string> fires, int course) => fires.GetValueOrDefault(course);

    public static KitchenReprint? KitchenReprintOf(KitchenReprint? reprint) => reprint is { N: > 0 } ? reprint : null;

    public static string? TableScheduledFor(OrderFile? order) => order?.TableScheduledAt;

    public static long? ParseIsoMs(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t.ToUnixTimeMilliseconds() : null;

    /// <summary>Local "HH:mm", with the date in front when it is not today.</summary>
    public static string ScheduleClock(long t, long nowMs)
    {
        var at = DateTimeOffset.FromUnixTimeMilliseconds(t).ToLocalTime();
        var today = DateTimeOffset.FromUnixTimeMilliseconds(nowMs).ToLocalTime().Date;
        return at.ToString(at.Date == today ? "HH:mm" : "dd.MM HH:mm", CultureInfo.InvariantCulture);
    }

    public static IReadOnlyList<(int Minutes, long At)> ScheduleQuickPicks(long nowMs) =>
        [.. new[] { 10, 15, 20, 30, 45, 60 }.Select(m => (m, nowMs + m * 60_000L))];

    public static (int, int)? ParseHhMm(string? text)
    {
        var p = (text ?? "").Trim().Split(':', '.');
        return p.Length == 2 && int.TryParse(p[0], out var h) && int.TryParse(p[1], out var m) && h is >= 0 and < 24 && m is >= 0 and < 60
            ? (h, m) : null;
    }

    /// <summary>Today's h:m in the zone (local when null); a past time rolls to tomorrow or gives null.</summary>
    public static long? NextWallTime(int h, int m, long nowMs, TimeZoneInfo? zone, bool rollToTomorrow)
    {
        zone ??= TimeZoneInfo.Local;
        var now = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(nowMs), zone);
        var local = new DateTime(now.Year, now.Month, now.Day, h, m, 0, DateTimeKind.Unspecified);
        var at = new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUnixTimeMilliseconds();
        if (at > nowMs) return at;
        return rollToTomorrow ? at + 86_400_000L : null;
    }

    /// <summary>A time at least a minute ahead and within a day.</summary>
    public static ScheduleCheck CheckSchedule(long at, long nowMs) =>
        at < nowMs + 60_000 ? ScheduleCheck.TooSoon : at > nowMs + 86_400_000L ? ScheduleCheck.TooFar : ScheduleCheck.Valid;
}

/// <summary>How a waiter may cancel a line: at once, after a confirmation, or not here.</summary>
public enum ItemCancelMode { Plain, Confirm, Direct }

public static class LivePolling
{
    /// <summary>"synced N s/min ago" from the last good read; null before the first one.</summary>
    public static string? SyncAgeLabel(long nowMs, long? syncedAtMs, OrdersText strings)
    {
        if (syncedAtMs is not { } at) return null;
        var s = Math.Max(0, (nowMs - at) / 1000);
        return s < 60 ? strings.Fill("SyncedSecondsAgo", s) : strings.Fill("SyncedMinutesAgo", s / 60);
    }
}

/// <summary>The orders texts, through the app's string table.</summary>
public sealed class OrdersText(Func<string, string> get)
{
    public string Get(string key) => get(key);

    /// <summary>The key's text with {n} filled.</summary>
    public string Fill(string key, object n) => get(key).Replace("{n}", Convert.ToString(n, CultureInfo.CurrentCulture));
}

public static class OrderStatuses
{
    /// <summary>Statuses after which an order needs nobody.</summary>
    public static IReadOnlySet<string> Closed { get; } = new HashSet<string> { "paid", "completed", "cancelled", "rejected", "merged", "delivered" };

    /// <summary>The status chips, in order.</summary>
    public static IReadOnlyList<string> FilterOrder { get; } =
        ["pending", "new", "in_progress", "ready", "awaiting_pickup", "delivering", "completed", "paid", "cancelled"];

    /// <summary>One name per chip: line-level and guest-side names map onto order statuses.</summary>
    public static string Normalize(string status) => status.Trim().ToLowerInvariant() switch
    {
        "placed" => "pending",
        "accepted" or "preparing" or "cooking" or "served" => "in_progress",
        "rejected" => "cancelled",
        var s => s,
    };
}

public static class OrderDisplay
{
    public static string FormatPrice(double amount, string? currency) => Bill.BillMoney.Format(amount, currency ?? "GEL");

    /// <summary>"5 min", "1 h 05 min" since the time; empty without one.</summary>
    public static string FormatElapsed(long nowMs, string? since)
    {
        if (Coursing.ParseIsoMs(since) is not { } at) return "";
        var min = Math.Max(0, (nowMs - at) / 60_000);
        return min < 60 ? $"{min} min" : $"{min / 60} h {min % 60:00} min";
    }

    /// <summary>A guest looking at the menu at a table: an empty order opened within the hour.</summary>
    public static bool IsBrowsingSession(long nowMs, OrderSummary o) =>
        (o.ItemsCount ?? o.ItemIds.Count) == 0 && o.Status is "new" or "placed"
        && Coursing.ParseIsoMs(o.SessionStart ?? o.UpdatedAt) is { } at && nowMs - at < 3_600_000;

    /// <summary>An empty order left behind for more than an hour.</summary>
    public static bool IsStaleEmpty(long nowMs, OrderSummary o) =>
        (o.ItemsCount ?? o.ItemIds.Count) == 0 && !IsBrowsingSession(nowMs, o);

    /// <summary>An active call, unanswered for less than an hour.</summary>
    public static bool IsWaiterCallValid(long nowMs, OrderSummary o) =>
        o.WaiterCallActive && !o.WaiterCallAcknowledged
        && (Coursing.ParseIsoMs(o.WaiterCallAt) is not { } at || nowMs - at < 3_600_000);

    public static uint StatusColor(string? status) => OrderStatuses.Normalize(status ?? "new") switch
    {
        "new" => 0xFF3B82F6u,
        "pending" => 0xFFF59E0Bu,
        "in_progress" => 0xFFF97316u,
        "ready" => 0xFFEAB308u,
        "awaiting_pickup" or "delivering" => 0xFF8B5CF6u,
        "completed" or "delivered" => 0xFF22C55Eu,
        "paid" => 0xFF059669u,
        "cancelled" => 0xFFEF4444u,
        _ => 0xFF6B7280u,
    };

    public static string StatusLabel(OrdersText strings, string status, string? orderType = null) =>
        OrderStatuses.Normalize(status) switch
        {
            "new" => strings.Get("StatusNew"),
            "pending" => strings.Get("StatusPending"),
            "in_progress" => strings.Get("StatusInProgress"),
            "ready" => strings.Get("StatusReady"),
            "awaiting_pickup" => strings.Get(orderType == "delivery" ? "StatusAwaitingCourier" : "StatusAwaitingPickup"),
            "awaiting_guest" => strings.Get("StatusAwaitingGuest"),
            "delivering" => strings.Get("StatusDelivering"),
            "delivered" => strings.Get("StatusDelivered"),
            "completed" => strings.Get("StatusCompleted"),
            "paid" => strings.Get("StatusPaid"),
            "cancelled" => strings.Get("StatusCancelled"),
            "merged" => strings.Get("StatusMerged"),
            var s => s,
        };
}

public static class QtyFormat
{
    public static string FormatQty(double qty) => qty.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>"0.35 kg" for a weighed line, "2" otherwise.</summary>
    public static string FormatLineQty(double quantity, bool soldByWeight) =>
        soldByWeight ? FormatQty(quantity) + " kg" : FormatQty(quantity);

    /// <summary>"0.35 kg" for a weighed line, "2×" otherwise.</summary>
    public static string FormatLineQtySuffixed(double quantity, bool soldByWeight) =>
        soldByWeight ? FormatQty(quantity) + " kg" : FormatQty(quantity) + "×";
}

/// <summary>Why an order can't move to a table (its text key is "Bill" + BlockKey).</summary>
public enum TransferBlock { Aggregator, NoTable, OtherLocation, Paid, SameTable, Terminal }

/// <summary>A table an order could move to; a busy one has an open order already.</summary>
public sealed record TransferCandidate(string CodeId, string Name, bool Busy);

public static class TransferLogic
{
    public static string BlockKey(TransferBlock blocked) => "Block" + blocked;

    /// <summary>The location's other tables, free ones first.</summary>
    public static IReadOnlyList<TransferCandidate> Candidates(OrderSummary order, IReadOnlyList<TableCode> tableCodes,
        IReadOnlyList<OrderSummary> orders) =>
        tableCodes.Where(t => t.LocationId == order.LocationId && t.Id != order.QrCode)
            .Select(t => new TransferCandidate(t.Id, t.Name,
                orders.Any(o => o.QrCode == t.Id && o.OrderId != order.OrderId && !OrderStatuses.Closed.Contains(o.Status))))
            .OrderBy(c => c.Busy)
            .ToList();
}

public static class WaiterCalls
{
    public static string ReasonLabel(string? reason, OrdersText strings) => reason?.Trim().ToLowerInvariant() switch
    {
        "bill" => strings.Get("CallReasonBill"),
        "water" => strings.Get("CallReasonWater"),
        "menu" or "menu_help" => strings.Get("CallReasonMenuHelp"),
        null or "" => strings.Get("WaiterCalling"),
        _ => strings.Get("CallReasonOther"),
    };

    /// <summary>When the guest called: the call's time, else the order's last change.</summary>
    public static long? SinceMs(OrderSummary callOrder, OrderWaiterCall? call) =>
        Coursing.ParseIsoMs(call?.At ?? callOrder.WaiterCallAt ?? callOrder.UpdatedAt);
}
