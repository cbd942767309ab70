using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using WeldeFen.Session;
using Garvora.UI.Controls;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>POS for a table or a bill (Taking: search, categories, modifiers, ticket).</summary>
public sealed class TakingView : UserControl
{
    private readonly WorkSession _session;
    private readonly string _locationId;
    private TableCode? _table;   // mutable: picked from the table chips on the ticket
    private readonly TextBlock _where = Ux.Muted("");

    private void UpdateWhere()
        => _where.Text = string.Join(" · ",
            new[] { _table?.Name ?? _existing?.QrCodeName, _session.Location(_locationId)?.DisplayName }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
    private readonly OrderSummary? _existing;
    private readonly Action<string?> _onDone;
    private readonly ContentControl _menuHost = new();
    private readonly DockPanel _menuPanel = new();
    private readonly ContentControl _cachedHost = new();
    private readonly ContentControl _stripHost = new();
    private readonly ContentControl _tilesHost = new();
    private readonly ContentControl _ticketHost = new();
    private readonly TextBox _search = new() { MinWidth = 220, FontSize = 15, Padding = new Thickness(6) };
    private CdnMenu? _menu;
    private string? _cachedAt;        // non-null ⇒ the menu on screen is the offline cache
    private string? _menuError;
    private string? _category;        // null = all
    private IReadOnlyList<TicketLine> _lines = Array.Empty<TicketLine>();
    private readonly TextBox _orderNotes = new()
    {
        AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 48, Padding = new Thickness(6)
    };
    private int _guests;              // fiscal "№ персон"; 0 = none, step+save, never a digit pad
    private bool _sending;
    private bool _sent;
    private readonly int _initialGuests;
    private readonly DispatcherTimer _draftTimer = new() { Interval = TimeSpan.FromMilliseconds(300) };
    private string? _draftSnap;

    public TakingView(WorkSession session, string locationId, TableCode? table,
        OrderSummary? existing, Action<string?> onDone, TicketDraft? resume = null)
    {
        _session = session;
        _locationId = locationId;
        session.WarmRuProducts(locationId);   // the RU catalog behind the "won't sell it" gate
        _table = table;
        _existing = existing;
        _onDone = onDone;
        // When appending, the guest count starts from the existing order. _initialGuests remembers
        // it, so a draft stores guests only when they were changed.
        _guests = existing?.Guests ?? 0;          // appending → pre-fill the expected count
        _initialGuests = _guests;
        if (resume is not null)
        {
            _lines = resume.Lines;               // picked up where it stopped
            _orderNotes.Text = resume.OrderNotes ?? "";
            if (resume.Guests is { } rg) _guests = rg;
        }
        // A resumed draft has no snapshot, so the first render saves it again (for a phone
        // re-login, under the new login); a fresh start saves nothing until something changes.
        _draftSnap = resume is null ? DraftSnap() : null;

        // The timer fires once per scheduled save; stopping it first keeps a slow save from being
        // followed by another tick.
        _draftTimer.Tick += (_, _) => { _draftTimer.Stop(); _ = PersistDraftAsync(); };
        _orderNotes.TextChanged += (_, _) => ScheduleDraftSave();

        _search.TestId("pos-search");
        AutomationName(_search, WorkStrings.PosSearch);
        _search.TextChanged += (_, _) => RenderMenu();
        _orderNotes.TestId("pos-order-notes");
        AutomationName(_orderNotes, WorkStrings.TakingOrderNotesLabel);

        var crumb = existing is null
            ? WorkStrings.NewOrder
            : WorkStrings.AddItems + " · " + WorkStrings.TakingDraftAppendTitle(existing.OrderNumber);
        var exit = Ux.IconButton("\uE72B", WorkStrings.Cancel, null, () => _ = LeaveAsync());
        var header = Ux.Split(
            Ux.Row(exit, Ux.Column(0, Ux.Title(crumb), _where)),
            new ContentControl());
        UpdateWhere();
        header.Margin = new Thickness(8);

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), MinWidth = 340 });
        var ticketBorder = new Border
        {
            BorderThickness = new Thickness(1, 0, 0, 0),
            Child = _ticketHost,
            Padding = new Thickness(12),
        };
        ticketBorder.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        ticketBorder.SetResourceReference(Control.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        Grid.SetColumn(ticketBorder, 1);
        grid.Children.Add(_menuHost);
        grid.Children.Add(ticketBorder);

        var content = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        content.Children.Add(header);
        var headerDivider = Ux.Divider();
        DockPanel.SetDock(headerDivider, Dock.Top);
        content.Children.Add(headerDivider);
        content.Children.Add(grid);
        content.SetResourceReference(Control.BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = content;

        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Escape) { e.Handled = true; _ = LeaveAsync(); }
        };
        Loaded += async (_, _) =>
        {
            RenderTicket();
            await LoadMenuAsync();
        };
    }

    private static void AutomationName(DependencyObject o, string name) =>
        System.Windows.Automation.AutomationProperties.SetName(o, name);

    private async Task LoadMenuAsync()
    {
        _menuError = null;
        var cached = _session.PeekMenu(_locationId);        // last good load
        // The cached menu is shown only when nothing is on screen yet. A retry with a menu already
        // showing keeps it while the fetch runs.
        if (cached is not null && _menu is null)
        {
            _menu = cached;
            // Records when the cache was put on screen, not when it was fetched. A non-null value
            // marks the menu as offline until a fresh load succeeds.
            _cachedAt = DateTime.Now.ToString("HH:mm");
            RenderMenu();
        }
        else if (_menu is null)
            _menuHost.Content = new LoadingBox();
        try
        {
            var fresh = await _session.FetchMenuAsync(_locationId);
            // A successful fetch replaces whatever is shown and clears the offline banner. A
            // failure leaves an existing menu, cached or earlier fresh, in place and sets no
            // error.
            if (fresh is not null) { _menu = fresh; _cachedAt = null; }
            else if (_menu is null) _menuError = WorkStrings.TakingMenuLoadFailed;
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { if (_menu is null) _menuError = WorkStrings.TakingMenuLoadFailed; }
        RenderMenu();
    }

    private void RenderMenu()
    {
        if (_menu is null)
        {
            // The menu is still loading (LoadingBox is shown), so nothing is rendered yet.
            if (_menuError is null) return;
            _menuHost.Content = Ux.Column(8,
                Ux.Text(_menuError, "Garvora.Text.Body", Ux.Rgb(0xDC2626), false, true),
                Ux.Button(WorkStrings.TakingRetry, "pos-menu-retry", () => _ = LoadMenuAsync()));
            return;
        }
        var cats = TakingLogic.VisibleCategories(_menu);

        // The panel that holds the search box is built only once. Later renders swap only the
        // banner, strip and tiles, so the TextBox keeps its focus and caret while the cashier
        // types.
        if (!ReferenceEquals(_menuHost.Content, _menuPanel))
        {
            var topPanel = new StackPanel { Margin = new Thickness(12, 8, 12, 4) };
            topPanel.Children.Add(_cachedHost);     // offline banner, above search
            topPanel.Children.Add(Ux.Row(Ux.Text("\uE721 ", "Garvora.Text.Muted"), _search));
            topPanel.Children.Add(_stripHost);
            _menuPanel.Children.Clear();
            DockPanel.SetDock(topPanel, Dock.Top);
            _menuPanel.Children.Add(topPanel);
            _menuPanel.Children.Add(Ux.Group("taking-menu", new ScrollViewer
            {
                Content = _tilesHost, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            }));
            _menuHost.Content = _menuPanel;
        }

        // The banner lives outside _tilesHost: the search box must survive the swap.
        if (_cachedAt is not null)
        {
            var lbl = Ux.Caption(WorkStrings.TakingMenuFromCache(_cachedAt));
            var retry = Ux.Button(WorkStrings.TakingRetry, "pos-menu-retry", () => _ = LoadMenuAsync());
            retry.Margin = new Thickness(8, 0, 0, 0);
            _cachedHost.Content = Ux.Group("pos-menu-cached", Ux.Row(lbl, retry), lbl.Text);
        }
        else _cachedHost.Content = null;

        var strip = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        strip.Children.Add(Ux.Chip(WorkStrings.PosAllCategories, _category is null, "pos-cat-all",
            () => { _category = null; RenderMenu(); }));
        // Empty ids are dropped, so every surviving chip is testable.
        foreach (var c in cats.Where(c => c.Id.Length > 0))
            strip.Children.Add(Ux.Chip(c.Name, _category == c.Id, $"pos-cat-{c.Id}",
                () => { _category = c.Id; RenderMenu(); }));
        _stripHost.Content = Ux.Group("pos-category-strip", strip);

        var q = _search.Text.Trim();
        // A search runs only within the selected category; "all" (null) searches every visible
        // category.
        var items = cats.Where(c => _category is null || c.Id == _category)
            .SelectMany(c => c.Items)
            .Where(i => q.Length == 0 || i.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase))
            .ToList();
        var currency = _session.CurrencyOf(_locationId);
        var tiles = new WrapPanel { Margin = new Thickness(8) };
        foreach (var i in items) tiles.Children.Add(Tile(i, currency));
        _tilesHost.Content = items.Count == 0 ? new EmptyState { Title = WorkStrings.MenuEmpty } : tiles;
    }

    private UIElement Tile(CdnMenuItem item, string currency)
    {
        // A weighed line counts as one item in the badge, whatever its weight. For example, 0.35
        // kg of one product plus 2 pieces of another line of the same item shows 3.
        var inOrder = _lines.Where(l => l.ItemId == item.Id).Sum(l => l.SoldByWeight ? 1 : l.Quantity);
        var inner = Ux.Column(4, Ux.Text(item.Name, "Garvora.Text.Title", null, false, true),
            Ux.Muted(BillMoney.Format(item.Price, currency)));
        var body = new Grid();
        body.Children.Add(inner);
        if (inOrder > 0)
        {
            var badge = Ux.Pill(QtyFormat.FormatQty(inOrder), 0xFF2563EB, "menu-item-badge-" + item.Id);
            badge.HorizontalAlignment = HorizontalAlignment.Right;
            badge.VerticalAlignment = VerticalAlignment.Top;
            body.Children.Add(badge);
        }
        var btn = Ux.CardButton(body, "menu-item-" + item.Id, item.Name,
            () => _ = AddAsync(item));
        btn.Width = 200;
        btn.MinHeight = 88;
        btn.Margin = new Thickness(4);
        return btn;
    }

    private async Task AddAsync(CdnMenuItem item)
    {
        // The single gate before any line exists: a product the session refuses to sell
        // is simply not a line. WorkSession decides the refusal.
        string? refusal;
        try { refusal = await _session.RuTapRefusalAsync(_locationId, item.Id, item.Name, _existing); }
        catch (Exception ex) when (ex is not OperationCanceledException) { refusal = null; }     // inconclusive → the add proceeds
        if (refusal is not null)
        {
            GarvoraToasts.Show(this, refusal, null);
            return;
        }
        ItemChoice? choice = null;
        if (ItemChoice.NeedsDialog(item))
        {
            choice = await ItemOptionsDialog.AskAsync(this, item, _session.CurrencyOf(_locationId));
            // Dismissing the options dialog adds nothing.
            if (choice is null) return;              // cancelled
        }
        _lines = TakingLogic.Add(_lines, item, choice);
        RenderMenu();
        RenderTicket();
    }

    private void RenderTicket()
    {
        var currency = _session.CurrencyOf(_locationId);
        var panel = new StackPanel();
        panel.Children.Add(Ux.Section(WorkStrings.Ticket));
        // No table: takeaway tickets must be creatable.
        var tables = _session.TableCodes.Where(t => t.LocationId == _locationId).ToList();
        // The table picker is shown only for a new order at a location that has tables. Appending
        // keeps the existing order's table.
        if (_existing is null && tables.Count > 0)
        {
            var picker = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            picker.Children.Add(Ux.Chip(WorkStrings.PosNoTable, _table is null, null,
                () => { _table = null; UpdateWhere(); RenderTicket(); }));
            foreach (var t in tables)
                picker.Children.Add(Ux.Chip(t.Name, _table?.Id == t.Id, null,
                    () => { _table = t; UpdateWhere(); RenderTicket(); }));
            panel.Children.Add(picker);
        }
        if (_existing is null)
        {
            // The guest count stays within 0..50. Zero means none and is sent as null.
            var minus = Ux.Button("−", "pos-guest-minus", () => { _guests = Math.Max(0, _guests - 1); RenderTicket(); }, enabled: _guests > 0);
            var plus = Ux.Button("+", "pos-guest-plus", () => { _guests = Math.Min(50, _guests + 1); RenderTicket(); });
            var count = Ux.Text(WorkStrings.TakingGuestsLabel(_guests == 0 ? "—" : _guests.ToString()),
                "Garvora.Text.Body", null, false, true);
            count.VerticalAlignment = VerticalAlignment.Center;
            count.Margin = new Thickness(10, 0, 10, 0);
            panel.Children.Add(Ux.Group("pos-guest-bar", Ux.Row(minus, Ux.Group("pos-guest-count", count, count.Text), plus), count.Text));
        }
        if (_lines.Count == 0)
            panel.Children.Add(Ux.Muted(WorkStrings.TicketEmpty));
        else
            panel.Children.Add(Ux.Caption(WorkStrings.TakingDraftNewBlock));
        foreach (var l in _lines)
        {
            var info = Ux.Column(0, Ux.Text(l.Name, "Garvora.Text.Body", null, true, true));
            var opts = string.Join(", ", l.OptionNames.Values);
            if (opts.Length > 0) info.Children.Add(Ux.Muted(opts));
            if (l.Note is { } note) info.Children.Add(Ux.Muted("✎ " + note));
            // Weighed lines step by 0.1; rounding to 3 decimals keeps repeated steps from
            // drifting, so 0.3 − 0.1 gives 0.2 and not 0.19999…. How a quantity at or below zero
            // is handled is up to TakingLogic.SetQuantity.
            double step = l.SoldByWeight ? 0.1 : 1;
            var qty = Ux.Row(
                Ux.Button("−", null, () => { _lines = TakingLogic.SetQuantity(_lines, l.LineId, Math.Round(l.Quantity - step, 3)); RenderMenu(); RenderTicket(); }),
                Ux.Text(" " + QtyFormat.FormatLineQty(l.Quantity, l.SoldByWeight) + " ", "Garvora.Text.Body", null, false, true),
                Ux.Button("+", null, () => { _lines = TakingLogic.SetQuantity(_lines, l.LineId, Math.Round(l.Quantity + step, 3)); RenderMenu(); RenderTicket(); }),
                Ux.IconButton("\uE70F", WorkStrings.TakingLineNoteTitle, "pos-line-note-" + l.LineId,
                    () => _ = NoteAsync(l)));
            var row = Ux.Split(info, Ux.Column(2, qty, Ux.Text(BillMoney.Format(l.LineTotal, currency), "Garvora.Text.Body", null, true, true)));
            row.Margin = new Thickness(0, 6, 0, 6);
            panel.Children.Add(row);
            panel.Children.Add(Ux.Divider());
        }
        if (_existing is null)
        {
            panel.Children.Add(Ux.Caption(WorkStrings.TakingOrderNotesLabel));
            // The TextBox is reused across re-renders; detach it before re-parenting.
            if (_orderNotes.Parent is Panel oldParent) oldParent.Children.Remove(_orderNotes);
            panel.Children.Add(_orderNotes);
        }
        // The send button's count treats each weighed line as one item and rounds piece counts up.
        // For example, 2 pieces plus 0.4 kg gives 3.
        int seats = _lines.Sum(l => l.SoldByWeight ? 1 : (int)Math.Ceiling(l.Quantity));
        var total = Ux.Split(
            Ux.Text(WorkStrings.Total, "Garvora.Text.Title", null, false, true),
            Ux.Text(BillMoney.Format(TakingLogic.Total(_lines), currency), "Garvora.Text.Title", null, false, true));
        total.Margin = new Thickness(0, 12, 0, 8);
        panel.Children.Add(total);
        var send = Ux.Button(_sending ? WorkStrings.TakingSending : WorkStrings.TakingSendNew(seats),
            "taking-send", () => _ = SendAsync(), ButtonKind.Primary, _lines.Count > 0 && !_sending);
        send.HorizontalAlignment = HorizontalAlignment.Stretch;
        send.MinHeight = 52;
        panel.Children.Add(send);
        // Deleting drops everything — typed lines included — so it confirms; an empty ticket
        // has nothing worth confirming, and the exit already leaves it recoverable.
        if (_lines.Count > 0 && !_sending)
        {
            var wipe = Ux.Button(WorkStrings.TakingDraftDeleteAction, "pos-draft-delete",
                () => _ = DiscardAsync(), ButtonKind.Danger);
            wipe.HorizontalAlignment = HorizontalAlignment.Stretch;
            wipe.MinHeight = 48;
            wipe.Margin = new Thickness(0, 6, 0, 0);
            panel.Children.Add(wipe);
        }
        _ticketHost.Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // Every ticket render checks for a draft save. On a resumed draft the snapshot is null, so
        // the first render always saves it again.
        ScheduleDraftSave();
    }

    /// <summary>
    /// The snapshot holds only what a draft save depends on: table, guests, notes and each line's
    /// id, quantity and note. A change to anything else does not trigger a save.
    /// </summary>
    private string DraftSnap() =>
        $"{_table?.Id}|{_guests}|{_orderNotes.Text}|{string.Join(";", _lines.Select(l => $"{l.LineId}:{l.Quantity}:{l.Note}"))}";

    private void ScheduleDraftSave()
    {
        // Skips the save when nothing differs from the last snapshot, so a re-render with no edits
        // does not restart the timer or rewrite the draft. Once the ticket is sent or discarded,
        // no draft is ever queued again.
        if (_sent || DraftSnap() == _draftSnap) return;
        _draftSnap = DraftSnap();
        // Stop then Start restarts the 300 ms debounce, so a burst of taps or keystrokes produces
        // a single write after the input goes quiet.
        _draftTimer.Stop();
        _draftTimer.Start();
    }

    private async Task PersistDraftAsync()
    {
        if (_sent) return;
        string owner;
        try
        {
            owner = await _session.Drafts.OwnerIdAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return; /* no owner → nothing saved */ }
        var notes = string.IsNullOrWhiteSpace(_orderNotes.Text) ? null : _orderNotes.Text;
        var draft = new TicketDraft
        {
            OwnerId = owner,
            LocationId = _locationId,
            TableId = _table?.Id ?? _existing?.QrCode,
            TableName = _table?.Name ?? _existing?.QrCodeName,
            TargetOrderId = _existing?.OrderId,
            TargetOrderNumber = _existing?.OrderNumber,
            Lines = _lines,
            OrderNotes = _existing is null ? notes : null,
            Guests = _guests == _initialGuests || (_lines.Count <= 0 && _existing is null) ? null : _guests,
            SavedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };
        await _session.Drafts.SaveAsync(draft);
    }

    /// <summary>Wiping the ticket clears the stored draft and closes Taking — nothing is left
    /// to resume.</summary>
    private async Task DiscardAsync()
    {
        var dlg = new GarvoraDialog { Title = WorkStrings.TakingDraftDeleteConfirmTitle };
        dlg.Content = new TextBlock { Text = WorkStrings.TakingDraftDeleteConfirmText, TextWrapping = TextWrapping.Wrap };
        dlg.PrimaryText = WorkStrings.TakingDraftDeleteAction;
        dlg.SecondaryText = WorkStrings.Cancel;
        dlg.IsDestructive = true;
        dlg.PrimaryTestId = "pos-draft-delete-confirm";
        if (!await GarvoraDialogs.ShowAsync(this, dlg)) return;
        // Set before the awaits, so a timer tick or a pending PersistDraftAsync that runs
        // afterwards returns early and cannot write the draft back after it is cleared.
        _sent = true;                          // the queued write must never resurrect it
        _draftTimer.Stop();
        await _session.Drafts.ClearAsync(_locationId);
        _onDone(null);
    }

    private async Task NoteAsync(TicketLine l)
    {
        var text = new TextBox
        {
            Text = l.Note ?? "", MinWidth = 360, MinHeight = 56,
            AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(6),
        };
        text.TestId("pos-line-note-text");
        var presets = new WrapPanel();
        foreach (var key in NotePresets)
        {
            // Each preset key is looked up as "TakingNotePreset" + key in the current locale's
            // string table.
            var label = WorkStrings.Table.Get("TakingNotePreset" + key, _session.Locale);
            presets.Children.Add(Ux.Chip(label, false, "pos-note-preset-" + key,
                () => text.Text = string.IsNullOrWhiteSpace(text.Text) ? label : text.Text.TrimEnd() + ", " + label));
        }
        bool cleared = false;
        GarvoraDialog? dialog = null;
        var clear = Ux.Button(WorkStrings.TakingLineNoteClear, "pos-line-note-clear", () =>
        {
            // Clear closes the dialog as if Apply had been pressed; the flag makes the note null
            // and ignores whatever is typed.
            cleared = true;
            dialog?.RequestClose(true);
        });
        dialog = new GarvoraDialog
        {
            Title = WorkStrings.TakingLineNoteTitle,
            Content = Ux.Group("pos-line-note-sheet",
                Ux.Column(8, Ux.Muted(WorkStrings.TakingLineNoteHint), presets, text, clear)),
            PrimaryText = WorkStrings.TakingLineNoteApply,
            SecondaryText = WorkStrings.Cancel,
            PrimaryTestId = "pos-line-note-apply",
        };
        if (!await GarvoraDialogs.ShowAsync(this, dialog)) return;
        // The note is applied only when the dialog returns true, whether through Apply or Clear.
        _lines = TakingLogic.SetNote(_lines, l.LineId, cleared ? null : text.Text);
        RenderTicket();
    }

    /// <summary>One-tap kitchen notes. The cashier can add free text on top.</summary>
    private static readonly string[] NotePresets =
        { "NoOnion", "NoGarlic", "Spicier", "NotSpicy", "SauceAside", "Takeaway" };

    private async Task SendAsync()
    {
        // Stops double taps: _sending is set before the first await, and RenderTicket then
        // disables the send button.
        if (_sending || _lines.Count == 0) return;
        _sending = true;
        RenderTicket();
        try
        {
            var orderNote = string.IsNullOrWhiteSpace(_orderNotes.Text) ? null : _orderNotes.Text.Trim();
            var (opId, result) = await _session.SubmitTicketAsync(_locationId, _lines, _existing?.OrderId, _table, orderNote, _guests > 0 ? _guests : null);
            // Sent or queued, the ticket is final: the draft goes so the kitchen never gets it twice.
            if (result.Success || result.OperationId is not null)
            {
                _sent = true;           // a queued ticket is final too
                _draftTimer.Stop();     // the committed order is not a draft anymore
                await _session.Drafts.ClearAsync(_locationId);
            }
            if (result.Success)
                _onDone(WorkStrings.FlashSentToKitchen);
            else if (result.OperationId is not null)
                _onDone(WorkStrings.PosOfflineOrderQueued(_existing?.OrderNumber.ToString()
                    ?? opId[..Math.Min(6, opId.Length)]));
            else
            {
                GarvoraToasts.Show(this, $"{WorkStrings.FlashActionFailed}{(result.Error is null ? "" : $": {result.Error}")}", null);
                // Only on failure does the screen reopen for editing. On success or queueing
                // _onDone leaves Taking, so _sending is never reset.
                _sending = false;
                RenderTicket();
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            GarvoraToasts.Show(this, $"{WorkStrings.FlashActionFailed}: {ex.Message}", null);
            _sending = false;
            RenderTicket();
        }
    }

    private async Task LeaveAsync()
    {
        // Flush a still-pending draft write before leaving — otherwise the last
        // 300 ms of input would be lost.
        if (!_sending && !_sent && _draftTimer.IsEnabled)
        {
            _draftTimer.Stop();
            await PersistDraftAsync();
        }
        _onDone(null);
    }
}
