// Stand-in for Garvora.Tsd.UI.Common: the precheck print's outcomes and languages, the device's
// own printer (a plain stand-in: a precheck printed there goes to the log), and the QR image
// (drawn for real from QRCoder's module matrix).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Core.Support;
using Garvora.Sync;
using QRCoder;

namespace Garvora.Tsd.UI.Common;

/// <summary>How a precheck print ended.</summary>
public abstract record PrecheckOutcome
{
    /// <summary>Printed on a receipt printer.</summary>
    public sealed record Printed : PrecheckOutcome;

    /// <summary>Printed on the fiscal register.</summary>
    public sealed record Fiscal : PrecheckOutcome;

    /// <summary>Handed to the print bridge, which prints it when the printer is back.</summary>
    public sealed record Queued : PrecheckOutcome;

    public sealed record Failed(string Reason) : PrecheckOutcome;
}

/// <summary>The languages a receipt is printed in.</summary>
public static class ReceiptLang
{
    /// <summary>The main language, and the second one printed under it when there is one.</summary>
    public sealed record Langs(string Main, string? Second = null);

    /// <summary>One entry of the language menu.</summary>
    public sealed record Choice(string Id, Langs Langs);

    /// <summary>A menu is worth showing only when it offers more than one choice.</summary>
    public static bool HasChoice(IReadOnlyList<Choice> choices) => choices.Count > 1;

    /// <summary>The entry's label: the language's name, or the "both" text with the names as {a} and {b}.</summary>
    public static string ChoiceLabel(Choice choice, string both, Func<string, string> nameOf) =>
        choice.Langs.Second is { } second
            ? both.Replace("{a}", nameOf(choice.Langs.Main)).Replace("{b}", nameOf(second))
            : nameOf(choice.Langs.Main);
}

public static class PrecheckPrinter
{
    /// <summary>A new print operation's id: a retry keeps it, so one precheck is not printed twice.</summary>
    public static string NewOpId(DateTimeOffset? at) =>
        "precheck-" + Uuid7.Generate((at ?? DateTimeOffset.UtcNow).ToUnixTimeMilliseconds());

    /// <summary>The device's own printer. Plain stand-in: the receipt goes to the log.</summary>
    public static Task<PrecheckOutcome> PrintLocalAsync(IReadOnlyList<string> lines, ICoreLog log)
    {
        log.Info("print", "precheck on the local printer:" + Environment.NewLine + string.Join(Environment.NewLine, lines));
        return Task.FromResult<PrecheckOutcome>(new PrecheckOutcome.Printed());
    }
}

public static class TsdQr
{
    /// <summary>The payload's QR code, drawn as vector modules at the given size.</summary>
    public static UIElement Image(string payload, int size)
    {
        using var data = new QRCodeGenerator().CreateQrCode(payload, QRCodeGenerator.ECCLevel.M);
        var matrix = data.ModuleMatrix;
        var geometry = new GeometryGroup();
        for (int y = 0; y < matrix.Count; y++)
            for (int x = 0; x < matrix[y].Length; x++)
                if (matrix[y][x]) geometry.Children.Add(new RectangleGeometry(new Rect(x, y, 1, 1)));
        var drawing = new DrawingGroup();
        drawing.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, matrix.Count, matrix.Count))));
        drawing.Children.Add(new GeometryDrawing(Brushes.Black, null, geometry));
        var image = new Image { Source = new DrawingImage(drawing), Width = size, Height = size, Stretch = Stretch.Uniform };
        RenderOptions.SetEdgeMode(image, EdgeMode.Aliased);
        return image;
    }
}
