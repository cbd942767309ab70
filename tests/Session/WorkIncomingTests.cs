using Garvora.Orders.Shift;
using Xunit;

namespace WeldeFen.Tests.Session;

public class WorkIncomingTests
{
    [Fact]
    public async Task A_waiter_accepts_one_guest_order_and_rejects_another()
    {
        await using var point = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        var first = await point.PlaceAsync("placed");
        var second = await point.PlaceAsync("placed", table: "T2");
        await point.Monitor.StartAsync("en");
        using var incoming = point.Incoming();
        await incoming.StartAsync();

        var rows = incoming.Rows();
        Assert.Equal(new[] { first, second }.Order(), rows.Select(r => r.OrderId).Order());
        Assert.All(rows, r => Assert.False(r.CanReject)); // a waiter without the void right

        await incoming.AcceptAsync(rows.Single(r => r.OrderId == first).Order);
        await incoming.RejectAsync(rows.Single(r => r.OrderId == second).Order, "Kitchen closed");

        Assert.Empty(incoming.Rows());
        var accepted = await point.FileAsync(first);
        Assert.Equal(("new", "staff-giorgi"), (accepted.Status, accepted.Waiter?.Sub));
        var rejected = await point.FileAsync(second);
        Assert.Equal(("cancelled", "Kitchen closed", "rejected"), (rejected.Status, rejected.CancelReason, rejected.Items[0].WorkflowStatus));
        Assert.False(incoming.IsPending(first));
    }

    [Fact]
    public async Task An_accept_that_lost_names_the_winner_and_a_break_stops_the_ring()
    {
        await using var point = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        var id = await point.PlaceAsync("placed");
        await point.Monitor.StartAsync("en");
        using var incoming = point.Incoming();
        await incoming.StartAsync();
        await incoming.SetAcceptingAsync(true);
        Assert.True(point.Monitor.Orders.Acceptance[id].Rings);

        var stale = incoming.Rows().Single().Order;
        await point.AcceptAsAsync(id, "staff-ana", "Ana");
        await incoming.AcceptAsync(stale);
        Assert.Equal("Ana", incoming.Conflicts[id].Name);
        Assert.Equal("staff-ana", (await point.FileAsync(id)).AcceptedBy?.Sub);

        var next = await point.PlaceAsync("placed", table: "T3");
        await point.Monitor.RefreshAsync();
        await point.Shift.RefreshAsync();
        await point.Shift.RequestClockAsync(ClockAction.Clock_in);
        await point.Shift.RequestClockAsync(ClockAction.Start_break);
        Assert.IsType<ShiftStatus.OnBreak>(point.Shift.Ui.Status);
        var verdict = point.Monitor.Orders.Acceptance[next];
        Assert.Equal((true, false, "on_break"), (verdict.CanAccept, verdict.Rings, verdict.Reason));
    }
}
