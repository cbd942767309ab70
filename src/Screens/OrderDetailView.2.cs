using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;

namespace WeldeFen.Screens;

/// One order, with the full lifecycle: accept/reject, mark items, serve,
/// pay, bill, transfer, cancel.
public sealed class OrderDetailView : UserControl
{
    private readonly WorkSession _session;
    private readonly OrderSummary _summary;
    private readonly OrderDetailHost _host;
    private readonly DockPanel _root = new();
    private readonly DispatcherTimer _undoTimer = new() { Interval = System.TimeSpan.FromSeconds(5) };
    private (string Message, System.Action Revert)? _undo;
    private readonly DispatcherTimer _flashTimer = new() { Interval = System.TimeSpan.FromMilliseconds(2500) };
    private bool _queued;
    private bool _prepAllowed;

    public OrderDetailView(WorkSession session, OrderSummary summary, OrderDetailHost host)
    {
        _session = session;
        _summary = summary;
        _host = host;
        Content = _root;
        MinWidth = 380;
        // When the undo window lapses the pending revert is dropped and the bar is repainted away;
        // after that the change can no longer be undone from here.
        _undoTimer.Tick += (_, _) => { _undoTimer.Stop(); _undo = null; Render(); };
        _flashTimer.Tick += (_, _) => { _flashTimer.Stop(); M.ClearFlash(); };
        // Controller events are wired only while loaded and unwired on unload, so a closed detail
        // stops repainting and its handlers do not keep it alive through the controller.
        Loaded += (_, _) =>
        {
            M.DetailChanged += OnDetail;
            M.OrdersChanged += OnOrders;
            Render();
        };
        Unloaded += (_, _) =>
        {
            M.DetailChanged -= OnDetail;
            M.OrdersChanged -= OnOrders;
            _undoTimer.Stop();
            _flashTimer.Stop();
        };
    }

    public string OrderId => _summary.OrderId;

    private OrdersMonitorController M => _session.Monitor;
    /// <summary>
    /// Falls back to the summary the view was opened with when the order has left the live list, so
    /// rendering never sees a null order summary.
    /// </summary>
    private OrderSummary Live => M.Orders.Orders.FirstOrDefault(o => o.OrderId == _summary.OrderId) ?? _summary;

    private void OnOrders(Garvora.Orders.State.OrdersUi _) => Queue();
    /// <summary>
    /// Controller events are marshalled onto the UI dispatcher before touching the view. A close
    /// request ends handling at once, without a repaint.
    /// </summary>
    private void OnDetail(DetailUi d) => Dispatcher.BeginInvoke(() =>
    {
        if (d.CloseRequested) { _host.OnClose(); return; }
        if (d.Flash is not null) _flashTimer.Start();
        Queue();
    });

    // Debounced: a burst from one command must not repaint the detail repeatedly.
    private void Queue()
    {
        // At most one repaint is queued at a time; further events before it runs are absorbed by
        // that single render.
        if (_queued) return;
        _queued = true;
        // The flag is cleared before rendering so an event raised during the render queues a fresh
        // repaint instead of being lost.
        Dispatcher.BeginInvoke(() => { _queued = false; Render(); });
    }

    private void Render()
    {
        var o = Live;
        var d = M.Detail;
        var order = d.Order;
        var currency = _session.CurrencyOf(o.LocationId);
        var names = M.Orders.MenuNames;
        // The loaded detail's status wins; the summary's status covers the time before the detail
        // has loaded.
        var status = order?.Status ?? o.Status;
        var acknowledged = M.Orders.AcknowledgedWaiterCalls.Contains(o.OrderId);

        // Every render rebuilds the whole view from the controller state, so nothing kept in the
        // tree survives between renders except fields such as _undo.
        _root.Children.Clear();
        var body = new StackPanel { Margin = new Thickness(16) };

        // Number, status, guests.
        var close = Ux.IconButton("\uE711", WorkStrings.Cancel, null, _host.OnClose);
        var title = Ux.Row(Ux.Text(OrdersStrings.OrderNumber + o.OrderNumber, "Garvora.Text.Headline", bold: true, wrap: false));
        if (!string.IsNullOrWhiteSpace(o.QrCodeName)) title.Children.Add(Ux.Muted("  (" + o.QrCodeName + ")"));
        body.Children.Add(Ux.Split(Ux.Column(0, title, Ux.Caption(o.OrderId)),
            Ux.Row(Ux.Pill(OrderDisplay.StatusLabel(M.Strings, Blank(status), o.OrderType), OrderDisplay.StatusColor(Blank(status))), close)));

        if (o.WaiterCallActive)
        {
            // An acknowledged call takes precedence over the reason; the specific reason is shown
            // only in the serve flow when the loaded detail still has an active call.
            var raised = acknowledged
                ? OrdersStrings.WaiterAcknowledged
                : _host.ServeFlow && order?.WaiterCall is { Active: true } call
                    ? WaiterCalls.ReasonLabel(call.Reason, M.Strings)
                    : OrdersStrings.WaiterCalling;
            var color = (uint)(acknowledged ? 0xFF22C55E : 0xFFEF4444);
            UIElement dismiss = acknowledged
                ? new TextBlock()
                : Ux.Button(OrdersStrings.DismissWaiter, null, () => M.DismissWaiterAsync(o), ButtonKind.Normal, true);
            body.Children.Add(new Border
            {
                Background = Ux.Argb(color, 0.1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 8, 0, 0),
                Child = Ux.Split(
                    Ux.Text("🔔 " + raised, "Garvora.Text.Body", Ux.Argb(color), bold: true, wrap: true),
                    dismiss)
            });
        }
        // Guest count appears only when positive; zero or a missing count shows nothing.
        if ((order?.Guests ?? o.Guests) is { } n and > 0)
        {
            var guests = Ux.Muted(OrdersStrings.GuestsLabel(n));
            body.Children.Add(Ux.Group("order-guests", guests, guests.Text));
        }

        // Who fires the courses, and at which pace.
        var canPace = _host.ServeFlow && Coursing.CanFireCourse(order?.Waiter?.Sub ?? o.WaiterSub,
            _session.Me?.Sub, _session.IsManager);
        var tableAt = Coursing.TableScheduledFor(order);
        // Pacing the table applies only to dine-in orders; an order with no type counts as
        // dine-in. The row shows for anyone who can pace, and read-only (disabled) when a schedule
        // exists but the user cannot pace.
        if (order is not null && (order.OrderType ?? o.OrderType ?? "dine-in") == "dine-in" && (canPace || tableAt is not null))
        {
            var ms = Coursing.ParseIsoMs(tableAt);
            // A missing or unparseable schedule shows the "set" action text instead of a clock
            // time.
            var scheduled = ms is not { } valid ? OrdersStrings.TableScheduleAction
                : OrdersStrings.TableScheduleSet(Coursing.ScheduleClock(valid, System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            var schedule = Ux.Button("🕒 " + scheduled, "order-table-schedule",
                () => AskTableScheduleAsync(o, tableAt), enabled: canPace && !d.PendingOrderAction);
            schedule.HorizontalAlignment = HorizontalAlignment.Left;
            schedule.Margin = new Thickness(0, 6, 0, 0);
            body.Children.Add(schedule);
        }

        // Someone else's abandoned order can be taken over.
        var canTake = _host.ServeFlow && ServeFlow.CanTakeOrder(_session.Me?.Sub, order?.Waiter?.Sub ?? o.WaiterSub, _session.IsManager);
        // The detail's waiter name wins when present, otherwise the summary's.
        var waiter = !string.IsNullOrWhiteSpace(order?.Waiter?.Name) ? order!.Waiter!.Name : o.WaiterName;
        if ((_host.ServeFlow && !string.IsNullOrWhiteSpace(waiter)) || canTake)
        {
            var me = _session.Me;
            // Taking over needs the signed-in user; with no user the action slot stays empty even
            // if taking is allowed.
            UIElement action = canTake && me is not null
                ? Ux.Button(OrdersStrings.TakeOrderAction, "order-take",
                    () => M.TakeOrderAsync(o, me.Sub, me.Name), enabled: !d.PendingOrderAction)
                : new TextBlock();
            var row = Ux.Split(
                string.IsNullOrWhiteSpace(waiter) ? new TextBlock() : Ux.Muted(OrdersStrings.OrderWaiterLabel(waiter)),
                action);
            row.Margin = new Thickness(0, 8, 0, 0);
            body.Children.Add(row);
        }
        body.Children.Add(Ux.Divider());

        // Loading and error placeholders show only while there is no detail yet; once an order is
        // loaded, a later reload or error keeps the existing content on screen.
        if (d.Loading && order is null)
        {
            body.Children.Add(new LoadingBox());
        }
        else if (d.Error is not null && order is null)
        {
            body.Children.Add(Ux.Text(OrdersStrings.ErrorPrefix + ": " + d.Error, "Garvora.Text.Body", Ux.Rgb(0xDC2626), false, wrap: true));
        }
        else if (order is not null)
        {
            if (_host.ServeFlow)
            {
                var ready = ServeFlow.ReadyToServe(order.Items);
                if (ready is { Count: > 0 }) body.Children.Add(ToServe(ready, names, d));
            }
            // Customer line joins only the non-blank parts, so a name with no phone shows just the
            // name and no dangling separator.
            if (order.Customer is { } customer && (!string.IsNullOrWhiteSpace(customer.Name) || !string.IsNullOrWhiteSpace(customer.Phone)))
                body.Children.Add(Ux.Muted(string.Join(" · ", new[] { customer.Name, customer.Phone }.Where(x => !string.IsNullOrWhiteSpace(x)))));
            if (!string.IsNullOrWhiteSpace(order.Notes))
                body.Children.Add(Ux.Text("✎ " + order.Notes, "Garvora.Text.Body", Ux.Rgb(0x6D28D9), false, wrap: true));
            var handoff = OrderHandoff.Of(order);
            var lines = OrderHandoff.PrintLines(handoff, HandoffLabels.ForLanguage(Garvora.UI.Localization.GarvoraLanguage.Current));
            // The first handoff line is the curbside line only when a curbside handoff exists, and
            // the last is the shelf line only when a pickup shelf exists; every other line is
            // labelled as cutlery.
            for (var i = 0; i < lines.Count; i++)
            {
                var curbside = i == 0 && handoff.Curbside is not null;
                var shelf = handoff.PickupShelf is not null && i == lines.Count - 1;
                var name = curbside ? "order-detail-curbside" : shelf ? "order-detail-shelf" : "order-detail-cutlery";
                var label = Ux.Text((curbside ? "🚗 " : shelf ? "📦 " : "🍴 ") + lines[i], "Garvora.Text.Body",
                    curbside && handoff.Curbside!.Arrived ? Ux.Rgb(0x059669) : null, bold: true, wrap: true);
                body.Children.Add(Ux.Group(name, label, label.Text));
            }

            body.Children.Add(Ux.Section(OrdersStrings.OrderItems));
            var courses = Coursing.CourseGroups(order.Items);
            // Reset before the items are built because ItemRow reads this field; it is true only
            // for coursed orders whose courses this user may pace, which gates the prep-ahead
            // button.
            _prepAllowed = false;
            if (courses.Count == 0)
            {
                foreach (var i in order.Items) body.Children.Add(ItemRow(o, i, currency, names, d));
            }
            else
            {
                var can = canPace;
                _prepAllowed = can;
                var fireTimes = Coursing.KitchenFireAtOf(order.KitchenFireAt);
                foreach (var g in courses)
                {
                    // A course's controls are disabled while any of its held lines has an item
                    // action in flight.
                    body.Children.Add(CourseHeader(o, g, can,
                        g.HeldLineIds.Any(d.PendingItemActions.Contains), Coursing.KitchenFireAtFor(fireTimes, g.Course), d.PendingOrderAction, order.Items));
                    foreach (var i in g.Items) body.Children.Add(ItemRow(o, i, currency, names, d));
                }
            }

            body.Children.Add(Ux.Divider());
            // Charged lines only; see `OrderAcceptance.EffectiveWorkflowStatus`.
            var total = order.Items.Where(i => OrderAcceptance.EffectiveWorkflowStatus(i) is not ("cancelled" or "rejected")).Sum(i => i.TotalPrice);
            body.Children.Add(Ux.Split(Ux.Title(OrdersStrings.Total), Ux.Text(OrderDisplay.FormatPrice(total, currency), "Garvora.Text.Title", bold: true, wrap: true)));
            if (order.UnconfirmedAmount > 0)
                body.Children.Add(Ux.Split(Ux.Text(OrdersStrings.Unconfirmed, "Garvora.Text.Body", Ux.Rgb(0xDC2626), false, wrap: true),
                    Ux.Text("+" + OrderDisplay.FormatPrice(order.UnconfirmedAmount, currency), "Garvora.Text.Body", Ux.Rgb(0xDC2626), false, wrap: true)));

            // Resend to the kitchen.
            if (canPace && Coursing.CanRepeatToKitchen(order.Items))
            {
                var again = Ux.Button("🔁 " + OrdersStrings.KitchenReprintAction, "order-kitchen-reprint",
                    () => M.RepeatToKitchenAsync(o, _session.Me?.Name), enabled: !d.PendingOrderAction);
                var stack = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
                stack.Children.Add(again);
                // The reprint note appears only when a last reprint exists and its time parses;
                // the reprinter's name is appended only when known.
                var last = Coursing.KitchenReprintOf(order.KitchenReprint);
                if (last is not null && Coursing.ParseIsoMs(last.At) is { } printedAt)
                {
                    var note = Ux.Caption(OrdersStrings.KitchenReprintNote(last.N, Coursing.ScheduleClock(printedAt, System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())) +
                                          (last.By is null ? "" : " · " + last.By));
                    stack.Children.Add(Ux.Group("order-kitchen-reprint-note", note, note.Text));
                }
                body.Children.Add(stack);
            }
        }

        body.Children.Add(Actions(o, status, d));

        if (d.Flash is { } flash)
        {
            body.Children.Add(new Border
            {
                Margin = new Thickness(0, 12, 0, 0),
                Padding = new Thickness(10),
                CornerRadius = new CornerRadius(8),
                Background = Ux.Rgb(0x2563EB, 0.12),
                Child = Ux.Text(flash, "Garvora.Text.Body", wrap: true)
            });
        }

        // The undo bar docks at the bottom, outside the scrolling body.
        if (_undo is { } undo)
        {
            var undoBar = Ux.Group("order-undo-bar", new Border
            {
                Background = Ux.Rgb(0x1F2937),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 4, 4, 4),
                Margin = new Thickness(12),
                Child = Ux.Split(Ux.Text(undo.Message, "Garvora.Text.Body", Brushes.White, wrap: true),
                    Ux.Button(OrdersStrings.UndoAction, "order-undo",
                        () => { _undoTimer.Stop(); _undo = null; undo.Revert(); Render(); },
                        ButtonKind.Normal, true))
            }, undo.Message);
            // The undo bar is added to the dock panel before the scroll viewer so it docks at the
            // bottom and the scroll viewer fills what remains.
            DockPanel.SetDock(undoBar, Dock.Bottom);
            _root.Children.Add(undoBar);
        }

        var scroll = new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        _root.Children.Add(scroll);
    }

    /// Items whose dish is cooked but not yet served, grouped by the guest
    /// each plate belongs to.
    private UIElement ToServe(IReadOnlyList<OrderItem> items, MenuNames names, DetailUi detail)
    {
        var body = new StackPanel();
        body.Children.Add(Ux.Text(OrdersStrings.ToServeTitle(items.Count), "Garvora.Text.Title",
            Ux.Argb(0xFFB45309), bold: true, wrap: true));
        foreach (var (guest, lines) in Coursing.GroupReadyByGuest(items))
        {
            // A negative guest key groups lines with no heading; zero means the whole table and
            // positive numbers are guest seats.
            if (guest >= 0)
            {
                var heading = Ux.Text(guest > 0 ? OrdersStrings.GuestBadge(guest) : OrdersStrings.GuestWholeTable,
                    "Garvora.Text.Caption", Ux.Rgb(0x0369A1), bold: true, wrap: true);
                body.Children.Add(Ux.Group("to-serve-guest-" + guest, heading, heading.Text));
            }
            foreach (var it in lines)
            {
                var line = Ux.Column(0, Ux.Text(QtyFormat.FormatLineQtySuffixed(it.Quantity, it.SoldByWeight == true) + " " + NameOf(it, names), "Garvora.Text.Body", bold: true, wrap: true));
                if (!string.IsNullOrWhiteSpace(it.Note)) line.Children.Add(Ux.Text("✎ " + it.Note, "Garvora.Text.Caption", Ux.Rgb(0x6D28D9), false, wrap: true));
                // Each serve button records the line's current effective status so undo can put it
                // back exactly.
                var row = Ux.Split(line, Ux.Button(OrdersStrings.ServedAction, "serve-line-" + it.LineId,
                    () => ServeLines(new Dictionary<string, string> { [it.LineId] = OrderAcceptance.EffectiveWorkflowStatus(it) }), ButtonKind.Primary, enabled: !detail.PendingItemActions.Contains(it.LineId)));
                row.Margin = new Thickness(0, 6, 0, 0);
                body.Children.Add(row);
            }
        }
        // Serve-all appears only for two or more ready dishes, and is disabled while any of them
        // has an action in flight.
        if (items.Count > 1)
        {
            var all = Ux.Button(OrdersStrings.ServeAllReady(items.Count), "serve-all-ready",
                () => ServeLines(items.ToDictionary(i => i.LineId, i => OrderAcceptance.EffectiveWorkflowStatus(i))),
                enabled: items.All(i => !detail.PendingItemActions.Contains(i.LineId)));
            all.Margin = new Thickness(0, 8, 0, 0);
            all.HorizontalAlignment = HorizontalAlignment.Stretch;
            body.Children.Add(all);
        }
        var card = new Border
        {
            Background = Ux.Rgb(0xEAB308, 0.12),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10),
            Margin = new Thickness(0, 0, 0, 12),
            Child = body
        };
        return Ux.Group("order-to-serve", card, OrdersStrings.ToServeTitle(items.Count));
    }

    private void ServeLines(IReadOnlyDictionary<string, string> previous)
    {
        // The order is captured now so the undo closure reverts against the same summary even if
        // the live list changes before the tap.
        var order = Live;
        Batch(order, previous.Keys.ToList(), "served");
        StartUndo(OrdersStrings.ServedUndoMsg(previous.Count), () =>
        {
            // Undo restores each line to the status it had before serving. Lines are grouped by
            // that status so each distinct status needs one batch call: two lines that were
            // "ready" and one "preparing" make two calls, not three.
            foreach (var group in previous.GroupBy(kv => kv.Value))
                Batch(order, group.Select(kv => kv.Key).ToList(), group.Key);
        });
    }

    /// A web waiter serves one dish per tap; only the app batches.
    private System.Threading.Tasks.Task Batch(OrderSummary o, IReadOnlyList<string> lineIds, string status) =>
        _host.ServeFlow
            ? M.ChangeItemsStatusAsync(o, lineIds, status)
            : System.Threading.Tasks.Task.WhenAll(lineIds.Select(id => M.ChangeItemStatusAsync(o, id, status)));

    private void StartUndo(string message, System.Action revert)
    {
        // A new undo replaces any earlier one, whose revert is then no longer reachable; the timer
        // is restarted so the fresh message gets the full five seconds.
        _undo = (message, revert);
        _undoTimer.Stop();
        _undoTimer.Start();
        Render();
    }

    /// How long a held course has waited, turning red after thirty minutes.
    private UIElement? WaitLine(CourseGroup g, IReadOnlyList<OrderItem>? items)
    {
        var wait = CourseHold.HeldCourseWaitMin(items ?? g.Items, g.Course, System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        if (wait is not { } minutes) return null;
        // At thirty minutes and beyond the wait turns red and bold.
        var late = minutes >= 30;
        var label = Ux.Text(OrdersStrings.CourseFireWaiting(minutes), "Garvora.Text.Caption",
            Ux.Rgb(late ? 0xDC2626u : 0xB45309u), bold: late, wrap: true);
        return Ux.Group("order-course-wait-" + g.Course, label, label.Text);
    }

    /// The header line of a course group: its label, how long it has been
    /// held, its planned fire time, and the controls to pace and fire it.
    private UIElement CourseHeader(OrderSummary live, CourseGroup g, bool canFire, bool pending, string? fireAt = null, bool orderPending = false, IReadOnlyList<OrderItem>? items = null)
    {
        var held = g.HeldLineIds.Count > 0;
        var label = Ux.Text(held ? OrdersStrings.CourseHeld(g.Course) : OrdersStrings.CourseLabel(g.Course),
            "Garvora.Text.Title", held ? Ux.Rgb(0xB45309) : null, bold: true, wrap: true);
        UIElement leading = label;
        if (held && WaitLine(g, items) is { } waiting) leading = Ux.Column(0, label, waiting);
        if (held && Coursing.ParseIsoMs(fireAt) is { } at)
        {
            var fireTime = Ux.Text("🕒 " + OrdersStrings.FireAtSet(Coursing.ScheduleClock(at, System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())),
                "Garvora.Text.Caption", Ux.Rgb(0xB45309), wrap: true);
            leading = Ux.Column(0, leading, Ux.Group("order-fire-at-label-" + g.Course, fireTime, fireTime.Text));
        }
        UIElement right = new TextBlock();
        if (held && canFire)
        {
            // The pace button is blocked by both a line action and an order action in flight;
            // firing only by the line action.
            var pace = Ux.Button("🕒", "order-fire-at-" + g.Course, () => AskCourseFireAtAsync(live, g.Course, fireAt),
                enabled: !pending && !orderPending);
            pace.Margin = new Thickness(0, 0, 6, 0);
            var fire = Ux.Button($"🔥 " + OrdersStrings.FireCourse(g.Course), "order-fire-course-" + g.Course,
                () => M.FireCourseAsync(live, g.HeldLineIds), ButtonKind.Primary, enabled: !pending);
            right = Ux.Row(pace, fire);
        }
        var headerRow = Ux.Split(leading, right);
        headerRow.Margin = new Thickness(0, 6, 0, 6);
        return Ux.Group("order-course-" + g.Course, headerRow, label.Text);
    }

    private async System.Threading.Tasks.Task AskCourseFireAtAsync(OrderSummary live, int course, string? current)
    {
        if (await ScheduleTimeDialog.AskAsync(this, OrdersStrings.FireAtTitle(course), OrdersStrings.FireAtHint,
                Coursing.ParseIsoMs(current), "order-fire-at", false) is not { } result) return;
        await M.SetCourseFireAtAsync(live, course, result.Item2);
    }

    /// When the table expects the whole meal; the same dialog as a course's
    /// fire time.
    private async System.Threading.Tasks.Task AskTableScheduleAsync(OrderSummary live, string? current)
    {
        if (await ScheduleTimeDialog.AskAsync(this, OrdersStrings.TableScheduleTitle, OrdersStrings.TableScheduleHint,
                Coursing.ParseIsoMs(current), "order-table-schedule", true) is not { } result) return;
        await M.SetTableScheduleAsync(live, result.Item2);
    }

    private UIElement ItemRow(OrderSummary live, OrderItem item, string currency, MenuNames names, DetailUi detail)
    {
        var step = ServeFlow.WorkflowStep(OrderAcceptance.EffectiveWorkflowStatus(item));
        var cancelled = step == -1;
        // Step -1 is cancelled; steps 1 to 3 tint the card; any other step leaves the theme's
        // surface background.
        var color = cancelled ? (uint?)0xFFEF4444 : step switch { 3 => 0xFF22C55E, 2 => 0xFFF59E0B, 1 => 0xFF3B82F6, _ => null };
        var pending = detail.PendingItemActions.Contains(item.LineId);
        // Strikethrough when cancelled; normal otherwise.
        var nameText = Ux.Text(NameOf(item, names), "Garvora.Text.Body", cancelled ? Ux.Rgb(0xEF4444) : null, wrap: true);
        if (cancelled) nameText.TextDecorations = System.Windows.TextDecorations.Strikethrough;
        var priceText = Ux.Text(OrderDisplay.FormatPrice(item.TotalPrice, currency), "Garvora.Text.Body", null, bold: true, wrap: true);
        if (cancelled) priceText.TextDecorations = System.Windows.TextDecorations.Strikethrough;
        var col = Ux.Column(2, Ux.Split(Ux.Row(Ux.Text(QtyFormat.FormatLineQtySuffixed(item.Quantity, item.SoldByWeight == true) + "  ", "Garvora.Text.Body", bold: true, wrap: true), nameText), priceText));
        var sub = new List<string>();
        if (item.Variants is { Count: > 0 } vars)
            sub.Add(string.Join(", ", vars.Values.Select(id => names.Options.TryGetValue(id, out var n) ? n : id)));
        if (item.Addons is { Count: > 0 } ads)
            sub.Add(string.Join(", ", ads.Select(id => names.Options.TryGetValue(id, out var n) ? n : id)));
        if (item.Modifiers is { } groups)
            foreach (var (groupId, ids) in groups)
                sub.Add((names.Options.TryGetValue(groupId, out var n) ? n : groupId) + ": " + string.Join(", ", ids.Select(id => names.Options.TryGetValue(id, out var nid) ? nid : id)));
        if (sub.Count > 0) col.Children.Add(Ux.Caption(string.Join(" · ", sub)));
        if (!string.IsNullOrWhiteSpace(item.Note))
        {
            var note = Ux.Text(item.Note!, "Garvora.Text.Caption", Ux.Rgb(0x6D28D9), false, wrap: true);
            note.FontStyle = FontStyles.Italic;
            col.Children.Add(Ux.Group("item-note-" + item.LineId, note, item.Note));
        }

        // Bottom pills: guest tag, course badge, prep-ahead badge.
        var tags = new WrapPanel();
        if (item.GuestNo is { } guest and > 0)
            tags.Children.Add(Ux.Pill(OrdersStrings.GuestBadge(guest), 0xFF0369A1, "item-guest-" + item.LineId));
        var course = Coursing.EffectiveCourse(item);
        // A held line always gets a course pill; an unheld line only when its course is past the
        // first.
        var courseLabel = Coursing.IsHeldLine(item) ? OrdersStrings.CourseHeld(course)
            : course > 1 ? OrdersStrings.CourseLabel(course) : null;
        if (courseLabel is not null)
            tags.Children.Add(Ux.Pill(courseLabel, Coursing.IsHeldLine(item) ? 0xFFB45309 : 0xFF6B7280,
                "item-course-" + item.LineId));
        if (CourseHold.IsPrepAheadLine(item))
            tags.Children.Add(Ux.Pill(OrdersStrings.PrepBadge, 0xFF7C3AED, "item-prep-ahead-badge-" + item.LineId));
        if (tags.Children.Count > 0) col.Children.Add(tags);
        if (_prepAllowed && Coursing.IsHeldLine(item))
        {
            var prep = Ux.Button(OrdersStrings.PrepAhead, "item-prep-ahead-" + item.LineId,
                () => M.PrepAheadAsync(live, new[] { item.LineId }), enabled: !pending);
            prep.Margin = new Thickness(0, 4, 0, 0);
            prep.HorizontalAlignment = HorizontalAlignment.Left;
            col.Children.Add(prep);
        }
        // Input answers (or an uploaded file's name) ride under the line.
        foreach (var input in item.InputValues ?? new())
        {
            // An input with no typed value falls back to the last path segment of its uploaded
            // file key; inputs with neither are skipped.
            var raw = !string.IsNullOrEmpty(input.Value) ? input.Value : (input.FileKey ?? "").Split('/').Last();
            if (!string.IsNullOrEmpty(raw))
                col.Children.Add(Ux.Text("✎ " + (input.Label ?? input.FieldId) + ": " + raw, "Garvora.Text.Caption", Ux.Rgb(0x6D28D9), false, wrap: true));
        }
        var statusRow = Ux.Row(ItemStatusBadge(OrderAcceptance.EffectiveWorkflowStatus(item)));
        if (pending) statusRow.Children.Add(new Spinner { Width = 16, Height = 16, Margin = new Thickness(8, 0, 0, 0) });
        col.Children.Add(statusRow);
        col.Children.Add(_host.ServeFlow
            ? ServeWorkflowRow(live, item, OrderAcceptance.EffectiveWorkflowStatus(item), !pending)
            : WorkflowIconsRow(live, item, step, cancelled, !pending));

        var border = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10),
            Margin = new Thickness(0, 0, 0, 8),
            Child = col
        };
        border.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        if (color is { } c) border.Background = Ux.Argb(c, 0.08);
        return border;
    }

    /// A pill for a line's workflow status.
    private UIElement ItemStatusBadge(string status)
    {
        var (label, color) = status switch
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
        return Ux.Pill(label, color);
    }

    private UIElement WorkflowIconsRow(OrderSummary live, OrderItem item, int step, bool cancelled, bool enabled)
    {
        var row = new DockPanel();
        var cancel = StepButton(cancelled, 0xFFEF4444, "\uE711", OrdersStrings.CancelItemAction,
            enabled, null, () => M.ChangeItemStatusAsync(live, item.LineId, cancelled ? "new" : "cancelled"));
        cancel.TestId("item-cancel");
        DockPanel.SetDock(cancel, Dock.Right);
        row.Children.Add(cancel);
        row.Children.Add(Ux.Row(
            StepButton(step >= 1, 0xFF3B82F6, "\uE72E", OrdersStrings.StateAccepted, enabled, "item-accept",
                () => M.ChangeItemStatusAsync(live, item.LineId, step >= 1 ? "new" : "accepted")),
            StepButton(step >= 2, 0xFFF59E0B, "\uE7E7", OrdersStrings.StatePreparing, enabled, "item-prepare",
                () => M.ChangeItemStatusAsync(live, item.LineId, step >= 2 ? "accepted" : "preparing")),
            StepButton(step >= 3, 0xFF22C55E, "\uE73E", OrdersStrings.StateServed, enabled, "item-serve",
                () => M.ChangeItemStatusAsync(live, item.LineId, step >= 3 ? "preparing" : "served"))));
        return row;
    }

    /// Tap-to-advance steps, one deliberate tap per move. Cancel goes straight
    /// through or asks first (`ServeFlow.WaiterItemCancelMode`); stepping back
    /// sits in the overflow menu.
    private UIElement ServeWorkflowRow(OrderSummary live, OrderItem item, string status, bool enabled)
    {
        var step = ServeFlow.WorkflowStep(status);
        var row = new DockPanel();
        var left = new StackPanel { Orientation = Orientation.Horizontal };
        if (ServeFlow.WaiterItemCancelMode(status) is ItemCancelMode.Direct or ItemCancelMode.Confirm)
        {
            var cancel = Ux.IconButton("\uE711", OrdersStrings.CancelItemAction, "item-cancel", () => CancelLineAsync(live, item, status));
            cancel.Foreground = Ux.Rgb(0xEF4444);
            cancel.IsEnabled = enabled;
            left.Children.Add(cancel);
        }
        if (ServeFlow.PreviousWorkflowStatus(status) is { } back)
        {
            // The button only opens the menu; its own action is a no-op.
            var more = Ux.IconButton("\uE712", OrdersStrings.MoreActions, "item-more", () => { });
            more.IsEnabled = enabled;
            var menu = new ContextMenu();
            var stepBack = new MenuItem { Header = OrdersStrings.StepBackAction, MinHeight = 48 };
            stepBack.TestId("item-step-back");
            stepBack.Click += (_, _) => M.ChangeItemStatusAsync(live, item.LineId, back);
            menu.Items.Add(stepBack);
            more.ContextMenu = menu;
            more.Click += (_, _) => { menu.PlacementTarget = more; menu.IsOpen = true; };
            left.Children.Add(more);
        }
        DockPanel.SetDock(left, Dock.Right);
        row.Children.Add(left);
        string? Target(int icon) => ServeFlow.WorkflowTapTarget(step, icon);
        row.Children.Add(Ux.Row(
            ServeStep(1, 0xFF3B82F6, "\uE72E", OrdersStrings.StateAccepted, "item-accept"),
            ServeStep(2, 0xFFF59E0B, "\uE7E7", OrdersStrings.StatePreparing, "item-prepare"),
            ServeStep(3, 0xFF22C55E, "\uE73E", OrdersStrings.StateServed, "item-serve")));
        UIElement ServeStep(int icon, uint color, string glyph, string name, string id)
        {
            var target = Target(icon);
            return StepButton(step >= icon, color, glyph, name, enabled && target is not null, id, () =>
            {
                // Steps with no tap target are also disabled, so this guard covers a click that
                // arrives anyway.
                if (target is null) return;
                // Serving from a step goes through ServeLines so it gets the same undo as the
                // to-serve card.
                if (target == "served") ServeLines(new Dictionary<string, string> { [item.LineId] = status });
                else M.ChangeItemStatusAsync(live, item.LineId, target);
            });
        }
        return row;
    }

    /// The waiter's cancel: straight through with an undo, or confirmed first
    /// (`ServeFlow.WaiterItemCancelMode`).
    private async Task CancelLineAsync(OrderSummary live, OrderItem item, string prev)
    {
        switch (ServeFlow.WaiterItemCancelMode(prev))
        {
            case ItemCancelMode.Direct:
                // The status change is not awaited, so the undo bar appears at once. The confirmed
                // path offers no undo.
                M.ChangeItemStatusAsync(live, item.LineId, "cancelled");
                StartUndo(OrdersStrings.ItemCancelledMsg, () => M.ChangeItemStatusAsync(live, item.LineId, prev));
                break;
            case ItemCancelMode.Confirm:
                var dialog = new GarvoraDialog { Title = OrdersStrings.CancelItemAction };
                dialog.Content = Ux.Group("item-cancel-confirm-dialog", new TextBlock
                {
                    Text = OrdersStrings.ConfirmCancelCookingItem,
                    TextWrapping = TextWrapping.Wrap
                }, null);
                dialog.PrimaryText = OrdersStrings.CancelItemAction;
                dialog.SecondaryText = OrdersStrings.DialogKeep;
                dialog.IsDestructive = true;
                dialog.PrimaryTestId = "item-cancel-confirm";
                if (await GarvoraDialogs.ShowAsync(this, dialog))
                    M.ChangeItemStatusAsync(live, item.LineId, "cancelled");
                break;
        }
    }

    private static Button StepButton(bool active, uint color, string glyph, string name, bool enabled, string? id, System.Action onClick)
    {
        var b = new Button
        {
            Content = new GarvoraIcon { Glyph = glyph },
            Width = 48,
            Height = 48,
            Margin = new Thickness(0, 0, 6, 0),
            IsEnabled = enabled,
            Background = active ? Ux.Argb(color, 0.2) : Ux.Rgb(0x6B7280, 0.08),
            Foreground = active ? Ux.Argb(color) : Ux.Rgb(0x6B7280, 0.6),
            ToolTip = name
        };
        AutomationProperties.SetName(b, name);
        if (id is not null) AutomationProperties.SetAutomationId(b, id);
        b.Click += (_, _) => onClick();
        return b;
    }

    private UIElement Actions(OrderSummary live, string status, DetailUi detail)
    {
        var pending = detail.PendingOrderAction;
        // "paid" here means the order is closed, either paid or cancelled; it hides editing, bill
        // and transfer.
        var paid = status is "paid" or "cancelled";
        var p = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };
        void Full(FrameworkElement e) { e.HorizontalAlignment = HorizontalAlignment.Stretch; e.Margin = new Thickness(0, 0, 0, 8); p.Children.Add(e); }

        // Accept and reject appear only while the order awaits acceptance and the host supplies at
        // least one handler; cancel is hidden in that state.
        if (OrderAcceptance.IsPendingAcceptance(status) && (_host.OnAccept is not null || _host.OnReject is not null))
        {
            var row = new UniformGrid2();
            if (_host.OnReject is { } reject)
                row.Add(Ux.Button(OrdersStrings.RejectOrder, "order-reject", () => reject(live), ButtonKind.Danger, enabled: !pending));
            if (_host.OnAccept is { } accept)
                row.Add(Ux.Button(OrdersStrings.AcceptOrder, "order-accept", () => accept(live), ButtonKind.Primary, enabled: !pending));
            Full(row.Panel);
        }
        if (!paid)
        {
            if (_host.OnAddItems is { } addItems)
                Full(Ux.Button(OrdersStrings.AddItems, "order-add-items",  () => addItems(live), enabled: !pending));
        }
        if (status != "awaiting_pickup" && !paid && OrdersMonitorController.AwaitingPickupAllowed(detail.Order))
        {
            Full(Ux.Button(OrdersStrings.StatusAwaitingPickup, "order-awaiting-pickup", () => M.MarkAwaitingPickupAsync(live), ButtonKind.Primary, enabled: !pending));
        }
        if (status != "paid")
        {
            // Pay-and-close is preferred; mark-as-paid is offered only when the host has no pay
            // handler.
            if (_host.OnPay is { } pay)
                Full(Paid(Ux.Button(OrdersStrings.PayAndClose, "order-pay",  () => pay(live), enabled: !pending)));
            else if (_host.OnMarkPaid is { } markPaid)
                Full(Paid(Ux.Button(OrdersStrings.MarkAsPaid, "order-mark-paid", () => markPaid(live), enabled: !pending)));
        }
        if (_host.OnCancel is { } cancel && OrderAcceptance.CanCancelOrder(status) && !OrderAcceptance.IsPendingAcceptance(status))
        {
            // Deliberately quieter than the actions around it.
            var cancelBtn = Ux.Button(OrdersStrings.CancelOrderAction, "order-cancel", () => cancel(live), enabled: !pending);
            cancelBtn.Opacity = 0.75;
            Full(cancelBtn);
        }
        if (!paid)
        {
            if (_host.OnShowBill is not null || _host.OnTransfer is not null)
            {
                var row = new UniformGrid2();
                if (_host.OnShowBill is { } bill)
                    row.Add(Ux.Button("🧾 " + WorkStrings.BillBillAction, "order-bill", () => bill(live), ButtonKind.Normal, true));
                if (_host.OnTransfer is { } transfer)
                {
                    // Only when nothing blocks moving the order.
                    if (TableTransfer.SourceBlock(live) == null)
                        row.Add(Ux.Button("⇄ " + WorkStrings.BillTransferAction, "order-transfer", () => transfer(live), ButtonKind.Normal, enabled: !pending));
                }
                Full(row.Panel);
            }
        }
        var precheckAt = BillTime.HhMm(detail.Order?.PosPayment?.PrecheckAt);
        if (precheckAt is not null)
        {
            var marker = Ux.Text("🧾 " + WorkStrings.BillPrecheckPrintedAt(precheckAt), "Garvora.Text.Body",
                Ux.Rgb(0x059669), false, wrap: true);
            p.Children.Add(Ux.Group("order-precheck-at", marker, marker.Text));
        }
        return p;
    }

    private static Button Paid(Button b)
    {
        b.Background = Ux.Rgb(0x059669);
        b.Foreground = Brushes.White;
        b.FontWeight = FontWeights.SemiBold;
        return b;
    }

    private static string NameOf(OrderItem item, MenuNames names) =>
        string.IsNullOrWhiteSpace(item.ItemName) ? names.Items.TryGetValue(item.ItemId, out var n) ? n : item.ItemId : item.ItemName;
    /// <summary>
    /// A blank status is treated as "new" for its label and colour.
    /// </summary>
    private static string Blank(string s) => string.IsNullOrWhiteSpace(s) ? "new" : s;
}
