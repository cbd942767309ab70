// Stand-in for Garvora.Orders.Signals: the repositories the orders monitor reads and writes through,
// payment and receipts. Working replacement on the local point's store; the cloud websocket
// (GarvoraWebSocketClient, WebSocketLiveFeed, WsHardwareRelay) is a plain stand-in: it is off for
// the local point (SessionManager.CloudWsEnabled), so the apps poll.
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Canon;
using Garvora.Auth.Net;
using Garvora.Auth.Orders;
using Garvora.Auth.Session;
using Garvora.Core.Config;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Net;
using Garvora.Core.Orders;
using Garvora.Core.Platform;
using Garvora.Core.Signal;
using Garvora.Core.Staff;
using Garvora.Core.Support;
using Garvora.Orders.Data;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.Pay;
using Garvora.Orders.RuSale;
using Garvora.Orders.State;
using Garvora.Print.Bridge;
using Garvora.Sync;

namespace Garvora.Orders.Signals;

/// <summary>Who cancels an order.</summary>
public sealed record CancelledBy(string Sub, string? Name);

public static class SignalRoutes
{
    /// <summary>The journal entity of an order: its commands go out in order.</summary>
    public static string OrderEntity(string orderId) => "order:" + orderId;
}

public static class OrderPayloads
{
    public static string NowIso() => DateTimeOffset.UtcNow.ToString("O");
}

/// <summary>The last good aggregate text, kept on disk, with its age.</summary>
public sealed class SwrOrdersStore(LocalCache cache)
{
    private const string Name = "orders.user.json";

    public void Put(string text) => cache.Write(Name, text);

    public (string Text, long AgeMs)? Peek() => cache.Read(Name) is { } text && cache.WrittenAt(Name) is { } at
        ? (text, (long)(DateTimeOffset.UtcNow - at).TotalMilliseconds) : null;
}

/// <summary>The owner's aggregate: read from the store while signed in, the last good copy kept.</summary>
public sealed class OrdersLiveList(SessionOrdersListAuth sessionOrdersListAuth, SwrOrdersStore swrOrdersStore,
    Func<CancellationToken, Task<string>> readAggregateDirectAsync, AuthHttpClient http, ICoreLog log)
{
    public async Task<string> FetchAggregateTextAsync(CancellationToken ct)
    {
        if (!await sessionOrdersListAuth.ReadyAsync(ct).ConfigureAwait(false)) throw new UnauthorizedAccessException("not signed in");
        string text;
        try { text = await readAggregateDirectAsync(ct).ConfigureAwait(false); }
        catch (FileNotFoundException) { text = GarvoraJson.Serialize(new OrdersAggregate()); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            log.Warn("orders", "the orders list could not be read", e);
            throw;
        }
        swrOrdersStore.Put(text);
        return text;
    }

    public Task<(string Text, long AgeMs)?> PeekAggregateTextAgedAsync(CancellationToken ct) => Task.FromResult(swrOrdersStore.Peek());
}

public sealed class OrdersRepository(IS3Storing storage, SessionManager sessions,
    Func<CancellationToken, Task<string?>> fetchAggregate, Func<CancellationToken, Task<(string Text, long AgeMs)?>> peekAggregate)
{
    /// <summary>Reads an order's document by id, given the store read; the point network may answer instead.</summary>
    public Func<string, Func<CancellationToken, Task<string>>, CancellationToken, Task<string?>>? DocReader { get; set; }

    internal string? OwnerNow() => sessions.CurrentOwnerIdAsync().GetAwaiter().GetResult();

    internal Task<string?> OwnerAsync(CancellationToken ct) => sessions.CurrentOwnerIdAsync(ct);

    internal async Task<IReadOnlyList<OrderSummary>> FetchOrdersAsync(CancellationToken ct) =>
        Parse(await fetchAggregate(ct).ConfigureAwait(false)) ?? throw new InvalidDataException("unreadable orders list");

    internal async Task<IReadOnlyList<OrderSummary>?> PeekOrdersAsync(CancellationToken ct) =>
        await peekAggregate(ct).ConfigureAwait(false) is { } aged ? Parse(aged.Text) : null;

    /// <summary>The order's document; <see cref="FileNotFoundException"/> when there is none.</summary>
    public async Task<OrderFile> FetchOrderDetailsAsync(string orderFolder, string orderId, CancellationToken ct = default)
    {
        Task<string> Cloud(CancellationToken c) => storage.DownloadTextAsync(sessions.Brand.OrdersBucket, $"{orderFolder}/{orderId}.json", c);
        var text = DocReader is { } read ? await read(orderId, Cloud, ct).ConfigureAwait(false) : await Cloud(ct).ConfigureAwait(false);
        return GarvoraJson.TryDeserialize<OrderFile>(text, out var file) ? file : throw new FileNotFoundException("no order " + orderId);
    }

    /// <summary>The location of a table code.</summary>
    internal async Task<string?> TableLocationAsync(string codeId, CancellationToken ct) =>
        (await HallRepository.CodesAsync(storage, sessions, ct).ConfigureAwait(false)).FirstOrDefault(c => c.Id == codeId)?.LocationId;

    private static IReadOnlyList<OrderSummary>? Parse(string? text) =>
        GarvoraJson.TryDeserialize<OrdersAggregate>(text, out var a) ? a.Orders.OrderByDescending(o => o.CreatedAt, StringComparer.Ordinal).ToList() : null;
}

public sealed class LocationsRepository(IS3Storing storage, SessionManager sessions, StaffScope staffScope)
{
    private bool _failed;
    private int _ownerCount;

    /// <summary>The owner's locations the staff member may work at.</summary>
    public async Task<IReadOnlyList<LocationInfo>> FetchAsync(CancellationToken ct)
    {
        try
        {
            var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
            var all = (await LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket, $"users/{owner}/locations.json", ct).ConfigureAwait(false))
                .Deserialize<List<LocationInfo>>(GarvoraJson.Options) ?? [];
            var allowed = await staffScope.AllowedLocationsAsync(ct).ConfigureAwait(false);
            (_failed, _ownerCount) = (false, all.Count);
            return allowed is null ? all : all.Where(l => allowed.Contains(l.Id, StringComparer.OrdinalIgnoreCase)).ToList();
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _failed = true;
            throw;
        }
    }

    /// <summary>Why the list came back with this many (none) locations.</summary>
    public StaffLocationsEmpty EmptyReason(int count) =>
        _failed ? StaffLocationsEmpty.LoadFailed : _ownerCount == 0 ? StaffLocationsEmpty.NoLocations : StaffLocationsEmpty.NoAssigned;
}

public sealed class MenuNamesRepository(IS3Storing storage, SessionManager sessions)
{
    /// <summary>The names of the locations' menus in the language: item names, and option names.</summary>
    internal async Task<MenuNames> FetchAsync(IReadOnlyList<LocationInfo> locations, string locale, CancellationToken ct)
    {
        var items = new Dictionary<string, string>();
        var options = new Dictionary<string, string>();
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false) ?? "";
        foreach (var l in locations)
        {
            if (await HallRepository.MenuAsync(storage, sessions.Brand.DataBucket, OrderStore.Folder(owner, l.Id), ct).ConfigureAwait(false) is not { } menu)
                continue;
            foreach (var i in menu.Categories.SelectMany(c => c.Items).Concat(menu.Uncategorized))
            {
                items[i.Id] = i.Names?.GetValueOrDefault(locale) ?? i.Names?.GetValueOrDefault(locale.Split('-')[0]) ?? i.Name;
                foreach (var g in i.VariantGroups) { options[g.Id] = g.Name; foreach (var v in g.Variants) options[v.Id] = v.Name; }
                foreach (var a in i.Addons) options[a.Id] = a.Name;
                foreach (var m in i.Modifiers) { options[m.Id] = m.Name; foreach (var o in m.Options) options[o.Id] = o.Name; }
            }
        }
        return new MenuNames(items, options);
    }
}

/// <summary>Order changes as journaled commands (route "orders:{op}", entity "order:{id}").</summary>
public sealed class OrderActionsRepository
{
    private readonly SyncSignals _signals;

    public OrderActionsRepository(IS3Storing storage, Func<string> ordersBucket, SyncSignals signals)
    {
        _signals = signals;
        signals.Register(OrderCommandTransport.RoutePrefix, new OrderCommandTransport(storage, ordersBucket));
    }

    /// <summary>Journals one operation on the order and waits a while for its outcome.</summary>
    public Task<SignalResult> SendAsync(string orderFolder, string orderId, string op, JsonObject args,
        CancellationToken ct = default, bool financial = false) =>
        _signals.SendAsync(new CommandRequest
        {
            OperationId = Uuid7.Generate(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
            Type = "order." + op,
            Route = OrderCommandTransport.RoutePrefix + op,
            Entity = SignalRoutes.OrderEntity(orderId),
            Financial = financial,
            Scope = new() { ["orderFolder"] = orderFolder },
            PayloadJson = new JsonObject { ["folder"] = orderFolder, ["orderId"] = orderId, ["op"] = op, ["args"] = args }.ToJsonString(),
        }, ct);

    public Task<SignalResult> UpdateOrderFieldsAsync(string orderFolder, string orderId, JsonObject patch) =>
        SendAsync(orderFolder, orderId, "fields", new JsonObject { ["patch"] = patch });

    public Task<SignalResult> AppendItemJsonAsync(string orderFolder, string orderId, JsonObject orderItemJson, CancellationToken ct) =>
        SendAsync(orderFolder, orderId, "append", new JsonObject { ["items"] = new JsonArray(orderItemJson.DeepClone()) }, ct);

    public Task<SignalResult> RemoveItemAsync(string orderFolder, string orderId, string lineId, string? reason, CancellationToken ct) =>
        SendAsync(orderFolder, orderId, "remove", new JsonObject { ["lineId"] = lineId, ["reason"] = reason }, ct);
}

/// <summary>The payment screen's texts in the current language.</summary>
public sealed record PaymentTexts(string BillMergedRefused, string SettlePending, string FlashActionFailed, string PayError,
    string ReceiptServiceLine, string ReceiptPackagingFee, string ReceiptDeliveryFee, string FlashMarkedPaid,
    string PosFiscalPrinted, string PosFiscalViaLanSuffix, string PosFiscalSkipped, string PosFiscalFailed,
    string EgaisSaleRefused, string MarkingSaleRefused, string AlcoholRemoteRefused);

/// <summary>What the receipt came to: recorded at the point, and the fiscal register's answer.</summary>
public sealed record ReceiptOutcome(bool? Recorded, bool? FiscalOk, string? FiscalText);

/// <summary>
/// The receipt of a payment: recorded at the point (POST /pos/receipts), then sold on a fiscal
/// register through the LAN bridge, else through the cloud's hardware relay; with neither it is
/// skipped.
/// </summary>
public sealed class RemoteReceipt(OrderActionsRepository actions, StaffApi staffApi, IHardwareCommands? hardware,
    Func<string, JsonObject, CancellationToken, Task<LanSaleOutcome?>> fiscalSaleAsync)
{
    internal async Task<ReceiptOutcome> IssueAsync(OrderFile order, OrderPaymentRecord payment, PaymentTexts texts, CancellationToken ct)
    {
        var receipt = new JsonObject
        {
            ["orderId"] = order.OrderId,
            ["locationId"] = order.LocationId,
            ["method"] = payment.Method,
            ["total"] = payment.Amount,
            ["tip"] = payment.Tip,
            ["lines"] = new JsonArray(order.Items.Where(i => i.WorkflowStatus is not ("cancelled" or "rejected"))
                .Select(i => (JsonNode)new JsonObject { ["name"] = i.ItemName ?? i.ItemId, ["qty"] = i.Quantity, ["total"] = i.TotalPrice }).ToArray()),
        };
        bool? recorded;
        try { recorded = (await staffApi.SendAsync(HttpMethod.Post, "/pos/receipts", receipt, ct).ConfigureAwait(false)).IsSuccess; }
        catch (Exception e) when (AuthHttp.IsNetwork(e)) { recorded = false; }
        switch (await fiscalSaleAsync(order.LocationId, receipt, ct).ConfigureAwait(false))
        {
            case LanSaleOutcome.Sold:
                return new(recorded, true, texts.PosFiscalPrinted + texts.PosFiscalViaLanSuffix);
            case LanSaleOutcome.Failed or LanSaleOutcome.Unreachable:
                return new(recorded, false, texts.PosFiscalFailed);
        }
        if (hardware is not null && await hardware.SendAsync(new JsonObject { ["type"] = "fiscal:sale", ["sale"] = receipt }.ToJsonString(), ct)
                .ConfigureAwait(false) is { } answer)
            return new(recorded, !answer.Contains("\"error\"", StringComparison.Ordinal), texts.PosFiscalPrinted);
        return new(recorded, null, texts.PosFiscalSkipped);
    }

    internal OrderActionsRepository Actions => actions;
}

internal static class ReceiptRoutes
{
    /// <summary>Keeps the receipt of an order at the point (<c>users/{owner}/receipts/{orderId}.json</c>).</summary>
    [PointRoute("POST", "/pos/receipts")]
    private static async Task<PointReply> Record(PointRequest r)
    {
        if ((string?)r.Body?["orderId"] is not { Length: > 0 } orderId) return PointReply.Error(400, "no_order");
        var receipt = r.Body!.AsObject();
        receipt["recordedAt"] = OrderPayloads.NowIso();
        receipt["by"] = r.Caller.Sub;
        await r.Store.UploadTextAsync(r.Bucket, $"users/{r.Caller.Owner}/receipts/{orderId}.json", receipt.ToJsonString()).ConfigureAwait(false);
        return PointReply.Ok(new JsonObject { ["ok"] = true });
    }
}

/// <summary>Takes payments: quotes what is due and pays, with the receipt and the canon's word after.</summary>
public sealed class OrderPayment(OrdersMonitorController monitor, RemoteReceipt receipt, Func<PaymentTexts> currentPaymentTexts,
    Func<string, bool> financialUncertain, Func<long>? clock, Func<CancellationToken, Task<RuSaleIndex>> ruSaleIndex)
{
    private LocationInfo? Location(string id) => monitor.Orders.Locations.FirstOrDefault(l => l.Id == id);

    public double CashDiscountPercent(string locationId) => Location(locationId)?.CashDiscountPercent ?? 0;

    /// <summary>
    /// What the payment comes to: the order's total, tax added on top where the location adds
    /// it, the tip, less the cash discount and what is paid already; null for an unknown location.
    /// </summary>
    public PayQuote? Quote(OrderSummary order, string method, double tip)
    {
        if (Location(order.LocationId) is not { } l) return null;
        var subtotal = order.TotalAmount;
        var rate = l.TaxOnTop == true ? l.AddOnTax ?? 0 : 0;
        var tax = Round2(subtotal * rate / 100);
        var cash = method == "cash" ? Round2(subtotal * CashDiscountPercent(l.Id) / 100) : 0;
        var paid = order.PaymentStatus == "paid" ? subtotal + tax + (order.TipAmount ?? 0) : 0;
        var bill = Round2(subtotal + tax + tip);
        return new PayQuote(bill, cash, Round2(Math.Max(0, bill - cash - paid)), 0, paid, tax,
            rate > 0 ? $"Tax {rate:0.##} %" : null, tip);
    }

    /// <summary>Pays the order; progress reports sending, then done or failed, then the canon's confirmation.</summary>
    public async Task PayAsync(PayRequest request, Action<PaymentProgress> progress)
    {
        progress(new PaymentProgress.Sending());
        var texts = currentPaymentTexts();
        var o = request.Order;
        var failed = o.Status == "merged" ? texts.BillMergedRefused
            : financialUncertain(o.OrderId) ? texts.SettlePending
            : null;
        var quote = Quote(o, request.Method, request.Tip);
        if (failed is null && quote?.Due is not { } due) failed = texts.PayError;
        if (failed is not null) { progress(new PaymentProgress.Failed(failed)); return; }

        var folder = monitor.OrderFolder(o.LocationId);
        OrderFile file;
        try { file = await monitor.OrdersRepository.FetchOrderDetailsAsync(folder, o.OrderId).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException) { progress(new PaymentProgress.Failed(texts.PayError)); return; }
        if (await RefusalAsync(file, texts).ConfigureAwait(false) is { } refused) { progress(new PaymentProgress.Failed(refused)); return; }

        var at = DateTimeOffset.FromUnixTimeMilliseconds(clock?.Invoke() ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).ToString("O");
        var payment = new OrderPaymentRecord(request.Method, quote!.Due!.Value, request.Tip, at, request.Received, request.ShiftId, request.CashierSub);
        var r = await receipt.Actions.SendAsync(folder, o.OrderId, "pay",
            new JsonObject { ["payment"] = JsonSerializer.SerializeToNode(payment, GarvoraJson.Options) }, financial: true).ConfigureAwait(false);
        if (!r.Success && r.Status != "queued") { progress(new PaymentProgress.Failed(texts.FlashActionFailed + (r.Error is { } e ? ": " + e : ""))); return; }
        var issued = await receipt.IssueAsync(file, payment, texts, CancellationToken.None).ConfigureAwait(false);
        progress(new PaymentProgress.Done(payment.Amount, request.Method, request.Tip, issued.Recorded, issued.FiscalOk, issued.FiscalText, null));
        await monitor.RefreshAsync().ConfigureAwait(false);
        progress(new PaymentProgress.Confirmation(monitor.Orders.Orders.FirstOrDefault(x => x.OrderId == o.OrderId)?.Status == "paid"
            ? CanonOutcome.Confirmed : CanonOutcome.Unconfirmed));
    }

    /// <summary>In a marking country, a line whose product may not be sold stops the payment.</summary>
    private async Task<string?> RefusalAsync(OrderFile file, PaymentTexts texts)
    {
        if (!RuSaleGate.IsRuMarkingCountry(Location(file.LocationId)?.Country)) return null;
        var index = await ruSaleIndex(CancellationToken.None).ConfigureAwait(false);
        return file.Items.Select(i => RuSaleGate.TapRefusalText(i.ItemId, i.ItemName ?? i.ItemId, index, true,
            texts.EgaisSaleRefused, texts.MarkingSaleRefused, null, texts.AlcoholRemoteRefused)).FirstOrDefault(t => t is not null);
    }

    private static double Round2(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
}

/// <summary>The cloud websocket. Plain stand-in: the local point has none, nothing is received or sent.</summary>
public sealed class GarvoraWebSocketClient(SessionManager sessions, Func<string?> url, ICoreLog log)
{
    public Action<string>? RawMessageReceived { get; set; }

    public Task<bool> SendTextAsync(string text, CancellationToken ct)
    {
        log.Info("ws", "no cloud websocket at the local point: frame dropped");
        return Task.FromResult(false);
    }
}

/// <summary>The orders feed over the cloud websocket: its frames as messages.</summary>
public sealed class WebSocketLiveFeed : IOrdersLiveFeed
{
    public WebSocketLiveFeed(GarvoraWebSocketClient ws) =>
        ws.RawMessageReceived += text =>
        {
            if (JsonNode.Parse(text) is JsonObject o && (string?)o["type"] is { } type) MessageReceived?.Invoke(new WsMessage(type, o["data"]));
        };

    public event Action<WsMessage>? MessageReceived;
}

/// <summary>Hardware commands relayed over the cloud websocket. Plain stand-in: with the socket off, nothing answers.</summary>
public sealed class WsHardwareRelay(Func<string, CancellationToken, Task<bool>> send) : IHardwareCommands
{
    public async Task<string?> SendAsync(string commandJson, CancellationToken ct = default)
    {
        await send(commandJson, ct).ConfigureAwait(false);
        return null;
    }

    /// <summary>A frame from the socket; answers are not awaited by this stand-in.</summary>
    public void OnFrame(string frame) { }
}
