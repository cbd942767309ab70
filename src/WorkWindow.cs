namespace WeldeFen;

using Garvora.Auth;
using Garvora.Core.Models;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Core.Telemetry;
using Garvora.Mail.UI.Core;
using Garvora.Mail.UI.Host;
using Garvora.UI.Controls;
using Garvora.UI.Preferences;
using Garvora.UI.Strings;
using WeldeFen.Incoming;
using WeldeFen.Lan;
using WeldeFen.Screens;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

/// <summary>The only window of the app. Owns the route — one place decides where the user is: sign-in → mode picker →
/// the mode's own layout. Only its own sockets are handed down; screens never reach for the host.</summary>
public sealed class WorkWindow : Window
{
    private readonly AuthServices _auth;
    private readonly AppDataLayout _layout;
    private readonly UiPreferencesStore _uiPrefs;
    private readonly ErrorTelemetry _telemetry;
    private readonly ICoreLog _log;
    private readonly WorkOptions _options;
    private readonly WorkPrefs _prefs;
    private readonly Stack<object> _stack = [];
    private SignInHost? _signIn;
    private WorkSession? _session;
    private readonly WorkNotifications _notifications;
    private bool _reauth;
    private MailPushTarget? _pendingMail;

    public WorkWindow(AuthServices auth, AppDataLayout layout, UiPreferencesStore uiPrefs,
        ErrorTelemetry telemetry, ICoreLog log, WorkOptions options)
    {
        _auth = auth;
        _layout = layout;
        _uiPrefs = uiPrefs;
        _telemetry = telemetry;
        _log = log;
        _options = options;
        _prefs = new WorkPrefs(Path.Combine(layout.Root, "work-prefs.json"));
        // The override replaces the stored mode before the first route is decided, so the first
        // screen follows it.
        if (options.ModeOverride is { } mode)
        {
            _prefs.Mode = mode;
        }

        Title = "Garvora Team";
        Width = 1280;
        Height = 820;
        MinWidth = 720;
        MinHeight = 560;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        if (options.StartMinimized)
        {
            WindowState = WindowState.Minimized;
        }

        _notifications = new WorkNotifications(auth, layout, Program.Version, log);
        // Posted to the dispatcher because OpenTsdTask reads and changes Content and the screen
        // stack.
        _notifications.TaskOpened += () => Dispatcher.BeginInvoke(OpenTsdTask);
        // With no live session there is nothing to build mail for, so the notifications get null.
        _notifications.MailFor = () => _session is { } current ? WorkMail.For(this, current) : null;
        _notifications.MailOpened += target =>
        {
            _pendingMail = target;
            OpenPendingMail();
        };
        _notifications.IncomingOrderOpened += OpenIncomingOrder;
        _notifications.IncomingLive = () => _session?.Incoming is not null;
        // Posted to the dispatcher, since the handler builds UI and pushes it over the current
        // screen.
        auth.Sessions.SessionDormant += () => Dispatcher.BeginInvoke(OnSessionDormant);
        Loaded += async (_, _) => await StartAsync();
        // Notifications are disposed before the session ends. The session ends without a wipe, so
        // drafts and local network data survive closing.
        Closed += async (_, _) =>
        {
            _notifications.Dispose();
            await EndSessionAsync();
        };
        Activated += (_, _) => _session?.Monitor.SetForeground(true);
        // Losing focus while still visible counts as foreground. Only a minimized window counts as
        // background.
        Deactivated += (_, _) => _session?.Monitor.SetForeground(WindowState != WindowState.Minimized);
    }

    public static string AppTitle => WorkStrings.AppTitle;

    /// <summary>The launch activation's arguments, handed to the notifications once the window has started.</summary>
    public string[] LaunchArgs { get; set; } = [];

    /// <summary>The social-login callback pending at cold start: the sign-in host finishes it once it exists.</summary>
    public string? PendingCallback { get; set; }

    public UiPreferencesStore UiPreferences => _uiPrefs;
    public AppDataLayout Layout => _layout;
    public ICoreLog Log => _log;
    public WorkPrefs Prefs => _prefs;
    public ErrorTelemetry Telemetry => _telemetry;
    public bool SystemNotificationsOff => _notifications.SystemNotificationsOff;

    private async Task StartAsync()
    {
        // Signing out before the restore means the restore finds nothing and the route lands on
        // sign-in.
        if (_options.SignOutFirst)
        {
            await _auth.Gateway.SignOutAsync();
        }

        await _auth.Sessions.RestoreAsync();
        await ShowCurrentAsync();
        // The pending callback is only completed when the route ended on sign-in. If the user was
        // already signed in or still has to pick a mode, it is not used here.
        if (PendingCallback is not null && _signIn is not null)
        {
            await _signIn.Flow.CompleteSocialAsync(PendingCallback);
        }

        // Launch arguments go last so that a notification click finds the route and any session
        // already in place.
        _notifications.Activate(LaunchArgs);
    }

    /// <summary>Second launch of the same app: a social-login callback or a notification click carried in the activation arguments.</summary>
    public async void OnActivated(string[] args)
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
        // Only a callback with the social scheme, and only while sign-in is showing. All arguments
        // still go to the notifications below.
        if (args.FirstOrDefault(a => a.StartsWith(Program.Social.Scheme + "://", StringComparison.OrdinalIgnoreCase)) is { } callback && _signIn is not null)
        {
            await _signIn.Flow.CompleteSocialAsync(callback);
        }

        _notifications.Activate(args);
    }

    /// <summary>Raise the TSD host without yanking the screen the user is on: an open TSD host just opens the task, and a TSD mode
    /// with screens pushed over it is left alone.</summary>
    private void OpenTsdTask()
    {
        // No TSD task while signing in or before a mode is chosen.
        if (_signIn is not null || _prefs.Mode is null)
        {
            return;
        }

        if (Content is TsdModeHost host)
        {
            host.Open();
        }
        else if (!(_prefs.Mode == WorkMode.Tsd && _stack.Count > 0))
        {
            Push(new TsdModeHost(this, _auth, _layout, _log, overlay: true), "tsd-mode-host");
        }
    }

    public async Task ShowCurrentAsync()
    {
        if (_prefs.Mode is not { } mode)
        {
            // The picker's choice re-enters the routing. The returned task is deliberately not
            // awaited.
            Navigate(new ModePickerScreen(m => { _prefs.Mode = m; _ = ShowCurrentAsync(); }), "mode-picker");
            return;
        }

        if (!await _auth.Sessions.IsSignedInAsync())
        {
            // A live session whose sign-in is gone is wiped, as on sign-out. With no session,
            // nothing happens.
            await EndSessionAsync(_session is not null);
            _signIn = new SignInHost(_auth, async () => await ShowCurrentAsync());
            Navigate(_signIn, "sign-in");
            return;
        }

        // Clearing the sign-in host marks the route as past sign-in. The TSD, mail and dormant
        // handlers all check this.
        _signIn = null;
        _notifications.Start();
        if (mode == WorkMode.Tsd)
        {
            // TSD mode runs without a WorkSession, so a session left from another mode is ended
            // (not wiped).
            await EndSessionAsync();
            Navigate(new TsdModeHost(this, _auth, _layout, _log, overlay: false), "tsd-mode-host");
            return;
        }

        // The same mode keeps its session. Leaving the picker for the same mode does not restart
        // anything.
        if (_session is null || _session.Mode != mode)
        {
            await EndSessionAsync();
            WorkLanPersonGuard.EnsurePersonScope(_layout.Root, _auth.Sessions.CachePersonKey, Garvora.Sync.LanRuntime.ReplicaDirOf(_layout));
            _session = new WorkSession(_auth, _layout, mode, _prefs, _log);
            // A failed start is logged and reported, but the session is kept and its screen is
            // still shown. Cancellation propagates.
            try
            {
                await _session.StartAsync();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log.Error("session", "старт сессии", ex);
                _telemetry.Capture(ex, "work.session-start");
            }

            // Reached only for a newly built session, so the ring handlers are attached once per
            // session.
            if (_session.Incoming is { } watcher)
            {
                watcher.RingStarted += order => Dispatcher.BeginInvoke(() => OnIncomingRing(order));
                watcher.RepeatDue += () => Dispatcher.BeginInvoke(() => IncomingViews.PlayArrival(_prefs));
            }
        }

        if (mode == WorkMode.Monitor)
        {
            Navigate(new MonitorScreen(this, _session), "monitor");
        }
        else
        {
            Navigate(new HomeScreen(this, _session), "home");
        }

        // A mail tap that came during sign-in or the picker is opened here, once a screen is in
        // place.
        OpenPendingMail();
    }

    /// <summary>The session was pronounced dead mid-shift: sign-in is pushed over the current screen. The same person carries on
    /// with the kept session; a different person gets a fresh session under their own name.</summary>
    private void OnSessionDormant()
    {
        // Only one re-auth overlay at a time, none over a regular sign-in, and none without a
        // session to keep.
        if (_reauth || _signIn is not null || _session is null)
        {
            return;
        }

        _reauth = true;
        // Taken before the sign-in so the person who signs in can be compared with the one who
        // left.
        string? person = _auth.Sessions.CachePersonKey;
        var host = new SignInHost(_auth, async () =>
        {
            _reauth = false;
            _signIn = null;
            // The same person gets the kept session back and refreshed. Anyone else gets it wiped
            // and a fresh one under their own name.
            if (_auth.Sessions.CachePersonKey == person && _session is { } keep)
            {
                Pop();
                _ = keep.Monitor.RefreshAsync();
                _ = keep.ReloadTablesAsync();
                keep.Lan.RetryBindIfNeeded();
                return;
            }

            await EndSessionAsync(true);
            await ShowCurrentAsync();
        });
        _signIn = host;
        // Back leaves the overlay without signing in. The kept session stays as it was, and a
        // later dormant event can raise the overlay again.
        Button back = Ux.Button("← " + UiStrings.Back, null, () => { _reauth = false; _signIn = null; Pop(); }, kind: ButtonKind.Normal, compactByDefault: true);
        back.HorizontalAlignment = HorizontalAlignment.Left;

        var reason = Ux.Text(RecoveryStrings.Session, "Garvora.Text.Body", muted: true);
        reason.Margin = new(0, 8, 0, 0);
        var header = new StackPanel { Margin = new(12, 8, 12, 4) };
        header.Children.Add(back);
        header.Children.Add(reason);
        var overlay = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        overlay.Children.Add(header);
        overlay.Children.Add(host);
        _log.Info("session", "вход отвергнут посреди работы — вход поверх экрана");
        // Pushed rather than navigated: Navigate would clear the stack and reset _reauth.
        Push(overlay, "sign-in-reauth");
    }

    /// <summary>A paying order rang: sound per the device setting, then — only while the window is not in front — a local
    /// notification, silent when the sound already played.</summary>
    private void OnIncomingRing(OrderSummary order)
    {
        WorkIncoming? incoming = _session?.Incoming;
        if (incoming is null)
        {
            return;
        }

        // The sound follows the setting whether or not the window is in front.
        IncomingViews.PlayArrival(_prefs);
        if (IsActive && WindowState != WindowState.Minimized)
        {
            return;
        }

        IncomingOrdersStrings s = incoming.Strings;
        IncomingRow? row = incoming.Rows().FirstOrDefault(r => r.OrderId == order.OrderId);
        string? place = row is null ? null : IncomingOrders.Place(row, s);
        var push = new IncomingOrderPush(order.OrderId, order.OrderNumber.ToString(CultureInfo.InvariantCulture), place);
        _notifications.Center.PostAsync(new()
        {
            Data = IncomingOrderPush.LocalData(order.OrderId, order.OrderNumber, place),
            Title = push.Title(s),
            Body = place ?? s.NotifBody,
            CollapseKey = "order:" + order.OrderId,
            High = true,
            Silent = _prefs.IncomingSound != IncomingSoundMode.Off
        });
    }

    /// <summary>We were brought forward by tapping an order notification, possibly from minimized: back to the home screen and open that order.</summary>
    private void OpenIncomingOrder(string orderId)
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
        if (_session is null || _signIn is not null)
        {
            return;
        }

        // Unwinds pushed screens until the home screen or the bottom of the stack. Only a
        // WorkShell left there opens the order.
        while (_stack.Count > 0 && Content is not HomeScreen)
        {
            Pop();
        }

        if (Content is WorkShell shell)
        {
            shell.OpenOrderFromNotification(orderId);
        }
    }

    /// <summary>A mail notification we raised was tapped: with a live session open the target's thread; otherwise it stays pending.</summary>
    private void OpenPendingMail()
    {
        if (_pendingMail is not { } target || _session is null || _signIn is not null)
        {
            return;
        }

        // Cleared before opening so the same target is never opened twice.
        _pendingMail = null;
        WorkMail.Open(this, _session, target);
    }

    /// <summary>The mode button in the home bar: drop the chosen mode and show the picker, keeping the session.</summary>
    public async Task ResetModeAsync()
    {
        // ShowCurrentAsync returns at the picker before touching the session, so the session
        // survives the mode reset.
        _prefs.Mode = null;
        await ShowCurrentAsync();
    }

    /// <summary>The other mode's own button: switch straight, no picker in between. The caller confirms.</summary>
    public async Task ChangeModeAsync(WorkMode mode)
    {
        _prefs.Mode = mode;
        await ShowCurrentAsync();
    }

    /// <summary>Exit the session and go back to sign-in. Unread mail blocks the exit until the user confirms.</summary>
    public async Task SignOutAsync()
    {
        // Declining leaves the session, drafts and sign-in untouched.
        if (!await MailSignOut.ConfirmAsync(this, WorkMail.Existing(_session), WorkStrings.SignOut))
        {
            return;
        }

        // Done before EndSessionAsync, which drops the session reference.
        if (_session?.Incoming is { } incoming)
        {
            await incoming.SignOutAsync();
        }

        _pendingMail = null;
        await EndSessionAsync(wipe: true);
        // The gateway sign-out is handed to the notifications to run as part of their own
        // sign-out, after the session is gone.
        await _notifications.SignOutAsync(() => _auth.Gateway.SignOutAsync());
        await ShowCurrentAsync();
    }

    public void Navigate(UIElement screen, string route)
    {
        // Navigating drops every pushed screen, including a re-auth overlay. That is why _reauth
        // is cleared with it.
        _reauth = false;
        _stack.Clear();
        Content = screen;
        _telemetry.AddBreadcrumb("navigation", route);
        _log.Info("nav", route);
    }

    public void Push(UIElement screen, string route)
    {
        // The exact current content is kept, so Pop restores it unchanged.
        _stack.Push(Content!);
        Content = screen is ScreenScaffold ? screen : new ScreenScaffold { ShowHeader = false, Content = screen };
        _telemetry.AddBreadcrumb("navigation", route);
    }

    public void Pop()
    {
        if (_stack.Count > 0)
        {
            Content = _stack.Pop();
        }
    }

    private async Task EndSessionAsync(bool wipe = false)
    {
        WorkSession? session = _session;
        // Cleared before any await, so handlers running during teardown see no session and a
        // second call does not end it again.
        _session = null;
        if (session is not null)
        {
            // A wipe clears drafts, local network data and mail. Each step is caught on its own so
            // one failure does not skip the rest.
            if (wipe)
            {
                try
                {
                    await session.Drafts.ClearAllAsync();
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _log.Warn("session", "очистка черновиков", ex);
                }

                try
                {
                    await session.Lan.StopAndWipeAsync();
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _log.Warn("session", "очистка сети точки", ex);
                }

                WorkMail.SignOut(session);
            }
            else
            {
                WorkMail.Existing(session)?.Dispose();
            }

            try
            {
                // Disposal runs whether or not the wipe steps failed.
                await session.DisposeAsync();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log.Warn("session", "остановка сессии", ex);
            }
        }
    }
}
