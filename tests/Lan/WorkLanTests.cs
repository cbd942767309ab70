/*
 * Runs WorkLan against a signed-in local point built by OrdersPoint, with HallRepository over the
 * same storage. Frames delivered straight to the bound runtime must show up in the hall overlay
 * and breaks, the stoplist applied to a menu, the decorated order detail and the shift chat, each
 * raising its event. A reservation status change is written through the journal, and a ticket
 * submitted through the normal taking path must appear in the monitor's list and on the waiter's
 * own table without the list being raised over and over.
 */
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Core.Signal;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.Signals;
using Garvora.Orders.Taking;
using Garvora.Sync;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Tests.Session;
using Xunit;
using static Garvora.Sync.LanWaiterFrames;

namespace WeldeFen.Tests.Lan;

/// <summary>WorkLan over the point network's runtime: frames that reach it change what the screens read.</summary>
public class WorkLanTests
{
    /// <summary>WorkLan as WorkSession builds it, with the installation's offline grants.</summary>
    static WorkLan Lan(OrdersPoint p, HallRepository hall)
    {
        // The grant client reads the API base and id token from the current session on each call;
        // its final delegate does nothing.
        var auth = p.Auth;
        var grants = new OfflineGrantClient(new SecretOfflineGrantStore(auth.Secrets, "offline-grant"),
            () => ValueTask.FromResult(auth.Sessions.Brand.ApiBase), () => auth.Sessions.CurrentIdTokenAsync(), () => "device-1", () => Task.CompletedTask);
        return new WorkLan(auth, p.Layout, p.Sync, grants, p.Monitor, hall, NullCoreLog.Instance);
    }

    [Fact]
    public async Task Frames_from_the_point_network_reach_the_tables_the_menu_the_ticket_and_the_chat()
    {
        await using var p = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        var auth = p.Auth;
        await using var lan = Lan(p, new HallRepository(auth.Storage, auth.Sessions, p.Sync.Signals));
        var raised = new List<string>();
        lan.HallChanged += () => raised.Add("hall");
        lan.StoplistChanged += () => raised.Add("stoplist");
        lan.OrderDeltaReceived += id => raised.Add("delta " + id);

        // Bind completes in the background; up to 200 polls of 10 ms wait for the leader role,
        // which a device alone on the network takes with reason solo_device.
        lan.Bind("loc-main");
        for (var i = 0; i < 200 && lan.Status.Role != LanRole.Leader; i++) await Task.Delay(10);
        Assert.Equal(("solo_device", "loc-main"), (lan.Status.Reason, lan.BoundLocation));
        // Binding wrote the PII keys marker into the layout root.
        Assert.True(File.Exists(Path.Combine(p.Layout.Root, WorkLanPersonGuard.PiiKeysMarkerFileName)));
        var rt = lan.Runtime!;

        // A hall patch stamped now assigns t1 to staff-ana and puts her on break with staff-giorgi
        // covering.
        rt.Deliver(new HallPatch("loc-main", 0, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), "node-b", 1,
            new JsonObject { ["t1"] = new JsonObject { ["sub"] = "staff-ana", ["name"] = "Ana" } },
            new JsonObject { ["breaks"] = new JsonObject { ["staff-ana"] = new JsonObject { ["name"] = "Ana", ["coverSub"] = "staff-giorgi", ["coverName"] = "Giorgi" } } }));
        Assert.Equal("staff-ana", lan.HallOverlay!.Assignments["t1"].Sub);
        Assert.Equal("Giorgi", lan.HallBreaks["staff-ana"].CoverName);

        var menu = new CdnMenu { Uncategorized = [new CdnMenuItem { Id = "wine" }, new CdnMenuItem { Id = "tea" }] };
        // The patch for another location is ignored: only wine, stopped at loc-main, is flagged
        // and tea stays on.
        rt.Deliver(new StoplistPatch("loc-other", 5, [new StoplistItem("tea", true, null)]));
        rt.Deliver(new StoplistPatch("loc-main", 5, [new StoplistItem("wine", true, null)]));
        Assert.Equal([true, false], lan.ApplyStoplist(menu).Uncategorized.Select(m => m.Stoplist));

        // A ticket delta marking line l1 served overrides the order's stored ready status when the
        // detail is decorated.
        rt.Deliver(new TicketDelta("loc-main", "o1", "changeItemStatus", new JsonObject { ["lineId"] = "l1", ["workflowStatus"] = "served" },
            "node-b", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), "node-b", 1));
        var order = new OrderFile { OrderId = "o1", Status = "accepted", Items = [new OrderItem { LineId = "l1", WorkflowStatus = "ready" }] };
        Assert.Equal("served", lan.DecorateOrderDetail(order)!.Items[0].WorkflowStatus);

        // A chat message from another person on the location channel adds one unread.
        rt.Deliver(new ChatMsg("loc-main", "loc:loc-main", "c1", "table 4 waits", "staff-ana", "Ana", "waiter", "2025-10-09T10:00:00.000Z", "node-b", 2));
        Assert.Equal(1, lan.ShiftChat.State.TotalUnread);
        // Each subscribed event fired once, in delivery order.
        Assert.Equal(["hall", "stoplist", "delta o1"], raised);

        // Stopping unbinds the location and clears the shift chat's unread count.
        await lan.StopAndWipeAsync();
        Assert.Null(lan.BoundLocation);
        Assert.Equal(0, lan.ShiftChat.State.TotalUnread);
    }

    [Fact]
    public async Task A_reservation_status_change_reaches_the_stored_reservation_once_the_journal_has_sent_it()
    {
        await using var p = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        var auth = p.Auth;
        var hall = new HallRepository(auth.Storage, auth.Sessions, p.Sync.Signals);
        await using var lan = Lan(p, hall);
        var changed = 0;
        lan.ReservationsChanged += () => changed++;
        var before = await hall.FetchReservationsAsync("loc-main", default);
        // The seeded reservation rsv-2 starts confirmed.
        Assert.Equal("confirmed", before.Single(r => r.Id == "rsv-2").Status);

        var result = await lan.UpdateReservationStatusAsync(LocalPoint.Owner, "loc-main", "rsv-2", "seated", tableId: "T4", tableLabel: "4");
        Assert.True(result.Success);
        Assert.True(changed >= 2); // the pending overlay, then its end
        var signals = (FolderStorage)auth.Storage;
        // Right after the change one update signal sits in the orders bucket.
        Assert.Single(signals.List(auth.Sessions.Brand.OrdersBucket, "signals/update/"));

        // Fetched again, rsv-2 is seated at T4 labelled 4; the stored JSON gains arrivedAt and no
        // update signal remains.
        var after = (await hall.FetchReservationsAsync("loc-main", default)).Single(r => r.Id == "rsv-2");
        Assert.Equal(("seated", "T4", "4"), (after.Status, after.TableId, after.TableLabel));
        var stored = (await LocalPoint.ReadAsync(auth.Storage, auth.Sessions.Brand.DataBucket,
            $"users/{LocalPoint.Owner}/locations/loc-main/reservations.json"))!.AsArray();
        Assert.NotNull(stored.Single(r => (string?)r!["id"] == "rsv-2")!["arrivedAt"]);
        Assert.Empty(signals.List(auth.Sessions.Brand.OrdersBucket, "signals/update/"));
    }

    [Fact]
    public async Task A_sent_ticket_shows_in_the_list_and_on_my_table_and_the_list_settles()
    {
        await using var p = await OrdersPoint.SignedInAsync("giorgi@fen.local");
        var auth = p.Auth;
        var hall = new HallRepository(auth.Storage, auth.Sessions, p.Sync.Signals);
        await using var lan = Lan(p, hall);
        await p.Monitor.StartAsync("en");
        var codes = await hall.FetchCodesAsync(default);
        var menu = await hall.FetchMenuAsync(p.Monitor.OrderFolder("loc-main"), "en", default);
        // One line of the first menu item, sent for the first table code through the normal submit
        // path.
        var lines = TakingLogic.Add([], menu.Categories[0].Items[0], null);

        var (id, result) = await TakingLogic.SubmitAsync(p.Monitor.Actions, p.Monitor.OrderFolder("loc-main"), "loc-main", lines, null,
            oid => TakingLogic.CreatePayload(oid, lines, OrderPayloads.NowIso(), "en", codes[0], null, 2, null, null, "GEL"));
        Assert.True(result.Success);
        var changes = 0;
        // Counting starts after the submit, so only what the journal change and refresh cause is
        // counted; Interlocked guards the counter in case the event is raised off this thread.
        p.Monitor.OrdersChanged += _ => Interlocked.Increment(ref changes);
        await lan.OnJournalChangedAsync();
        await p.Monitor.RefreshAsync();
        // Leaves time for any repeated raises to arrive before the count is checked.
        await Task.Delay(300);
        Assert.InRange(changes, 1, 5); // the overlay's refresh does not raise the list again and again

        // giorgi's tables combine the fetched waiter assignments with the LAN breaks; T1 holds the
        // new order and is marked as his.
        var mine = WorkLanModels.EffectiveMyTableCodes("staff-giorgi", await hall.FetchWaitersAsync(default), lan.HallBreaks);
        var t1 = TablesLogic.BuildTables(p.Monitor.Orders.Orders, codes, null, mine).Single(t => t.CodeId == "T1");
        Assert.Equal((true, true), (t1.Orders.Any(o => o.OrderId == id), t1.Mine)); // beside the seed's order at table 1
    }
}
