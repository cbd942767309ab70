using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using Garvora.UI.Preferences;
using Garvora.UI.Strings;
using Garvora.UI.Theme;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using WeldeFen.Voice;

namespace WeldeFen.Screens;

/// <summary>
/// The settings panel: mode, voice, device, display preferences and the signed-in person.
/// </summary>
public sealed class SettingsView : UserControl
{
    private readonly WorkWindow _window;
    private readonly WorkSession _session;

    public SettingsView(WorkWindow window, WorkSession session, System.Action back)
    {
        _window = window;
        _session = session;

        var bar = Ux.Row(
            Ux.IconButton("\uE72B", WorkStrings.Cancel, onClick: back),
            Ux.Title(WorkStrings.Settings));
        bar.Margin = new Thickness(8, 8, 8, 8);

        var panel = new StackPanel
        {
            Margin = new Thickness(20, 8, 20, 20),
            MaxWidth = 640,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
        };

        // Mode.
        panel.Children.Add(Ux.Section(WorkStrings.ModePickerTitle));
        var mode = session.Mode;
        panel.Children.Add(Ux.Row(
            Ux.Chip(WorkStrings.ModeWaiter, mode == WorkMode.Waiter, "settings-mode-waiter",
                () => SwitchAsync(WorkMode.Waiter)),
            Spacer(),
            Ux.Chip(WorkStrings.ModeMonitor, mode == WorkMode.Monitor, "settings-mode-monitor",
                () => SwitchAsync(WorkMode.Monitor)),
            Spacer(),
            Ux.Chip(Tsd.Strings.TsdShellStrings.ModeTitle, mode == WorkMode.Tsd, "settings-mode-tsd",
                () => SwitchAsync(WorkMode.Tsd))));
        // Both waiter and TSD modes show the waiter description; only monitor mode has its own
        // text.
        panel.Children.Add(Ux.Muted(mode == WorkMode.Monitor
            ? WorkStrings.ModeMonitorDesc
            : WorkStrings.ModeWaiterDesc));

        // Voice.
        panel.Children.Add(WorkVoiceSettings.Build(WorkVoice.For(session, null).Prefs));

        // My shift.
        if (mode == WorkMode.Waiter)
        {
            var myShift = Ux.Button(
                WorkStrings.MyShiftSettingsRow,
                "settings-my-shift",
                () => window.Push(new MyShiftView(session, () => window.Pop()), "my-shift"),
                kind: Ui.ButtonKind.Normal,
                fullWidth: true);
            myShift.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            myShift.Margin = new Thickness(0, 12, 0, 0);
            panel.Children.Add(myShift);
            panel.Children.Add(Ux.Caption(WorkStrings.MyShiftSettingsRowHint));
        }

        // Device.
        panel.Children.Add(Ux.Section(WorkStrings.DeviceSection));
        panel.Children.Add(Autostart());

        // Display preferences (theme, size, shared persisted language).
        var prefs = window.UiPreferences.Load();

        // The item order must match the ThemeChoice values, because the selected index and the
        // enum are cast into each other; the size list likewise follows UiDensity.
        var theme = Combo(new[] { UiStrings.ThemeSystem, UiStrings.ThemeLight, UiStrings.ThemeDark },
            (int)prefs.Theme);
        var size = Combo(new[] { UiStrings.SizeNormal, UiStrings.SizeLarger },
            (int)prefs.Density);

        var lang = new ComboBox
        {
            MinWidth = 260,
            Margin = new Thickness(0, 0, 0, 10),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
        };
        // A null Tag stands for following the system language.
        lang.Items.Add(new ComboBoxItem { Content = UiStrings.LanguageSystem, Tag = null });
        foreach (var l in GarvoraLanguages.All)
        {
            lang.Items.Add(new ComboBoxItem { Content = l.Name, Tag = l.Code });
        }
        var code = prefs.Language;
        // Index 0 is the "system" entry, so each language sits one past its position in
        // GarvoraLanguages.All. A stored code that is no longer listed gives FindIndex -1, which
        // lands on 0 and shows the system entry.
        lang.SelectedIndex = code is null
            ? 0
            : System.Array.FindIndex(GarvoraLanguages.All, l => l.Code == code) + 1;

        void Changed(object? _, SelectionChangedEventArgs __)
        {
            // SelectedIndex is -1 while nothing is selected; Math.Max turns that into 0, the first
            // theme or size, so the enum cast never sees a negative value. The system language
            // item has a null Tag, which is saved as no language.
            var chosen = new UiPreferences(
                (ThemeChoice)System.Math.Max(0, theme.SelectedIndex),
                (UiDensity)System.Math.Max(0, size.SelectedIndex),
                (lang.SelectedItem as ComboBoxItem)?.Tag as string);

            // A language change reloads the screen; a theme or size change re-themes in place.
            var languageChanged = chosen.Language != window.UiPreferences.Load().Language;

            window.UiPreferences.Save(chosen);
            // Applied right after saving, so the stored and the shown preferences match even if
            // the screen then reloads.
            GarvoraTheme.Apply(chosen);

            if (languageChanged)
            {
                // Not awaited: the reload runs on its own while this handler returns.
                _ = window.ShowCurrentAsync();
            }
        }

        panel.Children.Add(Ux.Section(UiStrings.ThemeTitle));
        panel.Children.Add(theme);
        panel.Children.Add(Ux.Section(UiStrings.SizeTitle));
        panel.Children.Add(size);
        panel.Children.Add(Ux.Section(UiStrings.LanguageTitle));
        panel.Children.Add(lang);
        panel.Children.Add(Ux.Caption(UiStrings.LanguageHint));

        // Handlers are attached only after the initial SelectedIndex values are set, so filling
        // the boxes neither saves nor re-themes anything.
        theme.SelectionChanged += Changed;
        size.SelectionChanged += Changed;
        lang.SelectionChanged += Changed;

        // The person.
        var me = session.Me;
        if (me is not null)
        {
            // The role is appended after a separator only when it has visible text; otherwise only
            // the name shows.
            panel.Children.Add(Ux.Muted(me.Name + (string.IsNullOrWhiteSpace(me.Role)
                ? ""
                : " · " + me.Role)));
        }

        var signOut = Ux.Button(
            WorkStrings.SignOut,
            onClick: () => _ = SignOutAsync(),
            kind: Ui.ButtonKind.Danger,
            fullWidth: true);
        signOut.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        signOut.Margin = new Thickness(0, 16, 0, 8);
        panel.Children.Add(signOut);

        panel.Children.Add(Ux.Caption(WorkWindow.AppTitle + " " + Program.Version));

        var root = new DockPanel();
        DockPanel.SetDock(bar, Dock.Top);
        root.Children.Add(bar);
        root.Children.Add(new ScrollViewer
        {
            Content = panel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        });
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = root;
    }

    private static FrameworkElement Spacer() => new Border { Width = 8 };

    /// <summary>
    /// "Open at login" toggle. It mirrors the real startup state, read when the toggle loads, and is
    /// disabled until that state is known and wherever it can't be changed.
    /// </summary>
    private static UIElement Autostart()
    {
        var caption = Ux.Caption(WorkStrings.DeviceAutostartHint);

        var cb = new CheckBox
        {
            Content = WorkStrings.DeviceAutostart,
            IsEnabled = false,
            Margin = new Thickness(0, 4, 0, 4),
            MinHeight = 40,
        }.TestId("settings-device-autostart");
        AutomationProperties.SetName(cb, WorkStrings.DeviceAutostart);

        void Apply(AutostartState st)
        {
            cb.IsChecked = st.Enabled;
            cb.IsEnabled = st.CanChange;
        }

        // The state is read each time the box loads, so it always reflects the current startup
        // setting rather than a cached one.
        cb.Loaded += async (_, _) => Apply(await WorkAutostart.GetAsync());
        cb.Click += async (_, _) =>
        {
            // Stops a second click from starting another change while this one is pending.
            cb.IsEnabled = false; // disabled while it runs; the result shows the real state
            Apply(await WorkAutostart.SetAsync(cb.IsChecked == true));
        };

        return Ux.Column(2, cb, caption);
    }

    private static ComboBox Combo(string[] items, int selected)
    {
        var c = new ComboBox
        {
            MinWidth = 260,
            Margin = new Thickness(0, 0, 0, 10),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
        };
        foreach (var item in items)
        {
            c.Items.Add(item);
        }
        // A stored value outside the list, for example 5 with three items, is clamped to the last
        // item instead of leaving the box unselected.
        c.SelectedIndex = System.Math.Clamp(selected, 0, items.Length - 1);
        return c;
    }

    private async Task SwitchAsync(WorkMode mode)
    {
        // Changing mode goes through WorkWindow.
        if (mode == _session.Mode)
        {
            return;
        }
        await _window.ChangeModeAsync(mode);
    }

    private async Task SignOutAsync()
    {
        // Sign-out is confirmed first.
        var ok = await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = WorkStrings.SignOut,
            PrimaryText = WorkStrings.SignOut,
            SecondaryText = WorkStrings.Cancel,
            IsDestructive = true,
        });

        // Declining or dismissing the dialog leaves the session signed in.
        if (ok)
        {
            await _window.SignOutAsync();
        }
    }
}
