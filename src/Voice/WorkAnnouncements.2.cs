using System.Windows;

using System.Windows.Threading;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.Voice;
using WeldeFen.Strings;

namespace WeldeFen.Voice;

/// <summary>
/// Spoken kitchen announcements tied to notification preferences.
/// </summary>
public sealed class WorkAnnouncements {
    /// <summary>
    /// Each handler runs through RunOnUi, so every collection below is touched only on the UI
    /// thread and none of them takes a lock.
    /// </summary>
    readonly WorkVoice _voice;
    readonly LinkedList<string> _announcedOrder = new();
    readonly HashSet<string> _announced = [];
    readonly LinkedList<string> _queue = new();
    readonly Dictionary<string, (string Text, DateTimeOffset At)> _readyPending = [];
    readonly HashSet<string> _nudged = [];
    readonly Dictionary<string, (string OrderId, string Table, string Name)> _readyItems = [];
    readonly DispatcherTimer _tick = new() { Interval = NudgeTick };
    static readonly TimeSpan NudgeTick = TimeSpan.FromMinutes(1);
    static readonly TimeSpan NudgeAfter = TimeSpan.FromMinutes(5);

    internal WorkAnnouncements(WorkVoice voice) {
        _voice = voice;
        voice.M.OrderAlertRaised += a => voice.RunOnUi(() => OnOrderAlert(a));
        voice.M.ItemEventRaised += e => voice.RunOnUi(() => OnItemEvent(e));
        _tick.Tick += (_, _) => Nudge();
        _tick.Start();
    }

    bool IsMine(string waiterSub, string? qrCode) {
        Garvora.Orders.State.OrdersUi o = _voice.M.Orders;
        return string.IsNullOrEmpty(waiterSub)
               || waiterSub == o.MySub
               || qrCode is not null && o.MyTableCodeIds.Contains(qrCode);
    }

    void OnOrderAlert(OrderAlert a) {
        if (!IsMine(a.WaiterSub, a.QrCode)) return;
        string table = _voice.TableLabel(a.QrCodeName, a.QrCode, a.OrderNumber);
        if (a.Kind == OrderAlert.AlertKind.NewOrder) {
            if (FirstTime(a.OrderId + ":new"))
                Speak(a.QrCode is null ? WorkStrings.AnnounceNewOrderNoTable : WorkStrings.AnnounceNewOrder(table));
        } else if (FirstTime($"{a.OrderId}:call:{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}")) {
            Speak(a.Reason is null
                ? WorkStrings.AnnounceWaiterCall(table)
                : WorkStrings.AnnounceWaiterCallReason(table, WaiterCalls.ReasonLabel(a.Reason, _voice.M.Strings)));
        }
    }

    void OnItemEvent(ItemEvent ev) {
        string key = ev.OrderId + ":" + ev.LineId + ":ready";
        // A status other than "ready" means the item was served or sent back, so it leaves the
        // spoken list and any pending nudge is cancelled.
        if (ev.WorkflowStatus != "ready") {
            _readyItems.Remove(ev.OrderId + ":" + ev.LineId);
            OnItemCleared(ev.OrderId, ev.LineId);
            return;
        }
        if (!IsMine(ev.WaiterSub, ev.QrCode)) return;
        string name = !string.IsNullOrWhiteSpace(ev.ItemName)
            ? ev.ItemName
            : _voice.M.Orders.MenuNames.Items.TryGetValue(ev.ItemId, out var n) ? n : WorkStrings.OrderItems;
        string table = _voice.TableLabel(ev.QrCodeName, ev.QrCode, ev.OrderNumber);
        _readyItems[ev.OrderId + ":" + ev.LineId] = (ev.OrderId, table, name);
        // The ready-list entry is refreshed before the duplicate check, so a repeated event still
        // updates the table and name shown for that line.
        if (!FirstTime(key)) return;
        _readyPending[key] = (WorkStrings.AnnounceReadyNudge(table, name), DateTimeOffset.UtcNow);
        Speak(WorkStrings.AnnounceReady(table, name));
    }

    /// <summary>Retracts a pending ready announcement/nudge when its
    /// item is served or returned for remake, so a later nudge does
    /// not revive a stale item.</summary>
    public void OnItemCleared(string orderId, string lineId) {
        string key = orderId + ":" + lineId + ":ready";
        _readyPending.Remove(key);
        _nudged.Remove(key);
    }

    /// <summary>
    /// Spoken reply for the global "items that are ready" command:
    /// every pickup item still awaiting server collection, grouped by
    /// table, limited to orders that are still open.
    /// </summary>
    public VoiceOutcome ListReady() {
        // An order with a blank status counts as "new" when checking whether it is closed.
        var open = _voice.M.Orders.Orders.Where(o =>
                !OrderStatuses.Closed.Contains(string.IsNullOrWhiteSpace(o.Status) ? "new" : o.Status))
            .Select(o => o.OrderId).ToHashSet();
        // Items on closed or unknown orders are removed here, because nothing else prunes
        // _readyItems when an order closes.
        foreach (string k in _readyItems.Where(kv => !open.Contains(kv.Value.OrderId)).Select(kv => kv.Key).ToList())
            _readyItems.Remove(k);
        return _readyItems.Count == 0
            ? new VoiceOutcome.Ok(WorkStrings.VoiceNoReadyTables)
            : new VoiceOutcome.Ok(WorkStrings.VoiceReadyTables(string.Join("; ",
                _readyItems.Values.GroupBy(r => r.Table)
                    .Select(g => g.Key + ": " + string.Join(", ", g.Select(r => r.Name))))));
    }

    /// <summary>Replays the most recently queued announcement once (LAST).</summary>
    public void SpeakNext() {
        // The queue keeps the newest text last. This takes the newest one out so the next call
        // moves to the one before it.
        if (_queue.Last is { } node) {
            _queue.RemoveLast();
            _voice.Session.SetAnnouncementVolume(_voice.Prefs.Volume);
            _ = _voice.Session.AnnounceAsync(node.Value);
        } else {
            RepeatLast();
        }
    }

    /// <summary>Repeats whatever was last said out loud.</summary>
    public void RepeatLast() {
        _ = _voice.Session.RepeatLastAsync();
    }

    bool FirstTime(string key) {
        // Keys are remembered until more than 400 pile up, and then the oldest 80 are dropped. A
        // key that has been dropped can be announced again.
        if (!_announced.Add(key)) return false;
        _announcedOrder.AddLast(key);
        if (_announced.Count > 400)
            for (int i = 0; i < 80 && _announcedOrder.First is { } f; i++) {
                _announced.Remove(f.Value);
                _announcedOrder.RemoveFirst();
            }
        return true;
    }

    void Speak(string text) {
        if (string.IsNullOrWhiteSpace(text)) return;
        // The text is queued before the DND and minimized checks, so an announcement that stays
        // silent can still be replayed through SpeakNext.
        _queue.AddLast(text);
        while (_queue.Count > 12) _queue.RemoveFirst();
        if (_voice.Prefs.Dnd) return;
        // Stays silent while the window is minimized.
        if (Application.Current?.MainWindow is { WindowState: WindowState.Minimized }) return;
        _voice.Session.SetAnnouncementVolume(_voice.Prefs.Volume);
        _ = _voice.Session.AnnounceAsync(text);
    }

    // A ready item nobody collects gets a single backoff nudge.
    void Nudge() {
        var now = DateTimeOffset.UtcNow;
        // A snapshot is used because Speak can be re-entered, and _readyPending must not change
        // while it is enumerated. _nudged.Add is true only once per key, so each item gets at most
        // one nudge.
        foreach (var (key, (text, at)) in _readyPending.ToList())
            if (now - at >= NudgeAfter && _nudged.Add(key))
                Speak(text);
    }
}
