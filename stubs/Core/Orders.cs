// Stand-in for Garvora.Core.Orders: order parts shared by the apps: the guest's allergy and its
// marks on the ticket, menu names in the UI language, handoff lines. Working replacement (pure logic).
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace Garvora.Core.Orders;

/// <summary>The guest's allergens (codes) and a free note, kept on the order.</summary>
public sealed record GuestAllergy(IReadOnlyList<string> Codes, string? Note);

/// <summary>A value the guest filled in for an item's input field: text or an uploaded file.</summary>
public sealed record OrderInputValue(string? FieldId, string? Label, string? Value, string? FileKey);

public static class GuestAllergies
{
    /// <summary>The allergens a guest can name, in the order the chips show them.</summary>
    public static IReadOnlyList<string> Codes { get; } =
        ["gluten", "crustaceans", "eggs", "fish", "peanuts", "soy", "milk", "nuts", "celery", "mustard", "sesame", "sulphites", "lupin", "molluscs"];

    private const int NoteMax = 120;

    /// <summary>Known codes once each in chip order and a trimmed note; null when nothing is left.</summary>
    public static GuestAllergy? Normalize(GuestAllergy? value)
    {
        if (value is null) return null;
        var codes = Codes.Where(c => value.Codes.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
        var note = value.Note?.Trim() is { Length: > 0 } n ? n[..Math.Min(n.Length, NoteMax)] : null;
        return codes.Count == 0 && note is null ? null : new GuestAllergy(codes, note);
    }

    /// <summary>Food businesses offer it once something is picked; a recorded allergy always shows.</summary>
    public static bool Offered(string? businessType, bool hasSelection, GuestAllergy? allergy) =>
        allergy is not null
        || hasSelection && businessType?.Trim().ToLowerInvariant() is null or "restaurant" or "cafe" or "bar" or "fastfood" or "bakery";

    public static bool Same(GuestAllergy? a, GuestAllergy? b)
    {
        a = Normalize(a);
        b = Normalize(b);
        return a is null ? b is null : b is not null && a.Note == b.Note && a.Codes.SequenceEqual(b.Codes);
    }

    public static IReadOnlyList<string> Toggle(IReadOnlyList<string> codes, string code) =>
        codes.Contains(code) ? codes.Where(c => c != code).ToList() : [.. codes, code];
}

public static class TicketGuestAllergy
{
    private static readonly IReadOnlyDictionary<string, string> Ru = new Dictionary<string, string>
    {
        ["gluten"] = "глютен", ["crustaceans"] = "ракообразные", ["eggs"] = "яйца", ["fish"] = "рыба",
        ["peanuts"] = "арахис", ["soy"] = "соя", ["milk"] = "молоко", ["nuts"] = "орехи", ["celery"] = "сельдерей",
        ["mustard"] = "горчица", ["sesame"] = "кунжут", ["sulphites"] = "сульфиты", ["lupin"] = "люпин", ["molluscs"] = "моллюски",
    };

    public static string ChipText(string code, string locale) =>
        locale.StartsWith("ru", StringComparison.OrdinalIgnoreCase) && Ru.TryGetValue(code, out var ru) ? ru : code;

    /// <summary>The menu's items by id, for matching ticket lines.</summary>
    public static IReadOnlyDictionary<string, CdnMenuItem> MenuItems(CdnMenu? menu) =>
        menu is null ? new Dictionary<string, CdnMenuItem>()
            : menu.Categories.SelectMany(c => c.Items).Concat(menu.Uncategorized)
                .GroupBy(i => i.Id).ToDictionary(g => g.Key, g => g.First());

    /// <summary>Line id → the guest's allergens the line's item contains.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> LineMatches(GuestAllergy? allergy,
        IReadOnlyList<TicketLine> lines, IReadOnlyDictionary<string, CdnMenuItem> menuItems)
    {
        var result = new Dictionary<string, IReadOnlyList<string>>();
        if (allergy is null) return result;
        foreach (var line in lines)
        {
            if (!menuItems.TryGetValue(line.ItemId, out var item)) continue;
            var hit = allergy.Codes.Where(c => item.Allergens.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList();
            if (hit.Count > 0) result[line.LineId] = hit;
        }
        return result;
    }

    /// <summary>The line's marker: the template with {allergens}, or the template and the list.</summary>
    public static string MarkText(IReadOnlyList<string> tags, string template, string locale) =>
        Fill(template, "allergens", string.Join(", ", tags.Select(t => ChipText(t, locale))));

    /// <summary>The ticket's plaque: title, the allergens and the note.</summary>
    public static string PlaqueText(GuestAllergy allergy, string title, string locale)
    {
        var parts = allergy.Codes.Select(c => ChipText(c, locale)).ToList();
        if (allergy.Note is { } note) parts.Add(note);
        return "⚠ " + title + ": " + string.Join(", ", parts);
    }

    /// <summary>The order fields that record the allergy (cleared when null).</summary>
    public static JsonObject Patch(GuestAllergy? value, string nowIso) => new()
    {
        ["guestAllergy"] = Normalize(value) is { } v ? JsonSerializer.SerializeToNode(v, Json.GarvoraJson.Options) : null,
        ["updatedAt"] = nowIso,
    };

    private static GuestAllergy? Normalize(GuestAllergy? v) => GuestAllergies.Normalize(v);

    private static string Fill(string template, string name, string value) =>
        template.Contains("{" + name + "}", StringComparison.Ordinal)
            ? template.Replace("{" + name + "}", value) : template + ": " + value;
}

/// <summary>Item and option names in the UI language, from the locations' menus.</summary>
public sealed class MenuNames(IReadOnlyDictionary<string, string> items, IReadOnlyDictionary<string, string> options)
{
    public static MenuNames Empty { get; } = new(new Dictionary<string, string>(), new Dictionary<string, string>());

    /// <summary>Item id → name.</summary>
    public IReadOnlyDictionary<string, string> Items { get; } = items;

    /// <summary>Variant, add-on, modifier group and option id → name.</summary>
    public IReadOnlyDictionary<string, string> Options { get; } = options;

    /// <summary>The menu's name of the item; else the name the order stored; else the id.</summary>
    public string ShownItem(string itemId, string? itemName) => ShownItemName(itemId, itemName) ?? itemId;

    public string? ShownItemName(string itemId, string? itemName) =>
        Items.TryGetValue(itemId, out var n) && n.Length > 0 ? n : string.IsNullOrWhiteSpace(itemName) ? null : itemName;
}

/// <summary>The words of the handoff lines in one language.</summary>
public sealed record HandoffLabels(string Curbside, string Arrived, string Shelf, string Cutlery, string NoCutlery)
{
    public static HandoffLabels ForLanguage(string lang) => lang.StartsWith("ru", StringComparison.OrdinalIgnoreCase)
        ? new("Заберёт у машины", "гость на месте", "Полка выдачи", "Приборы", "Без приборов")
        : new("Curbside pickup", "guest has arrived", "Pickup shelf", "Cutlery", "No cutlery");
}

/// <summary>How a takeaway order is handed over: curbside, shelf, cutlery.</summary>
public sealed record OrderHandoff(OrderHandoff.CurbsideInfo? Curbside, string? PickupShelf, int? Cutlery)
{
    public sealed record CurbsideInfo(string? Car, bool Arrived);

    /// <summary>Read from the order's "curbside" {car, arrived}, "pickupShelf" and "cutlery" fields.</summary>
    public static OrderHandoff Of(OrderFile order)
    {
        JsonElement? Field(string k) => order.UnknownFields?.TryGetValue(k, out var v) == true ? v : null;
        CurbsideInfo? curbside = Field("curbside") is { ValueKind: JsonValueKind.Object } c
            ? new(c.TryGetProperty("car", out var car) && car.ValueKind == JsonValueKind.String ? car.GetString() : null,
                c.TryGetProperty("arrived", out var a) && a.ValueKind == JsonValueKind.True)
            : null;
        var shelf = Field("pickupShelf") is { ValueKind: JsonValueKind.String } s ? s.GetString() : null;
        int? cutlery = Field("cutlery") is { ValueKind: JsonValueKind.Number } n && n.TryGetInt32(out var k) ? k : null;
        return new(curbside, shelf, cutlery);
    }

    /// <summary>Curbside first, cutlery between, shelf last; nothing for a plain order.</summary>
    public static IReadOnlyList<string> PrintLines(OrderHandoff h, HandoffLabels l)
    {
        var lines = new List<string>();
        if (h.Curbside is { } c)
            lines.Add(l.Curbside + (c.Car is { Length: > 0 } car ? " · " + car : "") + (c.Arrived ? " · " + l.Arrived : ""));
        if (h.Cutlery is { } n) lines.Add(n > 0 ? l.Cutlery + ": " + n : l.NoCutlery);
        if (h.PickupShelf is { Length: > 0 } shelf) lines.Add(l.Shelf + ": " + shelf);
        return lines;
    }
}
