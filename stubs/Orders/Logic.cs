// Stand-in for Garvora.Orders.Logic: the pure order rules the screens and sessions rely on.
using System.Globalization;
using Garvora.Core.Models;

namespace Garvora.Orders.Logic;

/// <summary>The staff member the acceptance rules judge for.</summary>
public sealed class AcceptanceStaff
{
    public string Sub { get; set; } = "";
    public string? Name { get; set; }
    public string App { get; set; } = "waiter";
    public bool Owner { get; set; }
    public string? PositionId { get; set; }
    /// <summary>Locations the staff member works at; empty means every location.</summary>
    public string[] Locations { get; set; } = [];
    public bool HasOrders { get; set; }
    public bool CanCancel { get; set; }
    public bool OnBreak { get; set; }
    public bool AcceptingNow { get; set; }
}

/// <summary>Who accepted an order.</summary>
public sealed record AcceptedBy(string Sub, string? Name, string App);

/// <summary>What the acceptance rules say about one order for this staff member.</summary>
public sealed record AcceptanceVerdict(
    bool Applies,
    bool Sees,
    bool CanAccept,
    bool CanReject,
    bool Rings,
    string Channel,
    string? Reason = null,
    string? RingAt = null);

/// <summary>The acceptance settings of one location.</summary>
public sealed record AcceptanceSettings(string LocationId, WaiterAppSettings WaiterApp, string Mode, bool OrdersBeforeAcceptance);

public static class OrderAcceptanceInputs
{
    /// <summary>The settings of a location; an unknown location has the waiter app off.</summary>
    public static AcceptanceSettings SettingsFor(IReadOnlyList<LocationInfo> locations, string locationId)
    {
        var l = locations.FirstOrDefault(x => string.Equals(x.Id, locationId, StringComparison.OrdinalIgnoreCase));
        return new AcceptanceSettings(locationId,
            l?.WaiterApp ?? new WaiterAppSettings(false),
            string.IsNullOrWhiteSpace(l?.GuestOrderAcceptance) ? "waiter" : l!.GuestOrderAcceptance!.Trim().ToLowerInvariant(),
            l?.GuestOrdersBeforeAcceptance ?? false);
    }
}

public static class OrderAcceptanceRule
{
    /// <summary>
    /// Whether the staff member takes the location's orders: the owner always; otherwise one with
    /// orders access, working at the location, and on the waiter app's staff list when it has one.
    /// </summary>
    public static (bool assigned, string? reason) Assigned(AcceptanceSettings settings, AcceptanceStaff me, string locationId)
    {
        if (me.Owner) return (true, null);
        if (!me.HasOrders) return (false, "no_orders_access");
        if (me.Locations.Length > 0 && !me.Locations.Contains(locationId, StringComparer.OrdinalIgnoreCase))
            return (false, "out_of_scope");
        if (settings.WaiterApp.Staff is { Count: > 0 } staff && !staff.Contains(me.Sub, StringComparer.Ordinal))
            return (false, "not_assigned");
        return (true, null);
    }

    /// <summary>An ISO time with an offset; null for a blank value or one without an offset.</summary>
    public static DateTimeOffset? ParseTime(string? iso)
    {
        if (string.IsNullOrWhiteSpace(iso)) return null;
        var s = iso.Trim();
        bool hasOffset = s.EndsWith('Z') || s.EndsWith('z')
            || (s.Length > 6 && (s[^6] == '+' || s[^6] == '-') && s[^3] == ':');
        return hasOffset && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : null;
    }
}
