namespace WeldeFen;

/// <summary>
/// The command-line options: <c>--minimized</c> (what autostart writes), <c>--mode waiter|monitor|tsd</c>
/// and <c>--sign-out</c>. Any other argument is an activation (a notification click or a sign-in
/// callback) and is left to the window.
/// </summary>
public sealed record WorkOptions(WorkMode? ModeOverride, bool StartMinimized, bool SignOutFirst)
{
    public static WorkOptions Parse(IReadOnlyList<string> args)
    {
        WorkMode? mode = null;
        bool minimized = false, signOut = false;
        for (int i = 0; i < args.Count; i++)
        {
            var a = args[i];
            if (a == "--minimized") minimized = true;
            else if (a == "--sign-out") signOut = true;
            else if (a == "--mode" || a.StartsWith("--mode=", StringComparison.Ordinal))
            {
                var value = a.StartsWith("--mode=", StringComparison.Ordinal) ? a[7..] : i + 1 < args.Count ? args[++i] : "";
                mode = Enum.TryParse<WorkMode>(value, ignoreCase: true, out var m) && Enum.IsDefined(m) ? m : mode;
            }
        }
        return new WorkOptions(mode, minimized, signOut);
    }
}
