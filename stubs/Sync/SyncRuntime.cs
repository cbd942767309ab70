// Stand-in for Garvora.Sync's runtime: the device's sync pipeline. Working replacement: commands
// are journaled to a local file (CommandJournal) and the engine hands them to the transports
// registered for their routes, which apply them to the local point's store.
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Config;
using Garvora.Core.Net;
using Garvora.Core.Platform;
using Garvora.Core.Session;
using Garvora.Core.Signal;
using Garvora.Core.Support;

namespace Garvora.Sync;

public sealed partial class SyncRuntime : IDisposable
{
    private readonly RouteTransport _routes = new();

    /// <param name="actor">The app's surface ("waiter"); names the journal file.</param>
    /// <param name="tokenFor">The offline grant of an owner and staff member, for sends made without a live sign-in.</param>
    /// <param name="extraTransports">Transports of the app's own routes, by route prefix.</param>
    public SyncRuntime(string actor, AppDataLayout layout, IS3Storing storage, SessionManager sessions, string appVersion,
        string installationId, Func<string, string, string?> tokenFor,
        IReadOnlyList<(string Prefix, ICommandTransport Transport)> extraTransports)
    {
        InstallationId = installationId;
        foreach (var (prefix, transport) in extraTransports) _routes.Register(prefix, transport);
        Signals = new SyncSignals(this);
        try
        {
            Journal = new CommandJournal(Path.Combine(layout.Root, "sync", actor + "-journal.json"), actor);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            // Without a journal nothing can be queued: the app runs on its fallbacks.
            return;
        }
        Engine = new SyncEngine(Journal, _routes, rec => new JsonObject
        {
            ["operationId"] = rec.OperationId, ["type"] = rec.Type, ["entity"] = rec.Entity,
            ["actor"] = actor, ["installationId"] = installationId, ["appVersion"] = appVersion,
            ["createdAtMs"] = rec.CreatedAtMs,
        }.ToJsonString(), NullCoreLog.Instance);
    }

    public string InstallationId { get; }

    /// <summary>The journal; null when its file could not be opened.</summary>
    public CommandJournal? Journal { get; }

    public SyncEngine? Engine { get; }

    /// <summary>The transport of every route (what the point network relays through).</summary>
    public ICommandTransport? Transport => Engine is null ? null : _routes;

    /// <summary>Where the repositories send their commands.</summary>
    public SyncSignals Signals { get; }

    /// <summary>Starts the engine's passes; commands journaled before wait until then.</summary>
    public Task StartAsync()
    {
        Engine?.Start();
        return Task.CompletedTask;
    }

    /// <summary>Asks for a pass now (after a write, or when the network is back).</summary>
    public void Kick() => Engine?.Wake();

    public void Dispose() => Engine?.Dispose();

    internal void Register(string prefix, ICommandTransport transport) => _routes.Register(prefix, transport);

    /// <summary>This installation's id, made once and kept in the data root.</summary>
    public static string LoadInstallationId(AppDataLayout layout)
    {
        var path = Path.Combine(layout.Root, "installation-id");
        if (File.Exists(path) && File.ReadAllText(path).Trim() is { Length: > 0 } id) return id;
        id = Guid.NewGuid().ToString("N");
        File.WriteAllText(path, id);
        return id;
    }

    /// <summary>The cloud a brand's services run in: the host of its API.</summary>
    public static string CloudOf(BrandInfo brand) => new Uri(brand.ApiBase).Host;
}

/// <summary>
/// The repositories' way to send a command: it is journaled, a pass is asked for, and its outcome
/// is awaited a short while; a command still waiting then is reported queued.
/// </summary>
public sealed class SyncSignals
{
    private readonly SyncRuntime _sync;

    internal SyncSignals(SyncRuntime sync) => _sync = sync;

    /// <summary>Commands whose route starts with the prefix go to this transport.</summary>
    public void Register(string routePrefix, ICommandTransport transport) => _sync.Register(routePrefix, transport);

    public async Task<SignalResult> SendAsync(CommandRequest request, CancellationToken ct = default)
    {
        if (_sync.Engine is not { } engine) return new SignalResult(false, "failed", null, "journal_unavailable");
        var rec = await engine.Journal.SubmitAsync(request).ConfigureAwait(false);
        engine.Journal.RequestPass();
        return JournaledSignals.Result(await CommandAwait.AwaitOutcomeAsync(engine, rec.OperationId, ct).ConfigureAwait(false));
    }
}
