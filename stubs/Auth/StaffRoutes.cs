// Part of the local point (see AuthServices): the staff routes of the in-process server, answered
// from the point's store: who am I (/admin/staff/me) and who accepts online orders where
// (/admin/staff/order-acceptors, its /pulse).
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Core.Json;
using Garvora.Core.Models;
using Garvora.Orders.Logic;

namespace Garvora.Auth;

internal static class StaffRoutes
{
    /// <summary>How often an accepting device must pulse, and how long it stays on without one.</summary>
    private const int PulseSec = 300;
    private static readonly long NoPulseMs = (long)TimeSpan.FromMinutes(20).TotalMilliseconds;

    [PointRoute("GET", "/admin/staff/me")]
    private static PointReply Me(PointRequest r)
    {
        var c = r.Caller;
        var person = LocalPoint.Staff(r.Store, r.Bucket, c.Owner).FirstOrDefault(p => p.Sub == c.Sub);
        return PointReply.Ok(new JsonObject
        {
            ["sub"] = c.Sub,
            ["name"] = c.Name,
            ["email"] = c.Email,
            ["role"] = c.Role,
            ["roleId"] = person?.RoleId,
            ["isEmployee"] = c.Role != "owner",
            ["locations"] = new JsonArray((person?.Locations ?? []).Select(l => (JsonNode)l).ToArray()),
        });
    }

    [PointRoute("GET", "/admin/staff/order-acceptors")]
    private static Task<PointReply> Get(PointRequest r) => AcceptorsAsync(r, r.Q("locationId"), null, null);

    [PointRoute("POST", "/admin/staff/order-acceptors")]
    private static Task<PointReply> Set(PointRequest r) =>
        AcceptorsAsync(r, (string?)r.Body?["locationId"], (bool?)r.Body?["on"] ?? false, (string?)r.Body?["deviceId"]);

    [PointRoute("POST", "/admin/staff/order-acceptors/pulse")]
    private static Task<PointReply> Pulse(PointRequest r) =>
        AcceptorsAsync(r, (string?)r.Body?["locationId"], null, (string?)r.Body?["deviceId"], pulse: true);

    /// <summary>Reads, changes and answers one location's acceptors document.</summary>
    private static async Task<PointReply> AcceptorsAsync(PointRequest r, string? locationId, bool? on, string? deviceId,
        bool pulse = false)
    {
        var owner = r.Caller.Owner;
        var locations = await LocationsAsync(r).ConfigureAwait(false);
        var location = locations.FirstOrDefault(l => string.Equals(l.Id, locationId?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (location is null) return PointReply.Error(404, "unknown_location");
        var settings = OrderAcceptanceInputs.SettingsFor(locations, location.Id);
        var key = $"users/{owner}/locations/{location.Id}/order-acceptors.json";
        var doc = (await LocalPoint.ReadAsync(r.Store, r.Bucket, key).ConfigureAwait(false)) as JsonObject ?? [];
        var accepting = doc["accepting"] as JsonObject ?? [];
        var off = doc["off"] as JsonObject ?? [];
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var me = r.Caller.Sub;

        foreach (var (sub, entry) in accepting.ToList())
        {
            if (now - ((long?)entry?["at"] ?? 0) <= NoPulseMs && settings.WaiterApp.Enabled) continue;
            accepting.Remove(sub);
            off[sub] = settings.WaiterApp.Enabled ? "no_pulse" : "waiter_app_off";
        }

        if (on == true)
        {
            var staff = await AcceptanceStaffAsync(r).ConfigureAwait(false);
            var (assigned, reason) = OrderAcceptanceRule.Assigned(settings, staff, location.Id);
            if (!assigned) return PointReply.Error(403, "not_assigned", reason);
            if (await OnBreakAsync(r).ConfigureAwait(false)) return PointReply.Error(409, "on_break");
            if (settings.WaiterApp.Enabled)
            {
                accepting[me] = new JsonObject { ["deviceId"] = deviceId, ["at"] = now };
                off.Remove(me);
            }
            else off[me] = "waiter_app_off";
        }
        else if (on == false)
        {
            accepting.Remove(me);
            off[me] = "manual";
        }
        else if (pulse && accepting[me] is JsonObject mine)
        {
            mine["at"] = now;
        }

        doc["accepting"] = accepting;
        doc["off"] = off;
        await r.Store.UploadTextAsync(r.Bucket, key, doc.ToJsonString()).ConfigureAwait(false);

        bool meOn = accepting.ContainsKey(me);
        return PointReply.Ok(new JsonObject
        {
            ["locationId"] = location.Id,
            ["enabled"] = settings.WaiterApp.Enabled,
            ["pulseSec"] = PulseSec,
            ["me"] = new JsonObject { ["on"] = meOn, ["reason"] = meOn ? null : (string?)off[me] ?? "off" },
            ["acceptingNow"] = new JsonArray(accepting.Select(kv => (JsonNode)kv.Key).ToArray()),
        });
    }

    private static async Task<IReadOnlyList<LocationInfo>> LocationsAsync(PointRequest r) =>
        (await LocalPoint.ReadAsync(r.Store, r.Bucket, $"users/{r.Caller.Owner}/locations.json").ConfigureAwait(false))
            .Deserialize<List<LocationInfo>>(GarvoraJson.Options) ?? [];

    private static Task<AcceptanceStaff> AcceptanceStaffAsync(PointRequest r)
    {
        var c = r.Caller;
        var person = LocalPoint.Staff(r.Store, r.Bucket, c.Owner).FirstOrDefault(p => p.Sub == c.Sub);
        return Task.FromResult(new AcceptanceStaff
        {
            Sub = c.Sub,
            Name = c.Name,
            Owner = c.Role == "owner",
            HasOrders = c.Role is not ("courier" or "accountant" or "stockman"),
            Locations = person?.Locations.ToArray() ?? [],
        });
    }

    /// <summary>Whether the caller's shift (<c>users/{owner}/staff/shifts/{sub}.json</c>) is on a break.</summary>
    private static async Task<bool> OnBreakAsync(PointRequest r) =>
        (string?)(await LocalPoint.ReadAsync(r.Store, r.Bucket, ShiftKey(r.Caller.Owner, r.Caller.Sub)).ConfigureAwait(false))?["status"]
            == "on_break";

    /// <summary>The document of a staff member's current shift.</summary>
    public static string ShiftKey(string owner, string sub) => $"users/{owner}/staff/shifts/{sub}.json";
}
