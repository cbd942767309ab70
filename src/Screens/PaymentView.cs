/*
 * Runs the payment screen for one order: the cashier picks a method, a tip and, for cash, the
 * amount tendered, sees the live totals and the cash shift, then submits. Render rebuilds the
 * whole body from the private fields after every change, and Compute asks the session's payment
 * quote for the tip base and the amount due. Open shifts load once the control is loaded. Submit
 * builds a PayRequest and Pay streams its stages back onto the UI thread. Once _progress is set,
 * Render shows the progress or result panel in place of the form.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Auth.Canon;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using Garvora.Core.Models;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using TestIdExtensions = Garvora.UI.Controls.TestIdExtensions;
namespace WeldeFen.Screens;

/// <summary>Payment screen: method, tip, cash tender and cash shift choice.
/// Tip % relative to the amount after the order discount, rounded to two
/// decimals — sum due = total + tip.</summary>
public sealed class PaymentView : UserControl
{
    /// <summary>
    /// Preset tip chips; the 0 entry is labelled as "no tip" rather than "0%".
    /// </summary>
    private static readonly int[] TipPercents = [0, 5, 10, 15, 20];

    private readonly WorkSession _session;
    private readonly OrderSummary _order;
    private readonly Action _back;
    private readonly Action _done;
    private readonly string _currency;
    private readonly ContentControl _body = new();
    /// <summary>
    /// Both text boxes are created once and re-added on each render, so typed text survives the
    /// rebuilds that their own TextChanged handlers trigger.
    /// </summary>
    private readonly TextBox _customTip = new() { MinWidth = 200, FontSize = 16, Padding = new(6), HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBox _cash = new() { MinWidth = 260, FontSize = 18, Padding = new(6), HorizontalAlignment = HorizontalAlignment.Left };

    /// <summary>
    /// Holds one of "cash", "card" or "online", as set by the method chips; cash is preselected.
    /// </summary>
    private string _method = "cash";
    /// <summary>
    /// Null means custom-tip mode, where the tip is read from _customTip; otherwise it is one of
    /// TipPercents.
    /// </summary>
    private int? _tipPercent = 0;
    /// <summary>
    /// Stays null until LoadShiftsAsync finishes, which keeps the shift section hidden; it becomes
    /// an empty list if loading fails.
    /// </summary>
    private IReadOnlyList<CashShift>? _shifts;
    private string _shiftId = "";
    /// <summary>
    /// Blocks a second submit while a payment is in flight; Pay clears it again when a stage ends
    /// in Failed.
    /// </summary>
    private bool _submitted;
    private PaymentProgress? _progress;   // non-null = progress/result panel
    /// <summary>
    /// Kept so the Retry button can resend exactly the same request.
    /// </summary>
    private PayRequest? _last;

    public PaymentView(WorkSession session, OrderSummary order, Action back, Action done)
    {
        _session = session;
        _order = order;
        _back = back;
        _done = done;
        _currency = session.CurrencyOf(order.LocationId);

        _cash.SetValue(AutomationProperties.AutomationIdProperty, "payment-cash-received");
        _cash.SetValue(AutomationProperties.NameProperty, WorkStrings.CashTenderReceived);
        // Typing re-renders, so the totals, the change and the confirm button's enabled state
        // follow every keystroke.
        _customTip.TextChanged += (_, _) => Render();
        _cash.TextChanged += (_, _) => Render();

        var close = Ux.IconButton("\uE711", WorkStrings.PosPayClose, null, Close);
        var header = Ux.Split(Ux.Title(WorkStrings.PosPayment), close);
        header.Margin = new(20, 12, 8, 8);

        var root = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);
        root.Children.Add(new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = root;

        // The first Render runs before the shifts exist; the shift section appears only after this
        // load calls Render again.
        Loaded += async (_, _) => await LoadShiftsAsync();
        Render();
    }

    private string Money(double v) => BillMoney.Format(v, _currency);

    /// <summary>
    /// Rounds half up to cents: 1.125 becomes floor(112.5 + 0.5) / 100 = 1.13, while -1.125 becomes
    /// -1.12.
    /// </summary>
    private static double Round2(double v) => Math.Floor(v * 100 + 0.5) / 100;

    /// <summary>
    /// An unknown method code is shown as the raw string.
    /// </summary>
    private string MethodLabel(string m) => m switch
    {
        "cash" => WorkStrings.PosPaymentCash,
        "card" => WorkStrings.PosPaymentCard,
        "online" => WorkStrings.PosPaymentOnline,
        _ => m,
    };

    private async Task LoadShiftsAsync()
    {
        try
        {
            _shifts = await _session.CashShifts.OpenShiftsAsync(_order.LocationId);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure except cancellation is treated as "no open shifts", which shows the
            // warning; cancellation is not caught here.
            _shifts = [];
        }
        // Picks the starting shift from the loaded list and the signed-in user's subject, which
        // may be null.
        _shiftId = ShiftAttribution.InitialSelection(_shifts, _session.Me?.Sub);
        Render();
    }

    private void Close()
    {
        // After a successful payment, closing takes the done path instead of going back.
        if (_progress is PaymentProgress.Done) _done();
        else _back();
    }

    /// <summary>Tip (% of post-discount amount or custom), receipt quote and
    /// sum due — recomputed live on every interaction.</summary>
    private (double Tip, PayQuote? Quote, double TotalWithTip) Compute()
    {
        // The tip base excludes tip and tax.
        var afterDiscount = _session.Payment.Quote(_order, "card", 0) is { } sub
            ? sub.BillTotal - sub.Tip - sub.Tax
            : _order.TotalAmount;
        // The quote uses "card" with a zero tip, so the base does not depend on the chosen method;
        // for example, a base of 40.00 at 15% gives a tip of 6.00. A custom tip that cannot be
        // parsed counts as 0.
        var tip = _tipPercent is { } p
            ? Round2(afterDiscount * p / 100.0)
            : CashTender.Parse(_customTip.Text) ?? 0;
        // A second quote, with the real method and tip, gives the discounts, tax and amount due.
        // Without a quote, the amount due falls back to the order total plus the tip.
        var q = _session.Payment.Quote(_order, _method, tip);
        return (tip, q, q?.Due ?? _order.TotalAmount + tip);
    }

    private void Render()
    {
        // Once a payment has started, the form is replaced entirely by the progress or result
        // panel.
        if (_progress is not null) { _body.Content = Result(_progress); return; }

        var (tip, q, total) = Compute();
        var stack = new StackPanel { Margin = new(20, 8, 20, 20), MaxWidth = 640, HorizontalAlignment = HorizontalAlignment.Left };

        // Method chips
        stack.Children.Add(Ux.Section(WorkStrings.PosPaymentMethod));
        // Each chip stores its method and re-renders, so the quote is taken again with that
        // method.
        stack.Children.Add(Ux.Wrap([.. new[] { "cash", "card", "online" }
            .Select(m => Ux.Chip(MethodLabel(m), _method == m, null, () => { _method = m; Render(); }))]));

        // Tip chips
        stack.Children.Add(Ux.Section(WorkStrings.PosTip));
        var tips = Ux.Wrap([.. TipPercents.Select<int, UIElement>(p =>
        {
            var label = p == 0 ? WorkStrings.PosTipNone : $"{p}%";
            // Clearing the custom text fires TextChanged, so this path renders twice; the result
            // is the same both times.
            return Ux.Chip(label, _tipPercent == p, null, () => { _tipPercent = p; _customTip.Text = ""; Render(); });
        })]);
        // Switching to custom keeps whatever amount was typed before.
        tips.Children.Add(Ux.Chip(WorkStrings.PosTipCustom, _tipPercent is null, null, () => { _tipPercent = null; Render(); }));
        stack.Children.Add(tips);
        if (_tipPercent is null)
        {
            Detach(_customTip);   // detach before re-parenting — survives re-renders
            stack.Children.Add(Ux.Caption(WorkStrings.PosTip + " (" + _currency + ")"));
            stack.Children.Add(_customTip);
        }

        // Totals
        var totals = new StackPanel { Margin = new(0, 16, 0, 0) };
        if (q is { OrderDiscount: > 0 }) totals.Children.Add(SumRow(WorkStrings.BillDiscount, "−" + Money(q.OrderDiscount)));
        // Tax — shown whenever the quote charges it; the quote owns both the
        // amount and the label.
        if (q is { Tax: > 0 }) totals.Children.Add(SumRow(q.TaxCaption ?? "Sales tax", Money(q.Tax)));
        // Shown without the tip, which gets its own row below. Without a quote, the order total is
        // shown as it stands.
        totals.Children.Add(SumRow(WorkStrings.PosTotal, Money(q is not null ? Round2(q.BillTotal - tip) : _order.TotalAmount)));
        if (tip > 0) totals.Children.Add(SumRow(WorkStrings.PosTip, Money(tip)));
        // The percent comes from the location's configured cash discount; PercentSuffix drops it
        // when it is 0 or less.
        if (q is { CashDiscount: > 0 }) totals.Children.Add(SumRow("💵 " + WorkStrings.PosCashDiscount + PercentSuffix(_session.Payment.CashDiscountPercent(_order.LocationId)), "−" + Money(q.CashDiscount)));
        if (q is { Paid: > 0 }) totals.Children.Add(SumRow(WorkStrings.BillPaid, "−" + Money(q.Paid)));
        // The grand total is the amount due from Compute, the same figure the cash tender is
        // checked against.
        totals.Children.Add(SumRow(WorkStrings.PosGrandTotal, Money(total), bold: true));
        stack.Children.Add(totals);

        // Cash tender / change
        var isCash = _method == "cash";
        // Resolved on every render, but it only matters for the button and the cash section when
        // the method is cash.
        var tender = CashTender.Resolve(_cash.Text, total);
        if (isCash) stack.Children.Add(CashSection(total, tender));

        // Shift hint
        var shiftUi = ShiftSection();
        if (shiftUi is not null) stack.Children.Add(shiftUi);

        // Confirm
        var ok = Ux.Button(WorkStrings.PosMarkAsPaid, "payment-confirm", Submit, ButtonKind.Primary, !_submitted && (!isCash || tender.Enough));
        ok.HorizontalAlignment = HorizontalAlignment.Stretch;
        ok.Margin = new(0, 16, 0, 0);
        stack.Children.Add(ok);

        _body.Content = stack;
    }

    /// " (−10 %)" suffix; empty when the percent is not positive.
    internal static string PercentSuffix(double percent) => percent <= 0
        ? ""
        : " (−" + (percent == Math.Floor(percent) ? ((long)percent).ToString(System.Globalization.CultureInfo.InvariantCulture) : percent.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.')) + " %)";

    /// Removes an element from its current panel parent so it can move.
    private static void Detach(FrameworkElement e)
    {
        // Only panel parents are handled. The shared text boxes are only ever placed in
        // StackPanels, and WPF refuses to add an element that still has a parent.
        if (e.Parent is Panel p) p.Children.Remove(e);
    }

    private static FrameworkElement SumRow(string label, string value, bool bold = false)
    {
        var row = Ux.Split(Ux.Text(label, "Garvora.Text.Body", bold: bold), Ux.Text(value, "Garvora.Text.Body", bold: bold));
        row.Margin = new(0, 2, 0, 2);
        return row;
    }

    private FrameworkElement CashSection(double due, CashTender.Result tender)
    {
        var stack = new StackPanel { Margin = new(0, 12, 0, 0) };
        stack.Children.Add(Ux.Caption(WorkStrings.CashTenderReceived + " (" + _currency + ")"));
        // The previous render's stack may still own _cash, so it must be detached before it is
        // added here.
        Detach(_cash);
        // Tooltip shows the amount due as a plain decimal.
        if (string.IsNullOrEmpty(_cash.Text))
            _cash.ToolTip = CashTender.PlainAmount(due);
        stack.Children.Add(_cash);
        stack.Children.Add(Ux.Caption(WorkStrings.CashTenderReceivedHint));

        // The first quick option is labelled "exact" instead of being shown as an amount.
        var quick = CashTender.QuickOptions(due);
        if (quick.Count > 0)
        {
            var typed = CashTender.Parse(_cash.Text);
            var qa = new WrapPanel { Margin = new(0, 4, 0, 0) };
            for (var i = 0; i < quick.Count; i++)
            {
                var value = quick[i];
                // A chip shows as selected when the typed value is within half a cent of it;
                // unparsable text becomes NaN, so nothing is selected. Clicking a chip writes the
                // amount into the box, which re-renders.
                qa.Children.Add(Ux.Chip(
                    i == 0 ? WorkStrings.CashTenderExact : Money(value),
                    Math.Abs((typed ?? double.NaN) - value) < 0.005,
                    $"payment-cash-quick-{i}",
                    () => _cash.Text = CashTender.PlainAmount(value)));
            }
            stack.Children.Add(qa);
        }

        if (tender.Enough)
        {
            var change = Ux.Text(WorkStrings.CashTenderChange(Money(tender.Change)), "Garvora.Text.Title", Ux.Rgb(0x166534u, 1), bold: true);
            stack.Children.Add(Ux.Group("payment-cash-change", change, change.Text));
        }
        else
        {
            // The shortfall is rounded to cents: due 23.40 with 20 received shows 3.40 missing.
            var warn = Ux.Text("⚠ " + WorkStrings.CashTenderNotEnough(Money(Round2(due - tender.Received))), "Garvora.Text.Title", Ux.Rgb(0x991B1Bu, 1), bold: true);
            stack.Children.Add(Ux.Group("payment-cash-short", warn, warn.Text));
        }
        return stack;
    }

    private FrameworkElement? ShiftSection()
    {
        // Returns nothing while the shifts are still loading.
        if (_shifts is null) return null;   // still loading
        FrameworkElement el;
        // With no open shift, a warning is shown but payment is still allowed.
        if (_shifts.Count == 0)
        {
            var warn = Ux.Text(WorkStrings.PosShiftNoOpenWarning, "Garvora.Text.Body", Ux.Rgb(0x92400Eu, 1));
            el = Ux.Group("shift-warning-none", new Border { Background = Ux.Rgb(0xF59E0Bu, 0.12), CornerRadius = new(8), Padding = new(10), Child = warn }, warn.Text);
        }
        else if (_shifts.Count == 1)
        {
            // With exactly one shift, it is just named, with no choice offered.
            var info = Ux.Caption(WorkStrings.PosShiftAutoSelected(_shifts[0].CashierLabel));
            el = Ux.Group("shift-auto-selected", info, info.Text);
        }
        else
        {
            var sp = new StackPanel();
            sp.Children.Add(Ux.Section(WorkStrings.PosShiftChoosePrompt));
            foreach (var s in _shifts)
            {
                var label = WorkStrings.PosShiftCashierLabel + ": " + s.CashierLabel;
                var r = new RadioButton { Content = label, IsChecked = _shiftId == s.Id, MinHeight = 40, VerticalContentAlignment = VerticalAlignment.Center, GroupName = "pay-shift" };
                TestIdExtensions.TestId(r, "shift-option-" + s.Id);
                var id = s.Id;
                // The guard skips the re-render when the option that is already selected fires
                // Checked again.
                r.Checked += (_, _) => { if (_shiftId != id) { _shiftId = id; Render(); } };
                sp.Children.Add(r);
            }
            el = Ux.Group("shift-picker", sp, WorkStrings.PosShiftChoosePrompt);
        }
        el.Margin = new(0, 12, 0, 0);
        return el;
    }

    private void Submit()
    {
        // Protects against double clicks that arrive before the disabled button has been rendered.
        if (_submitted) return;
        _submitted = true;
        // The tip and amount due are recomputed at submit time, not taken from the last render.
        var (tip, _, total) = Compute();
        // If the shifts never loaded or the ID matches none of them, the request carries a null
        // shift ID and cashier.
        var shift = _shifts?.FirstOrDefault(s => s.Id == _shiftId);
        // The received amount is sent only for cash; other methods send null.
        var received = _method == "cash" ? CashTender.Resolve(_cash.Text, total).Received : (double?)null;
        _last = new PayRequest(_order, tip, _method, shift?.Id, shift?.CashierSub, received);
        Pay(_last);
    }

    /// <summary>
    /// Each stage callback is queued onto the UI thread. Reduce folds the stage into the current
    /// progress, and a Failed result re-enables submitting so Retry can run.
    /// </summary>
    private void Pay(PayRequest request) => _session.Payment.PayAsync(request,
        stage => Dispatcher.BeginInvoke(() => { _progress = PaymentProgress.Reduce(_progress, stage); if (_progress is PaymentProgress.Failed) _submitted = false; Render(); }));

    private FrameworkElement Result(PaymentProgress progress)
    {
        var stack = new StackPanel { Margin = new(20, 8, 20, 20), MaxWidth = 640, HorizontalAlignment = HorizontalAlignment.Left };
        switch (progress)
        {
            case PaymentProgress.Sending:
            {
                var row = Ux.Row(new ProgressBar { IsIndeterminate = true, Width = 24, Height = 6, Margin = new(0, 0, 12, 0) },
                    Ux.Text(WorkStrings.PosPaySending, "Garvora.Text.Body"));
                stack.Children.Add(Ux.Group("payment-sending", row, WorkStrings.PosPaySending));
                break;
            }
            case PaymentProgress.Failed f:
            {
                var err = Ux.Column(2, Ux.Text("✖ " + WorkStrings.PosPayFailedTitle, "Garvora.Text.Body", Ux.Rgb(0x991B1Bu, 1), bold: true),
                    Ux.Text(f.Error, "Garvora.Text.Caption", Ux.Rgb(0x991B1Bu, 1)));
                // Retry resends the stored request unchanged, with the same guard Submit uses.
                var panel = Ux.Column(12,
                    new Border { Background = Ux.Rgb(0xDC2626u, 0.12), CornerRadius = new(8), Padding = new(10), Child = err },
                    Stretch(Ux.Button(WorkStrings.PosPayRetry, "payment-retry", () => { if (_submitted || _last is null) return; _submitted = true; Pay(_last); }, ButtonKind.Primary, true)),
                    Stretch(Ux.Button(WorkStrings.PosPayClose, "payment-close", _back, ButtonKind.Normal, true)));
                stack.Children.Add(Ux.Group("payment-failed", panel, WorkStrings.PosPayFailedTitle));
                break;
            }
            case PaymentProgress.Done done:
            {
                var lines = new StackPanel();
                var summary = "✔ " + WorkStrings.PosPaidSummary(Money(done.Total), MethodLabel(done.Method), Money(done.Tip));
                lines.Children.Add(new Border
                {
                    Background = Ux.Rgb(0x16A34Au, 0.12), CornerRadius = new(8), Padding = new(10),
                    Child = Ux.Text(summary, "Garvora.Text.Body", Ux.Rgb(0x166534u, 1), bold: true),
                });
                // A warning appears only when the receipt is explicitly not recorded; null adds no
                // line.
                if (done.ReceiptRecorded is false)
                    lines.Children.Add(ResultLine("⚠", WorkStrings.PosPayReceiptNotRecorded, Ux.Rgb(0x92400Eu, 1), "payment-receipt-failed"));
                // A true fiscal outcome counts as success, false as a warning, and null as
                // skipped; each shows the fiscal text.
                if (done.FiscalText is { } fiscal)
                    lines.Children.Add(done.FiscalOk switch
                    {
                        true => ResultLine("🧾", fiscal, null, "payment-fiscal-ok"),
                        false => ResultLine("⚠", fiscal, Ux.Rgb(0x92400Eu, 1), "payment-fiscal-failed"),
                        null => ResultLine("ℹ", fiscal, null, "payment-fiscal-skipped"),
                    });
                // A null outcome means the confirmation is still pending, and it gets a waiting
                // line.
                switch (done.Canon)
                {
                    case CanonOutcome.Confirmed:
                        lines.Children.Add(ResultLine("✔", WorkStrings.PosPayCanonConfirmed, Ux.Rgb(0x166534u, 1), "payment-canon-confirmed"));
                        break;
                    case CanonOutcome.Unconfirmed:
                        lines.Children.Add(ResultLine("✖", WorkStrings.PosPayCanonUnconfirmed, Ux.Rgb(0x991B1Bu, 1), "payment-canon-unconfirmed"));
                        break;
                    case null:   // nothing known yet
                        lines.Children.Add(ResultLine("⏳", WorkStrings.PosPayCanonPending, null, "payment-canon-pending"));
                        break;
                }
                // Leaves through the done callback, the same one Close uses after success.
                var toTables = Stretch(Ux.Button(WorkStrings.PosPayToTables, "payment-to-tables", _done, ButtonKind.Primary, true));
                toTables.Margin = new(0, 16, 0, 0);
                lines.Children.Add(toTables);
                stack.Children.Add(Ux.Group("payment-done", lines, summary));
                break;
            }
        }
        return stack;
    }

    private static FrameworkElement ResultLine(string icon, string text, Brush? color, string testId)
    {
        var t = Ux.Text(icon + "  " + text, "Garvora.Text.Body", color);
        t.Margin = new(0, 4, 0, 0);
        // The accessible text leaves out the icon.
        return Ux.Group(testId, t, text);
    }

    /// <summary>
    /// Returns the same button, so it can be wrapped inline inside the panel builders.
    /// </summary>
    private static Button Stretch(Button b) { b.HorizontalAlignment = HorizontalAlignment.Stretch; return b; }
}
