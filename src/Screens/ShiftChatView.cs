/*
 * Builds a shift chat screen whose layout is fixed once in the constructor and whose contents are
 * rebuilt from the controller's state snapshot on each redraw. While the view is loaded, it
 * listens to the controller's Changed event and marks the chat visible; unloading undoes both.
 * Change notifications are coalesced through the dispatcher, so a burst of events leads to one
 * Render of the latest state. Render clears and refills the channel chips, the offline banner and
 * the message list, then scrolls to the bottom, while sending clears the draft and hands the text
 * to the controller.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

public sealed class ShiftChatView : UserControl
{
    private readonly WorkSession _session;
    private readonly WorkShiftChatController _chat;
    private readonly WrapPanel _channels = new() { Margin = new Thickness(12, 6, 12, 4) };
    private readonly ContentControl _offlineHost = new();
    private readonly StackPanel _messagesPanel = new() { Margin = new Thickness(12, 8, 12, 8) };
    private readonly ScrollViewer _scroll;
    private readonly ContentControl _lanIndicator = new();
    private readonly TextBox _input = new()
    {
        MinHeight = 40,
        MaxHeight = 110,
        AcceptsReturn = false,
        TextWrapping = TextWrapping.Wrap,
        Padding = new Thickness(10, 8, 10, 8),
        FontSize = 14,
        VerticalContentAlignment = VerticalAlignment.Center,
    };
    private readonly Button _sendBtn;
    /// <summary>
    /// True while a Render is posted to the dispatcher but has not run yet; OnChatChanged drops
    /// further notifications until that Render reads the current state.
    /// </summary>
    private bool _queued;

    public ShiftChatView(WorkSession session, Action back)
    {
        _session = session;
        _chat = session.Lan.ShiftChat;
        var strings = Strings;
        var backButton = Ux.IconButton("\uE72B", strings.Back, "work-chat-back", back);
        var toolbar = Ux.Split(Ux.Row(new UIElement[] { backButton, Ux.Title(strings.WorkChatTitle) }), _lanIndicator);
        toolbar.Margin = new Thickness(8, 8, 12, 8);

        _input.TestId("work-chat-input");
        AutomationProperties.SetName(_input, strings.WorkChatPlaceholder);
        _input.TextChanged += (_, _) => UpdateSendEnabled();
        // Plain Enter sends and is marked handled, so the TextBox never sees it; Enter with any
        // modifier held is left to the TextBox's default handling.
        _input.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                e.Handled = true;
                SendDraft();
            }
        };
        _sendBtn = Ux.Button(strings.WorkChatSend, "work-chat-send", SendDraft, ButtonKind.Primary);
        _sendBtn.Margin = new Thickness(8, 0, 0, 0);

        var composer = new DockPanel { Margin = new Thickness(12, 8, 12, 12) };
        // The docked send button is added before the input so that the input, as the DockPanel's
        // last child, fills the remaining width.
        DockPanel.SetDock(_sendBtn, Dock.Right);
        composer.Children.Add(_sendBtn);
        composer.Children.Add(_input);

        _scroll = new ScrollViewer { Content = _messagesPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var messages = Ux.Group("work-chat-messages", _scroll, strings.WorkChatTitle);

        var root = new DockPanel();
        DockPanel.SetDock(toolbar, Dock.Top);
        root.Children.Add(toolbar);
        var divider = Ux.Divider();
        DockPanel.SetDock(divider, Dock.Top);
        root.Children.Add(divider);
        DockPanel.SetDock(_channels, Dock.Top);
        root.Children.Add(_channels);
        DockPanel.SetDock(_offlineHost, Dock.Top);
        root.Children.Add(_offlineHost);
        // Bottom-docked children stack upward in insertion order, so the composer sits at the very
        // bottom with its divider just above it; messages is added last and fills the space
        // between the top and bottom bands.
        DockPanel.SetDock(composer, Dock.Bottom);
        root.Children.Add(composer);
        var composerDivider = Ux.Divider();
        DockPanel.SetDock(composerDivider, Dock.Bottom);
        root.Children.Add(composerDivider);
        root.Children.Add(messages);
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");

        Content = Ux.Group("work-chat-screen", root, strings.WorkChatTitle);

        // Subscribing on Loaded rather than in the constructor leaves no handler on the controller
        // while the view is detached; the immediate Render shows the current state without waiting
        // for a change.
        Loaded += (_, _) =>
        {
            _chat.Changed += OnChatChanged;
            _chat.SetVisible(true);
            Render(_chat.State);
        };
        Unloaded += (_, _) =>
        {
            _chat.Changed -= OnChatChanged;
            _chat.SetVisible(false);
        };
    }

    private PointNetworkStrings Strings => PointNetworkStrings.ForLocale(GarvoraLanguage.Current);

    /// <summary>
    /// The send button is enabled only when the draft holds some non-whitespace text.
    /// </summary>
    private void UpdateSendEnabled() => _sendBtn.IsEnabled = !string.IsNullOrWhiteSpace(_input.Text);

    /// <summary>
    /// Whitespace-only drafts are ignored; otherwise the box is cleared and the button refreshed
    /// before the untrimmed text is passed to the controller with no reply target.
    /// </summary>
    private void SendDraft()
    {
        var text = _input.Text;
        if (string.IsNullOrWhiteSpace(text))
            return;
        _input.Text = "";
        UpdateSendEnabled();
        _chat.Send(text, replyToKey: null);
    }

    /// <summary>
    /// The state argument is ignored; the posted callback reads _chat.State when it runs, so three
    /// events arriving before the dispatcher gets to it produce a single Render of the newest
    /// state.
    /// </summary>
    private void OnChatChanged(ShiftChatState state)
    {
        if (_queued)
            return;
        _queued = true;
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // The flag is reset before rendering, so a change raised during Render schedules
            // another pass.
            _queued = false;
            Render(_chat.State);
        }));
    }

    private void Render(ShiftChatState state)
    {
        var s = Strings;
        // The LAN pill appears only while LanConnected is true and is removed otherwise.
        _lanIndicator.Content = state.LanConnected
            ? Ux.Pill(s.BadgeLanOnly, 0xFF16A34Au)
            : null;

        _channels.Children.Clear();
        foreach (var ch in state.Channels)
        {
            var label = ChannelLabel(ch, state, s);
            // Channels missing from the unread map count as 0; a label "X" with 3 unread becomes
            // "X (3)", while 0 leaves it unchanged.
            var unread = state.Unread.GetValueOrDefault(ch.Id);
            if (unread > 0)
                label = $"{label} ({unread})";
            // Each chip captures its own loop variable, so clicking it opens that chip's channel;
            // the chip for ActiveChannelId is drawn as selected.
            _channels.Children.Add(Ux.Chip(label, ch.Id == state.ActiveChannelId, $"work-chat-channel-{ch.Id}",
                () => _chat.OpenChannel(ch.Id)));
        }

        if (!state.CloudConnected)
        {
            var banner = new Border
            {
                Background = Ux.Rgb(0x0284C7, 0.12),
                Padding = new Thickness(12, 6, 12, 6),
                Child = Ux.Text(s.WorkChatOfflineBanner, "Garvora.Text.Caption", Ux.Rgb(0x0369A1), wrap: true),
            };
            _offlineHost.Content = Ux.Group("work-chat-offline-banner", banner, s.WorkChatOfflineBanner);
        }
        else
        {
            _offlineHost.Content = null;
        }

        // With no messages, a centered placeholder is shown and the method returns before
        // ScrollToEnd.
        _messagesPanel.Children.Clear();
        if (state.Messages.Count == 0)
        {
            var empty = Ux.Muted(s.WorkChatEmpty);
            empty.HorizontalAlignment = HorizontalAlignment.Center;
            empty.Margin = new Thickness(0, 32, 0, 0);
            _messagesPanel.Children.Add(empty);
            return;
        }
        else
        {
            foreach (var msg in state.Messages)
            {
                // A message counts as the user's own only when MeSub is non-empty and matches the
                // author ordinally, so with no known MeSub every bubble is left-aligned and shows
                // its author.
                var mine = !string.IsNullOrEmpty(state.MeSub)
                    && string.Equals(msg.AuthorSub, state.MeSub, StringComparison.Ordinal);
                _messagesPanel.Children.Add(BubbleRow(msg, mine, s));
            }
        }

        _scroll.ScrollToEnd();
    }

    private static UIElement BubbleRow(ShiftChatBubble msg, bool mine, PointNetworkStrings s)
    {
        var inner = new StackPanel();
        // Author names appear only on other people's messages and only when they are not blank.
        if (!mine && !string.IsNullOrWhiteSpace(msg.AuthorName))
        {
            inner.Children.Add(Ux.Text(msg.AuthorName, "Garvora.Text.Caption", bold: true, wrap: true));
        }
        inner.Children.Add(Ux.Text(msg.Text, "Garvora.Text.Body", wrap: true));
        var meta = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
        // An empty clock string means the timestamp had no usable time, so the time caption is
        // skipped.
        var clock = FormatHm(msg.Ts);
        if (!string.IsNullOrEmpty(clock))
        {
            var timeBlock = Ux.Caption(clock);
            timeBlock.Margin = new Thickness(0, 0, 8, 0);
            meta.Children.Add(timeBlock);
        }
        // The LAN badge is added only when DeliveredVia is exactly "lan".
        if (msg.DeliveredVia == "lan")
        {
            var lan = Ux.Text(s.WorkChatDeliveredLan, "Garvora.Text.Caption", Ux.Rgb(0x0284C7), bold: true, wrap: true);
            meta.Children.Add(Ux.Group($"work-chat-lan-badge-{msg.Key}", lan, s.WorkChatDeliveredLan));
        }
        // The meta row is added only if it holds a time or a badge, which avoids an empty strip
        // with its top margin.
        if (meta.Children.Count > 0)
            inner.Children.Add(meta);

        var bubble = new Border
        {
            MaxWidth = 460,
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12, 8, 12, 8),
            HorizontalAlignment = mine ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            Background = mine ? Ux.Rgb(0x2563EB, 0.14) : Ux.Rgb(0x6B7280, 0.12),
            Child = inner,
        };
        var row = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        row.Children.Add(bubble);
        // The automation group id is taken from the message key and its name from the message
        // text.
        return Ux.Group($"work-chat-msg-{msg.Key}", row, msg.Text);
    }

    /// <summary>
    /// Tests run in order by id or kind: general or company gives the localized general label;
    /// location gives the title or a generic location label; "dm:" gives the title, else the roster
    /// name of the peer, else the peer id, else the channel id; anything else gives the title or
    /// the id.
    /// </summary>
    private static string ChannelLabel(ShiftChatChannel ch, ShiftChatState state, PointNetworkStrings s)
    {
        if (ch.Id == "general" || ch.Kind == ShiftChatChannelKind.Company)
            return s.WorkChatChannelGeneral;
        if (ch.Id.StartsWith("loc:", StringComparison.Ordinal) || ch.Kind == ShiftChatChannelKind.Location)
            return string.IsNullOrWhiteSpace(ch.Title) ? s.WorkChatChannelLocation : ch.Title;
        if (ch.Id.StartsWith("dm:", StringComparison.Ordinal))
        {
            // When peer is null, the roster lookup is skipped and the label falls back to the
            // title or the channel id.
            var peer = WorkShiftChatController.DmPeerOf(ch.Id, state.MeSub);
            var name = peer == null ? null : state.Roster.FirstOrDefault(r => r.Sub == peer)?.Name;
            return string.IsNullOrWhiteSpace(ch.Title) ? (string.IsNullOrWhiteSpace(name) ? peer ?? ch.Id : name) : ch.Title;
        }
        return string.IsNullOrWhiteSpace(ch.Title) ? ch.Id : ch.Title;
    }

    /// <summary>
    /// Returns the five characters after the first 'T', so "xT09:41:07" gives "09:41"; with no 'T',
    /// or fewer than five characters after it, it returns "" and no time is shown.
    /// </summary>
    private static string FormatHm(string iso)
    {
        var t = iso.IndexOf('T');
        return t >= 0 && iso.Length >= t + 6 ? iso.Substring(t + 1, 5) : "";
    }
}
