// Stand-in for Garvora.Core.Signal's command transport: how a journaled command goes out and what
// comes back. Working replacement: the sync engine (stubs/Sync/Journal.cs) hands each command to
// the transport of its route; the transports apply it to the local point's store.
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Sync;

namespace Garvora.Core.Signal;

/// <summary>Delivers commands of some routes.</summary>
public interface ICommandTransport
{
    Task<SendResult> SendAsync(OutgoingCommand command, CancellationToken ct);

    /// <summary>Looks for the answer to a command whose send was cut off before its result was kept.</summary>
    Task<ReceiptRead> ReadReceiptAsync(OutgoingCommand command, CancellationToken ct);
}

/// <summary>A command on its way: the journal's record, its envelope and the ids resolved so far.</summary>
public sealed record OutgoingCommand(CommandRecord Record, string EnvelopeJson, IReadOnlyDictionary<string, string> ResolvedIds)
{
    public string PayloadJson => Record.PayloadJson;
}

/// <summary>What a send came to.</summary>
public abstract record SendResult
{
    /// <summary>The server answered; the command is settled one way or the other.</summary>
    public sealed record Answered(ServerOutcome Outcome) : SendResult;

    /// <summary>The command can never be sent as it is: it is set aside.</summary>
    public sealed record Unreadable(string Reason) : SendResult;

    /// <summary>It did not get through (storage or network down): it is tried again later.</summary>
    public sealed record NotDelivered(string Reason) : SendResult;
}

/// <summary>The server's answer to a command.</summary>
public abstract record ServerOutcome
{
    /// <param name="Result">What the server made of it, if it says.</param>
    /// <param name="ResolvedIds">Ids the server gave for the client's temporary ones.</param>
    /// <param name="Receipt">"applied", "duplicate" (the operation was applied before) or "no_receipt".</param>
    /// <param name="AppliedAt">The server's time of applying, ISO.</param>
    public sealed record Applied(JsonObject? Result, IReadOnlyDictionary<string, string>? ResolvedIds, string Receipt, string? AppliedAt)
        : ServerOutcome;

    /// <summary>The server refused the command (an error code such as "not_found" or "conflict").</summary>
    public sealed record Rejected(string Error) : ServerOutcome;
}

/// <summary>The result of looking for a command's receipt.</summary>
public abstract record ReceiptRead
{
    public static ReceiptRead NotFoundValue { get; } = new NotFound();

    public sealed record Found(ServerOutcome Outcome) : ReceiptRead;

    public sealed record NotFound : ReceiptRead;
}

/// <summary>Puts the server's ids in place of the temporary ids a payload still names.</summary>
public static class IdSubstitution
{
    public static string Apply(string payloadJson, IReadOnlyDictionary<string, string> resolvedIds)
    {
        if (resolvedIds.Count == 0) return payloadJson;
        return JsonNode.Parse(payloadJson) is { } node ? Replace(node, resolvedIds)!.ToJsonString() : payloadJson;
    }

    private static JsonNode? Replace(JsonNode? node, IReadOnlyDictionary<string, string> ids) => node switch
    {
        JsonObject o => new JsonObject(o.Select(kv => KeyValuePair.Create(kv.Key, Replace(kv.Value, ids)))),
        JsonArray a => new JsonArray(a.Select(n => Replace(n, ids)).ToArray()),
        JsonValue v when v.GetValueKind() == JsonValueKind.String && ids.TryGetValue(v.GetValue<string>(), out var real)
            => JsonValue.Create(real),
        _ => node?.DeepClone(),
    };
}

public static class JsonText
{
    public static bool IsObject(string text)
    {
        try { return JsonNode.Parse(text) is JsonObject; }
        catch (JsonException) { return false; }
    }

    /// <summary>The text as a JSON string literal.</summary>
    public static string Quote(string text) => JsonSerializer.Serialize(text);
}

/// <summary>A command whose input can't make a valid request.</summary>
public sealed class CommandInputException(string message) : Exception(message);

/// <summary>Where signal files go in the orders bucket.</summary>
public static class SignalFile
{
    /// <summary>The key of the signal for a target document and an action: <c>signals/{action}/{target}</c>.</summary>
    public static string SignalPath(string target, string action) => $"signals/{action}/{target}";
}
