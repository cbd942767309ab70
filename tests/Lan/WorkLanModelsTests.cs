/*
 * Builds LAN hall and reservation frames and merges them over cloud data through WorkLanModels. A
 * hall patch is built with BuildHallPatchPayload, wrapped in a HallPatch, parsed and merged with
 * the cloud table assignments by timestamp; a reservation snapshot is merged with the cloud list,
 * a pending status operation and a per-id guest data lookup.
 */
using System.Text.Json.Nodes;
using Garvora.Orders.Hall;
using Garvora.Sync;
using WeldeFen.Lan;
using Xunit;

namespace WeldeFen.Tests.Lan;

/// <summary>LAN frames merged over the cloud's hall and reservations, as the tables board reads them.</summary>
public class WorkLanModelsTests
{
    /// <summary>
    /// Fixed epoch-millisecond clock so patch stamps and comparisons repeat exactly.
    /// </summary>
    const long Now = 1_760_000_000_000;

    [Fact]
    public void A_hall_patch_newer_than_the_cloud_overrides_its_tables_and_gives_a_cover_the_tables_of_the_waiter_on_break()
    {
        var cloud = new TableWaitersFile
        {
            Assignments = new Dictionary<string, TableWaiterAssignment>
            {
                ["t1"] = new() { Sub = "ann", Name = "Ann" },
                ["t2"] = new() { Sub = "bob", Name = "Bob" },
            },
            UpdatedAt = "2025-10-09T08:00:00Z",
        };
        // The payload carries table t2's current waiter, cid, and cid's break, during which ann
        // covers table t3.
        var (current, breaks) = WorkLanModels.BuildHallPatchPayload("loc1", [new TableCode("t2", "T2", "loc1")],
            new TableWaitersFile { Assignments = new Dictionary<string, TableWaiterAssignment> { ["t2"] = new() { Sub = "cid", Name = "Cid" } } },
            new Dictionary<string, LanHallBreak> { ["cid"] = new("cid", "Cid", CodeIds: ["t3"], CoverSub: "ann", CoverName: "Ann") });
        var patch = new LanWaiterFrames.HallPatch("loc1", OrigBase: 0, Stamp: Now, FromOrigin: "node-b", Seq: 1, Current: current, Breaks: breaks);

        var overlay = WorkLanModels.ParseHallPatch(patch, Now);
        // The cloud file's UpdatedAt is older than the patch stamp, so the patch's t2 wins while
        // t1 keeps its cloud value.
        var merged = WorkLanModels.MergeTableWaiters(cloud, 0, overlay, Now + 1000, cloudOnline: true);
        Assert.Equal("ann", merged.Assignments["t1"].Sub);
        Assert.Equal("cid", merged.Assignments["t2"].Sub);
        // ann keeps her own t1 and, as cid's cover, gets cid's assigned t2 and the t3 listed in
        // the break.
        Assert.Equal(["t1", "t2", "t3"], WorkLanModels.EffectiveMyTableCodes("ann", merged, overlay.Breaks).Order());

        // A cloud file stamped after the patch wins whole.
        var newer = cloud with { UpdatedAt = DateTimeOffset.FromUnixTimeMilliseconds(Now + 5000).ToString("O") };
        // Stamped 5000 ms after the patch, the cloud file keeps bob on t2.
        Assert.Equal("bob", WorkLanModels.MergeTableWaiters(newer, 0, overlay, Now + 6000, true).Assignments["t2"].Sub);
    }

    [Fact]
    public void A_reservation_snapshot_moves_statuses_forward_adds_bookings_and_shows_guest_data_only_with_the_right()
    {
        var cloud = new List<Reservation>
        {
            new() { Id = "r1", LocationId = "loc1", Start = "2025-10-09T19:00:00Z", Name = "Ann", Status = "confirmed", UpdatedAt = "2025-10-09T08:00:00Z" },
            new() { Id = "r2", LocationId = "loc1", Start = "2025-10-09T20:00:00Z", Name = "Bob", Status = "completed", UpdatedAt = "2025-10-09T08:00:00Z" },
        };
        // r1 is seated at t4, r2 is seated though completed in the cloud, and r3 exists only here.
        var snap = new LanWaiterFrames.ReservationSnap("loc1", 0, Now, "node-b", 1,
        [
            new JsonObject { ["id"] = "r1", ["status"] = "seated", ["tableId"] = "t4" },
            new JsonObject { ["id"] = "r2", ["status"] = "seated" },
            new JsonObject { ["id"] = "r3", ["status"] = "pending", ["partySize"] = 4, ["start"] = "2025-10-09T21:00:00Z" },
        ]);
        var pii = new Dictionary<string, JsonObject> { ["r3"] = new() { ["name"] = "Cid", ["phone"] = "+1" } };

        List<Reservation> Merge(bool right) => WorkLanModels.MergeReservationsWithLan("loc1", cloud, 0, snap, Now, [],
            [new PendingReservationStatusOp("op1", "A", "loc1", "r1", "confirmed")], right,
            id => pii.GetValueOrDefault(id), "hidden", Now, cloudOnline: true);

        var seen = Merge(right: true).ToDictionary(r => r.Id);
        // r1 shows the snapshot's seated status and table.
        Assert.Equal(("seated", "t4"), (seen["r1"].Status, seen["r1"].TableId));
        // r2 stays completed: seated does not move it back.
        Assert.Equal("completed", seen["r2"].Status);
        // r3 is added with the frame's party size and the name and phone from the lookup.
        Assert.Equal((4, "Cid", "+1"), (seen["r3"].PartySize, seen["r3"].Name, seen["r3"].Phone));
        var hidden = Merge(right: false).Single(r => r.Id == "r3");
        // Without the right, the name is the placeholder passed in and the phone is null.
        Assert.Equal(("hidden", null), (hidden.Name, hidden.Phone));
    }
}
