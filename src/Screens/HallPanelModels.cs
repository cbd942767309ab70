using System.Globalization;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using WeldeFen.Strings;

namespace WeldeFen.Screens;

/// <summary>Место на плане зала FloorPlan: метка стола и его представление на плане.</summary>
internal sealed record FloorPlace(
    string Description,
    TableFloorView View,
    /// <summary>Бейдж ключа брони поверх плана ("🔑 Гость 19:00").</summary>
    string? ReservationBadge = null,
    /// <summary>Инициалы официанта из meta — аватарка-точка на плитке.</summary>
    string? WaiterInitials = null,
    /// <summary>Подпись таймера удержания стола («занято 12 мин») на плитке удержанного.</summary>
    string? HoldLabel = null);

/// <summary>
/// The plan's places from the tables board, keyed by element id: each element bound to a table of
/// the board gets that table's status, badges, reservation plate, waiter initials and overdue
/// held-course plate. Elements bound to no known table get no place and are drawn free.
/// </summary>
internal static class FloorPlaces
{
    /// <summary>A reservation starting within the hour (or begun) is "soon".</summary>
    private const long SoonMs = 60 * 60_000;

    public static IReadOnlyDictionary<string, FloorPlace> Of(HallPlan plan, IReadOnlyList<TableView> tables,
        Func<TableView, Reservation?> nextReservation, string currency, long nowMs)
    {
        var places = new Dictionary<string, FloorPlace>();
        foreach (var el in plan.Elements.Where(e => e.IsBoundPlace))
        {
            if (tables.FirstOrDefault(t => t.CodeId == el.TableId) is not { } t) continue;
            var reservation = nextReservation(t);
            var start = reservation is null ? null : Coursing.ParseIsoMs(reservation.Start);
            // The same 30-minute overdue mark as the table tiles.
            var hold = CourseHold.TableWait(t.Orders, nowMs, 30);
            var badges = new List<TableFloorBadge>();
            if (t.CallOrder is not null) badges.Add(TableFloorBadge.WaitingService);
            if (start < nowMs + SoonMs) badges.Add(TableFloorBadge.ReservedSoon);
            if (t.Occupied && t.Orders.All(o => o.ItemIds.Count > 0 && o.ItemIds.All(i => i.S == "served"))) badges.Add(TableFloorBadge.Served);
            places[el.Id] = new FloorPlace(
                t.Occupied
                    ? $"{t.Name} · {OrderDisplay.FormatPrice(t.TotalAmount, currency)}" + (t.ReadyCount > 0 ? " · " + WorkStrings.FloorTableReady(t.ReadyCount) : "")
                    : $"{t.Name} · {WorkStrings.PosHallSchemeStartOrder}",
                new TableFloorView(StatusOf(t, hold), badges.ToArray()),
                reservation is null ? null : "🔑 " + (reservation.Name is { Length: > 0 } guest ? guest + " " : "")
                    + (start is { } ms ? DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture) : reservation.Start),
                Initials(t.Orders.Select(o => o.WaiterName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n))),
                hold is { Overdue: true } ? OrdersStrings.CourseWaitBadge(hold.Course, hold.Minutes) : null);
        }
        return places;
    }

    /// <summary>Free; else the bill asked for, a held course waiting, every order still awaiting acceptance, or sent.</summary>
    private static TableFloorStatus StatusOf(TableView t, CourseHoldWait? hold) =>
        !t.Occupied ? TableFloorStatus.Free
        : t.Orders.Any(o => o.WaiterCallActive && o.WaiterCallReason?.Trim().ToLowerInvariant() == "bill") ? TableFloorStatus.Bill
        : hold is not null ? TableFloorStatus.Hold
        : t.Orders.All(o => OrderStatuses.Normalize(o.Status) == "pending") ? TableFloorStatus.Draft
        : TableFloorStatus.Sent;

    private static string? Initials(string? name) => name is null ? null
        : string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));
}

/// <summary>The hall panel's reservations tab: which reservations it lists and what each status offers.</summary>
internal static class HallReservations
{
    /// <summary>
    /// The reservations of earlier days and of today (by local date), each in start order; later
    /// days and unreadable starts are not listed.
    /// </summary>
    public static (List<Reservation> Past, List<Reservation> Today) Split(IEnumerable<Reservation> all, DateTime today)
    {
        var dated = all.Select(r => (R: r, At: Coursing.ParseIsoMs(r.Start))).Where(x => x.At is not null).OrderBy(x => x.At)
            .Select(x => (x.R, Day: DateTimeOffset.FromUnixTimeMilliseconds(x.At!.Value).ToLocalTime().Date)).ToList();
        return (dated.Where(x => x.Day < today.Date).Select(x => x.R).ToList(), dated.Where(x => x.Day == today.Date).Select(x => x.R).ToList());
    }

    /// <summary>The statuses a reservation can be moved to from its status, with their action labels.</summary>
    public static IReadOnlyList<(string Status, string Label)> Actions(string status) => status.Trim().ToLowerInvariant() switch
    {
        "pending" => [("confirmed", WorkStrings.PosHallRsvActionConfirm), ("cancelled", WorkStrings.PosHallRsvActionCancel)],
        "confirmed" => [("seated", WorkStrings.PosHallRsvActionSeat), ("no_show", WorkStrings.PosHallRsvActionNoShow),
            ("cancelled", WorkStrings.PosHallRsvActionCancel)],
        "seated" or "arrived" => [("completed", WorkStrings.PosHallRsvActionComplete)],
        _ => [],
    };

    public static string StatusLabel(string status) => status.Trim().ToLowerInvariant() switch
    {
        "confirmed" => WorkStrings.PosHallRsvStatusConfirmed,
        "seated" or "arrived" => WorkStrings.PosHallRsvStatusSeated,
        "completed" => WorkStrings.PosHallRsvStatusCompleted,
        "cancelled" or "canceled" => WorkStrings.PosHallRsvStatusCancelled,
        "no_show" => WorkStrings.PosHallRsvStatusNoShow,
        _ => WorkStrings.PosHallRsvStatusPending,
    };
}
