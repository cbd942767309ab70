/*
 * Checks accepting and declining delivery-platform orders through WorkAggregators: an accept
 * stores the prep time and who took it, and a decline cancels with a trimmed reason. A lost accept
 * records the winner, and a blank reason sends nothing.
 */
using Garvora.Business.Orders;
using Garvora.Orders.Logic;
using WeldeFen.Session;
using Xunit;

namespace WeldeFen.Tests.Session;

public class WorkAggregatorsTests
{
    /// <summary>
    /// The "wolt" channel; the test relies on it existing.
    /// </summary>
    static readonly AggregatorChannel Wolt = AggregatorActions.ChannelOf("wolt")!;

    [Fact]
    public async Task The_seeded_platform_order_is_accepted_with_its_prep_time_and_another_declined_with_a_reason()
    {
        await using var point = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        // A second platform order with no table, to decline, beside the seeded one that gets
        // accepted.
        var decline = await point.PlaceAsync("new", "wolt", table: null);
        await point.Monitor.StartAsync("en");
        using var incoming = point.Incoming();
        await incoming.StartAsync();
        // The seeded platform order is found by leaving out the one placed here.
        var take = incoming.Rows().Single(r => r.Order.Source == "wolt" && r.OrderId != decline).OrderId;
        var aggregators = incoming.Aggregators;

        Assert.True(await aggregators.Controller.AcceptAsync(take, Wolt, 25));
        // The reason's surrounding spaces are trimmed before it is stored.
        Assert.True(await aggregators.Controller.RejectAsync(decline, Wolt, " Out of khachapuri "));
        await point.Monitor.RefreshAsync();
        Assert.DoesNotContain(incoming.Rows(), r => r.Order.Source == "wolt"); // an accepted platform order waits no more

        var taken = await point.FileAsync(take);
        // The prep time is kept outside the modelled fields, under "prepMinutes".
        Assert.Equal(("staff-giorgi", 25), (taken.AcceptedBy?.Sub, taken.UnknownFields!["prepMinutes"].GetInt32()));
        var declined = await point.FileAsync(decline);
        Assert.Equal(("cancelled", "Out of khachapuri"), (declined.Status, declined.CancelReason));
        Assert.Equal("success", aggregators.Controller.StateOf(take)?.Phase);
    }

    [Fact]
    public async Task A_lost_accept_names_who_won_and_a_blank_reason_sends_nothing()
    {
        await using var point = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        var id = await point.PlaceAsync("new", "wolt", table: null);
        await point.AcceptAsAsync(id, "staff-ana", "Ana");
        // Built directly with a fixed identity for this point's waiter.
        var aggregators = new WorkAggregators(point.Auth, () => new AcceptedBy("staff-giorgi", "Giorgi", "waiter"));

        // Ana accepted first, so this accept fails, and LostTo and the "already_accepted" error
        // name her.
        Assert.False(await aggregators.Controller.AcceptAsync(id, Wolt, 20));
        Assert.True(aggregators.LostTo(id, out var by));
        Assert.Equal("Ana", by?.Name);
        Assert.Equal("already_accepted", aggregators.Controller.StateOf(id)?.Error);

        // A whitespace-only reason returns false, and the file keeps Ana as the one who accepted.
        Assert.False(await aggregators.Controller.RejectAsync(id, Wolt, "   "));
        Assert.Equal("staff-ana", (await point.FileAsync(id)).AcceptedBy?.Sub);
    }
}
