// Stand-in for Garvora.Orders.Attention: who needs staff now (calls, bills, ready dishes, new
// orders), whose business it is, the banner and its texts. Working replacement (pure logic over
// the orders list).
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.State;

namespace Garvora.Orders.Attention;

public enum AttentionKind { OrderWaiting, ReadyToServe, ReadyCollapsed, Bill, Ack, Ready }

/// <summary>Something on the attention list: a waiting guest, a bill, ready lines, a new order.</summary>
public sealed record AttentionItem(AttentionKind Kind, string OrderId, int OrderNumber, string? TableLabel, string? Reason,
    long? SinceMs, int ReadyCount);

/// <summary>The banner on screen: what it says, for which order and table, since when.</summary>
public sealed record AttentionBanner(AttentionKind Kind, string OrderId, string TableKey, string Text, long AtTicks);

/// <summary>Whose attention this is: my role and sub, my tables, the tables someone has, monitor mode, notify all.</summary>
public sealed record ScopeContext(string? Role, string? Me, IReadOnlySet<string> MyTableCodeIds, IReadOnlySet<string> AssignedTables,
    bool Monitor, bool NotifyAll);

public static class AttentionScope
{
    /// <summary>
    /// A station (monitor) hears of new orders and ready lines; a manager, or notify-all, of
    /// everything; a waiter of their orders and tables, and of orders on tables nobody has.
    /// </summary>
    public static bool ShouldAlert(ScopeContext ctx, AttentionKind kind, string? waiterSub, string? qrCode)
    {
        if (ctx.Monitor) return kind is AttentionKind.Ack or AttentionKind.Ready;
        if (ctx.NotifyAll || Taking.OrderRules.IsManagerRole(ctx.Role)) return true;
        if (!string.IsNullOrEmpty(waiterSub)) return waiterSub == ctx.Me;
        return qrCode is null || ctx.MyTableCodeIds.Contains(qrCode) || !ctx.AssignedTables.Contains(qrCode);
    }
}

public static class AttentionCenter
{
    /// <summary>
    /// Calls and bill requests first (longest waiting first), then ready lines, then unseen new
    /// orders; an order that calls is listed once, as its call.
    /// </summary>
    public static IReadOnlyList<AttentionItem> Build(OrdersUi ui, HashSet<string> unseen, Func<OrderSummary, AttentionKind, bool> inScope,
        Func<OrderSummary, string?> tableName)
    {
        var open = ui.Orders.Where(o => !OrderStatuses.Closed.Contains(o.Status)).ToList();
        IEnumerable<AttentionItem> Of(AttentionKind kind, Func<OrderSummary, bool> when, Func<OrderSummary, AttentionItem> item) =>
            open.Where(o => when(o) && inScope(o, kind)).Select(item);
        AttentionItem Item(OrderSummary o, AttentionKind k, string? reason = null, long? since = null, int ready = 0) =>
            new(k, o.OrderId, o.OrderNumber, tableName(o), reason, since, ready);
        bool Calls(OrderSummary o) => o.WaiterCallActive && !ui.AcknowledgedWaiterCalls.Contains(o.OrderId);
        bool IsBill(OrderSummary o) => o.WaiterCallReason?.Trim().ToLowerInvariant() == "bill";
        return Of(AttentionKind.OrderWaiting, o => Calls(o) && !IsBill(o),
                o => Item(o, AttentionKind.OrderWaiting, o.WaiterCallReason, WaiterCalls.SinceMs(o, null)))
            .Concat(Of(AttentionKind.Bill, o => Calls(o) && IsBill(o), o => Item(o, AttentionKind.Bill, "bill", WaiterCalls.SinceMs(o, null))))
            .OrderBy(i => i.SinceMs ?? long.MaxValue)
            .Concat(Of(AttentionKind.ReadyToServe, o => TablesLogic.ReadyItemCount(o) > 0,
                o => Item(o, AttentionKind.ReadyToServe, ready: TablesLogic.ReadyItemCount(o))))
            .Concat(Of(AttentionKind.Ack, o => unseen.Contains(o.OrderId) && !Calls(o), o => Item(o, AttentionKind.Ack, since: Coursing.ParseIsoMs(o.CreatedAt))))
            .ToList();
    }
}

public static class AttentionText
{
    /// <summary>
    /// The line for the kind: "{table}: " (or "#n: ") then what happened, with the reason of a call
    /// (an acknowledge handed a reason is that call) or the items that are ready. <c>s</c> gives a text by its field name, <c>reason</c> a call reason's label.
    /// </summary>
    public static string Title(Func<string, string> s, Func<string, string> reason, AttentionKind kind, string? tableName,
        string orderNumber, string? callReason, IReadOnlyList<string> items)
    {
        var where = tableName is { Length: > 0 } t ? s("notifTableTitle").Replace("{table}", t) : s("notifOrderNumTitle").Replace("{num}", orderNumber);
        var what = kind switch
        {
            AttentionKind.OrderWaiting => callReason is null ? s("notifGuestCallsWaiter") : reason(callReason),
            AttentionKind.Ack when callReason is not null => reason(callReason),
            AttentionKind.Bill => reason("bill"),
            AttentionKind.Ready or AttentionKind.ReadyToServe or AttentionKind.ReadyCollapsed =>
                items.Count > 0 ? s("notifReadyItems").Replace("{items}", string.Join(", ", items)) : s("notifOrderReady"),
            _ => s("notifNewOrder"),
        };
        return where + ": " + what;
    }

    /// <summary>"waiting N s / N min"; null without a start.</summary>
    public static string? WaitingLabel(Func<string, string> s, long? sinceMs, long nowMs)
    {
        if (sinceMs is not { } since) return null;
        var sec = Math.Max(0, (nowMs - since) / 1000);
        return sec < 60 ? s("attentionWaitingSec").Replace("{n}", sec.ToString()) : s("attentionWaitingMin").Replace("{n}", (sec / 60).ToString());
    }
}

public static class BannerCoalescer
{
    /// <summary>How long a banner gathers the next ones of its table.</summary>
    public const long WindowMs = 5000;

    /// <summary>
    /// The next banner and whether it escalates (sound): a new table, or a more urgent kind on the
    /// same table, escalates; a repeat within the window only takes the new text. A ready dish
    /// shows as ready to serve, the kind whose banner offers Serve.
    /// </summary>
    public static (AttentionBanner, bool) Next(AttentionBanner? banner, AttentionKind kind, string orderId, string tableKey, string text,
        long nowTicks, long windowMs = WindowMs)
    {
        if (kind == AttentionKind.Ready) kind = AttentionKind.ReadyToServe;
        var next = new AttentionBanner(kind, orderId, tableKey, text, nowTicks);
        if (banner is null || banner.TableKey != tableKey || nowTicks - banner.AtTicks > windowMs) return (next, true);
        return (next, Urgency(kind) > Urgency(banner.Kind));
    }

    private static int Urgency(AttentionKind k) => k switch
    {
        AttentionKind.OrderWaiting => 3,
        AttentionKind.Bill => 2,
        AttentionKind.Ack => 1,
        _ => 0,
    };
}

/// <summary>Opening an order by id: found, read the list again, or wait for the list.</summary>
public abstract record OpenOrderStep
{
    public sealed record Found(OrderSummary Order) : OpenOrderStep;

    public sealed record Refresh : OpenOrderStep;

    public sealed record Wait : OpenOrderStep;

    public sealed record NotFound : OpenOrderStep;

    public static OpenOrderStep Resolve(string orderId, IReadOnlyList<OrderSummary> orders, bool loading, bool refreshed) =>
        orders.FirstOrDefault(o => string.Equals(o.OrderId, orderId, StringComparison.OrdinalIgnoreCase)) is { } o ? new Found(o)
        : loading ? new Wait()
        : refreshed ? new NotFound()
        : new Refresh();
}
