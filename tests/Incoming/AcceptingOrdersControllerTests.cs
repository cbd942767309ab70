/*
 * Drives AcceptingOrdersController against an in-memory server whose Send method is handed to
 * OrderAcceptorsHttp as its transport. The fake records every request, keeps per location the set
 * of ids accepting orders, and can be overridden per location or held open to act as a slow
 * network. Make wires the controller to it with a fixed device id, a sleep that only ends on
 * cancellation, and a list that collects warnings. The tests cover switching on and off with the
 * pulse, the mapping of server denials, cancellation and Clear while a round is in flight, and
 * partial refresh failures.
 */
using System.Text.Json.Nodes;
using WeldeFen.Incoming;
using Xunit;

namespace WeldeFen.Tests.Incoming;

/// <summary>The "I'm accepting orders" switch over the order-acceptors route, answered as the server would.</summary>
public class AcceptingOrdersControllerTests
{
    /// <summary>The route's server side: who accepts where, and the answers it gives.</summary>
    sealed class FakeServer
    {
        /// <summary>
        /// Location id to the ids accepting there; Send only ever adds or removes "me".
        /// </summary>
        public readonly Dictionary<string, HashSet<string>> Accepting = new();
        /// <summary>
        /// Recorded before any hold or override applies, so held and overridden requests are
        /// counted too.
        /// </summary>
        public readonly List<(HttpMethod Method, string Path, JsonObject? Body)> Calls = [];
        /// <summary>
        /// Per-location canned reply; a null result falls through to the normal snapshot.
        /// </summary>
        public Func<string, AcceptorsReply?> Override = _ => null;
        /// <summary>While set and not completed, every answer waits for it (a slow network).</summary>
        public TaskCompletionSource? Hold;

        /// <summary>
        /// Takes the location from the body's locationId, or for bodiless requests from the text
        /// after "locationId=" in the path; a body with an "on" flag adds or removes "me" before a
        /// 200 snapshot of the current acceptors is returned.
        /// </summary>
        public async Task<AcceptorsReply> Send(HttpMethod method, string path, JsonObject? body, CancellationToken ct)
        {
            Calls.Add((method, path, body));
            if (Hold is { } hold) await hold.Task;
            var loc = body?["locationId"]?.GetValue<string>() ?? path.Split("locationId=")[1];
            if (Override(loc) is { } reply) return reply;
            // Creates an empty set the first time a location is seen, so a plain read also
            // registers it.
            var set = Accepting.TryGetValue(loc, out var s) ? s : Accepting[loc] = [];
            if (body?["on"] is { } on)
            {
                if (on.GetValue<bool>()) set.Add("me"); else set.Remove("me");
            }
            var snapshot = new JsonObject
            {
                ["locationId"] = loc, ["enabled"] = true, ["pulseSec"] = 60,
                ["me"] = new JsonObject { ["on"] = set.Contains("me"), ["reason"] = set.Contains("me") ? null : "manual" },
                ["acceptingNow"] = new JsonArray(set.Select(x => (JsonNode)x).ToArray()),
            };
            return new AcceptorsReply(200, snapshot.ToJsonString());
        }
    }

    /// <summary>
    /// The sleep delegate never completes on its own, so any wait the controller makes through it
    /// lasts until cancellation and tests call PulseOnceAsync themselves.
    /// </summary>
    static (AcceptingOrdersController, FakeServer, List<string>) Make()
    {
        var server = new FakeServer();
        var warnings = new List<string>();
        var c = new AcceptingOrdersController(new OrderAcceptorsHttp(server.Send), () => "device-1",
            sleep: (_, ct) => Task.Delay(Timeout.Infinite, ct), warn: (m, _) => warnings.Add(m));
        return (c, server, warnings);
    }

    [Fact]
    public async Task Switching_on_posts_the_device_and_starts_the_pulse_switching_off_stops_it()
    {
        var (c, server, _) = Make();
        using var _ = c;

        await c.SetAcceptingAsync(["l1"], true);

        // Switching on made exactly one request, a POST to the route root carrying the device id.
        var (method, path, body) = server.Calls.Single();
        Assert.Equal(HttpMethod.Post, method);
        Assert.Equal(OrderAcceptorsHttp.Path, path);
        Assert.Equal("device-1", body!["deviceId"]!.GetValue<string>());
        Assert.True(c.State.IsOnAt("l1"));
        // The location is matched regardless of case: "L1" finds the snapshot stored for "l1".
        Assert.True(c.State.KnowsAccepting("me", "L1"));
        Assert.False(c.State.Busy);
        Assert.True(c.Pulsing);

        await c.PulseOnceAsync();
        Assert.EndsWith("/pulse", server.Calls.Last().Path);

        await c.TurnOffEverywhereAsync();
        Assert.False(c.State.AnyOn);
        Assert.False(c.Pulsing);
    }

    [Fact]
    public async Task Server_denials_become_the_reason_and_other_failures_the_failed_flag()
    {
        var (c, server, warnings) = Make();
        using var _ = c;

        // A 403 with not_assigned and a reason text: the text becomes DeniedReason and the call
        // does not count as failed.
        server.Override = _ => new AcceptorsReply(403, """{"error":"not_assigned","reason":"Not on today's roster"}""");
        await c.SetAcceptingAsync(["l1"], true);
        Assert.Equal("Not on today's roster", c.State.DeniedReason);
        Assert.False(c.State.Failed);

        // A 409 without a reason: the error code itself becomes DeniedReason.
        server.Override = _ => new AcceptorsReply(409, """{"error":"on_break"}""");
        await c.SetAcceptingAsync(["l1"], true);
        Assert.Equal("on_break", c.State.DeniedReason);

        // A 403 with any other code is a plain failure with no reason.
        server.Override = _ => new AcceptorsReply(403, """{"error":"forbidden"}""");
        await c.SetAcceptingAsync(["l1"], true);
        Assert.Null(c.State.DeniedReason);
        Assert.True(c.State.Failed);

        // A 200 with an unparseable body fails too; together with the forbidden reply that makes
        // two warnings, so the two denials logged none.
        server.Override = _ => new AcceptorsReply(200, "not json");
        await c.SetAcceptingAsync(["l1"], true);
        Assert.True(c.State.Failed);
        Assert.Equal(2, warnings.Count);
        Assert.False(c.State.AnyOn);
    }

    [Fact]
    public async Task A_cancelled_wait_behind_another_round_clears_busy_and_a_toggle_spanning_a_clear_writes_nothing()
    {
        var (c, server, _) = Make();
        using var _ = c;
        // Every Send now waits on Hold, so the refresh below keeps its round open.
        server.Hold = new();
        var refresh = c.RefreshAsync(["l1"]); // holds the round while the network is slow

        using var cts = new CancellationTokenSource();
        // This call waits behind the held refresh; cancelling it there must still clear Busy.
        var cancelled = c.SetAcceptingAsync(["l1"], true, cts.Token);
        cts.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
        Assert.False(c.State.Busy);

        // A toggle queued behind the held refresh, then Clear before either answers: once
        // released, neither writes into the cleared state and no pulse starts.
        var toggle = c.SetAcceptingAsync(["l2"], true);
        c.Clear();
        server.Hold.SetResult();
        await Task.WhenAll(refresh, toggle);
        Assert.Empty(c.State.ByLocation);
        Assert.False(c.State.Busy);
        Assert.False(c.Pulsing);
    }

    [Fact]
    public async Task Api_errors_carry_the_status_and_code_and_a_failed_refresh_keeps_the_old_snapshot()
    {
        var (c, server, warnings) = Make();
        using var _ = c;
        var api = new OrderAcceptorsHttp(server.Send);

        // A 500 with a non-JSON body gives status 500 and no code.
        server.Override = _ => new AcceptorsReply(500, "oops");
        var e = await Assert.ThrowsAsync<AcceptorsApiException>(() => api.GetAsync("l1"));
        Assert.Equal((500, null), (e.Status, e.Code));
        // A 200 whose locationId differs from the one requested is rejected with code bad_reply.
        server.Override = _ => new AcceptorsReply(200, """{"locationId":"other"}""");
        e = await Assert.ThrowsAsync<AcceptorsApiException>(() => api.GetAsync("l1"));
        Assert.Equal("bad_reply", e.Code);

        server.Override = _ => null;
        await c.RefreshAsync(["l1", "l2"]);
        Assert.Equal(["l1", "l2"], c.State.ByLocation.Keys.Order());
        // Only l2 fails now: l1 and l3 get fresh snapshots, l2 keeps the one from the previous
        // refresh, and the one failure adds one warning.
        server.Override = loc => loc == "l2" ? new AcceptorsReply(502, "") : null;
        await c.RefreshAsync(["l1", "l2", "l3"]);
        Assert.Equal(["l1", "l2", "l3"], c.State.ByLocation.Keys.Order());
        Assert.Single(warnings);

        c.Clear();
        Assert.Empty(c.State.ByLocation);
    }
}
