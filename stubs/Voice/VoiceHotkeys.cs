// Stand-in for Garvora.Voice.Windows.Ui: the assistant's hotkeys on a window. Working WPF key
// handling over the plain voice session: the bound push-to-talk key is held to talk and Cancel
// drops the turn (both in voice mode); Repeat and Next go to the host's announcement queue.
using System.Windows;
using System.Windows.Input;

namespace Garvora.Voice.Windows.Ui;

public sealed class VoiceHotkeys : IDisposable
{
    private readonly Window _window;
    private readonly VoiceSession _session;
    private readonly Func<IReadOnlyDictionary<string, VoiceKeyAction>> _bindings;
    private readonly Func<bool> _voiceMode;
    private readonly Func<VoiceKeyAction, bool> _onHostKey;
    private Key? _held;

    public VoiceHotkeys(Window window, VoiceSession session, Func<IReadOnlyDictionary<string, VoiceKeyAction>> bindings,
        Func<bool> voiceMode, Func<VoiceKeyAction, bool> onHostKey)
    {
        _window = window;
        _session = session;
        _bindings = bindings;
        _voiceMode = voiceMode;
        _onHostKey = onHostKey;
        window.PreviewKeyDown += OnKeyDown;
        window.PreviewKeyUp += OnKeyUp;
        window.Deactivated += OnDeactivated;
    }

    /// <summary>
    /// Whether a key can be bound: not a bare modifier, not Escape (it cancels a capture), and a key
    /// that types text only with Ctrl, Alt or Win, so a binding never swallows typing.
    /// </summary>
    public static bool IsBindable(Key key, ModifierKeys modifiers)
    {
        if (key is Key.None or Key.Escape or Key.System or Key.ImeProcessed or Key.DeadCharProcessed
            or Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift or Key.LeftAlt or Key.RightAlt
            or Key.LWin or Key.RWin)
            return false;
        bool types = key is >= Key.A and <= Key.Z or >= Key.D0 and <= Key.D9 or >= Key.NumPad0 and <= Key.NumPad9
            or Key.Space or >= Key.Oem1 and <= Key.Oem102;
        return !types || (modifiers & (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Windows)) != 0;
    }

    /// <summary>The binding text of a combination, e.g. "Ctrl+Shift+F9".</summary>
    public static string Format(Key key, ModifierKeys modifiers) =>
        (modifiers.HasFlag(ModifierKeys.Control) ? "Ctrl+" : "") + (modifiers.HasFlag(ModifierKeys.Alt) ? "Alt+" : "")
        + (modifiers.HasFlag(ModifierKeys.Shift) ? "Shift+" : "") + (modifiers.HasFlag(ModifierKeys.Windows) ? "Win+" : "")
        + key;

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var modifiers = Keyboard.Modifiers;
        if (!IsBindable(key, modifiers) || !_bindings().TryGetValue(Format(key, modifiers), out var action)) return;
        e.Handled = action switch
        {
            VoiceKeyAction.PushToTalk when _voiceMode() => Talk(key),
            VoiceKeyAction.Cancel when _voiceMode() => Cancel(),
            VoiceKeyAction.Repeat => _onHostKey(VoiceKeyAction.HostRepeat),
            VoiceKeyAction.Next => _onHostKey(VoiceKeyAction.HostNext),
            _ => false,
        };
    }

    /// <summary>The held talk key ends the turn when released, whatever modifiers went first.</summary>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
        if (_held != (e.Key == Key.System ? e.SystemKey : e.Key)) return;
        e.Handled = true;
        StopTalking();
    }

    private void OnDeactivated(object? sender, EventArgs e) => StopTalking();

    private bool Talk(Key key)
    {
        // Auto-repeat of the held key keeps the turn going.
        _held = key;
        _session.StartListening();
        return true;
    }

    private bool Cancel()
    {
        _held = null;
        _session.CancelAsync();
        return true;
    }

    private void StopTalking()
    {
        if (_held is null) return;
        _held = null;
        _session.StopListening();
    }

    public void Dispose()
    {
        StopTalking();
        _window.PreviewKeyDown -= OnKeyDown;
        _window.PreviewKeyUp -= OnKeyUp;
        _window.Deactivated -= OnDeactivated;
    }
}
