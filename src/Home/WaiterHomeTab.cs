namespace WeldeFen.Home;

/// <summary>
/// The two home tabs (progressive navigation): these tabs
/// switch the content area in place.
/// </summary>
public enum WaiterHomeTab { Tables, Orders }

/// <summary>Stable ids and automation ids of <see cref="WaiterHomeTab"/>.</summary>
public static class WaiterHomeTabs
{
    /// <summary>The content-area order: Tables first.</summary>
    public static readonly WaiterHomeTab[] All = [WaiterHomeTab.Tables, WaiterHomeTab.Orders];

    /// <summary>
    /// Ids are fixed strings independent of enum names, so renaming a member does not change them;
    /// unknown values throw.
    /// </summary>
    public static string Id(this WaiterHomeTab tab) => tab switch
    {
        WaiterHomeTab.Tables => "tables",
        WaiterHomeTab.Orders => "orders",
        _ => throw new ArgumentOutOfRangeException(nameof(tab)),
    };

    /// <summary>
    /// Automation ids used by UI tests; keep in step with Id.
    /// </summary>
    public static string TestId(this WaiterHomeTab tab) => tab switch
    {
        WaiterHomeTab.Tables => "tab-tables",
        WaiterHomeTab.Orders => "tab-orders",
        _ => throw new ArgumentOutOfRangeException(nameof(tab)),
    };
}
