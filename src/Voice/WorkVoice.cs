namespace WeldeFen.Voice;

using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Platform;
using Garvora.UI.Controls;
using Garvora.Voice;
using Garvora.Voice.Windows;
using Garvora.Voice.Windows.Ui;
using WeldeFen.Screens;
using WeldeFen.Session;
using WeldeFen.Strings;
using System.Globalization;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

/// <summary>The wiring of the push-to-talk voice assistant: one per work session — it is built on the desktop voice backend with the
/// work context and action handler, and its assistant button is attached to the shell that shows it, together with the hotkeys.</summary>
public sealed class WorkVoice
{
    /// <summary>
    /// An entry lives only as long as its session is referenced elsewhere. Nothing removes it
    /// explicitly.
    /// </summary>
    private static readonly ConditionalWeakTable<WorkSession, WorkVoice> PerSession = new();
    /// <summary>
    /// Shared by every voice. The client's own timeout is turned off.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = Timeout.InfiniteTimeSpan };

    private readonly WorkSession _session;
    private WorkShell? _shell;
    private VoiceHotkeys? _hotkeys;

    /// <summary>One voice per session: `For()` hands the same object to whoever passes the same session.</summary>
    public static WorkVoice For(WorkSession session, ICoreLog? log = null) =>
        PerSession.GetValue(session, s => new WorkVoice(s, LoadPrefs(), log ?? s.Log));

    public static WorkVoicePrefs LoadPrefs() => new(Path.Combine(WindowsAppPaths.For("Work").Root, WorkVoicePrefs.FileName));

    private WorkVoice(WorkSession session, WorkVoicePrefs prefs, ICoreLog log)
    {
        _session = session;
        Prefs = prefs;
        Session = WindowsVoice.Create(new WorkVoiceContext(this), new WorkVoiceHandler(this),
            session.Auth.Sessions, Http, log, prefs.SpeakerEnabled);
        // Prefs are written only when the speaker setting actually changed.
        Session.StateChanged += s =>
        {
            if (s.SpeakerEnabled != prefs.SpeakerEnabled)
            {
                prefs.SpeakerEnabled = s.SpeakerEnabled;
            }
        };
        Announcements = new WorkAnnouncements(this);
    }

    public VoiceSession Session { get; }
    public WorkVoicePrefs Prefs { get; }
    public WorkAnnouncements Announcements { get; }
    internal WorkSession Work => _session;
    internal WorkShell? Shell => _shell;
    internal OrdersMonitorController Monitor => _session.Monitor;

    /// <summary>The assistant button around the shell's body; it comes alive when the view is loaded, and the hotkeys with it.</summary>
    public UIElement Attach(WorkShell shell, UIElement body, Window window)
    {
        var view = new VoiceAssistantView(Session, body);
        view.Loaded += (_, _) =>
        {
            _shell = shell;
            // `??=` keeps one set of hotkeys when the view is loaded again.
            _hotkeys ??= new VoiceHotkeys(window, Session, () => Prefs.Bindings, () => Prefs.VoiceMode, OnHostKey);
        };
        view.Unloaded += (_, _) =>
        {
            // Only the shell currently attached winds down, so a newer shell's own Attach isn't broken.
            if (!ReferenceEquals(_shell, shell))
            {
                return;
            }

            _shell = null;
            _hotkeys?.Dispose();
            _hotkeys = null;
            // Any voice interaction in progress is cancelled when its shell's view leaves.
            Session.CancelAsync();
        };
        return view;
    }

    /// <summary>The host's keys: repeat/next of the announcement queue.</summary>
    private bool OnHostKey(VoiceKeyAction a)
    {
        switch (a)
        {
            case VoiceKeyAction.HostRepeat:
                Announcements.RepeatLast();
                return true;
            case VoiceKeyAction.HostNext:
                Announcements.SpeakNext();
                return true;
            default:
                // False leaves the key unhandled for others.
                return false;
        }
    }

    /// <summary>The spoken form of a table: its name, or the name of its scheme code, or the code, or the number.</summary>
    internal string TableLabel(string? name, string? code, int number)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            return name;
        }

        // Codes match case-insensitively. For example, a blank name, code "t5" with no matching
        // entry and number 7 gives "t5". A blank name and no code gives "7".
        return _session.TableCodes.FirstOrDefault(t => string.Equals(t.Id, code, StringComparison.OrdinalIgnoreCase))?.Name
            ?? code
            ?? number.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Runs the action on the UI dispatcher: inline when already there (or when there is none), otherwise posted asynchronously.</summary>
    internal void RunOnUi(Action a)
    {
        Dispatcher? d = Application.Current?.Dispatcher;
        // Without an application dispatcher, for example outside the WPF app, the action runs
        // inline.
        if (d is null || d.CheckAccess())
        {
            a();
            return;
        }

        d.BeginInvoke(a, DispatcherPriority.Normal);
    }
}
