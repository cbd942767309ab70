using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Platform;
using Garvora.Platform.Notifications;
using Garvora.Sync;
using Garvora.Tsd.Tasks;

namespace WeldeFen.Session;

/// <summary>Уведомления weldefen: toast, protocol activation, push.</summary>
public sealed class WorkNotifications : IDisposable
{
    public const string Surface = "work";

    private readonly AuthServices _auth;
    private readonly ICoreLog _log;
    private readonly WnsPushProvider? _wns;
    private Task? _loop;
    private readonly CancellationTokenSource _life = new();
    private static readonly TimeSpan InboxEvery = TimeSpan.FromMinutes(1);

    public WorkNotifications(AuthServices auth, AppDataLayout layout, string version, ICoreLog log)
    {
        _auth = auth;
        _log = log;
        var pkg = WindowsAppPaths.Package();

        var api = new PushApi(
            async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase,
            ct => auth.Sessions.CurrentIdTokenAsync(ct));

        Push = new PushInstallations(
            new JsonFilePushStateStore(Path.Combine(layout.Root, "push", "state.json")),
            api,
            _ => Task.FromResult<IReadOnlyList<IPushProvider>>(_wns is not null ? [_wns] : []),
            IdentityAsync,
            () => SyncRuntime.LoadInstallationId(layout),
            Surface, "WeldeFen", version, log: log);

        INotificationPresenter presenter;
        try
        {
            // If the toast presenter or protocol registration throws, notifications fall back to a
            // presenter that drops everything, so construction does not fail.
            presenter = new WindowsToastPresenter("WeldeFen", "Garvora Team", null, pkg, log);
            if (!pkg.IsPackaged)
                ProtocolRegistration.EnsureForCurrentUser(Surface, "Garvora Team");
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            log.Warn("notify", "toast недоступен", ex);
            presenter = new NullPresenter();
        }

        Center = new NotificationCenter(Surface, presenter, Push, log: log);
        if (pkg.IsPackaged)
        {
            _wns = new WnsPushProvider(Center, pkg, log);
            // A new channel forces a registration sync so the stored installation points at it.
            // The task is discarded, and SyncAsync logs its own failures.
            _wns.ChannelChanged += channel =>
            {
                _ = SyncAsync(force: true);
            };
        }

        Center.Signal += n => TsdTaskPush.Signal(n.Data);
        Center.Activated += a =>
        {
            if (TsdTaskPush.Offer(a.Data))
                TaskOpened?.Invoke();
        };
    }

    public PushInstallations Push { get; }
    public NotificationCenter Center { get; }

    public event Action? TaskOpened;

    private sealed class NullPresenter : INotificationPresenter
    {
        public void Show(string toastXml, string tag, string group, DateTimeOffset? expiresAt)
        {
        }

        public void Remove(string tag, string group)
        {
        }
    }

    public void Start()
    {
        _ = SyncAsync(force: false);
        // The ??= keeps repeated Start calls from launching a second inbox loop. The sync,
        // however, runs again on every call.
        _loop ??= Task.Run(InboxLoopAsync);
    }

    /// <summary>Вторая инстанция: аргументы protocol activation.</summary>
    public bool Activate(IEnumerable<string> args)
    {
        var handled = false;
        foreach (var a in args)
        {
            // Only arguments with the surface protocol prefix followed by a colon are passed on,
            // compared ignoring case. The result is true if any of them was handled.
            if (a.StartsWith(PushContract.Protocol(Surface) + ":", StringComparison.OrdinalIgnoreCase))
                handled |= Center.Activate(a);
        }

        return handled;
    }

    public Task SignOutAsync(Func<Task> clearSession) => Push.SignOutAsync(clearSession);

    private async Task SyncAsync(bool force)
    {
        try
        {
            var result = await Push.SyncAsync(force, _life.Token);
            _log.Info("push", $"регистрация: {result}");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _log.Warn("push", "регистрация установки не удалась", ex);
        }
    }

    /// <summary>Inbox приходит через polling.</summary>
    private async Task InboxLoopAsync()
    {
        while (!_life.IsCancellationRequested)
        {
            try
            {
                // While signed out, the loop only waits, polling nothing. Each pass asks for 5 as
                // the inbox limit.
                if (await _auth.Sessions.IsSignedInAsync(_life.Token))
                {
                    var polled = await Push.RefreshInboxAsync(5, _life.Token);
                    foreach (var ev in polled)
                    {
                        var n = AppNotification.FromInbox(ev);
                        if (TsdTaskPush.Parse(n.Data) is null)
                        {
                            // Inbox items that TsdTaskPush cannot parse are posted with Title and
                            // Body cleared; parsed task items are marked High instead.
                            n = n with { Title = null, Body = null };
                        }
                        else
                        {
                            n = n with { High = true };
                        }

                        await Center.PostAsync(n, _life.Token);
                    }
                }
            }
            catch (OperationCanceledException) when (_life.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                _log.Warn("push", "inbox не прочитан", ex);
            }

            try
            {
                await Task.Delay(InboxEvery, _life.Token);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    private async Task<PushIdentity?> IdentityAsync(CancellationToken ct)
    {
        if (!await _auth.Sessions.IsSignedInAsync(ct))
            return null;

        var owner = await _auth.Sessions.CurrentOwnerIdAsync(ct);
        var user = await _auth.Sessions.CurrentUserSubAsync(ct);
        // Without a signed-in session, owner and user sub, no identity is returned.
        if (string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(user))
            return null;

        var brand = _auth.Sessions.Brand;
        return PushIdentity.Of(SyncRuntime.CloudOf(brand), brand.Domain, owner, user);
    }

    public void Dispose()
    {
        // Cancelling _life ends the inbox loop and any pending sync. The loop task itself is not
        // awaited.
        _life.Cancel();
        _wns?.Dispose();
    }
}
