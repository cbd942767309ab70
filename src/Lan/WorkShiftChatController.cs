/*
 * Keeps per-channel message lists, unread counts and a roster of other authors under one lock, and
 * hands a fresh snapshot to Changed after each change, outside the lock and on the calling thread.
 * Send records the message in a JSON outbox file that is saved after each change, publishes it to
 * the LAN runtime, and shows its bubble as "lan" or "pending". FlushOutboxAsync later posts outbox
 * items to the cloud one at a time behind a semaphore and marks accepted ones "cloud". LAN frames,
 * websocket frames and history all pass through Receive, which drops foreign direct and location
 * channels and lets AddLocked merge copies by key.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Net;
using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.Sync;

namespace WeldeFen.Lan;

/// <summary>One message as the chat screen draws it. DeliveredVia: "lan", "cloud" or "pending" (not delivered yet).</summary>
public sealed record ShiftChatBubble(string Key, string Text, string Ts, string AuthorSub, string AuthorName, string DeliveredVia);

/// <summary>What the chat screen and the header show: channels, the open channel's messages, unread counts.</summary>
public sealed record ShiftChatState(
    string ActiveChannelId,
    IReadOnlyList<ShiftChatChannel> Channels,
    IReadOnlyList<ShiftChatBubble> Messages,
    IReadOnlyDictionary<string, int> Unread,
    IReadOnlyList<ShiftChatRosterEntry> Roster,
    string MeSub,
    bool CloudConnected,
    bool LanConnected)
{
    /// <summary>
    /// Unread holds only channels with a positive count, so this is the badge total, and zero when
    /// nothing is unread.
    /// </summary>
    public int TotalUnread => Unread.Values.Sum();
}

/// <summary>
/// Shift chat: the general channel, the bound location's channel ("loc:{id}") and direct channels
/// ("dm:{sub}:{sub}"). A message goes out over the point network at once and waits in a local
/// outbox until the cloud has taken it; messages come in as LAN frames, cloud websocket frames and
/// the cloud's history. The same message (by its client id) is shown once.
/// </summary>
public sealed class WorkShiftChatController : IDisposable
{
    public const string GeneralChannel = "general";
    private const string ChatFrameType = "chat:message";
    /// <summary>
    /// AddLocked drops the earliest-timestamped bubble once a channel goes over this, so a 201st
    /// message evicts the oldest one.
    /// </summary>
    private const int MaxPerChannel = 200;

    private readonly string _outboxPath;
    private readonly SessionManager _sessions;
    private readonly AuthHttpClient? _http;
    private readonly ICoreLog? _log;
    private readonly object _lock = new();
    /// <summary>
    /// Serialises flushes with each other and with StopAndClearAsync, so an item is never posted by
    /// two flushes at once.
    /// </summary>
    private readonly SemaphoreSlim _flushGate = new(1, 1);
    private readonly Dictionary<string, List<ShiftChatBubble>> _messages = new(StringComparer.Ordinal);
    private readonly Dictionary<string, int> _unread = new(StringComparer.Ordinal);
    private readonly Dictionary<string, ShiftChatRosterEntry> _roster = new(StringComparer.Ordinal);
    /// <summary>
    /// The in-memory copy of the outbox file: it is saved after each add and each removal, and
    /// StopAndClearAsync deletes the file instead.
    /// </summary>
    private List<OutboxItem> _outbox;
    private LanRuntime? _lan;
    private string? _location;
    private string _meSub = "";
    private string _meName = "";
    private string _meRole = "waiter";
    private string _active = GeneralChannel;
    private bool _visible;
    private bool _cloud;
    private bool _lanUp;
    /// <summary>
    /// Incremented with Interlocked for each LAN frame that Send or HydrateActiveFromLan builds, so
    /// this controller's frames carry a rising sequence number.
    /// </summary>
    private long _seq;

    /// <summary>
    /// With no http client, FlushOutboxAsync and RefreshCloudAsync do nothing, so sent messages
    /// stay in the outbox.
    /// </summary>
    public WorkShiftChatController(string outboxPath, SessionManager sessions, AuthHttpClient? http = null, ICoreLog? log = null)
    {
        _outboxPath = outboxPath;
        _sessions = sessions;
        _http = http;
        _log = log;
        _outbox = LoadOutbox(outboxPath);
        // Messages still in the outbox are shown as not delivered until the cloud takes them.
        foreach (var o in _outbox) AddLocked(o.Channel, new ShiftChatBubble(o.ClientMsgId, o.Text, o.Ts, o.AuthorSub, o.AuthorName, "pending"));
    }

    public event Action<ShiftChatState>? Changed;

    public ShiftChatState State
    {
        get
        {
            lock (_lock)
            {
                // Order: general first, then the bound location's channel, then the other known
                // channels in ordinal order. Location channels other than the bound one are left
                // out even if stored. Example: keys dm:a:b, general and loc:7 with location 7 give
                // general, loc:7, dm:a:b.
                var ids = new List<string> { GeneralChannel };
                if (!string.IsNullOrEmpty(_location)) ids.Add("loc:" + _location);
                ids.AddRange(_messages.Keys.Where(k => !ids.Contains(k) && !k.StartsWith("loc:", StringComparison.Ordinal)).Order(StringComparer.Ordinal));
                var channels = ids.Select(id => new ShiftChatChannel(id, KindOf(id))).ToList();
                // Messages, unread and roster are copies, so the snapshot stays the same as later
                // messages arrive; the roster is sorted by name in the current culture.
                return new ShiftChatState(_active, channels,
                    _messages.TryGetValue(_active, out var list) ? list.ToList() : [],
                    new Dictionary<string, int>(_unread.Where(kv => kv.Value > 0)),
                    _roster.Values.OrderBy(r => r.Name, StringComparer.CurrentCulture).ToList(),
                    _meSub, _cloud, _lanUp);
            }
        }
    }

    /// <summary>The other member of a direct channel "dm:{a}:{b}"; null when it is not one of mine.</summary>
    public static string? DmPeerOf(string channelId, string meSub)
    {
        // Example: "dm:u1:u2" with me u2 gives u1, with me u3 gives null. A sub containing a colon
        // yields more than three parts, so that channel is not recognised.
        var parts = channelId.Split(':');
        // Before SetContext sets a sub, meSub is empty, so Receive rejects every direct channel.
        if (parts.Length != 3 || parts[0] != "dm" || string.IsNullOrEmpty(meSub)) return null;
        return parts[1] == meSub ? parts[2] : parts[2] == meSub ? parts[1] : null;
    }

    public void SetContext(string? locationId, string sub, string name, string role)
    {
        lock (_lock)
        {
            // A null or empty id keeps the current location. Unlike SetLocation, this drops no
            // messages and does not move an open location channel.
            _location = string.IsNullOrEmpty(locationId) ? _location : locationId;
            _meSub = sub;
            _meName = name;
            _meRole = role;
        }
        Raise();
    }

    /// <summary>A new location brings its own channel; the old location's messages are dropped.</summary>
    public void SetLocation(string locationId)
    {
        lock (_lock)
        {
            // When no location was bound yet, nothing is removed. When the open channel was a
            // location channel, it follows to the new location.
            if (_location == locationId) return;
            if (_location is { } old) { _messages.Remove("loc:" + old); _unread.Remove("loc:" + old); }
            if (_active.StartsWith("loc:", StringComparison.Ordinal)) _active = "loc:" + locationId;
            _location = locationId;
        }
        Raise();
    }

    /// <summary>
    /// Only stores the runtime; messages still waiting are published again through
    /// HydrateActiveFromLan.
    /// </summary>
    public void BindLan(LanRuntime lan) => _lan = lan;

    public void UpdateLanStatus(LanStatus status)
    {
        var up = WorkLanTicketSync.IsLanConnected(status);
        // Changed fires only when the LAN state actually flips.
        lock (_lock) { if (_lanUp == up) return; _lanUp = up; }
        Raise();
    }

    /// <summary>The cloud coming back flushes the outbox.</summary>
    public void UpdateCloudConnected(bool connected)
    {
        lock (_lock) { if (_cloud == connected) return; _cloud = connected; }
        Raise();
        // The flush is not awaited; it runs behind _flushGate like any other flush.
        if (connected) _ = FlushOutboxAsync(CancellationToken.None);
    }

    /// <summary>While the screen shows a channel, its messages count as read.</summary>
    public void SetVisible(bool visible)
    {
        // Hiding the screen keeps the counts; showing it clears only the open channel's count.
        lock (_lock) { _visible = visible; if (visible) _unread.Remove(_active); }
        Raise();
    }

    public void OpenChannel(string channelId)
    {
        // Opening a channel while the screen is hidden keeps its count until SetVisible(true).
        lock (_lock) { _active = channelId; if (_visible) _unread.Remove(channelId); }
        Raise();
    }

    /// <summary>Sends to the open channel: over the point network now, and to the cloud through the outbox.</summary>
    public void Send(string text, string? replyToKey = null)
    {
        text = text.Trim();
        // Text that is only whitespace sends nothing.
        if (text.Length == 0) return;
        var now = DateTimeOffset.UtcNow;
        OutboxItem item;
        ChatMsg frame;
        lock (_lock)
        {
            // The channel is taken from _active under the lock, so switching channels after Send
            // does not move the message. The client id is a time-based Uuid7 from the same instant
            // as Ts.
            item = new OutboxItem(_active, Uuid7.Generate(now.ToUnixTimeMilliseconds()), text, Iso(now), _meSub, _meName, replyToKey);
            frame = new ChatMsg(_location ?? "", item.Channel, item.ClientMsgId, text, _meSub, _meName, _meRole, item.Ts,
                _lan?.SelfOrigin ?? "", Interlocked.Increment(ref _seq));
            _outbox.Add(item);
            // The item is written to disk before the LAN publish, so it stays in the outbox if the
            // process stops before the cloud takes it.
            SaveOutboxLocked();
        }
        // Published outside the lock. With no runtime bound, or a false return, the bubble is
        // marked "pending".
        var viaLan = _lan?.PublishChatMsg(frame) == true;
        lock (_lock) AddLocked(item.Channel, new ShiftChatBubble(item.ClientMsgId, text, item.Ts, _meSub, _meName, viaLan ? "lan" : "pending"));
        Raise();
        // When the cloud is not known to be connected, the item waits for
        // UpdateCloudConnected(true) or RefreshCloudAsync.
        if (_cloud) _ = FlushOutboxAsync(CancellationToken.None);
    }

    /// <summary>
    /// viaLan false marks the bubble "cloud"; both kinds count as unread.
    /// </summary>
    public void OnLanMessage(ChatMsg msg, bool viaLan) =>
        Receive(msg.Channel, new ShiftChatBubble(msg.ClientMsgId, msg.Text, msg.Ts, msg.AuthorSub, msg.AuthorName, viaLan ? "lan" : "cloud"),
            msg.AuthorRole, countUnread: true);

    /// <summary>A cloud websocket frame; only <c>{"type":"chat:message","data":{channel, clientMsgId, ...}}</c> is the chat's.</summary>
    public void OnCloudWsFrame(string raw)
    {
        JsonObject? data;
        try
        {
            var frame = JsonNode.Parse(raw) as JsonObject;
            // Non-chat frames, frames without a type and unparseable text are ignored without a
            // log entry.
            if ((string?)frame?["type"] != ChatFrameType) return;
            data = frame!["data"] as JsonObject;
        }
        catch (JsonException) { return; }
        // A frame with a missing or empty channel is dropped.
        if (data is null || (string?)data["channel"] is not { Length: > 0 } channel) return;
        // The data object is serialised again to deserialise it as CloudChatMessage; a frame that
        // does not fit is dropped.
        if (GarvoraJson.TryDeserialize<CloudChatMessage>(data.ToJsonString(), out var m)) ReceiveCloud(channel, m, countUnread: true);
    }

    /// <summary>Flushes the outbox, then reads the cloud's history of the known channels (history is not counted unread).</summary>
    public async Task RefreshCloudAsync(CancellationToken ct)
    {
        if (_http is null) return;
        // Flushing first puts this device's pending messages on the cloud before its history is
        // read.
        await FlushOutboxAsync(ct).ConfigureAwait(false);
        // The channel list is a snapshot of State taken when the loop starts.
        foreach (var channel in State.Channels.Select(c => c.Id))
        {
            var reply = await CallAsync(HttpMethod.Get, "/staff/chat/messages?channel=" + Uri.EscapeDataString(channel), null, ct).ConfigureAwait(false);
            // A failed or unreachable call ends the whole refresh, so later channels are not
            // fetched this round.
            if (reply is not { IsSuccess: true }) return;
            if (JsonNode.Parse(reply.Text)?["messages"] is JsonArray list
                && GarvoraJson.TryDeserialize<List<CloudChatMessage>>(list.ToJsonString(), out var messages))
                foreach (var m in messages) ReceiveCloud(channel, m, countUnread: false);
        }
    }

    /// <summary>After a bind: the open channel's messages not delivered yet go out over the point network again.</summary>
    public void HydrateActiveFromLan()
    {
        // With no runtime bound, this returns without raising Changed.
        if (_lan is not { } lan) return;
        List<OutboxItem> items;
        string loc;
        // Only the open channel's outbox items are taken; they are copied under the lock and
        // published outside it.
        lock (_lock) { items = _outbox.Where(o => o.Channel == _active).ToList(); loc = _location ?? ""; }
        foreach (var o in items)
            if (lan.PublishChatMsg(new ChatMsg(loc, o.Channel, o.ClientMsgId, o.Text, o.AuthorSub, o.AuthorName, _meRole, o.Ts,
                    lan.SelfOrigin, Interlocked.Increment(ref _seq))))
                lock (_lock) Upgrade(o.Channel, o.ClientMsgId, "lan");
        Raise();
    }

    /// <summary>Sign-out: messages, counts and the outbox go.</summary>
    public async Task StopAndClearAsync()
    {
        // Waiting for an in-flight flush stops it from saving the outbox after the clear and
        // writing the file back.
        await _flushGate.WaitAsync().ConfigureAwait(false);
        try
        {
            lock (_lock)
            {
                _messages.Clear(); _unread.Clear(); _roster.Clear(); _outbox = [];
                // The connection flags, the role and the bound LAN runtime are kept.
                _location = null; _active = GeneralChannel; _meSub = ""; _meName = "";
            }
            // File.Delete does not throw for a missing file; IOException is ignored here.
            try { File.Delete(_outboxPath); } catch (IOException) { }
        }
        finally { _flushGate.Release(); }
        Raise();
    }

    /// <summary>
    /// Only the LAN reference is dropped, so Send and HydrateActiveFromLan stop publishing.
    /// </summary>
    public void Dispose() => _lan = null;

    private void ReceiveCloud(string channel, CloudChatMessage m, bool countUnread) =>
        Receive(channel, new ShiftChatBubble(string.IsNullOrEmpty(m.ClientMsgId) ? m.Id : m.ClientMsgId, m.Text, m.Ts,
            m.AuthorSub, m.AuthorName, "cloud"), m.AuthorRole, countUnread);

    private void Receive(string channel, ShiftChatBubble bubble, string? role, bool countUnread)
    {
        lock (_lock)
        {
            // A direct channel of others, or another location's channel, is not this person's.
            if (channel.StartsWith("dm:", StringComparison.Ordinal) && DmPeerOf(channel, _meSub) is null) return;
            // With no bound location the comparison is against "loc:", so every real location
            // channel is dropped.
            if (channel.StartsWith("loc:", StringComparison.Ordinal) && channel != "loc:" + _location) return;
            // A duplicate neither updates the roster nor counts as unread.
            if (!AddLocked(channel, bubble)) return;
            if (bubble.AuthorSub != _meSub)
            {
                // The latest message from an author sets that author's name and role; a null role
                // is stored as "".
                _roster[bubble.AuthorSub] = new ShiftChatRosterEntry(bubble.AuthorSub, bubble.AuthorName, role ?? "");
                // Own messages never count. Others count unless the screen is visible with this
                // channel open.
                if (countUnread && !(_visible && channel == _active)) _unread[channel] = _unread.GetValueOrDefault(channel) + 1;
            }
        }
        Raise();
    }

    /// <summary>Adds the message in time order; one already shown only loses its "pending" mark. True when new.</summary>
    private bool AddLocked(string channel, ShiftChatBubble bubble)
    {
        if (!_messages.TryGetValue(channel, out var list)) _messages[channel] = list = [];
        var i = list.FindIndex(b => b.Key == bubble.Key);
        if (i >= 0)
        {
            // Only "pending" is upgraded here, to "lan" or "cloud"; a bubble already delivered
            // keeps its mark.
            if (list[i].DeliveredVia == "pending" && bubble.DeliveredVia != "pending") list[i] = list[i] with { DeliveredVia = bubble.DeliveredVia };
            return false;
        }
        // Timestamps compare as ordinal strings, which follows time order for ISO text with the
        // same offset. Example: with 10:00 and 10:05 stored, a 10:03 bubble finds index 0 and goes
        // in at 1. An equal time goes after the existing ones, and one older than all goes in at
        // 0.
        var at = list.FindLastIndex(b => string.CompareOrdinal(b.Ts, bubble.Ts) <= 0) + 1;
        list.Insert(at, bubble);
        // When the new bubble was the oldest, it is the one removed here, yet true is still
        // returned.
        if (list.Count > MaxPerChannel) list.RemoveAt(0);
        return true;
    }

    private void Upgrade(string channel, string key, string via)
    {
        // Does nothing when the bubble is no longer stored, for example after eviction or a
        // location change.
        if (_messages.TryGetValue(channel, out var list) && list.FindIndex(b => b.Key == key) is var i and >= 0
            && list[i].DeliveredVia != "cloud")
            list[i] = list[i] with { DeliveredVia = via };
    }

    /// <summary>Posts the outbox in order; a message the cloud took or refused leaves it, a failed post stops the flush.</summary>
    private async Task FlushOutboxAsync(CancellationToken ct)
    {
        if (_http is null) return;
        await _flushGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            List<OutboxItem> items;
            // A snapshot, so Send can add items during the flush; those new items wait for the
            // next flush.
            lock (_lock) items = _outbox.ToList();
            foreach (var o in items)
            {
                var body = new JsonObject { ["channel"] = o.Channel, ["clientMsgId"] = o.ClientMsgId, ["text"] = o.Text, ["replyTo"] = o.ReplyTo };
                var reply = await CallAsync(HttpMethod.Post, "/staff/chat/messages", body, ct).ConfigureAwait(false);
                // An unreachable cloud or a 5xx reply stops the flush with this item and all later
                // ones kept, so their order is preserved.
                if (reply is null || reply.Status >= 500) return;
                // Any other non-success reply removes the item anyway; its bubble keeps its
                // current mark.
                if (!reply.IsSuccess) _log?.Warn("chat", $"the cloud refused a message ({reply.Status})");
                lock (_lock)
                {
                    _outbox.RemoveAll(x => x.ClientMsgId == o.ClientMsgId);
                    SaveOutboxLocked();
                    if (reply.IsSuccess) Upgrade(o.Channel, o.ClientMsgId, "cloud");
                }
                // Changed fires once per posted item.
                Raise();
            }
        }
        finally { _flushGate.Release(); }
    }

    /// <summary>A signed call to the cloud; null when it could not be reached.</summary>
    private async Task<AuthReply?> CallAsync(HttpMethod method, string path, JsonObject? body, CancellationToken ct)
    {
        try
        {
            // Brand and token are fetched for every call. A GET sends no body and no content type.
            var brand = await _sessions.BrandAsync(ct).ConfigureAwait(false);
            var token = await _sessions.CurrentIdTokenAsync(ct).ConfigureAwait(false);
            return await _http!.SendAsync(method, brand.ApiBase + path, body is null ? null : Encoding.UTF8.GetBytes(body.ToJsonString()),
                body is null ? null : "application/json", token, null, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (AuthHttp.IsNetwork(e))
        {
            _log?.Warn("chat", "the cloud could not be reached", e);
            return null;
        }
    }

    private void Raise()
    {
        // A local copy, so a handler that unsubscribes in the meantime does not leave a null
        // delegate to call.
        var handler = Changed;
        if (handler is not null) handler(State);
    }

    /// <summary>
    /// Any id that is not general, location or direct, such as "team:x", is a Group.
    /// </summary>
    private static ShiftChatChannelKind KindOf(string id) =>
        id == GeneralChannel ? ShiftChatChannelKind.Company
        : id.StartsWith("loc:", StringComparison.Ordinal) ? ShiftChatChannelKind.Location
        : id.StartsWith("dm:", StringComparison.Ordinal) ? ShiftChatChannelKind.Dm
        : ShiftChatChannelKind.Group;

    /// <summary>
    /// Local clock time with milliseconds and offset; AddLocked orders these correctly only when
    /// their offsets match.
    /// </summary>
    private static string Iso(DateTimeOffset t) => t.ToLocalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", System.Globalization.CultureInfo.InvariantCulture);

    private static List<OutboxItem> LoadOutbox(string path)
    {
        try
        {
            // A missing file or JSON that does not deserialise gives an empty outbox; only
            // IOException is caught.
            return File.Exists(path) && GarvoraJson.TryDeserialize<List<OutboxItem>>(File.ReadAllText(path), out var items) ? items : [];
        }
        catch (IOException) { return []; }
    }

    private void SaveOutboxLocked()
    {
        try
        {
            // The text goes to a temp file that is then moved over the real one, so a write cut
            // short leaves the previous file whole.
            Directory.CreateDirectory(Path.GetDirectoryName(_outboxPath)!);
            var tmp = _outboxPath + ".tmp";
            File.WriteAllText(tmp, GarvoraJson.Serialize(_outbox));
            File.Move(tmp, _outboxPath, overwrite: true);
        }
        catch (IOException e) { _log?.Warn("chat", "outbox save failed", e); }
    }

    /// <summary>
    /// This record's shape is the format of the outbox file.
    /// </summary>
    private sealed record OutboxItem(string Channel, string ClientMsgId, string Text, string Ts, string AuthorSub, string AuthorName, string? ReplyTo);
}
