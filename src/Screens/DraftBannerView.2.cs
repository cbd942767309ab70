using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Taking;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Баннер сохранённого черновика заказа: продолжить его или удалить.
/// </summary>
public static class DraftBannerView
{
    /// <summary>
    /// Подпись столика в баннере. Имя столика бывает нечисловым («Бар 3»):
    /// лишний «Стол» перед таким именем звучит чужеродно, поэтому префикс
    /// ставится только простому номеру.
    /// </summary>
    public static string TableLabel(string tableName)
        => tableName.Trim().All(char.IsDigit) ? WorkStrings.TakingDraftBannerTable(tableName.Trim()) : tableName;

    /// <summary>
    /// Строит баннер: заголовок, столик, пометка дозаказа и число позиций;
    /// удаление спрашивает подтверждение.
    /// </summary>
    public static UIElement Build(FrameworkElement anchor, TicketDraft draft, string tableName,
        Action resume, Func<Task> discard)
    {
        var parts = new List<string> { WorkStrings.TakingDraftBannerTitle };
        // A blank table name adds no table part, so the text never has an empty segment between
        // separators.
        if (!string.IsNullOrWhiteSpace(tableName))
            parts.Add(TableLabel(tableName));
        // A draft with a target order is an addition to an existing order, marked with its own
        // note.
        if (draft.TargetOrderId != null)
            parts.Add(WorkStrings.TakingDraftBannerAppend);
        parts.Add(WorkStrings.TakingDraftBannerItems(draft.ItemCount()));
        // Example: title, "Bar 3", the addition note and the item count joined as "… · Bar 3 · … ·
        // …".
        var text = string.Join(" · ", parts);

        var resumeBtn = Ux.Button(WorkStrings.TakingDraftContinue, "draft-resume", resume, ButtonKind.Primary);
        resumeBtn.MinHeight = 44;
        var discardBtn = Ux.Button(WorkStrings.TakingDraftDelete, "draft-discard",
            async () =>
            {
                var ok = await GarvoraDialogs.ShowAsync(anchor, new GarvoraDialog
                {
                    Title = WorkStrings.TakingDraftDeleteConfirmTitle,
                    Content = new TextBlock { Text = WorkStrings.TakingDraftDeleteConfirmText, TextWrapping = TextWrapping.Wrap },
                    PrimaryText = WorkStrings.TakingDraftDelete,
                    SecondaryText = WorkStrings.Cancel,
                    IsDestructive = true,
                    PrimaryTestId = "draft-discard-confirm",
                });
                // discard runs only after the user confirms; Cancel or closing the dialog leaves
                // the draft untouched.
                if (ok)
                    await discard();
            });
        discardBtn.MinHeight = 44;
        discardBtn.Foreground = Ux.Rgb(0xDC2626);
        discardBtn.Margin = new Thickness(6, 0, 0, 0);

        Border banner;
        banner = new Border
        {
            Background = Ux.Rgb(0x2563EB, 0.10),
            BorderBrush = Ux.Rgb(0x2563EB, 0.4),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 4, 6, 4),
            Margin = new Thickness(12, 4, 12, 4),
            MinHeight = 48,
            Child = Ux.Split(Ux.Text(text), Ux.Row(resumeBtn, discardBtn)),
        };
        // The joined text is also passed to the group, so the banner's label matches what is
        // shown.
        return Ux.Group("draft-banner", banner, text);
    }
}
