/*
 * Turns parsed voice commands into waiter actions on orders. HandleAsync first rewrites the shared
 * parser's order_* actions into app intents, answers list_ready from the announcement tracker,
 * then resolves one target order and dispatches on the intent. Intents that work on lines fetch
 * the order's full details and match the spoken name by case-insensitive substring against each
 * line's display name. Adding an item instead matches against the location's active menu. After a
 * successful add or remove, a delayed background refresh is scheduled.
 */
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using Garvora.UI.Localization;
using Garvora.Voice;
using WeldeFen.Screens;
using WeldeFen.Strings;

namespace WeldeFen.Voice;

/// <summary>
/// Voice intents for waiters: opening an order, sending it to the kitchen, marking
/// it served or its lines ready, reading it aloud, and adding or removing items.
/// Adding an item resolves the spoken name against the location's menu.
/// </summary>
public sealed class WorkVoiceHandler : IVoiceActionHandler
{
    private WorkVoice _voice;
    public WorkVoiceHandler(WorkVoice voice) { _voice = voice; }

    /// <summary>
    /// Returns NotSupportedHere for anything that is not an app intent or is an unknown intent, and
    /// Failed when the intent is null or no order can be resolved.
    /// </summary>
    public async Task<VoiceOutcome> HandleAsync(VoiceCommand command, CancellationToken ct = default)
    {
        VoiceCommand c = TranslateAdminAction(command);
        if (c.Action != "app_intent") return VoiceOutcome.NotSupportedHere;
        if (c.Intent == null) return new VoiceOutcome.Failed("");
        switch (c.Intent)
        {
            // Handled before an order is resolved because it reports ready dishes across every
            // open order, not one target.
            case "list_ready":
                return _voice.Announcements.ListReady();
        }
        OrdersMonitorController m = _voice.Monitor;
        string openId = m.Detail.Order?.OrderId;
        // Stays null when nothing is open in the detail pane or when the open order is no longer
        // in the monitor's list.
        OrderSummary open = openId == null ? null : m.Orders.Orders.FirstOrDefault(o => o.OrderId == openId);
        OrderSummary o = VoiceOrderTargets.Resolve(c.Target, m.Orders.Orders, open, OrderStatuses.Closed);
        if (o == null)
            return new VoiceOutcome.Failed(WorkStrings.VoiceNoOrder);
        switch (c.Intent)
        {
            // These four intents only open the resolved order in the shell; without a shell they
            // are not supported.
            case "open_table":
            case "open_order":
            case "call_bill":
            case "mark_paid":
            {
                WorkShell shell = _voice.Shell;
                if (shell == null) return VoiceOutcome.NotSupportedHere;
                shell.OpenOrder(o);
                return new VoiceOutcome.Navigated(null);
            }
            case "send_to_kitchen":
                await m.SendToKitchenAsync(o);
                return new VoiceOutcome.Ok("");
            case "mark_served":
                await m.MarkCompletedAsync(o);
                return new VoiceOutcome.Ok("");
            case "add_item":
                // A missing or non-positive quantity asks the user for one instead of assuming
                // one.
                if (c.Quantity is not int q || q <= 0)
                    return new VoiceOutcome.Clarify(
                        AssistantCardLabels.ForLocale(GarvoraLanguage.Current).AskQuantity, null, null);
                return await AddItemAsync(o, c.ItemId, c.Value, q, ct);
            case "remove_item":
                return await RemoveItemAsync(o, c.Value, ct);
            case "mark_ready":
                return await MarkReadyAsync(o, c.Value, ct);
            case "read_order":
                return await ReadOrderAsync(o, ct);
        }
        return VoiceOutcome.NotSupportedHere;
    }

    /// <summary>
    /// Maps the shared parser's <c>order_*</c> actions to app intents, targeting the
    /// spoken order number, or the order currently open (the <c>current</c> token)
    /// when none was spoken.
    /// </summary>
    internal static VoiceCommand TranslateAdminAction(VoiceCommand c)
    {
        // Example: OrderNumber "12" gives the target "order:12", and a blank number gives
        // "current".
        string target = string.IsNullOrWhiteSpace(c.OrderNumber) ? "current" : "order:" + c.OrderNumber;
        // Any other action, including one that is already an app intent, passes through unchanged.
        return c.Action switch
        {
            "order_add_item" =>
                c with { Action = "app_intent", Intent = "add_item", Target = target, Value = c.ItemName },
            "order_remove_item" =>
                c with { Action = "app_intent", Intent = "remove_item", Target = target, Value = c.ItemName },
            "order_mark_paid" =>
                c with { Action = "app_intent", Intent = "mark_paid", Target = target },
            _ => c,
        };
    }

    /// <summary>
    /// Loads the full order file from the location's order folder; remove, mark-ready and read all
    /// work from it.
    /// </summary>
    private Task<OrderFile> DetailsAsync(OrderSummary o, CancellationToken ct) =>
        _voice.Work.Orders.FetchOrderDetailsAsync(_voice.Monitor.OrderFolder(o.LocationId), o.OrderId, ct);

    /// <summary>The menu name override first, else the order's own snapshot.</summary>
    private string DisplayName(OrderItem item) =>
        _voice.Monitor.Orders.MenuNames.ShownItemName(item.ItemId, item.ItemName) ?? WorkStrings.OrderItems;

    private async Task<VoiceOutcome> AddItemAsync(OrderSummary order, string itemId, string itemName,
        int qty, CancellationToken ct)
    {
        // A null name becomes an empty query, so the check below can rely on Length.
        string query = itemName?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(itemId) && query.Length == 0)
            return new VoiceOutcome.Failed(WorkStrings.VoiceItemNotFound(""));
        // Fails only when neither this order's location nor any listed location is known.
        if (_voice.Work.Location(order.LocationId) == null && _voice.Monitor.Orders.Locations.Count == 0)
            return new VoiceOutcome.Failed(_voice.Work.NoLocationText(WorkStrings.ErrorNoLocation));
        // Uses the cached menu when one is available, else fetches it; a null menu is reported as
        // the item not being found.
        CdnMenu menu = _voice.Work.PeekMenu(order.LocationId) ?? await _voice.Work.FetchMenuAsync(order.LocationId);
        if (menu == null)
            return new VoiceOutcome.Ok(WorkStrings.VoiceItemNotFound(query));
        CdnMenuItem item;
        // An explicit id, such as one sent with a Clarify candidate, is looked up only among
        // active items, so a hidden or stop-listed id gives not found.
        if (!string.IsNullOrWhiteSpace(itemId))
            item = ActiveItems(menu).FirstOrDefault(i => i.Id == itemId);
        else
        {
            IReadOnlyList<CdnMenuItem> matches = FindMenuItems(menu, query);
            // Several matches ask the waiter to choose, offering at most the first eight in menu
            // order.
            if (matches.Count > 1)
                return new VoiceOutcome.Clarify(
                    AssistantCardLabels.ForLocale(GarvoraLanguage.Current).ChooseItem,
                    matches.Take(8).Select(i => new CandidateItem { ItemId = i.Id, ItemName = i.Name }).ToList(),
                    null);
            item = matches.FirstOrDefault();
        }
        if (item == null)
            return new VoiceOutcome.Ok(WorkStrings.VoiceItemNotFound(query));
        int n = Math.Max(1, qty);
        // Adding the item to an empty ticket yields the single line to append, which is sent as
        // order-item JSON.
        TicketLine line = TakingLogic.Add(Array.Empty<TicketLine>(), item, null, n).First();
        var r = await _voice.Monitor.Actions.AppendItemJsonAsync(
            _voice.Monitor.OrderFolder(order.LocationId), order.OrderId, line.ToOrderItemJson(), ct);
        // On failure nothing is refreshed and the generic action-failed text is returned.
        if (!r.Success) return new VoiceOutcome.Failed(WorkStrings.FlashActionFailed);
        RefreshSoon();
        return new VoiceOutcome.Ok(n > 1 ? WorkStrings.VoiceAddedQty(n, item.Name) : WorkStrings.VoiceAdded(item.Name));
    }

    /// <summary>
    /// Active means not hidden, not on the stoplist and with a non-blank name; categories come
    /// before uncategorized items, which decides which match counts as first.
    /// </summary>
    private static List<CdnMenuItem> ActiveItems(CdnMenu menu) =>
        menu.Categories.SelectMany(c => c.Items).Concat(menu.Uncategorized)
            .Where(i => i.Status != "hidden" && !i.Stoplist && !string.IsNullOrWhiteSpace(i.Name)).ToList();

    /// <summary>Matches a spoken name to the location's live menu: an exact name first, else substring either way.</summary>
    internal static IReadOnlyList<CdnMenuItem> FindMenuItems(CdnMenu menu, string query)
    {
        // Three tiers, each returned only when non-empty. Example: with "Cola" and "Cola Zero" on
        // the menu, "cola" matches only "Cola" exactly; "zero" matches "Cola Zero" as a substring;
        // "cola please" matches neither way, so the last tier returns "Cola" because the query
        // contains that name.
        string q = query.Trim().ToLowerInvariant();
        if (q.Length == 0) return Array.Empty<CdnMenuItem>();
        List<CdnMenuItem> all = ActiveItems(menu);
        List<CdnMenuItem> exact = all.Where(i => i.Name.ToLowerInvariant() == q).ToList();
        if (exact.Count > 0) return exact;
        List<CdnMenuItem> contains = all.Where(i => i.Name.ToLowerInvariant().Contains(q, StringComparison.Ordinal)).ToList();
        if (contains.Count > 0) return contains;
        return all.Where(i => q.Contains(i.Name.ToLowerInvariant(), StringComparison.Ordinal)).ToList();
    }

    /// <summary>The first matching menu item, or null.</summary>
    internal static CdnMenuItem FindMenuItem(CdnMenu menu, string query) =>
        FindMenuItems(menu, query).FirstOrDefault();

    private async Task<VoiceOutcome> RemoveItemAsync(OrderSummary order, string itemName, CancellationToken ct)
    {
        string query = itemName?.Trim() ?? "";
        if (query.Length == 0)
            return new VoiceOutcome.Failed(WorkStrings.VoiceItemNotFound(""));
        OrderFile d = await DetailsAsync(order, ct);
        string q = query.ToLowerInvariant();
        // Only the first matching line is removed, even when several lines match.
        OrderItem line = d.Items.FirstOrDefault(i => DisplayName(i).ToLowerInvariant().Contains(q, StringComparison.Ordinal));
        if (line == null)
            return new VoiceOutcome.Ok(WorkStrings.VoiceItemNotFound(query));
        var r = await _voice.Monitor.Actions.RemoveItemAsync(_voice.Monitor.OrderFolder(order.LocationId), order.OrderId, line.LineId, null, ct);
        if (!r.Success) return new VoiceOutcome.Failed(WorkStrings.FlashActionFailed);
        // Clears any pending ready reminder for the removed line so it is not announced again
        // later.
        _voice.Announcements.OnItemCleared(order.OrderId, line.LineId);
        RefreshSoon();
        return new VoiceOutcome.Ok(WorkStrings.VoiceRemoved(DisplayName(line)));
    }

    /// <summary>Every in-flight line of the table (matching a spoken item name, when one is given) goes to ready.</summary>
    private async Task<VoiceOutcome> MarkReadyAsync(OrderSummary order, string itemName, CancellationToken ct)
    {
        OrderFile d = await DetailsAsync(order, ct);
        string q = itemName?.Trim().ToLowerInvariant() ?? "";
        // A null status counts as "new", so such lines can be marked ready. An empty query selects
        // every line that is still in flight.
        List<OrderItem> toGo = d.Items
            .Where(i => !NotReadyable.Contains(i.WorkflowStatus ?? "new"))
            .Where(i => q.Length == 0 || DisplayName(i).ToLowerInvariant().Contains(q, StringComparison.Ordinal))
            .ToList();
        if (toGo.Count == 0)
            return new VoiceOutcome.Ok(WorkStrings.VoiceItemNotFound(itemName ?? ""));
        // Lines change one at a time, in order, and the result of each change is not checked.
        foreach (OrderItem it in toGo)
            await _voice.Monitor.ChangeItemStatusAsync(order, it.LineId, "ready");
        return new VoiceOutcome.Ok(WorkStrings.VoiceMarkedReady);
    }

    private async Task<VoiceOutcome> ReadOrderAsync(OrderSummary order, CancellationToken ct)
    {
        OrderFile d = await DetailsAsync(order, ct);
        if (d.Items.Count == 0)
            return new VoiceOutcome.Ok(WorkStrings.VoiceOrderEmpty);
        // Each line reads as its quantity with a suffix that depends on whether it is sold by
        // weight, then its display name, separated by commas.
        string items = string.Join(", ", d.Items.Select(i =>
            QtyFormat.FormatLineQtySuffixed(i.Quantity, i.SoldByWeight.GetValueOrDefault()) + " " + DisplayName(i)));
        return new VoiceOutcome.Ok(WorkStrings.VoiceReadOrder(
            _voice.TableLabel(order.QrCodeName, order.QrCode, order.OrderNumber), items));
    }

    /// <summary>A short delayed refresh picks up our own action.</summary>
    private void RefreshSoon() =>
        Task.Run(async () => { await Task.Delay(2000); await _voice.Monitor.RefreshAsync(); });

    /// <summary>
    /// Statuses from which a line is not moved to ready again.
    /// </summary>
    private static readonly IReadOnlySet<string> NotReadyable = new HashSet<string>
        { "ready", "served", "paid", "cancelled", "rejected" };
}
