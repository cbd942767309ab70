// Stand-in for Garvora.Orders.Bill: the bill of an order (lines, sums, payments), money and time
// formats, the pay-by-QR block and the transfer rules. Working replacement (pure logic).
using System.Globalization;
using System.Text.Json;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Logic;

namespace Garvora.Orders.Bill;

public static class BillMoney
{
    private static readonly IReadOnlyDictionary<string, string> Symbols = new Dictionary<string, string>
    {
        ["GEL"] = "₾", ["EUR"] = "€", ["USD"] = "$", ["RUB"] = "₽", ["GBP"] = "£",
    };

    /// <summary>"84.50 ₾": two decimals and the currency's sign (its code when it has none here).</summary>
    public static string Format(double price, string currency) =>
        price.ToString("0.00", CultureInfo.InvariantCulture) + " " + Symbols.GetValueOrDefault(currency.ToUpperInvariant(), currency);
}

public static class BillTime
{
    /// <summary>Local "HH:mm" of an ISO time; null without one.</summary>
    public static string? HhMm(string? iso) =>
        Coursing.ParseIsoMs(iso) is { } ms ? DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture) : null;
}

/// <summary>The bill's head: location, table, order number, waiter.</summary>
public sealed record BillHeader(string LocationName, string? TableName, int? OrderNumber, string? WaiterName);

/// <summary>A line of the bill.</summary>
public sealed record BillLine(string LineId, string Name, double Quantity, bool SoldByWeight, string? Options, string? Note, double LineTotal);

/// <summary>The bill: lines, sums, what is paid, and where the guest's own view may differ.</summary>
public sealed record BillData(BillHeader Header, string Currency, IReadOnlyList<BillLine> Lines, double Subtotal, double Discount,
    double ServiceFee, double Tax, string? TaxCaption, double DeliveryFee, double Packaging, double Tip, double Total, double Paid,
    string? PrecheckAt, IReadOnlyList<string> GuestDiffList)
{
    public bool HasPayments => Paid > 0;
    public bool FullyPaid => Total > 0 && Paid + 0.005 >= Total;
    public double Remaining => Math.Max(0, Math.Round(Total - Paid, 2));

    public string PackagingCaption(string billPackagingFee) => billPackagingFee;
}

public static class BillBuilder
{
    /// <summary>
    /// The order's bill. Cancelled and rejected lines are left out; tax is added on top at the
    /// order's rate when the location adds it; discount and fees come from the order document.
    /// </summary>
    public static BillData Build(OrderFile file, BillHeader header, string currency, MenuNames names, bool taxOnTop)
    {
        double Num(string k) => file.UnknownFields?.TryGetValue(k, out var v) == true && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : 0;
        var lines = file.Items.Where(i => State.OrderAcceptance.EffectiveWorkflowStatus(i) is not ("cancelled" or "rejected"))
            .Select(i => new BillLine(i.LineId, names.ShownItem(i.ItemId, i.ItemName), i.Quantity, i.SoldByWeight == true,
                Options(i, names), i.Note, i.TotalPrice))
            .ToList();
        var subtotal = Round2(lines.Sum(l => l.LineTotal));
        var discount = Num("discount");
        var rate = taxOnTop ? file.AddOnTax ?? 0 : 0;
        var tax = Round2((subtotal - discount) * rate / 100);
        var (service, delivery, packaging, tip) = (Num("serviceFee"), Num("deliveryFee"), Num("packagingFee"), file.TipAmount ?? 0);
        var total = Round2(subtotal - discount + service + tax + delivery + packaging + tip);
        var diffs = new List<string>();
        if (discount > 0) diffs.Add("ManualDiscount");
        if (tax > 0) diffs.Add("Tax");
        if (delivery > 0) diffs.Add("Delivery");
        return new BillData(header, currency, lines, subtotal, discount, service, tax, rate > 0 ? $"Tax {rate:0.##} %" : null,
            delivery, packaging, tip, total, Round2(file.Payments?.Sum(p => p.Amount) ?? 0), file.PosPayment?.PrecheckAt, diffs);
    }

    private static string? Options(OrderItem i, MenuNames names)
    {
        var ids = (i.Variants?.Values ?? []).Concat(i.Addons ?? []).Concat(i.Modifiers?.Values.SelectMany(v => v) ?? []);
        var text = string.Join(", ", ids.Select(id => names.Options.GetValueOrDefault(id, id)));
        return text.Length > 0 ? text : null;
    }

    private static double Round2(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
}

/// <summary>The caveat's texts: the sentence with the reasons filled in, and each reason's text by code.</summary>
public sealed record GuestCaveatText(Func<string, string> MayDiffer, IReadOnlyDictionary<string, string> Reasons);

public static class GuestBillParity
{
    /// <summary>The caveat when the guest's own bill may show another amount, naming why; null when it can't.</summary>
    public static string? Caveat(IReadOnlyList<string> guestDiffList, GuestCaveatText text) => guestDiffList.Count > 0
        ? text.MayDiffer(string.Join(", ", guestDiffList.Select(d => text.Reasons.GetValueOrDefault(d, d))))
        : null;
}

/// <summary>The pay-by-QR block: what the code carries, the link shown, and whether online payment is on (null: unknown).</summary>
public sealed record BillQrBlock(string Payload, string DisplayUrl, bool? OnlinePayment);

public static class TableTransfer
{
    /// <summary>Why the order can't leave its table at all; null when it can.</summary>
    public static TransferBlock? SourceBlock(OrderSummary o) =>
        OrderAcceptanceRule.IsAggregator(o.Source) ? TransferBlock.Aggregator
        : string.IsNullOrEmpty(o.QrCode) ? TransferBlock.NoTable
        : o.Status == "paid" || o.PaymentStatus == "paid" ? TransferBlock.Paid
        : OrderStatuses.Closed.Contains(o.Status) ? TransferBlock.Terminal
        : null;

    /// <summary>Why the order can't move to the table (of the location); null when it can.</summary>
    public static TransferBlock? Block(OrderSummary order, string codeId, string locationId) =>
        SourceBlock(order)
        ?? (order.QrCode == codeId ? TransferBlock.SameTable
        : locationId != order.LocationId ? TransferBlock.OtherLocation
        : null);
}
