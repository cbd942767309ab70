using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using Garvora.Voice;
using WeldeFen.Strings;

namespace WeldeFen.Voice;

/// <summary>
/// Applies a voice command for the waiter, narrowed to the waiter's single-order world: kitchen
/// handoff, lifecycle of the order, add/remove items, mark items ready, read the order aloud.
/// Item mutations go through the monitor's actions service.
/// </summary>
public sealed class WorkVoiceHandler : IVoiceActionHandler
{
    private readonly WorkVoice V;

    public WorkVoiceHandler(WorkVoice voice) => V = voice;

    public async Task<VoiceOutcome> HandleAsync(VoiceCommand command, CancellationToken ct = default)
    {
        // Runs before the app_intent check so admin-shaped order commands reach the waiter intents
        // instead of being rejected.
        command = TranslateAdminAction(command);
        if (command.Action != "app_intent")
            return VoiceOutcome.NotSupportedHere;

        var intent = command.Intent;
        // An app intent with no intent name fails with an empty message.
        if (intent is null) return new VoiceOutcome.Failed("");
        // Answered before target resolution, so listing ready dishes works even with no order
        // open.
        if (intent == "list_ready") return V.Announcements.ListReady();

        // The order open in the detail card is what "current" resolves to.
        var m = V.M;
        var openId = m.Detail.Order?.OrderId;
        // The open order is looked up again in the live list, so a detail card showing an order no
        // longer listed resolves to null here.
        var open = openId != null ? m.Orders.Orders.FirstOrDefault(o => o.OrderId == openId) : null;
        // Closed orders are off-limits, so a target naming one is just "no order".
        var order = VoiceOrderTargets.Resolve(command.Target, m.Orders.Orders, open, OrderStatuses.Closed);
        if (order is null) return new VoiceOutcome.Failed(WorkStrings.VoiceNoOrder);

        switch (intent)
        {
            // These four only bring up the order card; nothing is sent or paid by voice, and with
            // no attached shell they are unsupported.
            case "open_table":
            case "open_order":
            case "call_bill":
            case "mark_paid":
                var shell = V.Shell;
                if (shell is null) return VoiceOutcome.NotSupportedHere;
                shell.OpenOrder(order);
                return new VoiceOutcome.Navigated(null);
            case "send_to_kitchen":
                await m.SendToKitchenAsync(order);
                return new VoiceOutcome.Ok("");
            case "mark_served":
                await m.MarkCompletedAsync(order);
                return new VoiceOutcome.Ok("");
            case "add_item":
                // A missing quantity means one; AddItemAsync also raises zero or negative values
                // to 1.
                return await AddItemAsync(order, command.Value, command.Quantity ?? 1, ct);
            case "remove_item":
                return await RemoveItemAsync(order, command.Value, ct);
            case "mark_ready":
                return await MarkReadyAsync(order, command.Value, ct);
            case "read_order":
                return await ReadOrderAsync(order, ct);
            default:
                return VoiceOutcome.NotSupportedHere;
        }
    }

    /// <summary>
    /// Admin-shaped order actions (add item, remove item, mark paid) are rebuilt as the waiter's app
    /// intents, aimed at the spoken order number or else the current order; every other command
    /// passes through unchanged.
    /// </summary>
    internal static VoiceCommand TranslateAdminAction(VoiceCommand c)
    {
        // Spoken order number wins; otherwise the target falls back to the order open in the
        // detail card.
        var target = string.IsNullOrWhiteSpace(c.OrderNumber) ? "current" : "order:" + c.OrderNumber;
        return c.Action switch
        {
            "order_add_item" => c with { Action = "app_intent", Intent = "add_item",
                Target = target, Value = c.ItemName },
            "order_remove_item" => c with { Action = "app_intent", Intent = "remove_item",
                Target = target, Value = c.ItemName },
            "order_mark_paid" => c with { Action = "app_intent", Intent = "mark_paid",
                Target = target },
            _ => c,
        };
    }

    private Task<OrderFile?> DetailsAsync(OrderSummary o, CancellationToken ct) =>
        V.Work.Orders.FetchOrderDetailsAsync(V.M.OrderFolder(o.LocationId), o.OrderId, ct);

    /// <summary>
    /// Falls back to the menu-name cache and then to a generic label, so spoken and matched names
    /// are never null.
    /// </summary>
    private string DisplayName(OrderItem item) => item.ItemName
        ?? (V.M.Orders.MenuNames.Items.TryGetValue(item.ItemId, out var n) ? n : WorkStrings.OrderItems);

    private async Task<VoiceOutcome> AddItemAsync(OrderSummary order, string? itemName, int qty,
        CancellationToken ct)
    {
        var query = itemName?.Trim() ?? "";
        if (query.Length == 0) return new VoiceOutcome.Failed(WorkStrings.VoiceItemNotFound(""));

        // No location known at all — the order's menu can't be resolved.
        if (V.Work.Location(order.LocationId) is null && V.M.Orders.Locations.Count == 0)
            return new VoiceOutcome.Failed(V.Work.NoLocationText(WorkStrings.ErrorNoLocation));

        // Cached menu first; fetching only on a cache miss.
        var menu = V.Work.PeekMenu(order.LocationId) ?? await V.Work.FetchMenuAsync(order.LocationId);
        var item = menu is null ? null : FindMenuItem(menu, query);
        // Not finding the item is an Ok outcome carrying the spoken message, not a failure.
        if (item is null) return new VoiceOutcome.Ok(WorkStrings.VoiceItemNotFound(query));

        var q = Math.Max(1, qty);
        // Builds a single line through the ticket logic on an empty ticket so the sent JSON
        // matches lines made by manual order taking.
        var line = TakingLogic.Add(Array.Empty<TicketLine>(), item, null, q, null)[0];
        var outcome = await V.M.Actions.AppendItemJsonAsync(
            V.M.OrderFolder(order.LocationId), order.OrderId, line.ToOrderItemJson(), ct);
        if (!outcome.Success) return new VoiceOutcome.Failed(WorkStrings.FlashActionFailed);
        RefreshSoon();
        return new VoiceOutcome.Ok(q > 1 ? WorkStrings.VoiceAddedQty(q, item.Name) : WorkStrings.VoiceAdded(item.Name));
    }

    /// <summary>Exact name first, then substring both ways; hidden and stop-listed items are skipped.</summary>
    internal static CdnMenuItem? FindMenuItem(CdnMenu menu, string query)
    {
        var q = query.ToLowerInvariant();
        // Uncategorized items are included; nameless items are dropped so the name comparisons
        // below can't hit null.
        var all = menu.Categories.SelectMany(c => c.Items).Concat(menu.Uncategorized)
            .Where(i => i.Status != "hidden" && !i.Stoplist && !string.IsNullOrWhiteSpace(i.Name))
            .ToList();
        // Exact match first; then a menu name containing the query ("soup" finds "Tomato soup");
        // then the query containing a name ("large cola please" finds "Cola").
        return all.FirstOrDefault(i => i.Name.ToLowerInvariant() == q)
            ?? all.FirstOrDefault(i => i.Name.ToLowerInvariant().Contains(q, StringComparison.Ordinal))
            ?? all.FirstOrDefault(i => q.Contains(i.Name.ToLowerInvariant(), StringComparison.Ordinal));
    }

    private async Task<VoiceOutcome> RemoveItemAsync(OrderSummary order, string? itemName, CancellationToken ct)
    {
        var query = itemName?.Trim() ?? "";
        if (query.Length == 0) return new VoiceOutcome.Failed(WorkStrings.VoiceItemNotFound(""));
        var details = await DetailsAsync(order, ct);
        var q = query.ToLowerInvariant();
        // Removes only the first matching line, in order-file order, even when several lines
        // match.
        var line = details!.Items.FirstOrDefault(i => DisplayName(i).ToLowerInvariant().Contains(q, StringComparison.Ordinal));
        if (line is null) return new VoiceOutcome.Ok(WorkStrings.VoiceItemNotFound(query));
        var outcome = await V.M.Actions.RemoveItemAsync(V.M.OrderFolder(order.LocationId), order.OrderId, line.LineId, null, ct);
        if (!outcome.Success) return new VoiceOutcome.Failed(WorkStrings.FlashActionFailed);
        // Keeps the announcement queue from announcing a line that no longer exists.
        V.Announcements.OnItemCleared(order.OrderId, line.LineId); // a removed line can't be "ready" any more
        RefreshSoon();
        return new VoiceOutcome.Ok(WorkStrings.VoiceRemoved(DisplayName(line)));
    }

    /// <summary>Item statuses that a ready mark skips.</summary>
    private static readonly IReadOnlySet<string> NotReadyable =
        new HashSet<string> { "ready", "served", "paid", "cancelled", "rejected" };

    private async Task<VoiceOutcome> MarkReadyAsync(OrderSummary order, string? itemName, CancellationToken ct)
    {
        var details = await DetailsAsync(order, ct);
        // An empty query marks every still-eligible item in the order ready.
        var q = itemName?.Trim().ToLowerInvariant() ?? "";
        // Items without a status count as "new", so they can be marked ready.
        var items = details!.Items.Where(i => !NotReadyable.Contains(i.WorkflowStatus ?? "new"))
            .Where(i => q.Length == 0 || DisplayName(i).ToLowerInvariant().Contains(q, StringComparison.Ordinal))
            .ToList();
        if (items.Count == 0) return new VoiceOutcome.Ok(WorkStrings.VoiceItemNotFound(itemName ?? ""));
        // Sequential on purpose: one status change at a time per line.
        foreach (var it in items) await V.M.ChangeItemStatusAsync(order, it.LineId, "ready");
        return new VoiceOutcome.Ok(WorkStrings.VoiceMarkedReady);
    }

    private async Task<VoiceOutcome> ReadOrderAsync(OrderSummary order, CancellationToken ct)
    {
        var details = await DetailsAsync(order, ct);
        if (details!.Items.Count == 0) return new VoiceOutcome.Ok(WorkStrings.VoiceOrderEmpty);
        var items = string.Join(", ", details.Items.Select(i =>
            $"{QtyFormat.FormatLineQtySuffixed(i.Quantity, i.SoldByWeight ?? false)} {DisplayName(i)}"));
        return new VoiceOutcome.Ok(WorkStrings.VoiceReadOrder(V.TableLabel(order.QrCodeName, order.QrCode, order.OrderNumber), items));
    }

    /// <summary>
    /// Short-delay background re-fetch after a mutation, so the list catches up with the write.
    /// </summary>
    private void RefreshSoon() => _ = Task.Run(async () =>
    {
        // Fire-and-forget with a fixed 2-second delay so the backend has time to reflect the
        // write; exceptions are not observed.
        await Task.Delay(2000);
        await V.M.RefreshAsync();
    });
}
