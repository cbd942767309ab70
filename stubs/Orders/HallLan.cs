// Stand-in for Garvora.Orders.Hall's point-network pieces: the entries the point network relays,
// the stamps of its frames and the freshness rule between a LAN fact and the cloud's copy.
// Working replacement (pure logic).
namespace Garvora.Orders.Hall;

public enum LanEntryState { Live, Replayed, Dead }

/// <summary>A journaled command as the point network relays it.</summary>
/// <param name="Redacted">Its guest data was left out for stations without the right to see it.</param>
public sealed record LanEntry(string OperationId, string Type, string Route, string Entity, string LocationId,
    string PayloadJson, long CreatedAtMs, LanEntryState State, bool Redacted);

/// <summary>A frame's stamp: the cloud revision it was based on and its time. It compares by time.</summary>
public sealed record LanWaiterStamp(long Rev, long At)
{
    public static implicit operator long(LanWaiterStamp stamp) => stamp.At;
}

public static class LanFastChannel
{
    /// <summary>How long a LAN fact may stand against a reachable cloud that has not caught up with it.</summary>
    public static readonly long EphemeralTtlMs = (long)TimeSpan.FromMinutes(10).TotalMilliseconds;

    /// <param name="ArrivedAtMs">When this device received it (0 for the cloud's copy).</param>
    public sealed record EphemeralStamp(long Rev, long At, long ArrivedAtMs);

    /// <param name="UseSource">"lan" or "cloud".</param>
    public sealed record EphemeralDecision(string UseSource);

    /// <summary>The canon of an open order: its revision, status and the operations it has applied.</summary>
    public sealed record OrderCanonInput(int OrderRevision, string? Status, IReadOnlyCollection<string> AppliedOperationIds);

    /// <summary>
    /// The LAN fact wins while it is newer than the cloud's copy and based on no older revision;
    /// with the cloud reachable it gives way once it has stood for <see cref="EphemeralTtlMs"/>.
    /// </summary>
    public static EphemeralDecision ReconcileEphemeral(bool cloudOnline, long nowMs, EphemeralStamp lan, EphemeralStamp cloud)
    {
        var lanWins = lan.Rev >= cloud.Rev && lan.At > cloud.At
            && !(cloudOnline && lan.ArrivedAtMs > 0 && nowMs - lan.ArrivedAtMs > EphemeralTtlMs);
        return new EphemeralDecision(lanWins ? "lan" : "cloud");
    }
}
