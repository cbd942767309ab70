using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Platform;
using Garvora.UI.Localization;
using Garvora.Voice;
using Garvora.Voice.Windows;
using Garvora.Voice.Windows.Ui;
using WeldeFen.Screens;
using WeldeFen.Session;

namespace WeldeFen.Voice;

/// <summary>
/// Waiter voice assistant — one facade per signed-in waiter. Holds the shared voice session plus a
/// <b>kitchen-ready announcement queue</b> that is specific to the waiter.
///
/// <para>The announcement state machine lives in <see cref="WorkAnnouncements"/>; this class only
/// wires it: the host keys (repeat / next), the command handler, and the tap-through into the
/// shell's order card (via <see cref="WorkShell.OpenOrder"/>).</para>
/// </summary>
public sealed class WorkVoice
{
    /// <summary>
    /// One facade per session, held weakly so a signed-out session and its voice state can be
    /// collected without explicit teardown.
    /// </summary>
    private static readonly ConditionalWeakTable<WorkSession, WorkVoice> PerSession = new();

    private readonly WorkSession _session;
    private WorkShell? _shell;
    private VoiceHotkeys? _hotkeys;

    /// <summary>
    /// Shared across all waiters; no client-side timeout, so an in-flight request is bounded only
    /// by the cancellation token the voice session passes.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

    public VoiceSession Session { get; }
    public WorkVoicePrefs Prefs { get; }
    /// <summary>The kitchen-ready announcement queue — repeat / next, shown in the assistant sidebar.</summary>
    public WorkAnnouncements Announcements { get; }

    // Internal accessors so WorkVoiceHandler can drive actions without taking a second parameter.
    internal WorkSession Work => _session;
    internal OrdersMonitorController M => _session.Monitor;
    internal WorkShell? Shell => _shell;

    /// <summary>
    /// GetValue runs the factory at most once per session, so later callers get the same instance
    /// and a passed log is used only on first creation.
    /// </summary>
    public static WorkVoice For(WorkSession session, ICoreLog? log = null) =>
        PerSession.GetValue(session, s => new WorkVoice(s, LoadPrefs(), log ?? NullCoreLog.Instance));

    /// <summary>The waiter's voice prefs — their own file, NOT the shared <c>ui-preferences.json</c>.</summary>
    public static WorkVoicePrefs LoadPrefs() =>
        new(Path.Combine(WindowsAppPaths.For("Work").Root, "work-voice.json"));

    private WorkVoice(WorkSession session, WorkVoicePrefs prefs, ICoreLog log)
    {
        _session = session;
        Prefs = prefs;
        Session = WindowsVoice.Create(
            new WorkVoiceContext(), new WorkVoiceHandler(this),
            session.Auth.Sessions, Http, log, prefs.SpeakerEnabled);
        // Mirrors speaker toggles made in the session UI back into prefs; the inequality check
        // skips a write when nothing changed.
        Session.StateChanged += s =>
        {
            if (s.SpeakerEnabled != Prefs.SpeakerEnabled) Prefs.SpeakerEnabled = s.SpeakerEnabled;
        };
        Announcements = new WorkAnnouncements(this);
    }

    /// <summary>
    /// Wrap the shell body in the collapsible assistant sidebar and wire the hotkeys. Scoped to the
    /// shell's lifetime through Loaded/Unloaded rather than the window's key events: the window
    /// outlives the shell (sign-out swaps the body), so a handler left registered on a leaked
    /// window's PreviewKeyDown would keep arming the mic for a signed-out waiter.
    /// </summary>
    public UIElement Attach(WorkShell shell, UIElement body, Window window)
    {
        var view = new VoiceAssistantView(Session, body);
        view.Loaded += (_, _) =>
        {
            // Loaded can fire again for the same view, so the shell is re-set while the hotkeys
            // are created only once via ??=.
            _shell = shell;
            // Host keys the waiter can re-bind: repeat / next announcement.
            _hotkeys ??= new VoiceHotkeys(window, Session,
                () => Prefs.Bindings, () => Prefs.VoiceMode,
                OnHostKey);
        };
        view.Unloaded += (_, _) =>
        {
            // When sign-out swaps in a new shell, its Loaded may run before the old view's
            // Unloaded; without this check the old view would detach the new shell's hotkeys.
            if (!ReferenceEquals(_shell, shell)) return; // a newer shell already took over.
            _shell = null;
            _hotkeys?.Dispose();
            _hotkeys = null;
            // Not awaited: Unloaded is synchronous, so the cancel is fired and left to finish on
            // its own.
            Session.CancelAsync(); // stop any in-flight utterance
        };
        return view;
    }

    /// <summary>
    /// Returns true only for the two kitchen-announcement keys, telling the hotkey host the key was
    /// consumed; every other action is left to it.
    /// </summary>
    private bool OnHostKey(VoiceKeyAction a)
    {
        switch (a)
        {
            case VoiceKeyAction.RepeatKitchenAnnouncement:
                Announcements.RepeatLast();
                return true;
            case VoiceKeyAction.NextKitchenAnnouncement:
                Announcements.SpeakNext();
                return true;
            default:
                return false;
        }
    }

    /// <summary>Spoken label for a table: its hall name, else the table code's name, else the code, else the order number.</summary>
    internal string TableLabel(string? name, string? code, int number)
    {
        if (!string.IsNullOrWhiteSpace(name)) return name!;
        // Table codes match case-insensitively; a null code matches no entry.
        var table = _session.TableCodes.FirstOrDefault(t => string.Equals(t.Id, code, StringComparison.OrdinalIgnoreCase));
        // Example: no name, code "t4" with no matching table code, order 12 gives "t4"; no code
        // either gives "12", formatted invariantly.
        return table?.Name ?? code ?? number.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Run on the UI thread — ticket mutations and the detail panel are UI-side.</summary>
    internal void RunOnUi(Action a)
    {
        // With no Application (for example in tests) the action runs inline; off the UI thread it
        // is queued and the caller does not wait for it.
        if (Application.Current?.Dispatcher is { } d && !d.CheckAccess())
            d.BeginInvoke(a);
        else
            a();
    }
}
