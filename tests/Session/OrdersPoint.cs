/*
 * Builds a signed-in local point with the order pipeline wired for tests. SignedInAsync signs in,
 * starts a sync runtime with the reservation signal transport, then builds the live order list,
 * the orders repository, the monitor controller and the shift controller for the fetched staff
 * identity. Tests start the monitor themselves. Incoming builds the incoming-orders view on the
 * same parts. PlaceAsync and AcceptAsAsync write straight to the order store to simulate guests,
 * platforms and other waiters. DisposeAsync tears down the monitor and then the sync runtime.
 */
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Orders;
using Garvora.Auth.Screens;
using Garvora.Core.Platform;
using Garvora.Core.Staff;
using Garvora.Core.Support;
using Garvora.Orders.Data;
using Garvora.Orders.Logic;
using Garvora.Orders.Shift;
using Garvora.Orders.Signals;
using Garvora.Orders.State;
using Garvora.Sync;
using WeldeFen.Lan;
using WeldeFen.Session;
using Xunit;

namespace WeldeFen.Tests.Session;

/// <summary>The local point with someone signed in and the order pipeline wired as WorkSession wires it.</summary>
internal sealed class OrdersPoint : IAsyncDisposable
{
    /// <summary>
    /// Each instance gets its own temp root, so tests share no files.
    /// </summary>
    public readonly AppDataLayout Layout = new(Path.Combine(Path.GetTempPath(), "wf-orders-" + Guid.NewGuid().ToString("N")));
    public readonly AuthServices Auth;
    /// <summary>
    /// Sync, Monitor and Shift are set only by SignedInAsync and stay null until then.
    /// </summary>
    public SyncRuntime Sync = null!;
    public OrdersMonitorController Monitor = null!;
    public ShiftController Shift = null!;

    /// <summary>
    /// The private constructor leaves SignedInAsync as the only way to get a usable point.
    /// </summary>
    private OrdersPoint() => Auth = new AuthServices(Layout);

    public static async Task<OrdersPoint> SignedInAsync(string email)
    {
        var p = new OrdersPoint();
        // The sign-in uses a fixed test password, and a failed sign-in fails the test at once.
        Assert.True(await new SignInFlow(new AuthServicesSignInBackend(p.Auth, "windows", null), SignInOptions.Staff).SignInAsync(email, "pw"));
        var auth = p.Auth;
        // "device-1" matches the default device id that Incoming passes on.
        p.Sync = new SyncRuntime("waiter", p.Layout, auth.Storage, auth.Sessions, "1.0", "device-1", (_, _) => null,
            [("rsv-signal:", new WorkReservationSignalTransport(auth.Storage, () => auth.Sessions.Brand.OrdersBucket))]);
        // Started here, so commands from the monitor's action repository reach a running engine.
        await p.Sync.StartAsync();
        // The live list reads the aggregate from the owner's orders.user.json in the data bucket.
        var live = new OrdersLiveList(new SessionOrdersListAuth(auth.Sessions), new SwrOrdersStore(auth.Cache),
            ct => auth.Storage.DownloadTextAsync(auth.Sessions.Brand.DataBucket, "users/" + LocalPoint.Owner + "/orders.user.json", ct),
            auth.Http, NullCoreLog.Instance);
        // The repository gets both a fresh fetch and an aged peek of the aggregate text.
        var orders = new OrdersRepository(auth.Storage, auth.Sessions, async ct => await live.FetchAggregateTextAsync(ct), live.PeekAggregateTextAgedAsync);
        var staffApi = new StaffApi(auth.Http, _ => Task.FromResult(auth.Sessions.Brand.ApiBase), auth.Sessions.CurrentIdTokenAsync);
        // OrdersText returns each key as its own text, so strings appear as keys in the tests.
        p.Monitor = new OrdersMonitorController(orders, new LocationsRepository(auth.Storage, auth.Sessions, auth.StaffScope),
            new MenuNamesRepository(auth.Storage, auth.Sessions),
            new OrderActionsRepository(auth.Storage, () => auth.Sessions.Brand.OrdersBucket, p.Sync.Signals),
            new OrdersText(k => k), new OrdersMonitorOptions(false, false, true, true, true), null,
            (refresh, ct) => auth.Sessions.WriterTrustAsync(refresh, ct), () => false, null, null, NullCoreLog.Instance);
        // The identity is fetched once and captured for the shift controller.
        var me = await new StaffRepository(auth.Storage, auth.Sessions).IdentityAsync();
        // The time zone is fixed, and the prefs file is the same one Incoming uses.
        p.Shift = new ShiftController(new ShiftApi(staffApi), () => me, () => p.Monitor.Orders, (_, _) => Task.FromResult("Asia/Tbilisi"),
            new WorkPrefs(Path.Combine(p.Layout.Root, "prefs.json")));
        return p;
    }

    /// <summary>
    /// Builds a new WorkIncoming on the point's monitor, shift and prefs; the user id is fixed to
    /// "me".
    /// </summary>
    public WorkIncoming Incoming(string deviceId = "device-1") => new(Auth, Monitor, Shift, new WorkPrefs(Path.Combine(Layout.Root, "prefs.json")),
        deviceId, () => "me", NullCoreLog.Instance, null, ct => new LocationsRepository(Auth.Storage, Auth.Sessions, Auth.StaffScope).FetchAsync(ct),
        (_, _) => false);

    /// <summary>An order as a guest's app or a platform leaves it in the store.</summary>
    public async Task<string> PlaceAsync(string status, string? source = null, string? table = "T1")
    {
        var id = Guid.NewGuid().ToString("N");
        // The second Guid is the operation id of the "create" change, and the first is the order
        // id returned.
        var change = await OrderStore.ApplyAsync(Auth.Storage, Auth.Sessions.Brand.OrdersBucket, Folder, id, Guid.NewGuid().ToString("N"), "create",
            new JsonObject
            {
                ["order"] = new JsonObject
                {
                    ["locationId"] = "loc-main", ["status"] = status, ["source"] = source, ["qrCode"] = table,
                    ["items"] = new JsonArray(new JsonObject { ["lineId"] = "l1", ["itemId"] = "khachapuri", ["itemName"] = "Khachapuri", ["totalPrice"] = 18 }),
                },
            });
        // A failed create fails the test here instead of in later lookups.
        Assert.Null(change.Error);
        return id;
    }

    /// <summary>Another waiter takes the order first.</summary>
    public Task AcceptAsAsync(string orderId, string sub, string name) =>
        OrderStore.ApplyAsync(Auth.Storage, Auth.Sessions.Brand.OrdersBucket, Folder, orderId, Guid.NewGuid().ToString("N"), "accept",
            new JsonObject { ["by"] = new JsonObject { ["sub"] = sub, ["name"] = name, ["app"] = "waiter" } });

    public async Task<Garvora.Core.Models.OrderFile> FileAsync(string orderId) =>
        (await OrderStore.ReadAsync(Auth.Storage, Auth.Sessions.Brand.OrdersBucket, Folder, orderId))!;

    /// <summary>
    /// Every order goes to the owner's "loc-main" folder.
    /// </summary>
    private static string Folder => OrderStore.Folder(LocalPoint.Owner, "loc-main");

    public async ValueTask DisposeAsync()
    {
        // The monitor goes first, then the sync runtime whose Signals its action repository was
        // given.
        await Monitor.DisposeAsync();
        Sync.Dispose();
    }
}
