// Stand-in for Garvora.Voice: the voice assistant's contract with an app (commands, outcomes, the
// context an app reports), its key bindings and its card labels. The parsing of speech into
// commands is the assistant server's, which is not here: no command ever arrives (see
// VoiceSession). The bindings, labels and order targets below are working logic.
using Garvora.Core.Models;
using Garvora.UI.Localization;

namespace Garvora.Voice;

internal static class VoiceStrings
{
    public static readonly GarvoraStringTable Table = new(typeof(VoiceStrings).Assembly, "Garvora.Voice.Strings", "voice");
}

/// <summary>One parsed utterance: an assistant action, or an app intent with its target and values.</summary>
public sealed record VoiceCommand
{
    public string Action { get; init; } = "";
    public string? Intent { get; init; }
    public string? Target { get; init; }
    public string? Value { get; init; }
    public string? ItemId { get; init; }
    public string? ItemName { get; init; }
    public string? OrderNumber { get; init; }
    public int? Quantity { get; init; }
}

public abstract record VoiceOutcome
{
    private VoiceOutcome() { }

    /// <summary>The command is not one this screen or app handles.</summary>
    public static VoiceOutcome NotSupportedHere { get; } = new NotHere();

    public sealed record Ok(string Text) : VoiceOutcome;

    public sealed record Failed(string Text) : VoiceOutcome;

    public sealed record Navigated(string? Route) : VoiceOutcome;

    /// <summary>A question back to the speaker, with the items to choose from when it is a choice.</summary>
    public sealed record Clarify(string Question, IReadOnlyList<CandidateItem>? Candidates, string? Slot) : VoiceOutcome;

    private sealed record NotHere : VoiceOutcome;
}

public sealed record CandidateItem
{
    public string ItemId { get; init; } = "";
    public string ItemName { get; init; } = "";
}

public interface IVoiceActionHandler
{
    Task<VoiceOutcome> HandleAsync(VoiceCommand command, CancellationToken ct = default);
}

/// <summary>What the app has in front, as the assistant server would be told with each utterance.</summary>
public interface IVoiceContextProvider
{
    string Locale();
    IReadOnlyList<CategoryCompact> MenuData();
    IReadOnlyList<LocationCompact> Locations();
    string CurrentPage();
    string AppContext();
    string? LocationId();
    VoiceOpenEntity? OpenEntity();
    IReadOnlyList<WindowContextEntry>? Windows();
    bool AnswerLinks();
    string? BrandAdminWebBase();
    ClientCapabilities ClientCaps();
}

/// <summary>A menu category in the compact form sent to the server (which is not here).</summary>
public sealed record CategoryCompact;

/// <summary>A location in the compact form sent to the server (which is not here).</summary>
public sealed record LocationCompact;

public sealed record VoiceOpenEntity
{
    public string Kind { get; init; } = "";
    public string Id { get; init; } = "";
}

public sealed record WindowContextEntry
{
    public string Key { get; init; } = "";
    public string Id { get; init; } = "";
}

/// <summary>Which client speaks: its surface and device.</summary>
public sealed record ClientCapabilities(string Surface, string Device);

public static class AssistantClientCaps
{
    public static ClientCapabilities WindowsWaiter() => new("waiter", "windows");
}

public static class AssistantCardLabels
{
    public sealed record Labels(string AskQuantity, string ChooseItem);

    public static Labels ForLocale(string locale) =>
        new(VoiceStrings.Table.Get("AskQuantity", locale), VoiceStrings.Table.Get("ChooseItem", locale));
}

public static class VoiceOrderTargets
{
    /// <summary>
    /// The order a spoken target names: "current" (or nothing) is the open order, "order:N" the
    /// order numbered N and "table:X" the order at table code or name X. A live order is preferred
    /// over a closed one of the same number or table.
    /// </summary>
    public static OrderSummary? Resolve(string? target, IReadOnlyList<OrderSummary> orders, OrderSummary? open,
        IEnumerable<string> closed)
    {
        var t = target?.Trim() ?? "";
        if (t.Length == 0 || t.Equals("current", StringComparison.OrdinalIgnoreCase)) return open;
        var colon = t.IndexOf(':');
        if (colon < 0) return null;
        var (kind, value) = (t[..colon].ToLowerInvariant(), t[(colon + 1)..].Trim());
        Func<OrderSummary, bool>? match = kind switch
        {
            "order" => o => o.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture) == value.TrimStart('#'),
            "table" => o => string.Equals(o.QrCode, value, StringComparison.OrdinalIgnoreCase)
                || string.Equals(o.QrCodeName, value, StringComparison.OrdinalIgnoreCase),
            _ => null,
        };
        if (match is null) return null;
        var done = closed.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var found = orders.Where(match).ToList();
        return found.FirstOrDefault(o => !done.Contains(o.Status)) ?? found.FirstOrDefault();
    }
}

public enum VoiceKeyAction { PushToTalk, Confirm, Cancel, Repeat, Next, HostRepeat, HostNext }

/// <summary>Key bindings: a key combination (as <c>VoiceHotkeys.Format</c> writes it) to its action,
/// one key per action; stored as "combination=Action" strings.</summary>
public static class VoiceKeyBindings
{
    public static IReadOnlyDictionary<string, VoiceKeyAction> Defaults { get; } =
        new System.Collections.ObjectModel.ReadOnlyDictionary<string, VoiceKeyAction>(
            new Dictionary<string, VoiceKeyAction>(StringComparer.OrdinalIgnoreCase)
            {
                ["F9"] = VoiceKeyAction.PushToTalk,
                ["F7"] = VoiceKeyAction.Repeat,
                ["F8"] = VoiceKeyAction.Next,
            });

    /// <summary>Binds the key to the action, taking it from any other action and the action from any other key.</summary>
    public static IReadOnlyDictionary<string, VoiceKeyAction> Bind(IReadOnlyDictionary<string, VoiceKeyAction> bindings,
        string key, VoiceKeyAction action)
    {
        var result = Without(bindings, action);
        result[key] = action;
        return result;
    }

    public static IReadOnlyDictionary<string, VoiceKeyAction> Clear(IReadOnlyDictionary<string, VoiceKeyAction> bindings,
        VoiceKeyAction action) => Without(bindings, action);

    public static string? KeyFor(IReadOnlyDictionary<string, VoiceKeyAction> bindings, VoiceKeyAction action) =>
        bindings.FirstOrDefault(kv => kv.Value == action).Key;

    /// <summary>Reads stored entries; malformed ones and unknown actions are skipped.</summary>
    public static IReadOnlyDictionary<string, VoiceKeyAction> Parse(IEnumerable<string> entries)
    {
        IReadOnlyDictionary<string, VoiceKeyAction> result = new Dictionary<string, VoiceKeyAction>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in entries)
            if (entry.LastIndexOf('=') is var eq and > 0
                && Enum.TryParse<VoiceKeyAction>(entry[(eq + 1)..].Trim(), true, out var action) && Enum.IsDefined(action))
                result = Bind(result, entry[..eq].Trim(), action);
        return result;
    }

    public static IReadOnlyList<string> Serialize(IReadOnlyDictionary<string, VoiceKeyAction> bindings) =>
        bindings.Select(kv => kv.Key + "=" + kv.Value).ToList();

    private static Dictionary<string, VoiceKeyAction> Without(IReadOnlyDictionary<string, VoiceKeyAction> bindings,
        VoiceKeyAction action) =>
        new(bindings.Where(kv => kv.Value != action), StringComparer.OrdinalIgnoreCase);
}
