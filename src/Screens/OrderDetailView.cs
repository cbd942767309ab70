/*
 * Builds and keeps current a WPF panel for one order: a header and status, a waiter-call strip,
 * guests, table schedule and owner row, then the claim badge, ready-to-serve card, customer,
 * notes, handoff lines, course-grouped item cards, totals, kitchen repeat, an aggregator block,
 * action buttons, a flash message, an undo bar and a pinned action bar. Each Render clears the
 * root and rebuilds the whole tree from the live order summary and the monitor's detail state.
 * Monitor, LAN and aggregator events are attached on Loaded and detached on Unloaded, and they
 * funnel through Queue so that a burst of events causes one repaint. Item status changes go to the
 * monitor controller; serving and plain cancels first register an undo offer that stays up for
 * five seconds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Bill;
using Garvora.Sync;
using Garvora.UI;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using static WeldeFen.Ui.Ux;
using Garvora.Orders.Logic;
using Garvora.Orders.State;

namespace WeldeFen.Screens;

/// <summary>
/// Host callbacks that are null hide their buttons, and _host.ServeFlow switches several parts of
/// the layout between the serve flow and the plain workflow track.
/// </summary>
public sealed class OrderDetailView : UserControl
{
    /// <summary>
    /// Shared session: supplies the monitor controller (M), LAN state and events, the locale,
    /// currency, the current user and the manager flag.
    /// </summary>
    private readonly WorkSession _session;
    /// <summary>
    /// Snapshot passed in when the view opens; it fixes OrderId and is the fallback for Live when
    /// the monitor list no longer holds the order.
    /// </summary>
    private readonly OrderSummary _summary;
    /// <summary>
    /// Supplies the callbacks (close, add items, bill, pay, accept, reject, cancel, transfer, mark
    /// paid) and the ServeFlow flag that decide which controls are built.
    /// </summary>
    private readonly OrderDetailHost _host;
    /// <summary>
    /// Cleared and refilled on every Render: the bottom-docked undo bar and pinned bar are added
    /// first, and the ScrollViewer is added last so it fills the remaining space.
    /// </summary>
    private readonly DockPanel _root = new();
    /// <summary>
    /// One-shot timer: its Tick handler stops it and drops the undo offer, so the bar lapses five
    /// seconds after the last StartUndo.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _undoTimer =
        new() { Interval = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// One-shot timer that asks the monitor to clear its flash message 2.5 seconds after the latest
    /// flash arrives.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _flashTimer =
        new() { Interval = TimeSpan.FromMilliseconds(2500) };
    /// <summary>
    /// The current undo offer: bar text plus the action that restores the previous line statuses;
    /// null while no offer is showing.
    /// </summary>
    private (string Message, Action Revert)? _undo;
    /// <summary>
    /// True while a Render is already posted to the dispatcher, so further Queue calls before it
    /// runs do nothing.
    /// </summary>
    private bool _queued;
    /// <summary>
    /// Written by Render before it builds any item row and read by ItemRow, so the Prep ahead
    /// button depends on Render setting it first.
    /// </summary>
    private bool _prepAllowed;

    /// <summary>
    /// The constructor only sets fields and timer handlers; the event subscriptions wait for Loaded
    /// so that a view taken out of the tree stops reacting.
    /// </summary>
    public OrderDetailView(WorkSession session, OrderSummary summary, OrderDetailHost host)
    {
        _session = session;
        _summary = summary;
        _host = host;
        Content = _root;
        MinWidth = 380;
        // Lapse of the undo offer: the revert is discarded and the view repaints without the bar.
        _undoTimer.Tick += (_, _) =>
        {
            _undoTimer.Stop();
            _undo = null;
            Render();
        };
        // Only the monitor's flash state is cleared here; this view repaints when the monitor
        // reports the change.
        _flashTimer.Tick += (_, _) =>
        {
            _flashTimer.Stop();
            M.ClearFlash();
        };
        // Subscribes to every source that can change what is drawn, then paints once right away so
        // the first view doesn't wait for an event.
        Loaded += (_, _) =>
        {
            M.DetailChanged += OnDetail;
            M.OrdersChanged += OnOrders;
            // PII and claim changes can show or hide the guest-PII note and the claim badge, so
            // they repaint through Queue.
            _session.Lan.PiiChanged += Queue;
            _session.Lan.ClaimsChanged += Queue;
            _session.Lan.OrderDeltaReceived += OnOrderDelta;
            // The aggregator subscription only exists when the session has an Incoming part;
            // Unloaded repeats the same check to detach it.
            if (_session.Incoming is { } incoming)
            {
                incoming.Aggregators.Controller.Changed += Queue;
            }
            Render();
        };
        // Detaches exactly the handlers attached in Loaded and stops both timers, so no tick
        // repaints or clears a flash after the view leaves the tree.
        Unloaded += (_, _) =>
        {
            M.DetailChanged -= OnDetail;
            M.OrdersChanged -= OnOrders;
            _session.Lan.PiiChanged -= Queue;
            _session.Lan.ClaimsChanged -= Queue;
            _session.Lan.OrderDeltaReceived -= OnOrderDelta;
            if (_session.Incoming is { } incoming)
            {
                incoming.Aggregators.Controller.Changed -= Queue;
            }
            _undoTimer.Stop();
            _flashTimer.Stop();
        };
    }

    // This order changed remotely: repaint so the edit shows without a manual refresh.
    private void OnOrderDelta(string orderId)
    {
        // The id comparison ignores case; deltas for any other order are dropped.
        if (string.Equals(orderId, _summary.OrderId, StringComparison.OrdinalIgnoreCase))
        {
            Queue();
        }
    }

    /// <summary>
    /// Fixed for the life of the view, because it comes from the constructor snapshot and not from
    /// Live.
    /// </summary>
    public string OrderId => _summary.OrderId;

    private OrdersMonitorController M => _session.Monitor;

    /// <summary>
    /// Looks up the order in the monitor's current list by exact id each time it is read and falls
    /// back to the constructor snapshot when no row matches.
    /// </summary>
    private OrderSummary Live => M.Orders.Orders.FirstOrDefault(o => o.OrderId == _summary.OrderId)
        ?? _summary;

    /// <summary>
    /// Any change to the orders list repaints; the list argument itself is not used because Render
    /// reads M directly.
    /// </summary>
    private void OnOrders(OrdersUi _) => Queue();

    /// <summary>
    /// Runs on the dispatcher; a close request hands off to the host and skips the repaint, since
    /// the view is going away.
    /// </summary>
    private void OnDetail(DetailUi d)
    {
        Dispatcher.BeginInvoke(() =>
        {
            if (d.CloseRequested)
            {
                _host.OnClose();
                return;
            }
            // Stop then Start restarts the 2.5 s countdown, so each new flash gets its full
            // display time even if an older one was still counting.
            if (d.Flash != null) { _flashTimer.Stop(); _flashTimer.Start(); }
            Queue();
        });
    }

    /// <summary>
    /// Coalesces repaint requests: the first call posts one Render, and later calls before it runs
    /// return at once.
    /// </summary>
    private void Queue()
    {
        if (_queued) return;
        _queued = true;
        Dispatcher.BeginInvoke(() =>
        {
            // The flag is cleared before Render runs, so an event raised during the repaint posts
            // another one instead of being lost.
            _queued = false;
            Render();
        });
    }

    // -------------------------------------------------------------------
    // Render.
    // -------------------------------------------------------------------
    private void Render()
    {
        // o is the live list summary, while order is the loaded detail after LAN decoration and
        // may be null while loading; most fields prefer order and fall back to o.
        var o = Live;
        var detail = M.Detail;
        var order = _session.Lan.DecorateOrderDetail(detail.Order);
        var currency = _session.CurrencyOf(o.LocationId);
        var names = M.Orders.MenuNames;
        // The full order's status wins over the list summary's; Blank later maps a missing status
        // to "new".
        var status = order?.Status ?? o.Status;
        // A waiter call whose order id is in the acknowledged set is drawn as claimed.
        var claimed = M.Orders.AcknowledgedWaiterCalls.Contains(o.OrderId);
        var pii = PointNetworkStrings.ForLocale(_session.Locale);

        // The whole tree is rebuilt, so no control from the previous paint survives; any state
        // must live in fields or in M.
        _root.Children.Clear();

        var host = new StackPanel { Margin = new Thickness(16) };

        var close = Ux.IconButton(
            "\uE711",
            WorkStrings.Cancel,
            null,
            _host.OnClose);
        // Status pill on the right of the header, next to the close button; the label also depends
        // on the order type.
        var statusRow = Ux.Row(
            Ux.Pill(
                OrderDisplay.StatusLabel(M.Strings, Blank(status), o.OrderType),
                OrderDisplay.StatusColor(Blank(status)),
                null),
            close);
        var header = Ux.Row(Ux.Text($"{OrdersStrings.OrderNumber}{o.OrderNumber}", "Garvora.Text.Headline", null, true, false));
        // The QR code name, when present, follows the order number in muted text.
        if (!string.IsNullOrWhiteSpace(o.QrCodeName))
        {
            header.Children.Add(Ux.Muted("  (" + o.QrCodeName + ")"));
        }
        host.Children.Add(Ux.Split(
            Ux.Column(0, header, Ux.Caption(o.OrderId)),
            statusRow));
        // Colour and label follow the claim state: claimed shows the acknowledged text, an
        // unclaimed active call in the serve flow shows its reason, and otherwise the generic
        // calling text.
        if (o.WaiterCallActive)
        {
            var callColor = claimed ? 0xFF22C55Eu : 0xFFEF4444u;
            var callLabel = (claimed
                ? OrdersStrings.WaiterAcknowledged
                : _host.ServeFlow && order?.WaiterCall is { } call && call.Active
                    ? WaiterCalls.ReasonLabel(call.Reason, M.Strings)
                    : OrdersStrings.WaiterCalling);
            // Once claimed there is nothing to dismiss, so an empty TextBlock fills the right side
            // of the Split.
            UIElement dismiss = claimed
                ? new TextBlock()
                : Ux.Button(
                    OrdersStrings.DismissWaiter,
                    null,
                    () => M.DismissWaiterAsync(o),
                    ButtonKind.Normal);
            // The same colour is used at 0.1 opacity for the background and full opacity for the
            // text.
            host.Children.Add(new Border
            {
                Background = Argb(callColor, 0.1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 8, 0, 0),
                Child = Ux.Split(
                    Ux.Text(
                        "🔔 " + callLabel,
                        "Garvora.Text.Body",
                        Argb(callColor, 1),
                        true,
                        true),
                    dismiss),
            });
        }

        // How many guests the order is for.
        var guests = order?.Guests ?? o.Guests;
        // The pattern excludes both null and zero, so a zero guest count shows no line.
        if (guests is > 0)
        {
            var guestsText = Ux.Muted(
                OrdersStrings.GuestsLabel(guests.Value));
            host.Children.Add(Ux.Group("order-guests", guestsText, guestsText.Text));
        }

        // Course firing and the table schedule are only offered in the serve
        // flow to whoever may fire courses on this order.
        var canFireCourse = _host.ServeFlow &&
            Coursing.CanFireCourse(order?.Waiter?.Sub ?? o.WaiterSub,
                _session.Me?.Sub, _session.IsManager);
        var tableAt = Coursing.TableScheduledFor(order);
        // The row needs a loaded dine-in order, where a missing type on both order and summary
        // counts as dine-in, and either the fire right or an existing schedule; a user without the
        // right sees an existing schedule with a disabled button.
        if (order is not null &&
            (order.OrderType ?? o.OrderType ?? "dine-in") == "dine-in" &&
            (canFireCourse || tableAt != null))
        {
            // A parseable schedule shows as a "set" clock text relative to now; a null or
            // unparseable value shows the plain action label.
            var sched = Coursing.ParseIsoMs(tableAt) is { } sm
                ? OrdersStrings.TableScheduleSet(
                    Coursing.ScheduleClock(sm, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()))
                : OrdersStrings.TableScheduleAction;
            var tableSched = Button(
                "🕒 " + sched,
                "order-table-schedule",
                () => AskTableScheduleAsync(o, tableAt),
                ButtonKind.Normal,
                canFireCourse && !detail.PendingOrderAction);
            tableSched.HorizontalAlignment = HorizontalAlignment.Left;
            tableSched.Margin = new Thickness(0, 6, 0, 0);
            host.Children.Add(tableSched);
        }

        // Who this order belongs to — shown with a "Take order" button while
        // the slip may be taken over.
        var canTake = _host.ServeFlow && ServeFlow.CanTakeOrder(
            _session.Me?.Sub, order?.Waiter?.Sub ?? o.WaiterSub,
            _session.IsManager);
        // The full order's waiter name wins when it isn't blank; otherwise the summary's name is
        // used.
        var waiter = !string.IsNullOrWhiteSpace(order?.Waiter?.Name) ? order!.Waiter!.Name : o.WaiterName;
        // In practice this is serve flow and (a name to show or a takeover allowed); an empty
        // TextBlock fills whichever side is missing.
        if ((_host.ServeFlow || canTake) && (!string.IsNullOrWhiteSpace(waiter) || canTake))
        {
            var who = string.IsNullOrWhiteSpace(waiter)
                ? new TextBlock()
                : Ux.Muted(OrdersStrings.OrderWaiterLabel(waiter));
            // Taking the order also needs a signed-in user, whose sub and name go to the monitor;
            // it is disabled while an order action is pending.
            UIElement take = canTake && _session.Me is { } me
                ? Ux.Button(
                    OrdersStrings.TakeOrderAction,
                    "order-take",
                    () => M.TakeOrderAsync(o, me.Sub, me.Name),
                    ButtonKind.Normal,
                    !detail.PendingOrderAction)
                : new TextBlock();
            var row = Ux.Split(who, take);
            row.Margin = new Thickness(0, 8, 0, 0);
            host.Children.Add(row);
        }
        host.Children.Add(Ux.Divider());

        // A loaded order is always shown, even while a reload runs or after an error; the spinner
        // and error text only appear when there is no order at all.
        if (detail.Loading && order == null)
            host.Children.Add(new LoadingBox());
        else if (detail.Error != null && order == null)
            host.Children.Add(Ux.Text(OrdersStrings.ErrorPrefix + ": " + detail.Error,
                                      "Garvora.Text.Body", Rgb(0xDC2626, 1), false, true));
        else if (order != null)
        {
            // "Waiter X has claimed this order" — on a placed order, so no two
            // waiters answer for the same table.
            if (string.Equals(status, "placed", StringComparison.OrdinalIgnoreCase))
            {
                var claim = _session.Lan.ClaimFor(o.OrderId);
                if (claim is not null && !string.IsNullOrWhiteSpace(claim.ByName))
                {
                    var badge = Ux.Pill(
                        pii.ClaimBy.Replace("{name}", claim.ByName),
                        0xFF0284C7u,
                        null);
                    badge.Margin = new Thickness(0, 0, 0, 8);
                    host.Children.Add(badge);
                }
            }

            // In the serve flow, lines that are ready to serve are called out
            // on top of the detail.
            if (_host.ServeFlow)
            {
                // The card appears only in the serve flow and only when at least one line is
                // ready; a null list is skipped by the pattern as well.
                var ready = ServeFlow.ReadyToServe(order.Items);
                if (ready is { Count: > 0 })
                {
                    host.Children.Add(ToServe(ready, names, detail));
                }
            }

            // Only non-blank parts are joined, e.g. a name and phone give "name · phone" and a
            // name alone gives just the name.
            if (order.Customer is { } c && (!string.IsNullOrWhiteSpace(c.Name) || !string.IsNullOrWhiteSpace(c.Phone)))
            {
                host.Children.Add(Ux.Muted(
                    string.Join(" · ", new[] { c.Name, c.Phone }.Where(x => !string.IsNullOrWhiteSpace(x)))));
            }
            else if (WorkLanModels.IsOrderGuestPiiHidden(
                         o.OrderId, o, order, _session.Lan.Entries, _session.Lan.Status.HasPiiRight))
            {
                // This register doesn't hold the PII right. Say why the name
                // and phone aren't on the ticket.
                host.Children.Add(Ux.Muted(pii.GuestPiiHidden));
            }

            if (!string.IsNullOrWhiteSpace(order.Notes))
            {
                // The notes the customer left on the order.
                host.Children.Add(Ux.Text("✎ " + order.Notes, "Garvora.Text.Body", Rgb(0x6D28D9, 1), false, true));
            }

            // Handoff lines come from the order in the current UI language; the curbside line is
            // expected first and the pickup shelf line last.
            var handoff = OrderHandoff.Of(order);
            var handoffLines = OrderHandoff.PrintLines(
                handoff,
                HandoffLabels.ForLanguage(GarvoraLanguage.Current));
            for (var i = 0; i < handoffLines.Count; i++)
            {
                var last = i == handoffLines.Count - 1;
                var isCurbside = i == 0 && handoff.Curbside != null;
                var isShelf = handoff.PickupShelf != null && last;
                var handoffText = Ux.Text(
                    (isCurbside ? "🚗 " : isShelf ? "📦 " : "🍴 ") + handoffLines[i],
                    "Garvora.Text.Body",
                    isCurbside && handoff.Curbside!.Arrived
                        ? Rgb(0x059669, 1)
                        : null,
                    true,
                    true);
                host.Children.Add(Ux.Group(
                    isCurbside ? "order-detail-curbside" : isShelf ? "order-detail-shelf" : "order-detail-cutlery",
                    handoffText,
                    handoffText.Text));
            }

            host.Children.Add(Ux.Section(OrdersStrings.OrderItems));
            // Lines grouped by course; each course gets its own header.
            var groups = Coursing.CourseGroups(order.Items);
            _prepAllowed = false;
            if (groups.Count == 0)
            {
                foreach (var it in order.Items)
                {
                    host.Children.Add(ItemRow(o, it, currency, names, detail));
                }
            }
            else
            {
                // Scheduled fire times are parsed once here and then looked up per course for each
                // header.
                var fires = Coursing.KitchenFireAtOf(order.KitchenFireAt);
                _prepAllowed = canFireCourse;
                foreach (var g in groups)
                {
                    host.Children.Add(CourseHeader(
                        o,
                        g,
                        canFireCourse,
                        g.HeldLineIds.Any(detail.PendingItemActions.Contains),
                        Coursing.KitchenFireAtFor(fires, g.Course),
                        detail.PendingOrderAction,
                        order.Items));
                    foreach (var it in g.Items)
                    {
                        host.Children.Add(ItemRow(o, it, currency, names, detail));
                    }
                }
            }
            host.Children.Add(Ux.Divider());

            // The total leaves out lines whose effective status is cancelled or rejected, e.g.
            // lines of 10, 5 (cancelled) and 3 give 13.
            var total = order.Items
                .Where(i =>
                {
                    var st = OrderAcceptance.EffectiveWorkflowStatus(i);
                    return st != "cancelled" && st != "rejected";
                })
                .Sum(i => i.TotalPrice);
            host.Children.Add(Split(
                Ux.Title(OrdersStrings.Total),
                Ux.Text(OrderDisplay.FormatPrice(total, currency), "Garvora.Text.Title", null, true, true)));
            // The unconfirmed amount is shown on its own line with a "+" and is not added to the
            // total above.
            if (order.UnconfirmedAmount > 0)
            {
                host.Children.Add(Split(
                    Ux.Text(OrdersStrings.Unconfirmed, "Garvora.Text.Body", Rgb(0xDC2626, 1), false, true),
                    Ux.Text("+" + OrderDisplay.FormatPrice(order.UnconfirmedAmount, currency),
                            "Garvora.Text.Body", Rgb(0xDC2626, 1), false, true)));
            }

            // Kitchen repeat: reprint to the kitchen without changing lines.
            if (canFireCourse && Coursing.CanRepeatToKitchen(order.Items))
            {
                var repeat = Button(
                    "🔁 " + OrdersStrings.KitchenReprintAction,
                    "order-kitchen-reprint",
                    () => M.RepeatToKitchenAsync(o, _session.Me?.Name),
                    ButtonKind.Normal,
                    !detail.PendingOrderAction);
                var repeatGroup = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
                repeatGroup.Children.Add(repeat);
                // The "last sent" note needs both a reprint record and a parseable time; it shows
                // the count, the clock and " · name" when the record carries who sent it.
                if (Coursing.KitchenReprintOf(order.KitchenReprint) is { } last &&
                    Coursing.ParseIsoMs(last.At) is { } at)
                {
                    var sent = OrdersStrings.KitchenReprintNote(
                        last.N,
                        Coursing.ScheduleClock(at, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
                    var sentNote = Ux.Caption(sent + (last.By is { } by ? " · " + by : ""));
                    repeatGroup.Children.Add(Ux.Group(
                        "order-kitchen-reprint-note",
                        sentNote,
                        sentNote.Text));
                }
                host.Children.Add(repeatGroup);
            }
        }

        // The aggregator block is shown only when the order has a channel, and is built even when
        // the full order hasn't loaded.
        if (WorkAggregatorBlock.ChannelOf(_session, o) is not null)
        {
            host.Children.Add(WorkAggregatorBlock.Build(this, _session, o, order, status));
        }
        // The action buttons are built for every state, including loading and error, from the
        // summary and status.
        host.Children.Add(Actions(o, status, detail));
        var flash = detail.Flash;
        if (flash != null)
        {
            host.Children.Add(new Border
            {
                Margin = new Thickness(0, 12, 0, 0),
                Padding = new Thickness(10),
                CornerRadius = new CornerRadius(8),
                Background = Rgb(0x2563EB, .12),
                Child = Ux.Text(flash, "Garvora.Text.Body", null, false, true)
            });
        }

        // Undo bar — bottom until the offer lapses (5 s).
        if (_undo is var u && u != null)
        {
            var undoBar = new Border
            {
                Background = Rgb(0x1F2937, 1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 4, 4, 4),
                Margin = new Thickness(12),
                Child = Ux.Split(
                    Ux.Text(u.Value.Message, "Garvora.Text.Body", Brushes.White, false, true),
                    Ux.Button(OrdersStrings.UndoAction, "order-undo", () =>
                    {
                        _undoTimer.Stop();
                        _undo = null;
                        u.Value.Revert();
                        Render();
                    }))
            };
            var undoGroup = Ux.Group("order-undo-bar", undoBar, u.Value.Message);
            // Docked at the bottom before the pinned bar, so it sits beneath it at the very bottom
            // of the view.
            DockPanel.SetDock(undoGroup, Dock.Bottom);
            _root.Children.Add(undoGroup);
        }
        // The pinned action bar sits between the undo bar (outermost) and the
        // scrollable detail, so Add / Bill / Pay stay one tap away on a long order.
        if (PinnedBar(o, status, detail) is { } pinned)
        {
            DockPanel.SetDock(pinned, Dock.Bottom);
            _root.Children.Add(pinned);
        }
        // Added last, so the DockPanel gives the scrollable detail whatever space the bottom bars
        // leave.
        _root.Children.Add(new ScrollViewer { Content = host, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
    }

    // -------------------------------------------------------------------
    // Add items · Bill · Pay.
    // -------------------------------------------------------------------
    // A paid or cancelled order keeps only Pay (unless paid) on its bar.
    private bool HasPinnedBar(string status) =>
        !(status is "paid" or "cancelled") && (_host.OnAddItems != null || _host.OnShowBill != null)
        || status != "paid" && _host.OnPay != null;

    /// <summary>
    /// Returns null when HasPinnedBar is false. Its three button conditions mirror HasPinnedBar,
    /// and Actions leaves out the same buttons when the bar exists, so the two must be changed
    /// together.
    /// </summary>
    private UIElement? PinnedBar(OrderSummary o, string status, DetailUi detail)
    {
        if (!HasPinnedBar(status)) return null;

        var busy = detail.PendingOrderAction;
        var terminal = status is "paid" or "cancelled";
        var grid = new EqualColumns();
        // Add items and Pay are disabled while an order action is pending; Bill stays enabled.
        if (!terminal && _host.OnAddItems is { } addItems)
            grid.Add(Button("＋ " + OrdersStrings.AddItems, "order-add-items",
                                     () => addItems(o), ButtonKind.Normal, !busy));
        if (!terminal && _host.OnShowBill is { } bill)
            grid.Add(Button("🧾 " + WorkStrings.BillBillAction, "order-bill",
                                     () => bill(o)));
        if (status != "paid" && _host.OnPay is { } pay)
            grid.Add(Paid(Button(OrdersStrings.PayAndClose, "order-pay",
                                     () => pay(o), ButtonKind.Normal, !busy)));
        // The pinned bar's buttons get a finger-friendly 48 px height.
        foreach (var child in grid.Panel.Children)
        {
            if (child is Button b) b.MinHeight = Ux.Touch;
        }

        return new Border
        {
            Padding = new Thickness(16, 8, 16, 8),
            BorderThickness = new Thickness(0, 1, 0, 0),
            BorderBrush = Rgb(0x1F2937, .12),
            Background = System.Windows.SystemColors.WindowBrush,
            Child = grid.Panel
        };
    }

    /// <summary>
    /// Builds the ready-to-serve card: a title with the ready count, lines grouped by guest, a
    /// Served button per line and a serve-all button when there is more than one line.
    /// </summary>
    private UIElement ToServe(
        IReadOnlyList<OrderItem> items,
        MenuNames names,
        DetailUi detail)
    {
        var card = new StackPanel();
        card.Children.Add(Ux.Text(
            OrdersStrings.ToServeTitle(items.Count),
            "Garvora.Text.Title",
            Argb(0xFFB45309, 1),
            true,
            true));
        foreach (var (guest, guestLines) in Coursing.GroupReadyByGuest(items))
        {
            // A negative guest key gets no header; 0 is labelled the whole table and higher
            // numbers get a guest badge.
            if (guest >= 0)
            {
                var head = Ux.Text(
                    guest == 0
                        ? OrdersStrings.GuestWholeTable
                        : OrdersStrings.GuestBadge(guest),
                    "Garvora.Text.Caption",
                    Rgb(0x0369A1, 1),
                    true,
                    true);
                card.Children.Add(Ux.Group("to-serve-guest-" + guest, head, head.Text));
            }
            foreach (var it in guestLines)
            {
                var row = Ux.Column(0,
                    Ux.Text(QtyFormat.FormatLineQtySuffixed(it.Quantity, it.SoldByWeight == true) + " " + NameOf(it, names),
                                           "Garvora.Text.Body", null, true, true));
                if (!string.IsNullOrWhiteSpace(it.Note))
                {
                    row.Children.Add(Ux.Text("✎ " + it.Note, "Garvora.Text.Caption",
                                                   Rgb(0x6D28D9, 1), false, true));
                }
                // The undo map records the line's current effective status, so Undo puts the line
                // back exactly where it was; the button is disabled while that line has a pending
                // action.
                var deliver = Button(
                    OrdersStrings.ServedAction,
                    "serve-line-" + it.LineId,
                    () => ServeLines(
                        new Dictionary<string, string>
                        {
                            [it.LineId] = OrderAcceptance.EffectiveWorkflowStatus(it)
                        }),
                    ButtonKind.Primary,
                    enabled: !detail.PendingItemActions.Contains(it.LineId));
                var rowWrap = Ux.Split(row, deliver);
                rowWrap.Margin = new Thickness(0, 6, 0, 0);
                card.Children.Add(rowWrap);
            }
        }
        // ToDictionary keys by LineId, so the ready lines must have distinct line ids; the button
        // is enabled only when none of them has a pending action.
        if (items.Count > 1)
        {
            var all = Button(
                OrdersStrings.ServeAllReady(items.Count),
                "serve-all-ready",
                () => ServeLines(items.ToDictionary(i => i.LineId, i => OrderAcceptance.EffectiveWorkflowStatus(i))),
                ButtonKind.Normal,
                enabled: items.All(i => !detail.PendingItemActions.Contains(i.LineId)));
            all.Margin = new Thickness(0, 8, 0, 0);
            all.HorizontalAlignment = HorizontalAlignment.Stretch;
            card.Children.Add(all);
        }
        return Ux.Group(
            "order-to-serve",
            new Border
            {
                Background = Rgb(0xEAB308, .12),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 12),
                Child = card
            },
            OrdersStrings.ToServeTitle(items.Count));
    }

    /// <summary>
    /// Marks the given lines served and offers undo. The revert restores each line's previous
    /// status, sending one batch per distinct previous status: {a: ready, b: ready, c: preparing}
    /// gives one batch of a and b to "ready" and one of c to "preparing".
    /// </summary>
    private void ServeLines(IReadOnlyDictionary<string, string> previous)
    {
        // Live is read once here, and the revert closure uses the same summary.
        var o = Live;
        // The returned task is not awaited, so the undo bar appears right away without waiting for
        // the status change to finish.
        Batch(o, previous.Keys.ToList(), "served");
        StartUndo(
            OrdersStrings.ServedUndoMsg(previous.Count),
            () =>
            {
                foreach (var group in previous.GroupBy(kv => kv.Value, kv => kv.Key))
                    Batch(o, group.ToList(), group.Key);
            });
    }

    // The same transition for every line of a selection: the LAN ticket sync
    // is told first, then the serve flow changes the lines in one call and
    // otherwise each line is changed on its own.
    private Task Batch(OrderSummary o, IReadOnlyList<string> lineIds, string status)
    {
        foreach (var id in lineIds)
        {
            _session.Lan.TicketSync.PublishStatusChange(o.LocationId, o.OrderId, id, status);
        }
        return _host.ServeFlow
            ? M.ChangeItemsStatusAsync(o, lineIds, status)
            : Task.WhenAll(lineIds.Select(id => M.ChangeItemStatusAsync(o, id, status)));
    }

    /// <summary>
    /// A new offer replaces any earlier one, whose revert is then lost; restarting the timer gives
    /// the new message its full five seconds, and Render draws the bar.
    /// </summary>
    private void StartUndo(string message, Action revert)
    {
        _undo = (message, revert);
        _undoTimer.Stop();
        _undoTimer.Start();
        Render();
    }

    // The elapsed "held & waiting" note on a held course header. Null while
    // there is no wait to show.
    private UIElement? WaitLine(CourseGroup g, IReadOnlyList<OrderItem>? items)
    {
        if (CourseHold.HeldCourseWaitMin(items ?? g.Items, g.Course,
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) is not { } min)
        {
            return null;
        }
        // 30 minutes is the cut-off: 29 keeps the normal colour, and 30 switches to the overdue
        // colour and passes true as the fourth Ux.Text argument.
        var overdue = min >= 30;
        var tb = Ux.Text(
            OrdersStrings.CourseFireWaiting(min),
            "Garvora.Text.Caption",
            Rgb(overdue ? 0xDC2626u : 0xB45309u, 1),
            overdue,
            true);
        return Ux.Group("order-course-wait-" + g.Course, tb, tb.Text);
    }

    // "Course N" header. A held course shows its wait and its scheduled fire
    // time, and — where firing is allowed — a 🕒 schedule button and the
    // "Fire Course N" button.
    private UIElement CourseHeader(OrderSummary live, CourseGroup g, bool canFire, bool pending, string? fireAt = null, bool orderPending = false, IReadOnlyList<OrderItem>? items = null)
    {
        var held = g.HeldLineIds.Count > 0;
        var label = Ux.Text(
            held ? OrdersStrings.CourseHeld(g.Course) : OrdersStrings.CourseLabel(g.Course),
            "Garvora.Text.Title",
            held ? Rgb(0xB45309, 1) : null,
            true,
            true);
        UIElement labelCol = label;
        if (held && WaitLine(g, items) is { } wait)
        {
            labelCol = Ux.Column(0, labelCol, wait);
        }
        // The scheduled fire time is shown only for a held course whose fireAt parses.
        if (held && Coursing.ParseIsoMs(fireAt) is { } at)
        {
            var when = OrdersStrings.FireAtSet(Coursing.ScheduleClock(
                at, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            var caption = Ux.Text(
                "🕒 " + when,
                "Garvora.Text.Caption",
                Rgb(0xB45309, 1),
                false,
                true);
            labelCol = Ux.Column(0, labelCol, Ux.Group("order-fire-at-label-" + g.Course, caption, caption.Text));
        }
        UIElement actions = new TextBlock();
        // The 🕒 button is disabled by a pending line action or a pending order action; the fire
        // button only by a pending line action.
        if (held && canFire)
        {
            var clock = Button(
                "🕒",
                "order-fire-at-" + g.Course,
                () => AskCourseFireAtAsync(live, g.Course, fireAt),
                ButtonKind.Normal,
                enabled: !pending && !orderPending);
            clock.Margin = new Thickness(0, 0, 6, 0);
            var fire = Button(
                "🔥 " + OrdersStrings.FireCourse(g.Course),
                "order-fire-course-" + g.Course,
                () =>
                {
                    // Fires only the group's held line ids, and the task is discarded.
                    _ = M.FireCourseAsync(live, g.HeldLineIds);
                },
                ButtonKind.Primary,
                enabled: !pending);
            actions = Ux.Row(clock, fire);
        }

        var header = Ux.Split(labelCol, actions);
        header.Margin = new Thickness(0, 6, 0, 6);
        return Ux.Group("order-course-" + g.Course, header, label.Text);
    }

    // "Table time": the same time chooser as a course 🕒, but it sets the
    // schedule for the whole table.
    private async Task AskTableScheduleAsync(
        OrderSummary live,
        string? current)
    {
        // Only the table schedule rolls a past time to tomorrow; the course chooser below doesn't.
        var result = await ScheduleTimeDialog.AskAsync(
            this,
            OrdersStrings.TableScheduleTitle,
            OrdersStrings.TableScheduleHint,
            Coursing.ParseIsoMs(current),
            "order-table-schedule",
            rollToTomorrow: true);
        if (result is { } choice)
        {
            await M.SetTableScheduleAsync(live, choice.Unix);
        }
    }

    /// <summary>
    /// Same flow as the table chooser, but the time is stored per course and a past time is not
    /// moved to tomorrow.
    /// </summary>
    private async Task AskCourseFireAtAsync(
        OrderSummary live,
        int course,
        string? current)
    {
        var result = await ScheduleTimeDialog.AskAsync(
            this,
            OrdersStrings.FireAtTitle(course),
            OrdersStrings.FireAtHint,
            Coursing.ParseIsoMs(current),
            "order-fire-at",
            rollToTomorrow: false);
        if (result is { } choice)
        {
            await M.SetCourseFireAtAsync(live, course, choice.Unix);
        }
    }

    /// <summary>
    /// Builds one line's card: quantity, name and price, option captions, the note, badges for
    /// guest, course and prep ahead, the Prep ahead button, input values, the status pill with a
    /// spinner while pending, and the workflow controls for the current flow.
    /// </summary>
    private UIElement ItemRow(OrderSummary live, OrderItem item, string currency, MenuNames names, DetailUi detail)
    {
        // The row is colour-keyed by workflow status — the effective status, so
        // a kitchen-rejected line reaches the terminal paint.
        var status = OrderAcceptance.EffectiveWorkflowStatus(item);
        var step = ServeFlow.WorkflowStep(status);
        var terminal = step == -1;
        // Terminal lines are tested first, so step -1 never reaches the switch; step 0 or any
        // other value leaves bg null and keeps the themed surface.
        uint? bg = terminal ? 0xFFEF4444u : step switch
        {
            3 => 0xFF22C55Eu,
            2 => 0xFFF59E0Bu,
            1 => 0xFF3B82F6u,
            _ => null
        };
        var pending = detail.PendingItemActions.Contains(item.LineId);
        var nameText = Ux.Text(NameOf(item, names), "Garvora.Text.Body",
            terminal ? Rgb(0xEF4444, 1) : null, false, true);
        // Terminal lines get strikethrough on the name and the price, so a cancelled or rejected
        // line stays visible.
        if (terminal) nameText.TextDecorations = TextDecorations.Strikethrough;
        var priceText = Ux.Text(OrderDisplay.FormatPrice(item.TotalPrice, currency),
            "Garvora.Text.Body", null, true, true);
        if (terminal) priceText.TextDecorations = TextDecorations.Strikethrough;
        var col = Ux.Column(2,
            Ux.Split(
                Ux.Row(Ux.Text(QtyFormat.FormatLineQtySuffixed(item.Quantity, item.SoldByWeight == true) + "  ",
                                      "Garvora.Text.Body", null, true, true),
                       nameText),
                priceText));

        var options = new List<string>();
        // Option names come from the loaded menu map; an unknown id shows as is.
        if (item.Variants is { Count: > 0 } variants)
        {
            // Variant values, addons and modifier types and ids are each looked up in the menu
            // option names; the captions are joined with " · ", and modifiers read "type: a, b".
            options.Add(string.Join(", ", variants.Values
                .Select(n => names.Options.GetValueOrDefault(n, n))));
        }
        if (item.Addons is { Count: > 0 } addons)
        {
            options.Add(string.Join(", ", addons.Select(a => names.Options.GetValueOrDefault(a, a))));
        }
        if (item.Modifiers is not null)
        {
            foreach (var (type, ids) in item.Modifiers)
            {
                options.Add(names.Options.GetValueOrDefault(type, type) + ": " +
                            string.Join(", ", ids.Select(id => names.Options.GetValueOrDefault(id, id))));
            }
        }
        if (options.Count > 0)
        {
            col.Children.Add(Ux.Caption(string.Join(" · ", options)));
        }
        if (!string.IsNullOrWhiteSpace(item.Note))
        {
            var note = Ux.Text(item.Note, "Garvora.Text.Caption", Rgb(0x6D28D9, 1), false, true);
            note.FontStyle = FontStyles.Italic;
            col.Children.Add(Ux.Group("item-note-" + item.LineId, note, item.Note));
        }
        var extras = new WrapPanel();
        // Guest 0 or a missing guest number gets no badge here.
        if (item.GuestNo is > 0)
        {
            extras.Children.Add(Ux.Pill(
                OrdersStrings.GuestBadge(item.GuestNo),
                0xFF0369A1u,
                "item-guest-" + item.LineId));
        }
        // Course badge: a held line gets the held badge, a line for a later
        // course gets its course number. A held line may also be prepped ahead.
        var crs = Coursing.EffectiveCourse(item);
        // A held line always gets the held badge with its course; otherwise only courses above 1
        // get a badge, e.g. an unheld line in course 2 shows the course 2 label and course 1 shows
        // none.
        var courseBadge = Coursing.IsHeldLine(item)
            ? OrdersStrings.CourseHeld(crs)
            : crs > 1 ? OrdersStrings.CourseLabel(crs) : null;
        if (courseBadge != null)
        {
            extras.Children.Add(Ux.Pill(
                courseBadge,
                Coursing.IsHeldLine(item) ? 0xFFB45309u : 0xFF6B7280u,
                "item-course-" + item.LineId));
        }
        if (CourseHold.IsPrepAheadLine(item))
        {
            extras.Children.Add(Ux.Pill(
                OrdersStrings.PrepBadge,
                0xFF7C3AEDu,
                "item-prep-ahead-badge-" + item.LineId));
        }
        if (extras.Children.Count > 0)
        {
            col.Children.Add(extras);
        }
        // Shown only for held lines, and only when this Render found course groups and the user
        // may fire courses.
        if (_prepAllowed && Coursing.IsHeldLine(item))
        {
            var prep = Button(
                OrdersStrings.PrepAhead,
                "item-prep-ahead-" + item.LineId,
                () => { _ = M.PrepAheadAsync(live, new[] { item.LineId }); },
                enabled: !pending);
            prep.Margin = new Thickness(0, 4, 0, 0);
            prep.HorizontalAlignment = HorizontalAlignment.Left;
            col.Children.Add(prep);
        }
        foreach (var iv in item.InputValues ?? new List<OrderInputValue>())
        {
            // An empty value falls back to the last path segment of the file key, e.g.
            // "uploads/a/photo.jpg" gives "photo.jpg"; entries that are still empty are skipped.
            var val = !string.IsNullOrEmpty(iv.Value) ? iv.Value : (iv.FileKey ?? "").Split('/').Last();
            if (!string.IsNullOrEmpty(val))
            {
                col.Children.Add(Ux.Text("✎ " + (iv.Label ?? iv.FieldId) + ": " + val,
                                                   "Garvora.Text.Caption", Rgb(0x6D28D9, 1), false, true));
            }
        }
        var badges = Ux.Row(ItemStatusBadge(status));
        if (pending)
        {
            badges.Children.Add(new Spinner { Width = 16, Height = 16, Margin = new Thickness(8, 0, 0, 0) });
        }
        col.Children.Add(badges);
        // The serve flow gets forward-only icons with a menu for stepping back; otherwise the
        // toggling three-step track is used.
        col.Children.Add(_host.ServeFlow
            ? ServeWorkflowRow(live, item, status, !pending)
            : WorkflowIconsRow(live, item, step, terminal, !pending));

        var card = new Border { Child = col, CornerRadius = new CornerRadius(8), Padding = new Thickness(10),
                                Margin = new Thickness(0, 0, 0, 8) };
        // The card starts from the theme surface brush; when the status has a tint, the local
        // brush at 0.08 opacity replaces it.
        card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        if (bg is { } c) card.Background = Argb(c, .08);
        return card;
    }

    // The single visible status name of a line. The icons row under it is
    // the control that changes the status.
    private UIElement ItemStatusBadge(string status)
    {
        var (text, color) = status switch
        {
            "accepted" => (OrdersStrings.StateAccepted, 0xFF3B82F6u),
            "preparing" => (OrdersStrings.StatePreparing, 0xFFF97316u),
            "ready" => (OrdersStrings.StateReady, 0xFFEAB308u),
            "served" => (OrdersStrings.StateServed, 0xFF22C55Eu),
            "paid" => (OrdersStrings.StatePaid, 0xFF059669u),
            "rejected" => (OrdersStrings.StateRejected, 0xFFEF4444u),
            "cancelled" => (OrdersStrings.StateCancelled, 0xFFEF4444u),
            _ => (OrdersStrings.StateNew, 0xFF6B7280u)
        };
        return Ux.Pill(text, color, null);
    }

    // ✕ cancel plus a three-step track: accept → prepare → serve.
    // Tapping a lit icon steps back one step; the ✕ icon toggles cancel.
    private UIElement WorkflowIconsRow(
        OrderSummary live,
        OrderItem item,
        int step,
        bool cancelled,
        bool enabled)
    {
        var dock = new DockPanel();
        // The cancelled flag is the caller's terminal flag, so tapping ✕ on any terminal line sets
        // it to "new" and on any other line sets it to "cancelled".
        var cancel = StepButton(
            cancelled,
            0xFFEF4444u,
            "\uE711",
            OrdersStrings.CancelItemAction,
            enabled,
            null,
            () => _ = M.ChangeItemStatusAsync(
                live,
                item.LineId,
                cancelled ? "new" : "cancelled"));
        cancel.TestId("item-cancel");
        // Docked right before the step row is added, so the step row takes the rest of the width.
        DockPanel.SetDock(cancel, Dock.Right);
        dock.Children.Add(cancel);
        dock.Children.Add(Row(
            StepButton(
                step >= 1,
                0xFF3B82F6u,
                "\uE72E",
                OrdersStrings.StateAccepted,
                enabled,
                "item-accept",
                () => _ = M.ChangeItemStatusAsync(
                    live,
                    item.LineId,
                    step >= 1 ? "new" : "accepted")),
            StepButton(
                step >= 2,
                0xFFF59E0Bu,
                "\uE7E7",
                OrdersStrings.StatePreparing,
                enabled,
                "item-prepare",
                () => _ = M.ChangeItemStatusAsync(
                    live,
                    item.LineId,
                    step >= 2 ? "accepted" : "preparing")),
            StepButton(
                step >= 3,
                0xFF22C55Eu,
                "\uE73E",
                OrdersStrings.StateServed,
                enabled,
                "item-serve",
                () => _ = M.ChangeItemStatusAsync(
                    live,
                    item.LineId,
                    step >= 3 ? "preparing" : "served"))));
        return dock;
    }

    // The serve-flow track: ✕ cancel (where the status allows it) and a ⋮
    // menu with one step back in the corner, then the accept / prepare /
    // serve icons, which only move forward.
    private UIElement ServeWorkflowRow(
        OrderSummary live,
        OrderItem item,
        string status,
        bool enabled)
    {
        var step = ServeFlow.WorkflowStep(status);
        var dock = new DockPanel();

        var corners = new StackPanel { Orientation = Orientation.Horizontal };
        var cancelMode = ServeFlow.WaiterItemCancelMode(status);
        if (cancelMode == ItemCancelMode.Plain ||
            cancelMode == ItemCancelMode.Confirm)
        {
            var cancel = Ux.IconButton(
                "\uE711",
                OrdersStrings.CancelItemAction,
                "item-cancel",
                () => _ = CancelLineAsync(live, item, status));
            cancel.Foreground = Ux.Rgb(0xEF4444, 1);
            cancel.IsEnabled = enabled;
            corners.Children.Add(cancel);
        }
        var back = ServeFlow.PreviousWorkflowStatus(status);
        if (back != null)
        {
            // The button's own action does nothing; its Click handler opens the context menu
            // anchored to it.
            var more = Ux.IconButton("\uE712", OrdersStrings.MoreActions, "item-more", () => { });
            more.IsEnabled = enabled;
            var menu = new ContextMenu();
            var stepBack = new MenuItem
            {
                Header = OrdersStrings.StepBackAction,
                MinHeight = Ux.Touch
            };
            stepBack.TestId("item-step-back");
            // Steps back to the status ServeFlow gives as previous, which is computed when the row
            // is built.
            stepBack.Click += (_, _) => _ = M.ChangeItemStatusAsync(live, item.LineId, back);
            menu.Items.Add(stepBack);
            more.ContextMenu = menu;
            more.Click += (_, _) =>
            {
                menu.PlacementTarget = more;
                menu.IsOpen = true;
            };
            corners.Children.Add(more);
        }
        DockPanel.SetDock(corners, Dock.Right);
        dock.Children.Add(corners);

        // Station icons: each taps to its forward target, if any.
        UIElement station(int icon, uint color, string glyph, string name, string id)
        {
            // A null target disables the icon; the icon stays lit whenever the line has reached
            // its step.
            var target = ServeFlow.WorkflowTapTarget(step, icon);
            return StepButton(
                step >= icon,
                color,
                glyph,
                name,
                enabled && target != null,
                id,
                () =>
                {
                    // Serving goes through ServeLines so it publishes to the LAN and offers undo;
                    // the undo target is the status at render time.
                    if (target == "served")
                    {
                        ServeLines(new Dictionary<string, string> { [item.LineId] = status });
                    }
                    else if (target != null)
                    {
                        _ = M.ChangeItemStatusAsync(live, item.LineId, target);
                    }
                });
        }
        dock.Children.Add(Ux.Row(
            station(1, 0xFF3B82F6u, "\uE72E", OrdersStrings.StateAccepted, "item-accept"),
            station(2, 0xFFF59E0Bu, "\uE7E7", OrdersStrings.StatePreparing, "item-prepare"),
            station(3, 0xFF22C55Eu, "\uE73E", OrdersStrings.StateServed, "item-serve")));
        return dock;
    }

    // A plain cancel happens at once with an undo offer; a line already in
    // the kitchen asks for confirmation first.
    private async Task CancelLineAsync(OrderSummary live, OrderItem item, string prev)
    {
        switch (ServeFlow.WaiterItemCancelMode(prev))
        {
            case ItemCancelMode.Plain:
                _ = M.ChangeItemStatusAsync(live, item.LineId, "cancelled");
                StartUndo(
                    OrdersStrings.ItemCancelledMsg,
                    () => _ = M.ChangeItemStatusAsync(live, item.LineId, prev));
                break;
            case ItemCancelMode.Confirm:
            {
                var dlg = new GarvoraDialog
                {
                    Title = OrdersStrings.CancelItemAction,
                    Content = Ux.Group(
                        "item-cancel-confirm-dialog",
                        new TextBlock
                        {
                            Text = OrdersStrings.ConfirmCancelCookingItem,
                            TextWrapping = TextWrapping.Wrap
                        }),
                    PrimaryText = OrdersStrings.CancelItemAction,
                    SecondaryText = OrdersStrings.DialogKeep,
                    IsDestructive = true,
                    PrimaryTestId = "item-cancel-confirm"
                };
                if (await GarvoraDialogs.ShowAsync(this, dlg))
                {
                    _ = M.ChangeItemStatusAsync(live, item.LineId, "cancelled");
                }
                break;
            }
        }
    }

    // A 48 px step button: tinted in its colour when active, muted otherwise.
    private static Button StepButton(
        bool active,
        uint color,
        string glyph,
        string name,
        bool enabled,
        string? id,
        Action onClick)
    {
        var b = new Button
        {
            Content = new GarvoraIcon { Glyph = glyph },
            Width = Ux.Touch,
            Height = Ux.Touch,
            Margin = new Thickness(0, 0, 6, 0),
            IsEnabled = enabled,
            Background = active ? Ux.Argb(color, .2) : Ux.Rgb(0x6B7280, .08),
            Foreground = active ? Ux.Argb(color, 1) : Ux.Rgb(0x6B7280, .6),
            ToolTip = name
        };
        System.Windows.Automation.AutomationProperties.SetName(b, name);
        if (id is not null)
        {
            System.Windows.Automation.AutomationProperties.SetAutomationId(b, id);
        }
        b.Click += (_, _) => onClick();
        return b;
    }

    // -------------------------------------------------------------------
    // Action bar: Accept/Reject (pending) · Add items · [Awaiting pickup] ·
    // Pay & close · Cancel + Bill/Transfer underneath.
    // -------------------------------------------------------------------
    private UIElement? Actions(OrderSummary o, string status, DetailUi detail)
    {
        var busy = detail.PendingOrderAction;
        var terminal = status is "paid" or "cancelled";
        var pinned = HasPinnedBar(status);
        var host = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };
        void Full(FrameworkElement e)
        {
            e.HorizontalAlignment = HorizontalAlignment.Stretch;
            e.Margin = new Thickness(0, 0, 0, 8);
            host.Children.Add(e);
        }

        // Accept and reject appear only while the status is pending acceptance and at least one of
        // the two callbacks exists.
        if (OrderAcceptance.IsPendingAcceptance(status) &&
            (_host.OnAccept != null || _host.OnReject != null))
        {
            // Without an Incoming part both buttons are allowed; with one, the monitor's
            // acceptance record decides, and a missing record allows neither.
            var acceptance = _session.Incoming is null
                ? null
                : M.Orders.AcceptanceOf(o.OrderId);
            var canRejectOrder = _session.Incoming is null ||
                                 acceptance is { CanReject: true };
            var canAcceptAnything = _session.Incoming is null ||
                                    acceptance is { CanAccept: true };
            var grid = new EqualColumns();
            if (canRejectOrder && _host.OnReject is { } reject)
            {
                grid.Add(Button(
                    OrdersStrings.RejectOrder,
                    "order-reject",
                    () => reject(o),
                    ButtonKind.Danger,
                    !busy));
            }

            if (canAcceptAnything && _host.OnAccept is { } accept)
            {
                grid.Add(Button(
                    OrdersStrings.AcceptOrder,
                    "order-accept",
                    () => accept(o),
                    ButtonKind.Primary,
                    !busy));
            }

            // The grid is added only when at least one button made it in.
            if (grid.Panel.Children.Count > 0)
            {
                Full(grid.Panel);
            }
        }

        if (!terminal && !pinned && _host.OnAddItems is { } addItems)
            Full(Button(OrdersStrings.AddItems, "order-add-items", () => addItems(o), enabled: !busy));

        // Offered for non-terminal orders not already awaiting pickup, when the monitor allows it
        // for the loaded detail.
        if (status != "awaiting_pickup" &&
            !terminal &&
            OrdersMonitorController.AwaitingPickupAllowed(detail.Order))
        {
            Full(Button(
                OrdersStrings.StatusAwaitingPickup,
                "order-awaiting-pickup",
                () => _ = M.MarkAwaitingPickupAsync(o),
                ButtonKind.Primary,
                enabled: !busy));
        }

        // With a pay callback, Pay shows here only when there is no pinned bar; Mark as paid is
        // offered only when the host has no pay callback.
        if (status != "paid")
        {
            if (_host.OnPay is { } pay)
            {
                if (!pinned) Full(Paid(Button(OrdersStrings.PayAndClose, "order-pay", () => pay(o), enabled: !busy)));
            }
            else if (_host.OnMarkPaid is { } markPaid)
            {
                Full(Paid(Button(OrdersStrings.MarkAsPaid, "order-mark-paid", () => markPaid(o), enabled: !busy)));
            }
        }

        // Cancel is offered when the status allows it, but not while the order is pending
        // acceptance, where Reject covers it.
        if (_host.OnCancel is { } cancel && OrderAcceptance.CanCancelOrder(status) &&
            !OrderAcceptance.IsPendingAcceptance(status))
        {
            var cancelBtn = Button(
                OrdersStrings.CancelOrderAction, "order-cancel", () => cancel(o), ButtonKind.Normal, !busy);
            cancelBtn.Opacity = 0.75;
            Full(cancelBtn);
        }

        if (!terminal)
        {
            if (_host.OnShowBill != null || _host.OnTransfer != null)
            {
                var grid = new EqualColumns();
                if (!pinned && _host.OnShowBill is { } bill)
                    grid.Add(Button("🧾 " + WorkStrings.BillBillAction, "order-bill",
                                             () => bill(o)));
                // A transferred-away slip is no longer this table's to move.
                if (_host.OnTransfer is { } transfer &&
                    TableTransfer.SourceBlock(o) is null)
                {
                    grid.Add(Button("⇄ " + WorkStrings.BillTransferAction, "order-transfer",
                                             () => transfer(o), enabled: !busy));
                }
                if (grid.Panel.Children.Count > 0) Full(grid.Panel);
            }
        }

        // When the precheck was printed, from the order's payment record.
        var precheckAt = BillTime.HhMm(
            detail.Order?.PosPayment?.PrecheckAt);
        if (precheckAt != null)
        {
            var tb = Ux.Text("🧾 " + WorkStrings.BillPrecheckPrintedAt(precheckAt),
                                       "Garvora.Text.Body", Rgb(0x059669, 1), false, true);
            host.Children.Add(Group("order-precheck-at", tb, tb.Text));
        }
        return host;
    }

    /// <summary>
    /// Styles a pay button in place and returns the same instance so it can wrap a Button call.
    /// </summary>
    private static Button Paid(Button b)
    {
        b.Background = Rgb(0x059669, 1);
        b.Foreground = Brushes.White;
        b.FontWeight = FontWeights.SemiBold;
        return b;
    }

    private static string NameOf(OrderItem item, MenuNames names) =>
        // Owner-decided alternative item language; falls back to the stored
        // item name when unavailable.
        names.ShownItem(item.ItemId, item.ItemName);

    /// <summary>
    /// A null or whitespace-only status counts as "new", e.g. "" and "  " both give "new".
    /// </summary>
    private static string Blank(string? s) => string.IsNullOrWhiteSpace(s) ? "new" : s;
}
