// Stand-in for Garvora.Core.Session: the session-level pieces between the sync journal, the
// point network and the apps: awaiting a journaled command, the frames the point network carries
// (chat, PII shares, stop-list patches) and the bridge fallback of the orders feed.
// Working replacement (the point network itself, LanRuntime, is a plain stand-in).
using System.Text.Json.Nodes;
using Garvora.Core.Net;
using Garvora.Sync;

namespace Garvora.Core.Session;

public static class CommandAwait
{
    /// <summary>How long a caller waits for a command to settle before it is reported queued.</summary>
    public static readonly TimeSpan Patience = TimeSpan.FromSeconds(8);

    /// <summary>The command's record once settled, or as it stands when patience runs out; null if unknown.</summary>
    public static async Task<CommandRecord?> AwaitOutcomeAsync(SyncEngine engine, string operationId, CancellationToken ct = default)
    {
        var changed = new SemaphoreSlim(0);
        void OnChanged() => changed.Release();
        engine.Journal.Changed += OnChanged;
        try
        {
            var deadline = DateTimeOffset.UtcNow + Patience;
            while (true)
            {
                var rec = (await engine.Journal.SnapshotAsync().ConfigureAwait(false)).FirstOrDefault(r => r.OperationId == operationId);
                var left = deadline - DateTimeOffset.UtcNow;
                if (rec is null || rec.IsSettled || left <= TimeSpan.Zero) return rec;
                await changed.WaitAsync(left, ct).ConfigureAwait(false);
            }
        }
        finally { engine.Journal.Changed -= OnChanged; }
    }
}

public static class JournaledSignals
{
    /// <summary>
    /// The caller's view of a journaled command: applied, queued (not settled yet: it carries its
    /// operation id and no error) or failed (no operation id, the error).
    /// </summary>
    public static SignalResult Result(CommandRecord? outcome) => outcome switch
    {
        null => new SignalResult(false, "failed", null, "unknown_operation"),
        { State: CommandState.Success or CommandState.Deduped, Error: null } r => new SignalResult(true, "applied", r.OperationId, null, r.OperationId),
        { State: CommandState.Failed or CommandState.Quarantined or CommandState.Deduped } r => new SignalResult(false, "failed", null, r.Error ?? "failed", r.OperationId),
        var r => new SignalResult(false, "queued", r.OperationId, null, r.OperationId),
    };
}

/// <summary>A shift-chat message carried over the point network.</summary>
public sealed record ChatMsg(string Loc, string Channel, string ClientMsgId, string Text, string AuthorSub,
    string AuthorName, string AuthorRole, string Ts, string FromOrigin, long Seq);

/// <summary>Guest data one station shares with the others (only among stations with the right).</summary>
public sealed record PiiShare(string Kind, string EntityId, JsonObject Data, string FromOrigin);

/// <summary>A stop-list change of a location's menu, stamped by its sender.</summary>
public sealed record StoplistPatch(string Loc, long Stamp, IReadOnlyList<StoplistItem> Items);

/// <param name="Until">ISO time the stop ends by itself; null: until lifted.</param>
public sealed record StoplistItem(string ItemId, bool Stopped, string? Until);

/// <summary>The point network's copy of a feed, as a bridge serves it.</summary>
/// <param name="Included">The orders whose pending commands the bridge has already folded in.</param>
public sealed record LanFeed(string Text, long AtMs, IReadOnlySet<string> Included);

/// <summary>Where the last feed text came from.</summary>
public sealed record LanFeedSource(bool Bridge, IReadOnlySet<string>? Included);

/// <summary>
/// The orders feed with the point network's bridge as its fallback: the cloud is asked first; when
/// it can't be reached, the bridge's copy is served. Switching source raises <see cref="SourceChanged"/>.
/// </summary>
public sealed class LanFeedFallback(Func<LanFeed?> read)
{
    private long _servedAtMs;

    public LanFeedSource Source { get; private set; } = new(false, null);

    public event Action<LanFeedSource>? SourceChanged;

    public async Task<string> FetchAsync(Func<CancellationToken, Task<string>> cloud, CancellationToken ct)
    {
        try
        {
            var text = await cloud(ct).ConfigureAwait(false);
            Switch(new LanFeedSource(false, null));
            return text;
        }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            if (read() is not { } feed) throw;
            _servedAtMs = feed.AtMs;
            Switch(new LanFeedSource(true, feed.Included));
            return feed.Text;
        }
    }

    /// <summary>The bridge's text when it is newer than the one served from it; null otherwise.</summary>
    public string? NewerBridgeText() => Source.Bridge && read() is { } feed && feed.AtMs > _servedAtMs ? feed.Text : null;

    private void Switch(LanFeedSource next)
    {
        var changed = next.Bridge != Source.Bridge;
        Source = next;
        if (changed) SourceChanged?.Invoke(next);
    }
}
