/*
 * Builds a scrollable panel of controls for a menu item's variant groups, add-ons and modifiers,
 * shows it in a dialog, and returns the resulting ItemChoice, or null if the dialog returns false.
 * Control handlers write into three local collections (variants, addons, modifiers) captured by
 * closures, and those collections form the returned choice. Modifier toggles call Recompute, which
 * builds a provisional ItemChoice and enables the primary button only when it satisfies the item.
 * The dialog is created after all controls, so an explicit Recompute afterwards sets the button's
 * initial state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>Variant / add-on confirmation for a menu item.</summary>
public static class ItemOptionsDialog
{
    /// <summary>The chosen options, or null if cancelled.</summary>
    public static async Task<ItemChoice?> AskAsync(FrameworkElement anchor, CdnMenuItem item,
        string currency)
    {
        var choice = ItemChoice.Defaults(item);
        // A new dictionary seeded from the defaults, so radio handlers can replace one group's
        // pick without touching the default choice.
        var variants = new Dictionary<string, CdnVariant>(choice.Variants);
        // Add-ons start empty, matching the unchecked checkboxes created below.
        var addons = new List<CdnAddon>();
        // Each default modifier list is copied into a mutable list so the toggle handlers can add
        // and remove options.
        var modifiers = choice.Modifiers.ToDictionary(kv => kv.Key, kv => kv.Value.ToList());

        var panel = new StackPanel { MinWidth = 420 };
        GarvoraDialog? dialog = null; // assigned below; the modifier handlers read it and re-validate
        void Recompute()
        {
            // Until the dialog is assigned this does nothing.
            if (dialog is not null)
                dialog.IsPrimaryEnabled = new ItemChoice(variants, addons,
                    modifiers.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<CdnModifierOption>)kv.Value))
                    .Satisfies(item);
        }

        // A zero price yields no suffix; any other price gets two spaces, a plus sign and the
        // formatted amount.
        string Plus(double p) => p != 0 ? "  +" + BillMoney.Format(p, currency) : "";

        // Groups with only one variant get no controls, so their default pick stays in variants
        // untouched.
        foreach (var g in item.VariantGroups.Where(g => g.Variants.Count > 1))
        {
            panel.Children.Add(Ux.Section(g.Name));
            foreach (var v in g.Variants)
            {
                // The group id in GroupName keeps each group's radio buttons mutually exclusive
                // from other groups.
                var rb = new RadioButton { Content = v.Name + Plus(v.Price), GroupName = "v-" + g.Id, IsChecked = variants.GetValueOrDefault(g.Id)?.Id == v.Id, Margin = new Thickness(0, 4, 0, 4) };
                TouchTarget(rb);
                rb.Checked += (_, _) => variants[g.Id] = v;
                panel.Children.Add(rb);
            }
        }

        if (item.Addons.Count > 0)
        {
            panel.Children.Add(Ux.Section(WorkStrings.AddonsLabel));
            foreach (var a in item.Addons)
            {
                var cb = new CheckBox { Content = a.Name + Plus(a.Price), Margin = new Thickness(0, 4, 0, 4) };
                TouchTarget(cb);
                cb.Checked += (_, _) => addons.Add(a);
                cb.Unchecked += (_, _) => addons.Remove(a);
                panel.Children.Add(cb);
            }
        }

        foreach (var m in item.Modifiers.Where(m => m.Options.Count > 0))
        {
            panel.Children.Add(Ux.Section(m.Name));
            // Required counts as a minimum of one; for example MinSelections null with Required
            // true gives 1, and MinSelections 2 gives 2.
            var min = (int)Math.Max(m.MinSelections ?? 0, (m.Required ?? false) ? 1 : 0);
            // Zero means no upper bound; with min 1 and max 3 the hint reads "≥ 1 · ≤ 3".
            var max = m.MaxSelections is > 0 ? (int)m.MaxSelections : 0;
            var rule = min > 0 || max > 0
                ? (min > 0 ? $"≥ {min}" : "") + (min > 0 && max > 0 ? " · " : "") + (max > 0 ? $"≤ {max}" : "")
                : "";
            if (rule.Length > 0)
                panel.Children.Add(Ux.Group($"pos-modifier-hint-{m.Id}", Ux.Caption(rule), rule));
            // Radio buttons are used only when Multiple is not true and at most one option may be
            // chosen.
            var single = m.Multiple is not true && max == 1;
            // TryAdd keeps any default selections and gives modifiers without defaults an empty
            // list.
            modifiers.TryAdd(m.Id, new List<CdnModifierOption>());
            foreach (var o in m.Options)
            {
                ToggleButton t = !single ? new CheckBox() : new RadioButton { GroupName = "m-" + m.Id };
                t.Content = o.Name + Plus(o.Price);
                t.IsChecked = modifiers[m.Id].Any(x => x.Id == o.Id);
                t.Margin = new Thickness(0, 4, 0, 4);
                TouchTarget(t);
                t.TestId($"pos-modifier-option-{m.Id}-{o.Id}");
                t.Checked += (_, _) =>
                {
                    // In single mode the list is cleared first so it holds at most the newly
                    // checked option.
                    if (single) modifiers[m.Id].Clear();
                    // Guards against adding the same option twice.
                    if (modifiers[m.Id].All(x => x.Id != o.Id)) modifiers[m.Id].Add(o);
                    Recompute();
                };
                t.Unchecked += (_, _) =>
                {
                    modifiers[m.Id].RemoveAll(x => x.Id == o.Id);
                    Recompute();
                };
                panel.Children.Add(t);
            }
        }

        dialog = new GarvoraDialog
        {
            Title = item.Name,
            Content = new ScrollViewer { Content = panel, MaxHeight = 520, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            PrimaryText = WorkStrings.AddToTicket,
            SecondaryText = WorkStrings.Cancel,
            PrimaryTestId = "item-add",
        };

        // Sets the primary button's enabled state for the default selections before the dialog is
        // shown.
        Recompute();

        if (!await GarvoraDialogs.ShowAsync(anchor, dialog))
            return null;

        // The dictionary is rebuilt into read-only list views; the lists themselves are the ones
        // the handlers edited.
        return new ItemChoice(variants, addons,
            modifiers.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<CdnModifierOption>)kv.Value));
    }

    /// <summary>Widen a dialog control's tap target to at least 44 units (touch-friendly).</summary>
    private static void TouchTarget(ToggleButton t)
    {
        t.MinHeight = 44;
        t.VerticalContentAlignment = VerticalAlignment.Center;
        t.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        t.Padding = new Thickness(8, 0, 8, 0);
    }
}
