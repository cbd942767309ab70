/*
 * Builds the attention UI from a WorkAttention: a bar that counts its items, a modal sheet that
 * lists each item with its actions, and a dismissible banner for the current WorkAttention.Banner.
 * Bar and Banner return null when there is nothing to show, so callers can leave them out. The
 * sheet rebuilds its whole list on a one-second DispatcherTimer and on every Changed event, and it
 * closes itself once the items run out. The serve actions in both the sheet and the banner go
 * through ServeReadyAsync, and when it returns false they open the order instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Ui;
using Garvora.Orders.Attention;
using WeldeFen.Strings;

namespace WeldeFen.Screens;

/// <summary>
/// Views προσοχής: pass-through bar, modal λίστα, dismissible banner.
/// </summary>
public static class AttentionViews
{
    /// <summary>Pass-through bar· null όταν δεν υπάρχει τίποτα να προσεχτεί.</summary>
    public static UIElement? Bar(WorkAttention a, Action onClick)
    {
        // The count is read once, and zero or fewer items gives null, so no empty bar is built;
        // with 3 items the caption is the attention title followed by " · 3".
        int n = a.Items.Count;
        if (n <= 0) return null;
        var b = Ux.Button($"🔔 {WorkStrings.AttentionTitle} · {n}", "attention-bar",
            onClick, ButtonKind.Normal, passThrough: true);
        b.MinHeight = Ux.Touch;
        b.HorizontalAlignment = HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        b.Background = Ux.Rgb(0xDC2626, 0.12);
        b.Foreground = Ux.Rgb(0xB91C1C, 1);
        b.FontWeight = System.Windows.FontWeights.SemiBold;
        b.Margin = new Thickness(12, 4, 12, 4);
        return b;
    }

    /// <summary>Τίτλος ενός στοιχείου προσοχής.</summary>
    private static string ItemTitle(WorkAttention a, AttentionItem it) =>
        AttentionText.Title(
            WorkAttention.S,
            a.Reason, it.Kind, it.TableLabel,
            it.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture),
            it.Reason, System.Array.Empty<string>());

    /// <summary>Υπότιτλος στο sheet· null αν δεν αφορά το kind.</summary>
    private static string? ItemSubtitle(AttentionItem it, long nowMs) => it.Kind switch
    {
        AttentionKind.OrderWaiting => AttentionText.WaitingLabel(WorkAttention.S, it.SinceMs, nowMs),
        AttentionKind.ReadyToServe or AttentionKind.ReadyCollapsed => WorkStrings.AttentionReadyCount(it.ReadyCount),
        _ => null
    };

    /// <summary>Checkpoint banner-serve: ίδιο ασφαλές μονοπάτι με το sheet· fail → ανοίγει την παραγγελία.</summary>
    private static async Task BannerServeAsync(WorkAttention a, string orderId, Action<string> open)
    {
        // A true result ends here, while false dismisses the banner before the order is opened.
        if (await a.ServeReadyAsync(orderId)) return;
        a.DismissBanner();
        open(orderId);
    }

    /// <summary>Modal λίστα που ανανεώνεται κάθε δευτερόλεπτο και σε κάθε αλλαγή. Ζει όσο είναι ανοιχτή.</summary>
    public static async Task ShowSheetAsync(FrameworkElement anchor, WorkAttention a, Action<string> open)
    {
        // With no items, no dialog is shown and the timer and subscriptions below are never
        // attached.
        if (a.Items.Count == 0) return;
        // This is declared before Render so the closures can close the dialog, and it is assigned
        // below before the first Render call.
        GarvoraDialog? dialog = null;
        var list = new StackPanel { MinWidth = 460 };
        var tick = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        // Each call clears and rebuilds every row from the current a.Items, and subtitles are
        // computed against a fresh now, so waiting labels advance each second.
        void Render()
        {
            list.Children.Clear();
            var items = a.Items;
            // When the list empties while the sheet is open, the sheet closes itself instead of
            // showing no rows.
            if (items.Count == 0) { dialog?.RequestClose(false); return; }
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            foreach (var it in items)
            {
                var info = Ux.Column(2, Ux.Text(ItemTitle(a, it), "Garvora.Text.Body",
                    wrap: true, noScale: true));
                var sub = ItemSubtitle(it, now);
                if (sub != null) info.Children.Add(Ux.Caption(sub));

                var acts = Ux.Row();
                // Only waiting orders get the Going action, which calls a.Going and leaves the
                // sheet open.
                if (it.Kind == AttentionKind.OrderWaiting)
                {
                    var going = Ux.Button(WorkStrings.AttentionGoing, "attention-going-" + it.OrderId,
                        () => a.Going(it.OrderId), ButtonKind.Primary, passThrough: true);
                    going.MinHeight = Ux.Touch; going.Margin = new Thickness(0, 0, 8, 0);
                    acts.Children.Add(going);
                }
                // Χειροκίνητο σερβίρισμα (το blind SERVED δεν επιτρέπεται — Αρχή ΙΗ).
                if (it.ReadyCount > 0 && it.Kind is AttentionKind.ReadyToServe or AttentionKind.ReadyCollapsed)
                {
                    // The click handler starts ServeThenOpenAsync without awaiting it.
                    var serve = Ux.Button(OrdersStrings.ServeAllReady(it.ReadyCount),
                        "attention-serve-" + it.OrderId,
                        () => _ = ServeThenOpenAsync(it.OrderId), ButtonKind.Primary, passThrough: true);
                    serve.MinHeight = Ux.Touch; serve.Margin = new Thickness(0, 0, 8, 0);
                    acts.Children.Add(serve);
                }
                // Open closes the sheet first and then passes the order id to open.
                var openButton = Ux.Button(WorkStrings.AttentionOpen, "attention-open-" + it.OrderId,
                    () => { dialog?.RequestClose(false); open(it.OrderId); },
                    ButtonKind.Normal, passThrough: true);
                openButton.MinHeight = Ux.Touch;
                acts.Children.Add(openButton);

                var row = Ux.Split(info, acts);
                row.Margin = new Thickness(0, 6, 0, 6);
                list.Children.Add(row);
                list.Children.Add(Ux.Divider());
                async Task ServeThenOpenAsync(string id)
                {
                    // Checkpoint sheet-serve: αποτυχία/refusal → ανοίγει την παραγγελία.
                    if (await a.ServeReadyAsync(id)) return;
                    dialog?.RequestClose(false);
                    open(id);
                }
            }
            if (dialog != null) dialog.Title = $"{WorkStrings.AttentionTitle} · {items.Count}";
        }

        // BeginInvoke queues Render on the anchor's dispatcher, so a Changed raised on another
        // thread still edits the list on the UI thread, where the DispatcherTimer's Tick already
        // runs.
        void OnChanged() => anchor.Dispatcher.BeginInvoke((Action)Render);
        void OnTick(object? _, System.EventArgs __) => Render();

        dialog = new GarvoraDialog
        {
            Title = $"{WorkStrings.AttentionTitle} · {a.Items.Count}",
            Content = Ux.Group("attention-sheet",
                new ScrollViewer { Content = list, MaxHeight = 520,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto }, WorkStrings.AttentionTitle),
            PrimaryText = OrdersStrings.NoticeDismiss,
            ShowSecondary = false
        };
        // Rendering once before subscribing means the list already has its rows when ShowAsync
        // displays the dialog.
        Render();
        a.Changed += OnChanged;
        tick.Tick += OnTick;
        tick.Start();
        try
        {
            // This waits until the dialog closes, either by its dismiss button or by a
            // RequestClose from Render or a row action.
            await GarvoraDialogs.ShowAsync(anchor, dialog);
        }
        finally
        {
            // Stopping the timer and unsubscribing in finally ends the refreshes even if ShowAsync
            // throws, and it drops the handler that a.Changed would otherwise keep on this sheet.
            tick.Stop();
            a.Changed -= OnChanged;
        }
    }

    /// <summary>Dismissible banner· null όταν δεν υπάρχει. live-region.</summary>
    public static UIElement? Banner(WorkAttention a, Action<string> open)
    {
        // Banner is read once, and the handlers below capture this b, so they act on the order
        // shown even if a.Banner changes later.
        var b = a.Banner;
        if (b is null) return null;
        var text = Ux.Text(b.Text, "Garvora.Text.Body",
            foreground: Ux.Rgb(0xFFFFFF, 1), wrap: true, noScale: true);
        text.MaxHeight = 48; // off-table μία σειρά (Αρχή ΙΘ)· εμφανές κείμενο πρώτο στο a11y
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Cursor = Cursors.Hand;
        // Tapping the text dismisses the banner and opens its order, the same as the Open action.
        text.MouseLeftButtonUp += (_, _) => { a.DismissBanner(); open(b.OrderId); };

        var actions = Ux.Row();
        // One primary action is chosen by kind: Going for a waiting order, serve through
        // BannerServeAsync for the ready kinds, and Open for any other kind; the close button
        // follows in every case.
        if (b.Kind == AttentionKind.OrderWaiting)
        {
            actions.Children.Add(Sized(Ux.Button(WorkStrings.AttentionGoing, "attention-banner-going",
                () => a.Going(b.OrderId), ButtonKind.Primary, passThrough: true)));
        }
        else if (b.Kind is AttentionKind.ReadyToServe or AttentionKind.ReadyCollapsed)
        {
            // Checkpoint banner-serve· mismatch → ανοίγει.
            actions.Children.Add(Sized(Ux.Button(WorkStrings.FloorServedAction, "attention-banner-serve",
                () => _ = BannerServeAsync(a, b.OrderId, open), ButtonKind.Primary, passThrough: true)));
        }
        else
        {
            actions.Children.Add(Sized(Ux.Button(WorkStrings.AttentionOpen, "attention-banner-open",
                () => { a.DismissBanner(); open(b.OrderId); }, ButtonKind.Normal, passThrough: true)));
        }
        actions.Children.Add(Sized(Ux.Button("✕", "attention-banner-close", a.DismissBanner, ButtonKind.Normal, passThrough: true)));

        var banner = new Border
        {
            Background = Ux.Rgb(0x1F2937, 1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(16, 6, 8, 6),
            Margin = new Thickness(12, 6, 12, 6),
            Child = Ux.Split(text, actions)
        };
        // The assertive live setting asks assistive technology to announce the banner's content as
        // soon as it appears.
        AutomationProperties.SetLiveSetting(banner, AutomationLiveSetting.Assertive);
        return Ux.Group("attention-banner", banner, b.Text);
    }

    private static Button Sized(Button b)
    {
        // These are shared sizes for the banner buttons: a minimum height of 44 and a left margin
        // of 6 that spaces them from the text and from each other.
        b.MinHeight = 44;
        b.Margin = new Thickness(6, 0, 0, 0);
        return b;
    }
}
