using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using Garvora.Print;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>Главный экран официанта: вкладки «Столы» и «Заказы» и кнопка нового заказа поверх общей оболочки.</summary>
public sealed class HomeScreen : WorkShell
{
    private TablesView? _tables;
    private OrdersListView? _orders;
    private readonly NavigationShell _nav = new();
    private readonly Grid _content = new();

    public HomeScreen(WorkWindow window, WorkSession session) : base(window, session, WorkStrings.ModeWaiter)
    {
        foreach (var tab in WaiterHomeTabs.All)
            _nav.Items.Add(new(WaiterHomeTabs.TestId(tab),
                tab == WaiterHomeTab.Tables ? WorkStrings.TabTables : WorkStrings.TabOrders,
                tab == WaiterHomeTab.Tables ? "tables" : "orders"));
        // The tab test id is passed through as it stands; any id other than the orders tab, null
        // included, falls back to the tables tab in ShowTab.
        _nav.SelectionChanged += (_, e) => ShowTab(e.New?.TestId);

        if (session.Me is { } me)
            Scaffold.Title = $"{Scaffold.Title} · {me.Name}";

        // Плавающая кнопка «Новый заказ» — основное действие официанта, всегда в правом нижнем углу.
        var fab = Ux.Button($"＋ {WorkStrings.NewOrder}", "fab-new-order", () => StartNewOrder(null), ButtonKind.Primary, big: true);
        fab.Content = Ux.Row(new GarvoraIcon { Glyph = "\uE710", Margin = new Thickness(0, 0, 8, 0) },
            Ux.Text(WorkStrings.NewOrder, "Garvora.Text.Body"));
        fab.HorizontalAlignment = HorizontalAlignment.Right;
        fab.VerticalAlignment = VerticalAlignment.Bottom;
        fab.Margin = new Thickness(0, 0, 24, 24);
        fab.MinHeight = 56;

        _content.Children.Add(_nav);
        _content.Children.Add(fab);
        _nav.Content = new ContentControl();
        SetMain(_content);

        // Handlers are attached on Loaded and detached on Unloaded, so a screen popped off the
        // window stops reacting to shift, draft and order changes; subscribing in the constructor
        // would leave them attached for good.
        Loaded += (_, _) =>
        {
            // The tables tab is selected only when nothing is selected yet, so reloading the
            // screen keeps the tab the waiter was on.
            if (_nav.SelectedItem == null) _nav.Select(WaiterHomeTabs.TestId(WaiterHomeTab.Tables));
            Session.MyShift.Changed += QueueChrome;     // напоминание об отметке
            Session.Drafts.Changed += QueueChrome;       // баннер прерванного черновика
            M.OrdersChanged += OnOrdersForDraft;
            // The draft check runs fire-and-forget; its result arrives through Drafts.Changed,
            // which rebuilds the banners.
            _ = Session.Drafts.CheckAsync();
        };
        Unloaded += (_, _) => { Session.MyShift.Changed -= QueueChrome; Session.Drafts.Changed -= QueueChrome; M.OrdersChanged -= OnOrdersForDraft; };
    }

    /// <summary>Кнопки шапки: план зала (если есть локации), сканирование QR, «Моя смена», обновить.</summary>
    protected override IEnumerable<UIElement> HeaderActions()
    {
        if (M.Orders.Locations.Count > 0) yield return Ux.IconButton("\uE707", WorkStrings.PosHallPanelTitle, "home-open-hall-panel", OpenHall);
        yield return Ux.IconButton("\uE8FE", WorkStrings.ScanTable, "home-scan-table", () => _ = ScanTableAsync());
        yield return MyShiftEntry.Action(OpenMyShift);
        // Both reloads are started without awaiting, so orders and tables refresh in parallel and
        // the button returns at once.
        yield return Ux.IconButton("\uE72C", WorkStrings.Refresh, null, () => { M.RefreshAsync(); Session.ReloadTablesAsync(); });
    }

    protected override OrderDetailHost DetailHost() => new(
        CloseOrder,
        o => { CloseOrder(); OpenTaking(o.LocationId, Session.TableCodes.FirstOrDefault(t => t.Id == o.QrCode), o); },
        o => _ = CancelAsync(o),
        o => Window.Push(new BillView(Session, o, onBack: () => Window.Pop(), onRegisterPayment: () =>
        {
            Window.Pop();                    // закрыть печать счёта
            OpenPayment(o);                   // и сразу к оплате
        }), "bill"),
        o => _ = TransferAsync(o),
        null,
        null,
        true,
        OpenPayment,
        null);

    /// <summary>Открывает экран «Моя смена».</summary>
    private void OpenMyShift() => Window.Push(new MyShiftView(Session, onBack: () => Window.Pop()), "my-shift");

    /// <summary>Сводка заказов обновилась — перепроверить черновик на параллельное принятие.</summary>
    private void OnOrdersForDraft(OrdersUi ui) => Dispatcher.BeginInvoke(() => Session.Drafts.CheckAsync());

    /// <summary>Баннеры над экраном: просьбы внимания, напоминание об отметке смены и прерванный черновик заказа.</summary>
    protected override IEnumerable<UIElement> ExtraBanners()
    {
        if (AttentionViews.Bar(Session.Attention, () => AttentionViews.ShowSheetAsync(this, Session.Attention, OpenOrderById)) is { } attentionBar)
            yield return attentionBar;                              // просьба внимания
        if (Session.MyShift.Ui.Reminder)
            yield return MyShiftEntry.Reminder(OpenMyShift, Session.MyShift.DismissReminderToday);

        if (Session.Drafts.Pending is { } draft)                     // заказ остался не сохранённым
        {
            var tableName = Session.TableCodes.FirstOrDefault(t => t.Id == draft.TableId)?.Name ?? draft.TableName;
            yield return DraftBannerView.Build(this, draft, tableName, ResumeDraft, () => Session.Drafts.DiscardAsync());
        }
    }

    /// <summary>Непринятый заказ этой смены — туда (свой стол или «В зал»), иначе новый заказ.</summary>
    private void ResumeDraft()
    {
        // TakeForResume returns nothing when no draft is pending, and then the banner tap does
        // nothing.
        if (Session.Drafts.TakeForResume() is not (var draft, var target)) return;
        // A draft for an order that already exists resumes into that order rather than starting a
        // new one.
        if (target != null)
        {
            OpenTaking(target.LocationId, Session.TableCodes.FirstOrDefault(t => t.Id == target.QrCode), target, draft);
            return;
        }
        // A draft whose table is not among the known codes gets a placeholder code built from its
        // own id and name, so the table survives a reload of the table list.
        var table = draft.TableId != null
            ? Session.TableCodes.FirstOrDefault(t => t.Id == draft.TableId)
              ?? new TableCode(draft.TableId, draft.TableName ?? draft.TableId, draft.LocationId, false, "percentage", 0)
            : null;
        OpenTaking(draft.LocationId, table, null, draft);
    }

    private void ShowTab(string? testId)
    {
        if (testId == WaiterHomeTabs.TestId(WaiterHomeTab.Orders))
        {
            // Each tab view is created on first show and then reused, so switching tabs keeps its
            // state.
            _orders ??= new OrdersListView(Session, true, false, OpenOrder);
            _nav.Content = _orders;
            return;
        }
        _tables ??= new TablesView(Session, OnTapTable);
        _nav.Content = _tables;
    }

    private void OnTapTable(TableView t)
    {
        switch (TablesLogic.TapAction(t))
        {
            case TableTapAction.Open o:
                OpenOrder(o.Order);
                break;
            case TableTapAction.Choose:
                TableOrdersChooser.ShowAsync(this, Session, t, OpenOrder, () => StartNewOrderForTable(t));   // несколько действующих заказов за столом
                break;
            default:
                StartNewOrderForTable(t);                   // заказа за столом нет — новый заказ
                break;
        }
    }

    /// <summary>
    /// A table without a known code gets a placeholder code with the same defaults as a resumed
    /// draft.
    /// </summary>
    private void StartNewOrderForTable(TableView t) =>
        StartNewOrder(Session.TableCodes.FirstOrDefault(c => c.Id == t.CodeId)
            ?? new TableCode(t.CodeId, t.Name, t.LocationId, false, "percentage", 0),
            t.LocationId);

    /// <summary>Новый заказ: стол выбирается только на экране «Принятие» — здесь без диалогов, из плавающей кнопки и
    /// плана зала одинаково. Локация — с плана зала, иначе выбранная, иначе первая.</summary>
    private void StartNewOrder(TableCode? table, string? locationId = null)
    {
        var locations = M.Orders.Locations;
        // Location order of preference: the one passed in or the table's, then the current filter,
        // then the first; ids that are not among the known locations are skipped.
        var loc = locations.FirstOrDefault(l => l.Id == (locationId ?? table?.LocationId))?.Id
            ?? locations.FirstOrDefault(l => l.Id == M.Orders.LocationFilter)?.Id
            ?? locations.FirstOrDefault()?.Id;
        // Without any location an order cannot be started, so a toast is shown instead.
        if (loc == null) { GarvoraToasts.Show(Scaffold, Session.NoLocationText(WorkStrings.ErrorNoLocation)); return; }
        OpenTaking(loc, table);
    }

    private void OpenTaking(string locationId, TableCode? table, OrderSummary? existing, TicketDraft? resume = null) =>
        Window.Push(new TakingView(Session, locationId, table, existing, done =>
        {
            Window.Pop();
            if (done != null) GarvoraToasts.Show(Scaffold, done);
            // After taking closes, saved or not, the draft state is checked again to clear or keep
            // the banner.
            Session.Drafts.CheckAsync();        // непринятого черновика могло не остаться
        }, resume), "taking");

    /// <summary>План зала: выбор стола для нового заказа или переход к заказу занятого стола.</summary>
    private void OpenHall() => Window.Push(new HallPanelView(Session,
        onBack: () => Window.Pop(),
        onPickTable: (code, locationId) =>
        {
            Window.Pop();
            StartNewOrder(Session.TableCodes.FirstOrDefault(c => c.Id == code), locationId);
        },
        onShowOrder: o =>
        {
            Window.Pop();
            OpenOrder(o);               // занятый стол → действующий заказ, та же детализация/действия, что везде.
        }), "hall");

    /// <summary>Сканирует QR стола: заказ — на карточку; заказов несколько — выбор из списка; заказа нет — предложить новый.</summary>
    private async Task ScanTableAsync()
    {
        var box = new TextBox { MinWidth = 360, FontSize = 16, Padding = new Thickness(6) };
        var dlg = new GarvoraDialog { Title = WorkStrings.ScanTableTitle, Content = Ux.Column(8, Ux.Muted(WorkStrings.ScanAlignHint), box), PrimaryText = WorkStrings.Confirm };
        if (!await GarvoraDialogs.ShowAsync(this, dlg)) return;

        // A single matching order comes back directly; otherwise the result tells why there is
        // none.
        var (order, result) = TablesLogic.ResolveScan(box.Text, M.Orders.Orders, M.Orders.LocationFilter, Session.TableCodes);
        if (order != null) { OpenOrder(order); return; }

        switch (result)
        {
            case ScanResult.Multiple multiple:             // несколько заказов — выбрать из списка
                // All orders in a Multiple result are taken to share the first order's QR code and
                // location.
                string code = multiple.Orders[0].QrCode ?? "";
                // The code match ignores case, as in the NoOrder branch; an unknown table is built
                // from the first order so the chooser still has a table.
                var view = Session.Tables.Tables.FirstOrDefault(t => string.Equals(t.CodeId, code, StringComparison.OrdinalIgnoreCase))
                    ?? new TableView(code, multiple.Orders[0].QrCodeName ?? code, multiple.Orders[0].LocationId, multiple.Orders, false);
                await TableOrdersChooser.ShowAsync(this, Session, view, OpenOrder, () => StartNewOrderForTable(view));
                break;
            case ScanResult.NoOrder noOrder:               // заказа нет — новый заказ на выбранном столе
                var confirm = new GarvoraDialog { Title = WorkStrings.ScanNoOrderTitle,
                    Content = new TextBlock { Text = WorkStrings.ScanNoOrderMsg + (noOrder.Name == null ? "" : $"\n{noOrder.Name}"), TextWrapping = TextWrapping.Wrap },
                    PrimaryText = WorkStrings.ScanStartNewOrder };
                if (await GarvoraDialogs.ShowAsync(this, confirm))
                {
                    var t = Session.TableCodes.FirstOrDefault(c => string.Equals(c.Id, noOrder.Code, StringComparison.OrdinalIgnoreCase));
                    // A scanned code that matches no table code gives a null table, and the
                    // location is then picked by the usual fallback.
                    StartNewOrder(t, t?.LocationId);
                }
                break;
        }
    }

    /// <summary>Отмена заказа из детализации: без права отмены — подсказка обратиться к менеджеру, иначе запрос причины.</summary>
    private async Task CancelAsync(OrderSummary o)
    {
        // Permission depends on the statuses of the order's items, so a waiter may cancel some
        // orders but not others.
        if (OrderRules.CancelPermission(Session.IsManager, OrderRules.ItemStatuses(o, M.Detail.Order)) == OrderCancelPermission.RequestManager)
        {
            await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = OrdersStrings.CancelOrderAction,
                Content = new TextBlock { Text = WorkStrings.FloorCancelOrderAskManager, TextWrapping = TextWrapping.Wrap },
                PrimaryText = WorkStrings.FloorGotIt, ShowSecondary = false,
            });
            return;
        }
        var reason = await CancelReasonDialog.AskAsync(this, OrdersStrings.CancelOrderAction);
        // A null reason means the dialog was dismissed; a blank reason cancels with no reason.
        if (reason != null) await M.CancelOrderAsync(o, string.IsNullOrWhiteSpace(reason) ? null : reason, M.ActingStaff);
    }

    private async Task TransferAsync(OrderSummary o) => await TransferDialog.ShowAsync(this, Session, o);
}
