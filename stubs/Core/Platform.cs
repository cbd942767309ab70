// Stand-in for Garvora.Core.Platform: where the app keeps its local data, its secrets, and the
// hardware command port.
namespace Garvora.Core.Platform;

/// <summary>The app's data folder: the user's local app-data folder, one subfolder per app.</summary>
public sealed class AppDataLayout
{
    public AppDataLayout(string root)
    {
        Root = root;
        Directory.CreateDirectory(root);
    }

    /// <summary>The layout of an app under the user's local app-data folder.</summary>
    public static AppDataLayout ForApp(string app) => new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
        "Garvora", app));

    public string Root { get; }
}

/// <summary>A small store of named secrets.</summary>
public interface ISecretStore
{
    string? Get(string name);
    void Set(string name, string value);
    void Delete(string name);
}

/// <summary>Hardware commands (printers, fiscal registers) reachable through the cloud.</summary>
public interface IHardwareCommands
{
    Task<string?> SendAsync(string commandJson, CancellationToken ct = default);
}
