// Stand-in for Garvora.Sync's command journal and engine. Working replacement: every command is
// kept in a local file (the journal) until it is settled; the engine hands each waiting command,
// in order, to the transport of its route, which applies it to the local point's store.
using System.Text.Json.Serialization;
using Garvora.Core.Json;
using Garvora.Core.Signal;
using Garvora.Core.Support;

namespace Garvora.Sync;

/// <summary>A command to journal.</summary>
public sealed record CommandRequest
{
    public string OperationId { get; init; } = "";
    public string Type { get; init; } = "";
    /// <summary>Picks the transport: the longest registered prefix of the route.</summary>
    public string Route { get; init; } = "";
    /// <summary>What it changes, e.g. "order:{id}"; commands of one entity go out in order.</summary>
    public string Entity { get; init; } = "";
    /// <summary>Money moves: never retried in bulk, and uncertain until settled.</summary>
    public bool Financial { get; init; }
    public Dictionary<string, string> Scope { get; init; } = [];
    public string PayloadJson { get; init; } = "{}";
}

public enum CommandState { Pending, Sending, Success, Deduped, Failed, Quarantined }

/// <summary>A journaled command and where it stands.</summary>
public sealed record CommandRecord
{
    public string OperationId { get; init; } = "";
    public string Type { get; init; } = "";
    public string Route { get; init; } = "";
    public string Entity { get; init; } = "";
    public bool Financial { get; init; }
    public Dictionary<string, string> Scope { get; init; } = [];
    public string PayloadJson { get; init; } = "{}";
    public string Actor { get; init; } = "";
    public long CreatedAtMs { get; init; }
    public long UpdatedAtMs { get; init; }
    public CommandState State { get; init; }
    public int Attempts { get; init; }
    public string? Error { get; init; }

    [JsonIgnore] public bool IsQuarantined => State == CommandState.Quarantined;
    [JsonIgnore] public bool IsSettled => State is CommandState.Success or CommandState.Deduped or CommandState.Failed or CommandState.Quarantined;
}

/// <summary>The journal file: <c>{root}/sync/{actor}-journal.json</c>.</summary>
public sealed class CommandJournal
{
    /// <summary>Settled commands kept for the status views; older ones are dropped.</summary>
    private const int KeepSettled = 200;

    private readonly string _path;
    private readonly string _actor;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private List<CommandRecord> _records;

    /// <summary>Opens the journal; throws when the file can't be read.</summary>
    internal CommandJournal(string path, string actor)
    {
        _path = path;
        _actor = actor;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        _records = File.Exists(path) ? GarvoraJson.Deserialize<List<CommandRecord>>(File.ReadAllText(path)) : [];
    }

    /// <summary>Raised after every change of the journal.</summary>
    internal event Action? Changed;

    internal event Action? PassRequested;

    internal IReadOnlyDictionary<string, string> ResolvedIds { get; private set; } = new Dictionary<string, string>();

    public async Task<IReadOnlyList<CommandRecord>> SnapshotAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try { return _records.ToList(); }
        finally { _gate.Release(); }
    }

    /// <summary>Journals the command; the same operation id again gives the record already kept.</summary>
    public async Task<CommandRecord> SubmitAsync(CommandRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OperationId) || string.IsNullOrWhiteSpace(request.Route))
            throw new CommandInputException("a command needs an operation id and a route");
        CommandRecord rec;
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_records.FirstOrDefault(r => r.OperationId == request.OperationId) is { } kept) return kept;
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            rec = new CommandRecord
            {
                OperationId = request.OperationId, Type = request.Type, Route = request.Route, Entity = request.Entity,
                Financial = request.Financial, Scope = new(request.Scope), PayloadJson = request.PayloadJson,
                Actor = _actor, CreatedAtMs = now, UpdatedAtMs = now, State = CommandState.Pending,
            };
            _records.Add(rec);
            SaveLocked();
        }
        finally { _gate.Release(); }
        Changed?.Invoke();
        return rec;
    }

    /// <summary>A financial command on the entity that is not settled yet: its money may or may not have moved.</summary>
    public CommandRecord? FinancialUncertain(string entity)
    {
        _gate.Wait();
        try { return _records.LastOrDefault(r => r.Financial && r.Entity == entity && !r.IsSettled); }
        finally { _gate.Release(); }
    }

    /// <summary>Asks the engine for a pass over the waiting commands.</summary>
    public void RequestPass() => PassRequested?.Invoke();

    internal async Task UpdateAsync(string operationId, Func<CommandRecord, CommandRecord> change,
        IReadOnlyDictionary<string, string>? resolved = null)
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var i = _records.FindIndex(r => r.OperationId == operationId);
            if (i < 0) return;
            _records[i] = change(_records[i]) with { UpdatedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            if (resolved is { Count: > 0 })
                ResolvedIds = new Dictionary<string, string>(ResolvedIds.Concat(resolved).DistinctBy(kv => kv.Key));
            SaveLocked();
        }
        finally { _gate.Release(); }
        Changed?.Invoke();
    }

    private void SaveLocked()
    {
        var settled = _records.Where(r => r.IsSettled).ToList();
        if (settled.Count > KeepSettled)
        {
            var drop = settled.OrderBy(r => r.UpdatedAtMs).Take(settled.Count - KeepSettled).ToHashSet();
            _records.RemoveAll(drop.Contains);
        }
        var tmp = _path + ".tmp";
        File.WriteAllText(tmp, GarvoraJson.Serialize(_records));
        File.Move(tmp, _path, overwrite: true);
    }
}

/// <summary>Sends the journal's waiting commands through the transports, one pass at a time.</summary>
public sealed class SyncEngine : IDisposable
{
    /// <summary>How soon commands that did not get through are tried again.</summary>
    private static readonly TimeSpan RetryAfter = TimeSpan.FromSeconds(15);

    private readonly ICommandTransport _transport;
    private readonly Func<CommandRecord, string> _envelope;
    private readonly ICoreLog _log;
    private readonly SemaphoreSlim _wake = new(0);
    private readonly CancellationTokenSource _stop = new();
    private Task? _loop;

    internal SyncEngine(CommandJournal journal, ICommandTransport transport, Func<CommandRecord, string> envelope, ICoreLog log)
    {
        Journal = journal;
        _transport = transport;
        _envelope = envelope;
        _log = log;
        journal.PassRequested += Wake;
    }

    public CommandJournal Journal { get; }

    internal void Start() => _loop ??= Task.Run(LoopAsync);

    internal void Wake()
    {
        if (_wake.CurrentCount == 0) _wake.Release();
    }

    private async Task LoopAsync()
    {
        var ct = _stop.Token;
        while (!ct.IsCancellationRequested)
        {
            bool waiting;
            try { waiting = await PassAsync(ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
            catch (Exception e) { _log.Warn("sync", "journal pass", e); waiting = true; }
            try { await _wake.WaitAsync(waiting ? RetryAfter : Timeout.InfiniteTimeSpan, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    /// <summary>One pass in journal order. Returns whether commands are still waiting.</summary>
    internal async Task<bool> PassAsync(CancellationToken ct)
    {
        // An entity whose command did not get through holds back its later commands, so they
        // never overtake it.
        var held = new HashSet<string>(StringComparer.Ordinal);
        var waiting = false;
        foreach (var rec in (await Journal.SnapshotAsync().ConfigureAwait(false)).Where(r => !r.IsSettled))
        {
            if (rec.Entity.Length > 0 && held.Contains(rec.Entity)) { waiting = true; continue; }
            var cmd = new OutgoingCommand(rec, _envelope(rec), Journal.ResolvedIds);
            SendResult result;
            if (rec.State == CommandState.Sending
                && await _transport.ReadReceiptAsync(cmd, ct).ConfigureAwait(false) is ReceiptRead.Found found)
            {
                // A send cut off by a stop: its receipt settles it without sending it twice.
                result = new SendResult.Answered(found.Outcome);
            }
            else
            {
                await Journal.UpdateAsync(rec.OperationId, r => r with { State = CommandState.Sending }).ConfigureAwait(false);
                try { result = await _transport.SendAsync(cmd, ct).ConfigureAwait(false); }
                catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
                {
                    result = new SendResult.NotDelivered(e.Message);
                }
            }
            await SettleAsync(rec, result).ConfigureAwait(false);
            if (result is SendResult.NotDelivered)
            {
                waiting = true;
                if (rec.Entity.Length > 0) held.Add(rec.Entity);
            }
        }
        return waiting;
    }

    private Task SettleAsync(CommandRecord rec, SendResult result) => result switch
    {
        SendResult.Answered { Outcome: ServerOutcome.Applied a } => Journal.UpdateAsync(rec.OperationId,
            r => r with { State = a.Receipt == "duplicate" ? CommandState.Deduped : CommandState.Success, Error = null },
            a.ResolvedIds),
        // A refusal the app shows as a conflict (someone else was first) is settled, not failed.
        SendResult.Answered { Outcome: ServerOutcome.Rejected j } => Journal.UpdateAsync(rec.OperationId,
            r => r with { State = j.Error is "already_accepted" or "not_pending" ? CommandState.Deduped : CommandState.Failed, Error = j.Error }),
        SendResult.Unreadable u => Journal.UpdateAsync(rec.OperationId,
            r => r with { State = CommandState.Quarantined, Error = u.Reason }),
        SendResult.NotDelivered n => Journal.UpdateAsync(rec.OperationId,
            r => r with { State = CommandState.Pending, Attempts = r.Attempts + 1, Error = n.Reason }),
        _ => Task.CompletedTask,
    };

    public void Dispose()
    {
        Journal.PassRequested -= Wake;
        _stop.Cancel();
    }
}

/// <summary>Hands each command to the transport registered for the longest prefix of its route.</summary>
internal sealed class RouteTransport : ICommandTransport
{
    private readonly List<(string Prefix, ICommandTransport Transport)> _routes = [];

    public void Register(string prefix, ICommandTransport transport)
    {
        lock (_routes) { _routes.RemoveAll(r => r.Prefix == prefix); _routes.Add((prefix, transport)); }
    }

    public Task<SendResult> SendAsync(OutgoingCommand command, CancellationToken ct) => For(command) is { } t
        ? t.SendAsync(command, ct)
        : Task.FromResult<SendResult>(new SendResult.Unreadable("no transport for route " + command.Record.Route));

    public Task<ReceiptRead> ReadReceiptAsync(OutgoingCommand command, CancellationToken ct) =>
        For(command)?.ReadReceiptAsync(command, ct) ?? Task.FromResult(ReceiptRead.NotFoundValue);

    private ICommandTransport? For(OutgoingCommand command)
    {
        lock (_routes)
            return _routes.Where(r => command.Record.Route.StartsWith(r.Prefix, StringComparison.Ordinal))
                .MaxBy(r => r.Prefix.Length).Transport;
    }
}
