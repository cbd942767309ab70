using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Причина отмены заказа: готовые варианты чипами и свободный текст.
/// Возвращает введённую причину или null, если отмену не подтвердили.
/// </summary>
public static class CancelReasonDialog
{
    public static async Task<string?> AskAsync(FrameworkElement anchor, string title)
    {
        var text = new TextBox
        {
            MinWidth = 380,
            MinHeight = 64,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            Padding = new Thickness(6),
        };
        text.TestId("cancel-reason-text");

        var presets = new WrapPanel();
        // Every chip sets the same text box. Picking a second preset replaces the first one; the
        // presets never stack.
        foreach (var preset in new[]
        {
            OrdersStrings.ReasonCashierError,
            OrdersStrings.ReasonGuestDecline,
            OrdersStrings.ReasonDishDefect,
            OrdersStrings.ReasonLongWait,
            OrdersStrings.ReasonTestTraining,
        })
        {
            // Повторное нажатие на тот же вариант очищает поле.
            presets.Children.Add(Ux.Chip(preset, false, null,
                () => text.Text = text.Text == preset ? "" : preset));
        }

        var dialog = new GarvoraDialog
        {
            Title = title,
            Content = Ux.Group("cancel-reason-dialog",
                Ux.Column(8,
                    presets,
                    Ux.Caption(OrdersStrings.ReasonLabel),
                    text,
                    Ux.Muted(OrdersStrings.ReasonPlaceholder)),
                null),
            PrimaryText = title,
            SecondaryText = OrdersStrings.DialogKeep,
            IsDestructive = true,
            CloseOnBackdrop = false,
            PrimaryTestId = "order-cancel-confirm",
            SecondaryTestId = "cancel-reason-keep",
        };

        // Returns null whenever the dialog is not confirmed. On confirm, the text is trimmed and
        // may be empty, because nothing here requires a reason to be entered or a preset to be
        // picked.
        return await GarvoraDialogs.ShowAsync(anchor, dialog) ? text.Text.Trim() : null;
    }
}
