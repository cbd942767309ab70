using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Auth.UI;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// The hall's floor plan for the current location (the location filter, else the first): each
/// table in its order state over the plan. A tap does what a tap on the table's tile does: a free
/// table starts an order there, an occupied one opens its order, or the chooser when it holds
/// several. A right-click always opens the chooser, where another order can be started. The second
/// tab lists the location's reservations of today (earlier ones behind "show past") with the status
/// changes each one's status allows.
/// </summary>
public sealed class HallPanelView : UserControl
{
    private readonly WorkSession _session;
    private readonly Action<string, string> _onPickTable;
    private readonly Action<OrderSummary> _onShowOrder;
    private readonly string? _location;
    private readonly ContentControl _body = new();
    private readonly WrapPanel _tabs = new() { Margin = new Thickness(12, 0, 12, 8) };
    private readonly WrapPanel _legend;
    // Outlives each board, so zoom, pan and zone survive the rebuild on every change.
    private readonly FloorBoard.ViewMemory _memory = new();
    // Reservation plates and held-course plates change with time as well as with events.
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(30) };
    private HallPlan? _plan;
    private string? _error;
    private bool _loaded;
    private bool _queued;
    private bool _reservationsTab;
    private bool _showPast;

    public HallPanelView(WorkSession session, Action back, Action<string, string> onPickTable, Action<OrderSummary> onShowOrder)
    {
        _session = session;
        _onPickTable = onPickTable;
        _onShowOrder = onShowOrder;
        _location = session.Monitor.Orders.LocationFilter ?? session.Monitor.Orders.Locations.FirstOrDefault()?.Id;

        var toolbar = Ux.Split(
            Ux.Row(Ux.IconButton("\uE72B", Garvora.UI.Strings.UiStrings.Back, "hall-back", back), Ux.Title(WorkStrings.PosHallPanelTitle)),
            _legend = Ux.Wrap(FloorBoard.LegendItem(WorkStrings.PosHallSchemeLegendFree, TableFloorStatus.Free),
                FloorBoard.LegendItem(WorkStrings.PosHallSchemeLegendOccupied, TableFloorStatus.Sent),
                FloorBoard.LegendAttention(WorkStrings.PosHallSchemeLegendCall)));
        toolbar.Margin = new Thickness(8);
        _body.Margin = new Thickness(12, 0, 12, 12);
        _body.VerticalAlignment = VerticalAlignment.Top;
        var root = new DockPanel();
        DockPanel.SetDock(toolbar, Dock.Top);
        root.Children.Add(toolbar);
        DockPanel.SetDock(_tabs, Dock.Top);
        root.Children.Add(_tabs);
        root.Children.Add(_body);
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = root;

        _tick.Tick += (_, _) => Render();
        // Attached on Loaded and detached on Unloaded in pairs, like the tables tab.
        Loaded += (_, _) =>
        {
            _session.TablesChanged += OnChanged;
            _session.Monitor.OrdersChanged += OnOrders;
            _tick.Start();
            Render();
            if (!_loaded) _ = LoadAsync();
            _ = _session.RefreshTableReservationsAsync(false);
        };
        Unloaded += (_, _) =>
        {
            _session.TablesChanged -= OnChanged;
            _session.Monitor.OrdersChanged -= OnOrders;
            _tick.Stop();
        };
    }

    private async Task LoadAsync()
    {
        _error = null;
        try
        {
            if (_location is not null) _plan = await _session.Hall.FetchPlanAsync(_location, CancellationToken.None);
        }
        catch (Exception ex)
        {
            _error = UserErrorText.Text(ex);
        }
        _loaded = true;
        Render();
    }

    private void OnOrders(Garvora.Orders.State.OrdersUi _) => OnChanged(_session.Tables);

    private void OnChanged(TablesState _)
    {
        // One render per burst; it reads the latest state when it runs.
        if (_queued) return;
        _queued = true;
        Dispatcher.BeginInvoke(() =>
        {
            _queued = false;
            Render();
        });
    }

    private void Render()
    {
        _tabs.Children.Clear();
        _tabs.Children.Add(Ux.Chip(WorkStrings.PosHallTabScheme, !_reservationsTab, "hall-tab-scheme", () => { _reservationsTab = false; Render(); }));
        _tabs.Children.Add(Ux.Chip(WorkStrings.PosHallTabReservations, _reservationsTab, "hall-tab-reservations", () => { _reservationsTab = true; Render(); }));
        _legend.Visibility = _reservationsTab ? Visibility.Collapsed : Visibility.Visible;
        if (_reservationsTab)
        {
            _body.Content = Reservations();
            return;
        }
        if (!_loaded)
        {
            _body.Content = new LoadingBox();
            return;
        }
        if (_error is not null)
        {
            var retry = Ux.Button(WorkStrings.Retry, "hall-retry", () => { _loaded = false; Render(); _ = LoadAsync(); }, ButtonKind.Primary);
            retry.HorizontalAlignment = HorizontalAlignment.Center;
            _body.Content = Ux.Column(8, Ux.Title(WorkStrings.PosHallLoadError), Ux.Muted(_error), retry);
            return;
        }
        if (_plan is not { Elements.Count: > 0 } plan)
        {
            _body.Content = new EmptyState { Concept = "tables", Title = WorkStrings.PosHallSchemeEmpty };
            return;
        }
        var places = FloorPlaces.Of(plan, Tables(), _session.NextReservation, _session.CurrencyOf(_location!),
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        _body.Content = new FloorBoard(plan, places,
            new FloorBoard.Labels(WorkStrings.PosHallSchemeZoomIn, WorkStrings.PosHallSchemeZoomOut,
                WorkStrings.FilterAll, WorkStrings.PosHallSchemeBar, WorkStrings.PosHallSchemeKitchen),
            _memory, el => Tap(el.TableId, false), el => Tap(el.TableId, true));
    }

    // The session forwards Lan.ReservationsChanged (a change made here, its pending overlay, a
    // peer's) and each reservations fetch as TablesChanged, which repaints this list.
    private UIElement Reservations()
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var (past, today) = HallReservations.Split(_location is null ? [] : _session.Reservations(_location), DateTime.Today);
        var items = new List<UIElement>
        {
            Ux.Wrap(Ux.Chip(WorkStrings.PosHallRsvShowPast, _showPast, "hall-rsv-show-past", () => { _showPast = !_showPast; Render(); })),
        };
        if (_showPast) items.AddRange(past.Select(r => Card(r, now)));
        items.Add(Ux.Section(WorkStrings.PosHallRsvToday));
        if (today.Count == 0) items.Add(Ux.Muted(WorkStrings.PosHallRsvEmpty));
        items.AddRange(today.Select(r => Card(r, now)));
        return new ScrollViewer { Content = Ux.Column(8, items.ToArray()), VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
            .TestId("hall-reservations");
    }

    private UIElement Card(Reservation r, long now)
    {
        var code = r.CodeId ?? r.TableId;
        var table = r.TableLabel ?? _session.TableCodes.FirstOrDefault(c => c.Id == code)?.Name ?? code;
        var actions = Ux.Wrap();
        foreach (var (status, label) in HallReservations.Actions(r.Status))
            actions.Children.Add(Ux.Button(label, $"hall-rsv-{status}-{r.Id}", () => _ = SetStatusAsync(r, status, code, table),
                status is "cancelled" or "no_show" ? ButtonKind.Danger : ButtonKind.Normal, compact: true));
        // Seated guests at a table of this floor: their table opens as a tap on it would.
        if (r.Status is "seated" or "arrived" && Tables().Any(t => t.CodeId == code))
            actions.Children.Add(Ux.Button(WorkStrings.PosHallRsvOpenTicket, "hall-rsv-ticket-" + r.Id, () => Tap(code, false), ButtonKind.Primary, compact: true));
        foreach (FrameworkElement b in actions.Children) b.Margin = new Thickness(0, 0, 6, 0);

        var when = Coursing.ScheduleClock(Coursing.ParseIsoMs(r.Start) ?? now, now);
        var card = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12),
            BorderThickness = new Thickness(1),
            Child = Ux.Column(4,
                Ux.Split(Ux.Text(string.IsNullOrWhiteSpace(r.Name) ? when : when + " · " + r.Name, bold: true),
                    Ux.Pill(HallReservations.StatusLabel(r.Status), StatusColor(r.Status))),
                Ux.Caption($"{WorkStrings.PosHallRsvGuests}: {r.PartySize} · "
                    + (table is null ? WorkStrings.PosHallRsvAnyTable : $"{WorkStrings.PosHallRsvTable}: {table}")),
                actions),
        };
        card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.Surface.Brush");
        card.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        return Ux.Group("hall-rsv-" + r.Id, card);
    }

    private static uint StatusColor(string status) => status switch
    {
        "pending" => 0xFFB45309u,
        // The tiles' reservation purple.
        "confirmed" => 0xFF7C3AEDu,
        "seated" or "arrived" => 0xFF16A34Au,
        "cancelled" or "canceled" or "no_show" => 0xFFDC2626u,
        _ => 0xFF6B7280u,
    };

    private async Task SetStatusAsync(Reservation r, string status, string? code, string? table)
    {
        // The reservation's domain folder is its owner's (its data lives under users/{owner}). Seating
        // names the reservation's table; the command stamps the arrival with the time of the tap.
        var owner = await _session.Auth.Sessions.CurrentOwnerIdAsync();
        var seat = status == "seated";
        var result = await _session.Lan.UpdateReservationStatusAsync(owner ?? "", _location!, r.Id, status,
            tableId: seat ? code : null, tableLabel: seat ? table : null);
        if (!result.Success && result.OperationId is null)
            GarvoraToasts.Show(this, UserErrorText.Failed(WorkStrings.FlashActionFailed, result.Error));
        // Once the change is delivered its pending overlay is gone: the point's copy is read again.
        await _session.RefreshTableReservationsAsync(true);
    }

    private List<TableView> Tables() => _session.Tables.Tables.Where(t => t.LocationId == _location).ToList();

    private void Tap(string? tableId, bool choose)
    {
        if (Tables().FirstOrDefault(t => t.CodeId == tableId) is not { } t) return;
        switch (choose ? new TableTapAction.Choose() : TablesLogic.TapAction(t))
        {
            case TableTapAction.Open open:
                _onShowOrder(open.Order);
                break;
            case TableTapAction.Choose:
                _ = TableOrdersChooser.ShowAsync(this, _session, t, _onShowOrder, () => _onPickTable(t.CodeId, t.LocationId));
                break;
            default:
                _onPickTable(t.CodeId, t.LocationId);
                break;
        }
    }
}
