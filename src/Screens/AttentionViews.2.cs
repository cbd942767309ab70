using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Виды Внимания: полоска-сводка вверху экрана (кнопка → лист), баннер под ней
/// и лист пунктов. Каждый вид читает WorkAttention, поэтому состояние у всех
/// видов общее.
/// </summary>
public static class AttentionViews
{
    /// <summary>Полоска-сводка — кнопка со счётчиком пунктов; ничего при нуле.</summary>
    public static UIElement? Bar(WorkAttention a, Action onClick)
    {
        var n = a.Items.Count;
        // Zero items means no bar at all; the caller gets null and must handle it.
        if (n <= 0)
            return null;
        // Кнопка со сводкой: полупрозрачный красный фон, тёмно-красный текст.
        var b = Ux.Button($"🔔 {WorkStrings.AttentionTitle} · {n}",
            "attention-bar", onClick, testNameIsId: true);
        b.MinHeight = 48;
        b.HorizontalAlignment = HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = HorizontalAlignment.Left;
        b.Background = Ux.Rgb(0xDC2626, 0.12);
        b.Foreground = Ux.Rgb(0xB91C1C);
        b.FontWeight = FontWeights.SemiBold;
        b.Margin = new Thickness(12, 4, 12, 4);
        return b;
    }

    /// <summary>Заголовок пункта — AttentionText.Title.</summary>
    private static string ItemTitle(WorkAttention a, Orders.Attention.AttentionItem it)
        => Orders.Attention.AttentionText.Title(WorkAttention.S, a.Reason,
            it.Kind, it.TableLabel, it.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture), it.Reason);

    /// <summary>Подзаголовок пункта — время ожидания для неприбывшего заказа,
    /// счётчик готового для готового.</summary>
    private static string? ItemSubtitle(Orders.Attention.AttentionItem it, long nowMs)
        => it.Kind switch
        {
            Orders.Attention.AttentionKind.Arriving
                => Orders.Attention.AttentionText.WaitingLabel(WorkAttention.S, it.SinceMs, nowMs),
            Orders.Attention.AttentionKind.Ready or Orders.Attention.AttentionKind.PartlyReady
                => WorkStrings.AttentionReadyCount(it.ReadyCount),
            _ => null,
        };

    /// <summary>Лист Внимания — список пунктов; «Идёт» и «Открыть» есть у
    /// каждого пункта. Лист обновляется раз в секунду и при изменении пунктов.</summary>
    public static async Task ShowSheetAsync(FrameworkElement anchor, WorkAttention a,
        Action<string> open)
    {
        // With no items there is nothing to show, so no sheet opens and no timer or subscription
        // is created.
        if (a.Items.Count == 0)
            return;
        GarvoraDialog? dialog = null;
        var list = new StackPanel { MinWidth = 460 };

        // Лист показывает время ожидания: пока он открыт, тик раз в секунду
        // перерисовывает строки.
        var tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        void fill()
        {
            list.Children.Clear();
            // Items are read once per redraw, so the count check, the rows and the title all use
            // the same snapshot.
            var items = a.Items;
            if (items.Count == 0)
            {
                // Пункты ушли, пока лист открыт: лист закрывается.
                dialog?.RequestClose(false);
                return;
            }
            // One timestamp for all rows keeps every waiting label computed from the same moment,
            // e.g. 65 s and 5 s apart stay exactly 60 s apart.
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            foreach (var it in items)
            {
                var text = Ux.Column(2, Ux.Text(ItemTitle(a, it)));
                var sub = ItemSubtitle(it, now);
                if (sub != null)
                    text.Children.Add(Ux.Caption(sub));
                var actions = Ux.Row();
                if (it.Kind == Orders.Attention.AttentionKind.Arriving)
                {
                    var go = Ux.Button(WorkStrings.AttentionGoing, $"attention-going-{it.OrderId}",
                        () => a.Going(it.OrderId), ButtonKind.Primary);
                    go.MinHeight = 48;
                    go.Margin = new Thickness(0, 0, 8, 0);
                    actions.Children.Add(go);
                }
                // The id is copied into a local so the Open click uses this row's order even after
                // the list is rebuilt.
                var id = it.OrderId;
                var open2 = Ux.Button(WorkStrings.AttentionOpen, $"attention-open-{id}",
                    () => { dialog?.RequestClose(false); open(id); }, testNameIsId: true);
                open2.MinHeight = 48;
                actions.Children.Add(open2);
                var row = Ux.Split(text, actions);
                row.Margin = new Thickness(0, 6, 0, 6);
                list.Children.Add(row);
                list.Children.Add(Ux.Divider());
            }
            // The title count follows the current items, e.g. "… · 3" becomes "… · 2" when one
            // item leaves.
            if (dialog != null)
                dialog.Title = $"{WorkStrings.AttentionTitle} · {items.Count}";
        }

        // Changed может прийти на любом потоке: перерисовка только через
        // диспетчер UI.
        void refresh() => anchor.Dispatcher.BeginInvoke(fill);

        dialog = new GarvoraDialog { Title = $"{WorkStrings.AttentionTitle} · {a.Items.Count}" };
        dialog.Content = Ux.Group("attention-sheet", new ScrollViewer
        {
            Content = list,
            MaxHeight = 520,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        }, WorkStrings.AttentionTitle);
        // Одна кнопка подтверждения, без второй: последний пункт уходит — лист
        // закрывается сам.
        dialog.PrimaryText = OrdersStrings.NoticeDismiss;
        dialog.ShowSecondary = false;

        // The list is filled before showing, so the sheet opens with rows; Changed and the tick
        // only redraw afterwards.
        fill();
        a.Changed += refresh;
        tick.Tick += (_, _) => fill();
        tick.Start();
        try
        {
            await GarvoraDialogs.ShowAsync(anchor, dialog);
        }
        finally
        {
            // The timer is stopped before leaving, or it would keep calling fill on a sheet nobody
            // sees.
            tick.Stop();
            // Unsubscribing in finally drops the sheet's handler even when the dialog throws;
            // otherwise later Changed events would keep redrawing a closed list.
            a.Changed -= refresh;
        }
    }

    /// <summary>Баннер вверху экрана на тёмном фоне. Нажатие на текст закрывает
    /// баннер и открывает заказ; кнопки действий стоят отдельно от текста.</summary>
    public static UIElement? Banner(WorkAttention a, Action<string> open)
    {
        // The banner is read once; handlers keep this instance's order id even if a.Banner changes
        // later.
        var b = a.Banner;
        if (b == null)
            return null;
        var text = Ux.Text(b.Text, "Garvora.Text.Body", Ux.Rgb(0xFFFFFF));
        text.MaxHeight = 48;
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Cursor = System.Windows.Input.Cursors.Hand;
        text.MouseLeftButtonUp += (_, _) =>
        {
            // The banner is dismissed before the order opens, matching the Open button, so it does
            // not stay over the opened order.
            a.DismissBanner();
            open(b.OrderId);
        };
        var actions = Ux.Row();
        // Only an arriving order gets Going; other kinds offer Open, and every kind keeps the
        // close button.
        if (b.Kind == Orders.Attention.AttentionKind.Arriving)
            actions.Children.Add(Sized(Ux.Button(WorkStrings.AttentionGoing,
                "attention-banner-going", () => a.Going(b.OrderId), ButtonKind.Primary)));
        else
            actions.Children.Add(Sized(Ux.Button(WorkStrings.AttentionOpen,
                "attention-banner-open", () => { a.DismissBanner(); open(b.OrderId); })));
        actions.Children.Add(Sized(Ux.Button("✕", "attention-banner-close", a.DismissBanner)));
        var banner = new Border
        {
            Background = Ux.Rgb(0x1F2937),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(16, 6, 8, 6),
            Margin = new Thickness(12, 6, 12, 6),
        };
        // Assertive makes screen readers announce the banner as soon as it appears.
        AutomationProperties.SetLiveSetting(banner, AutomationLiveSetting.Assertive);
        banner.Child = Ux.Split(text, actions);
        return Ux.Group("attention-banner", banner, b.Text);
    }

    /// <summary>Кнопка баннера: минимальная высота и отступ слева.</summary>
    private static Button Sized(Button b)
    {
        b.MinHeight = 44;
        b.Margin = new Thickness(6, 0, 0, 0);
        return b;
    }
}
