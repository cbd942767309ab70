using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.UI.Controls;
using WeldeFen.Session;
using WeldeFen.Ui;
using Garvora.UI.Localization;
using Garvora.Orders.Bill;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using WeldeFen.Strings;
using static WeldeFen.Ui.Ux;
using System.Windows.Threading;

namespace WeldeFen.Screens;

/// <summary>
/// Taking an order: the menu with the current MenuNames overlay and stoplist,
/// category chips and search, and the ticket column with table, guests,
/// lines, guest allergy, notes and the send button. The draft is saved
/// shortly after every edit. Escape returns.
/// </summary>
public sealed class TakingView : UserControl
{
    private readonly WorkSession _session;
    private readonly string _locationId;
    private readonly TextBlock _where = Muted("");

    private TableCode? _table;          // null = table not picked yet
    private readonly OrderSummary? _existing;   // null = a new order
    private readonly Action<string?> _onDone;

    // the menu pane: one host whose panel is built once and then reused
    private readonly ContentControl _menuHost = new();
    private readonly DockPanel _menuPanel = new();
    private readonly ContentControl _cachedHost = new();
    private readonly ContentControl _stripHost = new();
    private readonly ContentControl _tilesHost = new();
    private readonly ContentControl _ticketHost = new();
    private readonly TextBox _search = new() { MinWidth = 220, FontSize = 15, Padding = new Thickness(6) };
    private Grid? _searchBox;
    private readonly TextBox _orderNotes = new() { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 48, Padding = new Thickness(6) };
    private CdnMenu? _menu;
    private long _menuFetchedAtMs;                 // 0 until a fresh fetch
    private string? _cachedAt;                     // "HH:mm" when showing the cached menu
    private string? _menuError;                    // the load failure line
    private string? _category;                     // null = every category
    private IReadOnlyList<TicketLine> _lines = Array.Empty<TicketLine>();
    private int _guests;
    private bool _sending;
    private bool _sent;

    /// The guest count the screen started with.
    private readonly int _initialGuests;

    /// Draft persistence. Every edit arms this quiet 300 ms window, then one
    /// snapshot is written.
    private readonly DispatcherTimer _draftTimer = new() { Interval = TimeSpan.FromMilliseconds(300) };
    private string? _draftSnap;

    /// The guest's allergy for this order. For a new order it rides with the
    /// submit; for an existing one a changed value is saved right away.
    private GuestAllergy? _allergy;
    private GuestAllergy? _sentAllergy;
    private bool _allergySaving;

    // Bumped from any thread when the stoplist changes; read with Volatile in ShownMenu.
    private int _stoplistVer;

    /// Set while a menu refresh after an orders update is queued on the UI thread.
    private bool _namesQueued;

    // Cached overlaid and stoplisted view of _menu, keyed on its inputs.
    private CdnMenu? _shownRaw;
    private MenuNames? _shownNames;
    private string? _shownLocale;
    private int _shownStoplistVer = -1;
    private long _shownMenuAtMs = -1;
    private CdnMenu? _shown;
    private CdnMenu? _renderedMenu;    // the menu the layout was built from

    private static readonly string[] NotePresets = { "NoOnion", "NoGarlic", "Spicier", "NotSpicy", "SauceAside", "Takeaway" };

    // The stoplist changes on any thread: count it and re-render on the UI thread.
    private void OnStoplistChanged()
    {
        // Bump the version before queueing the render, so ShownMenu sees a new key and rebuilds
        // instead of returning the cached view.
        Interlocked.Increment(ref _stoplistVer);
        Dispatcher.BeginInvoke(RenderMenu);
    }

    // Orders updates land on any thread: marshal onto the UI thread and
    // re-render only when the shown menu changed.
    private void OnOrders(OrdersUi _)
    {
        // Collapses a burst of updates into one queued check. The flag is cleared on the UI thread
        // before the check, so an update that arrives during the check queues another.
        if (_namesQueued) { return; }
        _namesQueued = true;
        Dispatcher.BeginInvoke(() =>
        {
            _namesQueued = false;
            // ShownMenu hands back the same cached instance while its inputs are unchanged, so
            // this reference test re-renders only when a new MenuNames, locale, stoplist version
            // or fetch made a different menu.
            if (_menu is not null && ShownMenu() != _renderedMenu) { RenderMenu(); }
        });
    }

    // A language change re-renders and reloads the menu.
    private void OnLanguage(object? sender, EventArgs e)
    {
        Dispatcher.BeginInvoke(() => { RenderMenu(); _ = LoadMenuAsync(); });
    }

    /// The menu as the guest will see it: names overlaid and stop flags
    /// applied, cached on the inputs the overlay reads (MenuNames reference,
    /// locale, stoplist version, fetch stamp).
    private CdnMenu? ShownMenu()
    {
        var raw = _menu;
        if (raw is null) { return null; }
        var names = _session.Monitor.Orders.MenuNames;
        var locale = _session.Locale;
        // Pairs with the Interlocked.Increment in OnStoplistChanged, which may run on another
        // thread.
        var stop = Volatile.Read(ref _stoplistVer);
        var stamp = _menuFetchedAtMs;
        // The cache compares MenuNames and the raw menu by reference, so only a new instance
        // counts as a change; the same object is treated as unchanged.
        if (_shown is not null && ReferenceEquals(_shownRaw, raw) && ReferenceEquals(_shownNames, names)
            && _shownLocale == locale && _shownStoplistVer == stop && _shownMenuAtMs == stamp)
        {
            return _shown;
        }
        _shownRaw = raw; _shownNames = names; _shownLocale = locale;
        _shownStoplistVer = stop; _shownMenuAtMs = stamp;
        // The names overlay is applied first, then the stoplist, and the fetch stamp rides along
        // with the result.
        return _shown = _session.Lan.ApplyStoplist(Garvora.Orders.Hall.CdnMenuLang.Overlay(raw, names, locale), stamp);
    }

    public TakingView(WorkSession session, string locationId, TableCode? table, OrderSummary? existing, Action<string?> onDone,
                      TicketDraft? resume = null)
    {
        _session = session;
        _locationId = locationId;
        _session.WarmRuProducts(locationId);
        _table = table;
        _existing = existing;
        _onDone = onDone;
        _guests = existing?.Guests ?? 0;
        // The baseline PersistDraftAsync compares against.
        _initialGuests = _guests;
        // Both start from the normalized stored value, so only a later edit counts as unsaved.
        _allergy = _sentAllergy = GuestAllergies.Normalize(existing?.GuestAllergy);
        if (resume is not null)
        {
            _lines = resume.Lines;
            _orderNotes.Text = resume.OrderNotes ?? "";
            if (resume.Guests is { } g) { _guests = g; }
        }
        // A resumed draft already on disk must not be re-saved as itself; any
        // edit after render arms the debounce.
        _draftSnap = DraftSnap();
        // Stop first so each quiet window writes once.
        _draftTimer.Tick += (_, _) => { _draftTimer.Stop(); PersistDraftAsync(); };
        _orderNotes.TextChanged += (_, _) => ScheduleDraftSave();
        _search.TestId("pos-search");
        AutomationName(_search, WorkStrings.PosSearch);
        _search.TextChanged += (_, _) => RenderMenu();
        _orderNotes.TestId("pos-order-notes");
        AutomationName(_orderNotes, WorkStrings.TakingOrderNotesLabel);

        var header = existing is null ? WorkStrings.NewOrder
            : WorkStrings.AddItems + " · " + WorkStrings.TakingDraftAppendTitle(existing.OrderNumber);
        var back = IconButton("\uE72B", WorkStrings.Cancel, null, () => _ = LeaveAsync());
        var body = Split(Row(back, Column(0, Title(header), _where)), new ContentControl());
        UpdateWhere();
        body.Margin = new Thickness(8);

        // Menu and ticket columns share the width 3:2; the ticket keeps at least 340.
        var merger = new Grid();
        merger.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
        merger.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), MinWidth = 340 });
        var divider = new Border
        {
            BorderThickness = new Thickness(1, 0, 0, 0),
            Child = _ticketHost,
            Padding = new Thickness(12),
        };
        divider.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        divider.SetResourceReference(Control.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        Grid.SetColumn(divider, 1);
        merger.Children.Add(_menuHost);
        merger.Children.Add(divider);

        var root = new DockPanel();
        DockPanel.SetDock(body, Dock.Top);
        root.Children.Add(body);
        var rule = Divider();
        DockPanel.SetDock(rule, Dock.Top);
        root.Children.Add(rule);
        root.Children.Add(merger);
        root.SetResourceReference(Control.BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = root;
        PreviewKeyDown += (_, e) =>
        {
            // PreviewKeyDown tunnels, so Escape is caught even while focus sits in the search or
            // notes box. Handled stops it from reaching them.
            if (e.Key == Key.Escape) { e.Handled = true; _ = LeaveAsync(); }
        };

        Loaded += async (_, _) =>
        {
            // Remove before add so a repeated Loaded never subscribes twice. Unloaded detaches
            // again so the session events stop reaching a view that is gone.
            _session.Monitor.OrdersChanged -= OnOrders;
            _session.Monitor.OrdersChanged += OnOrders;
            _session.Lan.StoplistChanged -= OnStoplistChanged;
            _session.Lan.StoplistChanged += OnStoplistChanged;
            GarvoraLanguage.Changed -= OnLanguage;
            GarvoraLanguage.Changed += OnLanguage;
            RenderTicket();
            await LoadMenuAsync();
        };
        Unloaded += (_, _) =>
        {
            _session.Monitor.OrdersChanged -= OnOrders;
            _session.Lan.StoplistChanged -= OnStoplistChanged;
            GarvoraLanguage.Changed -= OnLanguage;
        };
    }

    private void UpdateWhere()
        => _where.Text = string.Join(" · ", new[] { _table?.Name ?? _existing?.QrCodeName, _session.Location(_locationId)?.DisplayName }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

    private static void AutomationName(DependencyObject o, string name)
    {
        System.Windows.Automation.AutomationProperties.SetName(o, name);
    }

    // --- menu -------------------------------------------------------------

    private async Task LoadMenuAsync()
    {
        // A failed first load is an error line with a Retry button.
        _menuError = null;
        // Cached copy first, then a fresh fetch.
        var warm = _session.PeekMenu(_locationId);
        // The cached copy is used only while nothing is shown yet. _cachedAt is the local time it
        // was shown, not the age of the cache.
        if (warm is not null && _menu is null)
        {
            _menu = warm;
            _cachedAt = DateTime.Now.ToString("HH:mm");
            RenderMenu();
        }
        else if (_menu is null) { _menuHost.Content = new LoadingBox(); }
        try
        {
            var fresh = await _session.FetchMenuAsync(_locationId);
            // A null fetch keeps whatever menu is shown. It becomes an error only when there is
            // nothing to show.
            if (fresh is not null)
            {
                _menu = fresh;
                _menuFetchedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // Cleared only on a fresh menu, so after a failed fetch the cached line and its
                // Retry stay up.
                _cachedAt = null;
            }
            else if (_menu is null)
            {
                _menuError = WorkStrings.TakingMenuLoadFailed;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            if (_menu is null)
            {
                _menuError = WorkStrings.TakingMenuLoadFailed;
            }
        }
        RenderMenu();
    }

    private void RenderMenu()
    {
        var menu = ShownMenu();
        if (menu is null)
        {
            // No menu and no error means still loading, so the LoadingBox stays.
            if (_menuError is null) { return; }
            // An error plus a retry.
            _menuHost.Content = Column(8,
                Text(_menuError, "Garvora.Text.Body", Rgb(0xDC2626)),
                Button(WorkStrings.TakingRetry, "pos-menu-retry", () => _ = LoadMenuAsync()));
            return;
        }
        // The panel is built only when the host shows something else: the first time, or after
        // loading or error content replaced it. Later renders only swap the hosts' contents, so
        // the search box keeps its focus and text.
        if (!ReferenceEquals(_menuHost.Content, _menuPanel))
        {
            // Cached line, search and category chips stacked above the tiles.
            var chrome = new StackPanel { Margin = new Thickness(12, 8, 12, 4) };
            chrome.Children.Add(_cachedHost);
            chrome.Children.Add(Row(Text("\uE721 ", "Garvora.Text.Muted"), SearchBox()));
            chrome.Children.Add(_stripHost);
            // A WPF element can have only one parent. Clearing detaches the old chrome, which
            // holds the shared search box, before a new chrome adopts it.
            _menuPanel.Children.Clear();
            DockPanel.SetDock(chrome, Dock.Top);
            _menuPanel.Children.Add(chrome);
            _menuPanel.Children.Add(Group("taking-menu", new ScrollViewer { Content = _tilesHost, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }));
            _menuHost.Content = _menuPanel;
        }
        // Recorded so OnOrders can tell whether the shown menu has changed since this layout.
        _renderedMenu = menu;

        var visible = TakingLogic.VisibleCategories(menu);
        if (_cachedAt is { } cachedAt)
        {
            var cachedLine = Caption(WorkStrings.TakingMenuFromCache(cachedAt));
            var retry = Button(WorkStrings.TakingRetry, "pos-menu-retry", () => _ = LoadMenuAsync());
            retry.Margin = new Thickness(8, 0, 0, 0);
            _cachedHost.Content = Group("pos-menu-cached", Row(cachedLine, retry), cachedLine.Text);
        }
        else
        {
            _cachedHost.Content = null;
        }

        // Category chips at the top; the WrapPanel wraps long rows.
        var strip = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        strip.Children.Add(Chip(WorkStrings.PosAllCategories, _category is null,
            "pos-cat-all", () => { _category = null; RenderMenu(); }));
        // Categories with an empty Id get no chip, but their items still show under All, because a
        // null _category matches every visible category.
        foreach (var c in visible.Where(c => c.Id.Length > 0))
        {
            var catId = c.Id;
            strip.Children.Add(Chip(c.Name, _category == catId, "pos-cat-" + catId,
                () => { _category = catId; RenderMenu(); }));
        }
        _stripHost.Content = Group("pos-category-strip", strip);

        var query = _search.Text.Trim();
        // The search filters within the chosen category and matches names case-insensitively in
        // the current culture.
        var items = visible.Where(c => _category is null || c.Id == _category)
            .SelectMany(c => c.Items)
            .Where(i => query.Length == 0 || i.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase))
            .ToList();
        var currency = _session.CurrencyOf(_locationId);
        var tiles = new WrapPanel { Margin = new Thickness(8) };
        foreach (var item in items)
        {
            tiles.Children.Add(Tile(item, currency));
        }
        _tilesHost.Content = items.Count == 0
            ? new EmptyState { Title = WorkStrings.MenuEmpty }
            : tiles;
    }

    private UIElement Tile(CdnMenuItem item, string currency)
    {
        // A weighed line counts as 1 whatever its weight, and other lines count their quantity. A
        // 0.35 weighed line plus a 2-piece line gives a badge of 3.
        var qty = _lines.Where(l => l.ItemId == item.Id).Sum(l => l.SoldByWeight ? 1 : l.Quantity);
        // The badge sits top-right over the name and price.
        var inner = Column(4, Text(item.Name, "Garvora.Text.Title"), Muted(BillMoney.Format(item.Price, currency)));
        var stack = new Grid();
        stack.Children.Add(inner);
        if (qty > 0)
        {
            var badge = Pill(QtyFormat.FormatQty(qty), 0xFF2563EB, "menu-item-badge-" + item.Id);
            badge.HorizontalAlignment = HorizontalAlignment.Right;
            badge.VerticalAlignment = VerticalAlignment.Top;
            stack.Children.Add(badge);
        }
        var tile = CardButton(stack, "menu-item-" + item.Id, item.Name,
            () => { _ = AddAsync(item); }, null, null, 1);
        tile.Width = 200; tile.MinHeight = 88;
        tile.Margin = new Thickness(4);
        return tile;
    }
    // --- taking -----------------------------------------------------------

    private async Task AddAsync(CdnMenuItem item)
    {
        // A refusal stops the add; a failed check does not.
        string? refusal;
        try
        {
            refusal = await _session.RuTapRefusalAsync(_locationId, item.Id, item.Name, _existing);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { refusal = null; }
        if (refusal is not null) { GarvoraToasts.Show(this, refusal); return; }

        ItemChoice? choice = null;
        if (ItemChoice.NeedsDialog(item))
        {
            choice = await ItemOptionsDialog.AskAsync(this, item, _session.CurrencyOf(_locationId));
            if (choice is null) { return; }
        }
        _lines = TakingLogic.Add(_lines, item, choice);
        // The menu re-renders too, so the tile badges pick up the new quantity.
        RenderMenu(); RenderTicket();
    }

    private void RenderTicket()
    {
        var currency = _session.CurrencyOf(_locationId);
        var panel = new StackPanel();
        panel.Children.Add(Section(WorkStrings.Ticket));
        var tables = _session.TableCodes.Where(t => t.LocationId == _locationId).ToList();

        // Table chips appear only on a new order and only when this location has tables.
        if (_existing is null && tables.Count > 0)
        {
            var chips = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            chips.Children.Add(Chip(WorkStrings.PosNoTable, _table is null, null,
                () => { _table = null; UpdateWhere(); RenderTicket(); }));
            foreach (var t in tables)
            {
                chips.Children.Add(Chip(t.Name, _table?.Id == t.Id, null,
                    () => { _table = t; UpdateWhere(); RenderTicket(); }));
            }
            panel.Children.Add(chips);
        }

        if (_existing is null)
        {
            // Guests stay within 0..50. The label shows 0 as "—", and 0 is submitted as no count.
            var minus = Button("−", "pos-guest-minus", () => { _guests = Math.Max(0, _guests - 1); RenderTicket(); }, ButtonKind.Normal, _guests > 0);
            var plus = Button("+", "pos-guest-plus", () => { _guests = Math.Min(50, _guests + 1); RenderTicket(); }, ButtonKind.Normal, true);
            var count = Text(WorkStrings.TakingGuestsLabel(_guests == 0 ? "—" : _guests.ToString()));
            count.VerticalAlignment = VerticalAlignment.Center;
            count.Margin = new Thickness(10, 0, 10, 0);
            panel.Children.Add(Group("pos-guest-bar", Row(minus, Group("pos-guest-count", count, count.Text), plus), count.Text));
        }

        if (_lines.Count == 0)
        {
            panel.Children.Add(Muted(WorkStrings.TicketEmpty));
        }
        else
        {
            panel.Children.Add(Caption(WorkStrings.TakingDraftNewBlock));
        }

        // Lines whose item matches the guest's allergy get a marker.
        var allergyMarks = TicketGuestAllergy.LineMatches(
            _allergy, _lines, TicketGuestAllergy.MenuItems(ShownMenu()));

        foreach (var line in _lines)
        {
            var info = Column(0, Text(line.Name, "Garvora.Text.Body", null, true));
            var opts = string.Join(", ", line.OptionNames.Values);
            if (opts.Length > 0) { info.Children.Add(Muted(opts)); }
            if (line.Note is { } lineNote) { info.Children.Add(Muted("✎ " + lineNote)); }
            if (allergyMarks.TryGetValue(line.LineId, out var allergyTags))
            {
                var marker = Caption(TicketGuestAllergy.MarkText(allergyTags, WorkStrings.PosTakingGuestAllergyContains, _session.Locale));
                marker.FontWeight = FontWeights.Bold;
                marker.Foreground = Rgb(0xB91C1C);
                AutomationProperties.SetAutomationId(marker, "pos-line-allergy-" + line.LineId);
                info.Children.Add(marker);
            }
            // Items sold by weight step by 0.1.
            var qtyStep = line.SoldByWeight ? 0.1 : 1;
            // Round to 3 decimals so repeated 0.1 steps do not drift in binary. For example, 0.3 -
            // 0.1 is 0.19999999999999998 and rounds back to 0.2.
            var qty = Row(Button("−", "pos-line-dec-" + line.LineId,
                    () => { _lines = TakingLogic.SetQuantity(_lines, line.LineId, Math.Round(line.Quantity - qtyStep, 3)); RenderMenu(); RenderTicket(); },
                    ButtonKind.Normal, true),
                Text(" " + QtyFormat.FormatLineQty(line.Quantity, line.SoldByWeight) + " "),
                Button("+", null, () => { _lines = TakingLogic.SetQuantity(_lines, line.LineId, Math.Round(line.Quantity + qtyStep, 3)); RenderMenu(); RenderTicket(); }),
                IconButton("\uE70F", WorkStrings.TakingLineNoteTitle, "pos-line-note-" + line.LineId, () => { _ = NoteAsync(line); }),
                RemoveLineButton(line));
            var lineRow = Split(info, Column(2, qty,
                Text(BillMoney.Format(line.LineTotal, currency), "Garvora.Text.Body", null, true)));
            lineRow.Margin = new Thickness(0, 6, 0, 6);
            panel.Children.Add(lineRow);
            panel.Children.Add(Divider());
        }

        var guestAllergy = GuestAllergyBlock();
        if (guestAllergy is not null) { panel.Children.Add(guestAllergy); }

        // Order notes on a new order only; the field is moved over from the
        // previous render so what was typed stays.
        if (_existing is null)
        {
            panel.Children.Add(Caption(WorkStrings.TakingOrderNotesLabel));
            // An element has a single parent, so the shared notes box is detached from the old
            // panel before this one takes it.
            if (_orderNotes.Parent is Panel notesParent) { notesParent.Children.Remove(_orderNotes); }
            panel.Children.Add(_orderNotes);
        }

        // The same rule as the badge, with piece quantities rounded up. Lines of 3 pieces and 0.4
        // weighed give 4 on the send button.
        var totalItems = _lines.Sum(l => l.SoldByWeight ? 1 : (int)Math.Ceiling(l.Quantity));
        var totalRow = Split(Text(WorkStrings.Total, "Garvora.Text.Title"), Text(BillMoney.Format(TakingLogic.Total(_lines), currency), "Garvora.Text.Title"));
        totalRow.Margin = new Thickness(0, 12, 0, 8);
        panel.Children.Add(totalRow);
        var send = Button(_sending ? WorkStrings.TakingSending : WorkStrings.TakingSendNew(totalItems), "taking-send", () => { _ = SendAsync(); },
            ButtonKind.Primary, _lines.Count > 0 && !_sending);
        send.HorizontalAlignment = HorizontalAlignment.Stretch;
        send.MinHeight = 52; panel.Children.Add(send);
        if (_lines.Count > 0 && !_sending)
        {
            var discard = Button(WorkStrings.TakingDraftDeleteAction, "pos-draft-delete",
                () => { _ = DiscardAsync(); }, ButtonKind.Danger, true);
            discard.HorizontalAlignment = HorizontalAlignment.Stretch;
            discard.MinHeight = Ux.Touch; discard.Margin = new Thickness(0, 6, 0, 0);
            panel.Children.Add(discard);
        }
        _ticketHost.Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        // Every render may follow an edit: arm the draft save.
        ScheduleDraftSave();
    }

    /// The guest allergy option, shown only where GuestAllergies.Offered allows
    /// it: a button while none is recorded, otherwise the recorded plaque as a
    /// button. Either opens the editing dialog.
    private UIElement? GuestAllergyBlock()
    {
        // Items already on an existing order count as a selection too.
        var hasSelection = _lines.Count > 0 || (_existing?.ItemsCount ?? 0) > 0;
        if (!GuestAllergies.Offered(_session.Location(_locationId)?.BusinessType, hasSelection, _allergy))
        {
            return null;
        }
        UIElement control;
        if (_allergy is null)
        {
            var open = Button(WorkStrings.PosTakingGuestAllergyOpen, "pos-guest-allergy-btn",
                () => { _ = EditGuestAllergyAsync(); }, ButtonKind.Normal, !_allergySaving);
            open.HorizontalAlignment = HorizontalAlignment.Left;
            control = open;
        }
        else
        {
            var plaque = Text(TicketGuestAllergy.PlaqueText(_allergy, WorkStrings.PosTakingGuestAllergyTitle, _session.Locale),
                "Garvora.Text.Body", Rgb(0x7F1D1D), true, true);
            control = CardButton(plaque, "pos-guest-allergy-plaque",
                WorkStrings.PosTakingGuestAllergyEdit, () => { _ = EditGuestAllergyAsync(); },
                Rgb(0xDC2626, 0.5), Rgb(0xDC2626, 0.14), 1);
        }
        var holder = new StackPanel { Margin = new Thickness(0, 8, 0, 8) };
        holder.Children.Add(control);
        return holder;
    }

    /// Opens the dialog, stores a changed result, re-renders, and on an
    /// existing order saves it right away.
    private async Task EditGuestAllergyAsync()
    {
        // One save at a time; the button is also disabled while it runs.
        if (_allergySaving) { return; }
        var result = await GuestAllergyDialog.AskAsync(this, _allergy, _session.Locale);
        if (result is null) { return; }
        // Compare normalized values so reopening and confirming the same allergy changes nothing.
        var value = GuestAllergies.Normalize(result.Value);
        if (GuestAllergies.Same(value, _allergy)) { return; }
        _allergy = value;
        RenderTicket();
        // On a new order the value stays in memory until SendAsync carries it with the submit.
        if (_existing is not null) { await SaveGuestAllergyAsync(value, quiet: false); }
    }

    private async Task SaveGuestAllergyAsync(GuestAllergy value, bool quiet)
    {
        var existing = _existing;
        if (existing is null) { return; }
        _allergySaving = true;
        bool ok = false;
        try
        {
            var result = await _session.UpdateGuestAllergyAsync(_locationId, existing.OrderId, value);
            ok = result.Success || result.OperationId is not null; // a queued offline save counts
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { ok = false; }
        _allergySaving = false;
        // _sentAllergy moves only on success or a queue, so a later send still sees the difference
        // and tries again.
        if (ok) { _sentAllergy = value; }
        else if (!quiet) { GarvoraToasts.Show(this, WorkStrings.PosTakingGuestAllergyNotSaved); }
        // Once sent, the screen is leaving and the ticket is not rebuilt.
        if (!_sent) { RenderTicket(); }
    }

    // --- draft autosave ---------------------------------------------------

    private string DraftSnap()
        => _table?.Id + "|" + _guests + "|" + _orderNotes.Text + "|"
            + string.Join(";", _lines.Select(l => $"{l.LineId}:{l.Quantity}:{l.Note}"));

    /// Arm the 300 ms window - a no-op when the snapshot did not change.
    private void ScheduleDraftSave()
    {
        if (_sent) { return; }
        var snap = DraftSnap();
        if (snap == _draftSnap) { return; }
        _draftSnap = snap;
        // Stop then Start restarts the window, so the save lands 300 ms after the last edit, not
        // the first.
        _draftTimer.Stop();
        _draftTimer.Start();
    }

    /// Build the draft snapshot and save it.
    private async Task PersistDraftAsync()
    {
        // After a send or a discard the draft has been cleared and must not come back.
        if (_sent) { return; }   // the draft is already gone
        string owner;
        try
        {
            owner = await _session.Drafts.OwnerIdAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return; }
        // A send or discard may have cleared the draft during the lookup.
        if (_sent) { return; }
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
            Guests = _guests == _initialGuests || (_lines.Count == 0 && _existing is null) ? null : _guests,
            SavedAtMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
        await _session.Drafts.SaveAsync(draft);
    }

    /// Deleting the draft asks first, so a stray touch does not wipe a ticket.
    private async Task DiscardAsync()
    {
        if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = WorkStrings.TakingDraftDeleteConfirmTitle,
            Content = new TextBlock { Text = WorkStrings.TakingDraftDeleteConfirmText, TextWrapping = TextWrapping.Wrap },
            PrimaryText = WorkStrings.TakingDraftDeleteAction,
            SecondaryText = WorkStrings.Cancel,
            IsDestructive = true,
            PrimaryTestId = "pos-draft-delete-confirm"
        })) { return; }
        _sent = true;   // the RenderTicket after the clear must not rearm the timer
        _draftTimer.Stop();
        // Drafts are cleared per location.
        await _session.Drafts.ClearAsync(_locationId);
        _onDone(null);
    }

    private async Task NoteAsync(TicketLine line)
    {
        var text = new TextBox { Text = line.Note ?? "", MinWidth = 360, MinHeight = 56, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Padding = new Thickness(6) };
        text.TestId("pos-line-note-text");
        // Fixed presets: one tap appends a comma-joined clause.
        var presets = new WrapPanel();
        foreach (var key in NotePresets)
        {
            var label = WorkStrings.Table.Get("TakingNotePreset" + key, _session.Locale);
            presets.Children.Add(Chip(label, false, "pos-note-preset-" + key, () =>
                text.Text = string.IsNullOrWhiteSpace(text.Text) ? label : text.Text.TrimEnd() + ", " + label));
        }
        // Clear closes the dialog with an emptied note.
        var cleared = false;
        GarvoraDialog? dialog = null;
        var clearButton = Button(WorkStrings.TakingLineNoteClear, "pos-line-note-clear",
            () => { cleared = true; dialog?.RequestClose(true); }, ButtonKind.Normal, true);
        dialog = new GarvoraDialog
        {
            Title = WorkStrings.TakingLineNoteTitle,
            Content = Group("pos-line-note-sheet", Column(8, Muted(WorkStrings.TakingLineNoteHint), presets, text, clearButton)),
            PrimaryText = WorkStrings.TakingLineNoteApply,
            SecondaryText = WorkStrings.Cancel,
            PrimaryTestId = "pos-line-note-apply"
        };
        if (!await GarvoraDialogs.ShowAsync(this, dialog)) { return; }
        _lines = TakingLogic.SetNote(_lines, line.LineId, cleared ? null : text.Text);
        RenderTicket();
    }

    private async Task SendAsync()
    {
        // Guards against a second tap while a submit is in flight.
        if (_sending || _lines.Count == 0) { return; }
        _sending = true;
        // Rendered before the await so the button shows the sending label and is disabled.
        RenderTicket();
        try
        {
            // Trimmed for the submit; the draft keeps the text as typed.
            var notes = string.IsNullOrWhiteSpace(_orderNotes.Text) ? null : _orderNotes.Text.Trim();
            // A new order carries the guest allergy with the submit.
            var (ticketId, result) = await _session.SubmitTicketAsync(_locationId, _lines, _existing?.OrderId, _table, notes, _guests > 0 ? _guests : null,
                _existing is null ? _allergy : null);

            // On an existing order a changed allergy is saved after a sent or
            // queued submit.
            if ((result.Success || result.OperationId is not null)
                && _existing is not null && !GuestAllergies.Same(_allergy, _sentAllergy))
            {
                // Quiet because the screen is about to close, so a failure shows no toast.
                await SaveGuestAllergyAsync(_allergy!, quiet: true);
            }

            // Sent or queued offline: the draft is cleared. A refusal keeps
            // the draft and the screen.
            if (result.Success || result.OperationId is not null)
            {
                _sent = true;
                _draftTimer.Stop();
                await _session.Drafts.ClearAsync(_locationId);
            }
            if (result.Success)
            {
                _onDone(WorkStrings.FlashSentToKitchen);
            }
            else if (result.OperationId is not null)
            {
                // The label is the order number, or else up to the first 6 characters of the
                // ticket id. A 4-character id is shown whole.
                _onDone(WorkStrings.PosOfflineOrderQueued(_existing?.OrderNumber.ToString() ?? ticketId[..Math.Min(6, ticketId.Length)]));
            }
            else
            {
                GarvoraToasts.Show(this, Garvora.Auth.UI.UserErrorText.Failed(WorkStrings.FlashActionFailed, result.Error));
                // A refusal resets _sending so the same ticket can be sent again. The draft stays.
                _sending = false; RenderTicket();
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            GarvoraToasts.Show(this, WorkStrings.FlashActionFailed + ": " + Garvora.Auth.UI.UserErrorText.Text(ex));
            _sending = false; RenderTicket();
        }
    }

    private async Task LeaveAsync()
    {
        // Flush an armed debounce now instead of waiting for the 300 ms window. The screen closes
        // even when the save fails.
        try
        {
            if (!_sending && !_sent && _draftTimer.IsEnabled)
            {
                _draftTimer.Stop();
                await PersistDraftAsync();
            }
        }
        finally { _onDone(null); }
    }

    /// The search box with a clear button, built once. The clear button is
    /// visible only while the box has text.
    private Grid SearchBox()
    {
        // Built once: the shared search box can have only one parent, and the handler below must
        // be attached only once.
        if (_searchBox is not null) { return _searchBox; }
        var clear = IconButton("\uE711", WorkStrings.Cancel, "pos-search-clear", () => { _search.Text = ""; _search.Focus(); });
        clear.HorizontalAlignment = HorizontalAlignment.Right;
        clear.VerticalAlignment = VerticalAlignment.Center;
        clear.IsTabStop = false;
        clear.Visibility = _search.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        _search.TextChanged += (_, _) => clear.Visibility = _search.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        // Keep the text clear of the button.
        _search.Padding = new Thickness(_search.Padding.Left, _search.Padding.Top, _search.Padding.Right + Ux.Touch, _search.Padding.Bottom);
        var box = new Grid();
        box.Children.Add(_search);
        box.Children.Add(clear);
        return _searchBox = box;
    }

    private Button RemoveLineButton(TicketLine line)
    {
        // One tap removes the line.
        var remove = IconButton("\uE711", WorkStrings.TakingDraftDelete + ": " + line.Name, "pos-line-remove-" + line.LineId,
            () => { _lines = TakingLogic.SetQuantity(_lines, line.LineId, 0); RenderMenu(); RenderTicket(); });
        remove.Margin = new Thickness(8, 0, 0, 0);
        remove.Foreground = Rgb(0xDC2626);
        return remove;
    }
}
