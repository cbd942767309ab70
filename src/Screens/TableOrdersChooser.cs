/*
 * Builds and shows a modal list of the orders on one table, plus a button that starts a new order
 * there. Each order becomes a card button showing its number, elapsed time, badges for ready
 * items, a waiter call or a course hold, its status and its total. The dialog variable starts as
 * null and is only assigned after every button exists, so each click handler reaches the dialog
 * through that captured variable. A click closes the dialog and then calls onOpen or onNewOrder.
 * The method finishes when GarvoraDialogs.ShowAsync's task finishes.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Chooser for a table that holds several orders.
/// </summary>
public static class TableOrdersChooser
{
    public static async Task ShowAsync(
        FrameworkElement anchor,
        WorkSession session,
        TableView table,
        Action<OrderSummary> onOpen,
        Action onNewOrder)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var currency = session.CurrencyOf(table.LocationId);
        var list = new StackPanel { MinWidth = 420 };
        // Declared before the buttons so their click lambdas can capture it; the null-conditional
        // closes below guard the period before the assignment at the end.
        GarvoraDialog? dialog = null;

        foreach (var order in table.Orders)
        {
            var ready = TablesLogic.ReadyItemCount(order);
            // Elapsed time counts from SessionStart, falling back to UpdatedAt when the order has
            // no session start.
            var metaLeft = Ux.Row(Ux.Caption(OrderDisplay.FormatElapsed(now, order.SessionStart ?? order.UpdatedAt) + "  "));
            if (ready > 0)
            {
                metaLeft.Children.Add(Ux.Pill(WorkStrings.FloorTableReady(ready), 0xFFB45309u));
            }

            if (order.WaiterCallActive)
            {
                metaLeft.Children.Add(Ux.Pill(WorkStrings.WaiterCalling, 0xFFDC2626u));
            }

            var hold = CourseHold.Wait(order, now, 30);
            // A null hold means no course badge for this order.
            if (hold is not null)
            {
                metaLeft.Children.Add(Ux.Pill(
                    OrdersStrings.CourseWaitBadge(hold.Course, hold.Minutes),
                    hold.Overdue ? 0xFFDC2626u : 0xFFB45309u,
                    "table-choose-hold-" + order.OrderId));
            }

            var statusPill = Ux.Row(Ux.Pill(
                OrderDisplay.StatusLabel(session.Monitor.Strings, string.IsNullOrWhiteSpace(order.Status) ? "new" : order.Status, order.OrderType),
                OrderDisplay.StatusColor(order.Status)));
            statusPill.Children.Add(Ux.Text("  " + OrderDisplay.FormatPrice(order.TotalAmount, currency),
                "Garvora.Text.Body", bold: true, allowWrap: true));

            var button = Ux.CardButton(
                Ux.Split(Ux.Column(2, Ux.Text("#" + order.OrderNumber, "Garvora.Text.Body", bold: true, allowWrap: true), metaLeft), statusPill),
                "table-choose-order-" + order.OrderId,
                "#" + order.OrderNumber,
                () =>
                {
                    // The chooser is closed with false first, then the chosen order is handed to
                    // the caller.
                    dialog?.RequestClose(false);
                    onOpen(order);
                });
            button.Margin = new Thickness(0, 0, 0, 6);
            list.Children.Add(button);
        }

        var newBtn = Ux.Button("＋ " + WorkStrings.FloorTableNewOrderHere, "table-choose-new-order", () =>
                {
                    dialog?.RequestClose(false);
                    onNewOrder();
                }, allowWrap: true);
        list.Children.Add(newBtn);

        dialog = new GarvoraDialog
        {
            Title = WorkStrings.FloorTableOrdersTitle(table.Name),
            Content = list,
            ShowSecondary = false,
            PrimaryText = WorkStrings.Cancel,
            CloseOnBackdrop = true
        };
        await GarvoraDialogs.ShowAsync(anchor, dialog);
    }
}
