/*
 * Records for LAN hall state: a waiter break with optional cover and code ids, a per-location
 * overlay of table assignments and breaks with a stamp and arrival time, and a timestamped
 * stoplist entry.
 */
using Garvora.Orders.Hall;
using Garvora.Sync;

namespace WeldeFen.Lan;

public sealed record LanHallBreak(
    string Sub,
    string Name,
    string? Since = null,
    IReadOnlyList<string>? CodeIds = null,
    string? CoverSub = null,
    string? CoverName = null)
{
    public IReadOnlyList<string> Codes => CodeIds ?? Array.Empty<string>();
}

public sealed record LanHallOverlay(
    string LocationId,
    IReadOnlyDictionary<string, TableWaiterAssignment> Assignments,
    IReadOnlyDictionary<string, LanHallBreak> Breaks,
    LanWaiterStamp Stamp,
    long ArrivedAtMs);

public sealed record TrackedStoplistEntry(
    LanWaiterFrames.StoplistEntryState State,
    long ArrivedAtMs);
