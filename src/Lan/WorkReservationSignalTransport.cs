/*
 * Sends reservation commands by uploading signal files to an orders storage bucket. SendAsync
 * parses the record's route and builds the body from the payload with the envelope appended. It
 * then uploads the body to a path derived from "<DOMAIN>/<id>.rsv.json" and the route action. A
 * finished upload is reported as applied with "no_receipt", and ReadReceiptAsync always reports no
 * receipt found.
 */
using System.Text.Json;
using Garvora.Core.Signal;
using Garvora.Core.Storage;
using Garvora.Sync;

namespace WeldeFen.Lan;

public sealed class WorkReservationSignalTransport : ICommandTransport
{
    private readonly IS3Storing _s3;
    /// <summary>
    /// The bucket name is resolved again on each send.
    /// </summary>
    private readonly Func<string> _ordersBucket;
    private readonly Func<string, string, string> _signalPath;

    public WorkReservationSignalTransport(IS3Storing s3, Func<string> ordersBucket,
        Func<string, string, string>? signalPath = null)
    {
        _s3 = s3;
        _ordersBucket = ordersBucket;
        _signalPath = signalPath ?? ((target, action) => SignalFile.SignalPath(target, action));
    }

    public async Task<SendResult> SendAsync(OutgoingCommand command, CancellationToken ct)
    {
        var rec = command.Record;
        var route = WorkReservationCommands.ParseRoute(rec.Route);
        // A route that does not parse is reported as unreadable instead of thrown.
        if (route is null) return new SendResult.Unreadable("bad reservation route " + rec.Route);

        string body;
        try { body = BuildSignalBody(command); }
        catch (Exception e) { return new SendResult.Unreadable("unreadable reservation command body: " + e.Message); }

        // For example, route "rsv-signal:update:BAR:r1" targets "BAR/r1.rsv.json" with action
        // "update".
        var targetPath = _signalPath(route.DomainFolder + "/" + route.ReservationId + ".rsv.json", route.Action);
        try
        {
            await _s3.UploadTextAsync(_ordersBucket(), targetPath, body, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e) { return StorageWriteErrors.SendResultOf(e); }
        return new SendResult.Answered(new ServerOutcome.Applied(null, null, "no_receipt", null));
    }

    public Task<ReceiptRead> ReadReceiptAsync(OutgoingCommand command, CancellationToken ct)
        => Task.FromResult(ReceiptRead.NotFoundValue);

    /// <summary>_cmd se udice kao <c>"_cmd"</c> u objekt, ostali kljucevi dolaze nedotaknuti.</summary>
    public static string BuildSignalBody(OutgoingCommand command)
    {
        // Resolved ids are substituted before the payload is checked.
        var payload = IdSubstitution.Apply(command.PayloadJson, command.ResolvedIds).Trim();
        if (!payload.StartsWith('{') || !payload.EndsWith('}') || !JsonText.IsObject(payload))
            throw new CommandInputException("reservation payload is not a JSON object");
        if (!JsonText.IsObject(command.EnvelopeJson))
            throw new CommandInputException("reservation envelope is not a JSON object");

        // Strips the outer braces and appends a "_cmd" member. For example, {"a":1} with envelope
        // {"x":2} gives {"a":1,"_cmd":{"x":2}}, while {} gives {"_cmd":{"x":2}} with no leading
        // comma.
        var inner = payload[1..^1].Trim();
        var cmdmem = JsonText.Quote("_cmd") + ":" + command.EnvelopeJson;
        return inner.Length == 0 ? "{" + cmdmem + "}" : "{" + inner + "," + cmdmem + "}";
    }
}
