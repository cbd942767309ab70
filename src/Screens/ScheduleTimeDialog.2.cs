using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Выбор времени, на которое назначается заказ: ярлыки «через N минут»
/// и поле для ввода HH:mm по локальным часам.
/// </summary>
public static class ScheduleTimeDialog
{
    /// <summary>
    /// <c>null</c> — закрыто без выбора; <c>(true, null)</c> — время очищено;
    /// <c>(true, ms)</c> — выбранное время.
    /// </summary>
    public static async Task<(bool Apply, long? TimeMs)?> AskAsync(
        FrameworkElement anchor,
        string title,
        string hint,
        long? currentMs,
        string testPrefix,
        bool rollToTomorrow)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        GarvoraDialog? dialog = null;
        (bool Apply, long? TimeMs)? result = null;

        var body = new StackPanel { MinWidth = 380 };

        // Ярлыки первыми.
        foreach (var (minutes, at) in Coursing.ScheduleQuickPicks(now))
        {
            var b = Ux.Button(
                OrdersStrings.ScheduleInMinutes(minutes) + " · "
                    + Coursing.ScheduleClock(at, now),
                $"{testPrefix}-in-{minutes}",
                () =>
                {
                    result = (true, at);
                    dialog?.RequestClose(true);
                },
                ButtonKind.Normal);
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            b.Margin = new Thickness(0, 0, 0, 6);
            body.Children.Add(b);
        }

        var box = new TextBox
        {
            MinWidth = 120,
            Padding = new Thickness(6),
            MaxLength = 5,
        };
        box.TestId(testPrefix + "-input");
        if (currentMs is { } ex)
            box.Text = TimeZoneInfo.ConvertTime(
                    DateTimeOffset.FromUnixTimeMilliseconds(ex),
                    TimeZoneInfo.Local)
                .ToString("HH:mm");

        var state = Ux.Muted("");
        box.TextChanged += (_, _) => RefreshState(box, state, dialog, rollToTomorrow);

        body.Children.Add(Ux.Caption(OrdersStrings.ScheduleTimeLabel));
        body.Children.Add(box);
        body.Children.Add(state);

        // Clear is offered only when a time is already set, because there is nothing to clear
        // otherwise.
        if (currentMs is not null)
        {
            var clear = Ux.Button(OrdersStrings.ScheduleClear, testPrefix + "-clear",
                () =>
                {
                    result = (true, null);
                    dialog?.RequestClose(true);
                },
                ButtonKind.Danger);
            clear.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(clear);
        }

        var note = Ux.Muted(hint);
        note.Margin = new Thickness(0, 8, 0, 0);
        body.Children.Add(note);

        dialog = new GarvoraDialog
        {
            Title = title,
            Content = Ux.Group(testPrefix + "-modal", body, title),
            PrimaryText = OrdersStrings.ScheduleApply,
            SecondaryText = OrdersStrings.ScheduleCancel,
            PrimaryTestId = testPrefix + "-apply",
            SecondaryTestId = testPrefix + "-cancel",
        };

        // Runs once after the dialog exists, so that Apply starts disabled for empty or invalid
        // input. During construction, TextChanged may fire while dialog is still null.
        RefreshState(box, state, dialog, rollToTomorrow);

        var applied = await GarvoraDialogs.ShowAsync(anchor, dialog);
        // A quick pick or Clear sets result before closing. That result wins over the text box,
        // even if the box holds a different valid time.
        if (result is { } r) return r;
        // A close without Apply, such as Cancel, yields null and leaves the current time
        // unchanged.
        if (!applied) return null;

        var picked = Pick(box, rollToTomorrow);
        // If Apply was somehow pressed while the text does not parse, the dialog returns null
        // rather than (true, null). (true, null) is reserved for Clear.
        return picked is { } value ? (true, value) : null;
    }

    static long? Pick(TextBox box, bool rollToTomorrow)
    {
        if (Coursing.ParseHhMm(box.Text) is not { } hm) return null;
        // The target is computed from the current clock on every call. The same "HH:mm" can
        // therefore map to a different instant between the preview and Apply.
        return Coursing.NextWallTime(
            hm.Item1, hm.Item2, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            rolloverToTomorrow: rollToTomorrow);
    }

    /// <summary>
    /// Под полем показываем, на когда назначится время, или почему его
    /// нельзя применить.
    /// </summary>
    static void RefreshState(TextBox box, TextBlock state, GarvoraDialog? dialog, bool rollToTomorrow)
    {
        var at = Pick(box, rollToTomorrow);
        var ok = at is { } value
            && Coursing.CheckSchedule(value, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                == Coursing.ScheduleCheck.Ok;

        // Empty input shows no message. Unparsable input shows the label again. A parsed time that
        // fails the check shows the "too soon" text.
        state.Text = string.IsNullOrWhiteSpace(box.Text) ? ""
            : ok ? "→ " + Coursing.ScheduleClock(at!.Value, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
            : at is null ? OrdersStrings.ScheduleTimeLabel
            : OrdersStrings.ScheduleTooSoon;

        // Применить доступно только для допустимого времени.
        if (dialog is not null) dialog.IsPrimaryEnabled = ok;
    }
}
