/*
 * Recognises a new-order push in a string map and builds the map for the local variant, so one
 * parser reads both. Of returns the push or null, LocalData produces a map that Of accepts as the
 * local type, and Title fills the notification title from the order number.
 */
using System.Text.Json.Nodes;

namespace WeldeFen.Incoming;

/// <summary>Пуш о новом заказе: и с бэкенда («order:new»), и локальный («order:incoming»).</summary>
public sealed record IncomingOrderPush(string OrderId, string OrderNumber, string Body)
{
    public const string LocalType = "order:incoming";

    private static readonly HashSet<string> Aggregators = new(StringComparer.Ordinal)
        { "glovo", "wolt", "yandexeda", "deliveroo" };

    /// <summary>Тип берётся из <c>type</c>, а без него — из <c>t</c>.</summary>
    public static IncomingOrderPush? Of(IReadOnlyDictionary<string, string> d)
    {
        string type = d.GetValueOrDefault("type") ?? d.GetValueOrDefault("t");
        // Both push types require an order id.
        if (IncomingOrders.Blank(d.GetValueOrDefault("orderId")) is not { } orderId) return null;
        // Local pushes are accepted without any status check.
        if (type == LocalType)
            return new(orderId, IncomingOrders.Blank(d.GetValueOrDefault("orderNumber")),
                IncomingOrders.Blank(d.GetValueOrDefault("body")));
        if (type != "order:new") return null;
        string status = (d.GetValueOrDefault("status") ?? "").Trim().ToLowerInvariant();
        string source = (d.GetValueOrDefault("source") ?? "").Trim().ToLowerInvariant();
        // placed passes from any source, but new only from the listed aggregators. For example,
        // status "New" with source "Wolt" lowercases to a match, while new from any other source
        // returns null.
        if (status is not ("placed" or "new") || status == "new" && !Aggregators.Contains(source)) return null;
        return new(orderId, IncomingOrders.Blank(d.GetValueOrDefault("orderNumber")),
            IncomingOrders.Blank(d.GetValueOrDefault("body")));
    }

    /// <summary>
    /// Without a number, the #{n} placeholder and its separator are cut from the title; otherwise
    /// {n} is replaced with the number.
    /// </summary>
    public string Title(IncomingOrdersStrings s)
        => OrderNumber is null ? s.NotifTitle.Replace(" · #{n}", "").Replace("#{n}", "")
            : s.NotifTitle.Replace("{n}", OrderNumber);

    /// <summary>
    /// The number is written in invariant culture, and eventId is derived from the order id.
    /// </summary>
    public static IReadOnlyDictionary<string, string> LocalData(string orderId, int orderNumber, string place)
        => new Dictionary<string, string>
        {
            ["type"] = LocalType, ["orderId"] = orderId,
            ["orderNumber"] = orderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["eventId"] = "incoming:" + orderId,
            ["body"] = place ?? "",
        };
}
