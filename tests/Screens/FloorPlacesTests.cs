/*
 * Checks that FloorPlaces maps each plan element to its table's floor state from the order
 * summaries and an upcoming reservation. It also checks the waiter initials, hold label, badges
 * and description that come with it.
 */
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using WeldeFen.Screens;
using WeldeFen.Strings;
using WeldeFen.Tests.Session;
using Xunit;

namespace WeldeFen.Tests.Screens;

public class FloorPlacesTests
{
    [Fact]
    public async Task The_seeded_plan_shows_each_table_in_its_order_state()
    {
        // The seeded signed-in point supplies the plan and the table codes.
        await using var point = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        var hall = new HallRepository(point.Auth.Storage, point.Auth.Sessions, point.Sync.Signals);
        var plan = (await hall.FetchPlanAsync("loc-main", default))!;
        // A bound element whose table is gone gets no place, like the bar and the kitchen.
        plan = plan with { Elements = [.. plan.Elements, new FloorElement { Id = "el-9", TableId = "T9" }] };
        var now = DateTimeOffset.UtcNow;
        OrderSummary Order(string table, string status = "in_progress") =>
            new() { OrderId = table, LocationId = "loc-main", QrCode = table, Status = status, TotalAmount = 20 };
        OrderSummary[] orders =
        [
            Order("T1") with { WaiterCallActive = true, WaiterName = "Nino Beridze", ItemIds = [new("x", 1, "ready")] },
            Order("T2") with { WaiterCallActive = true, WaiterCallReason = " Bill" },
            Order("T3") with { Hold = new OrderHold(2, now.AddMinutes(-45).ToString("O")) },
            Order("T4", "pending"),
            Order("T5") with { ItemIds = [new("x", 1, "served")] },
        ];
        // Joins the orders with the location's table codes; the empty set is passed as the last
        // argument.
        var tables = TablesLogic.BuildTables(orders, await hall.FetchCodesAsync(default), "loc-main", new HashSet<string>());
        // A reservation starting in 30 minutes, which should give T6 the reserved-soon badge.
        var soon = new Reservation { Id = "r1", CodeId = "T6", Name = "Eka", Start = now.AddMinutes(30).ToString("O") };

        // Only T6 gets a reservation from the lookup, and the prices use "GEL".
        var places = FloorPlaces.Of(plan, tables, t => t.CodeId == "T6" ? soon : null, "GEL", now.ToUnixTimeMilliseconds());

        // Six places: the added element bound to T9 gets none, so T1 to T6 each have one.
        Assert.Equal(6, places.Count);
        var at = plan.Elements.Where(e => places.ContainsKey(e.Id)).ToDictionary(e => e.TableId!, e => places[e.Id]);
        // T1 has a waiter call but a ready item and stays Sent, while T2's call reason " Bill"
        // gives Bill. T4's pending order is a Draft, T5's served item still counts as Sent, and T6
        // has no order and is Free.
        Assert.Equal(
            [TableFloorStatus.Sent, TableFloorStatus.Bill, TableFloorStatus.Hold, TableFloorStatus.Draft, TableFloorStatus.Sent, TableFloorStatus.Free],
            new[] { "T1", "T2", "T3", "T4", "T5", "T6" }.Select(id => at[id].View.Status));
        Assert.Equal([TableFloorBadge.WaitingService], at["T1"].View.Badges);
        Assert.Equal([TableFloorBadge.Served], at["T5"].View.Badges);
        Assert.Equal([TableFloorBadge.ReservedSoon], at["T6"].View.Badges);
        // "NB" comes from "Nino Beridze", and the hold label uses the hold's 2 and the 45 minutes
        // since it started.
        Assert.Equal(("NB", OrdersStrings.CourseWaitBadge(2, 45)), (at["T1"].WaiterInitials, at["T3"].HoldLabel));
        Assert.Contains(WorkStrings.FloorTableReady(1), at["T1"].Description);
        Assert.StartsWith("🔑 Eka ", at["T6"].ReservationBadge);
        Assert.Contains(WorkStrings.PosHallSchemeStartOrder, at["T6"].Description);
    }
}
