// Stand-in for Garvora.Orders.Hall's floor plan: the plan document (areas and elements placed in
// cells), its geometry (boxes, draw order, hit test, bounds) and the viewport that fits, focuses,
// zooms and pans it. Working replacement.
namespace Garvora.Orders.Hall;

/// <summary>A location's floor plan (<c>users/{owner}/locations/{id}/hall-plan.json</c>); coordinates are in cells.</summary>
public sealed record HallPlan
{
    public string Id { get; init; } = "";
    public string? Name { get; init; }
    public IReadOnlyList<FloorArea> Areas { get; init; } = [];
    public IReadOnlyList<FloorElement> Elements { get; init; } = [];
}

/// <summary>A zone of the hall (a room, a terrace).</summary>
public sealed record FloorArea(string Id, string? Name, int X, int Y, int W, int H, bool IsOutdoor = false);

/// <summary>One thing on the plan: a place a table code binds to (table, bed, room) or decor.</summary>
public sealed record FloorElement
{
    public string Id { get; init; } = "";
    public string? Kind { get; init; }
    /// <summary>The table code the place stands for.</summary>
    public string? TableId { get; init; }
    public string? Label { get; init; }
    public int X { get; init; }
    public int Y { get; init; }
    public int W { get; init; } = 1;
    public int H { get; init; } = 1;
    /// <summary>Degrees clockwise about the element's centre.</summary>
    public int? Rotation { get; init; }
    public bool IsRound { get; init; }

    /// <summary>The kind, lower-case; an element with a table code and no kind is a table.</summary>
    public string ResolvedKind => (Kind ?? (TableId is null ? "" : "table")).Trim().ToLowerInvariant();
    public bool IsBindable => ResolvedKind is "table" or "bed" or "room";
    public bool IsKnownKind => IsBindable || FloorDecor.Styles.ContainsKey(ResolvedKind);
    public bool IsBoundPlace => IsBindable && !string.IsNullOrEmpty(TableId);
}

public sealed record FloorRect(double X, double Y, double W, double H);

/// <summary>A view of the plan: pixels per cell and where cell (0, 0) lands in the viewport.</summary>
public readonly record struct FloorView(double Scale, double OffsetX, double OffsetY);

public static class FloorGeometry
{
    /// <summary>Rooms first, then decor, then the other places, each in plan order; a later one lies on top.</summary>
    public static IReadOnlyList<FloorElement> DrawOrder(IReadOnlyList<FloorElement> elements) =>
        elements.OrderBy(e => e.ResolvedKind == "room" ? 0 : e.IsBindable ? 2 : 1).ToList();

    /// <summary>The axis-aligned box of the element as rotated about its centre.</summary>
    public static (double X0, double Y0, double X1, double Y1) ElementAabb(FloorElement el)
    {
        var rad = (el.Rotation ?? 0) * Math.PI / 180;
        var (cos, sin) = (Math.Abs(Math.Cos(rad)), Math.Abs(Math.Sin(rad)));
        var (hw, hh) = ((el.W * cos + el.H * sin) / 2, (el.W * sin + el.H * cos) / 2);
        var (cx, cy) = (el.X + el.W / 2.0, el.Y + el.H / 2.0);
        return (cx - hw, cy - hh, cx + hw, cy + hh);
    }

    /// <summary>
    /// The bound place nearest the cell point within the tolerance (0 inside its box); on a tie the
    /// one drawn last, which lies on top.
    /// </summary>
    public static FloorElement? HitTest(IReadOnlyList<FloorElement> order, double cx, double cy, double tolerance)
    {
        FloorElement? hit = null;
        var best = double.MaxValue;
        foreach (var el in order.Where(e => e.IsBoundPlace))
        {
            var (x0, y0, x1, y1) = ElementAabb(el);
            var d = Math.Max(Math.Max(x0 - cx, cx - x1), Math.Max(Math.Max(y0 - cy, cy - y1), 0));
            if (d <= tolerance && d <= best) (hit, best) = (el, d);
        }
        return hit;
    }

    /// <summary>The smaller side of the smallest bound place; null when nothing can be tapped.</summary>
    public static double? MinTargetCells(HallPlan hall) =>
        hall.Elements.Where(e => e.IsBoundPlace).Select(e => (double?)Math.Min(e.W, e.H)).Min();

    public static string? DefaultLabel(FloorElement el, string bar, string kitchen) => el.ResolvedKind switch
    {
        "bar" => bar,
        "kitchen" => kitchen,
        _ => null,
    };
}

public static class FloorAreas
{
    /// <summary>Room left under a row of tables for the plates that hang below them.</summary>
    private const double PlateCells = 1;

    public static IReadOnlyList<FloorArea> AreasOf(HallPlan hall) => hall.Areas.Where(a => a.W > 0 && a.H > 0).ToList();

    public static bool IsMultiArea(HallPlan hall) => AreasOf(hall).Count > 1;

    /// <summary>The area's name; an unnamed one is numbered after the hall.</summary>
    public static string Label(FloorArea area, int i, string? hallName) =>
        !string.IsNullOrWhiteSpace(area.Name) ? area.Name : $"{hallName} {i + 1}".Trim();

    /// <summary>Everything on the plan: areas and element boxes; a 1×1 cell for an empty plan.</summary>
    public static FloorRect SchemeBounds(HallPlan hall, bool bottomPlates)
    {
        var boxes = AreasOf(hall).Select(a => ((double)a.X, (double)a.Y, (double)a.X + a.W, (double)a.Y + a.H))
            .Concat(hall.Elements.Select(FloorGeometry.ElementAabb)).ToList();
        if (boxes.Count == 0) return new FloorRect(0, 0, 1, 1);
        var (x0, y0) = (boxes.Min(b => b.Item1), boxes.Min(b => b.Item2));
        return new FloorRect(x0, y0, boxes.Max(b => b.Item3) - x0, boxes.Max(b => b.Item4) - y0 + (bottomPlates ? PlateCells : 0));
    }

    /// <summary>The area's rect to focus on; null for an unknown area.</summary>
    public static FloorRect? FocusRect(HallPlan hall, string area, bool bottomPlates) =>
        AreasOf(hall).FirstOrDefault(a => a.Id == area) is { } a ? new FloorRect(a.X, a.Y, a.W, a.H + (bottomPlates ? PlateCells : 0)) : null;
}

/// <summary>Colours of the zones and of the street around them.</summary>
public sealed record FloorAreaColors(uint Street, uint IndoorFill, uint IndoorStroke, uint OutdoorFill, uint OutdoorStroke)
{
    /// <summary>Indoor zones in the surface colour on a greyer street; outdoor ones tinted green.</summary>
    public static FloorAreaColors Light(uint surface) =>
        new(Mix(surface, 0x94A3B8, 0.25), surface, 0x94A3B8, Mix(surface, 0x86EFAC, 0.3), 0x16A34A);

    private static uint Mix(uint a, uint b, double t)
    {
        uint C(int shift) => (uint)Math.Round(((a >> shift) & 0xFF) * (1 - t) + ((b >> shift) & 0xFF) * t) << shift;
        return C(16) | C(8) | C(0);
    }
}

/// <summary>How a decor element is drawn; Steps above 1 splits it into bands (stairs).</summary>
public sealed record FloorDecorStyle(uint Fill, uint? Stroke, bool Dashed = false, bool Ellipse = false, int Steps = 1, bool Transparent = false);

public static class FloorDecor
{
    internal static readonly IReadOnlyDictionary<string, FloorDecorStyle> Styles = new Dictionary<string, FloorDecorStyle>
    {
        ["bar"] = new(0xE7D3B8, 0x92400E),
        ["kitchen"] = new(0xF1F5F9, 0x64748B, Dashed: true),
        ["wall"] = new(0x94A3B8, null),
        ["window"] = new(0xE0F2FE, 0x38BDF8),
        ["plant"] = new(0xBBF7D0, 0x15803D, Ellipse: true),
        ["stairs"] = new(0xF8FAFC, 0x64748B, Steps: 4),
        // A caption on the plan: only its label is drawn.
        ["text"] = new(0, null, Transparent: true),
    };

    public static FloorDecorStyle Unknown { get; } = new(0xF3F4F6, 0x9CA3AF, Dashed: true);

    public static FloorDecorStyle Of(string resolvedKind) => Styles.GetValueOrDefault(resolvedKind) ?? Unknown;

    /// <summary>Named decor and captions show their label; walls, windows, plants and stairs don't.</summary>
    public static bool ShowsLabel(string resolvedKind) => resolvedKind is "bar" or "kitchen" or "text" || !Styles.ContainsKey(resolvedKind);
}

/// <summary>
/// The plan in a viewport of a given width: its height, the scales allowed (from fit-all up to
/// four times the start scale) and the views within them. A view never leaves the plan off
/// screen: a plan smaller than the viewport is centred, a larger one keeps its edges at the padding.
/// </summary>
public sealed class FloorViewport
{
    private readonly FloorRect _bounds;
    private readonly double _pad, _fit, _start;

    private FloorViewport(FloorRect bounds, double width, double height, double pad, double fit, double start) =>
        (_bounds, ViewportWidth, ViewportHeight, _pad, _fit, _start) = (bounds, width, height, pad, fit, start);

    public double ViewportWidth { get; }
    public double ViewportHeight { get; }

    /// <summary>
    /// The viewport is as tall as the plan fitted to the width needs, up to maxHeight. The start
    /// scale makes the smallest table at least minTargetPx wide.
    /// </summary>
    public static FloorViewport Of(FloorRect bounds, double? minTargetCells, double width, double maxHeight, double pad, double minTargetPx)
    {
        var fitWidth = Math.Max(1, width - 2 * pad) / bounds.W;
        var height = Math.Min(maxHeight, bounds.H * fitWidth + 2 * pad);
        var fit = Math.Min(fitWidth, Math.Max(1, height - 2 * pad) / bounds.H);
        return new(bounds, width, height, pad, fit, minTargetCells is { } c && c > 0 ? Math.Max(fit, minTargetPx / c) : fit);
    }

    public FloorView Fit() => Focus(_bounds);

    /// <summary>The rect fitted and centred.</summary>
    public FloorView Focus(FloorRect r)
    {
        var s = Bound(Math.Min((ViewportWidth - 2 * _pad) / r.W, (ViewportHeight - 2 * _pad) / r.H));
        return Clamp(new FloorView(s, ViewportWidth / 2 - (r.X + r.W / 2) * s, ViewportHeight / 2 - (r.Y + r.H / 2) * s));
    }

    /// <summary>Fit-all, or the plan's top-left corner at the start scale when fitting makes tables too small.</summary>
    public FloorView Start() => _start <= _fit ? Fit() : Clamp(new FloorView(_start, _pad - _bounds.X * _start, _pad - _bounds.Y * _start));

    /// <summary>A remembered view, brought into this viewport's limits.</summary>
    public FloorView Keep(FloorView kept) => Clamp(kept);

    /// <summary>Scales by the factor about the viewport point, which stays over the same cell.</summary>
    public FloorView ZoomAt(FloorView view, double x, double y, double factor)
    {
        var k = Bound(view.Scale * factor) / view.Scale;
        return Clamp(new FloorView(view.Scale * k, x - (x - view.OffsetX) * k, y - (y - view.OffsetY) * k));
    }

    public FloorView PanBy(FloorView view, double dx, double dy) => Clamp(view with { OffsetX = view.OffsetX + dx, OffsetY = view.OffsetY + dy });

    public (double X, double Y) ToCells(FloorView view, double x, double y) => ((x - view.OffsetX) / view.Scale, (y - view.OffsetY) / view.Scale);

    private double Bound(double scale) => Math.Clamp(scale, _fit, 4 * _start);

    private FloorView Clamp(FloorView v)
    {
        var s = Bound(v.Scale);
        double Axis(double offset, double lo, double len, double size) => len * s + 2 * _pad <= size
            ? (size - len * s) / 2 - lo * s
            : Math.Clamp(offset, size - _pad - (lo + len) * s, _pad - lo * s);
        return new FloorView(s, Axis(v.OffsetX, _bounds.X, _bounds.W, ViewportWidth), Axis(v.OffsetY, _bounds.Y, _bounds.H, ViewportHeight));
    }
}

/// <summary>The table's state on the plan; Free is a table with no open order.</summary>
public enum TableFloorStatus { Free, CallToPrinter, Hold, Draft, Sent, Bill, Payment }

public enum TableFloorBadge { WaitingService, ReservedSoon, Arrived, Blocked, Cleaning, Served }

public sealed record TableFloorView(TableFloorStatus Status, IReadOnlyList<TableFloorBadge> Badges);
