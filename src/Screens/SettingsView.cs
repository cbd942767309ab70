/*
 * Builds the settings screen as a scrollable column under a header row with a back button. The
 * column holds mode chips, voice settings, waiter-only shift and sound rows, a mail row, a
 * point-network entry with a live status hint, an autostart checkbox, appearance pickers and
 * sign-out. Most choices take effect at once: mode chips ask the window to change mode, and the
 * appearance pickers save and apply preferences on every selection change. A language change also
 * makes the window rebuild its current screen. Sub-screens are opened with the window's Push and
 * closed through Pop callbacks.
 */
using Garvora.Auth.UI;
using Garvora.Mail.UI;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using Garvora.UI.Preferences;
using Garvora.UI.Strings;
using Garvora.UI.Theme;
using WeldeFen.Lan;
using WeldeFen.Session;
using WeldeFen.Strings;
using WeldeFen.Ui;
using WeldeFen.Voice;
using Controls = System.Windows.Controls;
using System.Windows;
using System.Windows.Automation;

namespace WeldeFen.Screens;

/// <summary>
/// Settings: mode, appearance, device, language, mail, sign out.
/// Every word from the context's language bundle.
/// </summary>
public sealed class SettingsView : Controls.UserControl
{
    /// <summary>
    /// Kept for SwitchAsync and SignOutAsync, which run outside the constructor.
    /// </summary>
    private readonly WorkWindow _window;
    private readonly WorkSession _session;

    public SettingsView(WorkWindow window, WorkSession session, Action back)
    {
        _window = window;
        _session = session;

        var head = Ux.Row(Ux.IconButton("\uE72B", WorkStrings.Cancel, null, back), Ux.Title(WorkStrings.Settings));
        head.Margin = new Thickness(8, 8, 8, 8);

        var body = new Controls.StackPanel { Margin = new Thickness(20, 8, 20, 20), MaxWidth = 640, HorizontalAlignment = HorizontalAlignment.Left };

        // Läge.
        body.Children.Add(Ux.Section(WorkStrings.ModePickerTitle));
        // Read once; the chips, the description and the waiter-only rows reflect the mode at
        // construction, and nothing here reads it again.
        var current = session.Mode;
        body.Children.Add(Ux.Row(
            Ux.Chip(WorkStrings.ModeWaiter, current == WorkMode.Waiter, "settings-mode-waiter", () => SwitchAsync(WorkMode.Waiter)),
            Spacer(),
            Ux.Chip(WorkStrings.ModeMonitor, current == WorkMode.Monitor, "settings-mode-monitor", () => SwitchAsync(WorkMode.Monitor)),
            Spacer(),
            Ux.Chip(Garvora.Tsd.Strings.TsdShellStrings.ModeTitle, current == WorkMode.Tsd, "settings-mode-tsd", () => SwitchAsync(WorkMode.Tsd))));
        // Every mode other than Monitor, Tsd included, shows the waiter description.
        body.Children.Add(Ux.Muted(current == WorkMode.Monitor ? WorkStrings.ModeMonitorDesc : WorkStrings.ModeWaiterDesc));

        // Röstbeskrivningar per språk.
        body.Children.Add(WorkVoiceSettings.Build(WorkVoice.For(session).Prefs));

        if (current == WorkMode.Waiter)
        {
            // MyShiftView gets a callback that pops it, so it can return here without knowing the
            // window.
            var myShift = Ux.Button(WorkStrings.MyShiftSettingsRow, "settings-my-shift", () => window.Push(new MyShiftView(session, () => window.Pop()), "my-shift"), ButtonKind.Normal, full: true);
            myShift.HorizontalAlignment = HorizontalAlignment.Left;
            myShift.Margin = new Thickness(0, 12, 0, 0);
            body.Children.Add(myShift);
            body.Children.Add(Ux.Caption(WorkStrings.MyShiftSettingsRowHint));

            // The ContentControl stays out of the tab order, so focus goes straight to the
            // setting's own controls.
            Controls.ContentControl sound = new() { Margin = new Thickness(0, 12, 0, 0) };
            sound.IsTabStop = false;
            sound.Focusable = false;
            // SoundRefresh passes itself to SoundSetting, so the setting can ask to be redrawn;
            // each call replaces the host's whole content.
            void SoundRefresh() { sound.Content = IncomingViews.SoundSetting(session, SoundRefresh); }
            SoundRefresh();
            body.Children.Add(sound);
        }

        // E-post.
        var mail = WorkMail.Row(window, session);
        // Only a FrameworkElement has a Margin; any other element is added without spacing.
        if (mail is FrameworkElement mailElement)
        {
            mailElement.Margin = new Thickness(0, 12, 0, 0);
        }

        body.Children.Add(mail);

        // Punktnät — på språk.
        var pnStrings = PointNetworkStrings.ForLocale(GarvoraLanguage.Current);
        var pnStatus = session.Lan.Status;
        var pnBtn = Ux.Button(pnStrings.Title, "settings-point-network", () => window.Push(new PointNetworkView(session, () => window.Pop()), "point-network"), ButtonKind.Normal, full: true);
        pnBtn.HorizontalAlignment = HorizontalAlignment.Left;
        pnBtn.Margin = new Thickness(0, 12, 0, 0);
        // This text uses the status at construction; RefreshHintAtEvent keeps it current
        // afterwards.
        var pnHint = Ux.Caption(pnStrings.SettingsHint(pnStatus.Reason, pnStatus.Peers.Count));
        body.Children.Add(pnBtn);
        body.Children.Add(pnHint);

        // Aktör och mål ska inte leva längre än den här skärmen.
        void RefreshHintAtEvent()
        {
            // The update is queued on the view's dispatcher, so the hint is set on the UI thread
            // whichever thread raises StatusChanged. Status and locale are read again when it
            // runs.
            Dispatcher.BeginInvoke(() =>
            {
                var st = session.Lan.Status;
                pnHint.Text = PointNetworkStrings.ForLocale(GarvoraLanguage.Current).SettingsHint(st.Reason, st.Peers.Count);
            });
        }
        // Adding the handler on Loaded and removing it on Unloaded limits the subscription to the
        // time the view is shown, so the session's event does not keep a closed screen referenced.
        Loaded += (_, _) => session.Lan.StatusChanged += RefreshHintAtEvent;
        Unloaded += (_, _) => session.Lan.StatusChanged -= RefreshHintAtEvent;

        // Enhet.
        body.Children.Add(Ux.Section(WorkStrings.DeviceSection));
        body.Children.Add(Autostart());

        // Utseende — val sparas direkt, inget sparaknapp.
        var prefs = window.UiPreferences.Load();
        // The enum values are used as item indices, so the order of each string array must match
        // its enum. Combo clamps stored values that are out of range.
        var theme = Combo([UiStrings.ThemeSystem, UiStrings.ThemeLight, UiStrings.ThemeDark], (int)prefs.Theme);
        var size = Combo([UiStrings.SizeNormal, UiStrings.SizeLarger], (int)prefs.Density);
        var lang = new Controls.ComboBox { MinWidth = 260, Margin = new Thickness(0, 0, 0, 10), HorizontalAlignment = HorizontalAlignment.Left };
        lang.Items.Add(new Controls.ComboBoxItem { Content = UiStrings.LanguageSystem, Tag = null });
        foreach (var l in GarvoraLanguages.All)
        {
            lang.Items.Add(new Controls.ComboBoxItem { Content = l.Name, Tag = l.Code });
        }
        var code = prefs.Language;
        // Index 0 is the system entry, so languages are shifted by one. A stored code missing from
        // the list gives FindIndex -1, plus one gives 0, and the picker falls back to system.
        lang.SelectedIndex = code is null ? 0 : Array.FindIndex(GarvoraLanguages.All, l => l.Code == code) + 1;

        body.Children.Add(Ux.Section(UiStrings.ThemeTitle));
        body.Children.Add(theme);
        body.Children.Add(Ux.Section(UiStrings.SizeTitle));
        body.Children.Add(size);
        body.Children.Add(Ux.Section(UiStrings.LanguageTitle));
        body.Children.Add(lang);
        body.Children.Add(Ux.Caption(UiStrings.LanguageHint));

        void Apply()
        {
            // Math.Max turns a SelectedIndex of -1 (no selection) into the first choice. The
            // system item's null Tag yields a null language.
            var choice = new UiPreferences(
                (ThemeChoice)Math.Max(0, theme.SelectedIndex),
                (UiDensity)Math.Max(0, size.SelectedIndex),
                (lang.SelectedItem as Controls.ComboBoxItem)?.Tag as string);
            // Compared with the stored preferences before Save overwrites them; after Save the two
            // would always match.
            var languageChanged = choice.Language != window.UiPreferences.Load().Language;

            window.UiPreferences.Save(choice);
            GarvoraTheme.Apply(choice);

            // Språkbytet vänder på hela shellen, inte bara en etikett: Work är route-baserat,
            // så dess fönster och skal byggs på nytt utan att skärmen tappas.
            if (languageChanged)
            {
                // The rebuild is started without being awaited, so Apply returns to the selection
                // handler at once.
                window.ShowCurrentAsync();
            }
        }
        // Handlers are attached only after the initial SelectedIndex values are set, so building
        // the screen does not save or apply anything.
        theme.SelectionChanged += (_, _) => Apply();
        size.SelectionChanged += (_, _) => Apply();
        lang.SelectionChanged += (_, _) => Apply();

        // Konto.
        var me = session.Me;
        if (me is not null)
        {
            // The separator and role are appended only when the role is not blank.
            body.Children.Add(Ux.Muted(me.Name + (string.IsNullOrWhiteSpace(me.Role) ? "" : " · " + me.Role)));
        }
        var sign = Ux.Button(WorkStrings.SignOut, null, () => SignOutAsync(), ButtonKind.Danger, full: true);
        sign.HorizontalAlignment = HorizontalAlignment.Left;
        sign.Margin = new Thickness(0, 16, 0, 8);
        body.Children.Add(sign);
        body.Children.Add(Ux.Caption(WorkWindow.AppTitle + " " + WeldeFen.Program.Version));

        var root = new Controls.DockPanel();
        // The header is docked at the top, and the ScrollViewer, as the last child, fills the
        // rest.
        Controls.DockPanel.SetDock(head, Controls.Dock.Top);
        root.Children.Add(head);
        root.Children.Add(new Controls.ScrollViewer { Content = body, VerticalScrollBarVisibility = Controls.ScrollBarVisibility.Auto });
        // A resource reference rather than a fixed brush, so the background follows the theme
        // resources when they change.
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = root;
    }

    private static FrameworkElement Spacer() => new Controls.Border { Width = 8 };

    /// <summary>Starta med Windows På-valet; en otillåten policy visas som ej ändringsbar, inte som rå text.</summary>
    private static UIElement Autostart()
    {
        // The box starts disabled and stays so until the real state arrives on Loaded.
        var cb = new Controls.CheckBox { Content = WorkStrings.DeviceAutostart, IsEnabled = false, Margin = new Thickness(0, 4, 0, 4), MinHeight = 40 }.TestId("settings-device-autostart");
        AutomationProperties.SetName(cb, WorkStrings.DeviceAutostart);

        void Set(AutostartState st)
        {
            cb.IsChecked = st.Enabled;
            cb.IsEnabled = st.CanChange;
        }
        // Loaded can fire each time the control is shown, and the state is fetched again each
        // time.
        cb.Loaded += async (_, _) => Set(await WorkAutostart.GetAsync());
        cb.Click += async (_, _) =>
        {
            // Disabled during the call to block repeated clicks. The returned state, not the
            // clicked value, decides the final check mark and whether the box is enabled again.
            cb.IsEnabled = false;
            Set(await WorkAutostart.SetAsync(cb.IsChecked == true));
        };

        return Ux.Column(2,
            cb,
            Ux.Caption(WorkStrings.DeviceAutostartHint));
    }

    private static Controls.ComboBox Combo(string[] items, int selected)
    {
        var box = new Controls.ComboBox { MinWidth = 260, Margin = new Thickness(0, 0, 0, 10), HorizontalAlignment = HorizontalAlignment.Left };
        foreach (var item in items)
        {
            box.Items.Add(item);
        }

        // Clamping keeps the index in range: 5 with two items gives 1, and -1 gives 0.
        box.SelectedIndex = Math.Clamp(selected, 0, items.Length - 1);
        return box;
    }

    private async Task SwitchAsync(WorkMode mode)
    {
        // Tapping the chip of the active mode does nothing.
        if (mode == _session.Mode)
        {
            return;
        }
        await _window.ChangeModeAsync(mode);
    }

    private async Task SignOutAsync()
    {
        // Sign-out runs only when the dialog returns true, which the code treats as confirmation;
        // cancelling leaves the session as it is.
        if (await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = WorkStrings.SignOut,
            PrimaryText = WorkStrings.SignOut,
            SecondaryText = WorkStrings.Cancel,
            IsDestructive = true
        }))
        {
            await _window.SignOutAsync();
        }
    }
}
