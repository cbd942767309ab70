using System.Collections.Generic;
using System.Linq;
using Garvora.Orders.Hall;

namespace WeldeFen.Session;

/// <summary>
/// Снимок зала.
/// </summary>
public sealed record TablesState(bool Loading, string? Error, IReadOnlyList<TableView> Tables, bool MineOnly)
{
    /// <summary>Порядок зала; фильтр — чисто клиентский ("Только мои").</summary>
    public IReadOnlyList<TableView> Visible => MineOnly
        ? Tables.Where(t => t.Mine).ToList()
        : Tables;
}
