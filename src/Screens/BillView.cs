/*
 * Shows one order's bill in WPF and lets staff print a precheck, switch to a payment QR code and
 * start payment. When the control loads, it subscribes to order updates and calls LoadAsync, which
 * fetches the order file, builds a BillData through BillBuilder and renders it. Render fills the
 * header texts and the body, and RenderActions rebuilds the footer buttons. Neither is data-bound,
 * so both must be called again after _bill, _file, _secondLang, _showQr or the print fields
 * change. Print sends the precheck through the session and keeps the outcome in _printDone, which
 * the next body render shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using Garvora.Tsd.UI.Common;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using Garvora.Core.Models;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using static WeldeFen.Ui.Ux;

namespace WeldeFen.Screens;

/// <summary>The Windows bill screen: lines, service fee, tax on top, tip, QR toggle and language-aware precheck print.
/// Keeps the screen on while open, shows the guest-list caveat, the print status with retry and the precheck mark.
/// Escape closes, Ctrl+P prints.</summary>
public sealed class BillView : UserControl
{
    private readonly WorkSession _session;
    private readonly Action? _onPay;
    private readonly BillQrBlock? _qr;
    /// <summary>
    /// Replaced by the newer summary whenever OnOrders sees one of the watched fields change.
    /// </summary>
    private OrderSummary _order;
    /// <summary>
    /// Stays null until the first successful load; while it is null, the print, language and QR
    /// buttons are disabled and Render does nothing.
    /// </summary>
    private BillData? _bill;
    /// <summary>
    /// Kept beside the bill because language choices and printing both need the raw order file.
    /// </summary>
    private OrderFile? _file;
    /// <summary>
    /// Fetched after the bill is already on screen; a failed fetch leaves it unchanged.
    /// </summary>
    private string? _secondLang;
    private bool _showQr;
    /// <summary>
    /// Stops overlapping loads: a second LoadAsync that starts while one is running returns at once
    /// and does nothing.
    /// </summary>
    private bool _loading;
    private bool _printing;
    /// <summary>
    /// Null means there is no status line to show; Print clears it at the start of each attempt.
    /// </summary>
    private (PrecheckOutcome Outcome, string? MarkFailedReason)? _printDone;
    /// <summary>
    /// The operation id of the latest print, reused by a retry so the retry counts as the same
    /// operation.
    /// </summary>
    private string? _lastOpId;
    /// <summary>
    /// The languages chosen for the latest print, so a retry prints in the same languages.
    /// </summary>
    private ReceiptLang.Langs? _lastLangs;
    private readonly ContentControl _body = new();
    private readonly TextBlock _title = Ux.Title(WorkStrings.BillBillTitle);
    private readonly TextBlock _sub = Ux.Muted("");
    private readonly StackPanel _actions = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(12) };

    public BillView(WorkSession session, OrderSummary order, Action back, Action? onPay = null)
    {
        _session = session;
        _order = order;
        _onPay = onPay;
        // Computed once from the order passed in; later order updates do not recompute the QR
        // block.
        _qr = session.Bill.Qr(order);

        var close = Ux.IconButton("\uE711", WorkStrings.BillClose, "bill-close", back);
        var header = Ux.Split(Ux.Column(2, _title, _sub), close);
        header.Margin = new Thickness(20, 12, 8, 8);

        var layout = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        layout.Children.Add(header);
        var top = Ux.Divider();
        DockPanel.SetDock(top, Dock.Top);
        layout.Children.Add(top);
        var footer = new DockPanel();
        var bottom = Ux.Divider();
        DockPanel.SetDock(bottom, Dock.Top);
        footer.Children.Add(bottom);
        footer.Children.Add(_actions);
        DockPanel.SetDock(footer, Dock.Bottom);
        layout.Children.Add(footer);
        // The scroll view fills the middle (added last, never docks out).
        layout.Children.Add(new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        layout.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = Ux.Group("bill-screen", layout, WorkStrings.BillBillTitle);

        Focusable = true;
        // Key presses reach this handler only when the control has focus, which is why it is
        // Focusable and calls Focus() once loaded.
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) { back(); e.Handled = true; }
            else if (e.Key == Key.P && Keyboard.Modifiers == ModifierKeys.Control) { Print(); e.Handled = true; }
        };
        // Each subscription made here is removed in Unloaded, so order updates stop once the
        // screen leaves the tree. Keep-screen-on is switched the same way.
        Loaded += async (_, _) =>
        {
            WorkBill.KeepScreenOn(true);
            _session.Monitor.OrdersChanged += OnOrders;
            Focus();
            await LoadAsync(showSpinner: true);
        };
        Unloaded += (_, _) =>
        {
            _session.Monitor.OrdersChanged -= OnOrders;
            WorkBill.KeepScreenOn(false);
        };
        // Builds the footer right away with every action disabled, because no bill exists yet.
        RenderActions();
    }

    /// <summary>
    /// Ignores summaries for other orders, and changes to fields outside the five compared here. A
    /// real change reloads without a spinner, so the current bill stays visible while the new one
    /// loads.
    /// </summary>
    private void OnOrders(Garvora.Orders.State.OrdersUi ui)
    {
        var fresh = ui.Orders.FirstOrDefault(o => o.OrderId == _order.OrderId);
        if (fresh == null) return;
        var changed = fresh.UpdatedAt != _order.UpdatedAt
            || fresh.TotalAmount != _order.TotalAmount
            || fresh.PaymentStatus != _order.PaymentStatus
            || fresh.Status != _order.Status
            || fresh.TipAmount != _order.TipAmount;
        if (!changed) return;
        _order = fresh;
        // Queued on the control's dispatcher so the reload and its UI changes run on the UI
        // thread.
        _ = Dispatcher.InvokeAsync(() => LoadAsync(showSpinner: false));
    }

    /// <summary>
    /// showSpinner is true for the first load and for manual retries. It is false for background
    /// refreshes, which keep the old bill on screen and on failure leave it untouched.
    /// </summary>
    private async Task LoadAsync(bool showSpinner)
    {
        if (_loading) return;
        _loading = true;
        if (showSpinner || _bill == null) _body.Content = new LoadingBox { Text = WorkStrings.BillLoading };
        try
        {
            var file = await _session.Orders.FetchOrderDetailsAsync(_session.Monitor.OrderFolder(_order.LocationId), _order.OrderId);
            var location = _session.Location(_order.LocationId);
            // Table name fallback: the file's QR code name, then the summary's, then the name of
            // the table code whose Id matches the order's QrCode, ignoring case. If all three are
            // blank or missing, the result is null.
            var codeName = !string.IsNullOrWhiteSpace(file.QrCodeName) ? file.QrCodeName
                : !string.IsNullOrWhiteSpace(_order.QrCodeName) ? _order.QrCodeName
                : _session.TableCodes.FirstOrDefault(t => string.Equals(t.Id, _order.QrCode, StringComparison.OrdinalIgnoreCase))?.Name;
            var header = new BillHeader(location?.DisplayName ?? "", codeName, file.OrderNumber ?? _order.OrderNumber,
                file.Waiter?.Name ?? _order.WaiterName);
            _bill = BillBuilder.Build(file, header, _session.CurrencyOf(_order.LocationId),
                _session.Monitor.Orders.MenuNames, location?.TaxOnTop ?? false);
            _file = file;
            // Renders before the second language is fetched, so the bill shows without waiting for
            // that call.
            Render();
            // A failure here is swallowed because the second language only adds print choices;
            // RenderActions in the finally block picks up whatever value is set.
            try { _secondLang = await _session.Bill.SecondLanguageAsync(_order.LocationId); } catch (Exception e) when (e is not OperationCanceledException) { }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The error and retry view replaces the body only when no bill is shown yet or the
            // caller asked for a visible load; a failed background refresh is silent.
            if (_bill == null || showSpinner)
            {
                var error = Ux.Text(WorkStrings.BillLoadFailed, "Garvora.Text.Title", Ux.Rgb(0xDC2626, 1), wrap: true);
                error.Margin = new Thickness(20);
                _body.Content = Ux.Column(8,
                    Ux.Group("bill-error", error, error.Text),
                    Ux.Button(WorkStrings.BillRetry, null, () => _ = LoadAsync(showSpinner: true)));
            }
        }
        finally { _loading = false; RenderActions(); }
    }

    private void Render()
    {
        var bill = _bill;
        if (bill == null) return;
        var h = bill.Header;
        // Blank parts are dropped, so with no table name the title is only the bill label, without
        // a trailing separator.
        _title.Text = string.Join(" · ", new[] { WorkStrings.BillBillTitle, h.TableName }.Where(s => !string.IsNullOrWhiteSpace(s)));
        // Joins up to three parts (order number, location, waiter), leaving out missing or blank
        // ones; with none present, the subtitle is empty.
        _sub.Text = string.Join(" · ", new[] { h.OrderNumber is { } n ? $"{WorkStrings.BillOrderLabel} №{n}" : null, string.IsNullOrWhiteSpace(h.LocationName) ? null : h.LocationName,
            string.IsNullOrWhiteSpace(h.WaiterName) ? null : $"{WorkStrings.BillWaiterLabel}: {h.WaiterName}" }.Where(s => s != null)!);
        // The QR panel is shown only when it is toggled on and a QR block exists; otherwise the
        // normal bill body is shown.
        _body.Content = _showQr && _qr != null ? QrPanel(bill, _qr) : BillBody(bill);
    }

    /// <summary>
    /// Falls back to "GEL" when no bill is loaded yet.
    /// </summary>
    private string Money(double v) => BillMoney.Format(v, _bill?.Currency ?? "GEL");

    /// <summary>
    /// Builds the itemised body: the lines, then the subtotal and the optional charges, then the
    /// total, payment state, guest caveat, precheck time and print status.
    /// </summary>
    private StackPanel BillBody(BillData bill)
    {
        var col = new StackPanel { Margin = new Thickness(20, 12, 20, 20), MaxWidth = 720, HorizontalAlignment = HorizontalAlignment.Left };
        if (bill.Lines.Count == 0) col.Children.Add(Ux.Title(WorkStrings.BillEmptyBill));
        foreach (var line in bill.Lines)
        {
            // The quantity has a fixed width so the names line up across rows.
            var qty = new TextBlock { Text = QtyFormat.FormatLineQtySuffixed(line.Quantity, line.SoldByWeight), FontWeight = FontWeights.Bold, Width = 72 };
            qty.SetResourceReference(StyleProperty, "Garvora.Text.Title");
            var middle = Ux.Column(0, Ux.Text(line.Name, "Garvora.Text.Title", wrap: true));
            if (line.Options is { } opts) middle.Children.Add(Ux.Muted(opts));
            if (line.Note is { } note) middle.Children.Add(Ux.Muted("✎ " + note));
            // Quantity is docked left and the total right; the name column is added last, so it
            // fills the width left between them.
            var row = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
            DockPanel.SetDock(qty, Dock.Left);
            var total = Ux.Text(Money(line.LineTotal), "Garvora.Text.Title", wrap: true);
            total.Margin = new Thickness(12, 0, 0, 0);
            DockPanel.SetDock(total, Dock.Right);
            row.Children.Add(qty);
            row.Children.Add(total);
            row.Children.Add(middle);
            col.Children.Add(Ux.Group("bill-line-" + line.LineId, row, line.Name));
        }
        col.Children.Add(Ux.Divider());
        col.Children.Add(SumRow(WorkStrings.BillSubtotal, Money(bill.Subtotal)));
        // Each optional row appears only when its amount is above zero; the subtotal and the total
        // are always shown. Discount is shown with a leading minus sign.
        if (bill.Discount > 0) col.Children.Add(SumRow(WorkStrings.BillDiscount, "−" + Money(bill.Discount)));
        if (bill.ServiceFee > 0) col.Children.Add(SumRow(WorkStrings.BillServiceFee, Money(bill.ServiceFee), "bill-service-fee"));
        // Uses the bill's own tax caption, and the fixed text "Sales tax" when it has none.
        if (bill.Tax > 0) col.Children.Add(SumRow(bill.TaxCaption ?? "Sales tax", Money(bill.Tax), "bill-tax-addon"));
        if (bill.DeliveryFee > 0) col.Children.Add(SumRow(WorkStrings.BillDeliveryFee, Money(bill.DeliveryFee), "bill-delivery-fee"));
        if (bill.Packaging > 0) col.Children.Add(SumRow(bill.PackagingCaption(WorkStrings.BillPackagingFee), Money(bill.Packaging), "bill-packaging-fee"));
        if (bill.Tip > 0) col.Children.Add(SumRow(WorkStrings.BillTip, Money(bill.Tip)));
        var totalRow = Ux.Split(new TextBlock { Text = WorkStrings.BillTotal, FontSize = 28, FontWeight = FontWeights.ExtraBold },
            new TextBlock { Text = Money(bill.Total), FontSize = 32, FontWeight = FontWeights.ExtraBold });
        totalRow.Margin = new Thickness(0, 8, 0, 8);
        col.Children.Add(Ux.Group("bill-total", totalRow, $"{WorkStrings.BillTotal} {Money(bill.Total)}"));
        AddPaidProgress(col, bill);
        AddGuestCaveat(col, bill);
        // The precheck line appears only when BillTime.HhMm can format the bill's PrecheckAt; a
        // successful Print sets that value.
        if (BillTime.HhMm(bill.PrecheckAt) is { } at)
        {
            var t = Ux.Text("🧾 " + WorkStrings.BillPrecheckPrintedAt(at), "Garvora.Text.Body", Ux.Rgb(0x059669, 1), wrap: true);
            t.Margin = new Thickness(0, 8, 0, 0);
            col.Children.Add(Ux.Group("bill-precheck-at", t, t.Text));
        }
        AddPrintStatus(col);
        return col;
    }

    /// <summary>
    /// Shows a badge when the bill is fully paid, a progress bar with the remaining amount when it
    /// is only partly paid, and nothing when there are no payments.
    /// </summary>
    private void AddPaidProgress(StackPanel col, BillData bill)
    {
        if (bill.FullyPaid)
        {
            var badge = Ux.Text("✔ " + WorkStrings.BillFullyPaid, "Garvora.Text.Title", Ux.Rgb(0x047857, 1), bold: true, wrap: true);
            col.Children.Add(Ux.Group("bill-fully-paid",
                new Border { Background = Ux.Rgb(0x059669, 0.12), CornerRadius = new CornerRadius(10), Padding = new Thickness(14), Child = badge }, badge.Text));
        }
        else if (bill.HasPayments)
        {
            // Maximum is at least 0.01, so a zero total still gives a valid range. Value is capped
            // at the total, so overpaying fills the bar: total 40 with 50 paid sets Value to 40.
            var bar = new ProgressBar { Minimum = 0, Maximum = Math.Max(bill.Total, 0.01), Value = Math.Min(bill.Paid, bill.Total), Height = 8, Margin = new Thickness(0, 4, 0, 4) };
            var caption = WorkStrings.BillPaidProgress(Money(bill.Paid), Money(bill.Total));
            col.Children.Add(Ux.Group("bill-paid-progress",
                Ux.Column(4, Ux.Text(caption, "Garvora.Text.Title", wrap: true), bar, SumRow(WorkStrings.BillRemaining, Money(bill.Remaining))), caption));
        }
    }

    private static void AddGuestCaveat(StackPanel col, BillData bill)
    {
        // GuestBillParity.Caveat decides whether a note is needed; a null result adds nothing.
        if (GuestBillParity.Caveat(bill.GuestDiffList, WorkBill.CaveatText()) is not { } caveat) return;
        var note = Ux.Text("ℹ " + caveat, "Garvora.Text.Body", Ux.Rgb(0xB45309, 1), wrap: true);
        note.Margin = new Thickness(0, 6, 0, 0);
        col.Children.Add(Ux.Group("bill-guest-amount-caveat", note, note.Text));
    }

    /// <summary>
    /// While printing, only the busy row is shown. Afterwards, the outcome line is shown, plus a
    /// warning if the precheck mark failed, plus a retry button for a failed print.
    /// </summary>
    private void AddPrintStatus(StackPanel col)
    {
        if (_printing)
        {
            var row = Ux.Row(new ProgressBar { IsIndeterminate = true, Width = 24, Height = 6, Margin = new Thickness(0, 0, 12, 0) },
                Ux.Text(WorkStrings.BillPrinting, "Garvora.Text.Body", wrap: true));
            row.Margin = new Thickness(0, 10, 0, 0);
            col.Children.Add(Ux.Group("bill-printing", row, WorkStrings.BillPrinting));
            return;
        }
        if (_printDone is not { } done) return;
        var (text, color, testId) = done.Outcome switch
        {
            PrecheckOutcome.Printed => ("✔ " + WorkStrings.BillPrintedOk, Ux.Rgb(0x059669, 1), "bill-print-ok"),
            PrecheckOutcome.Fiscal => ("✔ " + WorkStrings.BillPrintedOnRegister, Ux.Rgb(0x059669, 1), "bill-print-fiscal"),
            PrecheckOutcome.Queued => ("⏳ " + WorkStrings.BillPrintQueued, Ux.Rgb(0xB45309, 1), "bill-print-queued"),
            PrecheckOutcome.Failed f => ("✖ " + WorkStrings.BillPrintFailed(f.Reason), Ux.Rgb(0xDC2626, 1), "bill-print-failed"),
            _ => ("", Ux.Rgb(0, 1), "bill-print-failed")
        };
        var statusText = Ux.Text(text, "Garvora.Text.Body", color, wrap: true);
        statusText.Margin = new Thickness(0, 10, 0, 0);
        col.Children.Add(Ux.Group(testId, statusText, text));
        // Shown on its own next to the outcome: the print can succeed while marking the order as
        // prechecked fails.
        if (done.MarkFailedReason is { } markErr)
        {
            var markLine = Ux.Text("⚠ " + WorkStrings.BillPrecheckMarkFailed(markErr), "Garvora.Text.Body", Ux.Rgb(0xB45309, 1), wrap: true);
            col.Children.Add(Ux.Group("bill-precheck-mark-failed", markLine, markLine.Text));
        }
        if (done.Outcome is PrecheckOutcome.Failed)
        {
            // A retry reuses the last operation id and language choice (see Print), not a new
            // request.
            var retry = Ux.Button(WorkStrings.BillRetry, "bill-print-retry", () => Print(retry: true));
            retry.HorizontalAlignment = HorizontalAlignment.Left;
            retry.Margin = new Thickness(0, 6, 0, 0);
            col.Children.Add(retry);
        }
    }

    /// <summary>
    /// Same totals and payment state as the bill body, but shows the scannable code and its URL in
    /// place of the lines.
    /// </summary>
    private UIElement QrPanel(BillData bill, BillQrBlock qr)
    {
        var col = new StackPanel { Margin = new Thickness(20, 12, 20, 20), MaxWidth = 560, HorizontalAlignment = HorizontalAlignment.Center };
        var title = Ux.Text(WorkStrings.BillQrTitle, "Garvora.Text.Headline", bold: true, wrap: true);
        title.TextAlignment = TextAlignment.Center;
        col.Children.Add(title);
        var image = new Border
        {
            Background = Brushes.White, CornerRadius = new CornerRadius(12), Padding = new Thickness(12),
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 12, 0, 12),
            Child = TsdQr.Image(qr.Payload, 300)
        };
        // The code is drawn 300 units wide on a white padded card, and the accessible group is
        // named by the display URL.
        col.Children.Add(Ux.Group("bill-qr", image, qr.DisplayUrl));
        var url = Ux.Muted(qr.DisplayUrl);
        url.TextAlignment = TextAlignment.Center;
        col.Children.Add(url);
        var hint = Ux.Text(WorkStrings.BillQrHint, "Garvora.Text.Body", wrap: true);
        hint.TextAlignment = TextAlignment.Center;
        hint.Margin = new Thickness(0, 8, 0, 8);
        col.Children.Add(hint);
        // OnlinePayment has three states: false shows a caution, null shows a neutral note, and
        // true adds nothing.
        switch (qr.OnlinePayment)
        {
            case false:
            {
                var caution = Ux.Text("⚠ " + WorkStrings.BillQrProviderOff, "Garvora.Text.Body", Ux.Rgb(0xB45309, 1), wrap: true);
                caution.TextAlignment = TextAlignment.Center;
                col.Children.Add(Ux.Group("bill-qr-provider-off", caution, caution.Text));
                break;
            }
            case null:
            {
                var neutral = Ux.Muted("ℹ " + WorkStrings.BillQrProviderUnknown);
                neutral.TextAlignment = TextAlignment.Center;
                col.Children.Add(Ux.Group("bill-qr-provider-unknown", neutral, neutral.Text));
                break;
            }
        }
        var totalRow = Ux.Split(Ux.Text(WorkStrings.BillTotal, "Garvora.Text.Title", bold: true, wrap: true), Ux.Text(Money(bill.Total), "Garvora.Text.Title", bold: true, wrap: true));
        totalRow.Margin = new Thickness(0, 8, 0, 0);
        col.Children.Add(totalRow);
        AddPaidProgress(col, bill);
        AddGuestCaveat(col, bill);
        return col;
    }

    /// <summary>
    /// Throws away and rebuilds every footer button from the current state, so button labels and
    /// enabled flags are always recomputed here.
    /// </summary>
    private void RenderActions()
    {
        _actions.Children.Clear();
        var hasBill = _bill != null;
        var print = Ux.Button(_printing ? WorkStrings.BillPrinting : WorkStrings.BillPrintAction, "bill-print", () => Print(), enabled: hasBill && !_printing);
        print.MinHeight = Ux.Touch;
        print.ToolTip = "Ctrl+P";
        _actions.Children.Add(print);
        // The language button appears only after a load has stored the file and
        // ReceiptLang.HasChoice reports more than one option.
        if (_file is { } file)
        {
            var choices = WorkBill.LangChoices(file, _session.Monitor.Orders.MenuNames, _secondLang);
            if (ReceiptLang.HasChoice(choices))
            {
                // Its own action is empty; the Click handler added below opens the context menu,
                // and each menu item starts a print.
                var langButton = Ux.Button("🌐 " + WorkStrings.BillPrintLangAction, "bill-print-lang", () => { }, enabled: hasBill && !_printing);
                langButton.MinHeight = Ux.Touch;
                langButton.Margin = new Thickness(8, 0, 0, 0);
                var menu = new ContextMenu();
                menu.TestId("bill-print-lang-dialog");
                foreach (var opt in choices)
                {
                    var item = new MenuItem
                    {
                        Header = ReceiptLang.ChoiceLabel(opt, WorkStrings.Table["BillPrintLangBoth"], code => GarvoraLanguage.Of(code)?.Name ?? code),
                        MinHeight = 40
                    };
                    item.TestId("bill-print-lang-" + opt.Id);
                    var langs = opt.Langs;
                    // Each item prints with its own option's languages, which are then stored for
                    // a later retry.
                    item.Click += (_, _) => Print(langs: langs);
                    menu.Items.Add(item);
                }
                langButton.ContextMenu = menu;
                langButton.Click += (_, _) => { menu.PlacementTarget = langButton; menu.IsOpen = true; };
                langButton.ToolTip = WorkStrings.BillPrintLangTitle;
                _actions.Children.Add(langButton);
            }
        }
        if (_qr != null)
        {
            // While the QR panel shows, the toggle is labelled with the bill title, so it reads as
            // "back to the bill".
            var qr = Ux.Button(_showQr ? WorkStrings.BillBillTitle : WorkStrings.BillQrAction, "bill-qr-toggle",
                () => { _showQr = !_showQr; Render(); RenderActions(); }, enabled: hasBill);
            qr.MinHeight = Ux.Touch;
            qr.Margin = new Thickness(8, 0, 0, 0);
            _actions.Children.Add(qr);
        }
        // The pay button is hidden once the bill is fully paid. Before the first load it is still
        // shown, but disabled.
        if (_onPay != null && _bill?.FullyPaid != true)
        {
            var pay = Ux.Button(WorkStrings.BillPayAction, "bill-pay", _onPay, ButtonKind.Primary, hasBill);
            pay.MinHeight = Ux.Touch;
            pay.Margin = new Thickness(8, 0, 0, 0);
            _actions.Children.Add(pay);
        }
    }

    /// <summary>
    /// Ignored while a print is running or before a bill is loaded. On a retry with no earlier id,
    /// the ??= step still creates a fresh operation id.
    /// </summary>
    private async void Print(bool retry = false, ReceiptLang.Langs? langs = null)
    {
        if (_printing || _bill is not { } bill) return;
        _printing = true;
        _printDone = null;
        var opId = retry ? _lastOpId : null;
        opId ??= PrecheckPrinter.NewOpId(default);
        _lastOpId = opId;
        // The assignment to _lastLangs after this keeps the stored choice: for a retry it writes
        // back the same value, and for a new print it records the new choice.
        if (retry) langs = _lastLangs; // a retry reuses the operation + the chosen languages
        _lastLangs = langs;
        // Renders before awaiting, so the busy row shows at once and the print buttons are
        // disabled during the call.
        Render();
        RenderActions();
        try
        {
            var (res, markError, precheckAt) = await _session.Bill.PrintAsync(_order, bill, opId, langs: langs, file: _file, names: _session.Monitor.Orders.MenuNames);
            _printDone = (res, markError);
            // The precheck time goes into the local bill only when printing returned a time and
            // the mark did not fail; the record copy leaves every other field as it was.
            if (precheckAt != null && markError == null && _bill is { } b) _bill = b with { PrecheckAt = precheckAt };
        }
        finally { _printing = false; Render(); RenderActions(); }
    }

    /// <summary>
    /// Wraps the row in a named accessible group only when a test id is given; otherwise the row is
    /// returned bare.
    /// </summary>
    private static UIElement SumRow(string label, string value, string? testId = null)
    {
        var row = Ux.Split(Ux.Text(label, "Garvora.Text.Title", wrap: true), Ux.Text(value, "Garvora.Text.Title", wrap: true));
        row.Margin = new Thickness(0, 4, 0, 4);
        return testId == null ? row : Ux.Group(testId, row, label + " " + value);
    }
}
