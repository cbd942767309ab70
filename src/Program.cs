using System.Reflection;

namespace WeldeFen;

/// <summary>The app's identity: its version and the scheme of its sign-in callback.</summary>
public static partial class Program
{
    /// <summary>The app's version, from its assembly.</summary>
    public static string Version { get; } =
        typeof(Program).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
        ?? typeof(Program).Assembly.GetName().Version?.ToString() ?? "0.0.0";

    /// <summary>The social sign-in's callback: the browser comes back to <c>{Scheme}://…</c>.</summary>
    public static class Social
    {
        public const string Scheme = "garvora-team";
    }
}
