using Garvora.Orders.Hall;

namespace WeldeFen.Tables;

/// <summary>State contract for the work app's Tables page.</summary>
/// <param name="MineOnly">Show only the operator's own tables.</param>
public sealed record TablesState(bool Loading, string? Error,
    IReadOnlyList<TableView> Tables, bool MineOnly)
{
    /// <summary>
    /// The filtered list is rebuilt on every read. When MineOnly is off, Tables itself is returned.
    /// </summary>
    public IReadOnlyList<TableView> Visible =>
        MineOnly ? Tables.Where(t => t.Mine).ToList() : Tables;
}
