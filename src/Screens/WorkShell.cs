/*
 * Base WPF screen for a work mode. It wraps a two-column body in a shared scaffold: a title, an
 * action strip and a banner stack. The right column shows the open order's detail. Monitor,
 * attention, sync, LAN and mail events are subscribed on Loaded and removed on Unloaded, and each
 * one requests a chrome redraw. A 10-second timer redraws the chrome and keeps the open order's QR
 * presence alive. Opening an order with a QR publishes it as "at_table", and closing, switching or
 * unloading publishes "free". Subclasses supply header actions, the detail host and optional extra
 * banners.
 */
using Garvora.Auth.Aws;
using Garvora.Core.Net;
using Garvora.Core.Models;
using Garvora.Mail.UI;
using Garvora.Orders.Attention;
using Garvora.Orders.Confirm;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using WeldeFen.Voice;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WeldeFen.Screens;

/// <summary>
/// Subclasses build their main content and pass it to SetMain. They open and close orders through
/// OpenOrder, OpenOrderById and CloseOrder, so the presence state stays consistent.
/// </summary>
public abstract class WorkShell : UserControl
{
    // THREAD: UI — chrome + selection state.

    private readonly Grid _body = new();
    private readonly ContentControl _main = new();
    private readonly ContentControl _detail = new();
    private readonly StackPanel _banners = new();
    private readonly StackPanel _actions = new() { Orientation = Orientation.Horizontal };
    /// <summary>
    /// Presence is only checked on this tick. A 60-second pulse therefore goes out on the first
    /// tick at or after 60 s, so pulses come roughly 60 to 70 s apart.
    /// </summary>
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(10) };
    /// <summary>
    /// True while a RenderChrome call is already posted to the dispatcher. Further QueueChrome
    /// calls are dropped until it runs.
    /// </summary>
    private bool _queued;

    protected abstract IEnumerable<UIElement> HeaderActions();
    protected abstract OrderDetailHost DetailHost();

    protected WorkShell(WorkWindow window, WorkSession session, string modeLabel)
    {
        Window = window;
        Session = session;
        // The same chrome as the cashier shell (title, actions, banners — one lifecycle) …
        Scaffold = new ScreenScaffold { Title = "Garvora · " + modeLabel, Actions = _actions, Banners = _banners };
        // … with the detail column split in next to main.
        _body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // A zero width hides the detail column until OpenOrder widens it.
        _body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
        Grid.SetColumn(_detail, 1);
        _body.Children.Add(_main);
        _body.Children.Add(_detail);
        Voice = WorkVoice.For(session);
        Scaffold.Content = Voice.Attach(this, _body, window);
        Content = Scaffold;
        _tick.Tick += (_, _) =>
        {
            PulsePresenceIfDue();
            RenderChrome();
        };
        WorkMail.HeaderWatch(this, window, session, QueueChrome);
        // Subscribing here and unsubscribing in Unloaded keeps the handler pairs balanced. A
        // control loaded more than once therefore never receives the same event twice.
        Loaded += (_, _) =>
        {
            M.NoticesChanged += OnChrome;
            M.WriterTrustChanged += OnChrome;
            M.FeedStateChanged += OnChrome;
            M.OrdersChanged += OnChrome;
            Session.Attention.Changed += QueueChrome;
            Session.SyncStatus.PropertyChanged += OnSync;
            Session.Lan.StatusChanged += QueueChrome;
            Session.Lan.ShiftChat.Changed += OnChatChrome;
            _tick.Start();
            RenderChrome();
        };
        Unloaded += (_, _) =>
        {
            M.NoticesChanged -= OnChrome;
            M.WriterTrustChanged -= OnChrome;
            M.FeedStateChanged -= OnChrome;
            M.OrdersChanged -= OnChrome;
            Session.Attention.Changed -= QueueChrome;
            Session.SyncStatus.PropertyChanged -= OnSync;
            Session.Lan.StatusChanged -= QueueChrome;
            Session.Lan.ShiftChat.Changed -= OnChatChrome;
            // Unloading frees the QR even though the detail view stays in the column.
            ReleasePresence();
            _tick.Stop();
        };
    }

    protected WorkWindow Window { get; }
    protected WorkSession Session { get; }
    protected ScreenScaffold Scaffold { get; }
    /// <summary>
    /// Reads Session.Monitor on every access rather than caching it.
    /// </summary>
    protected OrdersMonitorController M => Session.Monitor;
    protected WorkVoice Voice { get; }
    /// The order being handled right now, if any.
    protected OrderDetailView? OpenDetail => _detail.Content as OrderDetailView;
    protected void SetMain(UIElement content) => _main.Content = content;

    // QR presence: while an order is open its QR is held "at_table", pulsed at
    // ≤60s until the order closes, then released as "free".
    private const long PresencePulseEveryMs = 60_000;
    private OrderSummary? _openPresenceOrder;
    /// <summary>
    /// Zero means nothing has been published yet, so the next due check publishes at once.
    /// </summary>
    private long _lastPresencePulseAt;

    public void OpenOrder(OrderSummary o)
    {
        // Presence belongs to the owner's *open order*: a different order releases
        // the previous one first (a late Close must not free its new holder).
        if (_openPresenceOrder is { QrCode: { Length: > 0 } } prev
            && !string.Equals(prev.QrCode, o.QrCode, StringComparison.Ordinal))
        {
            // Runs only when the new order's QR differs. Reopening an order at the same QR keeps
            // its presence without sending a "free" in between.
            ReleasePresence();
        }
        Session.Attention.MarkSeen(o.OrderId);
        Session.Incoming?.MarkSeen(o.OrderId);
        M.OpenOrder(o);
        _detail.Content = new OrderDetailView(Session, o, DetailHost());
        // Example: at 1400 px wide the column is 560 px; at 800 px wide the 420 px floor applies.
        _body.ColumnDefinitions[1].Width = new GridLength(Math.Max(420, ActualWidth * 0.4));
        _openPresenceOrder = o;
        // The reset lets the timer publish on its next tick if no publish happens just below, for
        // example when the user is only known later.
        _lastPresencePulseAt = 0;
        if (!string.IsNullOrWhiteSpace(o.QrCode) && Session.Me is { } me)
        {
            Session.Lan.PublishPresence(
                o.LocationId, me.Sub, me.Name, o.QrCode!, o.QrCodeName ?? o.QrCode, "at_table");
            _lastPresencePulseAt = Environment.TickCount64;
        }
    }

    public void CloseOrder()
    {
        ReleasePresence();
        _detail.Content = null;
        _body.ColumnDefinitions[1].Width = new GridLength(0);
        M.CloseDetail();
    }

    /// Keep the QR entry alive while the detail is open.
    private void PulsePresenceIfDue()
    {
        // Pulsing needs both a non-empty QR and a signed-in user. Otherwise nothing is sent.
        if (_openPresenceOrder is not { QrCode: { Length: > 0 } } order || Session.Me is not { } me)
            return;
        long now = Environment.TickCount64;
        // Example: last pulse at 100000 ms and now at 150000 ms gives a 50000 ms gap, so it skips.
        // At 170000 ms it publishes.
        if (_lastPresencePulseAt != 0 && now - _lastPresencePulseAt < PresencePulseEveryMs)
            return;
        Session.Lan.PublishPresence(
            order.LocationId, me.Sub, me.Name, order.QrCode!, order.QrCodeName ?? order.QrCode, "at_table");
        _lastPresencePulseAt = now;
    }

    private void ReleasePresence()
    {
        if (_openPresenceOrder is { QrCode: { Length: > 0 } } order
            && Session.Me is { } me)
        {
            Session.Lan.PublishPresence(
                order.LocationId, me.Sub, me.Name, order.QrCode!, order.QrCodeName ?? order.QrCode, "free");
        }
        // Cleared even when nothing was published, so later ticks stop pulsing.
        _openPresenceOrder = null;
        _lastPresencePulseAt = 0;
    }

    /// From an order / attention card: resolve the summary even if the order was
    /// paid off the top of the list.
    protected void OpenOrderById(string orderId) => OpenOrderByIdAsync(orderId);

    /// Desktop notification → the same search.
    public void OpenOrderFromNotification(string orderId) => OpenOrderById(orderId);

    /// <summary>
    /// OpenOrderStep.Resolve picks each step from the current list, its loading flag and whether a
    /// refresh already happened. The refreshed flag is passed in, so that refresh can be requested
    /// once. The loop gives up silently after 20 attempts, which with only waits is about 5
    /// seconds.
    /// </summary>
    private async Task OpenOrderByIdAsync(string orderId)
    {
        bool refreshed = false;
        for (int attempts = 0; attempts < 20; attempts++)
        {
            switch (OpenOrderStep.Resolve(orderId, M.Orders.Orders, M.Orders.Loading, refreshed))
            {
                case OpenOrderStep.Found f:
                    OpenOrder(f.Order);
                    return;
                case OpenOrderStep.Refresh:
                    refreshed = true;
                    await M.RefreshAsync();
                    break;
                case OpenOrderStep.Wait:
                    await Task.Delay(250);
                    break;
                default: // NotFound — already refreshed once.
                    return;
            }
        }
    }

    /// <summary>
    /// Finishing a payment pops the payment view and then closes the order, which also frees its
    /// QR.
    /// </summary>
    protected void OpenPayment(OrderSummary o) =>
        Window.Push(new PaymentView(Session, o, back: () => Window.Pop(), done: () => { Window.Pop(); CloseOrder(); }), "payment");

    /// Extra banners a specific mode contributes (fiscal, pre-print).
    protected virtual IEnumerable<UIElement> ExtraBanners() => [];

    /// <summary>
    /// These overloads adapt each event's signature to QueueChrome. Payloads are ignored because
    /// RenderChrome rereads all state.
    /// </summary>
    private void OnChrome(IReadOnlyList<UnconfirmedNotice> _) => QueueChrome();
    private void OnChrome(WriterTrust? _) => QueueChrome();
    private void OnChatChrome(ShiftChatState _) => QueueChrome();
    private void OnChrome(WsState _) => QueueChrome();
    private void OnChrome(OrdersUi _) => QueueChrome();
    private void OnSync(object? sender, PropertyChangedEventArgs e) => QueueChrome();

    protected void QueueChrome()
    {
        if (_queued) return;
        _queued = true;
        // The flag is cleared before rendering, so an event raised during the render queues a
        // fresh pass.
        Dispatcher.BeginInvoke(() => { _queued = false; RenderChrome(); });
    }

    /// <summary>
    /// Rebuilds both strips from scratch on every call. Actions appear in this order: read-only
    /// warning, network badge, feed badge, subclass actions, mail entry, settings.
    /// </summary>
    protected void RenderChrome()
    {
        _actions.Children.Clear();
        if (M.WriterTrust is WriterTrust.ReadOnly)
            _actions.Children.Add(WithMargin(
                Ux.Pill("⚠ " + OrdersStrings.StaffAccessWarning, 0xFFDC2626u, "writer-trust-chip")));
        // Point network indicator, before the mail entry.
        _actions.Children.Add(PointNetworkBadge.Build(
            Session.Lan.Status,
            PointNetworkStrings.ForLocale(Session.Locale),
            OpenPointNetwork));
        _actions.Children.Add(WithMargin(FeedBadge()));
        foreach (var extra in HeaderActions())
            _actions.Children.Add(extra);
        if (WorkMail.Entry(Window, Session) is { } mail)
            _actions.Children.Add(mail);
        _actions.Children.Add(Ux.IconButton("\uE713", WorkStrings.Settings, null, onClick: OpenSettings));

        _banners.Children.Clear();
        if (AttentionViews.Banner(Session.Attention, OpenOrderById) is { } attention)
            _banners.Children.Add(attention);
        if (Session.SyncStatus.Banner is { } banner)
        {
            var kind = banner.Tone switch
            {
                SyncBannerTone.Stuck => StateBannerKind.Error,
                _ => StateBannerKind.Warning
            };
            // Example: 3 waiting and 2 failed items show a count of 5.
            int pending = Session.SyncStatus.Status.Waiting + Session.SyncStatus.Status.Failed;
            _banners.Children.Add(new StateBanner
            {
                Kind = kind,
                Text = banner.Text,
                Count = pending,
                Command = new RelayCommand(() =>
                {
                    // Retries every queued item except Writer and Tab kinds without awaiting them,
                    // then kicks the sync loop.
                    foreach (var item in Session.SyncStatus.Items.Where(i => i.Kind != SyncQueueKind.Writer && i.Kind != SyncQueueKind.Tab))
                        _ = Session.SyncStatus.RetryAsync(item);
                    Session.Sync.Kick();
                })
            }.TestId("offline-queue-bar"));
        }
        foreach (var n in M.Notices)
            _banners.Children.Add(Notice(n));
        foreach (var extra in ExtraBanners())
            _banners.Children.Add(extra);
    }

    private FrameworkElement FeedBadge()
    {
        // "· <age>" while offline is an offline indicator — never read as fresh.
        var ui = M.Orders;
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Polling mode, or an error with a known last sync, shows an age pill. It is grey without
        // an error and amber with one, and falls back to the Offline label when no age label is
        // produced.
        if (ui.PollingMode || (ui.Error is not null && ui.SyncedAtMs.HasValue))
            return Ux.Pill(LivePolling.SyncAgeLabel(now, ui.SyncedAtMs, M.Strings) ?? OrdersStrings.Offline,
                ui.Error is null ? 0xFF6B7280u : 0xFFF59E0Bu, "sync-age-badge");
        // Otherwise the live feed state decides: Up is green Live, AuthFail is amber, and any
        // other state is red Offline.
        return M.FeedState switch
        {
            WsState.Up => Ux.Pill(OrdersStrings.Live, 0xFF10B981u, null),
            WsState.AuthFail => Ux.Pill(OrdersStrings.AuthFailed, 0xFFF59E0Bu, null),
            _ => Ux.Pill(OrdersStrings.Offline, 0xFFEF4444u, null)
        };
    }

    private UIElement Notice(UnconfirmedNotice n)
    {
        var row = Ux.Row();
        // A retry button appears only for notices carrying a Retry. Dismiss is always offered.
        if (n.Retry is not null)
            row.Children.Add(Ux.Button(WorkStrings.Retry, "unconfirmed-retry-" + n.Id,
                onClick: () => M.RetryNotice(n.Id)));
        var dismiss = Ux.Button(OrdersStrings.NoticeDismiss, "unconfirmed-dismiss-" + n.Id,
            onClick: () => M.DismissNotice(n.Id));
        dismiss.Margin = new Thickness(6, 0, 0, 0);
        row.Children.Add(dismiss);
        var banner = new Border
        {
            Background = Ux.Rgb(0xDC2626, 0.10), BorderBrush = Ux.Rgb(0xDC2626, 0.5), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 6, 6, 6), Margin = new Thickness(12, 4, 12, 4),
            Child = Ux.Split(Ux.Text("⚠ " + n.Shown, "Garvora.Text.Body", Ux.Rgb(0xB91C1C)), row)
        };
        // Each notice gets its own group and button ids built from its Id, so several notices can
        // be shown at once.
        return Ux.Group("unconfirmed-notice-" + n.Id, banner, n.Shown);
    }

    protected void OpenPointNetwork() =>
        Window.Push(new PointNetworkView(Session, back: () => Window.Pop()), "point-network");

    protected void OpenShiftChat()
    {
        Window.Push(new ShiftChatView(Session, () => Window.Pop()), "shift-chat");
    }

    private void OpenSettings() =>
        Window.Push(new SettingsView(Window, Session, back: () => Window.Pop()), "settings");

    /// <summary>
    /// Sets an 8-unit right margin on the element it receives and returns that same element, for
    /// spacing in the horizontal action strip.
    /// </summary>
    private static FrameworkElement WithMargin(FrameworkElement e) { e.Margin = new Thickness(0, 0, 8, 0); return e; }
}
