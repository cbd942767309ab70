using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Session;
using Garvora.Business.Data;
using Garvora.Business.Orders;
using Garvora.Orders.Logic;
using JsonElement = System.Text.Json.JsonElement;

namespace WeldeFen.Session;

/// <summary>
/// Aggregator actions (RS/Yandex/Emenu accept/cancel/ready) from the WORK side, after Kotlin's
/// <c>OrderActionBus</c>. Mirrors the waiter's <c>WaiterAggregators</c>: shared <see cref="AggregatorActionsController"/>
/// drives the <c>pending → success → error</c> UI, <c>SendAsync</c> signs the REST call with the admin session
/// token (the same route the waiter uses — kind=waiter JWTs don't cover <c>/aggregators/*</c>). WORK has no push,
/// so a 409 just parses the loser (<c>already_accepted</c> + who won) into <see cref="LostTo"/> and stays banner-free.
/// </summary>
public sealed class WorkAggregators
{
    private readonly AuthServices _auth;
    private readonly Func<AcceptedBy?> _acceptedBy;
    private readonly Lock _lock = new();
    private readonly Dictionary<string, AcceptedBy?> _lost = new(StringComparer.Ordinal);

    public WorkAggregators(AuthServices auth, Func<AcceptedBy?> acceptedBy)
    {
        _auth = auth;
        _acceptedBy = acceptedBy;
        // The clock hands the controller Unix milliseconds (UTC), the unit it stamps its pending,
        // success and error states with.
        Controller = new AggregatorActionsController(new Api(this), () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    public AggregatorActionsController Controller { get; }

    /// <summary>True — and who — when this order was just rejected as <c>already_accepted</c> (the accept the user
    /// tapped lost the race); cleared the moment the order is actioned successfully. Always false for non-aggregators.</summary>
    public bool LostTo(string orderId, out AcceptedBy? by)
    {
        using (_lock.EnterScope()) return _lost.TryGetValue(orderId, out by);
    }

    /// <summary>The action body with the authenticated worker folded in as <c>acceptedBy</c> for <c>/accept</c> only
    /// (for <c>/cancel</c> it means “declined by this waiter”, which the admin must not record on the aggregator). With
    /// no identity there is nothing to authorise, so the body goes out as it does today.</summary>
    public static JsonObject BodyOf(AggregatorRequest r, AcceptedBy? by)
    {
        JsonObject body = AggregatorActions.Body(r);
        // Only accept and force-accept carry the worker, and only with a non-empty sub. A cancel
        // never does, so a decline is not recorded against this worker.
        if (by is not null && !string.IsNullOrEmpty(by.Sub) &&
            (r.Action == AggregatorAction.Accept || r.Action == AggregatorAction.ForceAccept))
        {
            // A missing app is sent as "waiter". A blank name is left out, not sent empty.
            var accepted = new JsonObject { ["sub"] = by.Sub, ["app"] = by.App ?? "waiter" };
            if (!string.IsNullOrWhiteSpace(by.Name)) accepted["name"] = by.Name;
            body["acceptedBy"] = accepted;
        }
        return body;
    }

    /// <summary>Reads a <c>409 already_accepted</c> response: whether that's what it is and who won. Anything that isn't
    /// one of those ⇒ not-already-accepted (the controller reports its own network error).</summary>
    public static (bool AlreadyAccepted, AcceptedBy? By) AlreadyAccepted(int status, string body)
    {
        // Any other status returns early without touching the body, so the body need not be JSON.
        if (status != 409) return (false, null);
        // Declared outside the try so the local Str can read the winner object. Str is only
        // reached once by is a JSON object.
        JsonElement by = default;
        try
        {
            using JsonDocument doc = JsonDocument.Parse(body);
            JsonElement root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return (false, null);
            if (!root.TryGetProperty("error", out JsonElement err) || err.ValueKind != JsonValueKind.String ||
                err.GetString() != "already_accepted") return (false, null);
            if (root.TryGetProperty("acceptedBy", out by) && by.ValueKind == JsonValueKind.Object &&
                by.TryGetProperty("sub", out JsonElement sub) && sub.ValueKind == JsonValueKind.String)
                return (true, new AcceptedBy(sub.GetString(), Str("name"), Str("app")));
            // The server said already_accepted but named no usable winner, so it still counts as a
            // lost race, with no one to show.
            return (true, null);
        }
        catch (JsonException) { return (false, null); }

        string? Str(string k) => by.TryGetProperty(k, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    }

    private sealed class Api : IAggregatorApi
    {
        private readonly WorkAggregators owner;
        public Api(WorkAggregators owner) => this.owner = owner;

        public async Task<ApiResponse> SendAsync(AggregatorRequest r, CancellationToken ct = default)
        {
            SessionManager sessions = owner._auth.Sessions;
            Garvora.Core.Config.BrandInfo brand = await sessions.BrandAsync(ct);
            string? token = await sessions.CurrentIdTokenAsync(ct);
            // With no token nothing is sent. The synthetic 401 leaves the lost-race map as it was.
            if (string.IsNullOrWhiteSpace(token)) return new ApiResponse(401, """{"error":"not_signed_in"}""");

            var extra = new Dictionary<string, string>();
            // Origin is sent only when the admin web base is set. A trailing '/' is dropped.
            if (!string.IsNullOrWhiteSpace(brand.AdminWebBase)) extra["Origin"] = brand.AdminWebBase.TrimEnd('/');

            // The identity is read on every send, so it is whoever is signed in at send time.
            JsonObject body = BodyOf(r, owner._acceptedBy());

            AuthReply reply;
            try
            {
                reply = await owner._auth.Http.SendAsync(
                    HttpMethod.Post,
                    brand.ApiBase.TrimEnd('/') + AggregatorActions.Path(r.Channel),
                    System.Text.Encoding.UTF8.GetBytes(body.ToJsonString()),
                    "application/json", token, extra, ct);
            }
            catch (Exception e) when (AuthHttp.IsNetwork(e))
            {
                throw new IOException("order-action: сеть", e); 
            }

            string text = reply.Text;
            (bool alreadyAccepted, AcceptedBy? by) = AlreadyAccepted(reply.Status, text);
            // A lost race overwrites any earlier winner. A success clears the entry. Any other
            // failure keeps what was recorded.
            using (owner._lock.EnterScope())
            {
                if (alreadyAccepted) { owner._lost[r.OrderId] = by; }
                else if (reply.IsSuccess) owner._lost.Remove(r.OrderId);
            }
            // The 409 is still returned as-is, so the controller shows its error state as well.
            return new ApiResponse(reply.Status, text);
        }
    }
}
