// Stand-in for Garvora.Auth: the signed-in services of the local point. The cloud is replaced by a
// folder store under the app's data root, seeded with one small point (LocalPoint/seed.json), and
// an in-process HTTP handler that answers the routes the apps call; nothing leaves the machine.
using Garvora.Auth.Net;
using Garvora.Auth.Session;
using Garvora.Core.Config;
using Garvora.Core.Platform;
using Garvora.Core.Signal;
using Garvora.Core.Support;

namespace Garvora.Auth;

public sealed class AuthServices
{
    /// <summary>The local point's addresses: answered in-process, never resolved on a network.</summary>
    public static readonly BrandInfo LocalBrand = new(
        "https://api.point.local", "https://admin.point.local", "point-data", "point-orders", "point.local");

    public AuthServices(AppDataLayout layout, ICoreLog? log = null)
    {
        Log = log ?? NullCoreLog.Instance;
        var store = new FolderStorage(Path.Combine(layout.Root, "store"));
        LocalPoint.EnsureSeeded(store, LocalBrand.DataBucket);
        Storage = store;
        Sessions = new SessionManager(layout, store, LocalBrand, Log);
        Http = new AuthHttpClient(new PointHttpHandler(this));
        Secrets = new FileSecretStore(Path.Combine(layout.Root, "secrets"));
        Cache = new LocalCache(Path.Combine(layout.Root, "cache"));
        StaffScope = new StaffScope(store, Sessions);
        Gateway = new AuthGateway(Sessions);
    }

    public SessionManager Sessions { get; }
    public IS3Storing Storage { get; }
    public AuthHttpClient Http { get; }
    public ISecretStore Secrets { get; }
    public LocalCache Cache { get; }
    public StaffScope StaffScope { get; }
    public AuthGateway Gateway { get; }
    internal ICoreLog Log { get; }
}

/// <summary>Sign-out for the whole app.</summary>
public sealed class AuthGateway(SessionManager sessions)
{
    public Task SignOutAsync()
    {
        sessions.Forget();
        return Task.CompletedTask;
    }
}

/// <summary>Stale-while-revalidate cache: last good texts kept on disk by name.</summary>
public sealed class LocalCache(string root)
{
    public string? Read(string name)
    {
        var path = Path.Combine(root, FileSecretStore.Safe(name));
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public DateTimeOffset? WrittenAt(string name)
    {
        var path = Path.Combine(root, FileSecretStore.Safe(name));
        return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : null;
    }

    public void Write(string name, string text)
    {
        Directory.CreateDirectory(root);
        File.WriteAllText(Path.Combine(root, FileSecretStore.Safe(name)), text);
    }
}

/// <summary>The locations the signed-in staff member may work at (null: all of the owner's).</summary>
public sealed class StaffScope(FolderStorage store, SessionManager sessions)
{
    public async Task<IReadOnlyList<string>?> AllowedLocationsAsync(CancellationToken ct = default)
    {
        var sub = await sessions.CurrentUserSubAsync(ct).ConfigureAwait(false);
        if (sub is null) return [];
        var person = LocalPoint.Staff(store, sessions.Brand.DataBucket, LocalPoint.Owner).FirstOrDefault(p => p.Sub == sub);
        return person is { Locations.Count: > 0 } ? person.Locations : null;
    }
}

/// <summary>Secrets kept as files under the data root (DPAPI is the operating system's).</summary>
public sealed class FileSecretStore(string root) : ISecretStore
{
    public string? Get(string name)
    {
        var path = Path.Combine(root, Safe(name));
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public void Set(string name, string value)
    {
        Directory.CreateDirectory(root);
        File.WriteAllText(Path.Combine(root, Safe(name)), value);
    }

    public void Delete(string name)
    {
        var path = Path.Combine(root, Safe(name));
        if (File.Exists(path)) File.Delete(path);
    }

    /// <summary>A name as a file name: anything but letters, digits, '-' and '.' becomes '_'.</summary>
    internal static string Safe(string name) => string.Concat(name.Select(c => char.IsLetterOrDigit(c) || c is '-' or '.' ? c : '_'));
}
