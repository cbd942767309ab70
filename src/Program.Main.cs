/*
 * Runs one instance per user. A named mutex decides whether this launch is first. A later launch
 * writes its arguments, one per line, into a named pipe and exits with 0. The first launch builds
 * logging, telemetry, auth, UI preferences and the theme, then opens WorkWindow. It listens on the
 * same pipe name and passes later launches' arguments to the window on the UI thread. Its exit
 * code is Application.Run's result.
 */
using System.IO.Pipes;
using System.Windows;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Core.Telemetry;
using Garvora.UI.Preferences;
using Garvora.UI.Theme;

namespace WeldeFen;

/// <summary>
/// The start: options, the app's parts over the local point, the theme, then the one window. A
/// second launch hands its arguments to the running one and exits.
/// </summary>
public static partial class Program
{
    /// <summary>
    /// One name per Windows user, used both for the session-local mutex and for the pipe.
    /// </summary>
    private static readonly string Instance = "WeldeFen.Work." + Environment.UserName;

    [STAThread]
    public static int Main(string[] args)
    {
        // The mutex is held until Main returns; first is true only for the launch that created it.
        using var single = new Mutex(true, @"Local\" + Instance, out bool first);
        if (!first)
        {
            HandOn(args);
            return 0;
        }

        var options = WorkOptions.Parse(args);
        var layout = AppDataLayout.ForApp("Work");
        var log = new FileCoreLog(Path.Combine(layout.Root, "logs", "work.log"));
        var telemetry = new ErrorTelemetry(log);
        var auth = new AuthServices(layout, log);
        var uiPrefs = new UiPreferencesStore(Path.Combine(layout.Root, "ui-prefs.json"));

        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        app.DispatcherUnhandledException += (_, e) =>
        {
            telemetry.Capture(e.Exception, "work.ui", fatal: false);
            // Marked handled after reporting, so the app keeps running after a UI exception.
            e.Handled = true;
        };
        GarvoraTheme.Install(app);
        GarvoraTheme.Apply(uiPrefs.Load());

        // PendingCallback is the first argument in the sign-in callback scheme, for when the
        // callback itself started the first instance.
        var window = new WorkWindow(auth, layout, uiPrefs, telemetry, log, options)
        {
            LaunchArgs = args,
            PendingCallback = args.FirstOrDefault(a => a.StartsWith(Social.Scheme + "://", StringComparison.OrdinalIgnoreCase)),
        };
        // BeginInvoke moves each hand-over onto the UI thread; the listener task is not awaited.
        _ = ListenAsync(later => app.Dispatcher.BeginInvoke(() => window.OnActivated(later)), log);
        return app.Run(window);
    }

    /// <summary>Sends this launch's arguments to the running instance.</summary>
    private static void HandOn(string[] args)
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", Instance, PipeDirection.Out);
            // Waits up to three seconds for the running instance's pipe.
            pipe.Connect(3000);
            using var writer = new StreamWriter(pipe);
            // One argument per line, so an argument containing a newline arrives as two.
            foreach (var a in args) writer.WriteLine(a);
        }
        catch (Exception e) when (e is IOException or TimeoutException)
        {
            // The running instance is closing: this launch has nothing to hand on to.
        }
    }

    /// <summary>Takes the arguments of later launches, one connection each.</summary>
    private static async Task ListenAsync(Action<string[]> activated, ICoreLog log)
    {
        while (true)
        {
            try
            {
                // A single-instance server is made anew on each pass, so later launches connect
                // one at a time.
                await using var pipe = new NamedPipeServerStream(Instance, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync().ConfigureAwait(false);
                using var reader = new StreamReader(pipe);
                var args = new List<string>();
                while (await reader.ReadLineAsync().ConfigureAwait(false) is { } line) args.Add(line);
                activated([.. args]);
            }
            catch (IOException e)
            {
                // An IOException is logged and the loop goes on; other exceptions end the listener
                // task.
                log.Warn("activation", "a second launch's arguments were lost", e);
            }
        }
    }
}
