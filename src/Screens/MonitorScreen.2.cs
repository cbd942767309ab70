using System.Collections.Generic;
using System.Windows;
using Garvora.Core.Models;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>Режим монитора: устройство без работника, только просмотр заказов.</summary>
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

    // Монитор не управляет заказами: только просмотр и оплата.
    protected override OrderDetailHost DetailHost() => new(
        CloseOrder,
        null, null, null,
        null, null,
        null,
        false,
        OpenPayment,
        null);
}
