/*
 * Moves an order to another table through two dialogs, a table picker and then a confirmation.
 * Candidates are split into free and busy lists; only free cards are clickable and record the
 * pick. The picker's only button is Cancel, so the captured pick, not the dialog's return value,
 * decides whether the flow continues. After confirmation the monitor performs the transfer, and a
 * failure with a locally computed block reason shows that reason as a toast.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Bill transfer, waiter's side — moves an order to another table. The candidates come from
/// <see cref="TransferLogic.Candidates"/> over the session's tables and the monitor's live
/// orders: free tables can be picked, busy ones are listed but disabled. After confirmation
/// the transfer goes through the monitor; when it fails, the reason it was blocked is shown
/// as a toast.
/// </summary>
public static class TransferDialog
{
    public static async System.Threading.Tasks.Task ShowAsync(
        FrameworkElement anchor, WorkSession session, OrderSummary order)
    {
        // The source label prefers the table name, falls back to the QR code, and then to an empty
        // string.
        var from = string.IsNullOrWhiteSpace(order.QrCodeName) ? order.QrCode ?? "" : order.QrCodeName;
        var candidates = TransferLogic.Candidates(order, session.TableCodes, session.Monitor.Orders.Orders);
        TransferCandidate? picked = null;
        GarvoraDialog? picker = null;

        var body = new StackPanel { MinWidth = 420 };
        body.Children.Add(Ux.Muted(WorkStrings.BillTransferFrom(from)));

        // With no candidates, only a message is shown, and the picker can only be cancelled.
        if (candidates.Count == 0)
        {
            var empty = Ux.Text(WorkStrings.BillTransferNone, "Garvora.Text.Body", null, false, true);
            body.Children.Add(Ux.Group("transfer-none", empty, empty.Text));
        }
        else
        {
            var free = candidates.Where(c => !c.Busy).ToList();
            var busy = candidates.Where(c => c.Busy).ToList();
            // Each section header is added only when its list is non-empty.
            if (free.Count > 0) body.Children.Add(Ux.Section(WorkStrings.BillTransferFree));
            foreach (var c in free)
            {
                var card = Ux.CardButton(
                    Ux.Text(c.Name, "Garvora.Text.Title", null, false, true), "transfer-table-" + c.CodeId, c.Name,
                    () => { picked = c; picker?.RequestClose(true); }, flex: 1);
                card.Margin = new Thickness(0, 0, 0, 6);
                body.Children.Add(card);
            }
            if (busy.Count > 0) body.Children.Add(Ux.Section(WorkStrings.BillTransferBusy));
            foreach (var c in busy)
            {
                var card = Ux.CardButton(
                    Ux.Column(0, Ux.Text(c.Name, "Garvora.Text.Title", null, false, true),
                                 Ux.Caption(WorkStrings.BillTransferBusyHint)),
                    "transfer-busy-" + c.CodeId, c.Name, () => { }, flex: 1);
                card.IsEnabled = false;
                card.Opacity = 0.45;
                card.Margin = new Thickness(0, 0, 0, 6);
                body.Children.Add(card);
            }
        }

        // The secondary button is hidden and the primary acts as Cancel, which is why both test
        // IDs match.
        picker = new GarvoraDialog
        {
            Title = WorkStrings.BillTransferTitle(order.OrderNumber),
            Content = new ScrollViewer { Content = body, MaxHeight = 520,
                                         VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            ShowSecondary = false,
            PrimaryText = WorkStrings.BillCancel,
            SecondaryTestId = "transfer-cancel",
            PrimaryTestId = "transfer-cancel"
        };
        await GarvoraDialogs.ShowAsync(anchor, picker);
        // The picker's result is ignored, because closing via Cancel leaves picked null and ends
        // the flow.
        if (picked is not { } target) return;

        var confirm = new GarvoraDialog
        {
            Title = WorkStrings.BillTransferConfirmAction,
            Content = new TextBlock { Text = WorkStrings.BillTransferConfirm(order.OrderNumber, from, target.Name), TextWrapping = TextWrapping.Wrap },
            PrimaryText = WorkStrings.BillTransferConfirmAction,
            SecondaryText = WorkStrings.BillCancel,
            PrimaryTestId = "transfer-confirm",
            SecondaryTestId = "transfer-confirm-cancel"
        };
        if (!await GarvoraDialogs.ShowAsync(anchor, confirm)) return;

        var unconfirmed = WorkStrings.BillTransferUnconfirmed(order.OrderNumber, target.Name);
        var done = WorkStrings.BillTransferDone(target.Name);
        // Both message texts are built here and handed to the monitor along with the target table.
        var result = await session.Monitor.TransferOrderToTableAsync(order, target.CodeId, target.Name, unconfirmed, done);
        // On failure, the block reason is re-derived locally. If none is found, nothing more is
        // shown here.
        if (!result.Success && TableTransfer.Block(order, target.CodeId, order.LocationId) is { } blocked)
        {
            // The toast text is looked up by prefixing the block key with "Bill".
            GarvoraToasts.Show(anchor, WorkStrings.Table.Get("Bill" + TransferLogic.BlockKey(blocked)));
        }
    }
}
