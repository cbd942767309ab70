using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace WeldeFen.Screens;

/// <summary>
/// Перенос открытого счёта за другой столик. Два шага: список столиков
/// (свободные можно выбрать, занятые показаны неактивными), затем
/// подтверждение. Если перенос не удался и известна причина блокировки,
/// она показывается тостом.
/// </summary>
public static class TransferDialog
{
    public static async Task ShowAsync(
        FrameworkElement anchor,
        WorkSession session,
        OrderSummary order)
    {
        // Uses the display name when one is set. Otherwise it uses the raw code, and an empty
        // string when both are missing.
        var from = string.IsNullOrWhiteSpace(order.QrCodeName)
            ? order.QrCode ?? ""
            : order.QrCodeName;
        var candidates = TransferLogic.Candidates(
            order, session.TableCodes, session.Monitor.Orders.Orders);

        TransferCandidate? picked = null;
        GarvoraDialog? dialog = null;

        var body = new StackPanel { MinWidth = 420 };
        body.Children.Add(Ux.Muted(WorkStrings.BillTransferFrom(from)));

        if (candidates.Count == 0)
        {
            var none = Ux.Text(
                WorkStrings.BillTransferNone,
                "Garvora.Text.Body",
                wrap: true);
            body.Children.Add(Ux.Group("transfer-none", none, none.Text));
        }
        else
        {
            // Free tables are listed before busy ones, and each group keeps the order given by
            // Candidates.
            var free = candidates.Where(c => !c.Busy).ToList();
            var busy = candidates.Where(c => c.Busy).ToList();

            if (free.Count > 0)
                body.Children.Add(Ux.Section(WorkStrings.BillTransferFree));
            foreach (var c in free)
            {
                var button = Ux.CardButton(
                    Ux.Text(c.Name, "Garvora.Text.Title", wrap: true),
                    $"transfer-table-{c.CodeId}",
                    c.Name,
                    () =>
                    {
                        // dialog is assigned only after these handlers are built. The null check
                        // covers that window, and once the list is shown the handler closes the
                        // real dialog.
                        picked = c;
                        dialog?.RequestClose(true);
                    });
                button.Margin = new Thickness(0, 0, 0, 6);
                body.Children.Add(button);
            }

            if (busy.Count > 0)
                body.Children.Add(Ux.Section(WorkStrings.BillTransferBusy));
            foreach (var c in busy)
            {
                var button = Ux.CardButton(
                    Ux.Column(0,
                        Ux.Text(c.Name, "Garvora.Text.Title", wrap: true),
                        Ux.Caption(WorkStrings.BillTransferBusyHint)),
                    $"transfer-busy-{c.CodeId}",
                    c.Name,
                    () => { });

                // Видно, что есть и куда занято; выпилить совсем — значит
                // прятать правду.
                button.IsEnabled = false;
                button.Opacity = 0.45;
                button.Margin = new Thickness(0, 0, 0, 6);
                body.Children.Add(button);
            }
        }

        dialog = new GarvoraDialog
        {
            Title = WorkStrings.BillTransferTitle(order.OrderNumber),
            Content = new ScrollViewer
            {
                Content = body,
                MaxHeight = 520,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            },
            ShowSecondary = false,
            PrimaryText = WorkStrings.BillCancel,
            SecondaryTestId = "transfer-cancel",
            PrimaryTestId = "transfer-cancel",
        };

        await GarvoraDialogs.ShowAsync(anchor, dialog);

        // Picking a free table closes the list with RequestClose(true), but the primary button
        // also returns true. So the return value of ShowAsync is ignored, and only a non-null
        // picked means a table was chosen.
        if (picked is not { } target) return;

        var confirm = new GarvoraDialog
        {
            Title = WorkStrings.BillTransferConfirmAction,
            Content = new TextBlock
            {
                Text = WorkStrings.BillTransferConfirm(
                    order.OrderNumber, from, target.Name),
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryText = WorkStrings.BillTransferConfirmAction,
            SecondaryText = WorkStrings.BillCancel,
            PrimaryTestId = "transfer-confirm",
            SecondaryTestId = "transfer-confirm-cancel",
        };

        if (!await GarvoraDialogs.ShowAsync(anchor, confirm)) return;

        // Тексты итога готовятся заранее и передаются в сам вызов переноса.
        var unconfirmed = WorkStrings.BillTransferUnconfirmed(
            order.OrderNumber, target.Name);
        var transferred = WorkStrings.BillTransferDone(target.Name);

        var outcome = await session.Monitor.TransferOrderToTableAsync(
            order, target.CodeId, target.Name,
            unconfirmed: unconfirmed, transferred: transferred);

        // При отказе показываем причину блокировки, если она известна.
        if (!outcome.Success
            && TableTransfer.Block(order, target.CodeId, order.LocationId) is { } blocked)
            GarvoraToasts.Show(anchor,
                WorkStrings.Table.Get("Bill" + TransferLogic.BlockKey(blocked)));
    }
}
