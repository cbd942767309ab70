// Stand-in for Garvora.Orders.Taking: taking an order: ticket lines and their options, the ticket's
// payload and its submit, drafts kept on disk, and who may cancel. Working replacement.
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Core.Net;
using Garvora.Core.Orders;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;
using Garvora.Orders.Signals;
using Garvora.Orders.State;

namespace Garvora.Orders.Taking;

/// <summary>The options picked for a menu item: a variant per group, add-ons, and options per modifier.</summary>
public sealed class ItemChoice(IReadOnlyDictionary<string, CdnVariant> variants, IReadOnlyList<CdnAddon> addons,
    IReadOnlyDictionary<string, IReadOnlyList<CdnModifierOption>> modifiers)
{
    public IReadOnlyDictionary<string, CdnVariant> Variants { get; } = variants;
    public IReadOnlyList<CdnAddon> Addons { get; } = addons;
    public IReadOnlyDictionary<string, IReadOnlyList<CdnModifierOption>> Modifiers { get; } = modifiers;

    /// <summary>The first variant of each group, nothing else.</summary>
    public static ItemChoice Defaults(CdnMenuItem item) => new(
        item.VariantGroups.Where(g => g.Variants.Count > 0).ToDictionary(g => g.Id, g => g.Variants[0]),
        [],
        item.Modifiers.ToDictionary(m => m.Id, _ => (IReadOnlyList<CdnModifierOption>)[]));

    /// <summary>Whether the item has anything to pick.</summary>
    public static bool NeedsDialog(CdnMenuItem item) =>
        item.VariantGroups.Any(g => g.Variants.Count > 1) || item.Addons.Count > 0 || item.Modifiers.Any(m => m.Options.Count > 0);

    /// <summary>Every group has its variant and every modifier is within its min and max.</summary>
    public bool Satisfies(CdnMenuItem item) =>
        item.VariantGroups.All(g => g.Variants.Count == 0 || Variants.ContainsKey(g.Id))
        && item.Modifiers.All(m =>
        {
            var n = Modifiers.GetValueOrDefault(m.Id)?.Count ?? 0;
            var min = Math.Max(m.MinSelections ?? 0, m.Required == true ? 1 : 0);
            return n >= min && (m.MaxSelections is not > 0 || n <= m.MaxSelections);
        });
}

/// <summary>A line of the ticket being taken.</summary>
public sealed record TicketLine
{
    public string LineId { get; init; } = "";
    public string ItemId { get; init; } = "";
    public string Name { get; init; } = "";
    /// <summary>The item's price with its options.</summary>
    public double UnitPrice { get; init; }
    public double Quantity { get; init; } = 1;
    public bool SoldByWeight { get; init; }
    public string? Note { get; init; }
    public IReadOnlyDictionary<string, string> Variants { get; init; } = new Dictionary<string, string>();
    public IReadOnlyList<string> Addons { get; init; } = [];
    public IReadOnlyDictionary<string, IReadOnlyList<string>> Modifiers { get; init; } = new Dictionary<string, IReadOnlyList<string>>();
    /// <summary>The names of the picked options by id, to show under the line.</summary>
    public IReadOnlyDictionary<string, string> OptionNames { get; init; } = new Dictionary<string, string>();

    public double LineTotal => Math.Round(UnitPrice * Quantity, 2);

    /// <summary>The line as an order item, status "new".</summary>
    public JsonObject ToOrderItemJson() => JsonSerializer.SerializeToNode(new Core.Models.OrderItem
    {
        LineId = LineId, ItemId = ItemId, ItemName = Name, Quantity = Quantity, UnitPrice = UnitPrice, TotalPrice = LineTotal,
        SoldByWeight = SoldByWeight, WorkflowStatus = "new", Note = Note,
        Variants = Variants.Count > 0 ? Variants : null, Addons = Addons.Count > 0 ? Addons : null, Modifiers = Modifiers.Count > 0 ? Modifiers : null,
    }, GarvoraJson.Options)!.AsObject();
}

public static class TakingLogic
{
    /// <summary>Adds n of the item: to the same line when one with the same options and no note exists.</summary>
    public static IReadOnlyList<TicketLine> Add(IReadOnlyList<TicketLine> lines, CdnMenuItem item, ItemChoice? choice, int n = 1)
    {
        var variants = choice?.Variants.ToDictionary(kv => kv.Key, kv => kv.Value.Id) ?? [];
        var addons = choice?.Addons.Select(a => a.Id).ToList() ?? [];
        var modifiers = choice?.Modifiers.Where(kv => kv.Value.Count > 0)
            .ToDictionary(kv => kv.Key, kv => (IReadOnlyList<string>)kv.Value.Select(o => o.Id).ToList()) ?? [];
        var same = lines.FirstOrDefault(l => l.ItemId == item.Id && l.Note is null && !item.SoldByWeight
            && l.Variants.OrderBy(kv => kv.Key).SequenceEqual(variants.OrderBy(kv => kv.Key))
            && l.Addons.SequenceEqual(addons)
            && l.Modifiers.Keys.Order().SequenceEqual(modifiers.Keys.Order())
            && l.Modifiers.All(kv => kv.Value.SequenceEqual(modifiers[kv.Key])));
        if (same is not null) return lines.Select(l => l == same ? l with { Quantity = l.Quantity + n } : l).ToList();
        var names = new Dictionary<string, string>();
        foreach (var v in choice?.Variants.Values ?? []) names[v.Id] = v.Name;
        foreach (var a in choice?.Addons ?? []) names[a.Id] = a.Name;
        foreach (var o in choice?.Modifiers.Values.SelectMany(x => x) ?? []) names[o.Id] = o.Name;
        var price = item.Price + (choice?.Variants.Values.Sum(v => v.Price) ?? 0) + (choice?.Addons.Sum(a => a.Price) ?? 0)
            + (choice?.Modifiers.Values.SelectMany(x => x).Sum(o => o.Price) ?? 0);
        return [.. lines, new TicketLine
        {
            LineId = Guid.NewGuid().ToString("N"), ItemId = item.Id, Name = item.Name, UnitPrice = price, Quantity = n,
            SoldByWeight = item.SoldByWeight, Variants = variants, Addons = addons, Modifiers = modifiers, OptionNames = names,
        }];
    }

    public static IReadOnlyList<TicketLine> SetNote(IReadOnlyList<TicketLine> lines, string lineId, string? note) =>
        lines.Select(l => l.LineId == lineId ? l with { Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim() } : l).ToList();

    /// <summary>A quantity of zero or less removes the line.</summary>
    public static IReadOnlyList<TicketLine> SetQuantity(IReadOnlyList<TicketLine> lines, string lineId, double quantity) =>
        lines.Where(l => l.LineId != lineId || quantity > 0).Select(l => l.LineId == lineId ? l with { Quantity = quantity } : l).ToList();

    public static double Total(IReadOnlyList<TicketLine> lines) => Math.Round(lines.Sum(l => l.LineTotal), 2);

    /// <summary>Categories with their items on sale now; the uncategorized ones in a category with no id.</summary>
    public static IReadOnlyList<CdnCategory> VisibleCategories(CdnMenu menu)
    {
        static IReadOnlyList<CdnMenuItem> OnSale(IEnumerable<CdnMenuItem> items) => items.Where(i => i.Status != "hidden" && !i.Stoplist).ToList();
        return menu.Categories.Select(c => c with { Items = OnSale(c.Items) })
            .Append(new CdnCategory { Items = OnSale(menu.Uncategorized) })
            .Where(c => c.Items.Count > 0)
            .ToList();
    }

    /// <summary>A new order of the ticket: at the table (dine-in) or without one (pickup), by me.</summary>
    public static JsonObject CreatePayload(string id, IReadOnlyList<TicketLine> lines, string nowIso, string locale, TableCode? table,
        string? notes, int? guests, StaffIdentity? me, double? addOnTax, string currency, GuestAllergy? guestAllergy = null) =>
        new()
        {
            ["orderId"] = id,
            ["locationId"] = table?.LocationId,
            ["status"] = "new",
            ["orderType"] = table is null ? "pickup" : "dine-in",
            ["source"] = "waiter",
            ["qrCode"] = table?.Id,
            ["qrCodeName"] = table?.Name,
            ["notes"] = notes,
            ["guests"] = guests,
            ["locale"] = locale,
            ["currency"] = currency,
            ["addOnTax"] = addOnTax,
            ["waiter"] = me is null ? null : new JsonObject { ["sub"] = me.Sub, ["name"] = me.Name },
            ["guestAllergy"] = GuestAllergies.Normalize(guestAllergy) is { } a ? JsonSerializer.SerializeToNode(a, GarvoraJson.Options) : null,
            ["createdAt"] = nowIso,
            ["items"] = new JsonArray(lines.Select(l => (JsonNode)l.ToOrderItemJson()).ToArray()),
        };

    /// <summary>Sends the ticket: appended to the existing order, else a new order; the order id and the outcome.</summary>
    public static async Task<(string OrderId, SignalResult Result)> SubmitAsync(OrderActionsRepository actions, string folder, string locationId,
        IReadOnlyList<TicketLine> lines, string? existingOrderId, Func<string, JsonObject> payload)
    {
        if (existingOrderId is { } existing)
            return (existing, await actions.SendAsync(folder, existing, "append",
                new JsonObject { ["items"] = new JsonArray(lines.Select(l => (JsonNode)l.ToOrderItemJson()).ToArray()) }).ConfigureAwait(false));
        var id = Guid.NewGuid().ToString("N");
        var order = payload(id);
        order["locationId"] = locationId;
        return (id, await actions.SendAsync(folder, id, "create", new JsonObject { ["order"] = order }).ConfigureAwait(false));
    }
}

/// <summary>An unsent ticket, kept per staff member and location.</summary>
public sealed record TicketDraft
{
    public string OwnerId { get; init; } = "";
    public string? LocationId { get; init; }
    public string? TableId { get; init; }
    public string? TableName { get; init; }
    public string? TargetOrderId { get; init; }
    public int? TargetOrderNumber { get; init; }
    public IReadOnlyList<TicketLine> Lines { get; init; } = [];
    public string? OrderNotes { get; init; }
    public int? Guests { get; init; }
    public long SavedAtMs { get; init; }

    public bool IsEmpty() => Lines.Count == 0 && string.IsNullOrWhiteSpace(OrderNotes);

    /// <summary>Items on the ticket: a weighed line counts as one.</summary>
    public int ItemCount() => (int)Math.Round(Lines.Sum(l => l.SoldByWeight ? 1 : l.Quantity));
}

public static class TicketDrafts
{
    /// <summary>How long a draft is offered again.</summary>
    public static readonly TimeSpan Keep = TimeSpan.FromHours(12);

    public static bool ShouldOffer(TicketDraft found) =>
        !found.IsEmpty() && DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - found.SavedAtMs < (long)Keep.TotalMilliseconds;

    /// <summary>The draft's lines as a new order (its order is gone).</summary>
    public static TicketDraft AsNewOrder(TicketDraft d) => d with { TargetOrderId = null, TargetOrderNumber = null };
}

/// <summary>Drafts on disk: <c>{root}/{owner}/{location}.json</c>.</summary>
public sealed class TicketDraftStore(string root)
{
    public async Task SaveAsync(TicketDraft draft, CancellationToken ct)
    {
        var path = PathOf(draft.OwnerId, draft.LocationId);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, GarvoraJson.Serialize(draft), ct).ConfigureAwait(false);
    }

    /// <summary>The owner's most recently saved draft; null when there is none.</summary>
    public async Task<TicketDraft?> LatestAsync(string ownerId, CancellationToken ct)
    {
        var dir = Path.Combine(root, Safe(ownerId));
        if (!Directory.Exists(dir)) return null;
        TicketDraft? latest = null;
        foreach (var file in Directory.EnumerateFiles(dir, "*.json"))
            if (GarvoraJson.TryDeserialize<TicketDraft>(await File.ReadAllTextAsync(file, ct).ConfigureAwait(false), out var d)
                && (latest is null || d.SavedAtMs > latest.SavedAtMs))
                latest = d;
        return latest;
    }

    public Task ClearAsync(string ownerId, string? locationId, CancellationToken ct)
    {
        File.Delete(PathOf(ownerId, locationId));
        return Task.CompletedTask;
    }

    public Task ClearAllAsync()
    {
        if (Directory.Exists(root)) Directory.Delete(root, true);
        return Task.CompletedTask;
    }

    private string PathOf(string ownerId, string? locationId) => Path.Combine(root, Safe(ownerId), Safe(locationId ?? "_") + ".json");

    private static string Safe(string name) => string.Concat(name.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '_'));
}

/// <summary>Whether cancelling an order is allowed here or needs a manager.</summary>
public enum OrderCancelPermission { Allow, Deny }

public static class OrderRules
{
    private static readonly HashSet<string> Managers = new(StringComparer.OrdinalIgnoreCase) { "owner", "manager", "admin" };

    public static bool IsManagerRole(string? role) => role is not null && Managers.Contains(role);

    /// <summary>A waiter cancels only while nothing has reached the kitchen; a manager always.</summary>
    public static OrderCancelPermission CancelPermission(bool isManager, IReadOnlyList<string> itemStatuses) =>
        isManager || itemStatuses.All(s => s is "new" or "cancelled" or "rejected") ? OrderCancelPermission.Allow : OrderCancelPermission.Deny;

    /// <summary>The lines' statuses: from the open document when it is this order's, else from the row.</summary>
    public static IReadOnlyList<string> ItemStatuses(Core.Models.OrderSummary o, Core.Models.OrderFile? order) =>
        order is not null && order.OrderId == o.OrderId
            ? order.Items.Select(OrderAcceptance.EffectiveWorkflowStatus).ToList()
            : o.ItemIds.Select(i => i.S).ToList();
}
