// Stand-in for Garvora.Print: the print setup kept on this installation. Working replacement (a
// local JSON file).
using Garvora.Core.Json;
using Garvora.Print.Bridge;

namespace Garvora.Print;

/// <summary>The saved setup: the bridge to print through, if one was picked.</summary>
public sealed record PrintSetup(BridgeLink? Bridge);

/// <summary>The setup file (<c>print/setup.json</c>); a missing or unreadable one is empty.</summary>
public sealed class PrintSetupStore(string path)
{
    public PrintSetup State =>
        File.Exists(path) && GarvoraJson.TryDeserialize<PrintSetup>(File.ReadAllText(path), out var s) ? s : new PrintSetup(null);
}
