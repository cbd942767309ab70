/*
 * Checks the static IncomingOrders helpers against the English strings: Rows and Ringing pick
 * orders from their acceptance verdicts, TimerText, Place, AcceptedByText and OffReasonText build
 * display text, and AssignedLocations and TargetLocations choose locations from staff scope and a
 * filter.
 */
using Garvora.Core.Models;
using Garvora.Orders.Logic;
using WeldeFen.Incoming;
using Xunit;

namespace WeldeFen.Tests.Incoming;

public class IncomingOrdersTests
{
    static readonly IncomingOrdersStrings S = IncomingOrdersStrings.En;

    static AcceptanceVerdict Verdict(string channel, bool canAccept = true, bool rings = true,
        string? reason = null, string? ringAt = null) =>
        new(Applies: true, Sees: true, CanAccept: canAccept, CanReject: true, Rings: rings, Channel: channel, reason, ringAt);

    static IncomingRow Row(OrderSummary o, string channel) => new(o, channel, null, null, true, true);

    [Fact]
    public void Rows_keep_acceptable_orders_oldest_first_and_count_down_to_the_table_ring()
    {
        var orders = new[]
        {
            new OrderSummary { OrderId = "late", OrderNumber = 2, CreatedAt = "2026-01-01T10:05:00Z" },
            new OrderSummary { OrderId = "early", OrderNumber = 3, AcceptanceFacts = new("2026-01-01T10:00:00Z", "table") },
            new OrderSummary { OrderId = "refused", OrderNumber = 1, CreatedAt = "2026-01-01T09:00:00Z" },
            new OrderSummary { OrderId = "unmarked", OrderNumber = 4 },
        };
        var marks = new Dictionary<string, AcceptanceVerdict>
        {
            ["late"] = Verdict("pickup"),
            ["early"] = Verdict("table", reason: "waiting_table_waiter", ringAt: "2026-01-01T10:02:00Z"),
            ["refused"] = Verdict("site", canAccept: false),
        };

        // refused cannot be accepted and unmarked has no verdict, so two rows remain; early comes
        // first because its acceptance time 10:00 is older than late's CreatedAt 10:05.
        var rows = IncomingOrders.Rows(orders, marks);

        Assert.Equal(["early", "late"], rows.Select(r => r.OrderId));
        var early = rows[0];
        // WaitsUntilMs is the verdict's ringAt as epoch milliseconds.
        Assert.Equal(DateTimeOffset.Parse("2026-01-01T10:02:00Z").ToUnixTimeMilliseconds(), early.WaitsUntilMs);
        // 60,000 ms before ringAt the table-waiter text reads 1:00.
        Assert.Equal(S.WaitingTableWaiter.Replace("{time}", "1:00"),
            IncomingOrders.TimerText(early, early.WaitsUntilMs!.Value - 60_000, S));
        // 3,907,999 ms after placement is 1 h 5 min 7.999 s, shown as 1:05:07, so seconds are
        // truncated and hours appear past sixty minutes.
        Assert.Equal(S.WaitingFor.Replace("{time}", "1:05:07"),
            IncomingOrders.TimerText(rows[1], rows[1].PlacedAtMs!.Value + 3_907_999, S));
        // Ringing keeps the input order, late before early, and leaves out refused although its
        // verdict rings.
        Assert.Equal(["late", "early"], IncomingOrders.Ringing(orders, marks));
    }

    [Fact]
    public void Place_names_the_channel_and_its_detail_once()
    {
        var table = new OrderSummary { QrCodeName = " Table 4 ", TabName = "Tab" };
        // Channel label and the trimmed QR code name are joined with " · "; the tab name is not
        // shown here.
        Assert.Equal(S.ChannelTable + " · Table 4", IncomingOrders.Place(Row(table, "table"), S));
        // A detail equal to the channel label, ignoring case, is not repeated.
        Assert.Equal(S.ChannelTable, IncomingOrders.Place(Row(new OrderSummary { QrCodeName = S.ChannelTable.ToUpperInvariant() }, "table"), S));
        // The aggregator source " WOLT " is shown as "Wolt".
        Assert.Equal(S.ChannelAggregator + " · Wolt", IncomingOrders.Place(Row(new OrderSummary { Source = " WOLT " }, "aggregator"), S));
        // An unrecognised channel such as telegram uses the generic label with the customer name.
        Assert.Equal(S.ChannelOther + " · Ann", IncomingOrders.Place(Row(new OrderSummary { CustomerName = "Ann" }, "telegram"), S));
    }

    [Fact]
    public void Accepted_by_and_off_reasons_read_as_the_waiter_sees_them()
    {
        // The name is trimmed; a blank name uses the no-name text.
        Assert.Equal(S.AcceptedByOther.Replace("{name}", "Ann"), IncomingOrders.AcceptedByText(new AcceptedBy("s1", " Ann ", "waiter"), S));
        Assert.Equal(S.AcceptedByOtherNoName, IncomingOrders.AcceptedByText(new AcceptedBy("s1", " ", "waiter"), S));
        // Off reasons are trimmed before lookup, and manual gives no text.
        Assert.Equal(S.OffNotAssigned, IncomingOrders.OffReasonText(" out_of_scope ", S));
        Assert.Null(IncomingOrders.OffReasonText("manual", S));
        // The {time} placeholder stays in the localized text for TimerText to fill.
        Assert.Equal("Ждёт официанта стола · {time}", IncomingOrdersStrings.ForLocale("ru-RU").WaitingTableWaiter);
    }

    [Fact]
    public void Assigned_and_target_locations_follow_staff_scope_and_filter()
    {
        var locations = new[]
        {
            new LocationInfo { Id = "a", WaiterApp = new(true) },
            new LocationInfo { Id = "b", WaiterApp = new(true, ["someone-else"]) },
            new LocationInfo { Id = "c", WaiterApp = new(true) },
        };
        var waiter = new AcceptanceStaff { Sub = "me", HasOrders = true, Locations = ["A", "b"] };

        // "A" matches "a" ignoring case; b is dropped because its waiter app lists only
        // someone-else; c is outside the waiter's locations.
        Assert.Equal(["a"], IncomingOrders.AssignedLocations(locations, waiter));
        // An owner gets every location, and null staff gets none.
        Assert.Equal(["a", "b", "c"], IncomingOrders.AssignedLocations(locations, new AcceptanceStaff { Sub = "o", Owner = true }));
        Assert.Empty(IncomingOrders.AssignedLocations(locations, null));
        // A filter matching a location, ignoring case, narrows to it; a filter matching nothing
        // keeps all.
        Assert.Equal(["a"], IncomingOrders.TargetLocations(["a", "c"], "A"));
        Assert.Equal(["a", "c"], IncomingOrders.TargetLocations(["a", "c"], "zzz"));
    }
}
