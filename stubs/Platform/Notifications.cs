// Stand-in for Garvora.Platform.Notifications: the app's notification centre, its Windows toasts
// and its push registration. Plain stand-in: toasts, WNS channels and the push service are the
// operating system's and the cloud's. A toast is written to the log instead of shown; the push
// registration is kept in its state file and logged, never sent; no server sends this
// installation events, so the inbox is empty. Activation arguments ("<protocol>:k=v&...", the
// launch string of a toast) are parsed and raised for real.
using System.Xml.Linq;
using Garvora.Core.Json;
using Garvora.Core.Support;
using Microsoft.Win32;
using static Garvora.Platform.WindowsAppPaths;

namespace Garvora.Platform.Notifications;

public sealed record AppNotification
{
    public IReadOnlyDictionary<string, string> Data { get; init; } = new Dictionary<string, string>();
    public string? Title { get; init; }
    public string? Body { get; init; }
    public string? CollapseKey { get; init; }
    public bool High { get; init; }
    public bool Silent { get; init; }

    public static AppNotification FromInbox(PushInboxEvent received) =>
        new() { Data = received.Data, Title = received.Title, Body = received.Body };
}

/// <summary>One event of this installation's push inbox.</summary>
public sealed record PushInboxEvent(IReadOnlyDictionary<string, string> Data, string? Title, string? Body);

/// <summary>A tapped notification (or a protocol launch): the data it was posted with.</summary>
public sealed record NotificationActivation(IReadOnlyDictionary<string, string> Data);

public interface INotificationPresenter
{
    void Show(string toastXml, string? tag, string? group, DateTimeOffset? expiresAt);
}

public interface IPushProvider
{
    string Kind { get; }
    string? Channel { get; }
}

public static class PushContract
{
    /// <summary>The URI scheme a surface's notifications launch the app with.</summary>
    public static string Protocol(string surface) => "garvora-" + surface;

    internal static string Launch(string surface, IReadOnlyDictionary<string, string> data) =>
        Protocol(surface) + ":" + string.Join("&",
            data.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
}

public sealed class NotificationCenter
{
    private readonly string _surface;
    private readonly INotificationPresenter _presenter;
    private readonly ICoreLog _log;

    /// <param name="push">The installation whose events this centre shows; the push service is
    /// not here to be told of them.</param>
    public NotificationCenter(string surface, INotificationPresenter presenter, PushInstallations? push = null,
        ICoreLog? log = null)
    {
        _surface = surface;
        _presenter = presenter;
        _log = log ?? NullCoreLog.Instance;
    }

    /// <summary>Raised for every post, before anything is shown.</summary>
    public event Func<AppNotification, Task>? Signal;

    public event Action<NotificationActivation>? Activated;

    /// <summary>Signals the post, then shows it as a toast unless it has neither title nor body.</summary>
    public async Task PostAsync(AppNotification n, CancellationToken ct = default)
    {
        foreach (var handler in Signal?.GetInvocationList().Cast<Func<AppNotification, Task>>() ?? [])
            await handler(n);
        ct.ThrowIfCancellationRequested();
        if (n.Title is null && n.Body is null)
        {
            _log.Info("notify", "recorded: " + string.Join(",", n.Data.Select(kv => kv.Key + "=" + kv.Value)));
            return;
        }
        var toast = new XElement("toast", new XAttribute("launch", PushContract.Launch(_surface, n.Data)),
            n.High ? new XAttribute("scenario", "urgent") : null,
            new XElement("visual", new XElement("binding", new XAttribute("template", "ToastGeneric"),
                new XElement("text", n.Title ?? ""), new XElement("text", n.Body ?? ""))),
            n.Silent ? new XElement("audio", new XAttribute("silent", "true")) : null);
        _presenter.Show(toast.ToString(SaveOptions.DisableFormatting), n.CollapseKey, _surface, null);
    }

    /// <summary>Raises <see cref="Activated"/> with the data of a launch argument of this
    /// surface's protocol; any other argument is not ours.</summary>
    public bool Activate(string arg)
    {
        var prefix = PushContract.Protocol(_surface) + ":";
        if (!arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
        var data = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var pair in arg[prefix.Length..].TrimStart('/', '?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            if (pair.IndexOf('=') is var eq and > 0)
                data[Uri.UnescapeDataString(pair[..eq])] = Uri.UnescapeDataString(pair[(eq + 1)..]);
        _log.Info("notify", "activated: " + string.Join(",", data.Keys));
        Activated?.Invoke(new(data));
        return true;
    }
}

/// <summary>Windows toasts: written to the log; the system shows nothing.</summary>
public sealed class WindowsToastPresenter : INotificationPresenter
{
    private readonly string _app;
    private readonly ICoreLog _log;

    public WindowsToastPresenter(string app, string publisher, string? iconPath, PackageInfo package, ICoreLog log)
    {
        _app = app;
        _log = log;
    }

    /// <summary>True when the user turned notifications off for all apps in Windows settings.</summary>
    public bool Disabled => OperatingSystem.IsWindows() && Registry.GetValue(
        @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\PushNotifications", "ToastEnabled", 1) is 0;

    public void Show(string toastXml, string? tag, string? group, DateTimeOffset? expiresAt) =>
        _log.Info("toast", $"{_app} [{group}/{tag}]: {toastXml}");
}

/// <summary>Registers the surface's protocol for the current user, so a launch string opens this app.</summary>
public static class ProtocolRegistration
{
    public static void EnsureForCurrentUser(string surface, string displayName)
    {
        if (!OperatingSystem.IsWindows() || Environment.ProcessPath is not { } exe) return;
        using var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + PushContract.Protocol(surface));
        key.SetValue("", "URL:" + displayName);
        key.SetValue("URL Protocol", "");
        using var command = key.CreateSubKey(@"shell\open\command");
        command.SetValue("", $"\"{exe}\" \"%1\"");
    }
}

/// <summary>WNS, for packaged installs: the channel is the cloud's, so there is none and it never changes.</summary>
public sealed class WnsPushProvider : IPushProvider, IDisposable
{
    public WnsPushProvider(NotificationCenter inbox, PackageInfo package, ICoreLog log) =>
        log.Info("push", "WNS: no channel (the push service is not here)");

    public string Kind => "wns";
    public string? Channel => null;

    public event Func<string, Task>? ChannelChanged { add { } remove { } }

    public void Dispose() { }
}

/// <summary>Who an installation receives pushes for.</summary>
public sealed record PushIdentity(string Cloud, string Domain, string Owner, string Sub)
{
    public static PushIdentity Of(string cloud, string domain, string owner, string sub) => new(cloud, domain, owner, sub);
}

/// <summary>The push service's address and the signed-in token for it.</summary>
public sealed class PushApi(Func<CancellationToken, Task<string>> apiBase, Func<CancellationToken, Task<string?>> idToken)
{
    /// <summary>The registration endpoint, or null without a token to call it with.</summary>
    internal async Task<string?> EndpointAsync(CancellationToken ct) =>
        await idToken(ct) is null ? null : (await apiBase(ct)).TrimEnd('/') + "/push/installations";
}

public enum PushSync { SignedOut, Unchanged, Recorded }

internal sealed record PushState(string InstallationId, string Surface, string App, string Version,
    PushIdentity? Identity, IReadOnlyList<string> Channels);

/// <summary>The installation's registration, kept in one JSON file.</summary>
public sealed class JsonFilePushStateStore(string path)
{
    internal PushState? Load() =>
        File.Exists(path) && GarvoraJson.TryDeserialize<PushState>(File.ReadAllText(path), out var s) ? s : null;

    internal void Save(PushState state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, GarvoraJson.Serialize(state));
    }
}

/// <summary>This installation's push registration: recorded in its state file and the log.</summary>
public sealed class PushInstallations(JsonFilePushStateStore store, PushApi api,
    Func<CancellationToken, Task<IReadOnlyList<IPushProvider>>> providers,
    Func<CancellationToken, Task<PushIdentity?>> identity, Func<string> installationId,
    string surface, string app, string version, ICoreLog? log = null)
{
    private readonly ICoreLog _log = log ?? NullCoreLog.Instance;

    /// <summary>Records the registration of who is signed in; unchanged state is left alone unless forced.</summary>
    public async Task<PushSync> SyncAsync(bool force, CancellationToken ct = default)
    {
        var kept = store.Load();
        if (await identity(ct) is not { } who)
        {
            if (kept?.Identity is not null) store.Save(kept with { Identity = null });
            return PushSync.SignedOut;
        }
        var channels = (await providers(ct)).Where(p => p.Channel is not null).Select(p => p.Kind + ":" + p.Channel).ToList();
        var state = new PushState(installationId(), surface, app, version, who, channels);
        if (!force && kept is not null && GarvoraJson.Serialize(kept) == GarvoraJson.Serialize(state))
            return PushSync.Unchanged;
        if (await api.EndpointAsync(ct) is not { } endpoint) return PushSync.SignedOut;
        store.Save(state);
        _log.Info("push", $"installation {state.InstallationId} of {who.Sub}@{who.Domain} recorded for {endpoint} (not sent: the push service is not here)");
        return PushSync.Recorded;
    }

    /// <summary>No server sends this installation events: the inbox is empty.</summary>
    public Task<IReadOnlyList<PushInboxEvent>> RefreshInboxAsync(int limit, CancellationToken ct = default) =>
        Task.FromResult<IReadOnlyList<PushInboxEvent>>([]);

    /// <summary>Drops the registration's person, then clears the session.</summary>
    public async Task SignOutAsync(Func<Task> clearSession)
    {
        if (store.Load() is { Identity: not null } kept)
        {
            store.Save(kept with { Identity = null });
            _log.Info("push", $"installation {kept.InstallationId} signed out");
        }
        await clearSession();
    }
}
