// Stand-in for Garvora.Voice.Windows: the desktop voice assistant (microphone, speech recognition,
// the assistant server, speech synthesis) and its on-screen button. Plain stand-in: the microphone
// and the speaker are devices and recognition is the assistant's cloud, a server that can't be
// had. The session keeps its state and settings (speaker on or off, announcement volume), takes
// push-to-talk and hears nothing, so no command ever arrives and the action handler is never
// called; what it would say is written to the log.
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Garvora.Auth.Session;
using Garvora.Core.Support;

namespace Garvora.Voice.Windows;

public static class WindowsVoice
{
    public static VoiceSession Create(IVoiceContextProvider context, IVoiceActionHandler handler, SessionManager sessions,
        HttpClient http, ICoreLog log, bool speakerEnabled) => new(context, log, speakerEnabled);
}

/// <param name="HeardNothing">A push-to-talk turn ended without an utterance.</param>
public sealed record VoiceState(bool SpeakerEnabled, bool Listening, bool HeardNothing);

public sealed class VoiceSession
{
    private readonly IVoiceContextProvider _context;
    private readonly ICoreLog _log;
    private float _volume = 1f;
    private string? _last;

    internal VoiceSession(IVoiceContextProvider context, ICoreLog log, bool speakerEnabled)
    {
        _context = context;
        _log = log;
        State = new(speakerEnabled, false, false);
    }

    internal VoiceState State { get; private set; }

    public event Action<VoiceState>? StateChanged;

    internal void SetSpeakerEnabled(bool on) => Set(State with { SpeakerEnabled = on });

    public void SetAnnouncementVolume(float volume) => _volume = Math.Clamp(volume, 0f, 1f);

    public Task AnnounceAsync(string text)
    {
        _last = text;
        Speak(text);
        return Task.CompletedTask;
    }

    /// <summary>Says the last announcement again.</summary>
    public Task RepeatLastAsync()
    {
        if (_last is { } text) Speak(text);
        return Task.CompletedTask;
    }

    internal void StartListening()
    {
        if (!State.Listening) Set(State with { Listening = true, HeardNothing = false });
    }

    /// <summary>Ends a push-to-talk turn: with no recognizer, nothing was heard.</summary>
    internal void StopListening()
    {
        if (!State.Listening) return;
        _log.Info("voice", $"push-to-talk on {_context.CurrentPage()} ({_context.Locale()}): nothing heard (no recognizer here)");
        Set(State with { Listening = false, HeardNothing = true });
    }

    /// <summary>Drops the turn in progress, if any.</summary>
    public Task CancelAsync()
    {
        if (State.Listening || State.HeardNothing) Set(State with { Listening = false, HeardNothing = false });
        return Task.CompletedTask;
    }

    private void Speak(string text)
    {
        if (State.SpeakerEnabled) _log.Info("voice", $"says at volume {_volume:0.##}: {text}");
    }

    private void Set(VoiceState state)
    {
        if (state == State) return;
        State = state;
        StateChanged?.Invoke(state);
    }
}

/// <summary>The body with the assistant's corner: a hold-to-talk button, the speaker switch and the turn's status.</summary>
public sealed class VoiceAssistantView : UserControl
{
    public VoiceAssistantView(VoiceSession session, UIElement body)
    {
        var glyphs = new FontFamily("Segoe MDL2 Assets");
        var talk = new Button { Content = "\uE720", FontFamily = glyphs, ToolTip = VoiceStrings.Table.Get("HoldToTalk"), Padding = new Thickness(12) };
        talk.PreviewMouseLeftButtonDown += (_, _) => session.StartListening();
        talk.PreviewMouseLeftButtonUp += (_, _) => session.StopListening();
        var speaker = new ToggleButton { Content = "\uE767", FontFamily = glyphs, ToolTip = VoiceStrings.Table.Get("Speaker"), Padding = new Thickness(12), Margin = new Thickness(0, 0, 8, 0) };
        speaker.Click += (_, _) => session.SetSpeakerEnabled(speaker.IsChecked == true);
        var status = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        void Show(VoiceState s)
        {
            speaker.IsChecked = s.SpeakerEnabled;
            status.Text = s.Listening ? VoiceStrings.Table.Get("Listening") : s.HeardNothing ? VoiceStrings.Table.Get("NothingHeard") : "";
        }
        void OnState(VoiceState s) => Dispatcher.BeginInvoke(() => Show(s));
        Loaded += (_, _) => { session.StateChanged += OnState; Show(session.State); };
        Unloaded += (_, _) => session.StateChanged -= OnState;

        // Bottom left: the shells keep their own buttons (new order, pay) at the bottom right.
        var corner = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(16) };
        corner.Children.Add(status);
        corner.Children.Add(speaker);
        corner.Children.Add(talk);
        var grid = new Grid();
        grid.Children.Add(body);
        grid.Children.Add(corner);
        Content = grid;
    }
}
