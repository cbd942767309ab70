using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garvora.Core.Models;
using Garvora.Orders.Attention;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using WeldeFen.Strings;

namespace WeldeFen.Session;

// Внимание оператора раздела. Держит набор "новых" заказов, баннер и сигнал
// громкому каналу. Подписка на OrderMonitor.
//
// Должна быть жива всё время (Services, до ShowWindow), а не в ленте
// "Заказы": звонок сотруднику не должен ждать, пока человек откроет эту
// вкладку, и должен быть до первой отрисовки — иначе холодный старт
// проглатывает баннер.
public sealed class WorkAttention : IDisposable
{
    private readonly WorkSession _s;
    private readonly Lock _lock = new();
    /// <summary>
    /// Ids of orders that raised a new-order alert and are not yet marked seen; entries leave only
    /// via MarkSeen or when the order drops out of the loaded list.
    /// </summary>
    private HashSet<string> _unseen = [];
    private IReadOnlyList<AttentionItem> _items = [];
    private AttentionBanner? _banner;
    private CancellationTokenSource? _bannerHide;

    public WorkAttention(WorkSession session)
    {
        _s = session;
        _s.Monitor.OrdersChanged += OnOrders;
        _s.Monitor.OrderAlertRaised += OnAlert;
        _s.Monitor.ItemEventRaised += OnItem;
    }

    // Срез или баннер поменялись; UI перечитывает Items и Banner.
    public event Action? Changed;

    // Громкий канал. Только мгновенные события и новые заказы, не состояние;
    // вызывается с потока монитора, надо уметь сигналить отовсюду.
    public event Action<AttentionKind>? Signal;

    public IReadOnlyList<AttentionItem> Items
    {
        get { lock (_lock) return _items; }
    }

    public AttentionBanner? Banner
    {
        get { lock (_lock) return _banner; }
    }

    // Строка раздела по имени поля (S(WorkStrings.X) в Kotlin).
    public static string S(string kotlinField) =>
        WorkStrings.Table[char.ToUpperInvariant(kotlinField[0]) + kotlinField[1..]];

    public string Reason(string reason) => WaiterCalls.ReasonLabel(reason, _s.Monitor.Strings);

    public ScopeContext Scope() => new(_s.Me?.Role, _s.Monitor.Orders.MySub ?? _s.Me?.Sub,
        _s.Monitor.Orders.MyTableCodeIds, _s.AssignedTables,
        Monitor: _s.Mode == WorkMode.Monitor, All: _s.Prefs.NotifyAll);

    // Название стола: берём у события, иначе ищем в кеше кодов столов по id.
    // Не нашлось — null, тогда в тексте сойдёт ключ-резерв.
    public string? TableNameOf(string? qrCodeName, string? qrCode) => !string.IsNullOrWhiteSpace(qrCodeName) ? qrCodeName : qrCode is null ? null : _s.TableCodes.FirstOrDefault(c => string.Equals(c.Id, qrCode, StringComparison.OrdinalIgnoreCase))?.Name;

    // Заказ увидели. Убираем его из "новых"; если этот баннер моргает сейчас
    // — гасим, заказ больше не ждёт, шуметь не про что.
    public void MarkSeen(string orderId)
    {
        bool changed;
        lock (_lock)
        {
            changed = _unseen.Remove(orderId);
        }

        // Banner is read outside the lock, so a banner replaced between the check and
        // DismissBanner is closed as well.
        if (Banner?.OrderId == orderId)
            DismissBanner();

        if (changed)
            Recompute();
    }

    // Оператор раздела идёт к столику из баннера.
    public void Going(string orderId)
    {
        OrderSummary? o = _s.Monitor.Orders.Orders.FirstOrDefault(x => x.OrderId == orderId);
        // Fire-and-forget: the banner closes at once without waiting for the monitor call to
        // finish or checking whether it succeeded.
        if (o is not null) _ = _s.Monitor.DismissWaiterAsync(o);

        if (Banner?.OrderId == orderId) DismissBanner();
    }

    // Закрыть баннер вручную.
    public void DismissBanner()
    {
        lock (_lock)
        {
            _bannerHide?.Cancel();
            _bannerHide = null;
            _banner = null;
        }

        Changed?.Invoke();
    }

    private void OnOrders(OrdersUi ui)
    {
        Recompute();
    }

    public void Recompute()
    {
        OrdersUi ui = _s.Monitor.Orders;

        lock (_lock)
        {
            // While orders are loading the list may be partial, so pruning then would drop ids
            // that are still valid.
            if (!ui.Loading)
            {
                HashSet<string> ids = [.. ui.Orders.Select(o => o.OrderId)];
                _unseen.RemoveWhere(id => !ids.Contains(id));
            }
        }

        // В Build уходит копия набора, снятая под замком, а не живое множество.
        ScopeContext ctx = Scope();
        HashSet<string> copy;
        lock (_lock)
        {
            HashSet<string> c = [];
            foreach (string id in _unseen) c.Add(id);
            copy = c;
        }

        // Build runs outside the lock because it calls back into Scope and TableNameOf, which read
        // session state.
        IReadOnlyList<AttentionItem> items = AttentionCenter.Build(ui, copy,
            (o, kind) => AttentionScope.ShouldAlert(ctx, kind, o.WaiterSub, o.QrCode),
            o => TableNameOf(o.QrCodeName, o.QrCode));

        lock (_lock)
        {
            _items = items;
        }

        Changed?.Invoke();
    }

    private void OnAlert(OrderAlert a)
    {
        AttentionKind kind = a.Kind == OrderAlert.AlertKind.Called
            ? AttentionKind.Called : AttentionKind.Order;

        // Вызов или заказ не из зоны этого оператора раздела не трогаем:
        // иначе шумел бы весь зал.
        if (!AttentionScope.ShouldAlert(Scope(), kind, a.WaiterSub, a.QrCode))
            return;

        // Only new orders join the unseen set; guest calls are instant events and get just a
        // banner and a signal.
        if (kind == AttentionKind.Order)
            lock (_lock)
            {
                _unseen.Add(a.OrderId);
            }

        string text = AttentionText.Title(S, Reason, kind, TableNameOf(a.QrCodeName, a.QrCode),
            a.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture), a.Reason);

        // Without a table code the order id serves as the table key, so such alerts group per
        // order.
        Show(kind, a.OrderId, a.QrCode ?? a.OrderId, text);
        // Runs after Show so the attention list includes the order just added to the unseen set.
        Recompute();
    }

    private void OnItem(ItemEvent ev)
    {
        // Готовое
        // блюдо — повод на подход, достойный громкого канала, как заявка.
        if (ev.WorkflowStatus != "ready") return;

        // Ready dishes update only the banner and signal, not the unseen set, so no Recompute
        // follows.
        if (!AttentionScope.ShouldAlert(Scope(), AttentionKind.ItemReady, ev.WaiterSub, ev.QrCode)) return;

        string name = !string.IsNullOrWhiteSpace(ev.ItemName)
            ? ev.ItemName! : _s.Monitor.Orders.MenuNames.Items.TryGetValue(ev.ItemId, out string? n) ? n : WorkStrings.OrderItems;

        string text = AttentionText.Title(S, Reason, AttentionKind.ItemReady, TableNameOf(ev.QrCodeName, ev.QrCode),
            ev.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture), null, [name]);

        Show(AttentionKind.ItemReady, ev.OrderId, ev.QrCode ?? ev.OrderId, text);
    }

    private void Show(AttentionKind kind, string orderId, string tableKey, string text)
    {
        bool ring;
        CancellationTokenSource cts;
        lock (_lock)
        {
            (_banner, ring) = BannerCoalescer.Next(_banner, kind, orderId, tableKey, text, Environment.TickCount64, 2500L);
            // Each Show restarts the 5000 ms hide timer, so a burst of events keeps the banner up
            // 5 s after the last one.
            _bannerHide?.Cancel();
            _bannerHide = cts = new CancellationTokenSource();
        }

        Changed?.Invoke();

        // Звонит только то, что коалесцер счёл новым событием.
        if (ring) Signal?.Invoke(kind);

        // Not awaited; the returned task is dropped and cancellation is the only way to stop it
        // early.
        _ = HideLaterAsync(cts);
    }

    private async Task HideLaterAsync(CancellationTokenSource cts)
    {
        try
        {
            await Task.Delay(TimeSpan.FromMilliseconds(5000), cts.Token)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException) { return; }

        lock (_lock)
        {
            // A newer Show or a dismissal has replaced the source, so this timer must not clear a
            // banner that belongs to someone else.
            if (!ReferenceEquals(_bannerHide, cts)) return;
            _banner = null;
            _bannerHide = null;
        }

        Changed?.Invoke();
    }

    public void Dispose()
    {
        _s.Monitor.OrdersChanged -= OnOrders;
        _s.Monitor.OrderAlertRaised -= OnAlert;
        _s.Monitor.ItemEventRaised -= OnItem;
        lock (_lock)
        {
            // The cancelled source is not disposed or cleared; any pending HideLaterAsync just
            // returns.
            _bannerHide?.Cancel();
        }
    }
}
