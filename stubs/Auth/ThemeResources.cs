// Stand-in for Garvora.Auth.UI.Theming: the theme's resource dictionary, holding every style and
// brush key the screens look up, in the light or dark palette. Working replacement (real WPF
// resources); GarvoraTheme installs it into the application.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garvora.Auth.UI.Theming;

/// <summary>
/// The text styles (Garvora.Text.*), button styles (Garvora.Style.*), the divider and the brand
/// brushes (Garvora.Brand.*.Brush). Each text style also has "{key}.BaseSize": its size before the
/// larger-size setting, for text that must not grow.
/// </summary>
public sealed class ThemeResources : ResourceDictionary
{
    private readonly double _scale;

    internal ThemeResources(bool dark, double scale)
    {
        _scale = scale;
        var surface = Solid(dark ? 0x111827u : 0xFFFFFFu);
        var surfaceAlt = Solid(dark ? 0x1F2937u : 0xF3F4F6u);
        var border = Solid(dark ? 0x374151u : 0xE5E7EBu);
        var brand = Solid(dark ? 0x3B82F6u : 0x2563EBu);
        var text = Solid(dark ? 0xF9FAFBu : 0x111827u);
        var muted = Solid(dark ? 0x9CA3AFu : 0x6B7280u);
        var danger = Solid(dark ? 0xEF4444u : 0xDC2626u);
        this["Garvora.Brand.Surface.Brush"] = surface;
        this["Garvora.Brand.SurfaceAlt.Brush"] = surfaceAlt;
        this["Garvora.Brand.Border.Brush"] = border;
        this["Garvora.Brand.Brand.Brush"] = brand;
        this["Garvora.Brand.Text.Brush"] = text;
        this["Garvora.Brand.Muted.Brush"] = muted;

        Text("Garvora.Text.Body", 14, FontWeights.Normal, text);
        Text("Garvora.Text.Muted", 14, FontWeights.Normal, muted);
        Text("Garvora.Text.Caption", 12, FontWeights.Normal, muted);
        Text("Garvora.Text.Title", 18, FontWeights.SemiBold, text);
        Text("Garvora.Text.Headline", 24, FontWeights.SemiBold, text);
        Text("Garvora.Text.Section", 15, FontWeights.SemiBold, text, new Thickness(0, 16, 0, 6));

        // The implicit button look follows the palette; the named styles below replace it.
        this[typeof(Button)] = ButtonStyle(surfaceAlt, text, border);
        this["Garvora.Style.PrimaryButton"] = ButtonStyle(brand, Brushes.White, brand, FontWeights.SemiBold);
        this["Garvora.Style.DangerButton"] = ButtonStyle(danger, Brushes.White, danger, FontWeights.SemiBold);
        var icon = ButtonStyle(Brushes.Transparent, text, Brushes.Transparent);
        icon.Setters.Add(new Setter(Control.FontSizeProperty, Math.Round(18 * scale)));
        icon.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8)));
        this["Garvora.Style.IconButton"] = icon;

        var divider = new Style(typeof(Border));
        divider.Setters.Add(new Setter(FrameworkElement.HeightProperty, 1.0));
        divider.Setters.Add(new Setter(Border.BackgroundProperty, border));
        this["Garvora.Divider"] = divider;
    }

    private void Text(string key, double size, FontWeight weight, Brush color, Thickness? margin = null)
    {
        this[key + ".BaseSize"] = size;
        var style = new Style(typeof(TextBlock));
        style.Setters.Add(new Setter(TextBlock.FontSizeProperty, Math.Round(size * _scale)));
        style.Setters.Add(new Setter(TextBlock.FontWeightProperty, weight));
        style.Setters.Add(new Setter(TextBlock.ForegroundProperty, color));
        if (margin is { } m) style.Setters.Add(new Setter(FrameworkElement.MarginProperty, m));
        this[key] = style;
    }

    private static Style ButtonStyle(Brush background, Brush foreground, Brush border, FontWeight? weight = null)
    {
        var style = new Style(typeof(Button));
        style.Setters.Add(new Setter(Control.BackgroundProperty, background));
        style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, border));
        if (weight is { } w) style.Setters.Add(new Setter(Control.FontWeightProperty, w));
        return style;
    }

    private static SolidColorBrush Solid(uint rgb)
    {
        var brush = new SolidColorBrush(Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb));
        brush.Freeze();
        return brush;
    }
}
