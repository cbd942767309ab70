// Part of the local point (see AuthServices): the shift chat's routes of the in-process server.
// Each channel's messages are one document of the store, users/{owner}/chat/{channel}.json.
using System.Text.Json.Nodes;

namespace Garvora.Auth;

internal static class ChatRoutes
{
    private const int Keep = 500;

    /// <summary>The channel's latest messages: <c>{"messages": [...]}</c>, oldest first.</summary>
    [PointRoute("GET", "/staff/chat/messages")]
    private static async Task<PointReply> List(PointRequest r)
    {
        if (Denied(r, r.Q("channel")) is { } no) return no;
        var doc = await LocalPoint.ReadAsync(r.Store, r.Bucket, Key(r)).ConfigureAwait(false) as JsonArray ?? [];
        return PointReply.Ok(new JsonObject { ["messages"] = doc });
    }

    /// <summary>Adds the caller's message; the same clientMsgId again answers the message kept.</summary>
    [PointRoute("POST", "/staff/chat/messages")]
    private static async Task<PointReply> Post(PointRequest r)
    {
        var channel = (string?)r.Body?["channel"];
        if (Denied(r, channel) is { } no) return no;
        var clientMsgId = (string?)r.Body?["clientMsgId"];
        var text = ((string?)r.Body?["text"])?.Trim();
        if (string.IsNullOrEmpty(clientMsgId) || string.IsNullOrEmpty(text)) return PointReply.Error(400, "bad_message");
        var key = $"users/{r.Caller.Owner}/chat/{Uri.EscapeDataString(channel!)}.json";
        var doc = await LocalPoint.ReadAsync(r.Store, r.Bucket, key).ConfigureAwait(false) as JsonArray ?? [];
        if (doc.OfType<JsonObject>().FirstOrDefault(m => (string?)m["clientMsgId"] == clientMsgId) is { } kept)
            return PointReply.Ok(kept.DeepClone());
        var msg = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString("N"), ["clientMsgId"] = clientMsgId, ["text"] = text,
            ["ts"] = DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", System.Globalization.CultureInfo.InvariantCulture),
            ["authorSub"] = r.Caller.Sub, ["authorName"] = r.Caller.Name, ["authorRole"] = r.Caller.Role,
        };
        doc.Add(msg.DeepClone());
        while (doc.Count > Keep) doc.RemoveAt(0);
        await r.Store.UploadTextAsync(r.Bucket, key, doc.ToJsonString()).ConfigureAwait(false);
        return PointReply.Ok(msg);
    }

    private static string Key(PointRequest r) => $"users/{r.Caller.Owner}/chat/{Uri.EscapeDataString(r.Q("channel")!)}.json";

    /// <summary>A channel is named; a direct channel ("dm:{sub}:{sub}") is only its two members'.</summary>
    private static PointReply? Denied(PointRequest r, string? channel) =>
        string.IsNullOrWhiteSpace(channel) ? PointReply.Error(400, "no_channel")
        : channel.StartsWith("dm:", StringComparison.Ordinal) && !channel.Split(':').Skip(1).Contains(r.Caller.Sub)
            ? PointReply.Error(403, "not_a_member") : null;
}
