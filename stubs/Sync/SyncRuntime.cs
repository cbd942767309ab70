// Stand-in for Garvora.Sync's runtime: the device's sync pipeline (see stubs-guide.md).
using Garvora.Core.Config;
using Garvora.Core.Platform;

namespace Garvora.Sync;

public sealed partial class SyncRuntime
{
    /// <summary>This installation's id, made once and kept in the data root.</summary>
    public static string LoadInstallationId(AppDataLayout layout)
    {
        var path = Path.Combine(layout.Root, "installation-id");
        if (File.Exists(path) && File.ReadAllText(path).Trim() is { Length: > 0 } id) return id;
        id = Guid.NewGuid().ToString("N");
        File.WriteAllText(path, id);
        return id;
    }

    /// <summary>The cloud a brand's services run in: the host of its API.</summary>
    public static string CloudOf(BrandInfo brand) => new Uri(brand.ApiBase).Host;
}
