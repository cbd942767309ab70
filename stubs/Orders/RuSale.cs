// Stand-in for Garvora.Orders.RuSale: the Russian alcohol (EGAIS) and marking sale gate. Working
// replacement: the products with their registration are read from users/{owner}/ru-products.json
// and kept in a local copy; a location outside Russia never asks.
using Garvora.Auth;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Signal;

namespace Garvora.Orders.RuSale;

/// <summary>A product under the gate: alcohol needs its EGAIS registration, a marked good its marking.</summary>
public sealed record RuProduct(string ItemId, bool Alcohol, bool Marked, bool EgaisOk, bool MarkingOk);

/// <summary>The gated products by item id.</summary>
public sealed class RuSaleIndex(IReadOnlyList<RuProduct> products)
{
    public IReadOnlyDictionary<string, RuProduct> ByItem { get; } = products.GroupBy(p => p.ItemId).ToDictionary(g => g.Key, g => g.Last());
}

public sealed class RuProductsRepository(IS3Storing storage, SessionManager sessions, string cachePath)
{
    /// <summary>The products, from the point; the local copy when the point can't be read.</summary>
    public async Task<RuSaleIndex> IndexAsync(CancellationToken ct = default)
    {
        string? text = null;
        try
        {
            var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
            text = (await LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket, $"users/{owner}/ru-products.json", ct).ConfigureAwait(false))?.ToJsonString();
            if (text is not null) await File.WriteAllTextAsync(cachePath, text, ct).ConfigureAwait(false);
        }
        catch (IOException) { }
        text ??= File.Exists(cachePath) ? await File.ReadAllTextAsync(cachePath, ct).ConfigureAwait(false) : null;
        return new RuSaleIndex(GarvoraJson.TryDeserialize<List<RuProduct>>(text, out var list) ? list : []);
    }
}

public static class AlcoholRemoteSale
{
    /// <summary>The order's remote kind ("delivery", "pickup") when its goods leave the premises; null at a table.</summary>
    public static string? Of(OrderSummary target) => target.OrderType is "delivery" or "pickup" ? target.OrderType : null;
}

public static class RuSaleGate
{
    public static bool IsRuMarkingCountry(string? country) => string.Equals(country?.Trim(), "RU", StringComparison.OrdinalIgnoreCase);

    /// <summary>Why the item can't be sold here, with {name} filled; null when it can.</summary>
    public static string? TapRefusalText(string itemId, string name, RuSaleIndex index, bool ruRequired, string egaisText,
        string markingText, string? remote, string remoteText)
    {
        if (!ruRequired || !index.ByItem.TryGetValue(itemId, out var p)) return null;
        var text = p.Alcohol && !p.EgaisOk ? egaisText
            : p.Marked && !p.MarkingOk ? markingText
            : p.Alcohol && remote is not null ? remoteText
            : null;
        return text?.Replace("{name}", name);
    }
}
