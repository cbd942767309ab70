// Stand-in for Garvora.Orders.Data: the point's side of the order commands. Working replacement: the
// one place that applies an order change to the local point's store. It changes the order's file
// (orders bucket, under the location's order folder) and regenerates its row of the owner's
// aggregate (users/{owner}/orders.user.json, data bucket). The sync journal's order transport and
// the repositories come through here.
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Orders.Logic;
using Garvora.Orders.State;

namespace Garvora.Orders.Data;

/// <summary>The outcome of applying a command: the changed order, or the error that refused it.</summary>
public sealed record OrderChange(OrderFile? File, string? Error, bool Duplicate = false);

/// <summary>The owner's list of orders: one row per order, closed ones kept for a day.</summary>
public sealed record OrdersAggregate
{
    public List<OrderSummary> Orders { get; init; } = [];
    /// <summary>The last order number given out.</summary>
    public int LastNumber { get; init; }
}

public static class OrderStore
{
    /// <summary>Statuses after which an order takes no more changes of its lines.</summary>
    public static readonly IReadOnlySet<string> Closed = new HashSet<string> { "paid", "completed", "cancelled", "rejected", "merged", "delivered" };

    private static readonly SemaphoreSlim Gate = new(1, 1);
    private const int KeptOperationIds = 50;

    public static string Folder(string owner, string locationId) => $"users/{owner}/locations/{locationId}/orders";

    public static string AggregateKey(string owner) => $"users/{owner}/orders.user.json";

    /// <summary>The owner named by an order folder (users/{owner}/locations/{id}/orders).</summary>
    public static string OwnerOf(string folder) => folder.Split('/') is { Length: > 1 } p ? p[1] : "";

    public static async Task<OrderFile?> ReadAsync(IS3Storing store, string bucket, string folder, string orderId, CancellationToken ct = default)
    {
        try
        {
            return GarvoraJson.Deserialize<OrderFile>(await store.DownloadTextAsync(bucket, $"{folder}/{orderId}.json", ct).ConfigureAwait(false));
        }
        catch (FileNotFoundException) { return null; }
    }

    /// <summary>
    /// Applies one operation to the order. An operation id seen before answers a duplicate and
    /// changes nothing, so a resent command is applied once.
    /// </summary>
    public static async Task<OrderChange> ApplyAsync(IS3Storing store, string bucket, string folder, string orderId,
        string operationId, string op, JsonObject args, CancellationToken ct = default)
    {
        await Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var file = await ReadAsync(store, bucket, folder, orderId, ct).ConfigureAwait(false);
            if (file is not null && Applied(file).Contains(operationId)) return new(file, null, Duplicate: true);
            var now = DateTimeOffset.UtcNow.ToString("O");
            OrdersAggregate? aggregate = null;
            if (op == "create")
            {
                if (file is not null) return new(file, "exists");
                aggregate = await AggregateAsync(store, OwnerOf(folder), ct).ConfigureAwait(false);
                file = (args["order"].Deserialize<OrderFile>(GarvoraJson.Options) ?? new OrderFile()) with
                {
                    OrderId = orderId,
                    OrderNumber = aggregate.LastNumber + 1,
                    CreatedAt = now,
                    SessionStart = now,
                };
                aggregate = aggregate with { LastNumber = aggregate.LastNumber + 1 };
            }
            else if (file is null) return new(null, "not_found");
            else
            {
                var (next, refused) = Change(file, op, args, now);
                if (next is null) return new(file, refused);
                file = next;
            }

            file = Stamp(file with { UpdatedAt = now, Status = DeriveStatus(file) }, operationId);
            await store.UploadTextAsync(bucket, $"{folder}/{orderId}.json", GarvoraJson.Serialize(file), ct).ConfigureAwait(false);
            await SaveRowAsync(store, OwnerOf(folder), file, aggregate, ct).ConfigureAwait(false);
            return new(file, null);
        }
        finally { Gate.Release(); }
    }

    /// <summary>The order after the operation; else why it is refused.</summary>
    private static (OrderFile? Next, string? Refused) Change(OrderFile f, string op, JsonObject a, string now)
    {
        bool pending = (OrderAcceptance.IsPendingAcceptance(f.Status) || f.Status == "new" && OrderAcceptanceRule.IsAggregator(f.Source))
            && f.AcceptedBy is null;
        bool closed = Closed.Contains(f.Status);
        IReadOnlyList<OrderItem> Lines(Func<OrderItem, OrderItem> change) => f.Items.Select(change).ToList();
        var by = op is "accept" or "reject" ? a["by"].Deserialize<AcceptedBy>(GarvoraJson.Options) : null;
        OrderFile? next = op switch
        {
            "fields" => Merge(f, a["patch"] as JsonObject ?? []),
            "append" when !closed => f with
            {
                Items = [.. f.Items, .. (a["items"] as JsonArray ?? []).Select(n => n.Deserialize<OrderItem>(GarvoraJson.Options)!)
                    .Select(i => i with { WorkflowStatus = i.WorkflowStatus ?? "new" })],
            },
            "remove" when !closed && f.Items.Any(i => i.LineId == (string?)a["lineId"]) =>
                f with { Items = f.Items.Where(i => i.LineId != (string?)a["lineId"]).ToList() },
            "lines" when !closed => f with { Items = Lines(i => Ids(a).Contains(i.LineId) ? SetLine(i, a["set"] as JsonObject ?? [], now) : i) },
            "accept" when pending => f with
            {
                Status = "new",
                AcceptedBy = by,
                Waiter = f.Waiter ?? (by is null ? null : new OrderWaiter(by.Sub, by.Name ?? "")),
            },
            "reject" when pending => f with
            {
                Status = "cancelled",
                CancelReason = (string?)a["reason"],
                Items = Lines(i => i with { WorkflowStatus = "rejected" }),
            },
            "cancel" when !closed => f with
            {
                Status = "cancelled",
                CancelReason = (string?)a["reason"],
                CancelledBy = a["cancelledBy"].Deserialize<Signals.CancelledBy>(GarvoraJson.Options),
                Items = Lines(i => i.WorkflowStatus is "served" ? i : i with { WorkflowStatus = "cancelled" }),
            },
            "reprint" => f with { KitchenReprint = new KitchenReprint(now, (f.KitchenReprint?.N ?? 0) + 1, (string?)a["by"]) },
            "pay" when f.Status != "paid" && f.Status != "cancelled" && f.Status != "merged" =>
                Pay(f, a["payment"].Deserialize<OrderPaymentRecord>(GarvoraJson.Options)!),
            _ => null,
        };
        return (next, next is not null ? null
            : op is "accept" or "reject" ? (f.AcceptedBy is not null ? "already_accepted" : "not_pending")
            : closed ? "closed" : "bad_command");
    }

    private static HashSet<string> Ids(JsonObject a) =>
        (a["lineIds"] as JsonArray ?? []).Select(n => (string?)n).OfType<string>().ToHashSet();

    private static OrderItem SetLine(OrderItem i, JsonObject set, string now)
    {
        var status = (string?)set["workflowStatus"] ?? i.WorkflowStatus;
        return i with
        {
            WorkflowStatus = status,
            ReadyAt = status == "ready" && i.WorkflowStatus != "ready" ? now : status is "ready" or "served" ? i.ReadyAt : null,
            Held = (bool?)set["held"] ?? i.Held,
            PrepAhead = (bool?)set["prepAhead"] ?? i.PrepAhead,
        };
    }

    private static OrderFile Pay(OrderFile f, OrderPaymentRecord p) => f with
    {
        Status = "paid",
        PaymentStatus = "paid",
        TipAmount = p.Tip,
        Payments = [.. f.Payments ?? [], p],
        Items = f.Items.Select(i => i.WorkflowStatus is "cancelled" or "rejected" ? i : i with { WorkflowStatus = "served" }).ToList(),
    };

    /// <summary>Sets the patch's fields on the order document; a null value removes the field.</summary>
    private static OrderFile Merge(OrderFile f, JsonObject patch)
    {
        var doc = JsonSerializer.SerializeToNode(f, GarvoraJson.Options)!.AsObject();
        foreach (var (k, v) in patch)
        {
            if (v is null) doc.Remove(k);
            else doc[k] = v.DeepClone();
        }
        return doc.Deserialize<OrderFile>(GarvoraJson.Options)!;
    }

    /// <summary>An open order's status follows its lines: new, in progress, or ready to serve.</summary>
    public static string DeriveStatus(OrderFile f)
    {
        if (f.Status is not ("new" or "in_progress" or "ready")) return f.Status;
        var active = f.Items.Select(OrderAcceptance.EffectiveWorkflowStatus).Where(s => s is not ("cancelled" or "rejected")).ToList();
        if (active.Count == 0 || active.All(s => s == "new")) return active.Count == 0 ? f.Status : "new";
        return active.All(s => s is "ready" or "served") && active.Contains("ready") ? "ready" : "in_progress";
    }

    private static IReadOnlyList<string> Applied(OrderFile f) =>
        f.UnknownFields?.TryGetValue("appliedOperationIds", out var a) == true && a.ValueKind == JsonValueKind.Array
            ? a.EnumerateArray().Where(x => x.ValueKind == JsonValueKind.String).Select(x => x.GetString()!).ToList()
            : [];

    /// <summary>Bumps the revision and keeps the operation id among the last applied ones.</summary>
    private static OrderFile Stamp(OrderFile f, string operationId)
    {
        var ids = Applied(f).Append(operationId).TakeLast(KeptOperationIds).ToList();
        var unknown = new Dictionary<string, JsonElement>(f.UnknownFields ?? [])
        {
            ["appliedOperationIds"] = JsonSerializer.SerializeToElement(ids),
        };
        return f with { OrderRevision = (f.OrderRevision ?? 0) + 1, UnknownFields = unknown };
    }

    public static async Task<OrdersAggregate> AggregateAsync(IS3Storing store, string owner, CancellationToken ct = default)
    {
        try
        {
            var text = await store.DownloadTextAsync(AuthServices.LocalBrand.DataBucket, AggregateKey(owner), ct).ConfigureAwait(false);
            return GarvoraJson.TryDeserialize<OrdersAggregate>(text, out var a) ? a : new();
        }
        catch (FileNotFoundException) { return new(); }
    }

    /// <summary>Replaces the order's row; closed orders older than a day leave the list.</summary>
    private static async Task SaveRowAsync(IS3Storing store, string owner, OrderFile file, OrdersAggregate? aggregate, CancellationToken ct)
    {
        aggregate ??= await AggregateAsync(store, owner, ct).ConfigureAwait(false);
        var dayAgo = DateTimeOffset.UtcNow.AddDays(-1);
        var rows = aggregate.Orders
            .Where(o => o.OrderId != file.OrderId)
            .Where(o => !Closed.Contains(o.Status) || OrderAcceptanceRule.ParseTime(o.UpdatedAt) is not { } t || t > dayAgo)
            .Append(Summarize(file))
            .ToList();
        await store.UploadTextAsync(AuthServices.LocalBrand.DataBucket, AggregateKey(owner),
            GarvoraJson.Serialize(aggregate with { Orders = rows }), ct).ConfigureAwait(false);
    }

    /// <summary>The order's row in the aggregate.</summary>
    public static OrderSummary Summarize(OrderFile f)
    {
        var active = f.Items.Where(i => OrderAcceptance.EffectiveWorkflowStatus(i) is not ("cancelled" or "rejected")).ToList();
        return new OrderSummary
        {
            OrderId = f.OrderId,
            OrderNumber = f.OrderNumber ?? 0,
            LocationId = f.LocationId,
            Status = f.Status,
            OrderType = f.OrderType,
            Source = f.Source,
            QrCode = f.QrCode,
            QrCodeName = f.QrCodeName,
            TabName = f.TabName,
            CustomerName = f.Customer?.Name,
            WaiterSub = f.Waiter?.Sub,
            WaiterName = f.Waiter?.Name,
            CreatedAt = f.CreatedAt,
            UpdatedAt = f.UpdatedAt,
            SessionStart = f.SessionStart,
            TotalAmount = Math.Round(active.Sum(i => i.TotalPrice), 2),
            UnconfirmedAmount = f.UnconfirmedAmount,
            TipAmount = f.TipAmount,
            PaymentStatus = f.PaymentStatus,
            Guests = f.Guests,
            ItemsCount = f.Items.Count,
            ItemIds = f.Items.Select(i => new ItemIdRef(i.ItemId, i.Quantity, OrderAcceptance.EffectiveWorkflowStatus(i), i.LineId)).ToList(),
            WaiterCallActive = f.WaiterCall?.Active ?? false,
            WaiterCallAt = f.WaiterCall?.At,
            WaiterCallReason = f.WaiterCall?.Reason,
            WaiterCallAcknowledged = f.WaiterCall?.Acknowledged ?? false,
            GuestAllergy = f.GuestAllergy,
            AcceptanceFacts = f.AcceptanceFacts,
            AcceptedBy = f.AcceptedBy,
            Hold = CourseHold.HoldOf(f.Items, f.CreatedAt),
        };
    }
}

/// <summary>
/// The journal's transport of the order routes ("orders:..."): the payload names the order
/// folder, the order, the operation and its arguments; it is applied to the store here.
/// </summary>
public sealed class OrderCommandTransport(IS3Storing store, Func<string> ordersBucket) : ICommandTransport
{
    public const string RoutePrefix = "orders:";

    public async Task<SendResult> SendAsync(OutgoingCommand command, CancellationToken ct)
    {
        JsonObject? p;
        try { p = JsonNode.Parse(IdSubstitution.Apply(command.PayloadJson, command.ResolvedIds)) as JsonObject; }
        catch (JsonException e) { return new SendResult.Unreadable(e.Message); }
        if (p is null || (string?)p["folder"] is not { } folder || (string?)p["orderId"] is not { } orderId || (string?)p["op"] is not { } op)
            return new SendResult.Unreadable("not an order command");
        try
        {
            var change = await OrderStore.ApplyAsync(store, ordersBucket(), folder, orderId, command.Record.OperationId, op,
                p["args"] as JsonObject ?? [], ct).ConfigureAwait(false);
            return new SendResult.Answered(change.Error is { } error
                ? new ServerOutcome.Rejected(error)
                : new ServerOutcome.Applied(null, null, change.Duplicate ? "duplicate" : "applied", change.File?.UpdatedAt));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return new SendResult.NotDelivered(e.Message);
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException)
        {
            // Arguments the order can't take: the command is refused rather than tried again.
            return new SendResult.Answered(new ServerOutcome.Rejected("bad_command: " + e.Message));
        }
    }

    /// <summary>An order that lists the operation among its applied ones has it applied.</summary>
    public async Task<ReceiptRead> ReadReceiptAsync(OutgoingCommand command, CancellationToken ct)
    {
        var p = JsonNode.Parse(command.PayloadJson) as JsonObject;
        if ((string?)p?["folder"] is not { } folder || (string?)p["orderId"] is not { } orderId) return ReceiptRead.NotFoundValue;
        var file = await OrderStore.ReadAsync(store, ordersBucket(), folder, orderId, ct).ConfigureAwait(false);
        return file?.UnknownFields?.TryGetValue("appliedOperationIds", out var ids) == true
            && ids.ValueKind == JsonValueKind.Array && ids.EnumerateArray().Any(x => x.ValueKind == JsonValueKind.String && x.GetString() == command.Record.OperationId)
            ? new ReceiptRead.Found(new ServerOutcome.Applied(null, null, "applied", file.UpdatedAt))
            : ReceiptRead.NotFoundValue;
    }
}
