/*
 * Turns a server JSON reply into an immutable record of order acceptance at one location and
 * compares two such records by value. Parse returns null for blank input, malformed JSON, a
 * non-object root or a reply for another location. Missing or wrongly typed fields fall back to
 * false, an empty set or the default pulse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace WeldeFen.Incoming
{
    /// <summary>
    /// Состояние приёма заказов для одной точки: включён ли приём, принимаю ли я
    /// и кто принимает прямо сейчас.
    /// </summary>
    public sealed record AcceptorsSnapshot(
        string LocationId,
        bool Enabled,
        bool MeOn,
        string? MeReason,
        IReadOnlySet<string> AcceptingNow,
        int PulseSec)
    {
        public const int DefaultPulseSec = 300;

        /// <summary>
        /// Record equality compares AcceptingNow by reference, so the other's set is copied in
        /// first and the set contents are compared separately.
        /// </summary>
        public bool SameAs(AcceptorsSnapshot o) => this with { AcceptingNow = o.AcceptingNow } == o
            && AcceptingNow.SetEquals(o.AcceptingNow);

        /// <summary>
        /// Ответ сервера о принимающих для точки. <c>null</c> — пустой ответ,
        /// ответ не про эту точку или не JSON-объект.
        /// </summary>
        public static AcceptorsSnapshot? Parse(string? raw, string locationId)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            try
            {
                using var doc = JsonDocument.Parse(raw);
                if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
                var o = doc.RootElement;

                var served = Str(o, "locationId");
                // The requested id is trimmed and compared ignoring case, but the snapshot keeps
                // the server's spelling.
                if (served == null || !string.Equals(served, locationId.Trim(), StringComparison.OrdinalIgnoreCase)) return null;

                var me = o.TryGetProperty("me", out var meEl) && meEl.ValueKind == JsonValueKind.Object ? meEl : (JsonElement?)null;
                // Only a JSON true counts; a string "true" or 1 gives false.
                var meOn = me is { } mo && mo.TryGetProperty("on", out var ons) && ons.ValueKind == JsonValueKind.True;

                // Non-strings and blank entries are dropped, and duplicates collapse under
                // case-sensitive comparison.
                var acceptingNow = o.TryGetProperty("acceptingNow", out var an) && an.ValueKind == JsonValueKind.Array
                    ? an.EnumerateArray()
                        .Where(x => x.ValueKind == JsonValueKind.String)
                        .Select(x => x.GetString()!.Trim())
                        .Where(x => x.Length > 0)
                        .ToHashSet(StringComparer.Ordinal)
                    : new HashSet<string>(StringComparer.Ordinal);

                // Non-integers and values outside 30..3600, such as 10, 4000 or 60.5, fall back to
                // 300.
                var pulse = o.TryGetProperty("pulseSec", out var p) && p.ValueKind == JsonValueKind.Number && p.TryGetInt32(out var n) && n is >= 30 and <= 3600 ? n : DefaultPulseSec;

                // A reason is kept only while "me" is off.
                return new AcceptorsSnapshot(
                    served,
                    o.TryGetProperty("enabled", out var en) && en.ValueKind == JsonValueKind.True,
                    meOn,
                    !meOn && me is { } meR ? Str(meR, "reason") : null,
                    acceptingNow,
                    pulse);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the trimmed string, or null if it is absent, not a string or blank.
        /// </summary>
        static string? Str(JsonElement o, string key) =>
            o.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String && v.GetString()?.Trim() is { Length: > 0 } s ? s : null;
    }
}
