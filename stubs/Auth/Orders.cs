// Stand-in for Garvora.Auth.Orders: the sign-in side of the orders list. Working replacement over
// the local sign-in (SessionManager).
using Garvora.Auth.Session;

namespace Garvora.Auth.Orders;

/// <summary>Whether the orders list may be read: someone is signed in.</summary>
public sealed class SessionOrdersListAuth(SessionManager sessions)
{
    public Task<bool> ReadyAsync(CancellationToken ct) => sessions.IsSignedInAsync(ct);
}
