using Garvora.Core;
using Garvora.Orders.Logic;
using Garvora.UI.Models;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using System.Windows;
using System.Windows.Controls;
using Garvora.UI.Controls;

namespace WeldeFen.Screens;

/// <summary>Monitor work area: the orders list with statuses, and an order view that allows
/// no changes but offers payment.</summary>
public sealed class MonitorScreen : WorkShell
{
    public MonitorScreen(WorkWindow window, WorkSession session) : base(window, session, WorkStrings.ModeMonitor)
    {
        // The list is built once here with no tabs; the flags differ from the waiter's orders list
        // to suit a device with no staff member.
        SetMain(new OrdersListView(session, false, true, OpenOrder));
    }

    protected override IEnumerable<UIElement> HeaderActions()
    {
        yield return Ux.IconButton("\uE72C", WorkStrings.Refresh, null, () => M.RefreshAsync());
    }

    /// <summary>
    /// Changes are disallowed and only close and payment are wired; every other detail action is
    /// passed as null.
    /// </summary>
    protected override OrderDetailHost DetailHost() => new(
        CloseOrder,
        null, null, null,
        null, null,
        null,
        false,
        OpenPayment,
        null);
}
