/*
 * Draws a hall plan onto a clipped canvas, with zoom buttons, optional zone chips, and a tap
 * target over each bound table. The constructor computes the draw order, the scheme bounds and the
 * zones once. Layout then builds a FloorViewport from the current width and picks the starting
 * view. Wheel, buttons, drags, pinches and chips replace the current FloorView, store it through
 * Remember in the caller-owned ViewMemory, and call Redraw to rebuild every canvas child. A mouse
 * drag only moves the pan transform until the button is released. Taps reach the caller through
 * target buttons, or through a tolerant hit test on the canvas.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Garvora.Orders.Hall;
using Garvora.UI.Theme;
using WeldeFen.Ui;

namespace WeldeFen.Screens;


/// <summary>План зала только для просмотра: столы с состоянием заказа, масштаб, сдвиг и фокус на зоне; схему зала здесь не редактируют.</summary>
internal sealed partial class FloorBoard : Grid
{
    /// <summary>
    /// Each zoom-bar press multiplies the scale by this factor, or by its inverse, about the
    /// viewport centre.
    /// </summary>
    const double ZoomStep = 1.5;
    readonly HallPlan _hall;
    readonly IReadOnlyDictionary<string, FloorPlace> _places;
    readonly Labels _labels;
    /// <summary>
    /// Owned by the caller, so it outlives this board. Area is null for no zone focus, "" for
    /// fit-all, and otherwise a zone id.
    /// </summary>
    readonly ViewMemory _memory;
    readonly Action<FloorElement> _onTap;
    readonly Action<FloorElement> _onSecondary;
    /// <summary>
    /// Elements in FloorGeometry.DrawOrder order; every drawing layer and the hit test walk this
    /// list.
    /// </summary>
    readonly IReadOnlyList<FloorElement> _order;
    /// <summary>
    /// Scheme bounds; these include room below tables for hold plates when _bottomPlates is set.
    /// </summary>
    readonly FloorRect _bounds;
    readonly double? _minCell;
    readonly bool _multiArea;
    readonly IReadOnlyList<FloorArea> _areas;
    readonly bool _bottomPlates;
    readonly WrapPanel? _areaChips;
    /// <summary>
    /// Street background, zone fills and zone frames used by DrawAreas and DrawAreaLabels.
    /// </summary>
    FloorAreaColors _areaColors = FloorAreaColors.Light(0xFEFDFB);
    /// <summary>
    /// Clips the panned canvas to the board; Layout sets its height to the viewport height.
    /// </summary>
    readonly Border _clip = new() { ClipToBounds = true, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1) };
    readonly Canvas _content = new() { IsHitTestVisible = true };
    /// <summary>
    /// Offset of the canvas. Panning changes only this transform, while the scale is baked into
    /// each child's size and position.
    /// </summary>
    readonly TranslateTransform _pan = new();
    readonly UIElement _zoomBar;
    /// <summary>
    /// Null until Layout gets a positive width; every interaction handler returns early while it is
    /// null.
    /// </summary>
    FloorViewport? _vp;
    FloorView _view;
    /// <summary>
    /// NaN means no layout has run yet; OnLoaded relies on this.
    /// </summary>
    double _lastWidth = double.NaN;
    /// <summary>
    /// Press point in _clip coordinates. Together with _downView it lets each move pan from the
    /// view at press time by the total delta, rather than adding up small steps.
    /// </summary>
    Point? _down;
    FloorView _downView;
    /// <summary>
    /// Becomes true only once the pointer has moved past the drag threshold in OnMove.
    /// </summary>
    bool _panning;

    /// <summary>
    /// Latest point, in _clip coordinates, for each touch device id. _pinch on the next line holds
    /// the previous two-finger distance and midpoint while a pinch is active.
    /// </summary>
    readonly Dictionary<int, Point> _touches = [];
    (double Dist, Point Anchor)? _pinch;

    /// <summary>
    /// One template shared by all target buttons; Transparent() builds it on first use.
    /// </summary>
    static ControlTemplate? _transparent;

    public FloorBoard(HallPlan hall, IReadOnlyDictionary<string, FloorPlace> places, Labels labels, ViewMemory memory, Action<FloorElement> onTap, Action<FloorElement> onSecondary)
    {
        TouchScrolling.SetOwnsTouch(this, true);
        _hall = hall; _places = places; _labels = labels; _memory = memory; _onTap = onTap; _onSecondary = onSecondary;
        // A memory left from another hall is reset, so its view and zone focus are never applied
        // to this plan.
        if (memory.HallId != hall.Id)
        {
            memory.HallId = hall.Id;
            memory.View = null;
            memory.UserMoved = false;
            memory.Area = null;
        }
        _order = FloorGeometry.DrawOrder(hall.Elements);
        // Hold plates are drawn under tables, so any HoldLabel makes the bounds and zone focus
        // rects reserve space below.
        _bottomPlates = places.Values.Any(p => p.HoldLabel is not null);
        _multiArea = FloorAreas.IsMultiArea(hall);
        _areas = FloorAreas.AreasOf(hall);
        _bounds = FloorAreas.SchemeBounds(hall, _bottomPlates);
        _minCell = FloorGeometry.MinTargetCells(hall);
        _clip.Background = Ux.Rgb(0xFEFDFB, 1);
        _clip.BorderBrush = Ux.Rgb(0xE5E7EB, 1);
        _content.RenderTransform = _pan;
        _content.Background = Brushes.Transparent;
        _clip.Child = _content;
        Children.Add(_clip);
        _zoomBar = ZoomBar();
        Children.Add(_zoomBar);
        // With zones, the chips take an auto-height top row, and the canvas and zoom bar share the
        // star row, with the bar overlaid top-right.
        if (_multiArea)
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_clip, 1); Grid.SetRow(_zoomBar, 1);
            _areaChips = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
            AutomationProperties.SetAutomationId(_areaChips, "pos-hall-scheme-area-chips");
            Grid.SetRow(_areaChips, 0);
            Children.Add(_areaChips);
            RefreshAreaChips();
        }
        HorizontalAlignment = HorizontalAlignment.Stretch;
        // Mouse and touch use Preview handlers on the grid, so they run before the target buttons
        // inside the canvas see the input.
        SizeChanged += OnSizeChanged;
        Loaded += OnLoaded;
        PreviewMouseWheel += OnWheel;
        PreviewMouseLeftButtonDown += OnDown;
        PreviewMouseMove += OnMove;
        PreviewMouseLeftButtonUp += OnUp;
        // Bubbling canvas handlers act as a fallback for clicks that land near an element but miss
        // a target.
        _content.MouseLeftButtonUp += OnContentTap;
        _content.MouseRightButtonUp += OnContentSecondary;
        PreviewTouchDown += OnTouchDown;
        PreviewTouchMove += OnTouchMove;
        PreviewTouchUp += OnTouchUp;
        LostTouchCapture += OnLostTouch;
    }

    /// <summary>
    /// Fill, stroke and text colour for each status. Any unlisted or default status gets white with
    /// a slate stroke. Hold shares CallToPrinter's fill and text and differs only by its green
    /// stroke.
    /// </summary>
    public static (uint Fill, uint Stroke, uint TextColor) Colors(TableFloorStatus s) => s switch
    {
        TableFloorStatus.CallToPrinter => (0xDBEAFE, 0x2563EB, 0x1E3A8A),
        TableFloorStatus.Hold => (0xDBEAFE, 0x15803D, 0x1E3A8A),
        TableFloorStatus.Draft => (0xE5E7EB, 0x4B5563, 0x374151),
        TableFloorStatus.Sent => (0xE0F2FE, 0x0284C7, 0x0C4A6E),
        TableFloorStatus.Bill => (0xFEF3C7, 0xB45309, 0x78350F),
        TableFloorStatus.Payment => (0xFFFBEB, 0xD97706, 0x92400E),
        _ => (0xFFFFFF, 0x64748B, 0x1F2937),
    };

    /// <summary>
    /// The dot is filled with the stroke colour, except for Payment. Payment uses its pale fill and
    /// a dashed outline, matching the dashed table outline in PlaceShape.
    /// </summary>
    public static UIElement LegendItem(string text, TableFloorStatus status)
    {
        var (fill, stroke, _) = Colors(status);
        var dot = new Ellipse
        {
            Width = 12, Height = 12,
            Fill = Ux.Rgb(status == TableFloorStatus.Payment ? fill : stroke, 1),
            Stroke = Ux.Rgb(stroke, 1),
            StrokeThickness = 2,
            Margin = new Thickness(0, 0, 5, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        if (status == TableFloorStatus.Payment)
            dot.StrokeDashArray = new DoubleCollection { 1.5, 1 };
        var row = Ux.Row(dot, Ux.Caption(text));
        row.Margin = new Thickness(0, 3, 12, 3);
        return row;
    }

    /// <summary>
    /// Red dot in the same colour as the hold ring, hold plate and waiting-service bell.
    /// </summary>
    public static UIElement LegendAttention(string text)
    {
        var dot = new Ellipse { Width = 12, Height = 12, Fill = Ux.Rgb(0xDC2626, 1), Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
        var row = Ux.Row(dot, Ux.Caption(text));
        row.Margin = new Thickness(0, 3, 12, 3);
        return row;
    }

    private UIElement ZoomBar()
    {
        var bar = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 6, 6, 0),
        };
        // "−" divides by ZoomStep and "+" multiplies by it. Fit-all shares the same handler as the
        // "all" zone chip.
        bar.Children.Add(ZoomButton("−", _labels.ZoomOut, "pos-hall-scheme-zoom-out", () => ZoomBy(1 / ZoomStep)));
        bar.Children.Add(ZoomButton("+", _labels.ZoomIn, "pos-hall-scheme-zoom-in", () => ZoomBy(ZoomStep)));
        bar.Children.Add(ZoomButton("⤢ " + _labels.FitAll, _labels.FitAll, "pos-hall-scheme-fit", FitAll));
        return bar;
    }

    /// <summary>
    /// The 44-pixel minimum size keeps the buttons usable by touch. Marking Click handled stops it
    /// from bubbling further.
    /// </summary>
    private static Button ZoomButton(string glyph, string name, string testId, Action onClick)
    {
        var button = new Button
        {
            Content = glyph,
            MinWidth = 44,
            MinHeight = 44,
            Padding = new Thickness(10, 4, 10, 4),
            Margin = new Thickness(4, 0, 0, 0),
            ToolTip = name,
            FontWeight = FontWeights.SemiBold,
        };
        AutomationProperties.SetAutomationId(button, testId);
        AutomationProperties.SetName(button, name);
        button.Click += (_, e) => { e.Handled = true; onClick(); };
        return button;
    }

    /// <summary>
    /// Viewport height is 62% of the window height, but never below 320; it uses 900 when there is
    /// no window yet. For example, a 1000 px window gives 620 and a 400 px window gives 320.
    /// </summary>
    private void Layout(double width)
    {
        if (width <= 0) return;
        var windowHeight = Window.GetWindow(this)?.ActualHeight is { } wh && wh > 0 ? wh : 900;
        _vp = FloorViewport.Of(_bounds, _minCell, width, Math.Max(320, windowHeight * 0.62), 8, 44);
        _clip.Height = _vp.ViewportHeight;
        // Priority: a remembered zone with a focus rect, then fit-all for "", then the kept view
        // if the user had moved, otherwise the start view. An area id whose rect is not found
        // falls through to the later checks.
        _view = _memory.Area is { Length: > 0 } area && FloorAreas.FocusRect(_hall, area, _bottomPlates) is { } rect
            ? _vp.Focus(rect)
            : _memory.Area == "" ? _vp.Fit()
            : _memory.UserMoved && _memory.View is { } kept ? _vp.Keep(kept)
            : _vp.Start();
        Redraw();
    }

    /// <summary>
    /// Stores the view and marks it user-moved. The default null area clears zone focus, so zooming
    /// after focusing a zone un-highlights its chip. Chips are rebuilt when the area changes or an
    /// area is given again.
    /// </summary>
    private void Remember(string? area = null)
    {
        _memory.View = _view;
        _memory.UserMoved = true;
        var changed = _memory.Area != area;
        _memory.Area = area;
        if (changed || area is not null) RefreshAreaChips();
    }

    /// <summary>
    /// An id without a focus rect is ignored, and the view stays unchanged.
    /// </summary>
    private void FocusArea(string id)
    {
        if (_vp is null || FloorAreas.FocusRect(_hall, id, _bottomPlates) is not { } rect) return;
        _view = _vp.Focus(rect);
        Remember(id);
        Redraw();
    }

    /// <summary>
    /// Rebuilds all chips each time. The fit-all chip is selected when Area is "", and each zone
    /// chip is selected when Area matches its id.
    /// </summary>
    private void RefreshAreaChips()
    {
        if (_areaChips is null) return;
        _areaChips.Children.Clear();
        _areaChips.Children.Add(Ux.Chip(_labels.FitAll, _memory.Area == "", "pos-hall-scheme-area-all", FitAll));
        for (var i = 0; i < _areas.Count; i++)
        {
            var area = _areas[i];
            _areaChips.Children.Add(Ux.Chip(FloorAreas.Label(area, i, _hall.Name), _memory.Area == area.Id, "pos-hall-scheme-area-" + area.Id, () => FocusArea(area.Id)));
        }
    }

    /// <summary>
    /// Zooms about the viewport centre, because buttons have no pointer position.
    /// </summary>
    private void ZoomBy(double factor)
    {
        if (_vp is null) return;
        _view = _vp.ZoomAt(_view, _vp.ViewportWidth / 2, _vp.ViewportHeight / 2, factor);
        Remember();
        Redraw();
    }

    private void FitAll()
    {
        if (_vp is null) return;
        _view = _vp.Fit();
        Remember("");
        Redraw();
    }

    private void OnWheel(object sender, MouseWheelEventArgs e)
    {
        if (_vp is null) return;
        e.Handled = true;
        var p = e.GetPosition(_clip);
        // One wheel notch (Delta 120) multiplies the scale by 1.15, and −120 divides by 1.15. Zoom
        // is anchored at the pointer. Marking the event handled keeps parent scrollers from
        // scrolling.
        _view = _vp.ZoomAt(_view, p.X, p.Y, Math.Pow(1.15, e.Delta / 120.0));
        Remember();
        Redraw();
    }

    private void OnDown(object sender, MouseButtonEventArgs e)
    {
        // Presses during a pinch or on the zoom bar start no drag. The event is not marked
        // handled, so buttons still receive their clicks.
        if (_vp is null || _pinch is not null || IsInZoomBar(e.OriginalSource)) return;
        _down = e.GetPosition(_clip); _downView = _view; _panning = false;
    }

    private void OnMove(object sender, MouseEventArgs e)
    {
        if (_vp is null || _down is not { } start || e.LeftButton != MouseButtonState.Pressed || _pinch is not null) return;
        var p = e.GetPosition(_clip);
        if (!_panning)
        {
            // A Manhattan distance under 6 px still counts as a tap. For example, moving 3 px
            // right and 2 px down gives 5, so no pan starts.
            if (Math.Abs(p.X - start.X) + Math.Abs(p.Y - start.Y) < 6) return;
            _panning = true;
            // Capture keeps move and up events coming while the pointer leaves the board.
            CaptureMouse();
            Cursor = Cursors.SizeAll;
        }
        // Redraw is not needed here, because the scale is unchanged and the existing children stay
        // valid; only the pan transform moves.
        _view = _vp.PanBy(_downView, p.X - start.X, p.Y - start.Y);
        ApplyOffset();
    }

    private void OnUp(object sender, MouseButtonEventArgs e)
    {
        if (_panning)
        {
            // Handling the preview also marks the bubbling up event, so OnContentTap, which skips
            // handled events, does not treat a drag release as a tap.
            e.Handled = true;
            ReleaseMouseCapture();
            Cursor = null;
            // The view is stored once at the end of a drag, not on every move.
            Remember();
        }
        _down = null;
        _panning = false;
    }

    private void OnTouchDown(object? sender, TouchEventArgs e)
    {
        _touches[e.TouchDevice.Id] = e.GetTouchPoint(_clip).Position;
        // A second finger cancels any mouse press or pan and records the pinch baseline. A third
        // finger makes the count 3, so no new baseline is taken.
        if (_touches.Count == 2)
        {
            _down = null;
            if (_panning)
            {
                ReleaseMouseCapture();
                _panning = false;
            }
            _pinch = PinchOf();
            e.Handled = true;
        }
    }

    private void OnTouchMove(object? sender, TouchEventArgs e)
    {
        // Ids not seen in OnTouchDown, or already removed, are ignored.
        if (!_touches.ContainsKey(e.TouchDevice.Id)) return;
        _touches[e.TouchDevice.Id] = e.GetTouchPoint(_clip).Position;
        if (_vp is null || _pinch is not { } prev || _touches.Count < 2) return;
        e.Handled = true;
        var now = PinchOf();
        // The factor is relative to the previous step: a distance going from 100 to 120 zooms by
        // 1.2. A baseline of 1 px or less yields 1, which avoids dividing by a near-zero distance.
        var factor = prev.Dist > 1 ? now.Dist / prev.Dist : 1;
        _view = _vp.ZoomAt(_view, now.Anchor.X, now.Anchor.Y, factor);
        // After zooming about the new midpoint, the view also follows the midpoint's movement, so
        // two fingers can zoom and pan at once.
        _view = _vp.PanBy(_view, now.Anchor.X - prev.Anchor.X, now.Anchor.Y - prev.Anchor.Y);
        _pinch = now;
        // Each pinch step changes the scale, so it stores and fully redraws the view.
        Remember();
        Redraw();
    }

    private void OnTouchUp(object? sender, TouchEventArgs e)
    {
        _touches.Remove(e.TouchDevice.Id);
        if (_pinch is not null)
        {
            e.Handled = true;
            // The pinch stays active until fewer than two fingers remain.
            if (_touches.Count < 2) _pinch = null;
        }
    }

    /// <summary>
    /// Takes the first two tracked points, so callers need at least two. For example, (0,0) and
    /// (30,40) give a distance of 50 and an anchor of (15,20).
    /// </summary>
    private (double Dist, Point Anchor) PinchOf()
    {
        var pts = _touches.Values.Take(2).ToArray();
        var dx = pts[1].X - pts[0].X;
        var dy = pts[1].Y - pts[0].Y;
        return (Math.Sqrt(dx * dx + dy * dy), new Point((pts[0].X + pts[1].X) / 2, (pts[0].Y + pts[1].Y) / 2));
    }

    private bool IsInZoomBar(object source) => source is Visual v && _zoomBar.IsAncestorOf(v);

    private FloorElement? Hit(Point p)
    {
        if (_vp is null) return null;
        var (cx, cy) = _vp.ToCells(_view, p.X, p.Y);
        // The 22 px tolerance is divided by the scale to stay constant on screen. At a scale of 44
        // it is half a cell.
        return FloorGeometry.HitTest(_order, cx, cy, 22 / _view.Scale);
    }

    private void ApplyOffset()
    {
        _pan.X = _view.OffsetX;
        _pan.Y = _view.OffsetY;
    }

    private void Redraw()
    {
        // Layers go in this order: zone fills and frames, element shapes, zone names, labels and
        // badges, and tap targets last, so the targets lie on top.
        _content.Children.Clear();
        ApplyOffset();
        if (_multiArea) DrawAreas();
        foreach (var el in _order) DrawShape(el);
        if (_multiArea) DrawAreaLabels();
        foreach (var el in _order) DrawOverlay(el);
        foreach (var el in _order)
            if (el.IsBoundPlace) AddTarget(el);
    }

    private void DrawAreas()
    {
        // Zones are drawn over the street colour, which also fills the board outside every zone.
        _clip.Background = Ux.Rgb(_areaColors.Street, 1);
        // All fills are drawn before any frame, so a neighbouring zone's fill never covers a
        // frame.
        foreach (var area in _areas)
        {
            var fill = new Rectangle
            {
                Width = area.W * _view.Scale,
                Height = area.H * _view.Scale,
                IsHitTestVisible = false,
                Fill = Ux.Rgb(area.IsOutdoor ? _areaColors.OutdoorFill : _areaColors.IndoorFill, 1),
            };
            Place(fill, Sx(area.X), Sy(area.Y));
            _content.Children.Add(fill);
        }
        foreach (var area in _areas)
        {
            // Frame thickness grows with zoom but never goes below 1 (outdoor) or 1.5 (indoor).
            // For example, an indoor zone at scale 40 gets 4.8 px.
            var thickness = area.IsOutdoor ? Math.Max(1, 0.08 * _view.Scale) : Math.Max(1.5, 0.12 * _view.Scale);
            var frame = new Rectangle
            {
                Width = area.W * _view.Scale + thickness,
                Height = area.H * _view.Scale + thickness,
                StrokeThickness = thickness,
                IsHitTestVisible = false,
                Stroke = Ux.Rgb(area.IsOutdoor ? _areaColors.OutdoorStroke : _areaColors.IndoorStroke, 1),
            };
            if (area.IsOutdoor) frame.StrokeDashArray = new DoubleCollection { 4, 3 };
            // WPF draws a Rectangle stroke inside its bounds. Growing the frame by the thickness
            // and shifting it by half centres the stroke on the zone edge.
            Place(frame, Sx(area.X) - thickness / 2, Sy(area.Y) - thickness / 2);
            _content.Children.Add(frame);
        }
    }

    private static void Place(FrameworkElement fe, double left, double top)
    {
        Canvas.SetLeft(fe, left);
        Canvas.SetTop(fe, top);
    }

    // Cells to canvas pixels. The pan is the canvas's transform, so only the scale applies here.
    private double Sx(double x) => x * _view.Scale;
    private double Sy(double y) => y * _view.Scale;

    /// <summary>Each zone's name inside its top-left corner, in its frame colour; too narrow a zone shows none.</summary>
    private void DrawAreaLabels()
    {
        for (var i = 0; i < _areas.Count; i++)
        {
            var area = _areas[i];
            // Asks for 14 px text within the zone width minus 12, which is the 6 px inset on each
            // side.
            var tb = FitLabel(FloorAreas.Label(area, i, _hall.Name), area.W * _view.Scale - 12, 14,
                area.IsOutdoor ? _areaColors.OutdoorStroke : _areaColors.IndoorStroke);
            if (tb is null) continue;
            Place(tb, Sx(area.X) + 6, Sy(area.Y) + 4);
            _content.Children.Add(tb);
        }
    }

    private void DrawShape(FloorElement el)
    {
        var w = el.W * _view.Scale;
        var h = el.H * _view.Scale;
        // Unknown kinds get the unknown decor. Bindable elements get a status shape from their
        // place, or the default status when no place is bound. Everything else gets its kind's
        // decor.
        FrameworkElement shape = !el.IsKnownKind
            ? Decor(FloorDecor.Unknown, w, h)
            : el.IsBindable
                ? PlaceShape(el, w, h, _places.GetValueOrDefault(el.Id)?.View ?? new TableFloorView(default(TableFloorStatus), Array.Empty<TableFloorBadge>()))
                : Decor(FloorDecor.Of(el.ResolvedKind), w, h);
        shape.Width = w;
        shape.Height = h;
        // Shapes ignore hits; taps go through the targets or through Hit.
        shape.IsHitTestVisible = false;
        if (el.Rotation is { } deg && deg != 0)
            shape.RenderTransform = new RotateTransform(deg, w / 2, h / 2);
        Place(shape, Sx(el.X), Sy(el.Y));
        _content.Children.Add(shape);
    }

    private static FrameworkElement PlaceShape(FloorElement el, double w, double h, TableFloorView view)
    {
        var (fill, stroke, _) = Colors(view.Status);
        // Stroke width is 5% of the short side, clamped to 1.5–3; for example, a 40×80 px table
        // gets 2. Hold doubles it.
        var baseWidth = Math.Clamp(Math.Min(w, h) * 0.05, 1.5, 3);
        var sw = view.Status == TableFloorStatus.Hold ? baseWidth * 2 : baseWidth;
        // WPF measures dash lengths in stroke thicknesses, so dividing by sw keeps the dashes near
        // 6 px and the gaps near 4 px at any width.
        DoubleCollection? dash = view.Status == TableFloorStatus.Payment ? new DoubleCollection { 6 / sw, 4 / sw } : null;

        Shape Outline(Shape s)
        {
            s.Fill = Ux.Rgb(fill, 1);
            s.Stroke = Ux.Rgb(stroke, 1);
            s.StrokeThickness = sw;
            if (dash is not null) s.StrokeDashArray = dash;
            return s;
        }

        // "room" is a plain rectangle and "bed" is a frame with a pillow strip. Other kinds are an
        // ellipse when round, otherwise a rectangle with corners at 12% of the short side.
        switch (el.ResolvedKind)
        {
            case "room":
                return Outline(new Rectangle());
            case "bed":
            {
                var radius = Math.Min(w, h) * 0.12;
                var bed = new Canvas();
                var frame = Outline(new Rectangle { RadiusX = radius, RadiusY = radius, Width = w, Height = h });
                // The pillow sits at 12% from the left and 6% from the top, spanning 76% of the
                // width, so it is centred horizontally.
                var pillow = new Rectangle { Width = w * 0.76, Height = h * 0.2, RadiusX = radius, RadiusY = radius, Fill = Ux.Rgb(SeatOf(view.Status), 1) };
                Canvas.SetLeft(pillow, w * 0.12);
                Canvas.SetTop(pillow, h * 0.06);
                bed.Children.Add(frame);
                bed.Children.Add(pillow);
                return bed;
            }
            default:
                return el.IsRound
                    ? Outline(new Ellipse())
                    : Outline(new Rectangle { RadiusX = Math.Min(w, h) * 0.12, RadiusY = Math.Min(w, h) * 0.12 });
        }
    }

    /// <summary>
    /// Pillow tone for each status; unlisted statuses get light grey.
    /// </summary>
    private static uint SeatOf(TableFloorStatus s) => s switch
    {
        TableFloorStatus.CallToPrinter => 0xBFDBFE,
        TableFloorStatus.Hold => 0xBFDBFE,
        TableFloorStatus.Draft => 0xD1D5DB,
        TableFloorStatus.Sent => 0xBAE6FD,
        TableFloorStatus.Bill => 0xFDE68A,
        TableFloorStatus.Payment => 0xFEF3C7,
        _ => 0xE5E7EB,
    };

    private static FrameworkElement Decor(FloorDecorStyle st, double w, double h)
    {
        // Transparent decor is an empty canvas, so it draws nothing but still takes its size and
        // position.
        if (st.Transparent) return new Canvas();
        Shape shape = st.Ellipse ? new Ellipse() : new Rectangle();
        shape.Fill = Ux.Rgb(st.Fill, 1);
        if (st.Stroke is { } stroke)
        {
            shape.Stroke = Ux.Rgb(stroke, 1);
            shape.StrokeThickness = 1.5;
            if (st.Dashed) shape.StrokeDashArray = new DoubleCollection { 3, 2 };
        }
        // Striped decor is a canvas holding the shape plus Steps−1 evenly spaced lines; for
        // example, Steps 4 gives lines at h/4, h/2 and 3h/4. The canvas does not size its
        // children, so the shape gets an explicit size.
        if (st.Steps <= 1) return shape;
        var canvas = new Canvas();
        shape.Width = w;
        shape.Height = h;
        canvas.Children.Add(shape);
        for (var i = 1; i < st.Steps; i++)
        {
            canvas.Children.Add(new Line
            {
                X1 = 0, X2 = w,
                Y1 = h * i / st.Steps, Y2 = h * i / st.Steps,
                Stroke = Ux.Rgb(st.Stroke ?? 0x64748B, 1),
                StrokeThickness = 1,
            });
        }
        return canvas;
    }

    /// <summary>
    /// Font size is capped at 22, and anything below 12 returns null. If the measured text is too
    /// wide, the size shrinks proportionally. For example, asking for 20 px with a 60 px limit and
    /// an 80 px measured width gives 15. The re-measure refreshes DesiredSize, which callers use
    /// for centring.
    /// </summary>
    private static TextBlock? FitLabel(string text, double maxWidth, double wantPx, uint color)
    {
        var size = Math.Min(wantPx, 22);
        if (size < 12) return null;
        var tb = new TextBlock
        {
            Text = text,
            FontSize = size,
            FontWeight = FontWeights.Bold,
            Foreground = Ux.Rgb(color, 1),
            TextWrapping = TextWrapping.NoWrap,
            IsHitTestVisible = false,
        };
        tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        if (tb.DesiredSize.Width > maxWidth && tb.DesiredSize.Width > 0)
        {
            size *= maxWidth / tb.DesiredSize.Width;
            if (size < 12) return null;
            tb.FontSize = size;
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }
        return tb;
    }

    private void DrawOverlay(FloorElement el)
    {
        var place = el.IsBoundPlace ? _places.GetValueOrDefault(el.Id) : null;
        var box = FloorGeometry.ElementAabb(el);
        var left = Sx(box.X0);
        var top = Sy(box.Y0);
        var right = Sx(box.X1);
        var bottom = Sy(box.Y1);
        var w = right - left;
        var h = bottom - top;
        // Labels are in canvas pixels taken from the element's axis-aligned box. A blank label
        // falls back to FloorGeometry.DefaultLabel with the Bar and Kitchen texts.
        var label = !string.IsNullOrWhiteSpace(el.Label) ? el.Label : FloorGeometry.DefaultLabel(el, _labels.Bar, _labels.Kitchen);
        // Bindable known elements use their status text colour. Decor kinds that show labels use
        // slate. Any other element gets no label.
        uint? labelColor = el.IsBindable && el.IsKnownKind
            ? Colors((place?.View ?? new TableFloorView(default(TableFloorStatus), Array.Empty<TableFloorBadge>())).Status).TextColor
            : FloorDecor.ShowsLabel(el.ResolvedKind) ? 0x475569u : null;

        if (label is not null && labelColor is { } color)
        {
            // Room names sit at the top-left, sized from 22% of the short side. Other labels are
            // centred, sized from 38%.
            if (el.ResolvedKind == "room")
            {
                var tb = FitLabel(label, w * 0.9, Math.Min(w, h) * 0.22, color);
                if (tb is not null)
                {
                    Place(tb, left + 4, top + 3);
                    _content.Children.Add(tb);
                }
            }
            else
            {
                var tb = FitLabel(label, w * 0.9, Math.Min(w, h) * 0.38, color);
                if (tb is not null)
                {
                    Place(tb, left + (w - tb.DesiredSize.Width) / 2, top + (h - tb.DesiredSize.Height) / 2);
                    _content.Children.Add(tb);
                }
            }
        }

        // Badges are drawn only for bound places.
        if (place is null) return;
        var view = place.View;
        // Badge radius is 30% of the short side, clamped to 8–11 px.
        var r = Math.Clamp(Math.Min(w, h) * 0.3, 8, 11);

        // The hold ring extends 4 px outside the box. Its plate hangs 6 px below the bottom edge,
        // which is the space _bottomPlates reserves.
        if (place.HoldLabel is { } hold)
        {
            var ring = new Rectangle
            {
                Width = w + 8, Height = h + 8,
                RadiusX = 8, RadiusY = 8,
                Stroke = Ux.Rgb(0xDC2626, 1),
                StrokeThickness = 2.5,
                IsHitTestVisible = false,
            };
            Place(ring, left - 4, top - 4);
            _content.Children.Add(ring);
            Plate(hold, left + w / 2, bottom + 6, false, 0xDC2626, 0xFFFFFF, null);
        }

        // The bell sits above the top edge. When there is a bell, badgeTop moves above it, so a
        // reservation plate stacks over the bell instead of overlapping it.
        var badgeTop = top;
        if (view.Badges.Contains(TableFloorBadge.WaitingService))
        {
            var y = top - r - 2;
            Glyph(left + w / 2, y, r, 0xDC2626, "🔔");
            badgeTop = y - r;
        }

        if (place.ReservationBadge is { } reservation)
        {
            // A reservation that is soon and not yet arrived gets a pale amber plate with a
            // border; any other reservation gets solid amber with white text.
            var soon = view.Badges.Contains(TableFloorBadge.ReservedSoon) && !view.Badges.Contains(TableFloorBadge.Arrived);
            Plate(reservation, left + w / 2, badgeTop - 2, true,
                soon ? 0xFFFBEBu : 0xB45309u,
                soon ? 0x92400Eu : 0xFFFFFFu,
                soon ? 0xD97706u : null);
        }

        // Blocked hides Cleaning in the top-right corner. Served takes the bottom-left corner, and
        // the waiter takes the bottom-right.
        if (view.Badges.Contains(TableFloorBadge.Blocked))
            Glyph(right, top, r, 0x4B5563, "⛔");
        else if (view.Badges.Contains(TableFloorBadge.Cleaning))
            Glyph(right, top, r, 0x0369A1, "🧹");

        if (view.Badges.Contains(TableFloorBadge.Served))
            Glyph(left, bottom, r, 0x15803D, "✓", 0xFFFFFF);

        // Initials longer than two characters are cut to the first two. The colour depends only on
        // the full initials string, so equal initials always get the same colour.
        if (place.WaiterInitials is { Length: > 0 } initials)
            Glyph(right, bottom, r, WaiterColor(initials), initials.Length > 2 ? initials.Substring(0, 2) : initials, 0xFFFFFF);
    }

    /// <summary>
    /// Draws a circle of radius r centred on (cx, cy), with the text centred on it by measuring.
    /// </summary>
    private void Glyph(double cx, double cy, double r, uint fill, string glyph, uint? textColor = null)
    {
        var dot = new Ellipse
        {
            Width = r * 2, Height = r * 2,
            Fill = Ux.Rgb(fill, 1),
            Stroke = Brushes.White,
            StrokeThickness = 1.5,
            IsHitTestVisible = false,
        };
        Place(dot, cx - r, cy - r);
        _content.Children.Add(dot);
        var text = new TextBlock
        {
            Text = glyph,
            FontSize = r * 1.05,
            FontWeight = FontWeights.Bold,
            Foreground = textColor is { } c ? Ux.Rgb(c, 1) : Brushes.White,
            IsHitTestVisible = false,
        };
        text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Place(text, cx - text.DesiredSize.Width / 2, cy - text.DesiredSize.Height / 2);
        _content.Children.Add(text);
    }

    /// <summary>
    /// Plates are centred on cx. With above, the bottom edge sits at y; otherwise the top edge
    /// does.
    /// </summary>
    private void Plate(string text, double cx, double y, bool above, uint fill, uint textColor, uint? stroke)
    {
        var tb = new TextBlock { Text = text, FontSize = 12, FontWeight = FontWeights.Bold, Foreground = Ux.Rgb(textColor, 1) };
        var plate = new Border
        {
            Child = tb,
            Background = Ux.Rgb(fill, 1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(6, 1, 6, 1),
            IsHitTestVisible = false,
            BorderBrush = stroke is { } s ? Ux.Rgb(s, 1) : null,
            BorderThickness = new Thickness(stroke.HasValue ? 1.5 : 0),
        };
        plate.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Place(plate, cx - plate.DesiredSize.Width / 2, above ? y - plate.DesiredSize.Height : y);
        _content.Children.Add(plate);
    }

    /// <summary>
    /// A transparent button covers the element's box at the current scale, at least 1 px each way.
    /// Click calls the tap callback. The right button calls the secondary callback and marks the
    /// event handled, so OnContentSecondary does not call it again.
    /// </summary>
    private void AddTarget(FloorElement el)
    {
        var place = _places.GetValueOrDefault(el.Id);
        var box = FloorGeometry.ElementAabb(el);
        var target = new Button
        {
            Width = Math.Max(1, (box.X1 - box.X0) * _view.Scale),
            Height = Math.Max(1, (box.Y1 - box.Y0) * _view.Scale),
            Template = Transparent(),
            Cursor = Cursors.Hand,
            ToolTip = place?.Description,
            Focusable = true,
        };
        AutomationProperties.SetAutomationId(target, "pos-hall-scheme-el-" + el.Id);
        // The accessible name falls back from the description to the label, then to the id.
        AutomationProperties.SetName(target, place?.Description ?? el.Label ?? el.Id);
        target.Click += (_, _) => _onTap(el);
        target.MouseRightButtonUp += (_, e) => { e.Handled = true; _onSecondary(el); };
        Place(target, Sx(box.X0), Sy(box.Y0));
        _content.Children.Add(target);
    }

    /// <summary>
    /// A Transparent brush, unlike no brush, takes hits over the whole area. Sealing the template
    /// lets all target buttons share it.
    /// </summary>
    private static ControlTemplate Transparent()
    {
        if (_transparent is not null) return _transparent;
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        template.VisualTree = border;
        template.Seal();
        _transparent = template;
        return template;
    }

    /// <summary>
    /// Uses a 31-multiplier string hash masked to stay non-negative, and takes one of six 60° hue
    /// sectors. With chroma 0.341 and m = 0.209, channels stay between 53 and 140, giving darkish
    /// tones for white text. For example, "A" hashes to 65, hue 1.083, which gives (133, 140, 53).
    /// </summary>
    private static uint WaiterColor(string seed)
    {
        var hash = 0;
        foreach (var ch in seed)
            hash = (hash * 31 + ch) & int.MaxValue;
        var hue = hash % 360 / 60.0;
        const double chroma = 0.341;
        var x = chroma * (1 - Math.Abs(hue % 2 - 1));
        var m = 0.55 - chroma;
        var (r, g, b) = (int)hue switch
        {
            0 => (chroma, x, 0.0),
            1 => (x, chroma, 0.0),
            2 => (0.0, chroma, x),
            3 => (0.0, x, chroma),
            4 => (x, 0.0, chroma),
            _ => (chroma, 0.0, x),
        };
        return (uint)Math.Round((r + m) * 255) << 16 | (uint)Math.Round((g + m) * 255) << 8 | (uint)Math.Round((b + m) * 255);
    }

    /// <summary>
    /// Width changes under 0.5 px are ignored, and height changes never relayout.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e) { if (Math.Abs(e.NewSize.Width - _lastWidth) < 0.5) return; _lastWidth = e.NewSize.Width; Layout(e.NewSize.Width); }
    /// <summary>
    /// Lays out on load only if no SizeChanged has already done so.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e) { if (ActualWidth > 0 && double.IsNaN(_lastWidth)) { _lastWidth = ActualWidth; Layout(ActualWidth); } }
    /// <summary>
    /// Fallback tap for canvas clicks that are not already handled; the tolerant hit test can pick
    /// up an element just beside its target.
    /// </summary>
    private void OnContentTap(object sender, MouseButtonEventArgs e) { if (e.Handled || _vp is null) return; var p = e.GetPosition(_clip); var el = Hit(p); if (el is not null) _onTap(el); }
    private void OnContentSecondary(object sender, MouseButtonEventArgs e) { if (e.Handled || _vp is null) return; var el = Hit(e.GetPosition(_clip)); if (el is not null) { e.Handled = true; _onSecondary(el); } }

    /// <summary>
    /// Lost capture drops the touch, so a stale point cannot feed a later pinch.
    /// </summary>
    private void OnLostTouch(object? sender, TouchEventArgs e) => _touches.Remove(e.TouchDevice.Id);

    /// <summary>
    /// Mutable state shared with the caller across boards: the hall it belongs to, the last view,
    /// whether the user moved it, and the zone focus.
    /// </summary>
    public sealed class ViewMemory
    {
        public string?          HallId;
        public FloorView?       View;
        public bool             UserMoved;
        public string?          Area;
    }

    /// <summary>
    /// Display texts for the zoom bar and fit-all chip, plus the fallback labels for bar and
    /// kitchen elements.
    /// </summary>
    public sealed record Labels(string ZoomIn, string ZoomOut, string FitAll, string Bar, string Kitchen);
}
