/*
 * Builds the monitor's block for an order from a delivery platform and runs the two sheets behind
 * its buttons. Build reads the channel, the session's aggregator controller and its per-order
 * action state, and shows a lost-accept or error line. While the order is new and unaccepted, it
 * also adds Accept and Decline buttons. Each button opens a dialog sheet. Confirming the sheet
 * calls the controller's AcceptAsync with prep minutes or RejectAsync with a cleaned reason, and
 * RefreshOnSuccessAsync reloads the monitor's orders only when that call returns true. The button
 * handlers start these tasks without awaiting them.
 */
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Business.Orders;
using Garvora.Core.Models;
using Garvora.UI.Controls;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Блок заказа агрегатора на мониторе: состояние заказа и действия площадки — принять со временем
/// готовки или отказать с причиной. Тексты берёт <see cref="AggregatorText"/>.
/// </summary>
public static class WorkAggregatorBlock
{
    /// <summary>Канал агрегатора заказа; <c>null</c>, если у сеанса нет входящего потока.</summary>
    public static AggregatorChannel? ChannelOf(Session.WorkSession session, OrderSummary live) =>
        session.Incoming is null ? null : AggregatorActions.ChannelOf(live.Source);

    /// <summary>
    /// The platform's block on the order: its name, who won a lost accept or why the last action
    /// failed, and — while the order waits to be taken — Accept (prep time sheet) and Decline
    /// (reason sheet), driven through the session's aggregator controller.
    /// </summary>
    public static UIElement Build(FrameworkElement anchor, Session.WorkSession session, OrderSummary live, OrderFile? order, string status)
    {
        // The null-forgiving operators assume the caller shows this block only when ChannelOf
        // returned a channel. That result also means session.Incoming is not null.
        AggregatorChannel channel = ChannelOf(session, live)!;
        Session.WorkAggregators aggregators = session.Incoming!.Aggregators;
        AggregatorText t = AggregatorText.For(Garvora.UI.Localization.GarvoraLanguage.Current);
        Garvora.Business.Data.AggregatorActionState? state = aggregators.Controller.StateOf(live.OrderId);
        StackPanel panel = Ux.Column(6, Ux.Text(channel.Name, "Garvora.Text.Title", ChannelBlue, true, false));
        // A lost accept comes first: when another party has taken the order, its notice replaces
        // any error text from the last action.
        if (aggregators.LostTo(live.OrderId, out var by))
            panel.Children.Add(Ux.Text(Incoming.IncomingOrders.AcceptedByText(by, session.Incoming.Strings), "Garvora.Text.Body", AggRed, true, true));
        else if (state is { Phase: "error" })
            panel.Children.Add(Ux.Text(state.Error ?? "", "Garvora.Text.Caption", AggRed, false, true));
        // Actions appear only for an order with status "new" that nobody has accepted yet.
        // Otherwise the block shows just the channel name and any notice.
        if (status == "new" && order?.AcceptedBy is null)
        {
            // While an action for this order is pending, both buttons are disabled. A second
            // accept or decline therefore cannot be sent before the first one settles.
            bool busy = state is { Phase: "pending" };
            panel.Children.Add(Ux.Row(
                Ux.Button(AggregatorText.Fill(t.AcceptTitle, ("channel", channel.Name)), "order-agg-accept",
                    () => _ = AcceptSheetAsync(anchor, t, channel.Name, AggregatorActions.PrepPresets[2],
                        m => _ = RefreshOnSuccessAsync(session, aggregators.Controller.AcceptAsync(live.OrderId, channel, m))), ButtonKind.Primary, !busy),
                Ux.Button(t.RejectConfirm, "order-agg-reject",
                    () => _ = RejectSheetAsync(anchor, t, channel.Name,
                        r => _ = RefreshOnSuccessAsync(session, aggregators.Controller.RejectAsync(live.OrderId, channel, r))), ButtonKind.Danger, !busy)));
        }
        return Ux.Group("order-aggregator", new Border { Padding = new Thickness(10), Margin = new Thickness(0, 8, 0, 0), Child = panel }, channel.Name);
    }

    /// <summary>An action that succeeded reads the orders again, so its buttons leave at once.</summary>
    private static async Task RefreshOnSuccessAsync(Session.WorkSession session, Task<bool> action)
    {
        // A false result skips the refresh, so the current orders and buttons stay on screen.
        if (await action) await session.Monitor.RefreshAsync();
    }

    private static FrameworkElement Stretch(FrameworkElement e)
    {
        e.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        return e;
    }

    private static string PreorderClock(string iso)
    {
        if (!System.DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out System.DateTimeOffset at))
        {
            return iso;
        }
        return at.ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture);
    }

    private static readonly System.Windows.Media.Brush ChannelBlue = Ux.Rgb(0x009DE0);
    private static readonly System.Windows.Media.Brush AggRed = Ux.Rgb(0xDC2626);

    // ---- лист «Принять заказ»: время готовки для клиента площадки (тач-пикер).

    private static async Task AcceptSheetAsync(FrameworkElement anchor, AggregatorText t, string name,
        int initial, System.Action<int> onConfirm)
    {
        // The starting value is clamped. If the initial value is not one of the presets, the sheet
        // opens in custom mode with the stepper visible. For example, an initial 17 that no preset
        // matches starts in custom mode showing ClampPrep(17).
        int minutes = AggregatorActions.ClampPrep(initial);
        bool custom = AggregatorActions.PrepPresets.Contains(initial) == false;
        StackPanel panel = new() { MinWidth = 380, MaxWidth = 520 };
        GarvoraDialog dialog = new()
        {
            Title = AggregatorText.Fill(t.AcceptTitle, ("channel", name)),
            Content = Ux.Group("order-agg-accept-sheet", panel, AggregatorText.Fill(t.AcceptTitle, ("channel", name))),
            SecondaryText = t.Cancel,
            ShowSecondary = true,
            PrimaryTestId = "order-agg-accept-confirm",
            SecondaryTestId = "order-agg-accept-cancel",
        };

        // Render rebuilds the whole sheet from the captured minutes and custom locals. Each chip
        // or stepper click changes those locals and calls Render again, so the confirm text and
        // chip selection always match the current value.
        void Render()
        {
            dialog.PrimaryText = AggregatorText.Fill(t.AcceptConfirm, ("n", minutes));
            panel.Children.Clear();
            panel.Children.Add(Ux.Section(t.PrepTime));
            WrapPanel presets = new() { Margin = new Thickness(0, 4, 0, 4) };
            foreach (int mm in AggregatorActions.PrepPresets)
            {
                // A preset chip shows as selected only outside custom mode and only when its value
                // equals minutes. Choosing it leaves custom mode.
                presets.Children.Add(ChipGap(Ux.Chip(
                    AggregatorText.Fill(t.Minutes, ("n", mm)),
                    custom == false && minutes == mm,
                    $"order-agg-prep-{mm}",
                    () => { custom = false; minutes = mm; Render(); })));
            }
            // Choosing custom keeps the current minutes and reveals the stepper below the chips.
            presets.Children.Add(ChipGap(Ux.Chip(t.CustomPrep, custom, "order-agg-prep-custom", () => { custom = true; Render(); })));
            panel.Children.Add(presets);
            if (custom)
            {
                // Each step of five goes through ClampPrep; from 10, minus passes 10 − 5 = 5 to
                // it. The minus button is disabled at 1 or less, and plus is disabled at 240 or
                // more.
                Button minus = Ux.Button("−5", "order-agg-prep-minus", () =>
                    {
                        minutes = AggregatorActions.ClampPrep(minutes - 5);
                        Render();
                    },
                    enabled: minutes > 1);
                TextBlock value = Ux.Text(AggregatorText.Fill(t.Minutes, ("n", minutes)), "Garvora.Text.Headline", null, true, false)
                    .TestId("order-agg-prep-value");
                value.Margin = new Thickness(12, 0, 12, 0);
                value.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                Button plus = Ux.Button("+5", "order-agg-prep-plus", () =>
                    {
                        minutes = AggregatorActions.ClampPrep(minutes + 5);
                        Render();
                    },
                    enabled: minutes < 240);
                panel.Children.Add(Ux.Row(minus, value, plus));
            }
        }

        Render();
        if (await GarvoraDialogs.ShowAsync(anchor, dialog))
        {
            // Minutes are clamped once more before the callback, which runs only when the dialog
            // returns true.
            onConfirm(AggregatorActions.ClampPrep(minutes));
        }
    }

    // ---- лист «Отказ в заказе»: причина ОБЯЗАТЕЛЬНА; готовые на выбор + своя.

    private static async Task RejectSheetAsync(FrameworkElement anchor, AggregatorText t, string name,
        System.Action<string> onConfirm)
    {
        StackPanel panel = new() { MinWidth = 380, MaxWidth = 520 };
        // The reason box accepts multiple lines and at most 300 characters.
        TextBox box = new TextBox { MinHeight = 64, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxLength = 300, Padding = new Thickness(8, 4, 8, 4) }
            .TestId("order-agg-reject-reason");
        AutomationProperties.SetName(box, t.RejectReasonLabel);
        // The confirm button starts disabled and is marked destructive. Refresh enables it only
        // once CleanReason accepts the text.
        GarvoraDialog dialog = new()
        {
            Title = AggregatorText.Fill(t.RejectTitle, ("channel", name)),
            Content = Ux.Group("order-agg-reject-sheet", panel, AggregatorText.Fill(t.RejectTitle, ("channel", name))),
            PrimaryText = t.RejectConfirm,
            SecondaryText = t.Cancel,
            ShowSecondary = true,
            IsDestructive = true,
            IsPrimaryEnabled = false,
            PrimaryTestId = "order-agg-reject-confirm",
            SecondaryTestId = "order-agg-reject-cancel",
        };
        WrapPanel chips = new() { Margin = new Thickness(0, 0, 0, 6) };

        // Runs on every text change. It re-checks the confirm button and rebuilds the preset
        // chips, marking the chip whose text equals the trimmed box text.
        void Refresh()
        {
            dialog.IsPrimaryEnabled = AggregatorActions.CleanReason(box.Text) is not null;
            chips.Children.Clear();
            foreach ((string id, string text) in t.RejectPresets())
            {
                // Clicking a preset writes its text into the box, which fires TextChanged and so
                // calls Refresh again.
                chips.Children.Add(ChipGap(Ux.Chip(text, box.Text.Trim() == text, "order-agg-reject-preset-" + id, () => box.Text = text)));
            }
        }

        box.TextChanged += (_, _) => Refresh();
        panel.Children.Add(chips);
        panel.Children.Add(Ux.Caption(t.RejectReasonLabel));
        panel.Children.Add(box);
        // Called once before the dialog shows, so the disabled confirm button and the chips are
        // set before any text change happens.
        Refresh();
        if (await GarvoraDialogs.ShowAsync(anchor, dialog) == false)
        {
            return;
        }
        // The reason is cleaned again after the dialog closes, and onConfirm runs only with a
        // non-null result.
        string r = AggregatorActions.CleanReason(box.Text);
        if (r is not null)
        {
            onConfirm(r);
        }
    }

    /// <summary>
    /// Gives every chip in the sheets' wrap panels the same right and vertical spacing.
    /// </summary>
    private static FrameworkElement ChipGap(FrameworkElement chip)
    {
        chip.Margin = new Thickness(0, 2, 6, 4);
        return chip;
    }
}
