/*
 * Draws the waiter's floor plan and keeps it current while the control is on screen. Loaded
 * attaches handlers for table, order, presence and hall changes, starts the clock timer and
 * renders; Unloaded detaches the same handlers and stops the timer. Every change notification goes
 * through OnChanged, which folds a burst into a single queued Render on the dispatcher. Render
 * rebuilds the whole tree each time: filter chips first, then a loading box, an error with retry,
 * an empty state or a grid of tiles. Tile builds one table card from the table, the order monitor,
 * reservations and LAN presence, and applies the border and background rules.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

// Floor plan: one tile per table with status, running total and badges.
// Tapping a tile opens that table. This is a view over WorkSession's
// TablesState; it re-renders on TablesChanged and runs its own tick for the
// wait clocks.
/// <summary>Waiter's hall floor plan.</summary>
public sealed class TablesView : UserControl
{
    /// <summary>
    /// CallRed marks waiter calls, the bill shortcut and overdue holds; ReadyAmber marks ready
    /// counts and holds that are not overdue.
    /// </summary>
    private const uint CallRed = 0xFFDC2626u;
    private const uint ReadyAmber = 0xFFB45309u;

    private readonly WorkSession _session;
    private readonly Action<TableView> _onTap;
    /// <summary>
    /// When this is null, tiles never show the bill shortcut for a "bill" call.
    /// </summary>
    private readonly Action<OrderSummary>? _onCallBill;
    // Coalesces order/presence updates so we re-render at most once per notification burst.
    private bool _queued;
    /// <summary>
    /// Starts at 30 s, but Render resets the interval on each pass.
    /// </summary>
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(30) };
    private readonly DockPanel _root = new();

    public TablesView(
        WorkSession session,
        Action<TableView> onTap,
        Action<OrderSummary>? onCallBill = null)
    {
        _session = session;
        _onTap = onTap;
        _onCallBill = onCallBill;
        Content = _root;

        // Re-render the wait clocks on every tick.
        _tick.Tick += (_, _) => Render();
        // Subscriptions live only between Loaded and Unloaded, so a view that has left the tree
        // gets no session events and no ticks.
        Loaded += (_, _) =>
        {
            _session.TablesChanged += OnChanged;
            _session.Monitor.OrdersChanged += OnOrders;
            _session.Lan.PresenceChanged += OnLanUpdated;
            _session.Lan.HallChanged += OnLanUpdated;
            _tick.Start();
            Render();
            // The task is discarded so Loaded does not wait for the reservation refresh.
            _ = _session.RefreshTableReservationsAsync(false);
        };
        Unloaded += (_, _) =>
        {
            _session.TablesChanged -= OnChanged;
            _session.Monitor.OrdersChanged -= OnOrders;
            _session.Lan.PresenceChanged -= OnLanUpdated;
            _session.Lan.HallChanged -= OnLanUpdated;
            _tick.Stop();
        };
    }

    /// <summary>
    /// The OrdersUi payload is ignored; Render reads current state from the session directly.
    /// </summary>
    private void OnOrders(Garvora.Orders.State.OrdersUi _) => OnChanged(_session.Tables);

    // Presence or hall breaks changed — re-draw the meta lines.
    private void OnLanUpdated() => OnChanged(_session.Tables);

    private void OnChanged(TablesState _)
    {
        // While a render is pending, later notifications are dropped, because the pending Render
        // will read the newest state anyway.
        if (_queued)
        {
            return;
        }

        _queued = true;
        // Three events in one burst queue one dispatcher callback and one Render. The flag is
        // cleared before rendering, so an event raised during Render queues another pass.
        Dispatcher.BeginInvoke(() =>
        {
            _queued = false;
            Render();
        });
    }

    private void Render()
    {
        var state = _session.Tables;
        var orders = _session.Monitor.Orders;
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var visible = state.Visible;

        // A free floor ticks every 30 s; a table with a waiter call gets a
        // second-level clock.
        _tick.Interval = TimeSpan.FromSeconds(visible.Any(t => t.CallOrder is not null) ? 1 : 30);

        // The previous tree is thrown away on each render, including every timer tick.
        _root.Children.Clear();

        var header = new StackPanel { Margin = new Thickness(12, 8, 12, 0) };
        header.Children.Add(Ux.Wrap(
            Ux.Chip(WorkStrings.AllTables, !state.MineOnly, "tables-all", () => _session.SetTablesMineOnly(false)),
            Ux.Chip(WorkStrings.MyTables, state.MineOnly, "tables-mine", () => _session.SetTablesMineOnly(true))));

        // Location filter only appears when there are several locations.
        if (orders.Locations.Count > 1)
        {
            // A null LocationFilter means all locations, so the "all" chip is selected only then.
            var locations = Ux.Wrap(Ux.Chip(WorkStrings.AllLocations, orders.LocationFilter is null, "orders-location-all",
                () => _session.Monitor.SetLocationFilter(null)));
            foreach (var location in orders.Locations)
            {
                locations.Children.Add(Ux.Chip(location.DisplayName, orders.LocationFilter == location.Id,
                    "orders-location-" + location.Id, () => _session.Monitor.SetLocationFilter(location.Id)));
            }

            header.Children.Add(locations);
        }

        DockPanel.SetDock(header, Dock.Top);
        _root.Children.Add(header);

        UIElement body;
        // Loading takes precedence. An error replaces the floor only when no table is visible, so
        // a failed reload keeps showing tables that are already there.
        switch (state)
        {
            case { Loading: true }:
                body = new LoadingBox();
                break;
            case { Error: { } error } when visible.Count == 0:
                // A failed load offers a retry instead of an empty floor.
                var retry = Ux.Button(WorkStrings.Retry, "tables-retry",
                    () => _ = _session.ReloadTablesAsync(), ButtonKind.Primary, allowWrap: true);
                retry.HorizontalAlignment = HorizontalAlignment.Center;
                var failed = Ux.Column(8,
                    Ux.Title(WorkStrings.FloorTablesLoadFailed),
                    Ux.Muted(error),
                    retry);
                failed.HorizontalAlignment = HorizontalAlignment.Center;
                failed.VerticalAlignment = VerticalAlignment.Center;
                body = failed;
                break;
            default:
                // Reached with no error, or with an error while tables are visible; an empty list
                // shows the empty state.
                if (visible.Count == 0)
                {
                    body = new EmptyState { Concept = "tables", Title = WorkStrings.NoTables };
                    break;
                }

                var wrap = new WrapPanel { Margin = new Thickness(10) };
                foreach (var table in visible)
                {
                    wrap.Children.Add(Tile(table, orders, now));
                }

                body = new ScrollViewer { Content = wrap, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }.TestId("tables-grid");
                break;
        }

        _root.Children.Add(body);
    }

    /// <summary>
    /// Builds one table card, with rows added top to bottom in the order below.
    /// </summary>
    private UIElement Tile(TableView t, Garvora.Orders.State.OrdersUi orders, long now)
    {
        var currency = _session.CurrencyOf(t.LocationId);
        var status = t.Status;
        // A table without a status is treated as free and gets a neutral grey.
        var statusColor = status is null ? 0xFF9CA3AFu : OrderDisplay.StatusColor(status);

        var stack = new DockPanel();
        // The order-count chip appears only for two or more orders; those are the tables whose tap
        // can lead to the multi-order chooser.
        if (t.Orders.Count > 1)
        {
            // The multi-order stack chip.
            var stackChip = Ux.Pill(WorkStrings.FloorTableOrdersCount(t.Orders.Count), 0xFF374151u,
                "table-orders-count-" + t.CodeId);
            DockPanel.SetDock(stackChip, Dock.Right);
            stack.Children.Add(stackChip);
        }

        var header = Ux.Row(Ux.Text(t.Name, "Garvora.Text.Title", bold: true, allowWrap: false));
        if (t.Mine)
        {
            header.Children.Add(WithLeft(Ux.Pill(WorkStrings.FloorTableMine, 0xFF2563EBu, "table-mine-" + t.CodeId)));
        }

        stack.Children.Add(header);

        var body = Ux.Column(4, stack);

        // A guest's call for the waiter; "going" dismisses it on every calling order.
        if (t.CallOrder is { } callOrder)
        {
            // With no entry for the order, call is null; the reason label and the wait time then
            // get null.
            var call = orders.WaiterCalls.GetValueOrDefault(callOrder.OrderId);
            var waiting = WaiterCalls.SinceMs(callOrder, call);
            var going = Ux.Button(WorkStrings.AttentionGoing, "table-going-" + t.CodeId, () =>
            {
                // Each order on the table with an active call is dismissed, not only callOrder;
                // the tasks are not awaited.
                foreach (var order in t.Orders.Where(o => o.WaiterCallActive))
                {
                    _ = _session.Monitor.DismissWaiterAsync(order);
                }
            }, allowWrap: true);
            going.Foreground = Ux.Argb(CallRed);
            going.FontWeight = FontWeights.Bold;

            var column = Ux.Column(0,
                Ux.Text("🔔 " + WaiterCalls.ReasonLabel(call?.Reason, _session.Monitor.Strings),
                    "Garvora.Text.Caption", Ux.Argb(CallRed), bold: true, allowWrap: true));
            var waitText = WaitingLabel(waiting, now);
            if (waitText is not null)
            {
                column.Children.Add(Ux.Text(waitText, "Garvora.Text.Caption", Ux.Argb(CallRed, 0.8),
                    bold: false, allowWrap: true));
            }

            var callGroup = Ux.Group("table-call-badge-" + t.CodeId, column, null);

            UIElement bellRow = going;
            // The bill shortcut needs both a callback and a call reason that, after trimming,
            // equals "bill" ignoring case.
            if (_onCallBill is { } openBill &&
                string.Equals(call?.Reason?.Trim(), "bill", StringComparison.OrdinalIgnoreCase))
            {
                var billCheck = Ux.Button("🧾 " + WorkStrings.BillBillAction, "table-call-bill-" + t.CodeId,
                    () => openBill(callOrder), allowWrap: true);
                billCheck.Foreground = Ux.Argb(CallRed);
                billCheck.FontWeight = FontWeights.Bold;
                bellRow = Ux.Row(going, billCheck);
            }

            var badge = new Border
            {
                Background = Ux.Argb(CallRed, 0.12),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(6, 2, 2, 2),
                Child = Ux.Split(callGroup, bellRow)
            };
            body.Children.Add(badge);
        }

        if (t.ReadyCount > 0)
        {
            body.Children.Add(Ux.Pill(WorkStrings.FloorTableReady(t.ReadyCount), ReadyAmber, "table-ready-" + t.CodeId));
        }

        // Per-course hold clock across this table's orders.
        var hold = CourseHold.TableWait(t.Orders, now, 30);
        if (hold is not null)
        {
            body.Children.Add(Ux.Pill(
                OrdersStrings.CourseWaitBadge(hold.Course, hold.Minutes),
                hold.Overdue ? CallRed : ReadyAmber,
                "table-hold-" + t.CodeId));
        }

        // A booking on this table, shown as a hint.
        var reservation = _session.NextReservation(t);
        // Without a reservation the hint is left out.
        if (reservation is not null)
        {
            var booking = Ux.Text(
                WorkStrings.FloorTableReservation(LocalHm(reservation.Start), reservation.PartySize),
                "Garvora.Text.Caption", Ux.Rgb(0x7C3AEDu), bold: false, allowWrap: false);
            body.Children.Add(Ux.Group("table-reservation-" + t.CodeId, booking, booking.Text));
        }

        // Who else is on this table right now, in a muted meta tone.
        var presence = WorkLanModels.FormatTableLanMeta(
            t.CodeId,
            _session.Lan.ActivePresences,
            _session.Lan.HallBreaks,
            _session.Me?.Sub,
            PointNetworkStrings.ForLocale(_session.Locale));
        // A null result means nothing to show, so no meta line is added.
        if (presence is not null)
        {
            var meta = Ux.Text(presence, "Garvora.Text.Caption", Ux.Rgb(0x0284C7u), bold: false, allowWrap: false);
            body.Children.Add(Ux.Group("table-lan-meta-" + t.CodeId, meta, presence));
        }

        // A status marks the table as occupied and shows the status, guests, elapsed time and
        // total; otherwise the table shows as free.
        if (status is not null)
        {
            var meta = Ux.Row(Ux.Pill(OrderDisplay.StatusLabel(_session.Monitor.Strings, status, null), statusColor, null));
            var guests = TablesLogic.TableGuests(t.Orders);
            // The guest chip is shown only when TableGuests returns a count.
            if (guests is { } n)
            {
                var chip = Ux.Text($"  👥 {n}", "Garvora.Text.Caption", bold: false, allowWrap: true);
                meta.Children.Add(Ux.Group("table-guests-" + t.CodeId, chip, chip.Text));
            }

            body.Children.Add(Ux.Split(meta, Ux.Caption(OrderDisplay.FormatElapsed(now, t.SessionStart))));
            body.Children.Add(Ux.Text(OrderDisplay.FormatPrice(t.TotalAmount, currency), "Garvora.Text.Title", bold: true, allowWrap: true));
        }
        else
        {
            body.Children.Add(Ux.Muted(WorkStrings.TableFree));
        }

        // An overdue course wait overrides the tile border.
        var tile = Ux.CardButton(body, "table-tile-" + t.CodeId, t.Name, () => _onTap(t),
            border: hold is { Overdue: true } ? Ux.Argb(CallRed)
                : t.Mine ? Ux.Rgb(0x2563EBu) : Ux.Argb(statusColor, 0.4),
            background: Ux.Argb(statusColor, t.Occupied ? 0.14 : 0.05),
            thickness: t.Mine || hold is { Overdue: true } ? 2 : 1);
        tile.Width = 200;
        tile.MinHeight = 124;
        tile.Margin = new Thickness(0, 0, 8, 8);
        tile.VerticalAlignment = VerticalAlignment.Top;
        return tile;
    }

    /// <summary>
    /// Returns null when there is no start time or it lies after now. Example: 125,000 ms elapsed
    /// gives 125 s, shown as 2 minutes by integer division; 45,000 ms gives 45 seconds.
    /// </summary>
    private static string? WaitingLabel(long? since, long now)
    {
        if (since is not { } s || now < s)
        {
            return null;
        }

        var seconds = (now - s) / 1000;
        return seconds >= 60 ? WorkStrings.AttentionWaitingMin(seconds / 60) : WorkStrings.AttentionWaitingSec(seconds);
    }

    /// <summary>
    /// Plain local HH:mm for the waiter's tile hint; unparsable input is returned as is.
    /// </summary>
    internal static string LocalHm(string iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d)
            ? d.ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture)
            : iso;

    /// <summary>
    /// Sets the left margin on the element itself and returns it so it can be used inline.
    /// </summary>
    private static FrameworkElement WithLeft(FrameworkElement e)
    {
        e.Margin = new Thickness(6, 0, 0, 0);
        return e;
    }
}
