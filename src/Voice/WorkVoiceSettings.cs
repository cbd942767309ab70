using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Auth.UI.Theming;
using Garvora.UI.Controls;
using Garvora.Voice;
using Garvora.Voice.Windows.Ui;
using WeldeFen.Strings;
using WeldeFen.Ui;

namespace WeldeFen.Voice;

/// <summary>
/// The work app's voice settings panel. Switches are plain CheckBoxes;
/// key capture hooks the hosting window and binds the next bindable key pressed —
/// every listed action gets its own "press a key" control, no nested dialog.
/// </summary>
public static class WorkVoiceSettings
{
    /// <summary>Builds the settings panel synced with <paramref name="prefs"/>.</summary>
    public static FrameworkElement Build(WorkVoicePrefs prefs)
    {
        var panel = new StackPanel();
        panel.Children.Add(Ux.Section(WorkStrings.VoiceSection));

        panel.Children.Add(Switch(WorkStrings.VoiceModeLabel, WorkStrings.VoiceModeHint,
            prefs.VoiceMode, "settings-voice-mode", on => prefs.VoiceMode = on));

        // The key list starts collapsed and is only rendered when first expanded, so bindings are
        // read fresh each time it opens.
        var keysPanel = new StackPanel { Margin = new Thickness(12, 0, 0, 8), Visibility = Visibility.Collapsed };
        var keysButton = Ux.IconButton("\uE765", WorkStrings.VoiceKeysLabel, "settings-voice-keys", () =>
        {
            // Toggles between shown and hidden; collapsing also drops any armed capture so a later
            // key press in the window is not bound to an action the user can no longer see.
            keysPanel.Visibility = keysPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            if (keysPanel.Visibility == Visibility.Visible)
                RenderKeys(keysPanel, prefs);
            else
                CancelCapture();
        });
        // The dock must be set before the label is added: the DockPanel fills its last child, so
        // the label takes the remaining width left of the button.
        DockPanel.SetDock(keysButton, Dock.Right);
        var keysRow = new DockPanel { Margin = new Thickness(0, 4, 0, 4) };
        keysRow.Children.Add(keysButton);
        keysRow.Children.Add(Labelled(WorkStrings.VoiceKeysLabel, WorkStrings.VoiceKeysHint));
        panel.Children.Add(keysRow);
        panel.Children.Add(keysPanel);
        // Leaving or closing the panel drops an armed capture too, and the rows show their plain
        // binding text again.
        keysPanel.Unloaded += (_, _) => { CancelCapture(); RenderKeys(keysPanel, prefs); };

        panel.Children.Add(Switch(WorkStrings.VoiceDndLabel, WorkStrings.VoiceDndHint,
            prefs.Dnd, "settings-voice-dnd", on => prefs.Dnd = on));

        panel.Children.Add(Ux.Text(WorkStrings.VoiceVolumeLabel));
        var slider = new Slider
        {
            Minimum = 0,
            Maximum = 1,
            Value = prefs.Volume,
            MinWidth = 260,
            MaxWidth = 420,
            HorizontalAlignment = HorizontalAlignment.Left,
            IsMoveToPointEnabled = true,
            Margin = new Thickness(0, 4, 0, 10),
        }.TestId("settings-voice-volume");
        AutomationProperties.SetName(slider, WorkStrings.VoiceVolumeLabel);
        // Local to this panel, shared only by the three slider handlers below.
        bool dragging = false;
        // Apply once on release: while the thumb is dragged the value is not
        // written; clicks and keyboard changes still write immediately.
        slider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler((_, _) => dragging = true));
        // The drag result is written here even when the value changed during the drag, since those
        // changes were skipped by the ValueChanged handler.
        slider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler((_, _) => { dragging = false; prefs.Volume = (float)slider.Value; }));
        slider.ValueChanged += (_, _) => { if (!dragging) prefs.Volume = (float)slider.Value; };
        panel.Children.Add(slider);

        return panel;
    }

    /// <summary>
    /// Display order of the key rows. Labels are functions so the text is read at render time, not
    /// fixed when the type loads.
    /// </summary>
    static readonly (VoiceKeyAction Action, Func<string> Label)[] Actions =
    [
        (VoiceKeyAction.PushToTalk, () => WorkStrings.KeyPushToTalk),
        (VoiceKeyAction.Confirm, () => WorkStrings.Confirm),
        (VoiceKeyAction.Cancel, () => WorkStrings.Cancel),
        (VoiceKeyAction.Repeat, () => WorkStrings.KeyRepeat),
        (VoiceKeyAction.Next, () => WorkStrings.KeyNextAnnouncement),
    ];

    static FrameworkElement Labelled(string title, string hint)
    {
        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(Ux.Text(title));
        stack.Children.Add(Ux.Caption(hint));
        return stack;
    }

    // Switches are CheckBoxes. Each click applies the desired state (the box's
    // own checked value), so repeated clicks always land on what is shown.
    static FrameworkElement Switch(string title, string hint, bool value, string testId, Action<bool> onChange)
    {
        var cb = new CheckBox { IsChecked = value, Content = Labelled(title, hint),
            Margin = new Thickness(0, 4, 0, 8), MinHeight = 40 }.TestId(testId);
        AutomationProperties.SetName(cb, title);
        // Reads the box's state after WPF has flipped it, so the preference always matches what
        // the box shows.
        cb.Click += (_, _) => onChange(cb.IsChecked == true);
        return cb;
    }

    /// <summary>
    /// Only one capture can be armed across all panels; arming a new one removes the previous hook
    /// first.
    /// </summary>
    static Window? _captureWindow;
    static KeyEventHandler? _captureHandler;

    /// <summary>
    /// Arms a capture: the next bindable key pressed in the hosting window is
    /// reported and the hook removed. Escape cancels (reports null); pure
    /// modifiers and ignored keys keep waiting.
    /// </summary>
    static bool CaptureKey(FrameworkElement anchor, Action<string?> onKey)
    {
        // Any earlier hook is removed first so two handlers never compete for the same key press.
        CancelCapture();
        var window = Window.GetWindow(anchor);
        // Without a hosting window there is nothing to hook; the caller then stays out of capture
        // mode.
        if (window is null) return false;
        // Declared before assignment so the lambda can refer to its own delegate when it is
        // removed.
        KeyEventHandler? handler = null;
        handler = (_, e) =>
        {
            // With Alt held WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Escape)
            {
                // Handled stops Escape from reaching the window's own handlers, such as closing a
                // dialog.
                e.Handled = true;
                CancelCapture();
                onKey(null);
                return;
            }
            var bindable = VoiceHotkeys.IsBindable(key, Keyboard.Modifiers);
            var combo = bindable ? VoiceHotkeys.Format(key, Keyboard.Modifiers) : null;
            if (combo is null) return; // modifier or ignored key — keep waiting
            // Marked handled so the bound key does not also trigger its action or another control.
            e.Handled = true;
            CancelCapture();
            onKey(combo);
        };
        window.PreviewKeyDown += handler;
        _captureWindow = window;
        _captureHandler = handler;
        return true;
    }

    static void CancelCapture()
    {
        // Both fields are set and cleared together; the check guards the first call when nothing
        // is armed.
        if (_captureWindow is not null && _captureHandler is not null)
            _captureWindow.PreviewKeyDown -= _captureHandler;
        _captureWindow = null;
        _captureHandler = null;
    }

    /// <summary>
    /// Renders the key bindings into <paramref name="panel"/>: a row per action
    /// showing the current binding with a recapture + unbind control. The row of
    /// the action being captured shows "press a key…" until the key arrives.
    /// </summary>
    static void RenderKeys(StackPanel panel, WorkVoicePrefs prefs, VoiceKeyAction? capturing = null)
    {
        // Rebuilt from scratch every time, so rows always reflect the current prefs.Bindings.
        panel.Children.Clear();
        panel.Children.Add(Ux.Caption(WorkStrings.VoiceKeyBindingsTitle));
        var bindings = prefs.Bindings;
        foreach (var (action, label) in Actions)
        {
            var combo = Garvora.Voice.VoiceKeyBindings.KeyFor(bindings, action);
            bool isCapturing = capturing == action;
            var capture = new Button
            {
                Content = isCapturing ? WorkStrings.KeyPressPrompt : combo ?? WorkStrings.KeyTapToBind,
                MinHeight = 40, MinWidth = 160, Padding = new Thickness(12, 4, 12, 4),
            };
            AutomationProperties.SetName(capture, $"{label()}: {combo ?? WorkStrings.KeyUnassigned}");
            capture.Click += (_, _) =>
            {
                // If no window can be hooked, the row is not switched to the "press a key" prompt.
                if (!CaptureKey(panel, key =>
                {
                    if (key is not null)
                        prefs.Bindings = Garvora.Voice.VoiceKeyBindings.Bind(prefs.Bindings, key, action);
                    // Re-rendered on both a new key and Escape, so the prompt always returns to
                    // the plain binding text.
                    RenderKeys(panel, prefs);
                })) return;
                RenderKeys(panel, prefs, capturing: action);
            };
            var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            // The clear button appears only for bound actions, since there is nothing to unbind
            // otherwise.
            if (combo is not null)
            {
                var clear = Ux.IconButton("\uE711", WorkStrings.Cancel, null, () =>
                {
                    prefs.Bindings = Garvora.Voice.VoiceKeyBindings.Clear(prefs.Bindings, action);
                    RenderKeys(panel, prefs);
                });
                DockPanel.SetDock(clear, Dock.Right);
                row.Children.Add(clear);
            }
            // Docked right after the clear button, so clear sits at the far edge and the label
            // fills the rest.
            DockPanel.SetDock(capture, Dock.Right);
            row.Children.Add(capture);
            var text = Ux.Text(label());
            text.VerticalAlignment = VerticalAlignment.Center;
            row.Children.Add(text);
            panel.Children.Add(row);
        }
    }
}
