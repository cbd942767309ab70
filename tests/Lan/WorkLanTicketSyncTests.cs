using System.Text.Json.Nodes;
using Garvora.Core.Models;
using WeldeFen.Lan;
using Xunit;
using TicketDelta = Garvora.Sync.LanWaiterFrames.TicketDelta;

namespace WeldeFen.Tests.Lan;

/// <summary>A served line from another station shows on this one's ticket until the canon ticket covers it.</summary>
public class WorkLanTicketSyncTests
{
    [Fact]
    public void A_delta_from_another_station_applies_once_and_gives_way_to_a_newer_canon_ticket()
    {
        var sync = new WorkLanTicketSync("me", _ => true, clock: () => 5_000);
        var order = new OrderFile
        {
            OrderId = "o1", Status = "accepted", UpdatedAt = DateTimeOffset.FromUnixTimeMilliseconds(1_000).ToString("O"),
            Items = [new OrderItem { LineId = "l1", WorkflowStatus = "ready" }, new OrderItem { LineId = "l2", WorkflowStatus = "cooking" }],
        };
        TicketDelta Served(long seq, long at, string origin = "other") => new("loc1", "o1", "changeItemStatus",
            new JsonObject { ["lineId"] = "l1", ["workflowStatus"] = "served" }, origin, at, origin, seq);

        Assert.False(sync.OnIncoming(Served(1, 2_000, origin: "me")));
        Assert.True(sync.OnIncoming(Served(1, 2_000)));
        Assert.False(sync.OnIncoming(Served(1, 2_000)));
        Assert.Equal("served", sync.ApplyTo(order).Items[0].WorkflowStatus);
        Assert.Equal("ready", order.Items[0].WorkflowStatus);

        // Rebased on the canon: a line the canon has cancelled stays cancelled.
        var cancelled = order with { Items = [new OrderItem { LineId = "l1", WorkflowStatus = "cancelled" }] };
        Assert.Equal("cancelled", sync.ApplyTo(cancelled).Items[0].WorkflowStatus);

        // A canon ticket updated after the delta covers it.
        var canon = order with { UpdatedAt = DateTimeOffset.FromUnixTimeMilliseconds(3_000).ToString("O") };
        Assert.Equal("ready", sync.ApplyTo(canon).Items[0].WorkflowStatus);
        Assert.False(sync.OnIncoming(Served(2, 2_500)));
    }
}
