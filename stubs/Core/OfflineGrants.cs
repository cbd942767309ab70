// Stand-in for Garvora.Core.Net's offline grants: a signed permission to keep working over the
// point network while the cloud is out of reach. Plain stand-in: there is no grant service, so a
// grant exists only if one was kept in the secret store; none is ever issued here.
using Garvora.Core.Platform;

namespace Garvora.Core.Net;

/// <summary>Grants kept in the secret store, one per owner and staff member.</summary>
public sealed class SecretOfflineGrantStore(ISecretStore secrets, string name)
{
    public string? Get(string owner, string sub) => secrets.Get($"{name}.{owner}.{sub}");
}

public sealed class OfflineGrantClient
{
    private readonly SecretOfflineGrantStore _store;

    /// <summary>The service's address, the id token and the installation would ask for a grant; there is no service to ask.</summary>
    public OfflineGrantClient(SecretOfflineGrantStore store, Func<ValueTask<string>> apiBase, Func<Task<string?>> idToken,
        Func<string> installationId, Func<Task> onUnauthorized) => _store = store;

    /// <summary>The kept grant of the owner's staff member; null without one.</summary>
    public string? TokenFor(string owner, string sub) => _store.Get(owner, sub);
}
