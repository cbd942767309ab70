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
using WeldeFen.Strings;
using WeldeFen.Ui;
using Garvora.UI.Controls;

namespace WeldeFen.Screens;

public static class ItemOptionsDialog
{
    public static async Task<ItemChoice?> AskAsync(FrameworkElement anchor, CdnMenuItem item, string currency)
    {
        var choice = ItemChoice.Defaults(item);
        var variants = new Dictionary<string, CdnVariant>(choice.Variants);
        var addons = new List<CdnAddon>();
        // Copies each default list so toggles do not change the defaults.
        var modifiers = choice.Modifiers.ToDictionary(kv => kv.Key, kv => kv.Value.ToList());
        var panel = new StackPanel { MinWidth = 420 };
        GarvoraDialog? dialog = null;
        // Free options show no price suffix.
        string Txt(double p) => p != 0 ? "  +" + BillMoney.Format(p, currency) : "";
        // Groups with a single variant show no picker and keep their default.
        foreach (var g in item.VariantGroups.Where(g => g.Variants.Count > 1))
        {
            panel.Children.Add(Ux.Section(g.Name));
            foreach (var v in g.Variants)
            {
                var it = new RadioButton { Content = v.Name + Txt(v.Price), GroupName = "v-" + g.Id, IsChecked = variants.GetValueOrDefault(g.Id)?.Id == v.Id, Margin = new Thickness(0, 4, 0, 4) };
                it.Checked += (_, _) => variants[g.Id] = v;
                panel.Children.Add(it);
            }
        }
        if (item.Addons.Count > 0)
        {
            panel.Children.Add(Ux.Section(WorkStrings.AddonsLabel));
            foreach (var a in item.Addons)
            {
                var cb = new CheckBox { Content = a.Name + Txt(a.Price), Margin = new Thickness(0, 4, 0, 4) };
                cb.Checked += (_, _) => addons.Add(a);
                cb.Unchecked += (_, _) => addons.Remove(a);
                panel.Children.Add(cb);
            }
        }
        foreach (var m in item.Modifiers.Where(m => m.Options.Count > 0))
        {
            panel.Children.Add(Ux.Section(m.Name));
            // Required raises the minimum to at least 1. MinSelections null with Required gives 1;
            // MinSelections 2 gives 2 either way.
            var min = (int)Math.Max(m.MinSelections ?? 0, (m.Required == true) ? 1 : 0);
            // 0 means no upper limit, and no "≤" part is shown.
            var max = (m.MaxSelections is > 0) ? (int)m.MaxSelections! : 0;
            // For min 1 and max 3 the hint reads "≥ 1 · ≤ 3"; with neither set it is empty and no
            // caption is added.
            var text = (min > 0 || max > 0) ? ((min > 0 ? $"≥ {min}" : "") + ((min > 0 && max > 0) ? " · " : "") + (max > 0 ? $"≤ {max}" : "")) : "";
            if (text.Length > 0)
            {
                var just = Ux.Caption(text);
                panel.Children.Add(Ux.Group("pos-modifier-hint-" + m.Id, just, text));
            }

            // Only a non-multiple group capped at one selection uses radio buttons; all other
            // groups use checkboxes.
            var single = !(m.Multiple == true) && max == 1;
            // Every shown group gets a list, so the handlers can index it without a lookup check.
            modifiers.TryAdd(m.Id, new());
            foreach (var o in m.Options)
            {
                ToggleButton x = single
                    ? new RadioButton { GroupName = "m-" + m.Id }
                    : new CheckBox();
                x.Content = o.Name + Txt(o.Price);
                x.IsChecked = modifiers[m.Id].Any(x => x.Id == o.Id);
                x.Margin = new Thickness(0, 4, 0, 4);
                x.TestId("pos-modifier-option-" + m.Id + "-" + o.Id);
                x.Checked += (_, _) =>
                {
                    if (single)
                    {
                        // A radio group keeps exactly the newly checked option.
                        modifiers[m.Id].Clear();
                    }

                    // Guards against adding the same option id twice.
                    if (modifiers[m.Id].All(x => x.Id != o.Id))
                    {
                        modifiers[m.Id].Add(o);
                    }

                    Refresh();
                };
                x.Unchecked += (_, _) =>
                {
                    modifiers[m.Id].RemoveAll(x => x.Id == o.Id);
                    Refresh();
                };
                panel.Children.Add(x);
            }
        }

        dialog = new GarvoraDialog
        {
            Title = item.Name,
            Content = new ScrollViewer { Content = panel, MaxHeight = 520, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
            PrimaryText = WorkStrings.AddToTicket,
            SecondaryText = WorkStrings.Cancel,
            PrimaryTestId = "item-add"
        };
        void Refresh()
        {
            // Option handlers can run before the dialog exists, so there is nothing to enable or
            // disable yet; the explicit call after construction sets the initial state.
            if (dialog == null)
            {
                return;
            }
            var choice = new ItemChoice(variants, addons, modifiers.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<CdnModifierOption>)kv.Value));
            dialog.IsPrimaryEnabled = choice.Satisfies(item);
        }

        // Sets the Add button from the default choice, so an item whose defaults already break a
        // rule opens with confirming blocked.
        Refresh();
        if (!await GarvoraDialogs.ShowAsync(anchor, dialog))
        {
            return null;
        }
        return new ItemChoice(variants, addons, modifiers.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<CdnModifierOption>)kv.Value));
    }
}
