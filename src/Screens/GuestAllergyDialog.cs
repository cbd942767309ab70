/*
 * Runs the guest allergy modal and turns its outcome into a result. Chip taps and note edits
 * change the captured codes and note text, then call render. render rebuilds every chip, refreshes
 * the length counter and re-enables Save by comparing the normalized current value with the
 * normalized initial one. The cleared flag is set by the Clear button before it closes the dialog,
 * so the return step can tell a Clear from a Save.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Core.Orders;
using Garvora.Orders.Taking;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>Modal for capturing or editing a guest's allergies. It shows a toggle chip for each catalog allergen code and a short free-text note with a length counter. Save is enabled only when the normalized value differs from the initial one. A Clear button is offered when a value already exists. The dialog resolves to a result holding the normalized value, a result holding null after Clear, or null on Cancel.</summary>
public static class GuestAllergyDialog
{
    public static async Task<Result?> AskAsync(
        FrameworkElement anchor,
        GuestAllergy? value,
        string locale)
    {
        // The starting value is normalized so that render compares like with like. A null result
        // leaves codes empty and the note blank.
        var initial = GuestAllergies.Normalize(value);
        var codes = initial?.Codes ?? [];
        var note = new TextBox { Text = initial?.Note ?? "" };
        note.AcceptsReturn = false;
        note.TextWrapping = TextWrapping.Wrap;
        note.MinWidth = 420;
        note.MinHeight = 56;
        note.Padding = new Thickness(8, 6, 8, 6);
        note.MaxLength = 120;
        note.TestId("pos-guest-allergy-note");
        AutomationProperties.SetName(note, WorkStrings.PosTakingGuestAllergyNote);
        note.ToolTip = WorkStrings.PosTakingGuestAllergyNotePlaceholder;

        var counter = Ux.Caption("");
        var chips = new WrapPanel { MaxWidth = 560 };
        var dialog = (GarvoraDialog?)null;

        // Rebuilds the value from the captured codes and the live note text on each call, so it
        // always reflects the latest edits.
        GuestAllergy current() => GuestAllergies.Normalize(new GuestAllergy(codes, note.Text))!;

        void render()
        {
            chips.Children.Clear();
            foreach (var c in GuestAllergies.Codes)
            {
                var chip = Ux.Chip(
                    TicketGuestAllergy.ChipText(c, locale),
                    codes.Contains(c),
                    "pos-guest-allergy-code-" + c,
                    () =>
                    {
                        // Toggle's result replaces codes, and the full re-render redraws each
                        // chip's selected state from it.
                        codes = GuestAllergies.Toggle(codes, c);
                        render();
                    });
                chip.MinHeight = 44;
                chip.Margin = new Thickness(0, 0, 6, 6);
                chips.Children.Add(chip);
            }
            // Shows the length against the same 120 used for MaxLength: a 37-character note reads
            // "37/120".
            counter.Text = $"{note.Text.Length}/{120}";
            // Skipped while dialog is still unassigned. Once it is set, any edit that returns to
            // the initial value disables Save again.
            if (dialog is not null) dialog.IsPrimaryEnabled = !GuestAllergies.Same(current(), initial);
        }
        note.TextChanged += (_, _) => render();

        var cleared = false;
        var column = Ux.Column(
            8,
            Ux.Muted(WorkStrings.PosTakingGuestAllergyHint),
            Ux.Section(WorkStrings.PosTakingGuestAllergyAllergens),
            Ux.Group("pos-guest-allergy-codes", chips),
            Ux.Caption(WorkStrings.PosTakingGuestAllergyNote),
            note,
            counter);
        // Clear is offered only when a normalized value existed at open.
        if (initial is not null)
        {
            var clear = Ux.Button(
                WorkStrings.PosTakingGuestAllergyClear,
                "pos-guest-allergy-clear",
                () =>
                {
                    // Set before the close request so that the return step yields a null value
                    // instead of current().
                    cleared = true;
                    dialog?.RequestClose(true);
                },
                ButtonKind.Danger);
            clear.HorizontalAlignment = HorizontalAlignment.Left;
            column.Children.Add(clear);
        }

        dialog = new GarvoraDialog
        {
            Title = "⚠ " + WorkStrings.PosTakingGuestAllergyTitle,
            Content = Ux.Group(
                "pos-guest-allergy-modal",
                new ScrollViewer
                {
                    Content = column,
                    MaxHeight = 560,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                }),
            PrimaryText = WorkStrings.PosTakingGuestAllergySave,
            SecondaryText = WorkStrings.PosTakingGuestAllergyCancel,
            PrimaryTestId = "pos-guest-allergy-save",
            SecondaryTestId = "pos-guest-allergy-cancel",
        };
        // The first render fills the chips and counter and sets Save's enabled state now that
        // dialog exists.
        render();
        var ok = await GarvoraDialogs.ShowAsync(anchor, dialog);
        // A false outcome (Cancel) returns null. After Clear, Result(null) is returned. Otherwise
        // the result holds the normalized current value.
        return ok ? new Result(cleared ? null : current()) : null;
    }

    public sealed record Result(GuestAllergy? Value);
}
