// Stand-in for Garvora.Core.Staff: the staff member's own record (/admin/staff/me) and its locations.
using System.Text.Json;

namespace Garvora.Core.Staff;

/// <summary>The parts of the <c>/admin/staff/me</c> answer the apps read.</summary>
public sealed record StaffMeInfo(string? Sub, string? Name, string? Role, bool IsEmployee, IReadOnlyList<string>? Locations);

public static class StaffMe
{
    /// <summary>Reads the answer; null when it isn't a JSON object.</summary>
    public static StaffMeInfo? Parse(string? body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            using var doc = JsonDocument.Parse(body);
            var r = doc.RootElement;
            if (r.ValueKind != JsonValueKind.Object) return null;
            string? Str(string k) => r.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            IReadOnlyList<string>? locations = r.TryGetProperty("locations", out var l) && l.ValueKind == JsonValueKind.Array
                ? l.EnumerateArray().Where(x => x.ValueKind == JsonValueKind.String).Select(x => x.GetString()!.Trim())
                    .Where(x => x.Length > 0).ToList()
                : null;
            return new StaffMeInfo(Str("sub"), Str("name"), Str("role"),
                r.TryGetProperty("isEmployee", out var e) && e.ValueKind == JsonValueKind.True, locations);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

public static class StaffLocations
{
    /// <summary>The locations the staff member may work at; null when the answer names none.</summary>
    public static string[]? Allowed(StaffMeInfo? me) =>
        me?.Locations is { Count: > 0 } l ? l.Distinct(StringComparer.OrdinalIgnoreCase).ToArray() : null;
}

/// <summary>Why the staff member's location list is empty.</summary>
public enum StaffLocationsEmpty { NoLocations, LoadFailed, NoAssigned }

/// <summary>The signed-in staff member.</summary>
public sealed record StaffIdentity(string Sub, string Name, string Role);

/// <summary>Reads the signed-in staff member from the point's staff list.</summary>
public sealed class StaffRepository(Garvora.Core.Signal.IS3Storing storage, Garvora.Auth.Session.SessionManager sessions)
{
    /// <summary>The signed-in staff member; <see cref="InvalidOperationException"/> when nobody is signed in.</summary>
    public async Task<StaffIdentity> IdentityAsync(CancellationToken ct = default)
    {
        var sub = await sessions.CurrentUserSubAsync(ct).ConfigureAwait(false);
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        if (sub is null || owner is null) throw new InvalidOperationException("nobody is signed in");
        var staff = (await Garvora.Auth.LocalPoint.ReadAsync(storage, sessions.Brand.DataBucket,
                Garvora.Auth.LocalPoint.StaffKey(owner), ct).ConfigureAwait(false))
            .Deserialize<List<Garvora.Auth.PointPerson>>(Garvora.Core.Json.GarvoraJson.Options) ?? [];
        var me = staff.FirstOrDefault(p => p.Sub == sub);
        // Someone signed in without a staff record works as a waiter named after the sign-in.
        return me is null ? new StaffIdentity(sub, sub.StartsWith("waiter-", StringComparison.Ordinal) ? sub[7..] : sub, "waiter")
            : new StaffIdentity(me.Sub, me.Name, me.Role);
    }
}

/// <summary>The staff API of the brand's server, signed with the id token.</summary>
public sealed class StaffApi(
    Garvora.Auth.Net.AuthHttpClient http,
    Func<CancellationToken, Task<string>> apiBase,
    Func<CancellationToken, Task<string?>> idToken)
{
    /// <summary>Sends a JSON request to a path of the API; a missing token answers a local 401.</summary>
    public async Task<Garvora.Auth.Net.AuthReply> SendAsync(HttpMethod method, string path,
        System.Text.Json.Nodes.JsonNode? body = null, CancellationToken ct = default)
    {
        var token = await idToken(ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(token)) return new Garvora.Auth.Net.AuthReply(401, """{"error":"not_signed_in"}""");
        var baseUrl = (await apiBase(ct).ConfigureAwait(false)).TrimEnd('/');
        return await http.SendAsync(method, baseUrl + path,
            body is null ? null : System.Text.Encoding.UTF8.GetBytes(body.ToJsonString()),
            body is null ? null : "application/json", token, null, ct).ConfigureAwait(false);
    }
}
