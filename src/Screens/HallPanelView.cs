using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Auth.UI;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// The hall's floor plan for the current location (the location filter, else the first): each
/// table in its order state over the plan. A tap does what a tap on the table's tile does: a free
/// table starts an order there, an occupied one opens its order, or the chooser when it holds
/// several. A right-click always opens the chooser, where another order can be started.
/// </summary>
public sealed class HallPanelView : UserControl
{
    private readonly WorkSession _session;
    private readonly Action<string, string> _onPickTable;
    private readonly Action<OrderSummary> _onShowOrder;
    private readonly string? _location;
    private readonly ContentControl _body = new();
    // Outlives each board, so zoom, pan and zone survive the rebuild on every change.
    private readonly FloorBoard.ViewMemory _memory = new();
    // Reservation plates and held-course plates change with time as well as with events.
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(30) };
    private HallPlan? _plan;
    private string? _error;
    private bool _loaded;
    private bool _queued;

    public HallPanelView(WorkSession session, Action back, Action<string, string> onPickTable, Action<OrderSummary> onShowOrder)
    {
        _session = session;
        _onPickTable = onPickTable;
        _onShowOrder = onShowOrder;
        _location = session.Monitor.Orders.LocationFilter ?? session.Monitor.Orders.Locations.FirstOrDefault()?.Id;

        var toolbar = Ux.Split(
            Ux.Row(Ux.IconButton("\uE72B", Garvora.UI.Strings.UiStrings.Back, "hall-back", back), Ux.Title(WorkStrings.PosHallPanelTitle)),
            Ux.Wrap(FloorBoard.LegendItem(WorkStrings.PosHallSchemeLegendFree, TableFloorStatus.Free),
                FloorBoard.LegendItem(WorkStrings.PosHallSchemeLegendOccupied, TableFloorStatus.Sent),
                FloorBoard.LegendAttention(WorkStrings.PosHallSchemeLegendCall)));
        toolbar.Margin = new Thickness(8);
        _body.Margin = new Thickness(12, 0, 12, 12);
        _body.VerticalAlignment = VerticalAlignment.Top;
        var root = new DockPanel();
        DockPanel.SetDock(toolbar, Dock.Top);
        root.Children.Add(toolbar);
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
            new FloorBoard.Labels(WorkStrings.Table["PosHallSchemeZoomIn"], WorkStrings.Table["PosHallSchemeZoomOut"],
                WorkStrings.FilterAll, WorkStrings.Table["PosHallSchemeBar"], WorkStrings.Table["PosHallSchemeKitchen"]),
            _memory, el => Tap(el, false), el => Tap(el, true));
    }

    private List<TableView> Tables() => _session.Tables.Tables.Where(t => t.LocationId == _location).ToList();

    private void Tap(FloorElement el, bool choose)
    {
        if (Tables().FirstOrDefault(t => t.CodeId == el.TableId) is not { } t) return;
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
