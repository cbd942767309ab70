using Garvora.Auth;
using Garvora.Core.Config;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Mail.UI.Core;
using Garvora.Mail.UI.Host;
using Garvora.Platform;
using Garvora.Platform.Notifications;
using Garvora.Sync;
using WeldeFen.Incoming;
using Garvora.Tsd.Tasks;

namespace WeldeFen.Session;

/// <summary>
/// The work app's push notification surface.
/// Owns the platform layer for the application lifetime so the OS routes activation here
/// even after a cold start, while UI subscribes only to the resulting events.
/// </summary>
public sealed class WorkNotifications : IDisposable
{
    public event Action<string>? IncomingOrderOpened;

    public Func<bool>? IncomingLive { get; set; }

    /// <summary>Mail context provider: the shell returns whichever mail surface is live,
    /// or null while none is.</summary>
    public Func<MailSection?>? MailFor { get; set; }

    /// <summary>Raised on the UI thread when a mail notification is activated.</summary>
    public event Action<MailPushTarget>? MailOpened;

    /// <summary>The work app's registration surface identity.</summary>
    public const string Surface = "work";

    private readonly AuthServices _auth;
    private readonly ICoreLog _log;
    private readonly WnsPushProvider? _wns;
    private readonly NotificationCenter _wnsInbox;
    private readonly INotificationPresenter _presenter;
    private readonly CancellationTokenSource _life = new();
    private Task? _loop;
    private static readonly TimeSpan InboxEvery = TimeSpan.FromMinutes(1);

    public WorkNotifications(AuthServices auth, AppDataLayout layout, string version,
        ICoreLog log)
    {
        _auth = auth;
        _log = log;
        var package = WindowsAppPaths.Package();
        var api = new PushApi(async ct => (await auth.Sessions.BrandAsync(ct)).ApiBase,
            ct => auth.Sessions.CurrentIdTokenAsync(ct));
        Push = new PushInstallations(
            new JsonFilePushStateStore(Path.Combine(layout.Root, "push", "state.json")), api,
            _ => Task.FromResult<IReadOnlyList<IPushProvider>>(
                _wns is null ? [] : [_wns]),
            IdentityAsync, () => SyncRuntime.LoadInstallationId(layout), Surface,
            "WeldeFen", version, log: log);
        INotificationPresenter presenter;
        try
        {
            presenter = new WindowsToastPresenter("WeldeFen", "Garvora Team", null, package, log);
            // Protocol registration runs only when unpackaged. If it throws, the toast presenter
            // already built is also replaced by NullPresenter.
            if (!package.IsPackaged)
                ProtocolRegistration.EnsureForCurrentUser(Surface, "Garvora Team");
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            log.Warn("notify", "toast недоступен", e);
            presenter = new NullPresenter();
        }
        _presenter = presenter;
        Center = new NotificationCenter(Surface, presenter, Push, log: log);
        // This centre shows nothing and has no Push. OS-channel notifications only raise Signal
        // here, and RouteAsync re-posts them through Center.
        _wnsInbox = new NotificationCenter(Surface, new NullPresenter(), log: log);
        _wnsInbox.Signal += n => RouteAsync(n, _life.Token);
        // WNS exists only for packaged installs. Otherwise the inbox loop is the only delivery
        // path.
        if (package.IsPackaged)
        {
            _wns = new WnsPushProvider(_wnsInbox, package, log);
            // A new channel forces re-registration. SyncAsync logs its own failures, so the task
            // is not awaited.
            _wns.ChannelChanged += _ => SyncAsync(true);
        }
        Center.Signal += n => TsdTaskPush.Signal(n.Data);
        Center.Activated += activation =>
        {
            // The first match wins, in this order: mail, then incoming order, then task. Mail and
            // order events are posted to the UI thread and dropped when there is no Application.
            // TaskOpened fires on the calling thread.
            if (MailPushModel.TargetOf(activation.Data) is { } target)
                System.Windows.Application.Current?.Dispatcher.BeginInvoke(
                    () => MailOpened?.Invoke(target));
            else if (IncomingOrderPush.Of(activation.Data) is { } order)
                System.Windows.Application.Current?.Dispatcher.BeginInvoke(
                    () => IncomingOrderOpened?.Invoke(order.OrderId));
            else if (TsdTaskPush.Offer(activation.Data)) TaskOpened?.Invoke();
        };
    }

    /// <summary>True when the presenter reports that system toasts are disabled for this app.</summary>
    public bool SystemNotificationsOff =>
        _presenter is WindowsToastPresenter { Disabled: true };

    public PushInstallations Push { get; }
    public NotificationCenter Center { get; }
    public event Action? TaskOpened;

    /// <summary>Begin push identity and inbox reconciliation after shell startup.</summary>
    public void Start()
    {
        _ = SyncAsync(false);
        // Start may be called again: each call re-syncs registration, but only one inbox loop is
        // ever started.
        _loop ??= Task.Run(InboxLoopAsync);
    }

    public bool Activate(IEnumerable<string> args)
    {
        var handled = false;
        foreach (var arg in args)
            if (arg.StartsWith(PushContract.Protocol(Surface) + ":", StringComparison.OrdinalIgnoreCase))
                handled |= Center.Activate(arg);
        return handled;
    }

    public Task SignOutAsync(Func<Task> clearSession) =>
        Push.SignOutAsync(clearSession);

    private async Task SyncAsync(bool force)
    {
        try { _log.Info("push", $"регистрация: {await Push.SyncAsync(force, _life.Token)}"); }
        catch (Exception e) when (e is not OperationCanceledException) { _log.Warn("push", "регистрация установки не удалась", e); }
    }

    /// <summary>Routes a notification delivered by the OS channel: mail goes to the mail
    /// route; an incoming order is posted without a toast while its view is live.</summary>
    private async Task RouteAsync(AppNotification n, CancellationToken ct)
    {
        try
        {
            if (MailPushModel.Parse(n.Data) is { } mail)
            {
                await PostMailAsync(mail, ct);
                return;
            }
            // While the incoming view is live, the order is recorded without title or body, so no
            // toast is shown.
            if (IncomingOrderPush.Of(n.Data) is not null && (IncomingLive?.Invoke() ?? false))
                n = n with { Title = null, Body = null };
            await Center.PostAsync(n, ct);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _log.Warn("notify", "уведомление не обработано", e);
        }
    }

    /// <summary>OS delivery is an optimization; this ordinary loop pages our own inbox and
    /// acknowledges every event after it is present in local notification history.</summary>
    private async Task InboxLoopAsync()
    {
        while (!_life.IsCancellationRequested)
        {
            try
            {
                // When signed out, the loop keeps running and only skips paging.
                if (await _auth.Sessions.IsSignedInAsync(_life.Token))
                    foreach (var received in await Push.RefreshInboxAsync(5, _life.Token))
                    {
                        var n = AppNotification.FromInbox(received);
                        if (MailPushModel.Parse(n.Data) is { } mail)
                            await PostMailAsync(mail, _life.Token);
                        else
                        {
                            // Only task events are posted with high priority; anything else
                            // from the inbox is recorded without showing a toast.
                            if (TsdTaskPush.Parse(n.Data) is null)
                                n = n with { Title = null, Body = null };
                            else
                                n = n with { High = true };
                            await Center.PostAsync(n, _life.Token);
                        }
                    }
            }
            catch (OperationCanceledException) when (_life.IsCancellationRequested) { break; }
            catch (Exception e) { _log.Warn("push", "inbox не прочитан", e); }
            // The wait follows every pass, including failed ones, so a failure is retried after
            // one minute.
            try { await Task.Delay(InboxEvery, _life.Token); }
            catch (OperationCanceledException) { break; }
        }
    }

    private async Task<PushIdentity?> IdentityAsync(CancellationToken ct)
    {
        if (!await _auth.Sessions.IsSignedInAsync(ct)) return null;
        var owner = await _auth.Sessions.CurrentOwnerIdAsync(ct);
        var sub = await _auth.Sessions.CurrentUserSubAsync(ct);
        // Without both an owner and a sub there is no push identity.
        if (string.IsNullOrEmpty(owner) || string.IsNullOrEmpty(sub)) return null;
        BrandInfo brand = _auth.Sessions.Brand;
        return PushIdentity.Of(SyncRuntime.CloudOf(brand), brand.Domain, owner, sub);
    }

    public void Dispose()
    {
        // The loop is not awaited. It stops at its next wait or inbox call.
        _life.Cancel();
        _wns?.Dispose();
    }

    /// <summary>The work app's mail route. A mail event is first passed to the live mail
    /// context, which may supply the toast to show. It is then posted to the notification
    /// center, with the context's toast or the event's defaults.</summary>
    private async Task PostMailAsync(MailPushEvent mail, CancellationToken ct)
    {
        MailToast? toast = null;
        // MailFor runs on the UI thread. Foreground means the main window is active and not
        // minimized.
        if (MailFor is { } sectionFor && System.Windows.Application.Current is { } app)
            await app.Dispatcher.InvokeAsync(() =>
            {
                var foreground = app.MainWindow is { IsActive: true, WindowState: not System.Windows.WindowState.Minimized };
                toast = sectionFor()?.OnPush(mail, foreground);
            });
        // Without a context toast, title and body stay null and the event's own launch data and
        // collapse key are used.
        await Center.PostAsync(new AppNotification
        {
            Data = toast?.LaunchData ?? MailPushModel.LaunchData(mail),
            Title = toast?.Title,
            Body = toast?.Body,
            CollapseKey = toast?.CollapseKey ?? MailPushModel.CollapseKey(mail),
        }, ct);
    }

    private sealed class NullPresenter : INotificationPresenter
    {
        public void Show(string toastXml, string? tag, string? group,
            DateTimeOffset? expiresAt) { }

        public void Remove(string? tag, string? group) { }
    }
}
