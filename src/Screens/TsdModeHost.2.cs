using System.Windows;
using System.Windows.Controls;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Scan.Windows.Hid;
using Garvora.Tsd;
using Garvora.Tsd.Shell;
using Garvora.Tsd.Strings;
using Garvora.Tsd.UI.Common;
using Garvora.Tsd.UI.Shell;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using WeldeFen.Ui;

namespace WeldeFen.Screens;

/// <summary>
/// Hosts the warehouse scanner shell inside the work window; the shell is created on first load or
/// on demand and torn down through Close.
/// </summary>
public sealed class TsdModeHost : UserControl
{
    /// <summary>Тот же <see cref="OperationRegistry"/>, что у самостоятельного Garvora ТСД.</summary>
    static readonly Lazy<OperationRegistry> Registry = new(() =>
    {
        var r = new OperationRegistry();
        TsdUiModules.RegisterAll(r);
        return r;
    });

    readonly WorkWindow _window;
    readonly AuthServices _auth;
    readonly AppDataLayout _layout;
    readonly ICoreLog _log;
    readonly bool _overlay;
    bool _launched;
    TsdShellController? _shell;
    WpfHidScanReceiver? _hid;

    /// <summary>
    /// With overlay set, this host sits above its own WorkShell, and closing pops both screens.
    /// </summary>
    public TsdModeHost(WorkWindow window, AuthServices auth, AppDataLayout layout, ICoreLog log, bool overlay = false)
    {
        _overlay = overlay;
        _window = window;
        _auth = auth;
        _layout = layout;
        _log = log;

        var panel = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(24),
            MaxWidth = 560,
        };
        var icon = new UI.Controls.GarvoraIcon { Glyph = "\ue7b8", FontSize = 56, HorizontalAlignment = HorizontalAlignment.Center };
        icon.SetResourceReference(Control.ForegroundProperty, "Garvora.Brand.Brand.Brush");
        panel.Children.Add(icon);
        var title = Ux.Text(TsdShellStrings.ModeTitle, "Garvora.Text.Headline", bold: true);
        title.TextAlignment = TextAlignment.Center;
        title.Margin = new Thickness(0, 12, 0, 0);
        panel.Children.Add(title);
        var desc = Ux.Muted(TsdShellStrings.ModeDesc);
        desc.TextAlignment = TextAlignment.Center;
        desc.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(desc);

        var open = Ux.Button(TsdShellStrings.OpenWarehouse, "tsd-open", Open, ButtonKind.Primary);
        open.HorizontalAlignment = HorizontalAlignment.Center;
        open.Margin = new Thickness(0, 24, 0, 0);
        panel.Children.Add(open);

        var switchMode = Ux.Button(TsdShellStrings.SwitchMode, "tsd-switch-mode", () => _ = window.ResetModeAsync());
        switchMode.HorizontalAlignment = HorizontalAlignment.Center;
        switchMode.Margin = new Thickness(0, 12, 0, 0);
        panel.Children.Add(switchMode);

        Content = new ScreenScaffold
        {
            Title = "Garvora · " + TsdShellStrings.ModeTitle,
            Content = Ux.Group("tsd-mode-host", panel, TsdShellStrings.ModeTitle),
        };
        // Loaded can fire again after the control is re-shown; the flag keeps the automatic open
        // to the first load only.
        Loaded += (_, _) =>
        {
            if (_launched) return;
            _launched = true;
            Open();
        };
    }

    /// <summary>
    /// TsdRuntime.Shared gets the factory, so a runtime already held there is reused rather than
    /// built per host.
    /// </summary>
    TsdRuntime Runtime() => TsdRuntime.Shared(() => new TsdRuntime(
        "work", _layout, _auth.Sessions, () => GarvoraLanguage.Current, Program.Version));

    public void Open()
    {
        // A second call while a shell is open does nothing, which keeps Activated and the HID
        // receiver from being attached twice.
        if (_shell is not null) return;
        try
        {
            _shell = new TsdShellController(Runtime(), new TsdHost("work"), GarvoraLanguage.Current, Registry.Value);
            // The barcode receiver is bound to the whole window, so scans are picked up whichever
            // element has focus.
            _hid = _shell.Hub.AttachHid((UIElement)_window);
            var view = new TsdShellView(_shell, new TsdShellViewOptions(() => Close(pop: true)));
            _window.Activated += OnActivated;
            _window.Push(view, "tsd");
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            _log.Error("tsd", "оболочка ТСД не открылась", e);
            _window.Telemetry.Capture(e, "work.tsd-open", fatal: true);
            // Releases whatever was set up before the failure but pops nothing, since the view may
            // never have been pushed.
            Close(pop: false);
        }
    }

    void OnActivated(object? sender, EventArgs e) => _ = _shell?.ForegroundAsync();

    void Close(bool pop)
    {
        // _shell is cleared before teardown so a repeated Close, such as the view's callback after
        // a failed open, returns early.
        var shell = _shell;
        if (shell is null) return;
        _shell = null;
        _window.Activated -= OnActivated;
        // The receiver is detached while the shell's hub still exists, before Dispose.
        if (_hid is not null) shell.Hub.Detach(_hid);
        _hid = null;
        shell.Dispose();
        if (pop) _window.Pop();
        // overlay поверх своего WorkShell — снять и его, иначе под ТСД останется «пробка» следующего режима.
        if (pop && _overlay) _window.Pop();
    }
}
