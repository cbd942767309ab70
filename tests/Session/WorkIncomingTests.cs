/*
 * Checks the incoming orders view end to end on a signed-in point. Accepting moves a guest order
 * to "new" with this waiter, and rejecting cancels it with the reason. An accept lost to another
 * waiter names the winner without a failed journal command. Going on break stops the ring while
 * accepting stays allowed.
 */
using Garvora.Orders.Shift;
using Garvora.Sync;
using Xunit;

namespace WeldeFen.Tests.Session;

public class WorkIncomingTests
{
    [Fact]
    public async Task A_waiter_accepts_the_seeded_guest_order_and_rejects_another()
    {
        await using var point = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        // Together with the seeded guest order at T2 and the seeded platform order this makes
        // three rows.
        var second = await point.PlaceAsync("placed", table: "T4");
        await point.Monitor.StartAsync("en");
        using var incoming = point.Incoming();
        await incoming.StartAsync();

        var rows = incoming.Rows();
        // the seed's guest order at table 2 and its Wolt order wait beside the one placed here
        var first = rows.Single(r => r.Order.QrCode == "T2").OrderId;
        Assert.Equal(3, rows.Count);
        Assert.Single(rows, r => r.Order.Source == "wolt");
        // The reject right is missing, yet RejectAsync below still goes through.
        Assert.All(rows, r => Assert.False(r.CanReject)); // a waiter without the void right

        await incoming.AcceptAsync(rows.Single(r => r.OrderId == first).Order);
        await incoming.RejectAsync(rows.Single(r => r.OrderId == second).Order, "Kitchen closed");

        Assert.DoesNotContain(incoming.Rows(), r => r.OrderId == first || r.OrderId == second);
        var accepted = await point.FileAsync(first);
        Assert.Equal(("new", "staff-giorgi"), (accepted.Status, accepted.Waiter?.Sub));
        var rejected = await point.FileAsync(second);
        // A rejection cancels the order with its reason and marks its items "rejected".
        Assert.Equal(("cancelled", "Kitchen closed", "rejected"), (rejected.Status, rejected.CancelReason, rejected.Items[0].WorkflowStatus));
        Assert.False(incoming.IsPending(first));
    }

    [Fact]
    public async Task An_accept_that_lost_names_the_winner_and_a_break_stops_the_ring()
    {
        await using var point = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        await point.Monitor.StartAsync("en");
        using var incoming = point.Incoming();
        await incoming.StartAsync();
        // Accepting is switched on so that the waiting order rings.
        await incoming.SetAcceptingAsync(true);
        var stale = incoming.Rows().Single(r => r.Order.QrCode == "T2").Order;
        var id = stale.OrderId;
        Assert.True(point.Monitor.Orders.Acceptance[id].Rings);

        await point.AcceptAsAsync(id, "staff-ana", "Ana");
        await incoming.AcceptAsync(stale);
        Assert.Equal("Ana", incoming.Conflicts[id].Name);
        Assert.Contains(incoming.Rows(), r => r.OrderId == id); // the row shows who won until the next load
        // A lost accept is recorded as a conflict, not as a failed command in the journal.
        Assert.DoesNotContain(await point.Sync.Journal!.SnapshotAsync(), r => r.State == CommandState.Failed);
        Assert.Equal("staff-ana", (await point.FileAsync(id)).AcceptedBy?.Sub);

        var next = await point.PlaceAsync("placed", table: "T3");
        await point.Monitor.RefreshAsync();
        // After a refresh the accepted order leaves the list.
        Assert.DoesNotContain(incoming.Rows(), r => r.OrderId == id);
        await point.Shift.RefreshAsync();
        await point.Shift.RequestClockAsync(ClockAction.Clock_in);
        await point.Shift.RequestClockAsync(ClockAction.Start_break);
        Assert.IsType<ShiftStatus.OnBreak>(point.Shift.Ui.Status);
        var verdict = point.Monitor.Orders.Acceptance[next];
        // On break the new order can still be accepted but does not ring, with "on_break" as the
        // reason.
        Assert.Equal((true, false, "on_break"), (verdict.CanAccept, verdict.Rings, verdict.Reason));
    }
}
