/*
 * Shows the worker's own shift state from a shift controller and lets them clock in, take or end a
 * break, and end the shift. It also includes small home-screen entry helpers. The constructor
 * builds the fixed toolbar once, and Render rebuilds the whole card tree from the controller's
 * current Ui snapshot. Render runs on load, on each controller Changed event, and every 15
 * seconds, so a terminal proof that lapses shows as expired even if the controller raises no
 * event. Button handlers start controller calls without awaiting them and rely on the later
 * Changed event to redraw. Loaded and Unloaded pair the event subscription with the timer's start
 * and stop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Orders.Shift;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// My-shift screen.
public sealed class MyShiftView : UserControl
{
    /// <summary>
    /// Kept so that C reads the session's MyShift controller on every access instead of caching it.
    /// </summary>
    private readonly WorkSession _session;
    private readonly ContentControl _body = new();
    /// <summary>
    /// Periodic redraw only, because Render passes the current time to ActiveProof and proof expiry
    /// depends on the clock rather than on controller events.
    /// </summary>
    private readonly DispatcherTimer _proofTick = new()
    {
        Interval = TimeSpan.FromSeconds(15),
    };
    /// <summary>
    /// The Done value that last started a clear timer, so repeated renders of the same message
    /// don't start more timers.
    /// </summary>
    private ClockAction? _doneShown;
    /// <summary>
    /// Generation counter for ClearDoneLaterAsync: each new Done message increments it, and only
    /// the timer holding the latest number may clear the message.
    /// </summary>
    private int _doneTimer;
    /// <summary>
    /// Render calls AskGeoAsync on every pass while GeoAsk is set, so this flag keeps a second
    /// permission dialog from opening over the first.
    /// </summary>
    private bool _geoOpen;

    /// <summary>
    /// The back action comes from the host and is only wired to the toolbar's back button.
    /// </summary>
    public MyShiftView(WorkSession session, Action back)
    {
        _session = session;

        var toolbar = Ux.Split(
            Ux.Row(Ux.IconButton("\uE72B", WorkStrings.MyShiftBack, "my-shift-back", back),
                   Ux.Title(WorkStrings.MyShiftTitle)),
            Ux.IconButton("\uE72C", WorkStrings.MyShiftRefresh, "my-shift-refresh", () => _ = C.RefreshAsync()));
        toolbar.Margin = new Thickness(8, 8, 8, 8);

        var root = new DockPanel();
        DockPanel.SetDock(toolbar, Dock.Top);
        root.Children.Add(toolbar);
        root.Children.Add(new ScrollViewer
        {
            Content = _body,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        });
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");

        Content = root;

        // A tick does nothing but re-render, which re-evaluates proof expiry against the current
        // time.
        _proofTick.Tick += (_, _) => Render();

        // Renders the current snapshot right away and then starts a refresh, whose result arrives
        // through OnChanged.
        Loaded += (_, _) =>
        {
            C.Changed += OnChanged;
            _proofTick.Start();
            Render();
            _ = C.RefreshAsync();
        };

        // Unsubscribing here, paired with Loaded, means a view that is loaded again never holds
        // two handlers, and a detached view stops being redrawn by the controller and the timer.
        Unloaded += (_, _) =>
        {
            C.Changed -= OnChanged;
            _proofTick.Stop();
        };
    }

    private ShiftController C => _session.MyShift;

    // Looks up "MyShift" + the key with its first letter capitalised.
    public static string S(string kotlinField) =>
        WorkStrings.Table["MyShift" + char.ToUpperInvariant(kotlinField[0]) + kotlinField[1..]];

    /// <summary>
    /// Current UI culture, passed to the status and error texts for formatting.
    /// </summary>
    private static System.Globalization.CultureInfo Culture =>
        System.Globalization.CultureInfo.CurrentUICulture;

    /// <summary>
    /// BeginInvoke queues Render on this view's dispatcher, so the controller can raise Changed
    /// from any thread, and the redraw runs later, not inside the raising call.
    /// </summary>
    private void OnChanged() => Dispatcher.BeginInvoke(Render);

    /// <summary>
    /// Builds a fresh element tree on every call and swaps it into _body, so no element from an
    /// earlier render is reused.
    /// </summary>
    private void Render()
    {
        var ui = C.Ui;
        // Current time in Unix milliseconds, the unit ActiveProof is given here.
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var proof = ui.ActiveProof(now);
        // True when a scan was recorded but ActiveProof no longer returns it at this moment.
        var proofExpired = ui.TerminalProof != null && proof == null;
        // Needs a terminal scan: no proof yet.
        var needsScan = ui.Gate == ClockGate.NeedsTerminal && proof == null;
        // Clock buttons are disabled before the first load, while any clock action is in flight,
        // for owners, and while a terminal scan is required but no proof is active.
        var canClock = ui.Loaded && ui.Busy is null && !ui.IsOwner && !needsScan;

        var body = new StackPanel();

        // The spinner replaces the status only before the first successful load, and later
        // refreshes keep showing the last status.
        if (!ui.Loaded && ui.Loading)
        {
            body.Children.Add(Ux.Row(
                new Garvora.UI.Controls.LoadingBox { Width = 20, Height = 20, Margin = new Thickness(0, 0, 8, 0) },
                Ux.Text(WorkStrings.MyShiftLoading, "Garvora.Text.Body", muted: true)));
        }
        else
        {
            var statusText = Ux.Text(
                ShiftText.Status(S, ui.Status, ui.Zone, Culture),
                "Garvora.Text.Title", weightMedium: true, muted: true);
            body.Children.Add(Ux.Group("my-shift-status", statusText, statusText.Text));
            body.Children.Add(Ux.Muted(ShiftText.Planned(S, ui.PlannedToday)));
            // Only a running shift, on shift or on break, is passed for review, and a null result
            // adds nothing.
            var review = ShiftText.Review(S, ui.Status is ShiftStatus.OnShift s ? s.Shift
                : ui.Status is ShiftStatus.OnBreak b ? b.Shift
                : null);
            if (review != null)
            {
                body.Children.Add(Ux.Group("my-shift-clock-review",
                    Ux.Text(review, "Garvora.Text.Body", Ux.Rgb(0xB45309), muted: true), review));
            }
        }

        // Shown alongside whatever status is already present, so stale data stays visible with the
        // retry action.
        if (ui.LoadFailed)
        {
            body.Children.Add(Ux.Split(
                Ux.Text(WorkStrings.MyShiftLoadFailed, "Garvora.Text.Body",
                    Ux.Rgb(0xDC2626), muted: true),
                Ux.Button(WorkStrings.MyShiftActionRetry, null,
                    onClick: () => _ = C.RefreshAsync())));
        }

        if (ui.IsOwner)
            body.Children.Add(Ux.Muted(WorkStrings.MyShiftErrEmployeesOnly));

        // Appears when the gate demands a terminal or a proof was ever scanned. An active proof
        // gives the OK line with no scan button, a lapsed proof gives the expired line plus scan,
        // and no proof gives the terminal-only line plus scan.
        if (ui.Gate == ClockGate.NeedsTerminal || ui.TerminalProof != null)
        {
            string line;
            if (proof != null)
                line = WorkStrings.MyShiftTerminalProofOk;
            else if (proofExpired)
                line = WorkStrings.MyShiftTerminalProofExpired;
            else
                line = WorkStrings.MyShiftTerminalOnly;

            var terminalState = Ux.Text(line, "Garvora.Text.Body",
                proof != null ? Ux.Rgb(0x059669) : null, muted: true);
            body.Children.Add(Ux.Group("my-shift-terminal-state", terminalState, line));

            if (proof == null)
            {
                var scan = Ux.Button(WorkStrings.MyShiftActionScanQr,
                    "my-shift-scan-terminal",
                    onClick: () => _ = ScanTerminalAsync());
                scan.MinHeight = Ux.Touch;
                scan.HorizontalAlignment = HorizontalAlignment.Stretch;
                body.Children.Add(scan);
            }
        }

        body.Children.Add(ClockButtons(ui, canClock));

        // Error takes precedence over Done, so a Done message is hidden while an error is shown.
        if (ui.Error is { } err)
        {
            var msg = ShiftText.Error(S, err, ui.Today, ui.RadiusM, Culture);
            var errText = Ux.Text("⚠ " + msg.Text, "Garvora.Text.Body",
                Ux.Rgb(0xDC2626), muted: true);
            body.Children.Add(Ux.Group("my-shift-error", errText, msg.Text));
            var fixBtn = FixButton(msg.Fix, ui.LastAttempt);
            if (fixBtn != null) body.Children.Add(fixBtn);
        }
        else if (ui.Done is { } done)
        {
            var doneText = ShiftText.Done(S, done);
            body.Children.Add(Ux.Group("my-shift-done",
                Ux.Text("✓ " + doneText, "Garvora.Text.Body", Ux.Rgb(0x059669), muted: true),
                doneText));
            // Trace: Done becomes X, so _doneShown is X and timer 1 starts. Redraws with X start
            // nothing. Then Y arrives and timer 2 starts, and timer 1 later finds a mismatch and
            // leaves Y alone.
            if (_doneShown != done)
            {
                _doneShown = done;
                _ = ClearDoneLaterAsync(++_doneTimer);
            }
        }
        else
        {
            // Resetting here lets the same Done value start a fresh timer if it returns after
            // being cleared.
            _doneShown = null;
        }

        var view = new StackPanel
        {
            Margin = new Thickness(20, 8, 20, 20),
            MaxWidth = 560,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        // Gives every row of the card the same bottom spacing after all conditional rows have been
        // added.
        foreach (var child in body.Children)
        {
            ((FrameworkElement)child).Margin = new Thickness(0, 0, 0, 8);
        }

        view.Children.Add(CardBox(body));
        view.Children.Add(Totals(ui));

        _body.Content = view;

        // Started without awaiting it, and _geoOpen keeps later renders from stacking dialogs.
        if (ui.GeoAsk != null) _ = AskGeoAsync();
    }

    private static Border CardBox(UIElement child)
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(16),
            Margin = new Thickness(0, 0, 0, 12),
            BorderThickness = new Thickness(1),
            Child = child,
        };
        card.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        return card;
    }

    /// <summary>
    /// Tile shows an ellipsis on the button whose action matches Busy, and the enabled flag from
    /// Render applies to all tiles alike.
    /// </summary>
    private UIElement ClockButtons(MyShiftUi ui, bool enabled)
    {
        Button Tile(ClockAction busy, string label, string testId, Action onClick,
            ButtonKind kind = ButtonKind.Normal)
        {
            var b = Ux.Button(ui.Busy == busy ? "…" : label, testId,
                onClick: onClick, kind: kind, enabled: enabled);
            b.MinHeight = 56;
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            return b;
        }

        // On shift, the choices are break and end. On break, the choices are back to work and end.
        // Any other status offers only clock-in. End always goes through the confirmation dialog.
        return ui.Status switch
        {
            ShiftStatus.OnShift => Ux.Column(8,
                Tile(ClockAction.Start_break, WorkStrings.MyShiftBtnBreak, "my-shift-break-start",
                    () => _ = C.RequestClockAsync(ClockAction.Start_break)),
                Tile(ClockAction.End_shift, WorkStrings.MyShiftBtnEnd, "my-shift-end",
                    () => _ = ConfirmEndAsync(), ButtonKind.Primary)),
            ShiftStatus.OnBreak => Ux.Column(8,
                Tile(ClockAction.End_break, WorkStrings.MyShiftBtnBackToWork, "my-shift-break-end",
                    () => _ = C.RequestClockAsync(ClockAction.End_break), ButtonKind.Primary),
                Tile(ClockAction.End_shift, WorkStrings.MyShiftBtnEnd, "my-shift-end",
                    () => _ = ConfirmEndAsync())),
            _ => Tile(ClockAction.Clock_in, WorkStrings.MyShiftBtnStart, "my-shift-start",
                () => _ = C.RequestClockAsync(ClockAction.Clock_in), ButtonKind.Primary),
        };
    }

    /// <summary>
    /// The when clause covers both Retry and Location, so with no last attempt they fall through to
    /// null and no fix button appears.
    /// </summary>
    private Button? FixButton(ClockFix fix, ClockAction? last) => fix switch
    {
        ClockFix.Retry or ClockFix.Location when last is { } a => Ux.Button(WorkStrings.MyShiftActionRetry, null,
            onClick: () => _ = C.RequestClockAsync(a)),
        ClockFix.Scan => Ux.Button(WorkStrings.MyShiftActionScanQr, null,
            onClick: () => { C.ClearMessage(); _ = ScanTerminalAsync(); }),
        ClockFix.Refresh => Ux.Button(WorkStrings.MyShiftRefresh, null,
            onClick: () => _ = C.RefreshAsync()),
        ClockFix.ClockOutAnyway => Ux.Button(WorkStrings.MyShiftActionClockOutAnyway,
            "my-shift-out-anyway", onClick: () => _ = C.ConfirmClockOutAsync()),
        _ => null,
    };

    /// <summary>
    /// Waits three seconds after a Done message first appears before clearing it.
    /// </summary>
    private async System.Threading.Tasks.Task ClearDoneLaterAsync(int timer)
    {
        await System.Threading.Tasks.Task.Delay(3000);
        // Skipped if the message has already gone, or if a newer message started its own timer,
        // so an older timer never clears it.
        if (timer == _doneTimer && C.Ui.Done != null) C.ClearMessage();
    }

    /// <summary>
    /// The confirmation text shows the current time in the shift's zone, and End_shift is requested
    /// only if the primary button was chosen.
    /// </summary>
    private async System.Threading.Tasks.Task ConfirmEndAsync()
    {
        var time = ShiftLogic.ClockTime(DateTimeOffset.UtcNow, C.Ui.Zone);
        var dialog = new GarvoraDialog
        {
            Title = WorkStrings.MyShiftConfirmEndTitle,
            Content = new TextBlock { Text = WorkStrings.MyShiftConfirmEndText(time), TextWrapping = TextWrapping.Wrap },
            PrimaryText = WorkStrings.MyShiftBtnEnd,
            SecondaryText = WorkStrings.MyShiftCancel,
            PrimaryTestId = "my-shift-end-confirm",
        };

        if (await GarvoraDialogs.ShowAsync(this, dialog))
            await C.RequestClockAsync(ClockAction.End_shift);
    }

    /// <summary>
    /// The flag is cleared before the controller is told the answer, so if GeoAsk is still set
    /// afterwards, the next render can ask again.
    /// </summary>
    private async System.Threading.Tasks.Task AskGeoAsync()
    {
        if (_geoOpen)
            return;

        _geoOpen = true;
        var dialog = new GarvoraDialog
        {
            Title = WorkStrings.MyShiftGeoTitle,
            Content = new TextBlock { Text = ShiftText.GeoText(S, C.Ui.RadiusM), TextWrapping = TextWrapping.Wrap },
            PrimaryText = WorkStrings.MyShiftGeoAllow,
            SecondaryText = WorkStrings.MyShiftGeoNotNow,
            PrimaryTestId = "my-shift-geo-allow",
        };
        var ok = await GarvoraDialogs.ShowAsync(this, dialog);
        _geoOpen = false;

        if (ok) await C.OnGeoDecidedAsync();
        else C.DismissGeoAsk();
    }

    /// <summary>
    /// Takes the terminal code as typed text. Cancel or a blank entry does nothing, and otherwise
    /// the trimmed text goes to OnTerminalQr.
    /// </summary>
    private async System.Threading.Tasks.Task ScanTerminalAsync()
    {
        var box = new TextBox { MinWidth = 360, FontSize = 16, Padding = new Thickness(6) }
            .TestId("my-shift-scan-preview");
        var dialog = new GarvoraDialog
        {
            Title = WorkStrings.MyShiftScanTitle,
            Content = Ux.Column(8, Ux.Muted(WorkStrings.MyShiftScanHint), box),
            PrimaryText = WorkStrings.Confirm,
            SecondaryText = WorkStrings.MyShiftCancel,
        };
        // Focus is set once the dialog has loaded so typing or scanner input goes straight into
        // the box.
        dialog.Loaded += (_, _) => box.Focus();

        if (!await GarvoraDialogs.ShowAsync(this, dialog) ||
            string.IsNullOrWhiteSpace(box.Text))
            return;

        C.OnTerminalQr(box.Text.Trim());
    }

    /// <summary>
    /// Counts use the invariant culture and money uses the Ui currency. The average shows a dash
    /// while ClosedOrders is zero.
    /// </summary>
    private UIElement Totals(MyShiftUi ui)
    {
        string Money(double v) => Garvora.Orders.Logic.OrderDisplay.FormatPrice(v, ui.Currency);

        UIElement RowOf(string label, string value, string testId) => Ux.Split(
            Ux.Text(label, "Garvora.Text.Body", muted: true),
            Ux.Group(testId, Ux.Text(value, "Garvora.Text.Body", weightMedium: true, muted: true), value));

        var t = ui.Totals;
        // On shift or on break, the caption names the shift start in the shift's zone, and
        // otherwise it says today.
        var period = ui.Status is ShiftStatus.OnShift s
            ? WorkStrings.MyShiftPeriodSinceShift(ShiftLogic.ClockTime(s.Since, ui.Zone))
            : ui.Status is ShiftStatus.OnBreak b
                ? WorkStrings.MyShiftPeriodSinceShift(ShiftLogic.ClockTime(b.Since, ui.Zone))
                : WorkStrings.MyShiftPeriodToday;

        var card = Ux.Column(6,
            Ux.Text(WorkStrings.MyShiftTotalsTitle, "Garvora.Text.Section", weightMedium: true, muted: true),
            Ux.Caption(period),
            Ux.Divider(),
            RowOf(WorkStrings.MyShiftTotalsOrders, t.Orders.ToString(System.Globalization.CultureInfo.InvariantCulture), "my-shift-orders"),
            RowOf(WorkStrings.MyShiftTotalsOpenTables, t.OpenTables.ToString(System.Globalization.CultureInfo.InvariantCulture), "my-shift-open-tables"),
            RowOf(WorkStrings.MyShiftTotalsRevenue, Money(t.Revenue), "my-shift-revenue"),
            RowOf(WorkStrings.MyShiftTotalsTips, Money(t.Tips), "my-shift-tips"),
            RowOf(WorkStrings.MyShiftTotalsAverage, t.ClosedOrders > 0 ? Money(t.AverageCheck) : "—", "my-shift-average"),
            Ux.Caption(WorkStrings.MyShiftTotalsNote));
        // Adds a warning line under the note when the totals may be incomplete.
        if (t.MayBeIncomplete)
            card.Children.Add(Ux.Text(WorkStrings.MyShiftTotalsIncomplete, "Garvora.Text.Caption",
                Ux.Rgb(0xDC2626), muted: true));

        return Ux.Group("my-shift-totals", CardBox(card), WorkStrings.MyShiftTotalsTitle);
    }
}

/// Entry-point wiring for the host: an icon action plus a reminder line.
public static class MyShiftEntry
{
    /// <summary>
    /// Home-screen button that opens this screen through the caller's callback.
    /// </summary>
    public static Button Action(Action open) =>
        Ux.IconButton("\uE823", WorkStrings.MyShiftTitle, "home-open-my-shift", open);

    /// <summary>
    /// The reminder chip opens the screen, and the second button calls the host's dismiss-for-today
    /// action, with both sized to the touch minimum.
    /// </summary>
    public static UIElement Reminder(Action open, Action dismissToday)
    {
        var reminder = Ux.Button("🕘 " + WorkStrings.MyShiftReminderChip, "home-shift-reminder",
            onClick: open);
        reminder.MinHeight = Ux.Touch;
        var dismiss = Ux.Button(WorkStrings.MyShiftReminderDismiss,
            "home-shift-reminder-dismiss", onClick: dismissToday);
        dismiss.MinHeight = Ux.Touch;
        var row = Ux.Split(reminder, dismiss);
        row.Margin = new Thickness(12, 4, 12, 4);
        return row;
    }
}
