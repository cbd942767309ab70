// Stand-in for Garvora.Auth.Session: the sign-in service's session. Plain stand-in: a person of the
// point's staff (or a waiter named after the email) is kept in a local file with an opaque local
// token until sign-out; a kept sign-in older than a shift is no longer valid.
using Garvora.Core.Config;
using Garvora.Core.Json;
using Garvora.Core.Platform;
using Garvora.Core.Signal;
using Garvora.Core.Support;
using Garvora.Auth.Aws;

namespace Garvora.Auth.Session;

/// <summary>Who is signed in, kept in <c>auth/session.json</c>.</summary>
public sealed record KeptSignIn(string Sub, string Name, string Email, string Role, string Owner, bool Staff,
    string IdToken, DateTimeOffset ExpiresAt);

public sealed class SessionManager
{
    /// <summary>How long a sign-in stays valid: one long shift.</summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromHours(16);

    private static readonly HashSet<string> WritingRoles = new(StringComparer.OrdinalIgnoreCase)
    {
        "owner", "manager", "admin", "waiter", "cashier", "cook", "host", "bartender", "seller",
    };

    private readonly string _path;
    private readonly FolderStorage _store;
    private readonly ICoreLog _log;
    private readonly Lock _lock = new();
    private KeptSignIn? _current;
    /// <summary>When the session was last found dormant; null while the sign-in is valid.</summary>
    private DateTimeOffset? _dormantAt;

    public SessionManager(AppDataLayout layout, FolderStorage store, BrandInfo brand, ICoreLog log)
    {
        _path = Path.Combine(layout.Root, "auth", "session.json");
        _store = store;
        _log = log;
        Brand = brand;
    }

    public BrandInfo Brand { get; }

    public Task<BrandInfo> BrandAsync(CancellationToken ct = default) => Task.FromResult(Brand);

    /// <summary>The cloud websocket is off for the local point: the apps poll.</summary>
    public bool CloudWsEnabled => false;

    public string? WsUrl => null;

    /// <summary>Raised when the kept sign-in is found no longer valid, again at most once a minute while it stays so.</summary>
    public event Action? SessionDormant;

    /// <summary>A key of the signed-in person for local caches: owner and sub; empty when signed out.</summary>
    public string CachePersonKey
    {
        get { using (_lock.EnterScope()) return _current is { } c ? c.Owner + "/" + c.Sub : ""; }
    }

    /// <summary>Reads the kept sign-in back; an expired one is dropped.</summary>
    public Task RestoreAsync()
    {
        KeptSignIn? kept = null;
        if (File.Exists(_path) && GarvoraJson.TryDeserialize<KeptSignIn>(File.ReadAllText(_path), out var k)
            && k.ExpiresAt > DateTimeOffset.UtcNow)
            kept = k;
        using (_lock.EnterScope()) { _current = kept; _dormantAt = null; }
        return Task.CompletedTask;
    }

    public Task<bool> IsSignedInAsync(CancellationToken ct = default) => Task.FromResult(Valid() is not null);

    public Task<string?> CurrentUserSubAsync(CancellationToken ct = default) => Task.FromResult(Valid()?.Sub);

    public Task<string?> CurrentOwnerIdAsync(CancellationToken ct = default) => Task.FromResult(Valid()?.Owner);

    public Task<string?> CurrentIdTokenAsync(CancellationToken ct = default) => Task.FromResult(Valid()?.IdToken);

    /// <summary>Whether the signed-in person may write orders; read-only for roles without order work.</summary>
    public Task<WriterTrust> WriterTrustAsync(bool refresh, CancellationToken ct = default) =>
        Task.FromResult<WriterTrust>(Valid() is { } c && WritingRoles.Contains(c.Role)
            ? new WriterTrust.Full()
            : new WriterTrust.ReadOnly("writer_access_missing"));

    /// <summary>The kept sign-in of the token, for the local point's HTTP handler.</summary>
    internal KeptSignIn? ByToken(string? token) => Valid() is { } c && c.IdToken == token ? c : null;

    internal KeptSignIn SignIn(string email, string password)
    {
        email = email.Trim();
        var person = LocalPoint.Staff(_store, Brand.DataBucket, LocalPoint.Owner)
            .FirstOrDefault(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase));
        var name = email.Split('@')[0];
        var kept = new KeptSignIn(
            person?.Sub ?? "waiter-" + name.ToLowerInvariant(),
            person?.Name ?? name,
            email,
            person?.Role ?? "waiter",
            LocalPoint.Owner,
            person is not null,
            "local." + Guid.NewGuid().ToString("N"),
            DateTimeOffset.UtcNow + Lifetime);
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, GarvoraJson.Serialize(kept));
        using (_lock.EnterScope()) { _current = kept; _dormantAt = null; }
        _log.Info("auth", "signed in: " + kept.Sub);
        return kept;
    }

    internal void Forget()
    {
        using (_lock.EnterScope()) _current = null;
        if (File.Exists(_path)) File.Delete(_path);
    }

    /// <summary>
    /// The kept sign-in while it is valid. An expired one, or one of a staff member no longer on
    /// the staff list, makes the session dormant: <see cref="SessionDormant"/> is raised, and again
    /// at most once a minute while the sign-in stays invalid.
    /// </summary>
    private KeptSignIn? Valid()
    {
        KeptSignIn? c;
        using (_lock.EnterScope()) c = _current;
        if (c is null) return null;
        var now = DateTimeOffset.UtcNow;
        bool valid = c.ExpiresAt > now
            && (!c.Staff || LocalPoint.Staff(_store, Brand.DataBucket, c.Owner).Any(p => p.Sub == c.Sub));
        if (valid) return c;
        bool raise;
        using (_lock.EnterScope())
        {
            raise = _dormantAt is not { } at || now - at >= TimeSpan.FromMinutes(1);
            if (raise) _dormantAt = now;
        }
        if (raise)
        {
            _log.Warn("auth", "the kept sign-in is no longer valid");
            SessionDormant?.Invoke();
        }
        return null;
    }
}
