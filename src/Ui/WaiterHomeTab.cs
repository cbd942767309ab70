namespace WeldeFen.Ui;

/// <summary>
/// default(WaiterHomeTab) is Tables, since it is the zero member.
/// </summary>
public enum WaiterHomeTab
{
    Tables,
    Orders,
}
