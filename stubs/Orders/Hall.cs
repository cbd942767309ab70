// Stand-in for Garvora.Orders.Hall: the hall's documents (tables, menu, waiters, reservations) as
// the local point stores them. Working replacement; it also plays the server's part for the
// reservation signals (signals/update/{domain}/{id}.rsv.json in the orders bucket): they are applied
// to the location's reservations when those are read, then removed.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Garvora.Auth;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Signal;
using Garvora.Orders.Logic;
using Garvora.Sync;

namespace Garvora.Orders.Hall;

/// <summary>The guest of a delivery or pickup order.</summary>
public sealed record OrderCustomer
{
    public string? Name { get; set; }
    public string? Phone { get; set; }
    public string? PhoneCountry { get; set; }
    public string? Email { get; set; }
}

/// <summary>Where a delivery order goes.</summary>
public sealed record OrderDelivery
{
    public string? Address { get; set; }
    public double? Lat { get; set; }
    public double? Lng { get; set; }
    public string? PlaceId { get; set; }
    public string? Notes { get; set; }
}

/// <summary>A table of the hall: its code id (the QR code orders carry), name and location.</summary>
public sealed record TableCode(string Id, string Name, string LocationId);

/// <summary>The waiter assigned to a table.</summary>
public sealed record TableWaiterAssignment
{
    public string? Sub { get; init; }
    public string? Name { get; init; }
    public string? AssignedAt { get; init; }
}

/// <summary>Table code → assigned waiter (<c>users/{owner}/hall/table-waiters.json</c>).</summary>
public sealed record TableWaitersFile
{
    public IReadOnlyDictionary<string, TableWaiterAssignment> Assignments { get; init; } =
        new Dictionary<string, TableWaiterAssignment>(StringComparer.Ordinal);
    public string? UpdatedAt { get; init; }
}

/// <summary>A table reservation of a location.</summary>
public sealed record Reservation
{
    public string Id { get; init; } = "";
    public string? LocationId { get; init; }
    public string? TableId { get; init; }
    public string? HallId { get; init; }
    /// <summary>The table code the guests are seated at.</summary>
    public string? CodeId { get; init; }
    public string? TableLabel { get; init; }
    public string? ServiceItemId { get; init; }
    public string? ResourceId { get; init; }
    /// <summary>ISO start time.</summary>
    public string Start { get; init; } = "";
    public int DurationMinutes { get; init; } = 120;
    public int PartySize { get; init; } = 2;
    public string? Name { get; init; }
    public string? Phone { get; init; }
    public string? Comment { get; init; }
    /// <summary>pending, confirmed, seated, completed, cancelled, no_show.</summary>
    public string Status { get; init; } = "pending";
    public string UpdatedAt { get; init; } = "";
}

/// <summary>A location's menu (<c>users/{owner}/locations/{id}/menu.json</c>).</summary>
public sealed record CdnMenu
{
    public IReadOnlyList<CdnCategory> Categories { get; init; } = [];
    public IReadOnlyList<CdnMenuItem> Uncategorized { get; init; } = [];

    /// <summary>Fields this version doesn't model (updatedAt, ...), kept as they came.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? UnknownFields { get; init; }
}

public sealed record CdnCategory
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public IReadOnlyList<CdnMenuItem> Items { get; init; } = [];
}

public sealed record CdnMenuItem
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public double Price { get; init; }
    /// <summary>"active" or "hidden".</summary>
    public string Status { get; init; } = "active";
    /// <summary>On the stop list: not sold right now.</summary>
    public bool Stoplist { get; init; }
    public bool SoldByWeight { get; init; }
    /// <summary>Allergen codes the item contains (gluten, milk, nuts, ...).</summary>
    public IReadOnlyList<string> Allergens { get; init; } = [];
    /// <summary>The item's name per language.</summary>
    public IReadOnlyDictionary<string, string>? Names { get; init; }
    public IReadOnlyList<CdnVariantGroup> VariantGroups { get; init; } = [];
    public IReadOnlyList<CdnAddon> Addons { get; init; } = [];
    public IReadOnlyList<CdnModifier> Modifiers { get; init; } = [];
}

/// <summary>A group of variants of which exactly one is picked (size, milk, ...).</summary>
public sealed record CdnVariantGroup(string Id, string Name, IReadOnlyList<CdnVariant> Variants);

/// <summary>A variant; its price is added to the item's.</summary>
public sealed record CdnVariant(string Id, string Name, double Price);

public sealed record CdnAddon(string Id, string Name, double Price);

/// <summary>A modifier group: options picked within the min/max rule.</summary>
public sealed record CdnModifier(string Id, string Name, IReadOnlyList<CdnModifierOption> Options,
    int? MinSelections = null, int? MaxSelections = null, bool? Required = null, bool? Multiple = null);

public sealed record CdnModifierOption(string Id, string Name, double Price);

/// <summary>A table as the board shows it: its code and the open orders on it.</summary>
public sealed record TableView(string CodeId, string Name, string LocationId, IReadOnlyList<OrderSummary> Orders, bool Mine)
{
    public bool Occupied => Orders.Count > 0;

    /// <summary>The status of the table's oldest order; null for a free table.</summary>
    public string? Status => Orders.Count == 0 ? null
        : Orders.OrderBy(o => o.SessionStart ?? o.CreatedAt, StringComparer.Ordinal).First().Status;

    public double TotalAmount => Orders.Sum(o => o.TotalAmount);

    public int ReadyCount => Orders.Sum(TablesLogic.ReadyItemCount);

    /// <summary>When the table's first order was opened.</summary>
    public string? SessionStart => Orders.Select(o => o.SessionStart ?? o.CreatedAt).Where(s => s is not null)
        .Order(StringComparer.Ordinal).FirstOrDefault();

    /// <summary>The order whose guest calls the waiter; null when nobody calls.</summary>
    public OrderSummary? CallOrder => Orders.FirstOrDefault(o => o.WaiterCallActive);
}

/// <summary>What a tap on a table does: open its one order, or choose among several.</summary>
public abstract record TableTapAction
{
    public sealed record Open(OrderSummary Order) : TableTapAction;

    public sealed record Choose : TableTapAction;

    public sealed record New : TableTapAction;
}

/// <summary>A scanned table code that doesn't lead to one order.</summary>
public abstract record ScanResult
{
    public sealed record Multiple(IReadOnlyList<OrderSummary> Orders) : ScanResult;

    /// <summary>No open order there (Name is the table's, when the code is known).</summary>
    public sealed record NoOrder(string Code, string? Name) : ScanResult;
}

public static class TablesLogic
{
    /// <summary>The order's lines that are ready to serve.</summary>
    public static int ReadyItemCount(OrderSummary order) => order.ItemIds.Count(i => i.S == "ready");

    /// <summary>The tables (of the filtered location) with their open orders.</summary>
    public static IReadOnlyList<TableView> BuildTables(IReadOnlyList<OrderSummary> orders, IReadOnlyList<TableCode> codes,
        string? locationFilter, IReadOnlySet<string> myTables) =>
        codes.Where(c => locationFilter is null || c.LocationId == locationFilter)
            .Select(c => new TableView(c.Id, c.Name, c.LocationId, OpenOn(orders, c.Id, c.LocationId), myTables.Contains(c.Id)))
            .ToList();

    /// <summary>The guests of the table's orders; null when none says.</summary>
    public static int? TableGuests(IReadOnlyList<OrderSummary> orders) =>
        orders.Any(o => o.Guests is > 0) ? orders.Sum(o => o.Guests ?? 0) : null;

    public static TableTapAction TapAction(TableView t) => t.Orders.Count switch
    {
        1 => new TableTapAction.Open(t.Orders[0]),
        > 1 => new TableTapAction.Choose(),
        _ => new TableTapAction.New(),
    };

    /// <summary>
    /// A scanned QR payload (a link ending in the code, or with ?t= / ?code=) or a typed code,
    /// matched to a table by id or by name: its one open order, or what else was found.
    /// </summary>
    public static (OrderSummary?, ScanResult?) ResolveScan(string text, IReadOnlyList<OrderSummary> orders, string? locationFilter,
        IReadOnlyList<TableCode> tableCodes)
    {
        var code = text.Trim();
        if (Uri.TryCreate(code, UriKind.Absolute, out var uri))
        {
            var query = uri.Query.TrimStart('?').Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2)
                .FirstOrDefault(p => p[0] is "t" or "code");
            code = query is not null ? Uri.UnescapeDataString(query[1]) : uri.Segments.LastOrDefault()?.Trim('/') ?? code;
        }
        var table = tableCodes.Where(c => locationFilter is null || c.LocationId == locationFilter)
            .FirstOrDefault(c => string.Equals(c.Id, code, StringComparison.OrdinalIgnoreCase)
                || string.Equals(c.Name, code, StringComparison.OrdinalIgnoreCase));
        var open = OpenOn(orders, table?.Id ?? code, table?.LocationId);
        return open.Count switch
        {
            1 => (open[0], null),
            > 1 => (null, new ScanResult.Multiple(open)),
            _ => (null, new ScanResult.NoOrder(table?.Id ?? code, table?.Name)),
        };
    }

    private static IReadOnlyList<OrderSummary> OpenOn(IReadOnlyList<OrderSummary> orders, string codeId, string? locationId) =>
        orders.Where(o => string.Equals(o.QrCode, codeId, StringComparison.OrdinalIgnoreCase)
                && (locationId is null || o.LocationId == locationId) && !OrderStatuses.Closed.Contains(o.Status))
            .ToList();
}

public static class HallLogic
{
    private static readonly HashSet<string> Over = ["cancelled", "completed", "no_show", "seated"];

    /// <summary>The table's next reservation not yet over, within the coming twelve hours.</summary>
    public static Reservation? NextTableReservation(IReadOnlyList<Reservation> all, string codeId, long nowMs) =>
        all.Where(r => (r.CodeId ?? r.TableId) == codeId && !Over.Contains(r.Status)
                && Coursing.ParseIsoMs(r.Start) is { } start && start + r.DurationMinutes * 60_000L > nowMs && start < nowMs + 12 * 3_600_000L)
            .OrderBy(r => Coursing.ParseIsoMs(r.Start))
            .FirstOrDefault();
}

public static class CdnMenuLang
{
    /// <summary>The menu with item names in the language, from its own names, else the given names.</summary>
    public static CdnMenu Overlay(CdnMenu raw, Core.Orders.MenuNames names, string locale)
    {
        CdnMenuItem Item(CdnMenuItem i) => i with
        {
            Name = i.Names?.GetValueOrDefault(locale) ?? i.Names?.GetValueOrDefault(locale.Split('-')[0]) ?? names.ShownItem(i.Id, i.Name),
        };
        return raw with
        {
            Categories = raw.Categories.Select(c => c with { Items = c.Items.Select(Item).ToList() }).ToList(),
            Uncategorized = raw.Uncategorized.Select(Item).ToList(),
        };
    }
}

/// <summary>A location's hall document (<c>users/{owner}/locations/{id}/hall.json</c>): areas and tables.</summary>
internal sealed record HallDoc(IReadOnlyList<HallDoc.Area> Areas, IReadOnlyList<HallDoc.Table> Tables)
{
    public sealed record Area(string Id, string Name);

    public sealed record Table(string Id, string Name, string? Area);
}

/// <summary>The hall's documents of the owner's locations: tables, waiters, menus, reservations.</summary>
public sealed class HallRepository(IS3Storing storage, SessionManager sessions, SyncSignals signals)
{
    private readonly Dictionary<string, CdnMenu> _menus = [];

    public Task<IReadOnlyList<TableCode>> FetchCodesAsync(CancellationToken token) => CodesAsync(storage, sessions, token);

    public async Task<TableWaitersFile> FetchWaitersAsync(CancellationToken token) =>
        (await LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket, $"users/{await OwnerAsync(token)}/hall/table-waiters.json", token)
            .ConfigureAwait(false)).Deserialize<TableWaitersFile>(GarvoraJson.Options) ?? new TableWaitersFile();

    /// <summary>The location's menu (of its order folder), names in the language; kept for <see cref="PeekMenu"/>.</summary>
    public async Task<CdnMenu> FetchMenuAsync(string orderFolder, string locale, CancellationToken token)
    {
        var menu = await MenuAsync(storage, sessions.Brand.DataBucket, orderFolder, token).ConfigureAwait(false)
            ?? throw new FileNotFoundException("no menu for " + orderFolder);
        menu = CdnMenuLang.Overlay(menu, Core.Orders.MenuNames.Empty, locale);
        lock (_menus) _menus[orderFolder + "|" + locale] = menu;
        return menu;
    }

    /// <summary>The menu last fetched for the folder and language; null before the first fetch.</summary>
    public CdnMenu? PeekMenu(string orderFolder, string locale)
    {
        lock (_menus) return _menus.GetValueOrDefault(orderFolder + "|" + locale);
    }

    /// <summary>The location's floor plan; null when it has none.</summary>
    public async Task<HallPlan?> FetchPlanAsync(string locationId, CancellationToken token) =>
        (await LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket, $"users/{await OwnerAsync(token)}/locations/{locationId}/hall-plan.json", token)
            .ConfigureAwait(false)).Deserialize<HallPlan>(GarvoraJson.Options);

    /// <summary>
    /// The location's reservations, once its pending signals are applied. A start given as a bare
    /// time of day (the seed's) is that time today, local time.
    /// </summary>
    public async Task<IReadOnlyList<Reservation>> FetchReservationsAsync(string id, CancellationToken token)
    {
        var key = await ReservationsKeyAsync(id, token);
        await ApplySignalsAsync(id, key, token).ConfigureAwait(false);
        return ((await LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket, key, token).ConfigureAwait(false))
                .Deserialize<List<Reservation>>(GarvoraJson.Options) ?? [])
            .Select(r => TimeSpan.TryParseExact(r.Start, @"hh\:mm", CultureInfo.InvariantCulture, out var at)
                ? r with { Start = new DateTimeOffset(DateTime.Today + at).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) }
                : r)
            .ToList();
    }

    /// <summary>Applies the location's signal files to its reservations and removes them.</summary>
    private async Task ApplySignalsAsync(string locationId, string key, CancellationToken ct)
    {
        if (storage is not FolderStorage store) return;
        var bucket = sessions.Brand.OrdersBucket;
        var signals = new List<(string Key, JsonObject Body)>();
        foreach (var k in store.List(bucket, SignalFile.SignalPath("", "update")).Where(k => k.EndsWith(".rsv.json", StringComparison.Ordinal)))
            if (await LocalPoint.ReadAsync(storage, bucket, k, ct).ConfigureAwait(false) is JsonObject body
                && body["locationId"]?.GetValue<string>() == locationId)
                signals.Add((k, body));
        if (signals.Count == 0) return;
        var list = await LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket, key, ct).ConfigureAwait(false) as JsonArray ?? [];
        // A signal for a reservation the location doesn't hold is removed unapplied.
        foreach (var (_, body) in signals) Apply(list, body["reservationId"]?.GetValue<string>(), body);
        await storage.UploadTextAsync(sessions.Brand.DataBucket, key, list.ToJsonString(), ct).ConfigureAwait(false);
        foreach (var (k, _) in signals) store.Delete(bucket, k);
    }

    /// <summary>Sets the body's status, arrival and table on the reservation; false when the list has no such id.</summary>
    private static bool Apply(JsonArray list, string? reservationId, JsonObject body)
    {
        if (list.OfType<JsonObject>().FirstOrDefault(r => r["id"]?.GetValue<string>() == reservationId) is not { } r) return false;
        foreach (var field in (string[])["status", "arrivedAt", "tableId", "tableLabel"])
            if (body[field] is { } value) r[field] = value.DeepClone();
        r["updatedAt"] = DateTimeOffset.UtcNow.ToString("O");
        return true;
    }

    /// <summary>
    /// Sets the body's status, arrival and table on the location's reservation. The body's
    /// operation id is the result's; an unknown reservation is refused.
    /// </summary>
    public async Task<SignalResult> UpdateReservationAsync(string domainFolder, string reservationId, JsonObject body,
        string locationId, CancellationToken ct)
    {
        var key = await ReservationsKeyAsync(locationId, ct);
        var list = await LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket, key, ct).ConfigureAwait(false) as JsonArray ?? [];
        if (!Apply(list, reservationId, body)) return new SignalResult(false, "failed", null, "not_found");
        await storage.UploadTextAsync(sessions.Brand.DataBucket, key, list.ToJsonString(), ct).ConfigureAwait(false);
        return new SignalResult(true, "applied", (string?)body["operationId"], null);
    }

    internal static async Task<IReadOnlyList<TableCode>> CodesAsync(IS3Storing storage, SessionManager sessions, CancellationToken ct)
    {
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        var bucket = sessions.Brand.DataBucket;
        var locations = (await LocalPoint.ReadAsync(storage, bucket, $"users/{owner}/locations.json", ct).ConfigureAwait(false))
            .Deserialize<List<LocationInfo>>(GarvoraJson.Options) ?? [];
        var codes = new List<TableCode>();
        foreach (var l in locations)
            if ((await LocalPoint.ReadAsync(storage, bucket, $"users/{owner}/locations/{l.Id}/hall.json", ct).ConfigureAwait(false))
                    .Deserialize<HallDoc>(GarvoraJson.Options) is { } hall)
                codes.AddRange(hall.Tables.Select(t => new TableCode(t.Id, t.Name, l.Id)));
        return codes;
    }

    /// <summary>The menu beside an order folder: users/{owner}/locations/{id}/menu.json.</summary>
    internal static async Task<CdnMenu?> MenuAsync(IS3Storing storage, string bucket, string orderFolder, CancellationToken ct) =>
        (await LocalPoint.ReadAsync(storage, bucket, orderFolder[..orderFolder.LastIndexOf('/')] + "/menu.json", ct).ConfigureAwait(false))
            .Deserialize<CdnMenu>(GarvoraJson.Options);

    private async Task<string> ReservationsKeyAsync(string locationId, CancellationToken ct) =>
        $"users/{await OwnerAsync(ct)}/locations/{locationId}/reservations.json";

    private async Task<string?> OwnerAsync(CancellationToken ct) => await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
}
