/*
 * Holds an immutable per-location view of who is accepting orders manually, plus flags and a
 * denial reason, and produces every update as a new record. Snapshots are keyed by location id and
 * looked up ignoring case. WithFrame applies a parsed live AcceptorsFrame onto an existing
 * snapshot through WithSnapshot, which also clears a waiter_app_off denial once the location is
 * enabled again. AcceptorsFrame.Parse turns a JSON payload into such a frame.
 */
using System.Text.Json.Nodes;
using Garvora.Orders.Logic;

namespace WeldeFen.Incoming;

/// <summary>Кто здесь и сейчас принимает вручную. Каждый замер — отдельный по месту, и решение каждого
/// заказа смотрит только на свой.</summary>
public sealed record AcceptingState(
    IReadOnlyDictionary<string, AcceptorsSnapshot> ByLocation,
    bool Busy = false,
    bool Failed = false,
    string DeniedReason = null)
{
    public static readonly AcceptingState Empty = new(
        new Dictionary<string, AcceptorsSnapshot>(),
        Busy: false, Failed: false, DeniedReason: null);

    /// <summary>
    /// A missing location yields null, which IsOnAt and KnowsAccepting read as off and not
    /// accepting. Unlike KeyOf, this lookup does not trim the id.
    /// </summary>
    private AcceptorsSnapshot At(string locationId) => ByLocation
        .FirstOrDefault(kv => string.Equals(kv.Key, locationId, StringComparison.OrdinalIgnoreCase)).Value;

    public bool IsOnAt(string locationId) => At(locationId)?.MeOn == true;

    public bool AnyOn => ByLocation.Values.Any(s => s.MeOn);

    /// <summary>Причина отказа, а если её нет — первая причина выключенности, кроме ручной («manual»/«off»).</summary>
    public string? OffReason => DeniedReason ?? ByLocation.Values
        .Select(s => !s.MeOn && s.MeReason is not ("manual" or "off") ? s.MeReason : null)
        .FirstOrDefault(r => r is not null);

    /// <summary>Коллега, который по последнему замеру места сейчас принимает заказы; иначе <c>null</c>.</summary>
    public AcceptanceStaff Colleague(string sub, string locationId, bool onBreak = false)
        => KnowsAccepting(sub, locationId)
            ? new AcceptanceStaff { Sub = sub.Trim(), App = "waiter", Owner = true, HasOrders = true, OnBreak = onBreak,
                AcceptingNow = true }
            : null;

    /// <summary>
    /// Membership uses the set's own comparer, and sets from Parse compare exactly, so only spaces
    /// around the sub are forgiven.
    /// </summary>
    public bool KnowsAccepting(string sub, string locationId)
        => At(locationId)?.AcceptingNow.Contains(sub.Trim()) == true;

    /// <summary>Не <c>TryGetValue</c>: тот сравнивает по <c>Ordinal</c> и ключ в другом регистре не находит.</summary>
    public string KeyOf(string locationId) => ByLocation.Keys
        .FirstOrDefault(k => string.Equals(k, locationId.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Keeps only snapshots for the given ids, ignoring case; the flags and the denial carry over.
    /// </summary>
    public AcceptingState Only(IReadOnlyList<string> locationIds)
        => this with { ByLocation = ByLocation
            .Where(kv => locationIds.Contains(kv.Key, StringComparer.OrdinalIgnoreCase))
            .ToDictionary(kv => kv.Key, kv => kv.Value) };

    public AcceptingState WithSnapshot(string key, AcceptorsSnapshot snap)
    {
        // The waiter_app_off denial is dropped once the new snapshot is enabled; any other denial
        // stays.
        string denied = snap.Enabled && DeniedReason == "waiter_app_off" ? null : DeniedReason;
        // The lookup is exact, so the key should be the stored spelling from KeyOf. An equal
        // snapshot with an unchanged denial returns this same instance.
        if (ByLocation.TryGetValue(key, out var prev) && prev.SameAs(snap) && denied == DeniedReason)
            return this;
        // The dictionary is copied, so earlier states keep their own snapshots.
        return this with
        {
            ByLocation = new Dictionary<string, AcceptorsSnapshot>(ByLocation) { [key] = snap },
            DeniedReason = denied,
        };
    }

    public AcceptingState WithFrame(AcceptorsFrame f)
    {
        string key = KeyOf(f.LocationId);
        // Frames for locations without a snapshot are ignored.
        if (key is null) return this;
        var prev = ByLocation[key];
        bool disabled = !f.Enabled;
        // For a disabled frame when MeOn was true, MeOn becomes false and MeReason becomes
        // waiter_app_off. If MeOn was already false, its reason is kept.
        return WithSnapshot(key, prev with
        {
            Enabled = f.Enabled,
            AcceptingNow = f.AcceptingNow,
            MeOn = prev.MeOn && !disabled,
            MeReason = disabled && prev.MeOn ? "waiter_app_off" : prev.MeReason,
        });
    }
}

public sealed record AcceptorsFrame(
    string LocationId,
    bool Enabled,
    IReadOnlySet<string> AcceptingNow)
{
    public const string Type = "order-acceptors:update";

    public static AcceptorsFrame Parse(JsonNode? data)
    {
        // The frame is rejected as null when there is no object, no non-blank locationId string or
        // no acceptingNow array.
        if (data is not JsonObject o || Str(o["locationId"]) is not { } id
            || o["acceptingNow"] is not JsonArray ids)
            return null;
        // enabled counts only as a JSON true; a missing or non-boolean value reads as disabled.
        // Non-string or blank ids are dropped, and the rest are trimmed into an exact-match set.
        return new AcceptorsFrame(id,
            o["enabled"] is JsonValue v && v.TryGetValue<bool>(out bool on) && on,
            ids.Select(Str).OfType<string>().ToHashSet(StringComparer.Ordinal));
    }

    /// <summary>
    /// Returns the trimmed string, or null for non-string values and blank text.
    /// </summary>
    private static string Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out string s)
        ? s.Trim() is { Length: > 0 } t ? t : null : null;
}
