using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.Voice;
using WeldeFen.Strings;

namespace WeldeFen.Voice;

/// <summary>
/// Spoken announcements for waiters: new orders, waiter calls and ready dishes on
/// their tables, each announced once. The last statements are kept so the waiter
/// can hear them again, and a dish left ready gets one reminder after NudgeAfter.
/// </summary>
public sealed class WorkAnnouncements
{
    // Keys already announced, oldest first; bounded so old entries are dropped.
    private const int MaxTrackedIds = 400;
    /// <summary>
    /// The timer checks once a minute, so a reminder comes between 5 and 6 minutes after the ready
    /// announcement.
    /// </summary>
    private static readonly TimeSpan NudgeTick = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan NudgeAfter = TimeSpan.FromMinutes(5);

    private readonly WorkVoice _voice;
    private readonly LinkedList<string> _announcedOrder = new();
    private readonly HashSet<string> _announced = new(StringComparer.Ordinal);

    // Spoken-statement history, newest last.
    private readonly LinkedList<string> _queue = new();

    // orderId:lineId:ready → (reminder line, announcedAt).
    private readonly Dictionary<string, (string Spoken, DateTimeOffset AtUtc)> _readyPending = new(StringComparer.Ordinal);
    /// <summary>
    /// Keys already reminded, so each ready line gets at most one reminder.
    /// </summary>
    private readonly HashSet<string> _nudged = new(StringComparer.Ordinal);
    // orderId:lineId → ready, with its table label and item name (ListReady lists them).
    private readonly Dictionary<string, (string OrderId, string Table, string Item)> _readyItems = new(StringComparer.Ordinal);

    /// <summary>
    /// A DispatcherTimer raises Tick on the dispatcher thread that created it.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _tick = new() { Interval = NudgeTick };

    internal WorkAnnouncements(WorkVoice voice)
    {
        _voice = voice;
        voice.Monitor.OrderAlertRaised += a => voice.RunOnUi(() => OnOrderAlert(a));
        voice.Monitor.ItemEventRaised += e => voice.RunOnUi(() => OnItemEvent(e));
        _tick.Tick += (_, _) => Nudge();
        _tick.Start();
    }

    /// <summary>Mine = my sub or my tables' codes. An event without a waiter is heard by everyone.</summary>
    private bool IsMine(string waiterSub, string qrCode)
    {
        OrdersUi o = _voice.Monitor.Orders;
        // An empty waiter sub means nobody is assigned, so the event is announced to everyone.
        return string.IsNullOrEmpty(waiterSub) || waiterSub == o.MySub || (qrCode != null && o.MyTableCodeIds.Contains(qrCode));
    }

    private void OnOrderAlert(OrderAlert a)
    {
        if (!IsMine(a.WaiterSub, a.QrCode)) return;
        string table = _voice.TableLabel(a.QrCodeName, a.QrCode, a.OrderNumber);
        if (a.Kind == OrderAlert.AlertKind.NewOrder)
        {
            // Keyed by order id alone, so each new order is announced once.
            if (FirstTime(a.OrderId + ":new"))
                Speak(a.QrCode != null
                    ? WorkStrings.AnnounceNewOrder(table) : WorkStrings.AnnounceNewOrderNoTable);
        }
        else if (FirstTime(a.OrderId + ":call:" + DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
        {
            Speak(a.Reason != null
                ? WorkStrings.AnnounceWaiterCallReason(table,
                    WaiterCalls.ReasonLabel(a.Reason, _voice.Monitor.Strings))
                : WorkStrings.AnnounceWaiterCall(table));
        }
    }

    private void OnItemEvent(ItemEvent ev)
    {
        string key = ev.OrderId + ":" + ev.LineId + ":ready";
        // This runs before the ownership check, so any line leaving ready is cleared from the list
        // and the reminder. Its announced key stays in the set, so a line that turns ready again
        // is not re-announced unless the key has been evicted.
        if (ev.WorkflowStatus != "ready") { _readyItems.Remove(ev.OrderId + ":" + ev.LineId); OnItemCleared(ev.OrderId, ev.LineId); return; }
        if (!IsMine(ev.WaiterSub, ev.QrCode)) return;
        string item = _voice.Monitor.Orders.MenuNames.ShownItemName(ev.ItemId, ev.ItemName) ?? WorkStrings.OrderItems;
        string table = _voice.TableLabel(ev.QrCodeName, ev.QrCode, ev.OrderNumber);
        // Recorded for ListReady even when this line was already announced.
        _readyItems[ev.OrderId + ":" + ev.LineId] = (ev.OrderId, table, item);
        // A repeated ready event neither speaks again nor resets the reminder time.
        if (!FirstTime(key)) return;
        _readyPending[key] = (WorkStrings.AnnounceReadyNudge(table, item), DateTimeOffset.UtcNow);
        Speak(WorkStrings.AnnounceReady(table, item));
    }

    /// <summary>The tables that hold ready dishes, for orders still open.</summary>
    public VoiceOutcome ListReady()
    {
        HashSet<string> open = _voice.Monitor.Orders.Orders
            .Where(o => !OrderStatuses.Closed.Contains(string.IsNullOrWhiteSpace(o.Status) ? "new" : o.Status))
            .Select(o => o.OrderId).ToHashSet(StringComparer.Ordinal);
        // Lines of orders that are closed, or no longer listed, are dropped here.
        foreach (string stale in _readyItems.Where(kv => !open.Contains(kv.Value.OrderId)).Select(kv => kv.Key).ToList())
            _readyItems.Remove(stale);
        if (_readyItems.Count == 0) return new VoiceOutcome.Ok(WorkStrings.VoiceNoReadyTables);
        // Lines are grouped by table label, so two orders with the same label are read together.
        string per = string.Join("; ", _readyItems.Values.GroupBy(r => r.Table)
            .Select(g => g.Key + ": " + string.Join(", ", g.Select(r => r.Item))));
        return new VoiceOutcome.Ok(WorkStrings.VoiceReadyTables(per));
    }

    /// <summary>A line left ready (cleared / done) — drop it from the nudge.</summary>
    public void OnItemCleared(string orderId, string lineId)
    {
        string key = orderId + ":" + lineId + ":ready";
        _readyPending.Remove(key);
        _nudged.Remove(key);
    }

    /// <summary>Speaks the newest kept statement and drops it; with none kept, repeats the last one spoken.</summary>
    public void SpeakNext()
    {
        // Each call takes the newest kept statement, so repeated calls step back through the
        // history.
        LinkedListNode<string> last = _queue.Last;
        if (last == null) { RepeatLast(); return; }
        _queue.RemoveLast();
        _voice.Session.SetAnnouncementVolume(_voice.Prefs.Volume);
        _ = _voice.Session.AnnounceAsync(last.Value);
    }

    /// <summary>Repeats the last statement the session spoke.</summary>
    public void RepeatLast() => _ = _voice.Session.RepeatLastAsync();

    private bool FirstTime(string key)
    {
        if (!_announced.Add(key)) return false;
        _announcedOrder.AddLast(key);
        // Going past 400 drops the oldest 80 keys (400 / 5), so 401 becomes 321. An evicted key
        // can be announced again.
        if (_announced.Count > MaxTrackedIds)
        {
            for (int i = 0; i < MaxTrackedIds / 5 && _announcedOrder.First != null; i++)
            {
                _announced.Remove(_announcedOrder.First!.Value);
                _announcedOrder.RemoveFirst();
            }
        }
        return true;
    }

    private void Speak(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        // Recorded before DND / minimized, so a later repeat still gets it.
        _queue.AddLast(text);
        while (_queue.Count > 12) _queue.RemoveFirst();
        if (_voice.Prefs.Dnd) return;
        // Minimized to the tray: speaking into a minimized desktop app is just noise.
        if (System.Windows.Application.Current?.MainWindow is { WindowState: System.Windows.WindowState.Minimized }) return;
        _voice.Session.SetAnnouncementVolume(_voice.Prefs.Volume);
        _ = _voice.Session.AnnounceAsync(text);
    }

    private void Nudge()
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        foreach ((string key, (string spoken, DateTimeOffset at)) in _readyPending.ToList())
            if (now - at >= NudgeAfter && _nudged.Add(key)) Speak(spoken);
    }
}
