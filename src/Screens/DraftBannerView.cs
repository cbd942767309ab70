/*
 * Builds the resume-draft card for a TicketDraft: a label that describes the draft, a resume
 * button, and a discard button that first asks for confirmation. TableLabel formats a table name
 * made only of digits and returns any other name as given. The caller supplies the resume and
 * discard actions, and this code only wires them to the buttons.
 */
using Garvora.Orders.Taking;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WeldeFen.Screens;

/// <summary>Κάρτα «Συνέχισε το πρόχειρο» — το ίδιο ασφαλές μοτίβο με <see cref="AttentionViews"/>.</summary>
public static class DraftBannerView
{
    /// <summary>Αριθμητικό όνομα τραπεζιού → μορφοποιημένη ετικέτα τραπεζιού· αλλιώς το όνομα ως έχει.</summary>
    public static string TableLabel(string tableName) =>
        tableName.Trim().All(char.IsDigit) ? WorkStrings.TakingDraftBannerTable(tableName.Trim()) : tableName;

    /// <summary>Μπλε κάρτα· Συνέχισε = κύριο, Διαγραφή = δευτερεύον με επιβεβαίωση.</summary>
    public static UIElement Build(FrameworkElement anchor, TicketDraft draft, string tableName, Action resume, Func<Task> discard)
    {
        // The parts are joined with " · " in this order: title, table label when the name is not
        // blank, the append marker when the draft targets an existing order, and the item count;
        // for example, table "7" with no target and 2 items gives the title, the table label for 7
        // and the count label for 2.
        var parts = new System.Collections.Generic.List<string> { WorkStrings.TakingDraftBannerTitle };
        // Blank names are skipped here, which also keeps TableLabel from treating an empty trimmed
        // name as numeric, since All returns true on an empty sequence.
        if (!string.IsNullOrWhiteSpace(tableName)) parts.Add(TableLabel(tableName));
        if (draft.TargetOrderId != null) parts.Add(WorkStrings.TakingDraftBannerAppend);
        parts.Add(WorkStrings.TakingDraftBannerItems(draft.ItemCount()));
        string label = string.Join(" · ", parts);

        var resumeButton = Ux.Button(WorkStrings.TakingDraftContinue, "draft-resume", resume, ButtonKind.Primary, passThrough: true);
        resumeButton.MinHeight = 44;

        var discardButton = Ux.Button(WorkStrings.TakingDraftDelete, "draft-discard", async () =>
        {
            // discard runs only when the confirmation returns true, and cancelling calls nothing.
            if (await GarvoraDialogs.ShowAsync(anchor, new GarvoraDialog
            {
                Title = WorkStrings.TakingDraftDeleteConfirmTitle,
                Content = new TextBlock { Text = WorkStrings.TakingDraftDeleteConfirmText, TextWrapping = TextWrapping.Wrap },
                PrimaryText = WorkStrings.TakingDraftDelete,
                SecondaryText = WorkStrings.Cancel,
                IsDestructive = true,
                PrimaryTestId = "draft-discard-confirm"
            }))
            {
                await discard();
            }
        }, ButtonKind.Normal, passThrough: true);
        discardButton.MinHeight = 44;
        // The discard button gets its own colour and a left margin of 6 to set it apart from the
        // resume button beside it.
        discardButton.Foreground = Ux.Rgb(0xDC2626, 1);
        discardButton.Margin = new Thickness(6, 0, 0, 0);

        var banner = new Border
        {
            Background = Ux.Rgb(0x2563EB, 0.1),
            BorderBrush = Ux.Rgb(0x2563EB, 0.4),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 4, 6, 4),
            Margin = new Thickness(12, 4, 12, 4),
            MinHeight = 48,
            Child = Ux.Split(Ux.Text(label, "Garvora.Text.Body", wrap: true, noScale: true),
                             Ux.Row(resumeButton, discardButton))
        };
        return Ux.Group("draft-banner", banner, label);
    }
}
