/*
 * Builds the WPF pieces for arriving orders: the accepting bar with its switch and count badge,
 * the block of waiting rows with take and reject buttons, the arrival-sound setting, and the
 * arrival sound itself. Each builder reads the current state from WorkIncoming or WorkSession once
 * and returns a fixed element, or null when there is nothing to show, so a state change appears
 * only after the caller builds again. Opening, accepting and rejecting are callbacks passed in by
 * the caller. Automation ids are built from order ids, so each row's elements can be found
 * separately.
 */
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Garvora.Core.Models;
using Garvora.Orders.Logic;
using Garvora.UI;
using Garvora.UI.Controls;
using WeldeFen.Incoming;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>The home-screen block of arriving orders ("Входящие заказы"), its row details
/// (wait timer, accepted-by, take/reject) and the settings switch for its sound.
/// Placement only - state lives in WorkIncoming, wording in the catalog.</summary>
public static class IncomingViews
{
    /// <summary>Your locations' master switch: while it is on you accept orders, and while it is
    /// off you see its reason when there is one. Null when you have no location of your own.</summary>
    public static UIElement? AcceptingBar(WorkIncoming incoming, int pendingCount, Action openOrders)
    {
        // Without an assigned location there is nothing to switch, so the caller gets no bar at
        // all.
        if (incoming.AssignedLocations.Count == 0) return null;
        var s = incoming.Strings;
        var state = incoming.BarState;
        var on = state.AnyOn;
        var reason = IncomingOrders.OffReasonText(state.OffReason, s);
        // The hint is chosen in priority order: a failure wins, then the on hint, then the off
        // reason, then the generic off hint. For example, Failed false, AnyOn false and a known
        // OffReason show that reason text.
        var text = state.Failed ? s.AcceptingFailed : on ? s.AcceptingOnHint : reason ?? s.AcceptingOffHint;
        // The caption gets the alert colour only on failure or when an off reason is shown.
        // Otherwise null is passed, which leaves the default caption colour.
        var hint = Ux.Text(text, "Garvora.Text.Caption",
            state.Failed || (!on && reason is not null) ? Ux.Rgb(0xDC2626) : null, false, true);
        AutomationProperties.SetAutomationId(hint, "home-accepting-orders-hint");
        AutomationProperties.SetName(hint, text);
        // the switch is disabled while busy, so the state cannot flip mid-send
        var chip = Ux.Chip((on ? "● " : "○ ") + s.AcceptingTitle, on,
            "home-accepting-orders-switch", () => incoming.SetAcceptingAsync(!on));
        // The click sends !on as it was captured when this bar was built. The bar has to be
        // rebuilt before the next click will send the opposite value.
        chip.IsEnabled = !state.Busy;
        chip.Margin = new Thickness(0);
        chip.FontWeight = FontWeights.SemiBold;
        // When the switch is off, an empty 12-wide border fills the dot's slot. The pulse dot has
        // an extra 10-unit right margin that this border lacks.
        var dot = on ? PulseDot() : new Border { Width = 12 };
        var main = Ux.Row([dot, Ux.Column(2, chip, hint)]);
        main.VerticalAlignment = VerticalAlignment.Center;
        // the count of waiting orders opens the full list behind this bar
        UIElement badge = new Border();
        // The badge starts as an empty border, so Split always has a second child. It becomes a
        // button only when at least one order is pending.
        if (pendingCount > 0)
        {
            var open = Ux.Button($"{s.BlockTitle} · {pendingCount}", "tab-orders-incoming-badge", openOrders,
                ButtonKind.Primary, compact: true);
            open.MinHeight = 40;
            badge = open;
        }
        var bar = new Border
        {
            Background = on ? Ux.Rgb(0x2563EB, 0.10) : Ux.Rgb(0x6B7280, 0.08),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(12, 4, 12, 4),
            Child = Ux.Split(main, badge),
        };
        // Group tags the bar with an automation id and gives it the accepting title as its
        // accessible name.
        return Ux.Group("home-accepting-orders", bar, s.AcceptingTitle);
    }

    /// <summary>
    /// The opacity runs from 1.0 to 0.25 over 900 ms and then back again, forever. One full pulse
    /// therefore takes 1.8 s.
    /// </summary>
    private static UIElement PulseDot()
    {
        var dot = new Ellipse
        {
            Width = 12, Height = 12, Fill = Ux.Rgb(0x2563EB), Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var animation = new DoubleAnimation(1.0, 0.25, TimeSpan.FromMilliseconds(900))
        { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
        dot.BeginAnimation(UIElement.OpacityProperty, animation);
        return Ux.Group("home-accepting-pulse", dot, "●");
    }

    /// <summary>The block itself: hidden when no order is waiting.</summary>
    public static UIElement? Block(WorkIncoming incoming, Func<string, string?> currencyOf, long nowMs,
        Action<OrderSummary> open, Action<OrderSummary> accept, Action<OrderSummary> reject)
    {
        var rows = incoming.Rows();
        // With no rows the caller gets null, which hides the block.
        if (rows.Count == 0) return null;
        var s = incoming.Strings;
        var conflicts = incoming.Conflicts;
        // The header pairs the title with a count pill formatted in the invariant culture. For
        // example, three rows show "3" in every locale.
        var list = Ux.Column(8, Ux.Split(Ux.Text(s.BlockTitle, "Garvora.Text.Title", null, true, true), Ux.Pill(rows.Count.ToString(CultureInfo.InvariantCulture), 0xFF2563EB, "incoming-orders-count")));
        // For each row, the currency comes from the order's location. The conflict text is built
        // only when Conflicts has an entry for this order id, and the pending flag is read from
        // IsPending.
        foreach (var row in rows)
            list.Children.Add(RowView(row, s, nowMs, currencyOf(row.Order.LocationId),
                conflicts.TryGetValue(row.OrderId, out var by) ? IncomingOrders.AcceptedByText(by, s) : null,
                incoming.IsPending(row.OrderId), open, accept, reject));
        var card = new Border
        {
            Background = Ux.Rgb(0xF59E0B, 0.12),
            BorderBrush = Ux.Rgb(0xF59E0B, 0.5),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(10),
            Margin = new Thickness(0, 4, 0, 8),
            // bounded inside a long screen; an unlimited list would stretch the whole home tab
            Child = new ScrollViewer { Content = list, MaxHeight = 360, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
        };
        return Ux.Group("incoming-orders-block", card, s.BlockTitle);
    }

    /// <summary>
    /// Stacks a header (order number, place, formatted price), an optional timer line, an optional
    /// conflict line and the action buttons. The whole stack is wrapped in a card button that opens
    /// the order.
    /// </summary>
    private static UIElement RowView(IncomingRow row, IncomingOrdersStrings s, long nowMs,
        string? currency, string? conflict, bool pending, Action<OrderSummary> open,
        Action<OrderSummary> accept, Action<OrderSummary> reject)
    {
        var id = row.OrderId;
        var place = Ux.Text(IncomingOrders.Place(row, s), "Garvora.Text.Body", null, false, false);
        AutomationProperties.SetAutomationId(place, $"incoming-channel-{id}");
        AutomationProperties.SetName(place, place.Text);
        place.Margin = new Thickness(8, 0, 8, 0);
        place.VerticalAlignment = VerticalAlignment.Center;
        var head = Ux.Split(
            Ux.Row(Ux.Text($"#{row.Order.OrderNumber}", "Garvora.Text.Title", null, true, false), place),
            Ux.Text(OrderDisplay.FormatPrice(row.Order.TotalAmount, currency), "Garvora.Text.Body", null, true, false));
        var column = Ux.Column(4, head);
        // A null timer text means the row gets no timer line.
        var timer = IncomingOrders.TimerText(row, nowMs, s);
        if (timer is not null)
        {
            // The timer is coloured as an alert only when the row has no WaitsUntilMs deadline.
            var timerText = Ux.Text(timer, "Garvora.Text.Caption", row.WaitsUntilMs is null ? Ux.Rgb(0xDC2626) : null, false, true);
            AutomationProperties.SetAutomationId(timerText, $"incoming-timer-{id}");
            AutomationProperties.SetName(timerText, timer);
            column.Children.Add(timerText);
        }
        if (conflict is not null)
        {
            var conflictText = Ux.Text(conflict, "Garvora.Text.Caption", Ux.Rgb(0xDC2626), true, true);
            AutomationProperties.SetAutomationId(conflictText, $"incoming-conflict-{id}");
            AutomationProperties.SetName(conflictText, conflict);
            column.Children.Add(conflictText);
        }
        // a marketplace order is taken on its own page
        if (row.Aggregator)
        {
            // Here the accept label calls open rather than accept. The button drops its compact
            // form while the order is pending or has a conflict, so pending true gives compact
            // false.
            var details = Ux.Button(s.Accept, $"incoming-accept-{id}", () => open(row.Order),
                ButtonKind.Primary, compact: !pending && conflict is null);
            details.Margin = new Thickness(0, 4, 0, 0);
            column.Children.Add(details);
        }
        else
        {
            // The grid starts with one column, so the take button alone spans the full width.
            // Adding a reject column gives two default star columns, which splits the width in
            // half.
            var buttons = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            buttons.ColumnDefinitions.Add(new ColumnDefinition());
            var take = Ux.Button(s.Accept, $"incoming-accept-{id}", () => accept(row.Order),
                ButtonKind.Primary, compact: !pending && conflict is null);
            buttons.Children.Add(take);
            // Only rows whose CanReject is true get the reject button in the second column.
            if (row.CanReject)
            {
                buttons.ColumnDefinitions.Add(new ColumnDefinition());
                var refuse = Ux.Button(s.Reject, $"incoming-reject-{id}", () => reject(row.Order),
                    ButtonKind.Normal, compact: !pending && conflict is null);
                refuse.Margin = new Thickness(8, 0, 0, 0);
                Grid.SetColumn(refuse, 1);
                buttons.Children.Add(refuse);
            }
            column.Children.Add(buttons);
        }
        // a row body opens the order
        return Ux.CardButton(column, $"incoming-order-{id}", $"#{row.Order.OrderNumber} · {place.Text}", () => open(row.Order));
    }

    /// <summary>The settings switch for arrival sound: once, repeated, or off.
    /// Null when there is no location of your own to announce.</summary>
    public static UIElement? SoundSetting(WorkSession session, Action rerender)
    {
        // No sound setting is offered without an incoming service or without an assigned location.
        var incoming = session.Incoming;
        if (incoming is null || incoming.AssignedLocations.Count == 0) return null;
        var s = incoming.Strings;
        var mode = session.Prefs.IncomingSound;
        // A chip is selected when its mode equals the mode read at build time. A click stores the
        // new mode in the prefs and calls rerender, which is what moves the selection to the
        // clicked chip.
        UIElement Choice(IncomingSoundMode m, string label, string testId) => Ux.Chip(label, mode == m, testId, () =>
        {
            session.Prefs.IncomingSound = m;
            rerender();
        });
        var column = Ux.Column(4, Ux.Text(s.SoundTitle, "Garvora.Text.Body", null, true, true),
            Ux.Caption(s.SoundHint),
            Ux.Wrap(Choice(IncomingSoundMode.Once, s.SoundOnce, "settings-incoming-sound-once"),
                Choice(IncomingSoundMode.Repeat, s.SoundRepeat, "settings-incoming-sound-repeat"),
                Choice(IncomingSoundMode.Off, s.SoundOff, "settings-incoming-sound-off")));
        return Ux.Group("settings-incoming-sound", column, s.SoundTitle);
    }

    /// <summary>One arrival signal: the system notification sound, unless the sound is off.</summary>
    public static void PlayArrival(WorkPrefs prefs)
    {
        // Once and Repeat behave the same here: each call plays one sound.
        if (prefs.IncomingSound == IncomingSoundMode.Off) return;
        // Playback exceptions are swallowed, so a failed sound never reaches the caller.
        try { SystemSounds.Exclamation.Play(); } catch { }
    }
}
