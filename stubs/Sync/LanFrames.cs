// Stand-in for Garvora.Sync's point-network frames and the rules on them: the waiter frames (hall,
// stop list, presence, claims, reservations, ticket deltas), the PII rules and the pending overlay
// of journaled order commands. Working replacement (pure logic).
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Session;
using Garvora.Orders.Hall;

namespace Garvora.Sync;

public static class LanWaiterFrames
{
    /// <summary>A location's waiter assignments and breaks.</summary>
    public sealed class HallPatch
    {
        /// <param name="OrigBase">The cloud revision the sender's hall was based on.</param>
        /// <param name="Current">Table code → {sub, name, assignedAt}.</param>
        /// <param name="Breaks">{"breaks": {sub → {name, since, codeIds, coverSub, coverName}}}.</param>
        public HallPatch(string loc, int OrigBase, long Stamp, string FromOrigin, long Seq, JsonObject Current, JsonObject Breaks)
        {
            Loc = loc;
            this.Stamp = new LanWaiterStamp(OrigBase, Stamp);
            this.FromOrigin = FromOrigin;
            this.Seq = Seq;
            Assignments = Current;
            Hall = Breaks;
        }

        public string Loc { get; }
        public LanWaiterStamp Stamp { get; }
        public string FromOrigin { get; }
        public long Seq { get; }
        public JsonObject? Assignments { get; }
        public JsonObject? Hall { get; }
    }

    /// <summary>A stop-list entry as received: the patch's stamp and the item.</summary>
    public sealed class StoplistEntryState(long stamp, StoplistItem item)
    {
        public LanWaiterStamp Stamp { get; } = new(0, stamp);
        public StoplistItem Item { get; } = item;
    }

    public sealed record WaiterPresence(string Loc, string UserSub, string UserName, string? TableId, string? TableLabel,
        string State, long TsMs, string FromOrigin, long Seq, int TtlSec)
    {
        public string Sub => UserSub;
        public string Name => UserName;
    }

    /// <summary>A waiter's claim on an order ("I take it"), so no two accept the same.</summary>
    public sealed record OrderAcceptClaim(string LocationId, string OrderId, string OrderFolder, string Action, string UserSub,
        string UserName, string Role, long OrderRev, long TsMs, string FromOrigin, long Seq)
    {
        public string BySub => UserSub;
        public string ByName => UserName;
    }

    /// <summary>A location's reservations as one station sees them (no guest data: that goes as PII shares).</summary>
    public sealed record ReservationSnap(string Loc, int Rev, long At, string FromOrigin, long Seq, IReadOnlyList<JsonObject> Items)
    {
        public LanWaiterStamp Stamp => new(Rev, At);
    }

    public sealed record ReservationState(string Status);

    public sealed record ReservationStatusOp(string OperationId, string Status, string? ArrivedAt);

    /// <summary>One edit of an open ticket ("changeItemStatus", "removeItem", ...), by its sender's clock.</summary>
    public sealed record TicketDelta(string Loc, string OrderId, string DeltaType, JsonObject? Payload, string Origin, long At,
        string FromOrigin, long Seq);

    /// <summary>Stopped, and its "until" (if any) not passed.</summary>
    public static bool IsEffectivelyStopped(StoplistItem item, long nowMs) =>
        item.Stopped && (string.IsNullOrWhiteSpace(item.Until)
            || !DateTimeOffset.TryParse(item.Until, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out var until)
            || until.ToUnixTimeMilliseconds() > nowMs);

    /// <summary>pending 0, confirmed 1, arrived/seated 2, completed/cancelled/no_show 3; -1 unknown.</summary>
    public static int ReservationRank(string? status) => status?.Trim().ToLowerInvariant() switch
    {
        "pending" => 0,
        "confirmed" => 1,
        "arrived" or "seated" => 2,
        "completed" or "cancelled" or "canceled" or "no_show" => 3,
        _ => -1,
    };

    /// <summary>A reservation only moves forward: the operation wins unless it would take a status back or reopen a closed one.</summary>
    public static ReservationState MergeReservation(ReservationState state, ReservationStatusOp op)
    {
        var cur = ReservationRank(state.Status);
        var next = ReservationRank(op.Status);
        return next < 0 || cur == 3 || next < cur ? state : new ReservationState(op.Status);
    }
}

public static class LanPii
{
    private static readonly string[] PiiKeys = ["name", "guestName", "phone", "guestPhone", "email", "comment", "notes"];

    public static bool IsOrderTerminal(string? status, bool isReceipt) => isReceipt
        || status?.Trim().ToLowerInvariant() is "completed" or "closed" or "cancelled" or "canceled" or "rejected";

    public static bool IsReservationTerminal(string? status) => LanWaiterFrames.ReservationRank(status) == 3;

    /// <summary>The reservation item without its guest data.</summary>
    public static JsonObject ProjectReservationSnapItem(JsonObject item)
    {
        var copy = item.DeepClone().AsObject();
        foreach (var key in PiiKeys) copy.Remove(key);
        return copy;
    }
}

/// <summary>Journaled order commands laid over the orders they change until the cloud has them.</summary>
public static class OrderOverlay
{
    /// <param name="Status">The status the newest command sets, if one does.</param>
    public sealed record Patch(string OrderId, string? Status, IReadOnlyList<string> OperationIds);

    /// <summary>
    /// Patches by order id (entity "order:{id}") from the commands not settled yet, and with
    /// <paramref name="confirmed"/> also from those applied.
    /// </summary>
    public static IReadOnlyDictionary<string, Patch> Pending(IReadOnlyList<CommandRecord> records, bool confirmed)
    {
        var patches = new Dictionary<string, Patch>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in records.OrderBy(r => r.CreatedAtMs))
        {
            if (!r.Entity.StartsWith("order:", StringComparison.OrdinalIgnoreCase)) continue;
            if (r.IsSettled && !(confirmed && r.State is CommandState.Success or CommandState.Deduped)) continue;
            var id = r.Entity[6..];
            patches.TryGetValue(id, out var prev);
            patches[id] = new Patch(id, StatusOf(r.PayloadJson) ?? prev?.Status, [.. prev?.OperationIds ?? [], r.OperationId]);
        }
        return patches;
    }

    private static readonly string[] LineOrder = ["new", "accepted", "cooking", "ready", "served"];

    /// <summary>A captured line status over the canon's: the canon stands when it is further along or cancelled.</summary>
    public static string RebaseLine(string? canon, string captured)
    {
        if (string.Equals(canon, "cancelled", StringComparison.OrdinalIgnoreCase)) return canon!;
        var c = Array.IndexOf(LineOrder, canon?.ToLowerInvariant());
        var n = Array.IndexOf(LineOrder, captured.ToLowerInvariant());
        return c > n && n >= 0 ? canon! : captured;
    }

    /// <summary>The status a command sets: "status" at the top, in its "args" or in the args' field "patch".</summary>
    private static string? StatusOf(string payload)
    {
        try
        {
            var o = JsonNode.Parse(payload) as JsonObject;
            return new[] { o, o?["args"] as JsonObject, o?["args"]?["patch"] as JsonObject }
                .Select(n => n?["status"]).OfType<JsonValue>()
                .FirstOrDefault(v => v.GetValueKind() == JsonValueKind.String)?.GetValue<string>();
        }
        catch (JsonException) { return null; }
    }
}
