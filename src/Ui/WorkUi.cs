using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Garvora.UI.Controls;

// The work app's UI primitives: controls styled through resource keys.
// Long strings live in `WeldeFen.Strings.WorkStrings` (i18n).
namespace WeldeFen.Ui;

/// <summary>
/// UX factory for the work app's own UI.
/// </summary>
public static class Ux
{
    /// <summary>≥48 dp touch targets.</summary>
    public const double Touch = 48;

    /// <summary>A frozen solid brush from an ARGB value (tag chip tints).</summary>
    public static Brush Argb(uint argb, double alpha = 1)
    {
        // Alpha scales the ARGB's own alpha: 0xFF with alpha 0.16 gives round(40.8) = 41. The byte
        // casts keep only the low 8 bits of each shift.
        var brush = new SolidColorBrush(Color.FromArgb((byte)Math.Round((argb >> 24 & 0xFF) * alpha), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        // Frozen brushes can be shared across threads and skip change tracking.
        brush.Freeze();
        return brush;
    }

    /// <summary>A frozen solid brush from an RGB value (e.g. <c>0x22c55e</c>).</summary>
    public static Brush Rgb(uint rgb, double alpha = 1) => Argb(0xFF000000u | rgb, alpha);

    /// <summary>
    /// Body-ish text styled like the shared control standard. <paramref name="color"/>,
    /// when given, overrides the theme foreground (status colors on signage).
    /// <paramref name="foreground"/> is the same override; <paramref name="muted"/> takes the
    /// theme's muted foreground when there is none; <paramref name="allowWrap"/> false keeps one
    /// line like <paramref name="wrap"/> false; <paramref name="noScale"/> keeps the style's base
    /// size under the larger UI size.
    /// </summary>
    public static TextBlock Text(
        string text,
        string style = "Garvora.Text.Body",
        Brush? color = null,
        bool bold = false,
        bool wrap = true,
        bool allowWrap = true,
        bool muted = false,
        bool weightMedium = false,
        bool noScale = false,
        bool big = false,
        Brush? foreground = null)
    {
        var block = new TextBlock
        {
            Text = text,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
            // Long text clips with ellipsis rather than clipping mid-glyph.
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // A resource reference rather than a fixed lookup, so the style follows theme changes at
        // runtime.
        block.SetResourceReference(FrameworkElement.StyleProperty, style);
        if (!allowWrap) block.TextWrapping = TextWrapping.NoWrap;
        if (muted) block.SetResourceReference(TextBlock.ForegroundProperty, "Garvora.Brand.Muted.Brush");
        color ??= foreground;
        if (color is not null) block.Foreground = color;
        if (bold) block.FontWeight = FontWeights.SemiBold;
        else if (weightMedium) block.FontWeight = FontWeights.Medium;
        if (noScale) block.SetResourceReference(TextBlock.FontSizeProperty, style + ".BaseSize");
        if (big) block.FontSize = 18;
        return block;
    }

    public static TextBlock Title(string text) => Text(text, "Garvora.Text.Title");
    public static TextBlock Muted(string text) => Text(text, "Garvora.Text.Muted");
    public static TextBlock Caption(string text) => Text(text, "Garvora.Text.Caption");
    public static TextBlock Section(string text) => Text(text, "Garvora.Text.Section");

    /// <summary>
    /// A text button at the touch-target minimum, styled by one of the
    /// button kinds. <paramref name="onClick"/> runs on the dispatcher.
    /// <paramref name="big"/> is the floating-action size, <paramref name="compact"/> (and
    /// <paramref name="compactByDefault"/>) a low inline size; <paramref name="full"/> stretches it
    /// across its column, <paramref name="allowWrap"/> lets a long label wrap, and
    /// <paramref name="passThrough"/> keeps a tap from taking keyboard focus from the work under it
    /// (banner and bar buttons).
    /// </summary>
    public static Button Button(
        string label, string? testId, Action onClick,
        ButtonKind kind = ButtonKind.Normal, bool enabled = true,
        bool big = false, bool compact = false, bool compactByDefault = false,
        bool passThrough = false, bool allowWrap = false, bool full = false)
    {
        var button = new Button
        {
            Content = label,
            MinHeight = Touch,
            Padding = new Thickness(14, 6, 14, 6),
            IsEnabled = enabled,
        };
        if (allowWrap) button.Content = new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap };
        if (big) { button.MinHeight = 56; button.Padding = new Thickness(20, 10, 20, 10); button.FontSize = 18; }
        else if (compact || compactByDefault) { button.MinHeight = 36; button.Padding = new Thickness(10, 2, 10, 2); }
        if (full) button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.Focusable = !passThrough;
        // Normal kind keeps the default button style; only Primary and Danger get a named style.
        switch (kind)
        {
            case ButtonKind.Primary:
                button.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Style.PrimaryButton");
                break;
            case ButtonKind.Danger:
                button.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Style.DangerButton");
                break;
        }
        if (testId is not null) AutomationProperties.SetAutomationId(button, testId);
        AutomationProperties.SetName(button, label);
        button.Click += (_, _) => onClick();
        return button;
    }

    /// <summary>A square icon button (bell, settings) at touch size.</summary>
    public static Button IconButton(string glyph, string name, string? testId, Action onClick)
    {
        var button = new Button
        {
            Content = new GarvoraIcon { Glyph = glyph },
            MinWidth = Touch,
            MinHeight = Touch,
            ToolTip = name,
        };
        button.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Style.IconButton");
        if (testId is not null) AutomationProperties.SetAutomationId(button, testId);
        AutomationProperties.SetName(button, name);
        button.Click += (_, _) => onClick();
        return button;
    }

    /// <summary>
    /// A multi-select filter chip (role & checklist filters) at the shared
    /// pill height.
    /// </summary>
    public static ToggleButton Chip(string label, bool selected, string? testId, Action onClick)
    {
        // Selection is set from the caller's state; pressing the chip does not change it by
        // itself.
        var chip = new ChipButton(onClick)
        {
            Content = label,
            IsChecked = selected,
            MinHeight = 40,
            Padding = new Thickness(12, 4, 12, 4),
            Margin = new Thickness(0, 0, 6, 6),
        };
        if (testId is not null) AutomationProperties.SetAutomationId(chip, testId);
        AutomationProperties.SetName(chip, label);
        return chip;
    }

    /// <summary>A colored pill — the unconfirmed "not loaded yet" sign.</summary>
    public static Border Pill(string text, Brush color, Brush background, string? testId = null)
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(12),
            Background = background,
            Padding = new Thickness(8, 2, 8, 2),
            Child = new TextBlock { Text = text, Foreground = color, FontWeight = FontWeights.SemiBold, FontSize = 12 },
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Name is set only together with an automation id, so untagged pills add nothing for
        // automation.
        if (testId is not null)
        {
            AutomationProperties.SetAutomationId(border, testId);
            AutomationProperties.SetName(border, text);
        }
        return border;
    }

    /// <summary>
    /// The colored-pill recipe, one definition: the "not loaded yet"
    /// sign and the "paid in" badge are the same control (12 pt bold text, 8/2
    /// padding, 12 radius, tint foreground + 16 % background).
    /// </summary>
    public static Border Pill(string text, uint argb, string? testId = null)
        => Pill(text, Argb(argb), Argb(argb, 0.16), testId);

    /// <summary>
    /// A tappable themed surface: white <c>Garvora.Brand.Surface.Brush</c> card
    /// with a hairline <c>Garvora.Brand.Border.Brush</c> outline, never a WPF
    /// blue button frame. <paramref name="thickness"/>, when given, is the outline width instead
    /// of <paramref name="borderWidth"/>; a positive <paramref name="flex"/> makes the card fill
    /// the width of its row.
    /// </summary>
    public static Button CardButton(
        UIElement content, string? testId, string name, Action onClick,
        Brush? border = null, Brush? background = null, double borderWidth = 1,
        double? thickness = null, double flex = 0)
    {
        var card = new Border
        {
            Child = content,
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12),
            BorderThickness = new Thickness(borderWidth),
        };
        // Theme defaults come first; explicit brushes then override them as local values.
        card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.Surface.Brush");
        card.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        if (border is not null) card.BorderBrush = border;
        if (background is not null) card.Background = background;
        if (thickness is { } width) card.BorderThickness = new Thickness(width);
        var button = new Button
        {
            Content = card,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Cursor = System.Windows.Input.Cursors.Hand,
            // Bare chrome: the finger button has no focus rect or hover box.
            Template = PlainTemplate(),
        };
        if (flex > 0) button.HorizontalAlignment = HorizontalAlignment.Stretch;
        if (testId is not null) AutomationProperties.SetAutomationId(button, testId);
        AutomationProperties.SetName(button, name);
        // Click bubbles: a button inside the card (going, accept, bell) must not also open the card.
        button.Click += (_, e) => { if (ReferenceEquals(e.OriginalSource, button)) onClick(); };
        return button;
    }

    // Content with no button chrome at all: just the content presenter.
    static ControlTemplate PlainTemplate()
    {
        var template = new ControlTemplate(typeof(Button));
        // With only a ContentPresenter the template draws no border, background or focus visuals;
        // the card supplies all the look.
        template.VisualTree = new FrameworkElementFactory(typeof(ContentPresenter));
        return template;
    }

    /// <summary>
    /// A named, non-focusable container that gives its composed subtree one
    /// stable programmatic anchor.
    /// </summary>
    public static UserControl Group(string? testId, UIElement content, string? name = null)
    {
        var group = new UserControl { Content = content, IsTabStop = false, Focusable = false };
        // A null testId clears the automation id instead of setting one.
        AutomationProperties.SetAutomationId(group, testId);
        if (name is not null) AutomationProperties.SetName(group, name);
        return group;
    }

    public static StackPanel Row(params UIElement[] children)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var child in children) panel.Children.Add(child);
        return panel;
    }

    public static StackPanel Column(double spacing, params UIElement[] children)
    {
        var panel = new StackPanel();
        foreach (var child in children)
        {
            // StackPanel has no Spacing: margin the gap between children only.
            if (child is FrameworkElement fe && panel.Children.Count > 0)
                fe.Margin = new Thickness(fe.Margin.Left, spacing, fe.Margin.Right, fe.Margin.Bottom);
            panel.Children.Add(child);
        }
        return panel;
    }

    /// <summary>A subdued 1 px rule.</summary>
    public static Border Divider()
    {
        var divider = new Border { Margin = new Thickness(0, 8, 0, 8) };
        divider.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Divider");
        return divider;
    }

    /// <summary>
    /// Tablet/desktop two-region layout: detail fills the main column;
    /// action/log panel pinned right.
    /// </summary>
    public static DockPanel Split(UIElement left, UIElement right)
    {
        var panel = new DockPanel { LastChildFill = true };
        // The right panel is added first so the last child, left, fills the remaining space.
        DockPanel.SetDock(right, Dock.Right);
        panel.Children.Add(right);
        panel.Children.Add(left);
        return panel;
    }

    /// <summary>A wrap panel of children (filter chips, action groups).</summary>
    public static WrapPanel Wrap(params UIElement[] children)
    {
        var panel = new WrapPanel();
        foreach (var child in children) panel.Children.Add(child);
        return panel;
    }
}

/// <summary>
/// A pressable multi-select filter chip. A press runs the caller's action
/// instead of flipping <c>IsChecked</c>, so the caller owns the selected state.
/// </summary>
public sealed class ChipButton : ToggleButton
{
    readonly Action _onToggle;

    public ChipButton(Action onToggle) => _onToggle = onToggle;

    /// <summary>
    /// Replaces ToggleButton's own IsChecked flip; the caller must rebuild or set the state.
    /// </summary>
    protected override void OnToggle() => _onToggle();
}

/// <summary>A minimal ICommand bound in view XAML.</summary>
public sealed class RelayCommand(Action run, Func<bool>? canRun = null) : ICommand
{
    public event EventHandler? CanExecuteChanged
    {
        // Hooks the global requery, so CanExecute is re-polled whenever WPF suggests it rather
        // than on explicit notification.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// With no predicate the command is always executable.
    /// </summary>
    public bool CanExecute(object? parameter) => canRun?.Invoke() ?? true;

    public void Execute(object? parameter) => run();
}
