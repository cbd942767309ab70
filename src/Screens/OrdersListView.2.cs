using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using Brush = System.Windows.Media.Brush;

namespace WeldeFen.Screens;

/// <summary>
/// Orders list with the Mine/All chips, the per-location and per-status filter chips and the
/// browsing-sessions strip. Runs off the shared <see cref="WorkSession"/> monitor and refreshes on every order change.
/// </summary>
public sealed class OrdersListView : UserControl
{
    private readonly WorkSession _session;
    private readonly DockPanel _root = new();
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(30) };
    private readonly bool _showMine;
    /// Own orders with an open guest browsing session (the phone "Browse" flow).
    private readonly bool _showBrowsing;
    /// Opens a tapped order or live browsing session.
    private readonly Action<OrderSummary> _onOpen;
    /// Coalesces rebuilds to one per dispatcher turn (the monitor fires on every order event).
    private bool _queued;

    public OrdersListView(WorkSession session, bool showMine, bool showBrowsing, Action<OrderSummary> onOpen)
    {
        _session = session;
        _showMine = showMine;
        _showBrowsing = showBrowsing;
        _onOpen = onOpen;
        Content = _root;
        // The 30-second tick re-renders with a fresh clock so elapsed times, bells and course-wait
        // badges age even when no order event arrives.
        _tick.Tick += (_, _) => Render();
        Loaded += (_, _) =>
        {
            // Subscribing on Loaded and unsubscribing on Unloaded keeps the shared monitor from
            // holding a detached view alive; a view loaded again subscribes again.
            _session.Monitor.OrdersChanged += OnOrders;
            _tick.Start();
            Render();
        };
        Unloaded += (_, _) =>
        {
            _session.Monitor.OrdersChanged -= OnOrders;
            _tick.Stop();
        };
    }

    private OrdersMonitorController M => _session.Monitor;

    private void OnOrders(OrdersUi _)
    {
        // Further events before the queued render runs are dropped; that render reads the latest
        // monitor state, so nothing is lost.
        if (_queued) return;
        _queued = true;
        // The flag is cleared before rendering so an event raised during the render queues one
        // more pass.
        Dispatcher.BeginInvoke(new Action(() => { _queued = false; Render(); }));
    }

    private static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    private void Render()
    {
        OrdersUi ui = M.Orders;
        long now = Now;
        IReadOnlyList<OrderSummary> visible = ui.VisibleOrders;
        // Browsing sessions ignore the status filter and are only narrowed by location; ones with
        // no parseable start or update time sort last.
        var browsing = _showBrowsing
            ? visible
                .Where(o => OrderDisplay.IsBrowsingSession(now, o) && (ui.LocationFilter == null || o.LocationId == ui.LocationFilter))
                .OrderBy(o => Ms(o.SessionStart ?? o.UpdatedAt) ?? long.MaxValue)
                .ToList()
            : new List<OrderSummary>();
        // The status counts and the "All" total come from this pool, before the location and
        // status filters, so the chip numbers are the same whichever chip is selected.
        var pool = _showBrowsing
            ? visible.Where(o => !OrderDisplay.IsBrowsingSession(now, o) && !OrderDisplay.IsStaleEmpty(now, o)).ToList()
            : visible.ToList();
        var orders = pool
            .Where(o =>
                (ui.LocationFilter == null || o.LocationId == ui.LocationFilter) &&
                (ui.StatusFilter == null || OrderStatuses.Normalize(Blank(o.Status)) == ui.StatusFilter))
            .ToList();

        // Each render rebuilds the whole view from scratch, so no element state carries over
        // between renders.
        _root.Children.Clear();
        var top = new StackPanel { Margin = new Thickness(12, 8, 12, 0) };
        if (_showMine)
        {
            top.Children.Add(Ux.Wrap(
                Ux.Chip(OrdersStrings.FilterAll, !ui.MineOnly, "orders-all", () => M.SetMineOnly(false)),
                Ux.Chip(OrdersStrings.Mine, ui.MineOnly, "orders-mine", () => M.SetMineOnly(true))));
        }
        // With one location or none, a location row would only offer a single choice, so it is
        // hidden.
        if (ui.Locations.Count > 1)
        {
            var row = Ux.Wrap(Ux.Chip(OrdersStrings.AllLocations, ui.LocationFilter == null, null,
                () => M.SetLocationFilter(null)));
            foreach (LocationInfo l in ui.Locations)
                row.Children.Add(Ux.Chip(l.DisplayName, ui.LocationFilter == l.Id, null, () => M.SetLocationFilter(l.Id)));
            top.Children.Add(row);
        }
        var counts = pool.GroupBy(o => OrderStatuses.Normalize(Blank(o.Status))).ToDictionary(g => g.Key, g => g.Count());
        var present = OrderStatuses.FilterOrder.Where(counts.ContainsKey).ToList();
        // The status row shows only when there is more than one status to pick from, but stays
        // while a filter is set so it can always be cleared.
        if (present.Count > 1 || ui.StatusFilter != null)
        {
            var row = Ux.Wrap(Ux.Chip($"{OrdersStrings.FilterAll} · {pool.Count}", ui.StatusFilter == null, null, () => M.SetStatusFilter(null)));
            foreach (string s in present)
                row.Children.Add(Ux.Chip($"{OrderDisplay.StatusLabel(M.Strings, s)} · {counts[s]}", ui.StatusFilter == s, null, () => M.SetStatusFilter(s)));
            top.Children.Add(row);
        }
        // The strip is hidden while loading or on error so stale sessions are not shown as live.
        if (browsing.Count > 0 && !ui.Loading && ui.Error == null) top.Children.Add(BrowsingStrip(browsing, now));
        // A failed refresh with orders already loaded keeps the list and shows a banner; with no
        // orders the centre error box below takes its place.
        if (ui.Error != null && !ui.Loading && ui.Orders.Count > 0)
            top.Children.Add(new StateBanner { Kind = StateBannerKind.Error,
                Text = OrdersStrings.RefreshFailed + " — " + ui.Error,
                Command = new RelayCommand(() => M.RefreshAsync())
            }.TestId("orders-refresh-failed-banner"));
        DockPanel.SetDock(top, Dock.Top);
        _root.Children.Add(top);

        UIElement center;
        if (ui.Loading) center = new LoadingBox();
        else if (ui.Error != null && ui.Orders.Count == 0)
            center = new ErrorBox { Message = OrdersStrings.RefreshFailed + "\n" + ui.Error,
                RetryCommand = new RelayCommand(() => M.RefreshAsync()) }.TestId("orders-refresh-failed");
        else if (orders.Count == 0)
            center = new EmptyState { Concept = "orders", Title = OrdersStrings.NoOrders };
        else
        {
            var list = new StackPanel { Margin = new Thickness(12) };
            foreach (OrderSummary o in orders) list.Children.Add(OrderCard(ui, o, now));
            center = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }.TestId("orders-list");
        }
        _root.Children.Add(center);
    }

    /// Live browsing sessions — the phone "Browse" flow. Sessions with a table get a button each;
    /// the rest are counted in one pill.
    private UIElement BrowsingStrip(IReadOnlyList<OrderSummary> sessions, long now)
    {
        // A session without a table code cannot be shown by name, so these are only counted in the
        // pill.
        var withCode = sessions.Where(o => !string.IsNullOrWhiteSpace(o.QrCode)).ToList();
        int activity = sessions.Count - withCode.Count;
        var chips = new WrapPanel();
        foreach (OrderSummary o in withCode)
        {
            var button = Ux.Button(
                (o.QrCodeName ?? o.QrCode!) + " · " + OrderDisplay.FormatElapsed(now, o.SessionStart ?? o.UpdatedAt),
                "browsing-session-" + o.OrderId, () => _onOpen(o), ButtonKind.Normal, true);
            button.Margin = new Thickness(0, 0, 6, 6);
            button.MinHeight = 36;
            chips.Children.Add(button);
        }
        if (activity > 0)
            chips.Children.Add(Ux.Pill($"+{activity} {OrdersStrings.BrowsingNoTable}", 0xFF10B981u, "browsing-sessions-no-table"));
        return Ux.Group("browsing-sessions-strip", new Border
        {
            Background = Ux.Argb(0xFF10B981u, 0.08),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 4, 0, 4),
            Child = Ux.Column(6,
                Ux.Text($"{OrdersStrings.BrowsingNow} · {sessions.Count}", "Garvora.Text.Caption", Ux.Argb(0xFF10B981u), bold: true),
                chips)
        }, OrdersStrings.BrowsingNow);
    }

    private UIElement OrderCard(OrdersUi ui, OrderSummary o, long now)
    {
        string status = Blank(o.Status);
        uint statusColor = OrderDisplay.StatusColor(status);
        bool highlighted = ui.HighlightedOrders.Contains(o.OrderId);
        bool acknowledged = ui.AcknowledgedWaiterCalls.Contains(o.OrderId);
        LocationInfo? loc = ui.Locations.FirstOrDefault(l => l.Id == o.LocationId);
        // Falls back to GEL when the order's location is not in the loaded list.
        string currency = loc?.Currency ?? "GEL";
        // && binds tighter than ||: a bell shows while the call is valid and unacknowledged, or
        // once acknowledged for as long as the call is still active.
        bool activeBell = OrderDisplay.IsWaiterCallValid(now, o) && !acknowledged || acknowledged && o.WaiterCallActive;

        var header = new DockPanel();
        var pill = Ux.Pill(OrderDisplay.StatusLabel(M.Strings, status, o.OrderType), statusColor);
        DockPanel.SetDock(pill, Dock.Right);
        header.Children.Add(pill);
        var title = Ux.Row(Ux.Text($"{OrdersStrings.OrderNumber}{o.OrderNumber}", "Garvora.Text.Title", null, true, false));
        if (!string.IsNullOrWhiteSpace(o.QrCodeName)) title.Children.Add(Ux.Muted("  " + o.QrCodeName));
        if (activeBell) title.Children.Add(WaiterBell(o, acknowledged));
        header.Children.Add(title);

        var card = Ux.Column(4, header);
        // loc is non-null here because a null loc gives a null DisplayName, which fails the check.
        if (!string.IsNullOrWhiteSpace(loc?.DisplayName)) card.Children.Add(Ux.Caption(loc!.DisplayName));
        // How long the order has waited in its course: amber while waiting, red once overdue.
        if (CourseHold.Wait(o, now, 30) is { } hold)
        {
            var badge = Ux.Pill(OrdersStrings.CourseWaitBadge(hold.Course, hold.Minutes), hold.Overdue ? 0xFFDC2626u : 0xFFB45309u, "order-hold-" + o.OrderId);
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            card.Children.Add(badge);
        }
        card.Children.Add(Ux.Divider());
        // Orders without per-item refs fall back to a plain item count.
        if (o.ItemIds.Count > 0)
            foreach (ItemIdRef id in o.ItemIds) card.Children.Add(ItemPreview(id, ui.MenuNames.Items));
        else card.Children.Add(Ux.Caption($"{o.ItemsCount} {OrdersStrings.ItemsCount}"));

        var left = Ux.Column(0, Ux.Text(OrderDisplay.FormatPrice(o.TotalAmount, currency), "Garvora.Text.Title", bold: true));
        if (o.UnconfirmedAmount > 0)
            left.Children.Add(Ux.Text("+" + OrderDisplay.FormatPrice(o.UnconfirmedAmount, currency) + " " + OrdersStrings.Unconfirmed,
                "Garvora.Text.Caption", Ux.Rgb(0xDC2626)));
        string elapsed = OrderDisplay.FormatElapsed(now, o.SessionStart ?? o.UpdatedAt);
        // The second time shows only when the last update differs from the session start; null
        // means no " / updated" suffix.
        string updated = o.UpdatedAt is { } u && u != (o.SessionStart ?? u) ? OrderDisplay.FormatElapsed(now, u) : null!;
        var right = Ux.Row(Ux.Caption(elapsed));
        if (updated != null) right.Children.Add(Ux.Text(" / " + updated, "Garvora.Text.Caption", Ux.Rgb(0xF97316)));
        right.VerticalAlignment = VerticalAlignment.Center;
        card.Children.Add(Ux.Split(left, right));

        // A highlighted order gets a 2-pixel border with the default border colour instead of the
        // translucent status colour.
        return WithMargin(Ux.CardButton(card, "order-card-" + o.OrderId, $"{OrdersStrings.OrderNumber}{o.OrderNumber}", () => _onOpen(o),
            highlighted ? null : Ux.Argb(statusColor, 0.5), Ux.Argb(statusColor, 0.08), highlighted ? 2 : 1));
    }

    private UIElement WaiterBell(OrderSummary o, bool acknowledged)
    {
        // The bell stays clickable only until the call is acknowledged; after that it is a green,
        // disabled marker.
        var button = Ux.Button("🔔", null, () => M.DismissWaiterAsync(o), ButtonKind.Normal, !acknowledged);
        button.MinHeight = 32;
        button.Padding = new Thickness(6, 0, 6, 0);
        button.Margin = new Thickness(8, 0, 0, 0);
        button.Foreground = Ux.Rgb(acknowledged ? 0x22C55Eu : 0xEF4444u);
        button.ToolTip = acknowledged ? OrdersStrings.WaiterAcknowledged : OrdersStrings.DismissWaiter;
        return button;
    }

    private static UIElement ItemPreview(ItemIdRef item, IReadOnlyDictionary<string, string> names)
    {
        // A missing item state counts as "new", which has no progress bar and the blue colour.
        string state = item.S ?? "new";
        double progress = state switch
        {
            "accepted" => 0.25,
            "preparing" => 0.55,
            "ready" => 0.75,
            "rejected" or "cancelled" or "served" or "paid" => 1.0,
            _ => 0,
        };
        uint color = state switch
        {
            "rejected" or "cancelled" => 0xFFEF4444u,
            "served" or "paid" => 0xFF22C55Eu,
            "ready" => 0xFFEAB308u,
            "preparing" => 0xFFF59E0Bu,
            _ => 0xFF3B82F6u,
        };
        var stack = new Grid();
        // At zero progress no columns are added, so the row sits in a single auto column.
        if (progress > 0)
        {
            stack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(progress, GridUnitType.Star) });
            // The tiny addend keeps the second star column above zero width when progress is 1.0,
            // so the bar still fills the first column; at 0.75 the columns split 0.75 : 0.2501.
            stack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - progress + 0.0001, GridUnitType.Star) });
            stack.Children.Add(new Border { Background = Ux.Argb(color, 0.25), CornerRadius = new CornerRadius(3) });
        }
        var row = Ux.Row(Ux.Caption($"{QtyFormat.FormatLineQtySuffixed(item.Qty, false)} "),
            Ux.Caption(names.TryGetValue(item.Id, out string? name) ? name : item.Id));
        // The text spans both columns so it sits over the whole bar, not just the filled part.
        Grid.SetColumnSpan(row, 2);
        stack.Children.Add(row);
        return stack;
    }

    private static UIElement WithMargin(FrameworkElement e)
    {
        e.Margin = new Thickness(0, 0, 0, 8);
        return e;
    }

    private static string Blank(string? s) => string.IsNullOrWhiteSpace(s) ? "new" : s;

    private static long? Ms(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset t) ? t.ToUnixTimeMilliseconds() : null;
}
