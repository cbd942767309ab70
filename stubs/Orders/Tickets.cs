// Stand-in for Garvora.Orders: the station's ticket records that the home models name.
namespace Garvora.Orders;

/// <summary>A ticket kept at the station.</summary>
public sealed class StoredTicket;

/// <summary>Follows the tickets opened at the station per table.</summary>
public sealed class TableTicketTracker
{
    /// <summary>One row of the table reference list.</summary>
    public sealed class TableRow;
}
