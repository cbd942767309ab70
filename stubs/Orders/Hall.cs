// Stand-in for Garvora.Orders.Hall: the hall's documents (tables, menu, waiters, reservations) as
// the local point stores them. Working replacement.
using System.Text.Json;
using System.Text.Json.Serialization;
using Garvora.Core.Models;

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

public static partial class TablesLogic
{
    /// <summary>The order's lines that are ready to serve.</summary>
    public static int ReadyItemCount(OrderSummary order) => order.ItemIds.Count(i => i.S == "ready");
}
