/*
 * Builds the LAN status UI: a compact clickable badge for the top bar, and a detail view that
 * lists status, leader, bridge, a summary card and peers. Both pass the status reason through
 * PointNetworkStrings.BadgeKindOf and use the result to pick a color and a glyph. The view listens
 * to the session's Lan.StatusChanged and a 5-second timer only while it is loaded. Each render
 * clears the body and rebuilds it from the current status snapshot. Bursts of status events are
 * merged, so only one pending render is posted to the dispatcher.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Sync;
using Garvora.UI.Controls;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

// POINT_NETWORK / LAN matrix: status, leader, bridge, peers, role.
// Runtime data from WorkSession.Lan.Status.

/// <summary>Compact top-bar badge; opens POINT_NETWORK.</summary>
public static class PointNetworkBadge
{
    // ARGB constants (0xAARRGGBB as uint).
    private const uint ColorOk = 0xFF16A34A;      // green - cloud + LAN online
    private const uint ColorLanOnly = 0xFF0284C7; // blue - LAN only, differs from green OK
    private const uint ColorWarn = 0xFFD97706;    // orange - disabled / not on wifi / no grant / denied
    private const uint ColorError = 0xFFDC2626;   // red - wifi-isolated
    private const uint ColorNeutral = 0xFF6B7280; // gray - other states

    /// <summary>
    /// The color switch checks the badge kind first, so a CloudAndLan or LanOnly kind stays green
    /// or blue even when Isolated is set. After that, isolation gives red, the four named reasons
    /// give orange, and anything else gives gray.
    /// </summary>
    public static Button Build(LanStatus status, PointNetworkStrings s, System.Action onClick)
    {
        var kind = PointNetworkStrings.BadgeKindOf(status.Reason);
        uint color = kind switch
        {
            PointNetworkBadgeKind.CloudAndLan => ColorOk,
            PointNetworkBadgeKind.LanOnly => ColorLanOnly,
            _ when status.Isolated || status.Reason == "wifi_isolated" => ColorError,
            _ when status.Reason is "disabled_by_owner" or "not_on_wifi"
                or "no_grant_or_expired" or "permission_denied" => ColorWarn,
            _ => ColorNeutral,
        };
        // The glyph is chosen separately from the kind: the first glyph for isolation, the second
        // for not_on_wifi or disabled_by_owner, and the third otherwise.
        var glyph = status.Isolated || status.Reason == "wifi_isolated"
            ? "\uE7BA"
            : (status.Reason is "not_on_wifi" or "disabled_by_owner" ? "\uEB5E" : "\uE701");
        int peers = status.Peers.Count;
        // For example, a Title of "Network", a label of "LAN" and 3 peers give "Network: LAN (3)";
        // with zero peers the count suffix is left off.
        string caption = s.Title + ": " + s.BadgeLabel(status.Reason) + (peers > 0 ? $" ({peers})" : "");

        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        row.Children.Add(new GarvoraIcon { Glyph = glyph, Foreground = Ux.Argb(color), FontSize = 15, VerticalAlignment = VerticalAlignment.Center });
        // The peer count sits next to the icon only when there are peers, which matches the
        // caption's suffix.
        if (peers > 0)
        {
            row.Children.Add(new TextBlock
            {
                Text = peers.ToString(),
                Foreground = Ux.Argb(color),
                FontWeight = FontWeights.Bold,
                FontSize = 12,
                Margin = new Thickness(5, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            });
        }

        // The pill background passes the same color to Ux.Argb with 0.14, so the fill has the
        // icon's hue.
        var pill = new Border
        {
            CornerRadius = new CornerRadius(14),
            Background = Ux.Argb(color, 0.14),
            Padding = new Thickness(10, 6, 10, 6),
            VerticalAlignment = VerticalAlignment.Center,
            Child = row,
        };

        var button = new Button
        {
            Content = pill,
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 6, 0),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            ToolTip = caption,
            Cursor = Cursors.Hand,
            MinHeight = 36,
        };
        // The caption is also the accessible name, so screen readers get the same text as the
        // tooltip.
        button.TestId("home-point-network-badge");
        AutomationProperties.SetName(button, caption);
        // The button only forwards the click; navigating to the detail view is up to the caller's
        // onClick.
        button.Click += (_, _) => onClick();
        return button;
    }
}

/// <summary>POINT_NETWORK detail view.</summary>
public sealed class PointNetworkView : UserControl
{
    // ARGB constants (0xAARRGGBB as uint).
    private const uint ColorOk = 0xFF16A34A;
    private const uint ColorLanOnly = 0xFF0284C7;
    private const uint ColorWarn = 0xFFD97706;
    /// <summary>
    /// This class has no neutral color, because Render sends every remaining reason to ColorWarn.
    /// </summary>
    private const uint ColorError = 0xFFDC2626;

    private readonly WorkSession _session;
    private readonly System.Action _back;
    private readonly DockPanel _root;
    private readonly StackPanel _body;
    /// <summary>
    /// Re-renders every 5 seconds, so "ago" texts stay current even when no status event arrives.
    /// </summary>
    private readonly DispatcherTimer _tick;
    /// <summary>
    /// True from the moment a render is posted until that posted callback runs.
    /// </summary>
    private bool _queued;

    /// <summary>
    /// The header, divider and scroll host are built once; only _body is rebuilt by Render.
    /// </summary>
    public PointNetworkView(WorkSession session, System.Action back)
    {
        _session = session;
        _back = back;
        var s = Strings;
        _root = new DockPanel();
        _body = new StackPanel { Margin = new Thickness(20, 12, 20, 24), MaxWidth = 680, HorizontalAlignment = HorizontalAlignment.Left };
        _tick = new DispatcherTimer { Interval = System.TimeSpan.FromSeconds(5) };

        var header = Ux.Row(Ux.IconButton("\uE72B", s.Back, "point-network-back", back), Ux.Title(s.Title));
        header.Margin = new Thickness(8, 8, 8, 8);
        DockPanel.SetDock(header, Dock.Top);
        _root.Children.Add(header);
        var rule = Ux.Divider();
        DockPanel.SetDock(rule, Dock.Top);
        _root.Children.Add(rule);
        _root.Children.Add(new ScrollViewer { Content = _body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        // A resource reference keeps the background tied to the theme brush if the resource
        // changes later.
        _root.SetResourceReference(Control.BackgroundProperty, "Garvora.Brand.Surface.Brush");

        Content = Ux.Group("point-network-screen", _root, s.Title);

        _tick.Tick += (_, _) => Render();
        // Subscribing on Loaded and unsubscribing on Unloaded keeps one handler per load, and
        // stops the session's event from holding on to a view that has been removed.
        Loaded += (_, _) =>
        {
            _session.Lan.StatusChanged += QueueRender;
            _tick.Start();
            Render();
        };
        Unloaded += (_, _) =>
        {
            _session.Lan.StatusChanged -= QueueRender;
            _tick.Stop();
        };
    }

    /// <summary>
    /// Strings are looked up again on each access, so a language change shows up on the next
    /// render.
    /// </summary>
    private PointNetworkStrings Strings => PointNetworkStrings.ForLocale(Garvora.UI.Localization.GarvoraLanguage.Current);

    /// <summary>
    /// Dispatcher.BeginInvoke runs the render later on the view's dispatcher. Events that arrive
    /// before it runs return early, so they collapse into that one render.
    /// </summary>
    private void QueueRender()
    {
        if (_queued)
        {
            return;
        }

        _queued = true;
        Dispatcher.BeginInvoke(new System.Action(() =>
        {
            // The flag is cleared before rendering, so an event raised during Render posts a fresh
            // render rather than being lost.
            _queued = false;
            Render();
        }));
    }

    /// <summary>
    /// The status and nowMs are read once per render, so every "ago" text uses the same reference
    /// time.
    /// </summary>
    private void Render()
    {
        var st = _session.Lan.Status;
        var s = Strings;
        long nowMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        var kind = PointNetworkStrings.BadgeKindOf(st.Reason);
        // Unlike the badge, any reason that is neither OK nor isolation shows orange here; there
        // is no gray.
        uint color = kind switch
        {
            PointNetworkBadgeKind.CloudAndLan => ColorOk,
            PointNetworkBadgeKind.LanOnly => ColorLanOnly,
            _ when st.Isolated || st.Reason == "wifi_isolated" => ColorError,
            _ => ColorWarn,
        };

        // Clearing rebuilds the whole body, so no element survives from one render to the next.
        _body.Children.Clear();

        var label = Ux.Row(
            new GarvoraIcon
            {
                Glyph = st.Isolated || st.Reason == "wifi_isolated" ? "\uE7BA" : "\uE701",
                Foreground = Ux.Argb(color),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
            },
            Ux.Text(s.BadgeLabel(st.Reason), "Garvora.Text.Title", Ux.Argb(color), true, true));
        var reasonText = Ux.Text(s.ReasonHint(st.Reason), "Garvora.Text.Body", null, wrap: true);
        var reasonHost = Ux.Group("point-network-reason", reasonText, reasonText.Text);
        var reasonBox = new Border
        {
            Background = Ux.Argb(color, 0.12),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14),
            Margin = new Thickness(0, 0, 0, 12),
            Child = Ux.Column(6, label, reasonHost),
        };
        _body.Children.Add(Ux.Group("point-network-status", reasonBox, s.BadgeLabel(st.Reason)));

        // The red isolation box is added on top of the status box, only when the status reports
        // isolation.
        if (st.Isolated || st.Reason == "wifi_isolated")
        {
            var isolatedRow = Ux.Row(
                new GarvoraIcon
                {
                    Glyph = "\uE968",
                    Foreground = Ux.Argb(ColorError),
                    Margin = new Thickness(0, 2, 10, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                },
                Ux.Text(s.ReasonWifiIsolated, "Garvora.Text.Body", null, wrap: true));
            var isolatedBox = new Border
            {
                Background = Ux.Argb(ColorError, 0.12),
                BorderBrush = Ux.Argb(ColorError, 0.4),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(14),
                Margin = new Thickness(0, 0, 0, 12),
                Child = isolatedRow,
            };
            _body.Children.Add(Ux.Group("point-network-isolated-hint", isolatedBox, s.ReasonWifiIsolated));
        }

        // A blank LeaderId gives LeaderNone. A leader equal to this node fills {id} in
        // LeaderThisDevice. Any other leader shows only its short id.
        string leader = string.IsNullOrWhiteSpace(st.LeaderId)
            ? s.LeaderNone
            : st.LeaderId == st.NodeId
                ? s.LeaderThisDevice.Replace("{id}", ShortId(st.NodeId))
                : ShortId(st.LeaderId);
        // ViaBridge together with an id gives BridgeVia, and an id without ViaBridge gives
        // BridgeConnected. With no id the text is BridgeNone, even if ViaBridge is true.
        string bridge = st.ViaBridge && !string.IsNullOrWhiteSpace(st.BridgeId)
            ? s.BridgeVia.Replace("{id}", ShortId(st.BridgeId))
            : !string.IsNullOrWhiteSpace(st.BridgeId)
                ? s.BridgeConnected.Replace("{id}", ShortId(st.BridgeId))
                : s.BridgeNone;

        var card = new StackPanel();
        card.Children.Add(SummaryRow(s.RoleLabel, s.RoleTitle(st.Role), "point-network-role"));
        card.Children.Add(SummaryRow(s.LeaderLabel, leader, "point-network-leader"));
        card.Children.Add(SummaryRow(s.BridgeLabel, bridge, "point-network-bridge"));
        card.Children.Add(SummaryRow(s.LastExchangeLabel, s.FormatAgo(st.LastExchangeAtMs, nowMs), "point-network-last-exchange"));
        card.Children.Add(Ux.Divider());
        // The transport and cloud rows pass no test id, so their values are not wrapped in a
        // group.
        card.Children.Add(SummaryRow(s.TransportLabel, s.TransportTitle(st.NetworkTransport)));
        card.Children.Add(SummaryRow(s.CloudLabel, st.CloudOnline ? s.CloudOnline : s.CloudOffline));
        card.Children.Add(SummaryRow(s.PiiLabel, st.HasPiiRight ? s.PiiAllowed : s.GuestPiiHidden, "point-network-pii"));
        // The queue row appears only when OpenEntries is above zero; zero or less hides it.
        if (st.OpenEntries > 0)
        {
            card.Children.Add(SummaryRow(s.QueueLabel, st.OpenEntries.ToString()));
        }

        var cardBox = CardBox(card);
        cardBox.Margin = new Thickness(0, 0, 0, 16);
        _body.Children.Add(Ux.Group("point-network-summary", cardBox, s.SectionStatus));

        // Without peer details, fall back to bare peer ids.
        IReadOnlyList<LanPeerDetail> peers = st.PeerDetails.Count > 0
            ? st.PeerDetails
            : st.Peers.Select(id => new LanPeerDetail(id, "", 0, "follower", 0L)).ToList();
        // The count filled into {n} comes from the chosen list, so bare peer ids from the fallback
        // are counted too.
        var peersTitle = Ux.Section(s.PeersTitle.Replace("{n}", peers.Count.ToString()));
        peersTitle.Margin = new Thickness(0, 0, 0, 8);
        _body.Children.Add(peersTitle);
        var peersPanel = new StackPanel();
        if (peers.Count == 0)
        {
            peersPanel.Children.Add(Ux.Muted(s.NoPeersHint));
        }
        else
        {
            foreach (var peer in peers)
            {
                var titles = Ux.Column(
                    2,
                    Ux.Text(s.SurfaceTitle(peer.Surface) + " · " + ShortId(peer.NodeId), "Garvora.Text.Body", null, true, true),
                    Ux.Caption(s.RoleTitle(peer.Role)));
                var ago = Ux.Caption(s.FormatAgo(peer.LastExchangeAtMs, nowMs));
                ago.VerticalAlignment = VerticalAlignment.Center;
                var peerBox = CardBox(Ux.Split(titles, ago));
                peerBox.Margin = new Thickness(0, 0, 0, 8);
                // The group id appends the full NodeId, while the visible text uses the shortened
                // one. Two peers that share their first 8 characters still get distinct ids.
                peersPanel.Children.Add(Ux.Group("point-network-peer-" + peer.NodeId, peerBox, s.SurfaceTitle(peer.Surface) + " " + ShortId(peer.NodeId)));
            }
        }

        _body.Children.Add(Ux.Group("point-network-peers", peersPanel, s.PeersTitle.Replace("{n}", peers.Count.ToString())));
    }

    /// <summary>
    /// A label on the left and a right-aligned value on the right. When a test id is given, the
    /// value is wrapped in a group named with that id and the value text.
    /// </summary>
    private static UIElement SummaryRow(string label, string value, string? testId = null)
    {
        var left = Ux.Muted(label);
        left.Margin = new Thickness(0, 0, 16, 0);
        var right = Ux.Text(value, "Garvora.Text.Body", null, true, true);
        right.HorizontalAlignment = HorizontalAlignment.Right;
        UIElement valueHost = testId is null ? right : Ux.Group(testId, right, value);
        var row = Ux.Split(left, valueHost);
        row.Margin = new Thickness(0, 4, 0, 4);
        return row;
    }

    /// <summary>
    /// The background and border use resource references, so the cards follow the theme's brushes.
    /// </summary>
    private static Border CardBox(UIElement child)
    {
        var panel = new Border { CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1), Padding = new Thickness(14), Child = child };
        panel.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        panel.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        return panel;
    }

    /// <summary>
    /// Keeps the first 8 characters, so "abcdef123456" becomes "abcdef12"; ids of 8 characters or
    /// fewer are returned unchanged.
    /// </summary>
    private static string ShortId(string id) => id.Length > 8 ? id[..8] : id;
}
