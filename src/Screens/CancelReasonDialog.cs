using System.Windows;
using System.Windows.Controls;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Asks for the reason an order is cancelled. Presets fill the text box in one tap, and
/// tapping the same preset again clears it; the text stays editable. Returns the trimmed
/// reason when confirmed, or null when the order is kept.
/// </summary>
public static class CancelReasonDialog
{
    public static async System.Threading.Tasks.Task<string?> AskAsync(
        FrameworkElement anchor,
        string title,
        string primaryTestId = "order-cancel-confirm")
    {
        // Submitting with a blank box returns an empty string, not null; null only means the order
        // was kept.
        var text = new TextBox { MinWidth = 380, MinHeight = 64, AcceptsReturn = true,
                                 TextWrapping = TextWrapping.Wrap, Padding = new Thickness(6) }
            .TestId("cancel-reason-text");

        var presets = new WrapPanel();
        foreach (var preset in new[] { OrdersStrings.ReasonCashierError, OrdersStrings.ReasonGuestDecline,
                                       OrdersStrings.ReasonDishDefect, OrdersStrings.ReasonLongWait,
                                       OrdersStrings.ReasonTestTraining })
        {
            // The toggle compares the whole box text with the preset, so a second tap clears it
            // only while the text is unchanged; after an edit, a tap puts the preset back.
            presets.Children.Add(Ux.Chip(preset, false, null, () => text.Text = text.Text == preset ? "" : preset));
        }

        GarvoraDialog? dialog = null;
        var body = Ux.Group("cancel-reason-dialog", Ux.Column(8,
            presets,
            Ux.Caption(OrdersStrings.ReasonLabel),
            text,
            Ux.Muted(OrdersStrings.ReasonPlaceholder)));

        dialog = new GarvoraDialog
        {
            Title = title,
            Content = body,
            PrimaryText = title,
            SecondaryText = OrdersStrings.DialogKeep,
            IsDestructive = true,
            CloseOnBackdrop = false,
            PrimaryTestId = primaryTestId,
            SecondaryTestId = "cancel-reason-keep"
        };

        var confirmed = await GarvoraDialogs.ShowAsync(anchor, dialog);
        return confirmed ? text.Text.Trim() : null;
    }
}
