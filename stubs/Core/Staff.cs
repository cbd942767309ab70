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
