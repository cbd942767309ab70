// Stand-in for Garvora.Tsd: the warehouse terminal's runtime, its host app and its operation
// registry. Plain stand-in: the warehouse terminal is the maker's other product; its runtime holds
// no data (no tasks, no operations) and syncs nothing.
using Garvora.Auth.Session;
using Garvora.Core.Platform;

namespace Garvora.Tsd;

/// <summary>One per process: the warehouse's data for the signed-in person (none here).</summary>
public sealed class TsdRuntime
{
    private static readonly Lock Gate = new();
    private static TsdRuntime? _shared;

    public TsdRuntime(string app, AppDataLayout layout, SessionManager sessions, Func<string> language, string version) { }

    /// <summary>The process's runtime, made by <paramref name="create"/> on first use.</summary>
    public static TsdRuntime Shared(Func<TsdRuntime> create)
    {
        using (Gate.EnterScope()) return _shared ??= create();
    }
}

/// <summary>The app the warehouse shell runs inside.</summary>
public sealed record TsdHost(string App);

/// <summary>The warehouse operations the UI modules register (the maker's; none are here).</summary>
public sealed class OperationRegistry;
