using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

public sealed class TablesView : UserControl
{
    const uint CallRed = 0xFFDC2626;
    const uint ReadyAmber = 0xFFB45309;

    readonly WorkSession _session;
    readonly Action<Orders.Hall.TableView> _onTap;
    bool _queued;
    readonly DispatcherTimer _tick = new()
    {
        Interval = TimeSpan.FromSeconds(30),
    };
    readonly DockPanel _root = new();

    public TablesView(WorkSession session, Action<Orders.Hall.TableView> onTap)
    {
        _session = session;
        _onTap = onTap;
        Content = _root;
        _tick.Tick += (_, _) => Render();
        // Subscriptions are made on Loaded and removed on Unloaded so a hidden view neither
        // redraws nor is kept alive by the session's events; the pair must stay symmetric.
        Loaded += (_, _) =>
        {
            _session.TablesChanged += OnChanged;
            _session.Monitor.OrdersChanged += OnOrders;
            _tick.Start();
            Render();
            // Reservation refresh is not awaited; when it completes, the resulting TablesChanged
            // redraws the tiles.
            _session.RefreshTableReservationsAsync(false);
        };
        Unloaded += (_, _) =>
        {
            _session.TablesChanged -= OnChanged;
            _session.Monitor.OrdersChanged -= OnOrders;
            _tick.Stop();
        };
    }

    /// <summary>
    /// Order changes alter tile content (calls, ready counts, holds), so they trigger the same
    /// coalesced redraw as table changes.
    /// </summary>
    void OnOrders(Orders.State.OrdersUi _) => OnChanged(_session.Tables);

    void OnChanged(TablesState _)
    {
        // Coalesces bursts of table and order change events into a single Render on the
        // dispatcher; the flag is cleared inside the queued callback, so a change arriving during
        // that Render queues one more pass.
        if (_queued) return;
        _queued = true;
        Dispatcher.BeginInvoke(() =>
        {
            _queued = false;
            Render();
        });
    }

    void Render()
    {
        var t = _session.Tables;
        var orders = _session.Monitor.Orders;
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var visible = t.Visible;
        // The timer drives the elapsed-time and waiting labels; it ticks every second only while
        // some visible table has an active call, so the "waiting" seconds count live, and every 30
        // seconds otherwise.
        _tick.Interval = TimeSpan.FromSeconds(visible.Any(x => x.CallOrder != null) ? 1 : 30);
        // The whole view is rebuilt on every render, so chip selection and tile state always come
        // from the session rather than from old controls.
        _root.Children.Clear();

        var top = new StackPanel { Margin = new Thickness(12, 8, 12, 0) };
        top.Children.Add(Ux.Wrap(
            Ux.Chip(WorkStrings.AllTables, !t.MineOnly, "tables-all",
                () => _session.SetTablesMineOnly(false)),
            Ux.Chip(WorkStrings.MyTables, t.MineOnly, "tables-mine",
                () => _session.SetTablesMineOnly(true))));
        // Location chips appear only when there is more than one location; with one, filtering
        // adds nothing.
        if (orders.Locations.Count > 1)
        {
            var row = Ux.Wrap(Ux.Chip(WorkStrings.AllLocations, orders.LocationFilter == null, null,
                () => _session.Monitor.SetLocationFilter(null)));
            foreach (var l in orders.Locations)
                row.Children.Add(Ux.Chip(l.DisplayName, orders.LocationFilter == l.Id, null,
                    () => _session.Monitor.SetLocationFilter(l.Id)));
            top.Children.Add(row);
        }
        DockPanel.SetDock(top, Dock.Top);
        _root.Children.Add(top);

        UIElement body;
        if (t.Loading)
        {
            body = new LoadingBox();
        }
        else if (t.Error != null && visible.Count == 0)
        {
            var retry = Ux.Button(WorkStrings.Retry, "tables-retry",
                () => _ = _session.ReloadTablesAsync(), WeldeFen.Ui.ButtonKind.Primary, wide: true);
            retry.HorizontalAlignment = HorizontalAlignment.Center;
            var column = Ux.Column(8, Ux.Title(WorkStrings.FloorTablesLoadFailed),
                Ux.Muted(t.Error), retry);
            column.HorizontalAlignment = HorizontalAlignment.Center;
            column.VerticalAlignment = VerticalAlignment.Center;
            body = column;
        }
        else if (visible.Count == 0)
        {
            body = new EmptyState { Concept = "tables", Title = WorkStrings.NoTables };
        }
        else
        {
            var grid = new WrapPanel { Margin = new Thickness(10) };
            foreach (var tbl in visible)
                grid.Children.Add(Tile(tbl, orders, now));
            var scroll = new ScrollViewer
            {
                Content = grid,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            body = scroll.TestId("tables-grid");
        }
        _root.Children.Add(body);
    }

    /// <summary>
    /// Builds one table tile. Sections appear in a fixed order: header, waiter call, ready dishes,
    /// course hold, reservation, then status with time and amount, or a free label.
    /// </summary>
    UIElement Tile(Orders.Hall.TableView t, Orders.State.OrdersUi orders, long now)
    {
        var currency = _session.CurrencyOf(t.LocationId);
        var status = t.Status;
        // Tables without a status get a neutral grey, used for the border and the fill tint.
        var color = status != null
            ? Orders.Logic.OrderDisplay.StatusColor(status)
            : 0xFF9CA3AFu;
        var header = new DockPanel();
        if (t.Orders.Count > 1)
        {
            var count = Ux.Pill(WorkStrings.FloorTableOrdersCount(t.Orders.Count), 0xFF374151u,
                "table-orders-count-" + t.CodeId);
            DockPanel.SetDock(count, Dock.Right);
            header.Children.Add(count);
        }
        var left = Ux.Row(Ux.Text(t.Name, "Garvora.Text.Title", null, true, false));
        if (t.Mine) left.Children.Add(WithLeft(
            Ux.Pill(WorkStrings.FloorTableMine, 0xFF2563EBu, "table-mine-" + t.CodeId)));
        header.Children.Add(left);
        var stack = Ux.Column(4, header);
        if (t.CallOrder is { } call)
        {
            // The call event may be missing, so the reason label and the waiting time must both
            // accept null.
            var ev = orders.WaiterCalls.GetValueOrDefault(call.OrderId);
            var since = Orders.Logic.WaiterCalls.SinceMs(call, ev);
            var going = Ux.Button(WorkStrings.AttentionGoing, "table-going-" + t.CodeId,
                () =>
                {
                    // Dismisses every order at the table with an active call, not only the order
                    // that CallOrder points to.
                    foreach (var o in t.Orders.Where(o => o.WaiterCallActive))
                        _ = _session.Monitor.DismissWaiterAsync(o);
                }, wide: true);
            going.Foreground = Ux.Argb(CallRed);
            going.FontWeight = FontWeights.Bold;
            var wait = Ux.Column(0, Ux.Text(
                "🔔 " + Orders.Logic.WaiterCalls.ReasonLabel(ev?.Reason, _session.Monitor.Strings),
                "Garvora.Text.Caption", Ux.Argb(CallRed), true, true));
            var waiting = WaitingLabel(since, now);
            if (waiting != null)
                wait.Children.Add(Ux.Text(waiting, "Garvora.Text.Caption",
                    Ux.Argb(CallRed, 0.8), false, true));
            var strip = new Border
            {
                Background = Ux.Argb(CallRed, 0.12),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(6, 2, 2, 2),
                Child = Ux.Split(wait, going)
            };
            stack.Children.Add(strip);
        }
        if (t.ReadyCount > 0)
            stack.Children.Add(Ux.Pill(WorkStrings.FloorTableReady(t.ReadyCount),
                ReadyAmber, "table-ready-" + t.CodeId));
        // Thirty is the threshold passed to the course-hold check; an overdue hold turns both the
        // badge and the tile border red.
        var hold = Orders.Logic.CourseHold.TableWait(t.Orders, now, 30);
        if (hold != null)
            stack.Children.Add(Ux.Pill(OrdersStrings.CourseWaitBadge(hold.Course, hold.Minutes),
                hold.Overdue ? 0xFFDC2626u : 0xFFB45309u, "table-hold-" + t.CodeId));
        var reservation = _session.NextReservation(t);
        if (reservation != null)
        {
            var line = Ux.Text(
                WorkStrings.FloorTableReservation(LocalHm(reservation.Start), reservation.PartySize),
                "Garvora.Text.Caption", Ux.Rgb(0x7C3AED), false, false);
            stack.Children.Add(Ux.Group("table-reservation-" + t.CodeId, line, line.Text));
        }
        if (status != null)
        {
            var top = Ux.Row(Ux.Pill(Orders.Logic.OrderDisplay.StatusLabel(
                _session.Monitor.Strings, status, null), color));
            if (Orders.Hall.TablesLogic.TableGuests(t.Orders) is { } guests)
            {
                var guestsLbl = Ux.Text($"  👥 {guests}", "Garvora.Text.Caption", null, false, true);
                top.Children.Add(Ux.Group("table-guests-" + t.CodeId, guestsLbl, guestsLbl.Text));
            }
            stack.Children.Add(Ux.Split(top,
                Ux.Caption(Orders.Logic.OrderDisplay.FormatElapsed(now, t.SessionStart))));
            stack.Children.Add(Ux.Text(
                Orders.Logic.OrderDisplay.FormatPrice(t.TotalAmount, currency),
                "Garvora.Text.Title", null, true, true));
        }
        else
        {
            stack.Children.Add(Ux.Muted(WorkStrings.TableFree));
        }
        // The border priority is overdue hold, then own table, then status color; occupied tables
        // get a stronger fill tint (0.14 vs 0.05).
        var tile = Ux.CardButton(stack, "table-tile-" + t.CodeId, t.Name,
            () => _onTap(t),
            border: hold?.Overdue == true
                ? Ux.Argb(CallRed)
                : t.Mine ? Ux.Rgb(0x2563EB) : Ux.Argb(color, 0.4),
            fill: Ux.Argb(color, t.Occupied ? 0.14 : 0.05),
            thickness: t.Mine || hold?.Overdue == true ? 2 : 1);
        tile.Width = 200;
        tile.MinHeight = 124;
        tile.Margin = new Thickness(0, 0, 8, 8);
        tile.VerticalAlignment = VerticalAlignment.Top;
        return tile;
    }

    /// <summary>
    /// Returns null when there is no start time or the clock is behind it. Seconds are shown under
    /// a minute, whole minutes after: 59 999 ms gives 59 s, 125 000 ms gives 2 min.
    /// </summary>
    static string? WaitingLabel(long? since, long now)
        => since is { } s && now >= s
            ? (now - s) / 1000 >= 60
                ? WorkStrings.AttentionWaitingMin((now - s) / 60000)
                : WorkStrings.AttentionWaitingSec((now - s) / 1000)
            : null;

    /// <summary>
    /// Input without an offset is read as UTC before being converted to local time; unparseable
    /// input is returned unchanged rather than throwing.
    /// </summary>
    internal static string LocalHm(string iso)
        => DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal, out var d)
            ? d.ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture)
            : iso;

    static FrameworkElement WithLeft(FrameworkElement e)
    {
        e.Margin = new Thickness(6, 0, 0, 0);
        return e;
    }
}
