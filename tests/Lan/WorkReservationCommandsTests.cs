/*
 * Checks that a reservation status change submitted to the sync journal can be read back as a
 * pending reservation command until the engine sends it. The engine sends it through the
 * "rsv-signal:" transport, which writes a signal file into the orders bucket.
 */
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using Garvora.Sync;
using WeldeFen.Lan;
using Xunit;

namespace WeldeFen.Tests.Lan;

public class WorkReservationCommandsTests
{
    [Fact]
    public async Task A_status_change_stays_pending_in_the_journal_until_its_signal_file_is_written()
    {
        // A fresh temp directory, so the journal and the storage start empty.
        var layout = new AppDataLayout(Directory.CreateTempSubdirectory("rsv").FullName);
        var auth = new AuthServices(layout);
        var bucket = auth.Sessions.Brand.OrdersBucket;
        // WorkReservationSignalTransport is registered under the "rsv-signal:" prefix, and its
        // bucket is read through the lambda.
        using var sync = new SyncRuntime("waiter", layout, auth.Storage, auth.Sessions, "1.0", "inst-1", (_, _) => null,
            [("rsv-signal:", new WorkReservationSignalTransport(auth.Storage, () => bucket))]);
        // The request is submitted before StartAsync, so the record waits unsent in the journal.
        var rec = await sync.Journal!.SubmitAsync(
            WorkReservationCommands.BuildStatusSetRequest("a", "loc-main", "r1", "seated", tableId: "t4", nowMs: 0));
        var pending = WorkReservationCommands.TryFromRecord(rec)!;
        // Domain "a" comes back as folder "A", and nowMs 0 turns into an ArrivedAt at the Unix
        // epoch in UTC with milliseconds.
        Assert.Equal(("A", "r1", "seated", "1970-01-01T00:00:00.000Z"), (pending.DomainFolder, pending.ReservationId, pending.Status, pending.ArrivedAt));

        await sync.StartAsync();
        var outcome = await CommandAwait.AwaitOutcomeAsync(sync.Engine!, rec.OperationId);
        Assert.True(JournaledSignals.Result(outcome).Success);
        // Once the command has an outcome, TryFromRecord yields null, so it no longer reads as
        // pending.
        Assert.Null(WorkReservationCommands.TryFromRecord(outcome!));
        var signal = JsonNode.Parse(await auth.Storage.DownloadTextAsync(bucket, "signals/update/A/r1.rsv.json"))!;
        // The signal carries the journal's operation id under _cmd, which links the file back to
        // the record.
        Assert.Equal(("seated", "t4", rec.OperationId), ((string?)signal["status"], (string?)signal["tableId"], (string?)signal["_cmd"]!["operationId"]));
    }
}
