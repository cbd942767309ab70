using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Auth.Aws;
using Garvora.Orders.Attention;
using Garvora.Sync;
using Garvora.UI.Adaptive;
using Garvora.UI.Chrome;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using WeldeFen.Voice;

namespace WeldeFen.Screens;

/// <summary>
/// Корпус рабочего режима официанта и монитора: шапка с действиями роли, полоска sync-банка и
/// заказов, живой звонок и квиток, появляющаяся справа панель заказа.
/// </summary>
public abstract class WorkShell : UserControl
{
    readonly Grid _body = new();
    readonly ContentControl _main = new();
    readonly ContentControl _detail = new();
    readonly StackPanel _banners = new();
    readonly StackPanel _actions = new() { Orientation = Orientation.Horizontal };
    readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(10) };
    bool _queued;

    protected WorkShell(WorkWindow window, WorkSession session, string modeLabel)
    {
        Window = window;
        Session = session;
        Scaffold = new ScreenScaffold { Title = "Garvora · " + modeLabel, Actions = _actions, Banners = _banners };
        _body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0) });
        Grid.SetColumn(_detail, 1);
        _body.Children.Add(_main);
        _body.Children.Add(_detail);
        Voice = WorkVoice.For(session);
        Scaffold.Content = Voice.Attach(this, _body, window);
        Content = Scaffold;

        // Repaints every ten seconds so time-based labels like the sync age badge keep moving
        // without any event.
        _tick.Tick += (_, _) => RenderChrome();
        Loaded += (_, _) =>
        {
            M.NoticesChanged += OnChrome;
            M.WriterTrustChanged += OnChrome;
            M.FeedStateChanged += OnChrome;
            M.OrdersChanged += OnChrome;
            Session.Attention.Changed += QueueChrome;
            Session.SyncStatus.PropertyChanged += OnSync;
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
            _tick.Stop();
        };
    }

    protected WorkWindow Window { get; }
    protected WorkSession Session { get; }
    protected ScreenScaffold Scaffold { get; }
    /// <summary>
    /// Short alias for the session's monitor controller, used throughout.
    /// </summary>
    protected Orders.State.OrdersMonitorController M => Session.Monitor;
    protected WorkVoice Voice { get; }
    protected OrderDetailView? OpenDetail => _detail.Content as OrderDetailView;

    protected void SetMain(UIElement content) => _main.Content = content;

    public void OpenOrder(Core.Models.OrderSummary o)
    {
        Session.Attention.MarkSeen(o.OrderId);
        M.OpenOrder(o);
        _detail.Content = new OrderDetailView(Session, o, DetailHost());
        // The side panel takes 40% of the current width but never less than 420: at 800 wide it
        // gets 420, at 1500 it gets 600.
        _body.ColumnDefinitions[1].Width = new GridLength(Math.Max(420, ActualWidth * 0.4));
    }

    public void CloseOrder()
    {
        _detail.Content = null;
        _body.ColumnDefinitions[1].Width = new GridLength(0);
        // The view and column are dropped first, then the monitor is told the detail is closed.
        M.CloseDetail();
    }

    /// <summary>Открыть заказ по id — тосты и системные ссылки несут только идентификатор.</summary>
    protected void OpenOrderById(string orderId) => _ = OpenOrderByIdAsync(orderId);

    /// <summary>
    /// Заказ мог появиться после открытия. Список доснимается, затем раскрывается квиток:
    /// если заказа нет даже там — тихо остаёмся в общем виде.
    /// </summary>
    async Task OpenOrderByIdAsync(string orderId)
    {
        var refreshed = false;
        // Capped at 20 rounds; with 250 ms waits that is about five seconds of waiting plus one
        // refresh before giving up.
        for (var i = 0; i < 20; i++)
        {
            switch (OpenOrderStep.Resolve(orderId, M.Orders.Orders, M.Orders.Loading, refreshed))
            {
                case OpenOrderStep.Found f:
                    OpenOrder(f.Order);
                    return;
                case OpenOrderStep.Refresh:
                    // Set before the await, so the resolver can tell a list that was already
                    // reloaded from one that was not.
                    refreshed = true;
                    await M.RefreshAsync();
                    continue;
                case OpenOrderStep.Wait:
                    await Task.Delay(250);
                    continue;
                // Any other step means the order is not there; the shell stays on its general view
                // without a message.
                default:
                    return;
            }
        }
    }

    protected void OpenPayment(Core.Models.OrderSummary o)
    {
        // Cancel just pops the payment screen; completion also closes the order panel behind it.
        Window.Push(new PaymentView(Session, o, () => Window.Pop(), () =>
        {
            Window.Pop();
            CloseOrder();
        }), "payment");
    }

    /// <summary>Дополнительные полоски под шапкой.</summary>
    protected virtual IEnumerable<UIElement> ExtraBanners() => [];
    protected abstract IEnumerable<UIElement> HeaderActions();
    protected abstract OrderDetailHost DetailHost();

    /// <summary>
    /// Generic so one handler fits model events with different argument types.
    /// </summary>
    void OnChrome<T>(T _) => QueueChrome();
    void OnSync(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => QueueChrome();

    protected void QueueChrome()
    {
        // Bursts of events in one dispatcher turn collapse into a single repaint; the flag is
        // cleared just before that repaint runs.
        if (_queued) return;
        _queued = true;
        Dispatcher.BeginInvoke(() =>
        {
            _queued = false;
            RenderChrome();
        });
    }

    protected void RenderChrome()
    {
        // Header and banners are rebuilt from scratch each time, so every element is recreated on
        // each repaint.
        _actions.Children.Clear();
        if (M.WriterTrust == WriterTrust.WriterAccessMissing)
            _actions.Children.Add(WithMargin(Ux.Pill("⚠ " + OrdersStrings.StaffAccessWarning, 0xFFDC2626, id: "writer-trust-chip")));
        _actions.Children.Add(WithMargin(FeedBadge()));
        foreach (var a in HeaderActions()) _actions.Children.Add(a);
        _actions.Children.Add(Ux.IconButton("\ue713", WorkStrings.Settings, null, OpenSettings));

        _banners.Children.Clear();
        if (AttentionViews.Banner(Session.Attention, OpenOrderById) is { } attention) _banners.Children.Add(attention);
        if (Session.SyncStatus.Banner is { } b)
        {
            var kind = b.Tone switch
            {
                SyncBannerTone.Warning => StateBannerKind.Warning,
                SyncBannerTone.Error => StateBannerKind.Error,
                _ => StateBannerKind.Warning,
            };
            // The count shows both items still waiting and items that failed.
            var n = Session.SyncStatus.Status.Waiting + Session.SyncStatus.Status.Failed;
            _banners.Children.Add(new StateBanner
            {
                Kind = kind,
                Text = b.Text,
                Count = n,
                Command = new RelayCommand(() =>
                {
                    // Items already sending or sent are skipped; every other item is retried, then
                    // the sync loop is nudged.
                    foreach (var i in Session.SyncStatus.Items.Where(i => i.Kind is not (SyncQueueKind.Sending or SyncQueueKind.Sent)))
                        _ = Session.SyncStatus.RetryAsync(i);
                    Session.Sync.Kick();
                }),
            }.TestId("offline-queue-bar"));
        }

        foreach (var n in M.Notices)
            _banners.Children.Add(Notice(n));
        foreach (var e in ExtraBanners()) _banners.Children.Add(e);
    }

    FrameworkElement FeedBadge()
    {
        var orders = M.Orders;
        // Polling, or an error with a previous sync time, shows the age of the last sync instead
        // of the socket state; grey when there is no error, amber when there is.
        if (orders.PollingMode || orders.Error is not null && orders.SyncedAtMs is not null)
            return Ux.Pill(Orders.Logic.LivePolling.SyncAgeLabel(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), orders.SyncedAtMs, M.Strings) ?? OrdersStrings.Offline,
                orders.Error is null ? 0xFF6B7280 : 0xFFF59E0B, "sync-age-badge");
        return M.FeedState switch
        {
            Core.Net.WsState.Open => Ux.Pill(OrdersStrings.Live, 0xFF10B981),
            Core.Net.WsState.AuthFailed => Ux.Pill(OrdersStrings.AuthFailed, 0xFFF59E0B),
            _ => Ux.Pill(OrdersStrings.Offline, 0xFFEF4444),
        };
    }

    UIElement Notice(Orders.Confirm.UnconfirmedNotice n)
    {
        var actions = Ux.Row();
        if (n.Retry is not null)
            actions.Children.Add(Ux.Button(WorkStrings.Retry, "unconfirmed-retry-" + n.Id, () => M.RetryNotice(n.Id)));
        var dismiss = Ux.Button(OrdersStrings.NoticeDismiss, "unconfirmed-dismiss-" + n.Id, () => M.DismissNotice(n.Id));
        dismiss.Margin = new Thickness(6, 0, 0, 0);
        actions.Children.Add(dismiss);
        var box = new Border
        {
            Background = Ux.Rgb(0xDC2626, .1),
            BorderBrush = Ux.Rgb(0xDC2626, .5),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 6, 6, 6),
            Margin = new Thickness(12, 4, 12, 4),
            Child = Ux.Split(Ux.Text("⚠ " + n.Message, color: Ux.Rgb(0xB91C1C)), actions),
        };
        // The notice id goes into every test id, so several notices can be told apart.
        return Ux.Group("unconfirmed-notice-" + n.Id, box, n.Message);
    }

    void OpenSettings() => Window.Push(new SettingsView(Window, Session, () => Window.Pop()), "settings");

    static FrameworkElement WithMargin(FrameworkElement e)
    {
        e.Margin = new Thickness(0, 0, 8, 0);
        return e;
    }
}
