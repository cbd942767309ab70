/*
 * Builds a release-time picker, returning a Unix-millisecond time or a request to clear it.
 * Quick-pick buttons and the clear button store their answer in a captured result and close the
 * dialog. The typed HH:mm box is re-read on every change to set the status line and enable Apply.
 * After the dialog closes, a stored result wins over the Apply/Cancel outcome. Otherwise the typed
 * time is resolved once more at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Release time for an order — quick picks in minutes from now, plus an exact wall time
/// typed as HH:mm and checked while it is typed. When a time is already set, a clear button
/// removes it. Returns null if cancelled, (true, null) when cleared, and (true, time)
/// when a time was chosen.
/// </summary>
public static class ScheduleTimeDialog
{
    public static async System.Threading.Tasks.Task<(bool Confirmed, long? Unix)?> AskAsync(
        FrameworkElement anchor, string title, string hint, long? currentMs, string testPrefix,
        bool rollToTomorrow)
    {
        // The quick picks and their clock labels use this one timestamp taken when the dialog
        // opens. The typed-time path reads the clock again on each check.
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        (bool Confirmed, long? Unix)? result = null;

        // This starts as null so the button lambdas and UpdateState can capture it before it is
        // assigned. They use null-conditional access until the dialog exists.
        GarvoraDialog? dialog = null;
        var body = new StackPanel { MinWidth = 380 };

        foreach (var (min, at) in Coursing.ScheduleQuickPicks(nowMs))
        {
            var button = Ux.Button(
                OrdersStrings.ScheduleInMinutes(min) + " · " + Coursing.ScheduleClock(at, nowMs),
                $"{testPrefix}-in-{min}", () =>
                {
                    // The pick is stored before closing so it survives the close and takes
                    // precedence over the dialog's returned flag.
                    result = (true, at);
                    dialog?.RequestClose(true);
                });
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.Margin = new Thickness(0, 0, 0, 6);
            body.Children.Add(button);
        }

        var box = new TextBox { MinWidth = 120, Padding = new Thickness(6), MaxLength = 5 }.TestId(testPrefix + "-input");
        // An existing time is shown as local HH:mm, so it prefills the box. This assignment runs
        // before the TextChanged handler is attached, so it does not trigger UpdateState.
        if (currentMs is { } cur) box.Text = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(cur), TimeZoneInfo.Local).ToString("HH:mm");
        var state = Ux.Muted("");

        // This resolves the box text to the next matching wall time from the current clock,
        // rolling to tomorrow when the flag allows. It returns null when the text does not parse.
        long? Candidate()
        {
            if (Coursing.ParseHhMm(box.Text) is not { } p) return null;
            return Coursing.NextWallTime(p.Item1, p.Item2, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), null, rollToTomorrow);
        }
        void UpdateState()
        {
            var c = Candidate();
            // Apply is allowed only when the text parses and CheckSchedule reports Valid. Any
            // other check result counts as too soon.
            var ok = c != null && Coursing.CheckSchedule(c.Value, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) == Coursing.ScheduleCheck.Valid;
            // Blank text shows nothing. A valid time shows an arrow and its clock. Unparseable
            // text repeats the time label, and a parsed but rejected time shows the too-soon
            // message.
            state.Text = string.IsNullOrWhiteSpace(box.Text) ? "" : ok ? "→ " + Coursing.ScheduleClock(c!.Value, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                                                                       : (c == null ? OrdersStrings.ScheduleTimeLabel : OrdersStrings.ScheduleTooSoon);
            if (dialog != null) dialog.IsPrimaryEnabled = ok;
        }
        box.TextChanged += (_, _) => UpdateState();

        body.Children.Add(Ux.Caption(OrdersStrings.ScheduleTimeLabel));
        body.Children.Add(box);
        body.Children.Add(state);
        if (currentMs != null)
        {
            var clear = Ux.Button(OrdersStrings.ScheduleClear, testPrefix + "-clear",
                                  () => { result = (true, null); dialog?.RequestClose(true); }, ButtonKind.Danger);
            clear.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(clear);
        }
        var hintText = Ux.Muted(hint);
        hintText.Margin = new Thickness(0, 8, 0, 0);
        body.Children.Add(hintText);

        dialog = new GarvoraDialog
        {
            Title = title,
            Content = Ux.Group(testPrefix + "-modal", body, title),
            PrimaryText = OrdersStrings.ScheduleApply,
            SecondaryText = OrdersStrings.ScheduleCancel,
            PrimaryTestId = testPrefix + "-apply",
            SecondaryTestId = testPrefix + "-cancel"
        };
        // This first run sets the status and Apply state for the prefilled text, because no
        // TextChanged event fired for it.
        UpdateState();

        var ok = await GarvoraDialogs.ShowAsync(anchor, dialog);
        if (result is { } r) return r;
        if (!ok) return null;
        // The time is recomputed at close, so the result reflects the clock when Apply was
        // pressed. If that yields null, it is treated like a cancel.
        return Candidate() is { } unix ? (true, unix) : null;
    }
}
