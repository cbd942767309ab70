// Stand-in for Garvora.Mail.UI.Core: the mail push model. Plain stand-in for the maker's mail: a
// mail push is recognised by its data ("type": "mail", "box", "msg", "from", "subject").
namespace Garvora.Mail.UI.Core;

/// <summary>Where a tapped mail notification leads: a mailbox and, when known, a message.</summary>
public sealed record MailPushTarget(string Box, string? Message);

public sealed record MailPushEvent(string Box, string? Message, string? From, string? Subject);

/// <summary>The toast a mail section wants shown for a push.</summary>
public sealed record MailToast(string? Title, string? Body, string CollapseKey, IReadOnlyDictionary<string, string> LaunchData);

public static class MailPushModel
{
    private const string Type = "mail";

    public static MailPushEvent? Parse(IReadOnlyDictionary<string, string> data) =>
        TargetOf(data) is { } t ? new(t.Box, t.Message, Value(data, "from"), Value(data, "subject")) : null;

    public static MailPushTarget? TargetOf(IReadOnlyDictionary<string, string> data) =>
        data.GetValueOrDefault("type") == Type && Value(data, "box") is { } box ? new(box, Value(data, "msg")) : null;

    /// <summary>What a tap on the mail's notification carries back: enough to find its target.</summary>
    public static IReadOnlyDictionary<string, string> LaunchData(MailPushEvent mail)
    {
        var data = new Dictionary<string, string> { ["type"] = Type, ["box"] = mail.Box };
        if (mail.Message is { } msg) data["msg"] = msg;
        return data;
    }

    /// <summary>One notification per message (or per mailbox when no message is named).</summary>
    public static string CollapseKey(MailPushEvent mail) => "mail:" + mail.Box + (mail.Message is null ? "" : ":" + mail.Message);

    private static string? Value(IReadOnlyDictionary<string, string> data, string key) =>
        data.GetValueOrDefault(key) is { } v && !string.IsNullOrWhiteSpace(v) ? v.Trim() : null;
}
