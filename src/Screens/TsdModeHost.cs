/*
 * Hosts the warehouse terminal shell inside the work window. The constructor builds a fallback
 * screen with open and switch-mode buttons, and the first Loaded event opens the shell at once.
 * Open creates a TsdShellController over the process-wide runtime and the shared operation
 * registry, attaches HID scanner input to the window, subscribes to window activation and pushes
 * the shell view. Close undoes these steps in reverse. It is reached either from the view's own
 * exit callback, which also pops screens, or from a failed Open, which leaves this fallback screen
 * showing.
 */
using System.Windows;
using System.Windows.Controls;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Scan;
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
/// Режим склада на ПК: модуль ТСД даёт оболочку, а этот экран показывает её в окне процесса
/// и открывает её сразу при первой загрузке.
/// </summary>
public sealed class TsdModeHost : UserControl
{
    /// <summary>
    /// Built on first use and shared by every host instance, so operation modules are registered
    /// once per process and not on each open.
    /// </summary>
    private static readonly System.Lazy<OperationRegistry> Registry = new(() =>
    {
        OperationRegistry registry = new();
        TsdUiModules.RegisterAll(registry);
        return registry;
    });

    private readonly WorkWindow _window;
    private readonly AuthServices _auth;
    private readonly AppDataLayout _layout;
    private readonly ICoreLog _log;

    /// <summary>
    /// Открыт поверх монитора кнопкой в шапке: тогда выход из ТСД снимает и наш экран и
    /// возвращает к заказам.
    /// </summary>
    private readonly bool _overlay;

    private bool _launched;
    private TsdShellController _shell;
    private WpfHidScanReceiver _hid;

    public TsdModeHost(WorkWindow window, AuthServices auth, AppDataLayout layout, ICoreLog log,
        bool overlay = false)
    {
        _overlay = overlay;
        _window = window;
        _auth = auth;
        _layout = layout;
        _log = log;

        StackPanel content = new()
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(24),
            MaxWidth = 560,
        };
        GarvoraIcon icon = new()
        {
            Glyph = "\uE7B8",
            FontSize = 56,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        };
        icon.SetResourceReference(Control.ForegroundProperty, "Garvora.Brand.Brand.Brush");
        content.Children.Add(icon);
        TextBlock title = Ux.Text(TsdShellStrings.ModeTitle, "Garvora.Text.Headline", bold: true);
        title.TextAlignment = TextAlignment.Center;
        title.Margin = new Thickness(0, 12, 0, 0);
        content.Children.Add(title);
        TextBlock description = Ux.Muted(TsdShellStrings.ModeDesc);
        description.TextAlignment = TextAlignment.Center;
        description.Margin = new Thickness(0, 8, 0, 0);
        content.Children.Add(description);
        Button open = Ux.Button(TsdShellStrings.OpenWarehouse, "tsd-open", Open, ButtonKind.Primary);
        open.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        open.Margin = new Thickness(0, 24, 0, 0);
        content.Children.Add(open);
        Button switchMode = Ux.Button(TsdShellStrings.SwitchMode, "tsd-switch-mode", () => window.ResetModeAsync());
        switchMode.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        switchMode.Margin = new Thickness(0, 12, 0, 0);
        content.Children.Add(switchMode);

        Content = new ScreenScaffold { Title = "Garvora · " + TsdShellStrings.ModeTitle, Content = Ux.Group("tsd-mode-host", content, TsdShellStrings.ModeTitle) };
        // Loaded fires again whenever this control re-enters the visual tree. The flag limits the
        // automatic open to the first load, and later opens go through the button.
        Loaded += (_, _) =>
        {
            if (_launched)
            {
                return;
            }
            _launched = true;
            Open();
        };
    }

    /// <summary>
    /// Рантайм ТСД — один на процесс, а оболочка переоткрывается с нуля при каждом переходе в режим.
    /// </summary>
    private TsdRuntime Runtime() => TsdRuntime.Shared(() => new TsdRuntime(
        "work",
        _layout,
        _auth.Sessions,
        () => GarvoraLanguage.Current,
        Program.Version));

    public void Open()
    {
        // A shell is already open, so a second click or load creates no second controller and
        // pushes no second view.
        if (_shell is not null)
        {
            return;
        }
        try
        {
            // The controller goes into _shell before the later steps. If a later step throws,
            // Close in the catch block can then dispose it and undo whatever was already attached.
            _shell = new TsdShellController(Runtime(), new TsdHost("work"), GarvoraLanguage.Current, Registry.Value);
            _hid = _shell.Hub.AttachHid(_window);
            // The exit callback passes true, so leaving the shell from its own view also pops the
            // pushed screen.
            TsdShellView view = new(_shell, new TsdShellViewOptions(() => Close(true)));
            _window.Activated += OnActivated;
            _window.Push(view, "tsd");
        }
        catch (System.Exception exception) when (exception is not System.OutOfMemoryException)
        {
            // Any failure other than out of memory is logged and sent to telemetry. Close(false)
            // then releases a partly built shell without popping, so the fallback buttons stay
            // visible.
            _log.Error("tsd", "оболочка ТСД не открылась", exception);
            _window.Telemetry.Capture(exception, "work.tsd-open");
            Close(false);
        }
    }

    /// <summary>
    /// Tells the open shell that the window came back to the foreground. After Close the handler is
    /// removed and _shell is null, so nothing runs.
    /// </summary>
    private void OnActivated(object sender, System.EventArgs e) => _shell?.ForegroundAsync();

    /// <param name="pop">Снять ли наш экран.</param>
    private void Close(bool pop)
    {
        // The field is cleared before teardown, so a repeated or nested Close sees null and
        // returns at once.
        TsdShellController shell = _shell;
        if (shell is null)
        {
            return;
        }
        _shell = null;
        _window.Activated -= OnActivated;
        if (_hid is not null)
        {
            // The HID receiver is detached from the hub before the controller is disposed.
            shell.Hub.Detach(_hid);
        }
        _hid = null;
        shell.Dispose();
        if (pop)
        {
            // Removes the shell view that Open pushed.
            _window.Pop();
            if (_overlay)
            {
                // Оверлей раскрыл режим поверх монитора — выход из ТСД возвращает к заказам.
                _window.Pop();
            }
        }
    }
}
