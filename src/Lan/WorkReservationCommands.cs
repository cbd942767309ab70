/*
 * Builds reservation status commands for the sync queue and reads them back out of stored command
 * records. Route, Entity and BuildStatusSetRequest produce the route string, entity key and JSON
 * payload of a "reservation.status.set" request. ParseRoute and TryFromRecord reverse this,
 * turning an unfinished CommandRecord into a PendingReservationStatusOp. Payload fields take
 * precedence over values taken from the route.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Sync;

namespace WeldeFen.Lan;

public static class WorkReservationCommands
{
    public const string RoutePrefix = "rsv-signal";
    public const string ActionUpdate = "update";
    public const string TypeStatusSet = "reservation.status.set";

    public sealed record ParsedRoute(string Action, string DomainFolder, string ReservationId);

    public static string Route(string domainFolder, string reservationId)
        => $"{RoutePrefix}:{ActionUpdate}:{domainFolder.ToUpperInvariant()}:{reservationId}";

    public static ParsedRoute? ParseRoute(string route)
    {
        if (string.IsNullOrEmpty(route)) return null;
        // A split count of 4 leaves any further colons in the last part, so
        // "rsv-signal:update:BAR:a:b" gives "a:b" and is rejected on the next check.
        var parts = route.Split(':', 4);
        if (parts.Length != 4 || parts[0] != RoutePrefix || parts[1] != ActionUpdate) return null;
        if (parts[2].Length == 0 || parts[3].Length == 0 || parts[3].Contains(':')) return null;
        return new ParsedRoute(parts[1], parts[2], parts[3]);
    }

    public static string Entity(string reservationId) => "rsv:" + reservationId;

    public static CommandRequest BuildStatusSetRequest(
        string domainFolder, string locationId, string reservationId, string status,
        string? arrivedAt = null, string? tableId = null, string? tableLabel = null,
        string? operationId = null, long? nowMs = null)
    {
        // A negative rank marks an unknown status, which is rejected before an operation id is
        // generated.
        if (LanWaiterFrames.ReservationRank(status) < 0)
            throw new ArgumentException("Unknown reservation status: " + status, nameof(status));
        // A single timestamp feeds both the generated operation id and the seated arrival time, so
        // the two agree; nowMs lets callers pin it.
        var now = nowMs ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var op = string.IsNullOrEmpty(operationId) ? Uuid7.Generate(now) : operationId!;

        // A non-blank arrivedAt wins. Otherwise only "seated" (any case) is stamped with the
        // current UTC time, e.g. now=0 gives "1970-01-01T00:00:00.000Z"; other statuses carry
        // none.
        string? arrived = !string.IsNullOrWhiteSpace(arrivedAt) ? arrivedAt
            : string.Equals(status, "seated", StringComparison.OrdinalIgnoreCase)
                ? DateTimeOffset.FromUnixTimeMilliseconds(now).UtcDateTime
                    .ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture)
                : null;

        var dom = domainFolder.ToUpperInvariant();
        var payload = new JsonObject
        {
            ["reservationId"] = reservationId, ["domain"] = dom, ["locationId"] = locationId,
            ["status"] = status, ["operationId"] = op, ["source"] = "admin"
        };
        // Optional fields are left out of the payload rather than written as null.
        if (!string.IsNullOrEmpty(arrived)) payload["arrivedAt"] = arrived;
        if (!string.IsNullOrEmpty(tableId)) payload["tableId"] = tableId;
        if (!string.IsNullOrEmpty(tableLabel)) payload["tableLabel"] = tableLabel;

        return new CommandRequest
        {
            OperationId = op,
            Type = TypeStatusSet,
            Route = Route(dom, reservationId),
            Entity = Entity(reservationId),
            Financial = false,
            Scope = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["locationId"] = locationId,
                ["reservationId"] = reservationId,
            },
            PayloadJson = payload.ToJsonString(),
        };
    }

    public static PendingReservationStatusOp? TryFromRecord(CommandRecord rec)
    {
        // Finished, deduplicated or quarantined records have nothing left to replay.
        if (rec.IsQuarantined || rec.State is CommandState.Success or CommandState.Deduped or CommandState.Quarantined)
            return null;
        // A record is accepted when either its type matches or its route parses as a reservation
        // route.
        if (rec.Type != TypeStatusSet && ParseRoute(rec.Route) is null) return null;
        JsonObject? o;
        // Malformed JSON yields null instead of throwing; JSON that parses to an array or scalar
        // also becomes null through the cast.
        try { o = JsonNode.Parse(rec.PayloadJson) as JsonObject; }
        catch (JsonException) { return null; }
        if (o is null) return null;
        var route = ParseRoute(rec.Route);
        var reservationId = Str(o, "reservationId") ?? route?.ReservationId;
        var loc = Str(o, "locationId");
        var status = Str(o, "status");
        if (string.IsNullOrEmpty(reservationId) || string.IsNullOrEmpty(loc) || string.IsNullOrEmpty(status)) return null;
        return new PendingReservationStatusOp(
            rec.OperationId, Str(o, "domain") ?? route?.DomainFolder ?? "", loc, reservationId, status,
            Str(o, "arrivedAt"), Str(o, "tableId"), Str(o, "tableLabel"), rec.CreatedAtMs);
    }

    /// <summary>
    /// Only JSON string values count, so a numeric "status" reads as null and the record is
    /// skipped.
    /// </summary>
    private static string? Str(JsonObject o, string key)
        => o[key] is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;
}
