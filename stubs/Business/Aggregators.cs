// Stand-in for Garvora.Business.Data and Garvora.Business.Orders: the delivery platforms' order
// actions (accept with a prep time, decline with a reason), their texts, and the controller that
// tracks each action. Working replacement: POST /aggregators/actions?channel=... is answered by
// the local point, which applies the action to the order through the order store.
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Business.Orders;
using Garvora.Core.Json;
using Garvora.Orders.Data;
using Garvora.Orders.Logic;

namespace Garvora.Business.Data
{
    public enum AggregatorAction { Accept, ForceAccept, Cancel }

    /// <summary>An action on a platform's order: accept (with the prep minutes) or cancel (with the reason).</summary>
    public sealed record AggregatorRequest(string OrderId, AggregatorChannel Channel, AggregatorAction Action, int? PrepMinutes = null,
        string? Reason = null);

    public sealed record ApiResponse(int Status, string Text)
    {
        public bool IsSuccess => Status is >= 200 and < 300;
    }

    public interface IAggregatorApi
    {
        Task<ApiResponse> SendAsync(AggregatorRequest r, CancellationToken ct = default);
    }

    /// <summary>Where an order's last action stands.</summary>
    public sealed record AggregatorActionState(AggregatorAction Action, string Phase, long AtMs, string? Error = null);

    /// <summary>Runs platform actions one per order and keeps each order's pending → success → error state.</summary>
    public sealed class AggregatorActionsController(IAggregatorApi api, Func<long> clock)
    {
        private readonly Lock _lock = new();
        private readonly Dictionary<string, AggregatorActionState> _states = [];

        public event Action? Changed;

        public AggregatorActionState? StateOf(string orderId)
        {
            using (_lock.EnterScope()) return _states.GetValueOrDefault(orderId);
        }

        public Task<bool> AcceptAsync(string orderId, AggregatorChannel channel, int prepMinutes) =>
            RunAsync(new AggregatorRequest(orderId, channel, AggregatorAction.Accept, AggregatorActions.ClampPrep(prepMinutes)));

        public Task<bool> RejectAsync(string orderId, AggregatorChannel channel, string reason) =>
            AggregatorActions.CleanReason(reason) is { } r
                ? RunAsync(new AggregatorRequest(orderId, channel, AggregatorAction.Cancel, Reason: r))
                : Task.FromResult(false);

        /// <summary>One action at a time per order: a second one while pending is refused.</summary>
        private async Task<bool> RunAsync(AggregatorRequest r)
        {
            using (_lock.EnterScope())
            {
                if (_states.GetValueOrDefault(r.OrderId) is { Phase: "pending" }) return false;
                _states[r.OrderId] = new(r.Action, "pending", clock());
            }
            Changed?.Invoke();
            AggregatorActionState done;
            try
            {
                var reply = await api.SendAsync(r).ConfigureAwait(false);
                done = reply.IsSuccess ? new(r.Action, "success", clock())
                    : new(r.Action, "error", clock(), GarvoraJson.TryDeserialize<JsonObject>(reply.Text, out var e) ? (string?)e["error"] : "http_" + reply.Status);
            }
            catch (Exception e) when (e is IOException or HttpRequestException)
            {
                done = new(r.Action, "error", clock(), "network");
            }
            using (_lock.EnterScope()) _states[r.OrderId] = done;
            Changed?.Invoke();
            return done.Phase == "success";
        }
    }

    internal static class AggregatorRoutes
    {
        /// <summary>
        /// Accepts (the order is taken, its prep time kept) or cancels (declined with the reason) a
        /// platform's order of the caller's owner; 409 already_accepted names who won.
        /// </summary>
        [PointRoute("POST", AggregatorActions.Route)]
        private static async Task<PointReply> Act(PointRequest r)
        {
            if ((string?)r.Body?["orderId"] is not { Length: > 0 } orderId) return PointReply.Error(400, "no_order");
            var row = (await OrderStore.AggregateAsync(r.Store, r.Caller.Owner).ConfigureAwait(false)).Orders.FirstOrDefault(o => o.OrderId == orderId);
            if (row is null || !OrderAcceptanceRule.IsAggregator(row.Source)) return PointReply.Error(404, "not_found");
            var folder = OrderStore.Folder(r.Caller.Owner, row.LocationId);
            var bucket = r.Auth.Sessions.Brand.OrdersBucket;
            var action = (string?)r.Body["action"];
            var args = action == "cancel"
                ? new JsonObject { ["reason"] = (string?)r.Body["reason"] }
                : new JsonObject { ["by"] = r.Body["acceptedBy"]?.DeepClone() ?? new JsonObject { ["sub"] = r.Caller.Sub, ["name"] = r.Caller.Name, ["app"] = "waiter" } };
            var change = await OrderStore.ApplyAsync(r.Store, bucket, folder, orderId, Guid.NewGuid().ToString("N"),
                action == "cancel" ? "reject" : "accept", args).ConfigureAwait(false);
            if (change.Error is null && action != "cancel")
                change = await OrderStore.ApplyAsync(r.Store, bucket, folder, orderId, Guid.NewGuid().ToString("N"), "fields",
                    new JsonObject { ["patch"] = new JsonObject { ["prepMinutes"] = (int?)r.Body["prepMinutes"] } }).ConfigureAwait(false);
            else if (change.Error == "already_accepted" && change.File?.AcceptedBy is { } by)
                return new PointReply(409, new JsonObject
                {
                    ["error"] = "already_accepted",
                    ["acceptedBy"] = new JsonObject { ["sub"] = by.Sub, ["name"] = by.Name, ["app"] = by.App },
                });
            return change.Error is { } error ? PointReply.Error(409, error) : PointReply.Ok(new JsonObject { ["ok"] = true, ["orderId"] = orderId });
        }
    }
}

namespace Garvora.Business.Orders
{
    using Garvora.Business.Data;

    /// <summary>A delivery platform: its source id and name.</summary>
    public sealed record AggregatorChannel(string Id, string Name);

    public static class AggregatorActions
    {
        public const string Route = "/aggregators/actions";

        private static readonly IReadOnlyDictionary<string, string> Platforms = new Dictionary<string, string>
        {
            ["wolt"] = "Wolt", ["glovo"] = "Glovo", ["yandexeda"] = "Яндекс Еда", ["deliveroo"] = "Deliveroo",
        };

        public static IReadOnlyList<int> PrepPresets { get; } = [10, 15, 20, 30, 45, 60];

        /// <summary>The platform of an order's source; null for an order of the point's own.</summary>
        public static AggregatorChannel? ChannelOf(string? source) =>
            source?.Trim().ToLowerInvariant() is { } s && Platforms.TryGetValue(s, out var name) ? new AggregatorChannel(s, name) : null;

        public static int ClampPrep(int minutes) => Math.Clamp(minutes, 1, 240);

        /// <summary>A reason of 1..300 characters after trimming; null otherwise.</summary>
        public static string? CleanReason(string? text) => text?.Trim() is { Length: > 0 and <= 300 } t ? t : null;

        public static string Path(AggregatorChannel channel) => Route + "?channel=" + Uri.EscapeDataString(channel.Id);

        public static JsonObject Body(AggregatorRequest r)
        {
            var body = new JsonObject
            {
                ["orderId"] = r.OrderId,
                ["channel"] = r.Channel.Id,
                ["action"] = r.Action switch { AggregatorAction.Accept => "accept", AggregatorAction.ForceAccept => "force_accept", _ => "cancel" },
            };
            if (r.PrepMinutes is { } m) body["prepMinutes"] = m;
            if (r.Reason is { } reason) body["reason"] = reason;
            return body;
        }
    }

    /// <summary>The texts of the platform sheets; {channel} and {n} are filled by <see cref="Fill"/>.</summary>
    public sealed record AggregatorText(string AcceptTitle, string AcceptConfirm, string Cancel, string CustomPrep, string Minutes,
        string PrepTime, string RejectTitle, string RejectConfirm, string RejectReasonLabel, IReadOnlyList<(string Id, string Text)> Presets)
    {
        public static AggregatorText For(string lang) => lang.StartsWith("ru", StringComparison.OrdinalIgnoreCase)
            ? new("Принять заказ · {channel}", "Принять · {n} мин", "Отмена", "Другое", "{n} мин", "Время готовки",
                "Отклонить заказ · {channel}", "Отклонить", "Причина",
                [("busy", "Кухня перегружена"), ("stop", "Нет в наличии"), ("closing", "Скоро закрываемся")])
            : new("Accept order · {channel}", "Accept · {n} min", "Cancel", "Custom", "{n} min", "Preparation time",
                "Decline order · {channel}", "Decline", "Reason",
                [("busy", "Kitchen is too busy"), ("stop", "Item out of stock"), ("closing", "Closing soon")]);

        public IReadOnlyList<(string Id, string Text)> RejectPresets() => Presets;

        public static string Fill(string template, (string Name, object Value) value) =>
            template.Replace("{" + value.Name + "}", Convert.ToString(value.Value, System.Globalization.CultureInfo.CurrentCulture));
    }
}
