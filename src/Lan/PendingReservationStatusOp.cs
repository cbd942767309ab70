/*
 * Record of one reservation status change, with optional arrival, table details and a millisecond
 * creation time.
 */
namespace WeldeFen.Lan;

public sealed record PendingReservationStatusOp(
    string OperationId,
    string DomainFolder,
    string LocationId,
    string ReservationId,
    string Status,
    string? ArrivedAt = null,
    string? TableId = null,
    string? TableLabel = null,
    long CreatedAtMs = 0);
