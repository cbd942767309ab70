using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Bill;
using Garvora.Orders.Signals;
using Garvora.Print.Bridge;
using Garvora.Tsd.UI.Common;
using Garvora.UI.Localization;
using WeldeFen.Strings;

namespace WeldeFen.Session;

/// <summary>
/// The bill screen's session side: the pay-by-QR block, the receipt languages, and the precheck
/// print — through the point's print bridge, else the device's own printer — with the order's
/// precheck mark.
/// </summary>
public sealed class WorkBill(WorkSession session)
{
    /// <summary>Keeps the display on while the bill is shown to a guest.</summary>
    public static void KeepScreenOn(bool on) =>
        SetThreadExecutionState(on ? EsContinuous | EsDisplayRequired : EsContinuous);

    /// <summary>The guest's pay-by-QR link for a table order; null for an order without a table.</summary>
    public BillQrBlock? Qr(OrderSummary order)
    {
        if (string.IsNullOrWhiteSpace(order.QrCode)) return null;
        var url = $"{session.Auth.Sessions.Brand.Domain}/t/{Uri.EscapeDataString(order.QrCode)}";
        // The point doesn't say whether it takes online payment, so the screen shows "unknown".
        return new BillQrBlock($"https://{url}?order={Uri.EscapeDataString(order.OrderId)}", url, null);
    }

    /// <summary>The location's second receipt language (its profile's); null when it has none.</summary>
    public async Task<string?> SecondLanguageAsync(string locationId)
    {
        var owner = await session.Auth.Sessions.CurrentOwnerIdAsync().ConfigureAwait(true);
        var profile = await session.Auth.Storage.DownloadTextAsync(session.Auth.Sessions.Brand.DataBucket,
            $"users/{owner}/locations/{locationId}/profile.location.json").ConfigureAwait(true);
        return GarvoraJson.Deserialize<LocationProfile>(profile).SecondLanguage is { Length: > 0 } lang ? lang : null;
    }

    /// <summary>
    /// The receipt's language choices: the UI language; with a second language that differs, also
    /// that one and both. An order without a menu item has no names to translate, so only the UI
    /// language is offered.
    /// </summary>
    public static IReadOnlyList<ReceiptLang.Choice> LangChoices(OrderFile file, MenuNames names, string? secondLang)
    {
        var main = GarvoraLanguage.Current;
        var one = new ReceiptLang.Choice(main, new ReceiptLang.Langs(main));
        if (string.IsNullOrWhiteSpace(secondLang) || string.Equals(secondLang, main, StringComparison.OrdinalIgnoreCase)
            || !file.Items.Any(i => names.Items.ContainsKey(i.ItemId)))
            return [one];
        return [one, new(secondLang, new ReceiptLang.Langs(secondLang)), new(main + "+" + secondLang, new ReceiptLang.Langs(main, secondLang))];
    }

    /// <summary>The texts of the caveat that the guest's own bill may show another amount.</summary>
    public static GuestCaveatText CaveatText() => new(reasons => WorkStrings.BillGuestAmountMayDiffer(reasons),
        new Dictionary<string, string>
        {
            ["Tax"] = WorkStrings.BillGuestDiffTax,
            ["ManualDiscount"] = WorkStrings.BillGuestDiffManualDiscount,
            ["Coupon"] = WorkStrings.BillGuestDiffCoupon,
            ["Delivery"] = WorkStrings.BillGuestDiffDelivery,
        });

    /// <summary>
    /// Prints the precheck and marks the order's precheck time. The mark's failure is reported on
    /// its own, since the paper may be out while the mark is not saved.
    /// </summary>
    public async Task<(PrecheckOutcome Outcome, string? MarkFailedReason, string? PrecheckAt)> PrintAsync(
        OrderSummary order, BillData bill, string opId, ReceiptLang.Langs? langs = null, OrderFile? file = null,
        MenuNames? names = null)
    {
        langs ??= new ReceiptLang.Langs(GarvoraLanguage.Current);
        var second = langs.Second is { } lang && file is not null
            ? await LineNamesAsync(order.LocationId, lang, file).ConfigureAwait(true) : null;
        // A receipt in another language than the screen's names its lines in that language.
        if (file is not null && !string.Equals(langs.Main, GarvoraLanguage.Current, StringComparison.OrdinalIgnoreCase))
        {
            var main = await LineNamesAsync(order.LocationId, langs.Main, file).ConfigureAwait(true);
            bill = bill with { Lines = bill.Lines.Select(l => main.GetValueOrDefault(l.LineId) is { } n ? l with { Name = n } : l).ToList() };
        }
        var lines = Paper(bill, second);
        var body = new JsonObject
        {
            ["opId"] = opId, ["kind"] = "precheck", ["orderId"] = order.OrderId,
            ["lines"] = new JsonArray(lines.Select(l => (JsonNode)l).ToArray()),
        };
        PrecheckOutcome outcome;
        try
        {
            var lan = await session.LanBridge.PrintAsync(body, default).ConfigureAwait(true);
            if (lan is null && session.Hardware is { } relay)
            {
                // No bridge on the point's network: the cloud's printer relay takes it and prints
                // when the printer answers.
                await relay.SendAsync(body.ToJsonString()).ConfigureAwait(true);
                outcome = new PrecheckOutcome.Queued();
            }
            else outcome = lan switch
            {
                LanPrintOutcome.Printed => new PrecheckOutcome.Printed(),
                LanPrintOutcome.Failed f => new PrecheckOutcome.Failed(f.Reason),
                LanPrintOutcome.Unreachable => new PrecheckOutcome.Failed(WorkStrings.BillReasonNoBridge),
                _ => await PrecheckPrinter.PrintLocalAsync(lines, session.Log).ConfigureAwait(true),
            };
        }
        catch (Exception e) when (e is IOException or HttpRequestException)
        {
            outcome = new PrecheckOutcome.Failed(WorkStrings.BillReasonOffline);
        }
        if (outcome is PrecheckOutcome.Failed) return (outcome, null, null);

        var at = OrderPayloads.NowIso();
        var mark = await session.Actions.UpdateOrderFieldsAsync(session.Monitor.OrderFolder(order.LocationId), order.OrderId,
            new JsonObject { ["posPayment"] = new JsonObject { ["precheckAt"] = at } }).ConfigureAwait(true);
        session.Sync.Kick();
        _ = session.Lan.OnJournalChangedAsync();
        return mark.Success ? (outcome, null, at) : (outcome, mark.Error ?? mark.Status, null);
    }

    /// <summary>Each bill line's item name in a language, from the location's menu in that language.</summary>
    private async Task<IReadOnlyDictionary<string, string>> LineNamesAsync(string locationId, string lang, OrderFile file)
    {
        var menu = await session.Hall.FetchMenuAsync(session.Monitor.OrderFolder(locationId), lang, default).ConfigureAwait(true);
        var names = menu.Categories.SelectMany(c => c.Items).Concat(menu.Uncategorized)
            .GroupBy(i => i.Id).ToDictionary(g => g.Key, g => g.First().Name);
        return file.Items.Where(i => names.ContainsKey(i.ItemId)).ToDictionary(i => i.LineId, i => names[i.ItemId]);
    }

    /// <summary>The precheck's paper: title, head, lines (with the second name under each), sums, and "not fiscal".</summary>
    private static List<string> Paper(BillData bill, IReadOnlyDictionary<string, string>? second)
    {
        string Money(double v) => BillMoney.Format(v, bill.Currency);
        var h = bill.Header;
        var paper = new List<string> { WorkStrings.BillPaperTitle, h.LocationName };
        if (h.TableName is { } table) paper.Add(WorkStrings.BillTableLabel + " " + table);
        if (h.OrderNumber is { } number) paper.Add(WorkStrings.BillOrderLabel + " #" + number);
        if (h.WaiterName is { } waiter) paper.Add(WorkStrings.BillWaiterLabel + " " + waiter);
        paper.Add(WorkStrings.BillPaperDate + " " + DateTime.Now.ToString("g", CultureInfo.CurrentCulture));
        foreach (var l in bill.Lines)
        {
            paper.Add($"{l.Quantity.ToString(CultureInfo.InvariantCulture)} × {l.Name}  {Money(l.LineTotal)}");
            if (second?.GetValueOrDefault(l.LineId) is { } other && other != l.Name) paper.Add("    " + other);
        }
        paper.Add(WorkStrings.BillSubtotal + " " + Money(bill.Subtotal));
        if (bill.Discount > 0) paper.Add(WorkStrings.BillDiscount + " -" + Money(bill.Discount));
        if (bill.ServiceFee > 0) paper.Add(WorkStrings.BillServiceFee + " " + Money(bill.ServiceFee));
        if (bill.Tax > 0) paper.Add((bill.TaxCaption ?? "") + " " + Money(bill.Tax));
        if (bill.DeliveryFee > 0) paper.Add(WorkStrings.BillDeliveryFee + " " + Money(bill.DeliveryFee));
        if (bill.Packaging > 0) paper.Add(WorkStrings.BillPackagingFee + " " + Money(bill.Packaging));
        if (bill.Tip > 0) paper.Add(WorkStrings.BillTip + " " + Money(bill.Tip));
        paper.Add(WorkStrings.BillTotal + " " + Money(bill.Total));
        paper.Add(WorkStrings.BillPaperNotFiscal);
        return paper;
    }

    private const uint EsContinuous = 0x80000000, EsDisplayRequired = 0x00000002;

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);
}
