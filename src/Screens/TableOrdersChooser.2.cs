using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

public static class TableOrdersChooser
{
    /// <summary>
    /// Shows a table's orders so staff can open one or start a new one. The returned task finishes
    /// when the dialog closes.
    /// </summary>
    public static async Task ShowAsync(
        FrameworkElement anchor, WorkSession session,
        Orders.Hall.TableView table, Action<OrderSummary> onOpen, Action onNewOrder)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var currency = session.CurrencyOf(table.LocationId);
        var list = new StackPanel { MinWidth = 420 };
        // Row callbacks capture this variable before the dialog exists; it is assigned just before
        // showing, and the null check covers clicks that happen earlier.
        GarvoraDialog? dialog = null;
        foreach (var o in table.Orders)
        {
            var ready = Orders.Hall.TablesLogic.ReadyItemCount(o);
            // Falls back to the last update time when an order has no session start, so elapsed
            // time is always shown.
            var meta = Ux.Row(Ux.Caption(OrderDisplay.FormatElapsed(now, o.SessionStart ?? o.UpdatedAt) + "  "));
            if (ready > 0) meta.Children.Add(Ux.Pill(WorkStrings.FloorTableReady(ready),
                0xFFB45309u));
            if (o.WaiterCallActive) meta.Children.Add(Ux.Pill(WorkStrings.WaiterCalling,
                0xFFDC2626u));
            var hold = Orders.Logic.CourseHold.Wait(o, now, 30);
            if (hold != null) meta.Children.Add(Ux.Pill(
                OrdersStrings.CourseWaitBadge(hold.Course, hold.Minutes),
                hold.Overdue ? 0xFFDC2626u : 0xFFB45309u, "table-choose-hold-" + o.OrderId));
            var submeta = Ux.Row(
                Ux.Pill(OrderDisplay.StatusLabel(session.Monitor.Strings,
                    string.IsNullOrWhiteSpace(o.Status) ? "new" : o.Status!, o.OrderType),
                    OrderDisplay.StatusColor(o.Status)),
                Ux.Text("  " + OrderDisplay.FormatPrice(o.TotalAmount, currency),
                    "Garvora.Text.Body", null, true, true));
            var row = Ux.CardButton(
                Ux.Split(Ux.Column(2, Ux.Text($"#{o.OrderNumber}", "Garvora.Text.Body", null, true, true),
                    meta), submeta),
                "table-choose-order-" + o.OrderId, $"#{o.OrderNumber}",
                () =>
                {
                    // The dialog is closed before the callback runs, so the opened order or
                    // new-order screen does not appear underneath it.
                    dialog?.RequestClose(false);
                    onOpen(o);
                });
            row.Margin = new Thickness(0, 0, 0, 6);
            list.Children.Add(row);
        }
        var newRow = Ux.Button("＋ " + WorkStrings.FloorTableNewOrderHere,
            "table-choose-new-order",
            () =>
            {
                dialog?.RequestClose(false);
                onNewOrder();
            }, wide: true);
        list.Children.Add(newRow);
        var cd = new GarvoraDialog
        {
            Title = WorkStrings.FloorTableOrdersTitle(table.Name),
            Content = list,
            ShowSecondary = false,
            PrimaryText = WorkStrings.Cancel,
            CloseOnBackdrop = true,
        };
        dialog = cd;
        await GarvoraDialogs.ShowAsync(anchor, cd);
    }
}
