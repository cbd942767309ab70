/*
 * Checks that a reservation status change is persisted to a file under the layout root while it
 * cannot be sent, and is then flushed onto the stored reservation once someone signs in. No
 * transports are given to the runtime; the outbox works through HallRepository.
 */
using Garvora.Auth;
using Garvora.Auth.Screens;
using Garvora.Core.Platform;
using Garvora.Orders.Hall;
using Garvora.Sync;
using WeldeFen.Lan;
using Xunit;

namespace WeldeFen.Tests.Lan;

public class WorkReservationOutboxTests
{
    [Fact]
    public async Task A_status_change_is_kept_across_a_restart_while_it_cannot_be_sent_and_replayed_onto_the_reservation_later()
    {
        var layout = new AppDataLayout(Directory.CreateTempSubdirectory("rsv-outbox").FullName);
        var auth = new AuthServices(layout);
        // Seeds reservation r1 as "confirmed", so the flush visibly changes it.
        await auth.Storage.UploadTextAsync(auth.Sessions.Brand.DataBucket, $"users/{LocalPoint.Owner}/locations/loc-main/reservations.json",
            """[{"id":"r1","locationId":"loc-main","start":"2025-10-09T19:00:00Z","status":"confirmed"}]""");
        using var sync = new SyncRuntime("waiter", layout, auth.Storage, auth.Sessions, "1.0", "inst-1", (_, _) => null, []);
        var hall = new HallRepository(auth.Storage, auth.Sessions, sync.Signals);
        var changed = 0;
        var outbox = WorkReservationOutbox.ForHall(layout.Root, hall);
        outbox.Changed += () => changed++;

        // Signed out, the point can't take it: the change stays queued, also for the next start.
        var op = await outbox.EnqueueAsync("a", "loc-main", "r1", "seated", tableId: "t4");
        // Enqueuing "seated" stamps an arrival time.
        Assert.NotNull(op.ArrivedAt);
        // FlushAsync returns how many changes went through, and signed out that is none.
        Assert.Equal(0, await outbox.FlushAsync());
        // A second instance on the same root stands in for a restart and must see the queued
        // change from disk.
        var restarted = WorkReservationOutbox.ForHall(layout.Root, hall);
        Assert.Equal(op.OperationId, restarted.Items.Single().OperationId);

        Assert.True(await new SignInFlow(new AuthServicesSignInBackend(auth, "windows", null), SignInOptions.Staff)
            .SignInAsync("giorgi@fen.local", "pw"));
        // After sign-in the one queued change goes through and is removed, both in memory and on
        // disk.
        Assert.Equal(1, await restarted.FlushAsync());
        Assert.Empty(restarted.Items);
        Assert.Empty(WorkReservationOutbox.ForHall(layout.Root, hall).Items);
        var r1 = (await hall.FetchReservationsAsync("loc-main", default)).Single();
        Assert.Equal(("seated", "t4"), (r1.Status, r1.TableId));
        // Only the first instance has the handler, and exactly one Changed event is expected from
        // it.
        Assert.Equal(1, changed);
    }
}
