using Garvora.Orders;

namespace WeldeFen.Home;

/// <summary>
/// One scanned receipt → table-session link. The label comes verbatim
/// from the opaque QR payload — never invented locally.
/// </summary>
/// <param name="Code">The receipt's acceptance pool ids (duplicates link once).</param>
/// <param name="Label">Human label (receipt no.), shown on the table card.</param>
public readonly record struct ScannedReceipt(IReadOnlyList<uint> Code, string Label)
{
    // The label alone is human-meaningful to other workers viewing the table.
    public override string ToString() => Label;
}

/// <summary>One table card on the Tables tab.</summary>
/// <param name="Table">The reference-list row (no-table string rows included).</param>
/// <param name="Mine">
/// A session ticket naming THIS worker that is still open at the station
/// (<see cref="TableTicketTracker.IsOpenAtStation"/>) — "my table" badge + Open
/// affordance.
/// </param>
/// <param name="Orders">Open tickets referencing its session, worker ids resolved to names.</param>
/// <param name="BillRequested">True once the bill has been requested.</param>
/// <param name="BillIssued">True when the bill has been issued.</param>
/// <param name="Receipt">
/// This session's linked scanned receipt
/// (<see cref="ScannedReceiptLinks"/>).
/// </param>
public sealed record WaiterTableTileModel(
    TableTicketTracker.TableRow Table,
    bool Mine,
    IReadOnlyList<(uint Order, string Worker)> Orders,
    bool BillRequested,
    bool BillIssued,
    ScannedReceipt? Receipt);

/// <summary>One order card on the Orders tab: a local ticket.</summary>
/// <param name="Local">The ticket (our own, loaded back by its composite key).</param>
/// <param name="Table">Its session's table label; null for a room (count-only) order.</param>
/// <param name="Delivery">True for the delivery session.</param>
/// <param name="WorkerNo">The ticket worker's local number.</param>
/// <param name="Receipt">
/// The linked scanned receipt the ticket is bound to (<see cref="ScannedReceiptLinks"/>);
/// null until one is scanned.
/// </param>
/// <param name="Own">
/// Opened from this device's context — we can attend it. False for orders of
/// other workers tracked at the station.
/// </param>
public sealed record WaiterOrderCardModel(
    StoredTicket Local,
    string? Table,
    bool Delivery,
    int? WorkerNo,
    ScannedReceipt? Receipt,
    bool Own = true);
