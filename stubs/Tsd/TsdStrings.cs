// Stand-in for Garvora.Tsd.Strings: the warehouse terminal's texts and the mode picker's cards,
// small plain WPF controls. The text catalog is not in the repository, so each text is its key (see
// GarvoraStringTable).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.UI.Localization;

namespace Garvora.Tsd.Strings;

public static class TsdShellStrings
{
    private static readonly GarvoraStringTable Table = new(typeof(TsdShellStrings).Assembly, "Garvora.Tsd.Strings", "tsd");

    public static string ModeTitle => Table.Get("ModeTitle");
    public static string ModeDesc => Table.Get("ModeDesc");
    public static string OpenWarehouse => Table.Get("OpenWarehouse");
    public static string SwitchMode => Table.Get("SwitchMode");
    internal static string Exit => Table.Get("Exit");
    internal static string NoTasks => Table.Get("NoTasks");
    internal static string TaskNotHere(string task) => Table.Format("TaskNotHere", ("task", task));
    internal static string Scanned(string code) => Table.Format("Scanned", ("code", code));
}

/// <summary>A mode's card: a button showing its title and description; the highlighted one is outlined.</summary>
public sealed class ModeCard : Button
{
    private readonly TextBlock _title = new() { FontSize = 18, FontWeight = FontWeights.SemiBold };
    private readonly TextBlock _description = new() { TextWrapping = TextWrapping.Wrap, Opacity = 0.75, Margin = new Thickness(0, 4, 0, 0) };

    public ModeCard()
    {
        var text = new StackPanel();
        text.Children.Add(_title);
        text.Children.Add(_description);
        Content = text;
        HorizontalContentAlignment = HorizontalAlignment.Left;
        Padding = new Thickness(16);
        Margin = new Thickness(0, 0, 0, 12);
    }

    public string Title { get => _title.Text; set => _title.Text = value; }

    public string Description { get => _description.Text; set => _description.Text = value; }

    public bool Highlighted
    {
        get => BorderThickness.Left > 1;
        set
        {
            BorderThickness = new Thickness(value ? 2 : 1);
            if (value) SetResourceReference(BorderBrushProperty, SystemColors.HighlightBrushKey);
            else ClearValue(BorderBrushProperty);
        }
    }
}

/// <summary>The mode picker's page: the brand and a subtitle above its content.</summary>
public sealed class ModePickerScaffold : ContentControl
{
    private static readonly DependencyProperty BrandProperty = DependencyProperty.Register(nameof(Brand), typeof(string), typeof(ModePickerScaffold));
    private static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(ModePickerScaffold));

    public ModePickerScaffold()
    {
        var root = new FrameworkElementFactory(typeof(StackPanel));
        root.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        root.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        root.SetValue(MarginProperty, new Thickness(24));
        root.AppendChild(Text(BrandProperty, 28));
        root.AppendChild(Text(SubtitleProperty, 16));
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(MarginProperty, new Thickness(0, 16, 0, 0));
        root.AppendChild(content);
        Template = new ControlTemplate(typeof(ModePickerScaffold)) { VisualTree = root };
    }

    public string Brand { get => (string)GetValue(BrandProperty); set => SetValue(BrandProperty, value); }

    public string Subtitle { get => (string)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }

    private static FrameworkElementFactory Text(DependencyProperty property, double size)
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetValue(TextBlock.TextProperty, new TemplateBindingExtension(property));
        text.SetValue(TextBlock.FontSizeProperty, size);
        text.SetValue(TextBlock.MarginProperty, new Thickness(0, 0, 0, 4));
        return text;
    }
}
