/*
 * Builds a WPF order list from the session monitor's current order state and rebuilds the whole
 * panel on every Render. Loaded subscribes to the monitor's OrdersChanged and the optional
 * incoming source's Changed, then starts a 30-second timer that re-renders so elapsed times stay
 * current. Unloaded detaches both handlers and stops both timers. Order events are merged into one
 * dispatcher-posted Render. Filter chips call the monitor's setters and never change local state,
 * so each render shows whatever M.Orders holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using WeldeFen.Strings;
using WeldeFen.Ui;
using WeldeFen.Session;
using HA = System.Windows.HorizontalAlignment;
using VA = System.Windows.VerticalAlignment;
using UIElement = System.Windows.UIElement;

namespace WeldeFen.Screens;

public sealed class OrdersListView : UserControl
{
    readonly WorkSession _session;
    /// <summary>
    /// _showMine adds the all/mine chips; _showBrowsing moves browsing sessions into their own
    /// strip and drops stale empty orders from the list.
    /// </summary>
    readonly bool _showMine, _showBrowsing;
    readonly Action<OrderSummary> _onOpen;
    /// <summary>
    /// Without an accept callback the incoming block never appears; a missing reject callback is
    /// replaced by a no-op.
    /// </summary>
    readonly Action<OrderSummary>? _onAccept, _onReject;
    readonly DispatcherTimer _tick;
    readonly DispatcherTimer _incomingTick;
    /// <summary>
    /// One ContentControl is reused across renders, so Render detaches it from its old parent
    /// before adding it again, because a WPF element may have only one parent.
    /// </summary>
    readonly ContentControl _incoming;
    readonly DockPanel _root;
    /// <summary>
    /// True while a Render is already posted, so a burst of OrdersChanged events costs one rebuild.
    /// </summary>
    bool _queued;

    public OrdersListView(WorkSession session, bool showMine, bool showBrowsing,
        Action<OrderSummary> onOpen, Action<OrderSummary>? onAccept = null, Action<OrderSummary>? onReject = null)
    {
        _session = session;
        _showMine = showMine;
        _showBrowsing = showBrowsing;
        _onOpen = onOpen;
        _onAccept = onAccept;
        _onReject = onReject;
        _root = new DockPanel();
        Content = _root;
        _tick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        _tick.Tick += (_, _) => Render();
        _incomingTick = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _incomingTick.Tick += (_, _) => RenderIncoming();
        _incoming = new ContentControl { IsTabStop = false, Focusable = false };
        // Subscribing here and unsubscribing in Unloaded keeps one handler per load, even when the
        // control is loaded more than once.
        Loaded += (_, _) =>
        {
            _session.Monitor.OrdersChanged += OnOrders;
            if (_session.Incoming is { } incoming) incoming.Changed += OnIncoming;
            _tick.Start();
            Render();
        };
        Unloaded += (_, _) =>
        {
            _session.Monitor.OrdersChanged -= OnOrders;
            if (_session.Incoming is { } incoming) incoming.Changed -= OnIncoming;
            _tick.Stop();
            // The incoming timer is not started on load; RenderIncoming starts it once there is a
            // block to show.
            _incomingTick.Stop();
        };
    }

    /// <summary>
    /// Posts to the dispatcher, so the redraw runs later on the UI thread rather than inside the
    /// Changed callback.
    /// </summary>
    void OnIncoming() => Dispatcher.BeginInvoke(RenderIncoming);

    /// <summary>
    /// The one-second timer runs only while a block is shown, so it stops by itself once the
    /// incoming source has nothing to offer or is gone.
    /// </summary>
    void RenderIncoming()
    {
        UIElement? view = null;
        if (_session.Incoming is { } incoming && _onAccept is { } accept)
            view = IncomingViews.Block(incoming, _session.CurrencyOf, Now, _onOpen, accept, _onReject ?? (_ => { }));
        _incoming.Content = view;
        if (view == null) _incomingTick.Stop();
        else if (!_incomingTick.IsEnabled) _incomingTick.Start();
    }

    OrdersMonitorController M => _session.Monitor;

    void OnOrders(OrdersUi _)
    {
        if (_queued) return;
        _queued = true;
        // The flag is cleared before Render runs, so an event raised during the rebuild queues
        // another pass instead of being lost.
        Dispatcher.BeginInvoke(() => { _queued = false; Render(); });
    }

    /// <summary>
    /// Read once per Render and passed down, so every card and filter compares against the same
    /// instant.
    /// </summary>
    static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    void Render()
    {
        var ui = M.Orders;
        long now = Now;
        IReadOnlyList<OrderSummary> visible = ui.VisibleOrders;
        // Browsing sessions honour the location filter but not the status filter. They sort by
        // session start, falling back to the update time, and a missing or unparseable time sorts
        // last through long.MaxValue.
        List<OrderSummary> sessionGroup = _showBrowsing
            ? visible.Where(o => OrderDisplay.IsBrowsingSession(now, o) && (ui.LocationFilter == null || o.LocationId == ui.LocationFilter))
                .OrderBy(o => Ms(o.SessionStart ?? o.UpdatedAt) ?? long.MaxValue).ToList()
            : new List<OrderSummary>();
        List<OrderSummary> regular = _showBrowsing
            ? visible.Where(o => !OrderDisplay.IsBrowsingSession(now, o) && !OrderDisplay.IsStaleEmpty(now, o)).ToList()
            : visible.ToList();
        // Chip counts below come from regular, before either filter. With 3 new and 2 ready orders
        // the chips read "All · 5", "new · 3" and "ready · 2" whatever location is selected.
        var orders = regular.Where(o =>
            (ui.LocationFilter == null || o.LocationId == ui.LocationFilter) &&
            (ui.StatusFilter == null || OrderStatuses.Normalize(Blank(o.Status)) == ui.StatusFilter)).ToList();

        _root.Children.Clear();

        var controls = new StackPanel { Margin = new Thickness(12, 8, 12, 0) };
        if (_showMine) controls.Children.Add(Ux.Wrap(
            Ux.Chip(OrdersStrings.FilterAll, !ui.MineOnly, "orders-all", () => M.SetMineOnly(false)),
            Ux.Chip(OrdersStrings.Mine, ui.MineOnly, "orders-mine", () => M.SetMineOnly(true))));
        // Location chips appear only when there is more than one location to choose from.
        if (ui.Locations.Count > 1)
        {
            var c = Ux.Wrap(Ux.Chip(OrdersStrings.AllLocations, ui.LocationFilter == null, "orders-location-all", () => M.SetLocationFilter(null)));
            foreach (LocationInfo l in ui.Locations)
                c.Children.Add(Ux.Chip(l.DisplayName, ui.LocationFilter == l.Id, "orders-location-" + l.Id,
                    () => M.SetLocationFilter(l.Id)));
            controls.Children.Add(c);
        }
        Dictionary<string, int> counts = regular
            .GroupBy(o => OrderStatuses.Normalize(Blank(o.Status)))
            .ToDictionary(g => g.Key, g => g.Count());
        // Chips follow the order in OrderStatuses.FilterOrder. A status absent from that list gets
        // no chip but still counts toward the All total.
        List<string> present = OrderStatuses.FilterOrder.Where(s => counts.GetValueOrDefault(s) > 0).ToList();
        // An active filter keeps the row visible even when only one status, or none, remains, so
        // the user can still clear it.
        if (present.Count > 1 || ui.StatusFilter != null)
        {
            var c = Ux.Wrap(Ux.Chip($"{OrdersStrings.FilterAll} · {regular.Count}", ui.StatusFilter == null, null, () => M.SetStatusFilter(null)));
            foreach (string s in present)
                c.Children.Add(Ux.Chip($"{OrderDisplay.StatusLabel(M.Strings, s, null)} · {counts[s]}", ui.StatusFilter == s, null, () => M.SetStatusFilter(s)));
            controls.Children.Add(c);
        }
        // The strip is hidden while loading or after an error.
        if (sessionGroup.Count > 0 && !ui.Loading && ui.Error == null)
            controls.Children.Add(BrowsingStrip(sessionGroup, now));
        (_incoming.Parent as Panel)?.Children.Remove(_incoming);
        controls.Children.Add(_incoming);
        RenderIncoming();
        // When a refresh fails but earlier orders exist, a banner with a retry is shown and the
        // old list stays below it. With no orders, the ErrorBox below replaces the list.
        if (ui.Error != null && !ui.Loading && ui.Orders.Count > 0)
            controls.Children.Add(new StateBanner { Kind = StateBannerKind.Offline, Text = RefreshFailedText(ui.Error, " — "),
                Command = new RelayCommand(() => M.RefreshAsync(), null) }.TestId("orders-refresh-failed-banner"));
        DockPanel.SetDock(controls, Dock.Top);
        _root.Children.Add(controls);

        UIElement body;
        // Loading wins over error, error without orders wins over empty, and an empty state also
        // appears when filters exclude every order.
        if (ui.Loading) body = new LoadingBox();
        else if (ui.Error != null && ui.Orders.Count == 0)
            body = new ErrorBox { Message = RefreshFailedText(ui.Error, "\n"), RetryCommand = new RelayCommand(() => M.RefreshAsync(), null) }
                .TestId("orders-refresh-failed");
        else if (orders.Count == 0) body = new EmptyState { Concept = "orders", Title = OrdersStrings.NoOrders };
        else
        {
            var stack = new StackPanel { Margin = new Thickness(12) };
            foreach (OrderSummary o in orders) stack.Children.Add(OrderCard(ui, o, now));
            body = new ScrollViewer { Content = stack, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }.TestId("orders-list");
        }
        _root.Children.Add(body);
    }

    /// <summary>
    /// Sessions with a QR code each get a button that opens them; the rest are merged into one
    /// pill. With 5 sessions and 3 codes there are 3 buttons, a "+2" pill and a header count of 5.
    /// </summary>
    UIElement BrowsingStrip(IReadOnlyList<OrderSummary> sessions, long now)
    {
        List<OrderSummary> named = sessions.Where(o => !string.IsNullOrWhiteSpace(o.QrCode)).ToList();
        int unnamed = sessions.Count - named.Count;
        var chips = new WrapPanel();
        foreach (OrderSummary o in named)
        {
            var b = Ux.Button($"{o.QrCodeName ?? o.QrCode} · {OrderDisplay.FormatElapsed(now, o.SessionStart ?? o.UpdatedAt)}",
                "browsing-session-" + o.OrderId, () => _onOpen(o), ButtonKind.Normal, true);
            b.Margin = new Thickness(0, 0, 6, 6);
            b.MinHeight = 36;
            chips.Children.Add(b);
        }
        if (unnamed > 0) chips.Children.Add(Ux.Pill($"+{unnamed} {OrdersStrings.BrowsingNoTable}",
            0xFF10B981u, "browsing-sessions-no-table"));
        var strip = new Border
        {
            Background = Ux.Argb(0xFF10B981u, 0.08), CornerRadius = new System.Windows.CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(0, 4, 0, 4),
            Child = Ux.Column(6, Ux.Text($"{OrdersStrings.BrowsingNow} · {sessions.Count}", "Garvora.Text.Caption", Ux.Argb(0xFF10B981u, 1), true, true), chips)
        };
        return Ux.Group("browsing-sessions-strip", strip, OrdersStrings.BrowsingNow);
    }

    UIElement OrderCard(OrdersUi ui, OrderSummary o, long now)
    {
        string status = Blank(o.Status);
        uint color = OrderDisplay.StatusColor(status);
        bool ackOrder = ui.HighlightedOrders.Contains(o.OrderId);
        bool ackCall = ui.AcknowledgedWaiterCalls.Contains(o.OrderId);
        LocationInfo? location = ui.Locations.FirstOrDefault(l => l.Id == o.LocationId);
        // Falls back to a fixed currency when the order's location is not in the list or has no
        // currency.
        string currency = location?.Currency ?? "GEL";
        // && binds tighter than ||. The bell shows for a valid call not yet acknowledged, or for
        // an acknowledged call that is still active.
        bool showBell = OrderDisplay.IsWaiterCallValid(now, o) && !ackCall || ackCall && o.WaiterCallActive;

        var header = new DockPanel();
        var pill = Ux.Pill(OrderDisplay.StatusLabel(M.Strings, status, o.OrderType), color, null);
        DockPanel.SetDock(pill, Dock.Right);
        header.Children.Add(pill);
        var headerLeft = Ux.Row(new UIElement[] { Ux.Text($"{OrdersStrings.OrderNumber}{o.OrderNumber}", "Garvora.Text.Title", null, true, false) });
        if (!string.IsNullOrWhiteSpace(o.QrCodeName)) headerLeft.Children.Add(Ux.Muted("  " + o.QrCodeName));
        if (showBell) headerLeft.Children.Add(WaiterBell(o, ackCall));
        header.Children.Add(headerLeft);

        var left = Ux.Column(4, header);
        if (!string.IsNullOrWhiteSpace(location?.DisplayName)) left.Children.Add(Ux.Caption(location.DisplayName));
        // The hold badge appears only when Wait returns a value: red when overdue, amber
        // otherwise.
        CourseHoldWait? holdWait = CourseHold.Wait(o, now, 30);
        if (holdWait != null)
        {
            var hold = Ux.Pill(OrdersStrings.CourseWaitBadge(holdWait.Course, holdWait.Minutes),
                holdWait.Overdue ? 0xFFDC2626u : 0xFFB45309u, "order-hold-" + o.OrderId);
            hold.HorizontalAlignment = HA.Left;
            left.Children.Add(hold);
        }
        left.Children.Add(Ux.Divider());
        // Per-item previews need item IDs; without them only the item count is shown.
        if (o.ItemIds.Count > 0)
            foreach (ItemIdRef item in o.ItemIds)
                left.Children.Add(ItemPreview(item, ui.MenuNames.Items));
        else left.Children.Add(Ux.Caption($"{o.ItemsCount} {OrdersStrings.ItemsCount}"));

        var total = Ux.Column(0, Ux.Text(OrderDisplay.FormatPrice(o.TotalAmount, currency), "Garvora.Text.Title", null, true, true));
        if (o.UnconfirmedAmount > 0)
            total.Children.Add(Ux.Text("+" + OrderDisplay.FormatPrice(o.UnconfirmedAmount, currency) + " " + OrdersStrings.Unconfirmed,
                "Garvora.Text.Caption", Ux.Rgb(0xDC2626u, 1), false, true));
        string elapsed = OrderDisplay.FormatElapsed(now, o.SessionStart ?? o.UpdatedAt);
        // The second time appears only when UpdatedAt differs from SessionStart. When SessionStart
        // is null the fallback makes u equal to itself, so nothing extra is shown.
        string? updated = o.UpdatedAt is { } u && u != (o.SessionStart ?? u) ? OrderDisplay.FormatElapsed(now, u) : null;
        var time = Ux.Row(Ux.Caption(elapsed));
        if (updated != null) time.Children.Add(Ux.Text(" / " + updated, "Garvora.Text.Caption", Ux.Rgb(0xF97316u, 1), false, true));
        time.VerticalAlignment = VA.Bottom;

        left.Children.Add(Ux.Split(total, time));
        string id = "order-card-" + o.OrderId;
        // Highlighted orders pass no border colour and a thickness of 2 to CardButton; other
        // orders pass a half-opacity status-coloured border of 1.
        return WithMargin(Ux.CardButton(left, id, $"{OrdersStrings.OrderNumber}{o.OrderNumber}",
            () => _onOpen(o), ackOrder ? null : Ux.Argb(color, 0.5), Ux.Argb(color, 0.08), ackOrder ? 2 : 1));
    }

    UIElement WaiterBell(OrderSummary o, bool acknowledged)
    {
        Button b = Ux.Button("🔔", null, () => M.DismissWaiterAsync(o), ButtonKind.Normal, !acknowledged);
        b.MinHeight = 32;
        b.Padding = new Thickness(6, 0, 6, 0);
        b.Margin = new Thickness(8, 0, 0, 0);
        // The bell is green once acknowledged and red otherwise, and the acknowledged state is
        // passed as the inverse of Ux.Button's last argument.
        b.Foreground = Ux.Rgb(acknowledged ? 0x22C55Eu : 0xEF4444u, 1);
        b.ToolTip = acknowledged ? OrdersStrings.WaiterAcknowledged : OrdersStrings.DismissWaiter;
        return b;
    }

    /// <summary>
    /// Draws a status-tinted bar behind the item line, sized by two star columns. "preparing" gives
    /// 0.55 and 0.4501 stars, so the bar fills about 55% of the width. An unknown status gives 0,
    /// so no columns and no bar.
    /// </summary>
    static UIElement ItemPreview(ItemIdRef item, IReadOnlyDictionary<string, string> names)
    {
        // A null item status counts as "new", which gets no bar.
        string st = item.S ?? "new";
        double progress = st switch { "accepted" => 0.25, "preparing" => 0.55, "ready" => 0.75,
            "rejected" or "cancelled" or "served" or "paid" => 1.0, _ => 0.0 };
        uint fill = st switch
        {
            "rejected" or "cancelled" => 0xFFEF4444u, "served" or "paid" => 0xFF22C55Eu,
            "ready" => 0xFFEAB308u, "preparing" => 0xFFF59E0Bu, _ => 0xFF3B82F6u
        };
        var grid = new Grid();
        if (progress > 0)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(progress, GridUnitType.Star) });
            // The small addition keeps the second column above zero when progress is 1.0.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - progress + 0.0001, GridUnitType.Star) });
            var bar = new Border { Background = Ux.Argb(fill, 0.25), CornerRadius = new System.Windows.CornerRadius(3) };
            grid.Children.Add(bar);
        }
        var row = Ux.Row(Ux.Caption(QtyFormat.FormatLineQtySuffixed(item.Qty, false) + " "),
            Ux.Caption(names.TryGetValue(item.Id, out string? n) ? n : item.Id));
        // The text spans both columns so it lies over the bar, not beside it.
        Grid.SetColumnSpan(row, 2);
        grid.Children.Add(row);
        return grid;
    }

    static UIElement WithMargin(FrameworkElement e)
    {
        e.Margin = new Thickness(0, 0, 0, 8);
        return e;
    }

    /// <summary>
    /// Treats a null or blank order status as "new" for labels, colours, counts and filtering.
    /// </summary>
    static string Blank(string? s) => string.IsNullOrWhiteSpace(s) ? "new" : s;

    /// <summary>
    /// Parses with the invariant culture and treats times without an offset as UTC; null or
    /// unparseable text gives null.
    /// </summary>
    static long? Ms(string? iso) =>
        DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out var d)
            ? d.ToUnixTimeMilliseconds()
            : null;

    /// <summary>
    /// Appends the reason only when it is non-blank and differs from the generic text, so the
    /// message is never repeated. The banner joins with " — " and the ErrorBox with a line break.
    /// </summary>
    static string RefreshFailedText(string? why, string sep) =>
        !string.IsNullOrWhiteSpace(why) && why != OrdersStrings.RefreshFailed
            ? OrdersStrings.RefreshFailed + sep + why
            : OrdersStrings.RefreshFailed;
}
