/*
 * Builds the waiter's home screen on top of WorkShell: a navigation shell with a tables tab and an
 * orders tab, a floating new-order button, header actions and banners above the tab content. Each
 * tab view is created the first time its tab is shown and then reused. Most actions push a view
 * onto the window's stack (taking, bill, hall, shift) and pop it again through callbacks. The
 * taking callback rechecks pending drafts. Change subscriptions for shift, drafts, incoming orders
 * and the orders list are added on Loaded and removed on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core;
using Garvora.Core.Models;
using Garvora.Orders;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Navigation;
using WeldeFen.Home;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>Waiter start page: “Столики” + “Заказы”, bottom nav; detail is shell-owned.</summary>
public sealed class HomeScreen : WorkShell
{
    /// <summary>
    /// Holds the tab items; ShowTab swaps its Content between the two tab views.
    /// </summary>
    private readonly NavigationShell _nav = new();
    /// <summary>
    /// The nav shell and the new-order button share this grid's single cell, so the button floats
    /// over the tab content.
    /// </summary>
    private readonly Grid _content = new();
    /// <summary>
    /// Both views are null until their tab is first shown; after that the same instance is reused
    /// on every switch.
    /// </summary>
    private TablesView? _tables;
    private OrdersListView? _orders;

    public HomeScreen(WorkWindow window, WorkSession session)
        : base(window, session, WorkStrings.ModeWaiter)
    {
        // Only the Tables tab gets the tables label; every other tab in WaiterHomeTabs.All is
        // labelled as orders.
        foreach (var tab in WaiterHomeTabs.All)
            _nav.Items.Add(tab == WaiterHomeTab.Tables
                ? new NavItem(WaiterHomeTabs.TestId(tab), WorkStrings.TabTables, "tables")
                : new NavItem(WaiterHomeTabs.TestId(tab), WorkStrings.TabOrders, "orders"));
        // A null item passes a null TestId, and ShowTab treats that as the tables tab.
        _nav.SelectionChanged += (_, e) => ShowTab(e.Item2?.TestId);
        // Appends the signed-in person's name to the title only when Session.Me is set.
        if (session.Me is { } me)
            Scaffold.Title = $"{Scaffold.Title} · {me.Name}";
        // Passing null table and location makes StartNewOrder fall back to the location filter,
        // then to the first location.
        var newOrder = Ux.Button($"＋ {WorkStrings.NewOrder}", "fab-new-order",
            () => StartNewOrder(null, null), ButtonKind.Primary, big: true);
        // Replaces the button's initial text content with an icon-plus-text row.
        newOrder.Content = Ux.Row(new GarvoraIcon { Glyph = "\uE710", Margin = new Thickness(0, 0, 8, 0) },
            Ux.Text(WorkStrings.NewOrder, "Garvora.Text.Body", big: true));
        newOrder.HorizontalAlignment = HorizontalAlignment.Right;
        newOrder.VerticalAlignment = VerticalAlignment.Bottom;
        newOrder.Margin = new Thickness(0, 0, 24, 24);
        newOrder.MinHeight = 56;
        // The button is added after the nav, so it is drawn on top of it.
        _content.Children.Add(_nav);
        _content.Children.Add(newOrder);
        // Empty placeholder until the first tab is selected.
        _nav.Content = new ContentControl();
        SetMain(_content);
        Loaded += (_, _) =>
        {
            // Loaded can fire again after an Unloaded. Selecting only when nothing is selected
            // keeps the current tab on re-entry.
            if (_nav.SelectedItem is null)
                _nav.Select(WaiterHomeTabs.TestId(WaiterHomeTab.Tables));
            // Every handler added here is removed in Unloaded, so repeated load cycles do not
            // stack duplicate handlers.
            Session.MyShift.Changed += QueueChrome;
            Session.Drafts.Changed += QueueChrome;
            M.OrdersChanged += OnOrdersForDraft;
            // Incoming is null when incoming orders are not enabled, so its subscription and
            // refresh are skipped.
            var incoming = Session.Incoming;
            if (incoming is not null)
            {
                incoming.Changed += QueueChrome;
                incoming.RefreshAcceptingAsync();
            }
            // An initial draft check, so a pending-draft banner can appear without any prior
            // change event.
            Session.Drafts.CheckAsync();
        };
        Unloaded += (_, _) =>
        {
            Session.MyShift.Changed -= QueueChrome;
            Session.Drafts.Changed -= QueueChrome;
            M.OrdersChanged -= OnOrdersForDraft;
            var incoming = Session.Incoming;
            // Uses the same null check as Loaded, so the unsubscribe matches the subscribe.
            if (incoming is not null) incoming.Changed -= QueueChrome;
        };
    }

    protected override IEnumerable<UIElement> HeaderActions()
    {
        // The hall button is offered only when at least one location exists.
        if (M.Orders.Locations.Count > 0)
            yield return Ux.IconButton("\uE707", WorkStrings.PosHallPanelTitle, "home-open-hall-panel", OpenHall);
        yield return Ux.IconButton("\uE8FE", WorkStrings.ScanTable, "home-scan-table", () => _ = ScanTableAsync());
        var loc = PointNetworkStrings.ForLocale(Session.Locale);
        // The unread count goes into the button label; when it is zero the label is just the chat
        // title.
        var unread = Session.Lan.ShiftChat.State.TotalUnread;
        var chatLabel = unread > 0 ? $"{loc.WorkChatTitle} ({unread})" : loc.WorkChatTitle;
        var chatBtn = Ux.IconButton("\uE8BD", chatLabel, "home-open-work-chat", OpenShiftChat);
        // With unread messages, the plain icon is replaced by an icon followed by a pill showing
        // the count.
        if (unread > 0)
            chatBtn.Content = Ux.Row(
                new GarvoraIcon
                {
                    Glyph = "\uE8BD", Margin = new Thickness(0, 0, 4, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                },
                Ux.Pill(unread.ToString(), 0xFF2563EB));
        yield return chatBtn;
        yield return MyShiftEntry.Action(OpenMyShift);
        // Starts three refreshes without awaiting them: orders, tables and, if present, incoming
        // orders.
        yield return Ux.IconButton("\uE72C", WorkStrings.Refresh, null,
            () =>
            {
                M.RefreshAsync();
                Session.ReloadTablesAsync();
                Session.Incoming?.RefreshAcceptingAsync();
            });
    }

    private void ShowBill(OrderSummary o)
    {
        // The pay callback pops the bill first, so the payment view replaces the bill instead of
        // stacking on top of it.
        Window.Push(new BillView(Session, o, () => Window.Pop(), () => { Window.Pop(); OpenPayment(o); }), "bill");
    }

    private void CallBill(OrderSummary o)
    {
        // Ack the bell before showing the bill, so the tile stops calling.
        Session.Monitor.DismissWaiterAsync(o);
        ShowBill(o);
    }

    /// <summary>The shell-hosted order detail and its actions.</summary>
    protected override OrderDetailHost DetailHost()
    {
        // Closes the detail before pushing taking for the existing order. The table is looked up
        // by QrCode and is null when no code matches.
        void Change(OrderSummary o)
        {
            CloseOrder();
            OpenTaking(o.LocationId, Session.TableCodes.FirstOrDefault(t => t.Id == o.QrCode), o);
        }

        void Cancel(OrderSummary o) => _ = CancelAsync(o);
        void Bill(OrderSummary o) => ShowBill(o);
        void Transfer(OrderSummary o) => _ = TransferAsync(o);
        void Pay(OrderSummary o) => OpenPayment(o);
        // When there is no incoming service, the accept and reject handlers are passed as null.
        var inc = Session.Incoming;
        return new OrderDetailHost(
            CloseOrder, Change, Cancel, Bill, Transfer,
            OnAccept: inc is null ? null : o => inc.AcceptAsync(o),
            OnReject: Session.Incoming is null ? null : o => _ = RejectIncomingAsync(o),
            ServeFlow: true, OnPay: Pay,
            OnMarkPaid: null);
    }

    /// <summary>Reject one incoming order, with an optional reason.</summary>
    private async Task RejectIncomingAsync(OrderSummary o)
    {
        var incoming = Session.Incoming;
        // Re-reads Incoming, since it may be absent when the action runs.
        if (incoming is null) return;
        var reason = await CancelReasonDialog.AskAsync(this, OrdersStrings.RejectOrder,
            "order-reject-confirm");
        // A null reason means the dialog was dismissed. A blank reason is still a rejection, sent
        // with a null reason.
        if (reason is not null)
            await incoming.RejectAsync(o, string.IsNullOrWhiteSpace(reason) ? null : reason);
    }

    private void OpenOrdersTab() => _nav.Select(WaiterHomeTabs.TestId(WaiterHomeTab.Orders));

    /// <summary>Incoming-orders accepting bar (when enabled) + pending-draft banner above the tab content.</summary>
    protected override IEnumerable<UIElement> ExtraBanners()
    {
        // Banners are yielded in a fixed order: incoming bar, attention bar, shift reminder, then
        // the draft banner.
        if (Session.Incoming is { } incoming &&
            IncomingViews.AcceptingBar(incoming, incoming.Rows().Count, OpenOrdersTab) is { } incomingBar)
            yield return incomingBar;
        if (AttentionViews.Bar(Session.Attention,
                () => _ = AttentionViews.ShowSheetAsync(this, Session.Attention, OpenOrderById)) is { } attentionBar)
            yield return attentionBar;
        if (Session.MyShift.Ui.Reminder)
            yield return MyShiftEntry.Reminder(OpenMyShift, Session.MyShift.DismissReminderToday);
        var draft = Session.Drafts.Pending;
        if (draft is not null)
        {
            // Prefers the live table code's name and falls back to the name stored in the draft.
            var tableName = Session.TableCodes.FirstOrDefault(t => t.Id == draft.TableId)?.Name ?? draft.TableName;
            yield return DraftBannerView.Build(this, draft, tableName,
                ResumeDraft, () => Session.Drafts.DiscardAsync());
        }
    }

    /// <summary>Open your shift detail (candidate summary + this shift's work so far).</summary>
    private void OpenMyShift()
        => Window.Push(new MyShiftView(Session, () => Window.Pop()), "my-shift");

    /// <summary>A taken/edited order may be the pending draft target → refresh the banner.</summary>
    private void OnOrdersForDraft(OrdersUi ui)
        => Dispatcher.BeginInvoke(() => Session.Drafts.CheckAsync());

    private void ResumeDraft()
    {
        // TakeForResume yields nothing when no draft is pending; the method then does nothing.
        if (Session.Drafts.TakeForResume() is not { } resume) return;
        var (draft, target) = resume;
        // If the draft targets an existing order, taking reopens that order with the draft
        // applied.
        if (target is not null)
        {
            OpenTaking(target.LocationId,
                Session.TableCodes.FirstOrDefault(t => t.Id == target.QrCode), target, draft);
            return;
        }
        // No table id gives no table. An id that is not in TableCodes gets a new TableCode, whose
        // name falls back to the id.
        var table = draft.TableId is null ? null
            : Session.TableCodes.FirstOrDefault(t => t.Id == draft.TableId)
              ?? new TableCode(draft.TableId, draft.TableName ?? draft.TableId, draft.LocationId);
        OpenTaking(draft.LocationId, table, null, draft);
    }

    private void ShowTab(string? testId)
    {
        // Any id other than the orders tab, including null, shows the tables view.
        if (testId == WaiterHomeTabs.TestId(WaiterHomeTab.Orders))
        {
            var incoming = Session.Incoming;
            // The orders list shows the user's own orders and not browsing; accept and reject are
            // null without an incoming service.
            _orders ??= new OrdersListView(Session, showMine: true, showBrowsing: false, OpenOrder,
                incoming is null ? null : o => incoming.AcceptAsync(o),
                Session.Incoming is null ? null : o => _ = RejectIncomingAsync(o));
            _nav.Content = _orders;
        }
        else
        {
            // CallBill is the table tile's bill action; it dismisses the waiter call before
            // showing the bill.
            _tables ??= new TablesView(Session, OnTapTable, CallBill);
            _nav.Content = _tables;
        }
    }

    /// <summary>Tap a table by its state: active→order, a free branch code→choose or new
    /// branch, else their own new order.</summary>
    private void OnTapTable(TableView t)
    {
        // Open goes straight to the order. Choose shows a picker that can also start a new order.
        // Any other action starts a new order.
        switch (TablesLogic.TapAction(t))
        {
            case TableTapAction.Open open:
                OpenOrder(open.Order);
                break;
            case TableTapAction.Choose:
                _ = TableOrdersChooser.ShowAsync(this, Session, t, OpenOrder,
                    () => StartNewOrderForTable(t));
                break;
            default:
                StartNewOrderForTable(t);
                break;
        }
    }

    /// <summary>
    /// Falls back to a TableCode built from the tile's own id, name and location when the code is
    /// not in TableCodes.
    /// </summary>
    private void StartNewOrderForTable(TableView t) => StartNewOrder(
        Session.TableCodes.FirstOrDefault(c => c.Id == t.CodeId) ?? new TableCode(t.CodeId, t.Name, t.LocationId), t.LocationId);

    private void StartNewOrder(TableCode? table, string? locationId)
    {
        var locations = M.Orders.Locations;
        // Picks the location in priority order: the explicit id (or the table's location), then
        // the current filter, then the first location. Example: explicit null, table location "b"
        // not listed, filter "a" listed → "a".
        var locId = locations.FirstOrDefault(l => l.Id == (locationId ?? table?.LocationId))?.Id
                    ?? locations.FirstOrDefault(l => l.Id == M.Orders.LocationFilter)?.Id
                    ?? locations.FirstOrDefault()?.Id;
        // Reached only when the locations list is empty, since otherwise the last fallback returns
        // its first entry.
        if (locId is null)
        {
            GarvoraToasts.Show(Scaffold, Session.NoLocationText(WorkStrings.ErrorNoLocation));
            return;
        }
        OpenTaking(locId, table, null);
    }

    private void OpenTaking(string locationId, TableCode? table, OrderSummary? existing,
        TicketDraft? resume = null)
    {
        // On completion the taking view is popped, a message is toasted if one is returned, and
        // the drafts are rechecked.
        Window.Push(new TakingView(Session, locationId, table, existing, done =>
        {
            Window.Pop();
            if (done is not null) GarvoraToasts.Show(Scaffold, done);
            Session.Drafts.CheckAsync();
        }, resume), "taking");
    }

    private void OpenHall()
    {
        // Each hall callback pops the hall before acting, so the new view replaces it rather than
        // stacking on it.
        Window.Push(new HallPanelView(Session, () => Window.Pop(),
            (code, locationId) =>
            {
                Window.Pop();
                StartNewOrder(Session.TableCodes.FirstOrDefault(c => c.Id == code), locationId);
            },
            o => { Window.Pop(); OpenOrder(o); }), "hall");
    }

    /// <summary>Scan a table QR / 4-digit code → an open order, or offer a new one.</summary>
    private async Task ScanTableAsync()
    {
        var box = new TextBox { MinWidth = 360, FontSize = 16, Padding = new Thickness(6) };
        // Anything other than a confirmed dialog (cancel or close) leaves without resolving.
        if (await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = WorkStrings.ScanTableTitle,
                Content = Ux.Column(8, Ux.Muted(WorkStrings.ScanAlignHint), box),
                PrimaryText = WorkStrings.Confirm,
            }) is not true) return;
        // Resolves the typed text against the loaded orders, the location filter and the table
        // codes.
        var (order, result) = TablesLogic.ResolveScan(box.Text, M.Orders.Orders, M.Orders.LocationFilter,
            Session.TableCodes);
        switch (order, result)
        {
            // A resolved order wins, whatever the result value says.
            case ({ } o, _):
                OpenOrder(o);
                break;
            // Several open orders on one table code → the picker over the live table view.
            case (null, ScanResult.Multiple multi):
                // Takes the code from the first order. The live table view is matched
                // case-insensitively; if none matches, one is built from that order's data.
                var code = multi.Orders[0].QrCode ?? "";
                var view = Session.Tables.Tables.FirstOrDefault(t =>
                               string.Equals(t.CodeId, code, StringComparison.OrdinalIgnoreCase))
                           ?? new TableView(code, multi.Orders[0].QrCodeName ?? code,
                               multi.Orders[0].LocationId, multi.Orders, false);
                await TableOrdersChooser.ShowAsync(this, Session, view, OpenOrder,
                    () => StartNewOrderForTable(view));
                break;
            case (null, ScanResult.NoOrder none):
                // The table name is appended on a new line only when the scan result carries one.
                if (await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
                    {
                        Title = WorkStrings.ScanNoOrderTitle,
                        Content = new TextBlock { Text = WorkStrings.ScanNoOrderMsg + (none.Name is null ? "" : "\n" + none.Name), TextWrapping = TextWrapping.Wrap },
                        PrimaryText = WorkStrings.ScanStartNewOrder,
                    }) is true)
                {
                    // A case-insensitive match. If none is found, StartNewOrder gets null and
                    // falls back to the filter or the first location.
                    var table = Session.TableCodes.FirstOrDefault(c =>
                        string.Equals(c.Id, none.Code, StringComparison.OrdinalIgnoreCase));
                    StartNewOrder(table, table?.LocationId);
                }
                break;
        }
    }

    private async Task CancelAsync(OrderSummary o)
    {
        // Permission comes from the manager flag and the item statuses of this order, read
        // together with the currently loaded detail order.
        var permission = OrderRules.CancelPermission(
            Session.IsManager, OrderRules.ItemStatuses(o, M.Detail.Order));
        // On Deny the user only sees an info dialog with a single button, and nothing is
        // cancelled.
        if (permission == OrderCancelPermission.Deny)
        {
            await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = OrdersStrings.CancelOrderAction,
                Content = new TextBlock { Text = WorkStrings.FloorCancelOrderAskManager, TextWrapping = TextWrapping.Wrap },
                PrimaryText = WorkStrings.FloorGotIt,
                ShowSecondary = false,
            });
            return;
        }
        var reason = await CancelReasonDialog.AskAsync(this, OrdersStrings.CancelOrderAction,
            "order-cancel-confirm");
        // Same reason convention as reject. The cancel is recorded against M.ActingStaff.
        if (reason is not null)
            await M.CancelOrderAsync(o, string.IsNullOrWhiteSpace(reason) ? null : reason,
                M.ActingStaff);
    }

    /// <summary>Transfer in the from-list detail actions.</summary>
    private async Task TransferAsync(OrderSummary o)
        => await TransferDialog.ShowAsync(this, Session, o);
}
