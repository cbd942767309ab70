// Stand-in for Garvora.UI.Controls: the controls the screens are built from (screen scaffold,
// bottom navigation, modal dialogs, toasts, banners, loading/empty states, icons, the mode
// picker's cards) and the TestId extension. Working replacement: small real WPF controls styled
// through the theme's resource keys.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.UI.Navigation;
using Garvora.UI.Strings;

namespace Garvora.UI.Controls;

public static class TestIdExtensions
{
    /// <summary>Sets the automation id UI tests find the element by; returns the element.</summary>
    public static T TestId<T>(this T element, string testId) where T : DependencyObject
    {
        AutomationProperties.SetAutomationId(element, testId);
        return element;
    }
}

/// <summary>A glyph of the system icon font (Segoe Fluent Icons, else Segoe MDL2 Assets).</summary>
public sealed class GarvoraIcon : TextBlock
{
    private static readonly FontFamily IconFont = new("Segoe Fluent Icons, Segoe MDL2 Assets");

    public GarvoraIcon()
    {
        FontFamily = IconFont;
        VerticalAlignment = VerticalAlignment.Center;
    }

    public string Glyph { get => Text; set => Text = value; }

    /// <summary>The glyph of a named concept the controls draw (navigation entries, empty states).</summary>
    internal static string Named(string name) => name switch
    {
        "tables" => "\uE80A",
        "orders" => "\uE8FD",
        _ => "\uE91F",
    };
}

/// <summary>
/// A screen's frame: header (back, title, actions), banners, then the content, on the theme's
/// surface. The back command also runs on the mouse back button and Alt+Left.
/// </summary>
public sealed class ScreenScaffold : Border
{
    private readonly DockPanel _header = new() { Margin = new Thickness(12, 8, 12, 8) };
    private readonly Button _back = new() { Content = new GarvoraIcon { Glyph = "\uE72B" }, MinWidth = 48, MinHeight = 48, Visibility = Visibility.Collapsed };
    private readonly TextBlock _title = new() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly ContentControl _actions = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _banners = new() { IsTabStop = false, Focusable = false };
    private readonly ContentControl _body = new() { IsTabStop = false, Focusable = false };
    private ICommand? _backCommand;

    public ScreenScaffold()
    {
        SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        SetResourceReference(TextElement.ForegroundProperty, "Garvora.Brand.Text.Brush");
        _title.SetResourceReference(StyleProperty, "Garvora.Text.Title");
        _back.SetResourceReference(StyleProperty, "Garvora.Style.IconButton");
        AutomationProperties.SetName(_back, UiStrings.Back);
        _back.Click += (_, _) => GoBack();
        DockPanel.SetDock(_back, Dock.Left);
        DockPanel.SetDock(_actions, Dock.Right);
        _header.Children.Add(_back);
        _header.Children.Add(_actions);
        _header.Children.Add(_title);
        var root = new DockPanel();
        DockPanel.SetDock(_header, Dock.Top);
        DockPanel.SetDock(_banners, Dock.Top);
        root.Children.Add(_header);
        root.Children.Add(_banners);
        root.Children.Add(_body);
        Child = root;
        MouseUp += (_, e) => { if (e.ChangedButton == MouseButton.XButton1) e.Handled = GoBack(); };
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.BrowserBack || (e.Key == Key.System && e.SystemKey == Key.Left)) e.Handled = GoBack();
        };
    }

    public string Title { get => _title.Text; set => _title.Text = value; }

    public bool ShowHeader
    {
        get => _header.Visibility == Visibility.Visible;
        set => _header.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public Panel? Actions { get => _actions.Content as Panel; set => _actions.Content = value; }

    public Panel? Banners { get => _banners.Content as Panel; set => _banners.Content = value; }

    public object? Content { get => _body.Content; set => _body.Content = value; }

    public ICommand? BackCommand
    {
        get => _backCommand;
        set
        {
            _backCommand = value;
            _back.Visibility = value is null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    private bool GoBack()
    {
        if (_backCommand?.CanExecute(null) != true) return false;
        _backCommand.Execute(null);
        return true;
    }
}

/// <summary>
/// Content over a bottom bar of entries; one entry is selected at a time. Selecting raises
/// SelectionChanged with the previous and the new entry; the owner swaps Content.
/// </summary>
public sealed class NavigationShell : Border
{
    // Centered entries of a fixed width, so a floating button at a bottom corner leaves them clear.
    private readonly UniformGrid _bar = new() { Rows = 1, HorizontalAlignment = HorizontalAlignment.Center };
    private readonly ContentControl _page = new() { IsTabStop = false, Focusable = false };

    public NavigationShell()
    {
        var bar = new Border { Child = _bar };
        bar.SetResourceReference(BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        var root = new DockPanel();
        DockPanel.SetDock(bar, Dock.Bottom);
        root.Children.Add(bar);
        root.Children.Add(_page);
        Child = root;
        Items.CollectionChanged += (_, _) => RenderBar();
    }

    public ObservableCollection<NavItem> Items { get; } = [];

    public NavItem? SelectedItem { get; private set; }

    public object? Content { get => _page.Content; set => _page.Content = value; }

    public event EventHandler<(NavItem? Old, NavItem? New)>? SelectionChanged;

    /// <summary>Selects the entry with this id; an unknown id selects nothing.</summary>
    public void Select(string testId)
    {
        var item = Items.FirstOrDefault(i => i.TestId == testId);
        if (item is null || item == SelectedItem) return;
        var old = SelectedItem;
        SelectedItem = item;
        RenderBar();
        SelectionChanged?.Invoke(this, (old, item));
    }

    private void RenderBar()
    {
        _bar.Children.Clear();
        _bar.Columns = Math.Max(1, Items.Count);
        foreach (var item in Items)
        {
            var selected = item == SelectedItem;
            var label = new StackPanel();
            label.Children.Add(new GarvoraIcon { Glyph = GarvoraIcon.Named(item.Icon), FontSize = 20, HorizontalAlignment = HorizontalAlignment.Center });
            label.Children.Add(new TextBlock { Text = item.Label, HorizontalAlignment = HorizontalAlignment.Center, FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal });
            var button = new Button { Content = label, MinHeight = 56, Width = 160, Background = Brushes.Transparent, BorderThickness = new Thickness(0) }.TestId(item.TestId);
            if (selected) button.SetResourceReference(Control.ForegroundProperty, "Garvora.Brand.Brand.Brush");
            else button.SetResourceReference(Control.ForegroundProperty, "Garvora.Brand.Muted.Brush");
            AutomationProperties.SetName(button, item.Label);
            button.Click += (_, _) => Select(item.TestId);
            _bar.Children.Add(button);
        }
    }
}

/// <summary>
/// A modal dialog: title, the Content, and a primary and a secondary button. Shown by
/// <see cref="GarvoraDialogs.ShowAsync"/>; primary (or Enter) closes with true, secondary, Escape and
/// (unless CloseOnBackdrop is off) a tap on the backdrop with false.
/// </summary>
public sealed class GarvoraDialog : ContentControl
{
    private readonly TextBlock _title = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
    private readonly Button _primary = new() { MinHeight = 44, MinWidth = 96, Padding = new Thickness(16, 6, 16, 6), Margin = new Thickness(8, 0, 0, 0) };
    private readonly Button _secondary = new() { MinHeight = 44, MinWidth = 96, Padding = new Thickness(16, 6, 16, 6) };
    private TaskCompletionSource<bool>? _result;
    private bool _destructive;

    public GarvoraDialog()
    {
        IsTabStop = false;
        Focusable = false;
        _title.SetResourceReference(StyleProperty, "Garvora.Text.Title");
        PrimaryText = UiStrings.Ok;
        SecondaryText = UiStrings.Cancel;
        IsDestructive = false;
        _primary.Click += (_, _) => RequestClose(true);
        _secondary.Click += (_, _) => RequestClose(false);
    }

    public string Title { get => _title.Text; set => _title.Text = value; }

    public string PrimaryText { get => (string)_primary.Content; set { _primary.Content = value; AutomationProperties.SetName(_primary, value); } }

    public string SecondaryText { get => (string)_secondary.Content; set { _secondary.Content = value; AutomationProperties.SetName(_secondary, value); } }

    public string? PrimaryTestId { get => AutomationProperties.GetAutomationId(_primary); set => AutomationProperties.SetAutomationId(_primary, value); }

    public string? SecondaryTestId { get => AutomationProperties.GetAutomationId(_secondary); set => AutomationProperties.SetAutomationId(_secondary, value); }

    public bool ShowSecondary
    {
        get => _secondary.Visibility == Visibility.Visible;
        set => _secondary.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>The primary action destroys something: it gets the danger look.</summary>
    public bool IsDestructive
    {
        get => _destructive;
        set
        {
            _destructive = value;
            _primary.SetResourceReference(StyleProperty, value ? "Garvora.Style.DangerButton" : "Garvora.Style.PrimaryButton");
        }
    }

    public bool IsPrimaryEnabled { get => _primary.IsEnabled; set => _primary.IsEnabled = value; }

    public bool CloseOnBackdrop { get; set; } = true;

    /// <summary>Closes the open dialog with this result; does nothing when it is not open.</summary>
    public void RequestClose(bool result) => _result?.TrySetResult(result);

    internal async Task<bool> ShowAsync(FrameworkElement anchor)
    {
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };
        buttons.Children.Add(_secondary);
        buttons.Children.Add(_primary);
        var frame = new DockPanel();
        DockPanel.SetDock(_title, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Bottom);
        frame.Children.Add(_title);
        frame.Children.Add(buttons);
        frame.Children.Add(this);
        var card = new Border
        {
            Child = frame,
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(20),
            Margin = new Thickness(24),
            MaxWidth = 720,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        card.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        card.SetResourceReference(TextElement.ForegroundProperty, "Garvora.Brand.Text.Brush");
        // The card swallows its own clicks, so only a tap on the bare backdrop reaches the grid.
        card.MouseLeftButtonDown += (_, e) => e.Handled = true;
        var backdrop = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), Children = { card } };
        backdrop.MouseLeftButtonDown += (_, _) => { if (CloseOnBackdrop) RequestClose(false); };
        backdrop.PreviewKeyDown += (_, e) => { if (e.Key == Key.Escape) { e.Handled = true; RequestClose(false); } };
        // Enter that no input or button of the dialog took confirms, as the primary button does.
        backdrop.KeyDown += (_, e) => { if (e.Key == Key.Enter && _primary.IsEnabled) { e.Handled = true; RequestClose(true); } };
        // First focus: the first input of the content, else the first button.
        card.Loaded += (_, _) => { if (!MoveFocus(new TraversalRequest(FocusNavigationDirection.First))) card.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)); };

        var overlay = Overlay.Show(anchor, backdrop);
        if (overlay is null) return false;
        _result = new TaskCompletionSource<bool>();
        try
        {
            return await _result.Task;
        }
        finally
        {
            overlay.Close();
            frame.Children.Clear();
            buttons.Children.Clear();
            _result = null;
        }
    }
}

public static class GarvoraDialogs
{
    /// <summary>Shows the dialog over the anchor's window until it closes; false when it can't be shown.</summary>
    public static Task<bool> ShowAsync(FrameworkElement anchor, GarvoraDialog dialog) => dialog.ShowAsync(anchor);
}

public static class GarvoraToasts
{
    /// <summary>A short message at the bottom of the anchor's window for three seconds.</summary>
    public static void Show(FrameworkElement anchor, string text)
    {
        var toast = new Border
        {
            Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x1F, 0x29, 0x37)),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 10, 16, 10),
            Margin = new Thickness(24, 24, 24, 96),
            MaxWidth = 560,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            IsHitTestVisible = false,
            Child = new TextBlock { Text = text, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, FontSize = 14 },
        };
        AutomationProperties.SetName(toast, text);
        AutomationProperties.SetLiveSetting(toast, AutomationLiveSetting.Polite);
        if (Overlay.Show(anchor, toast) is not { } overlay) return;
        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        timer.Tick += (_, _) => { timer.Stop(); overlay.Close(); };
        timer.Start();
    }
}

public enum StateBannerKind { Warning, Error, Offline }

/// <summary>A tappable state bar (sync queue, offline): tinted by kind, text and a count; a tap runs Command.</summary>
public sealed class StateBanner : Button
{
    private readonly Border _card = new() { CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 8, 12, 8), Margin = new Thickness(12, 4, 12, 4), BorderThickness = new Thickness(1) };
    private readonly TextBlock _text = new() { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock _count = new() { FontWeight = FontWeights.SemiBold, Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
    private StateBannerKind _kind;
    private int _countValue;

    public StateBanner()
    {
        var row = new DockPanel();
        DockPanel.SetDock(_count, Dock.Right);
        row.Children.Add(_count);
        row.Children.Add(_text);
        _card.Child = row;
        Content = _card;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        Cursor = Cursors.Hand;
        Template = new ControlTemplate(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
        Kind = StateBannerKind.Warning;
    }

    public StateBannerKind Kind
    {
        get => _kind;
        set
        {
            _kind = value;
            var rgb = value switch { StateBannerKind.Error => 0xDC2626u, StateBannerKind.Offline => 0x6B7280u, _ => 0xD97706u };
            var color = Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
            _card.Background = new SolidColorBrush(Color.FromArgb(0x1F, color.R, color.G, color.B));
            _card.BorderBrush = new SolidColorBrush(color);
            _text.Foreground = _count.Foreground = new SolidColorBrush(color);
        }
    }

    public string Text { get => _text.Text; set { _text.Text = value; AutomationProperties.SetName(this, value); } }

    /// <summary>Shown at the end of the bar when above zero.</summary>
    public int Count
    {
        get => _countValue;
        set
        {
            _countValue = value;
            _count.Text = value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            _count.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/// <summary>A turning spinner with an optional line of text, centered in its space.</summary>
public sealed class LoadingBox : StackPanel
{
    private readonly TextBlock _text = new() { Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Center, Visibility = Visibility.Collapsed };

    public LoadingBox()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        _text.SetResourceReference(StyleProperty, "Garvora.Text.Muted");
        Children.Add(new Spinner { MaxWidth = 40, MaxHeight = 40 });
        Children.Add(_text);
    }

    public string Text
    {
        get => _text.Text;
        set
        {
            _text.Text = value;
            _text.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

/// <summary>Nothing to show yet: the concept's icon over a muted title, centered.</summary>
public sealed class EmptyState : StackPanel
{
    private readonly TextBlock _title = new() { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
    private readonly GarvoraIcon _icon = new() { Glyph = GarvoraIcon.Named(""), FontSize = 40, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };
    private string _concept = "";

    public EmptyState()
    {
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        Margin = new Thickness(24);
        _title.SetResourceReference(StyleProperty, "Garvora.Text.Muted");
        _icon.SetResourceReference(TextBlock.ForegroundProperty, "Garvora.Brand.Muted.Brush");
        Children.Add(_icon);
        Children.Add(_title);
    }

    public string Concept
    {
        get => _concept;
        set { _concept = value; _icon.Glyph = GarvoraIcon.Named(value); }
    }

    public string Title { get => _title.Text; set { _title.Text = value; AutomationProperties.SetName(this, value); } }
}

/// <summary>A tappable card of the mode picker: title and description; a highlighted card has the brand outline.</summary>
public sealed class ModeCard : Button
{
    private readonly Border _card = new() { CornerRadius = new CornerRadius(12), Padding = new Thickness(20), BorderThickness = new Thickness(1) };
    private readonly TextBlock _title = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _description = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
    private bool _highlighted;

    public ModeCard()
    {
        _title.SetResourceReference(StyleProperty, "Garvora.Text.Title");
        _description.SetResourceReference(StyleProperty, "Garvora.Text.Muted");
        _card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        _card.Child = new StackPanel { Children = { _title, _description } };
        Content = _card;
        Margin = new Thickness(0, 0, 0, 12);
        MinHeight = 72;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        Cursor = Cursors.Hand;
        Template = new ControlTemplate(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
        Highlighted = false;
    }

    public string Title { get => _title.Text; set { _title.Text = value; AutomationProperties.SetName(this, value); } }

    public string Description { get => _description.Text; set => _description.Text = value; }

    public bool Highlighted
    {
        get => _highlighted;
        set
        {
            _highlighted = value;
            _card.BorderThickness = new Thickness(value ? 2 : 1);
            _card.SetResourceReference(Border.BorderBrushProperty, value ? "Garvora.Brand.Brand.Brush" : "Garvora.Brand.Border.Brush");
        }
    }
}

/// <summary>The mode picker's page: brand line, subtitle and the cards, centered on the surface.</summary>
public sealed class ModePickerScaffold : Border
{
    private readonly TextBlock _brand = new() { HorizontalAlignment = HorizontalAlignment.Center };
    private readonly TextBlock _subtitle = new() { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 24) };
    private readonly ContentControl _body = new() { IsTabStop = false, Focusable = false };

    public ModePickerScaffold()
    {
        SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        SetResourceReference(TextElement.ForegroundProperty, "Garvora.Brand.Text.Brush");
        _brand.SetResourceReference(StyleProperty, "Garvora.Text.Headline");
        _subtitle.SetResourceReference(StyleProperty, "Garvora.Text.Muted");
        Child = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel { Margin = new Thickness(24, 48, 24, 24), Children = { _brand, _subtitle, _body } },
        };
    }

    public string Brand { get => _brand.Text; set => _brand.Text = value; }

    public string Subtitle { get => _subtitle.Text; set => _subtitle.Text = value; }

    public object? Content { get => _body.Content; set => _body.Content = value; }
}

/// <summary>Hosts one element over the whole content of a window, in the window's adorner layer.</summary>
internal sealed class Overlay : Adorner
{
    private readonly AdornerLayer _layer;
    private readonly FrameworkElement _child;

    private Overlay(UIElement root, AdornerLayer layer, FrameworkElement child) : base(root)
    {
        _layer = layer;
        _child = child;
        AddVisualChild(child);
    }

    /// <summary>
    /// The layer of the window's own AdornerDecorator (not one of a ScrollViewer inside), over
    /// the decorator's child, which stays in place when the window's Content changes. Null when
    /// the anchor is in no window.
    /// </summary>
    public static Overlay? Show(FrameworkElement anchor, FrameworkElement child)
    {
        var window = Window.GetWindow(anchor) ?? Application.Current?.MainWindow;
        // Content just put in the window (a screen popped back) joins its visual tree only at the
        // next layout, and until then has no adorner layer above it: lay it out now.
        window?.UpdateLayout();
        var layer = window?.Content is UIElement content ? AdornerLayer.GetAdornerLayer(content) : null;
        if (layer is null || VisualTreeHelper.GetParent(layer) is not AdornerDecorator { Child: { } root }) return null;
        var overlay = new Overlay(root, layer, child);
        layer.Add(overlay);
        return overlay;
    }

    public void Close() => _layer.Remove(this);

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _child;

    protected override Size MeasureOverride(Size constraint)
    {
        _child.Measure(AdornedElement.RenderSize);
        return AdornedElement.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        _child.Arrange(new Rect(finalSize));
        return finalSize;
    }
}
