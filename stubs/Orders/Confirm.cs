// Stand-in for Garvora.Orders.Confirm: notices of order actions the point hasn't confirmed.
// Working replacement (data).
namespace Garvora.Orders.Confirm;

/// <summary>An action that did not go through: its text and, when it can be sent again, the retry.</summary>
public sealed record UnconfirmedNotice(string Id, string Shown, Func<Task>? Retry);
